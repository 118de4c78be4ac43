/*
 * Dialog that opens Weibo's authorize page in an embedded browser, catches the redirect to the
 * client's callback address, trades the code it carries for an access token and stores the token
 * on the caller's WeiboSource.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using Quavarel.VividPopup.Wpf.Core;

namespace Quavarel.VividPopup.Wpf.UI
{
    /// <summary>
    /// Shows Weibo's authorize page and trades the code of the callback address for an access token.
    /// </summary>
    public partial class AddWeiboSourceWindow
    {
        private readonly WeiboSource _source;

        public AddWeiboSourceWindow(ref WeiboSource source)
        {
            InitializeComponent();
            _source = source;
            AuthBrowser.Navigating += AuthBrowserOnNavigating;
            AuthBrowser.Source = new Uri(_source.Client.Auth.GetAuthorizeUrl());
        }

        private async void AuthBrowserOnNavigating(object sender, NavigatingCancelEventArgs e)
        {
            var url = e.Uri?.OriginalString;
            // Every other navigation, such as the sign-in pages, goes ahead; the prefix test
            // ignores letter case.
            if (url == null || !url.StartsWith(_source.Client.CallbackUrl, StringComparison.OrdinalIgnoreCase))
                return;
            // Cancelled so the browser does not load the callback address itself.
            e.Cancel = true;
            var code = _source.Client.Auth.GetAccessTokenFromUrl(url);
            var token = await _source.Client.Auth.GetAccessTokenByAuthCodeAsync(code);
            // Nothing more is done if the window closed during the token request.
            if (!IsVisible) return;
            if (!token.IsSuccess)
            {
                Extend.Log("微博授权失败", token.ErrorMessage);
                MessageBox.Show(this, "微博授权失败，信息：" + token.ErrorMessage, AppRes.AppDisplayName);
                return;
            }
            // The token is stored only after a successful answer, so a failed attempt leaves the
            // source unchanged and the dialog open.
            _source.AccessToken = token.AccessToken;
            DialogResult = true;
        }
    }
}
