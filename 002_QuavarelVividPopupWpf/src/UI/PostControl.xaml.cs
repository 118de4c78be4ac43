/*
 * Shows one popup item (a Bilibili live, user or post entry, a Weibo post, an RSS entry or a
 * message) in a reusable WPF control. Initialize must run first: it stores App, sets the settings
 * as DataContext and attaches the button handlers, and ImageBlock and PreviewImage read App.
 * ShowPost stores the PopupData and resets per-item state. It then picks the category icon and
 * buttons, and builds the text paragraph, the image grid and an optional looping video. The thumb
 * and favorite handlers call the Bilibili and Weibo APIs with the stored Data and WeiboSource, and
 * flip the local flag and the item's flag only on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Text.RegularExpressions;
using System.Diagnostics;
using Quavarel.VividPopup.Wpf.Core;
using Quavarel.WeiboSdk.Metadata;

namespace Quavarel.VividPopup.Wpf.UI
{
    /// <summary>
    /// PostControl.xaml 的交互逻辑
    /// </summary>
    public partial class PostControl
    {

        /// <summary>
        /// Kept in step with PostCatImage.Source by the binding made in the constructor, so outside
        /// bindings can read the current category icon.
        /// </summary>
        public ImageSource CatImageSource
        {
            get => (ImageSource) GetValue(CatImageSourceProperty);
            set => SetValue(CatImageSourceProperty, value);
        }

        public App App { get; set; }

        private PopupData Data { get; set; }

        private WeiboSource WeiboSource { get; set; }

        public Storyboard FavoritePlay => (Storyboard) FindResource("FavoritePlay");
       
        /// <summary>
        /// Current toggle state; it decides whether the next click adds or removes, and is always
        /// written together with Data.IsFav by ChangeFavIconState.
        /// </summary>
        private bool _isFav;
        
        private bool _isThumb;

        public PostControl()
        {
            InitializeComponent();
            
            // Binds PostCatImage.Source as the source of CatImageSource, so each icon ShowPost
            // assigns also appears through the dependency property.
            this.SetBinding(CatImageSourceProperty, new System.Windows.Data.Binding()
            {
                Source = PostCatImage,
                Path = new PropertyPath("Source")
            });
        }

        public static readonly DependencyProperty CatImageSourceProperty =
            DependencyProperty.Register("CatImageSource", typeof(ImageSource), typeof(PostControl));

        /// <summary>
        /// Calling this more than once attaches every handler again, so a single click would then
        /// run each handler several times.
        /// </summary>
        public void Initialize(App app)
        {
            App = app;
            DataContext = app.Settings;
            FavoriteButton.Click += FavoriteButtonOnClick;
            ThumbButton.Click += ThumbButtonOnClick;
            UserHeadButton.Click += UserHeadButtonOnClick;
            UserHomeButton.Click += UserHomeButtonOnClick;
        }

        private async void ThumbButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Only Bilibili posts have a thumb action, which matches ShowPost showing ThumbButton
            // only for that category.
            if (Data.PopupDataCat != PopupData.PopupDataCatEnum.BilibiliPost) return;
            var biliSource = Data.BiliSource;
            // The "up" value makes one button toggle: with _isThumb false it sends "1", and on
            // success the icon becomes thumbed; with it true it sends "2". The uid and csrf token
            // come from the Bilibili source carried by the item.
            var status = await BilibiliApi.PostMetaAsync(biliSource.Client, new Dictionary<string, string>()
            {
                {"uid", biliSource.DedeUserId},
                {"dynamic_id", $"{Data.BiliDynamicCards.desc.dynamic_id}"},
                {"up", !_isThumb ? "1" : "2"},
                {"csrf_token", biliSource.BiliJct},
            }, BilibiliApi.Thumb);
            // A null response makes status?.code null, which is not equal to 0, so a missing reply
            // is logged and the icon is left unchanged.
            if (status?.code != 0)
            {
                Extend.Log($"BilibiliApi.PostMetaAsync 点赞失败 {status?.message}");
            }
            else
            {
                ChangeThumbIconState(!_isThumb);
            }

        }

        private async void FavoriteButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Only the Weibo case does any work; every other category leaves the click as a no-op,
            // and ShowPost shows FavoriteButton only for Weibo items.
            switch (Data.PopupDataCat)
            {
                case PopupData.PopupDataCatEnum.BilibiliLive:
                    break;
                case PopupData.PopupDataCatEnum.BilibiliUser:
                    break;
                case PopupData.PopupDataCatEnum.BilibiliPost:
                    break;
                case PopupData.PopupDataCatEnum.Weibo:
                    var post = Data.WeiboStatus;
                    if (!_isFav)
                    {
                        // WeiboSource is assigned by ShowPost for Weibo items. The icon changes
                        // only after a successful reply, so a failure leaves both _isFav and
                        // Data.IsFav as they were.
                        var status = await WeiboSource.Client.Favorites.AddAsync(post.Id);
                        if (!status.IsSuccess)
                        {
                            Extend.Log($"App.WeiboReceiver.WeiboFeed.Client.Favorites.AddAsync(post.Id) Fail {status.ErrorMessage}");
                            break;
                        }

                        ChangeFavIconState(true);
                    }
                    else
                    {
                        var status = await WeiboSource.Client.Favorites.DeleteAsync(post.Id);
                        if (!status.IsSuccess)
                        {
                            Extend.Log($"App.WeiboReceiver.WeiboFeed.Client.Favorites.DeleteAsync(post.Id) Fail");
                            break;
                        }
                        ChangeFavIconState(false);
                    }
                    break;
                case PopupData.PopupDataCatEnum.Rss:
                    break;
                case PopupData.PopupDataCatEnum.Message:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The new state goes to both the field and Data, so showing the same item again restores
        /// it. Turning on paints the text red and starts FavoritePlay. Turning off clears the local
        /// foreground, so the inherited or styled value returns, and stops the animation.
        /// </summary>
        private void ChangeFavIconState(bool isFav)
        {
            _isFav = isFav;
            Data.IsFav = isFav;

            if (isFav)
            {
                FavTextBlock.Foreground = System.Windows.Media.Brushes.Red;
                FavoritePlay.Begin();
            } else
            {
                FavTextBlock.ClearValue(ForegroundProperty);
                FavoritePlay.Stop();
            }
        }
        
        public Storyboard ThumbPlay => (Storyboard) FindResource("ThumbPlay");
        /// <summary>
        /// Same pattern as ChangeFavIconState, applied to the thumb text and the ThumbPlay
        /// storyboard.
        /// </summary>
        private void ChangeThumbIconState(bool isThumb)
        {
            _isThumb = isThumb;
            Data.IsThumb = isThumb;

            if (isThumb)
            {
                ThumbTextBlock.Foreground = System.Windows.Media.Brushes.Red;
                ThumbPlay.Begin();
            } else
            {
                ThumbTextBlock.ClearValue(ForegroundProperty);
                ThumbPlay.Stop();
            }
        }
        
        /// <summary>
        /// Both link handlers do nothing when no item has been shown yet or when the URL is blank.
        /// </summary>
        private void UserHeadButtonOnClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(Data?.LinkUrl))
            {
                return;
            }

            Extend.GoUrl(Data.LinkUrl);
        }
        
        private void UserHomeButtonOnClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(Data?.UserHomeUrl))
            {
                return;
            }

            Extend.GoUrl(Data.UserHomeUrl);
        }

        public void ShowPost(PopupData data)
        {
            // Placeholder shown when the item carries no screen name.
            const string uiUserScreenName = "[NULL]";
            Data = data;
            // The control is reused for each item, so its state is reset first. The icons are
            // restored from the item's flags, all action buttons are hidden, and WeiboSource is
            // cleared before the switch reveals what applies.
            ChangeFavIconState(data.IsFav);
            _isFav = data.IsFav;
            ChangeThumbIconState(data.IsThumb);
            _isThumb = data.IsThumb;
            FavoriteButton.Visibility = Visibility.Hidden;
            CommentButton.Visibility = Visibility.Hidden;
            ThumbButton.Visibility = Visibility.Hidden;
            WeiboSource = null;
            // Each category sets a packed resource icon from the VividPopup assembly; Message and
            // unknown categories get no icon.
            switch (data.PopupDataCat)
            {
                case PopupData.PopupDataCatEnum.BilibiliLive:
                    PostCatImage.Source =
                        new BitmapImage(new Uri("/VividPopup;component/Assets/bilibili-tv-icon-128.png",
                            UriKind.Relative));
                        break;
                case PopupData.PopupDataCatEnum.BilibiliPost:
                    PostCatImage.Source =
                        new BitmapImage(new Uri("/VividPopup;component/Assets/bilibili-tv-icon-128.png",
                            UriKind.Relative));
                    ThumbButton.Visibility = Visibility.Visible;

                    break;
                case PopupData.PopupDataCatEnum.Weibo:
                    PostCatImage.Source =
                        new BitmapImage(
                            new Uri("/VividPopup;component/Assets/weibo-icon-128.png", UriKind.Relative));
                    WeiboSource = data.WeiboSource;
                    FavoriteButton.Visibility = Visibility.Visible;
                    CommentButton.Visibility = Visibility.Visible;
                    break;
                case PopupData.PopupDataCatEnum.Rss:
                    PostCatImage.Source =
                        new BitmapImage(new Uri("/VividPopup;component/Assets/rss-icon-256.png",
                            UriKind.Relative));
                    break;
                case PopupData.PopupDataCatEnum.Message:
                    PostCatImage.Source = null;

                    break;
                default:
                    PostCatImage.Source = null;
                    break;
            }

            // Collapsed rather than Hidden, so the missing button takes no layout space.
            UserHomeButton.Visibility = string.IsNullOrWhiteSpace(data.UserHomeUrl)
                ? Visibility.Collapsed
                : Visibility.Visible;

            // RelativeOrAbsolute accepts either kind of address; a string the Uri class cannot
            // parse throws here.
            UserHeadImage.Source = data.UserHeadImageUrl == null
                ? null
                : new BitmapImage(new Uri(data.UserHeadImageUrl, UriKind.RelativeOrAbsolute));
            UserNameTextBlock.Text = data.UserScreenName ?? uiUserScreenName;
            PostText.Document.Blocks.Clear();
            PostText.Document.Blocks.Add(FormatText(data));
            // Clearing removes images and any video left from the previous item.
            PostImageGrid.Children.Clear();
            if (data.Images != null)
            {
                // A failure while building the image block is only logged, so the text and the
                // video still show.
                try
                {
                    PostImageGrid.Children.Add(ImageBlock(data));
                }
                catch (Exception exception)
                {
                    Extend.Log(exception);
                }
            }

            #region MEDIA

            
            if (data.VideoUrl != null)
            {
                // The video shares the grid with the images. Manual LoadedBehavior is needed to
                // call Play and Stop from code, and the MediaEnded handler's Stop then Play
                // rewinds the clip, which makes it loop.
                var media = new MediaElement();
                PostImageGrid.Children.Add(media);
                media.LoadedBehavior = MediaState.Manual;
                media.MediaEnded += (sender, args) =>
                {
                    media.Stop();
                    media.Play();
                };
                media.Volume = 0.6;
                // The video starts muted at volume 0.6, and each left click on it toggles mute.
                media.IsMuted = true;
                media.MouseLeftButtonUp += (sender, args) =>
                {
                    media.IsMuted = !media.IsMuted;
                };
                // Only absolute URLs are accepted; a relative VideoUrl throws from the Uri
                // constructor.
                media.Source = new Uri(data.VideoUrl, UriKind.Absolute);
                media.Play();
                Extend.Log("【VIDEO MEDIA】"+data.VideoUrl+" LOADED");
            }
            #endregion

        }

        /// <summary>
        /// Builds a XAML string and parses it into a Paragraph. Escaping comes before the link
        /// step, so text in the post cannot add markup of its own. The URL pattern accepts
        /// "&amp;amp;", so "a?x=1&amp;y=2" becomes "a?x=1&amp;amp;y=2" and still matches as one
        /// link.
        /// </summary>
        public Paragraph FormatText(PopupData data)
        {
            var text = data.Text;
            if (text == null)
            {
                return new Paragraph(new Run("[ERROR:NULL]"));
            }
            // RSS text has its tags stripped before escaping; otherwise the tags would appear as
            // literal text.
            if(data.PopupDataCat==PopupData.PopupDataCatEnum.Rss)
            {
                text = StripHtml(text);
            }
            text = text
                    .Replace("&", "&amp;")
                    .Replace("<", "&lt;")
                    .Replace(">", "&gt;")
                    .Replace("\"", "&quot;")
                ;

            // Each matched URL becomes a Hyperlink with an icon glyph and the label 网页链接. The URL
            // text is already escaped, so it stays valid inside the NavigateUri attribute.
            MatchEvaluator matchEvaluator = (match) =>
                "<Hyperlink NavigateUri=\"" + match.Value +
                "\"  TargetName=\"_blank\"><TextBlock Text=\"&#xf360;\" FontFamily=\"{ DynamicResource FontAwesomeSolid }\"></TextBlock> 网页链接</Hyperlink>"; //文本替换为链接
            text = Regex.Replace(text, @"(http|ftp|https):\/\/[\w\-_]+(\.[\w\-_]+)+(([\w\-\.,@?^=%:/~\+#]|&amp;)*([\w\-\@?^=%/~\+#]|&amp;))?", matchEvaluator, RegexOptions.IgnoreCase);

            // CRLF is folded to LF first, so a Windows line ending yields one LineBreak and no
            // stray carriage return.
            text = text.Replace("\r\n", "\n").Replace("\n", "<LineBreak/>");
            if (data.PopupDataCat == PopupData.PopupDataCatEnum.Weibo)
            {
                // Each emotion phrase in the list is replaced, in list order, across the whole
                // text by a 22x22 image of its URL.
                if (WeiboSource.Emotions != null)
                {
                    text = WeiboSource.Emotions.Aggregate(text, (current, emotion) => current.Replace(emotion.Phrase, "<Image Source=\"" + emotion.Url + "\" Height=\"22\" Width=\"22\" />"));
                }
            }



            // The presentation namespace lets XamlReader resolve Paragraph, Hyperlink, LineBreak
            // and Image.
            text = "<Paragraph xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">" + text + "</Paragraph>";

            Paragraph paragraph = null;

            try
            {
                paragraph = XamlReader.Parse(text) as Paragraph;
                if (paragraph != null)
                {
                    // Handlers go only on hyperlinks that are direct children of the paragraph; a
                    // click opens the URI through Process.Start.
                    foreach (var link in paragraph.Inlines.OfType<Hyperlink>())
                    {
                        link.Click += (sender, args) =>
                        {
                            Extend.Log(link.NavigateUri.OriginalString);
                            Process.Start(link.NavigateUri.OriginalString);
                        };
                    }

                    paragraph.TextAlignment = TextAlignment.Justify;
                }
            }
            catch (Exception exception)
            {
                // A parse failure is logged with the markup, and the return falls back to a plain
                // Run of the original unescaped text.
                Extend.Log(exception.Message, exception.HelpLink, "原文↓", text);
            }

            return paragraph ?? new Paragraph(new Run(data.Text));
        }

        public Border ImageBlock(PopupData data)
        {
            // One image gets a single 240x150 button. Several images get 78x78 tiles in a
            // WrapPanel, at most the first nine, and each tile passes the full list and its own
            // index so the preview can page through all images. An empty list returns an empty
            // Border.
            var mainBorder = new Border();
            if (data.Images.Count == 1)
            {
                var onlyImageButton = new ImageButtonControl();
                onlyImageButton.Init(App, 240, 150, data.Images[0].ThumbUrl, data.Images, 0);

                mainBorder.Child = onlyImageButton;
            }
            else if (data.Images.Count > 1)
            {
                var imageWrapPanel = new WrapPanel() { Margin = new Thickness(2) };
                foreach (var imageInfo in data.Images.Take(9))
                {
                    var imageButton = new ImageButtonControl();
                    imageButton.Init(App, 78, 78, imageInfo.ThumbUrl, data.Images, data.Images.IndexOf(imageInfo));
                    imageWrapPanel.Children.Add(imageButton);
                }

                mainBorder.Child = imageWrapPanel;
            }

            return mainBorder;
        }

        //去除HTML标记
        public static string StripHtml(string strhtml)
        {
            // Tags are removed first. Then any leftover "nbsp;" text and stray ">" are deleted,
            // and each pair of spaces is removed.
            var regexObj = new Regex(@"<[^>]+>|</[^>]+>");
            return regexObj.Replace(strhtml, "").Replace("nbsp;", "").Replace(">", "").Replace("  ", "");
        }

        public void PreviewImage(PopupData.ImageInfos infos, int pos)
        {
            // One preview window is shared through App. The first call creates, fills and shows
            // it; later calls refill the same window with the new images and position and bring it
            // to the front.
            if (App.ImagePreviewWindow == null)
            {
                App.ImagePreviewWindow = new ImagePreviewWindow(App);
                App.ImagePreviewWindow.Init(infos, pos);
                App.ImagePreviewWindow.Show();
            }
            else
            {
                App.ImagePreviewWindow.Init(infos, pos);
                App.ImagePreviewWindow.Activate();
            }
        }
    }
}
