/*
 * Dialog that asks for a pasted browser cookie, puts it on the caller's BilibiliSource and closes
 * with DialogResult true only when LogonAsync succeeds.
 */
using System.Windows;
using Quavarel.VividPopup.Wpf.Core;

namespace Quavarel.VividPopup.Wpf.UI
{
    /// <summary>
    /// Asks for the browser cookie and takes it only when it signs in.
    /// </summary>
    public partial class AddBilibiliSourceWindow
    {
        private readonly BilibiliSource _source;

        public AddBilibiliSourceWindow(ref BilibiliSource source)
        {
            InitializeComponent();
            _source = source;
            OkButton.Click += OkButtonOnClick;
        }

        private async void OkButtonOnClick(object sender, RoutedEventArgs e)
        {
            var cookie = CookieTextBox.Text.Trim();
            if (string.IsNullOrEmpty(cookie))
            {
                MessageBox.Show(this, "请粘贴哔哩哔哩的Cookie", AppRes.AppDisplayName);
                return;
            }
            // The window stays disabled while sign-in runs, so the button cannot start a second
            // attempt.
            IsEnabled = false;
            // The cookie stays on the source even when sign-in fails.
            _source.BCookie = cookie;
            var error = await _source.LogonAsync();
            // A window closed during the await is not touched again.
            if (!IsVisible) return;
            IsEnabled = true;
            if (error != null)
            {
                MessageBox.Show(this, "哔哩哔哩登录失败，信息：" + error, AppRes.AppDisplayName);
                return;
            }
            DialogResult = true;
        }
    }
}
