using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Quavarel.VividPopup.Wpf.Core;
using Quavarel.WeiboSdk.Metadata;

namespace Quavarel.VividPopup.Wpf.UI
{
    /// <summary>
    /// Comment or repost box laid over the popup's post; only Weibo posts can be sent.
    /// </summary>
    public partial class InputControl
    {
        public enum SentType { Comment, Repost }

        /// <summary>
        /// True while the box is open; the popup holds the current post meanwhile.
        /// </summary>
        public bool IsShow { get; private set; }

        private PopupData _data;
        private SentType _type;

        public InputControl()
        {
            InitializeComponent();
            SendButton.Click += SendButtonOnClick;
            CancelButton.Click += (sender, args) => Close();
            KeyDown += (sender, args) =>
            {
                if (args.Key != Key.Escape) return;
                // Handled keeps the popup's own Escape handler from closing the post as well.
                args.Handled = true;
                Close();
            };
        }

        public void Show(PopupData data, SentType type)
        {
            if (data?.PopupDataCat != PopupData.PopupDataCatEnum.Weibo || data.WeiboStatus == null || data.WeiboSource == null) return;
            _data = data;
            _type = type;
            CaptionTextBlock.Text = type == SentType.Comment ? "评论" : "转发";
            ErrorTextBlock.Visibility = Visibility.Collapsed;
            Visibility = Visibility.Visible;
            IsShow = true;
            // Deferred so the text box has been laid out and can take focus.
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() => InputTextBox.Focus()));
        }

        private void Close()
        {
            Visibility = Visibility.Collapsed;
            IsShow = false;
            InputTextBox.Clear();
            ErrorTextBlock.Visibility = Visibility.Collapsed;
        }

        private async void SendButtonOnClick(object sender, RoutedEventArgs e)
        {
            var client = _data.WeiboSource.Client;
            var id = _data.WeiboStatus.Id;
            var text = InputTextBox.Text;
            // Disabled while the request runs so one click sends once.
            SendButton.IsEnabled = false;
            string error;
            try
            {
                BaseMetadata result = _type == SentType.Comment
                    ? await client.Comments.Creat(text, id)
                    : await client.Statues.RepostByIdAsync(id, text);
                error = result.ErrorMessage;
            }
            catch (Exception exception)
            {
                error = exception.Message;
            }
            SendButton.IsEnabled = true;
            if (string.IsNullOrEmpty(error))
            {
                Extend.Log($"【{_type}】发送成功 {id}");
                Close();
                return;
            }
            Extend.Log($"【{_type}】发送失败 {id} {error}");
            ErrorTextBlock.Text = "发送失败：" + error;
            ErrorTextBlock.Visibility = Visibility.Visible;
        }
    }
}
