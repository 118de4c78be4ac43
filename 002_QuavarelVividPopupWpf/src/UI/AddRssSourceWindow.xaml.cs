/*
 * Dialog that asks for a feed address, test-reads it with RssSource.LoadFeedAsync, and only on
 * success stores it in the caller's RssSource and closes with DialogResult true.
 */
using System;
using System.Windows;
using Quavarel.VividPopup.Wpf.Core;

namespace Quavarel.VividPopup.Wpf.UI
{
    /// <summary>
    /// Asks for a feed address and takes it only when it reads as a feed.
    /// </summary>
    public partial class AddRssSourceWindow
    {
        private readonly RssSource _source;

        public AddRssSourceWindow(ref RssSource source)
        {
            InitializeComponent();
            _source = source;
            OkButton.Click += OkButtonOnClick;
        }

        private async void OkButtonOnClick(object sender, RoutedEventArgs e)
        {
            var url = UrlTextBox.Text.Trim();
            if (string.IsNullOrEmpty(url))
            {
                MessageBox.Show(this, "请输入Rss地址", AppRes.AppDisplayName);
                return;
            }
            IsEnabled = false;
            try
            {
                // The feed read here is thrown away; only whether it loads and parses matters.
                await RssSource.LoadFeedAsync(url);
            }
            catch (Exception ex)
            {
                Extend.Log("AddRssSourceWindow 读取Rss失败", url, ex.Message);
                // A window closed during the download is left alone; otherwise it is enabled again
                // so another address can be tried.
                if (!IsVisible) return;
                IsEnabled = true;
                MessageBox.Show(this, "无法读取此Rss地址，信息：" + ex.Message, AppRes.AppDisplayName);
                return;
            }
            // The address is stored only while the window is still open.
            if (!IsVisible) return;
            _source.RssUrl = url;
            DialogResult = true;
        }
    }
}
