/*
 * Renders one PopupData item in a WPF popup: a source icon, the author's name and avatar, a rich
 * text paragraph, an image grid or a looping video, and like and favorite buttons that appear only
 * for the categories that support them. Initialize stores the App, sets the settings as
 * DataContext and attaches the button handlers. ShowPost then loads a post, and the handlers act
 * on whichever post ShowPost stored last. FormatText escapes the post text, rewrites links, line
 * breaks and Weibo emotion phrases into XAML markup, and parses it back into a Paragraph. Favorite
 * and like state is kept in private fields and copied into the PopupData, so a post shown again
 * starts with the same icon state.
 */
using Quavarel.VividPopup.Wpf.Core;
using Quavarel.VividPopup.Wpf.UI;
using Quavarel.WeiboSdk.Metadata;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;
using System.Text.RegularExpressions;
using System.Security;

namespace Quavarel.VividPopup.Wpf.Controls
{
    /// <summary>
    /// PostControl.xaml 的交互逻辑
    /// </summary>
    public partial class PostControl
    {
        /// <summary>
        /// Favorite and like state of the shown post; the click handlers read these to choose
        /// between adding and removing, and the two icon-state methods keep them in step with the
        /// PopupData.
        /// </summary>
        private bool _isFav;
        private bool _isThumb;

        /// <summary>
        /// Exposes the category icon; the constructor binds it to PostCatImage.Source, so it
        /// follows whatever icon ShowPost assigns.
        /// </summary>
        public static readonly DependencyProperty CatImageSourceProperty =
            DependencyProperty.Register("CatImageSource", typeof(ImageSource), typeof(PostControl), new PropertyMetadata(null));
        public ImageSource CatImageSource {
            get { return (ImageSource)GetValue(CatImageSourceProperty); }
            set { SetValue(CatImageSourceProperty, value); }
        }
        public App App { get; set; }
        PopupData Data { get; set; }
        WeiboSource WeiboSource { get; set; }

        /// <summary>
        /// Both storyboards are looked up by name in the control's resources on each access;
        /// FindResource throws if no resource with that key exists.
        /// </summary>
        public Storyboard FavoritePlay => (Storyboard)FindResource(nameof(FavoritePlay));
        public Storyboard ThumbPlay => (Storyboard)FindResource(nameof(ThumbPlay));

        public PostControl()
        {
            InitializeComponent();
            // Because PostCatImage is the binding source, setting PostCatImage.Source in ShowPost
            // updates CatImageSource with no further code.
            SetBinding(CatImageSourceProperty, new Binding { Source = PostCatImage, Path = new PropertyPath("Source") });
        }

        /// <summary>
        /// Handlers are attached here, not in the constructor, so the buttons do nothing until
        /// Initialize runs; they also read Data, which only ShowPost sets, so both calls must
        /// happen before a click is handled.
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

        /// <summary>
        /// Only Bilibili posts react; every other category falls through the switch without a
        /// request. When the post is already liked the request sends up=2, otherwise up=1, and the
        /// icon flips only after the server answers with code 0.
        /// </summary>
        private async void ThumbButtonOnClick(object sender, RoutedEventArgs e)
        {
            switch (Data.PopupDataCat)
            {
                case PopupData.PopupDataCatEnum.BilibiliPost:
                    var biliSource = Data.BiliSource;
                    var thumbResult = await BilibiliApi.PostMetaAsync(biliSource.Client, new System.Collections.Generic.Dictionary<string, string>
                        {
                            { "uid", biliSource.DedeUserId },
                            { "dynamic_id", $"{Data.BiliDynamicCards.desc.dynamic_id}" },
                            { "up", _isThumb ? "2" : "1" },
                            { "csrf_token", biliSource.BiliJct }
                        },
                        BilibiliApi.Thumb);
                    // A null result also lands here, because a null code compared with 0 is
                    // unequal; the failure is logged and the like state stays unchanged.
                    if (thumbResult?.code != 0)
                    {
                        Extend.Log($"BilibiliApi.PostMetaAsync 点赞失败 {thumbResult?.message}");
                        return;
                    }
                    ChangeThumbIconState(!_isThumb);
                    break;

            }
        }

        /// <summary>
        /// Only Weibo posts react; _isFav picks AddAsync or DeleteAsync for the post's Id, and the
        /// icon changes only after the call reports success. WeiboSource is set by ShowPost, and
        /// only for Weibo posts.
        /// </summary>
        private async void FavoriteButtonOnClick(object sender, RoutedEventArgs e)
        {
            switch (Data.PopupDataCat)
            {
                case PopupData.PopupDataCatEnum.Weibo:
                    var post = Data.WeiboStatus;
                    if (!_isFav)
                    {
                        var addResult = await WeiboSource.Client.Favorites.AddAsync(post.Id);
                        if (!addResult.IsSuccess)
                        {
                            Extend.Log("App.WeiboReceiver.WeiboFeed.Client.Favorites.AddAsync(post.Id) Fail " + addResult.ErrorMessage);
                            return;
                        }
                        ChangeFavIconState(true);
                    }
                    else
                    {
                        var delResult = await WeiboSource.Client.Favorites.DeleteAsync(post.Id);
                        if (!delResult.IsSuccess)
                        {
                            Extend.Log("App.WeiboReceiver.WeiboFeed.Client.Favorites.DeleteAsync(post.Id) Fail");
                            return;
                        }
                        ChangeFavIconState(false);
                    }
                    break;
            }
        }

        /// <summary>
        /// The field and the PopupData flag are set together so the state survives when the same
        /// data is shown again. When favorited, the text turns red and FavoritePlay starts.
        /// Otherwise the local foreground is cleared, so the text falls back to its style or
        /// inherited brush, and the animation is stopped.
        /// </summary>
        void ChangeFavIconState(bool isFav)
        {
            _isFav = isFav;
            Data.IsFav = isFav;
            if (isFav)
            {
                FavTextBlock.Foreground = Brushes.Red;
                FavoritePlay.Begin();
            }
            else
            {
                FavTextBlock.ClearValue(Control.ForegroundProperty);
                FavoritePlay.Stop();
            }
        }

        /// <summary>
        /// Same pattern as ChangeFavIconState, applied to the like text and the ThumbPlay
        /// animation.
        /// </summary>
        void ChangeThumbIconState(bool isThumb)
        {
            _isThumb = isThumb;
            Data.IsThumb = isThumb;
            if (isThumb)
            {
                ThumbTextBlock.Foreground = Brushes.Red;
                ThumbPlay.Begin();
            }
            else
            {
                ThumbTextBlock.ClearValue(Control.ForegroundProperty);
                ThumbPlay.Stop();
            }
        }

        /// <summary>
        /// Opens the post's link only when one is set; a null Data or a blank URL does nothing.
        /// </summary>
        private void UserHeadButtonOnClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(Data?.LinkUrl))
            {
                return;
            }
            Extend.GoUrl(Data.LinkUrl);
        }
        /// <summary>
        /// Same guard as the avatar button, applied to the author's home page URL.
        /// </summary>
        private void UserHomeButtonOnClick(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(Data?.UserHomeUrl))
            {
                return;
            }
            Extend.GoUrl(Data.UserHomeUrl);
        }

        /// <summary>
        /// Replaces everything shown with the given post. Icon states are restored from the data
        /// first. All three action buttons are then collapsed, and the switch reveals only the ones
        /// the category supports: like for Bilibili posts, favorite and comment for Weibo. Example:
        /// a Weibo post with IsFav true shows red favorite text with the animation running, and no
        /// like button.
        /// </summary>
        public void ShowPost(PopupData data)
        {
            Data = data;
            ChangeFavIconState(data.IsFav);
            _isFav = data.IsFav;
            ChangeThumbIconState(data.IsThumb);
            _isThumb = data.IsThumb;
            FavoriteButton.Visibility = Visibility.Collapsed;
            CommentButton.Visibility = Visibility.Collapsed;
            ThumbButton.Visibility = Visibility.Collapsed;
            // Cleared so that a non-Weibo post never keeps the Weibo source of the previous post;
            // FormatText and the favorite handler both read it.
            WeiboSource = null;
            switch (data.PopupDataCat)
            {
                case PopupData.PopupDataCatEnum.BilibiliLive:
                    PostCatImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/VividPopup;component/Assets/bilibili-tv-icon-128.png", UriKind.Relative));
                    break;
                case PopupData.PopupDataCatEnum.BilibiliPost:
                    PostCatImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/VividPopup;component/Assets/bilibili-tv-icon-128.png", UriKind.Relative));
                    ThumbButton.Visibility = Visibility.Visible;
                    break;
                case PopupData.PopupDataCatEnum.Weibo:
                    PostCatImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/VividPopup;component/Assets/weibo-icon-128.png", UriKind.Relative));
                    WeiboSource = data.WeiboSource;
                    FavoriteButton.Visibility = Visibility.Visible;
                    CommentButton.Visibility = Visibility.Visible;
                    break;
                case PopupData.PopupDataCatEnum.Rss:
                    PostCatImage.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/VividPopup;component/Assets/rss-icon-256.png", UriKind.Relative));
                    break;
                case PopupData.PopupDataCatEnum.Message:
                    PostCatImage.Source = null;
                    break;
                default:
                    PostCatImage.Source = null;
                    break;
            }

            // The home button is hidden when there is no home URL, which matches the guard in
            // UserHomeButtonOnClick.
            UserHomeButton.Visibility = string.IsNullOrWhiteSpace(data.UserHomeUrl) ? Visibility.Collapsed : Visibility.Visible;
            UserHeadImage.Source = data.UserHeadImageUrl == null ? null : new System.Windows.Media.Imaging.BitmapImage(new Uri(data.UserHeadImageUrl, UriKind.RelativeOrAbsolute));
            UserNameTextBlock.Text = data.UserScreenName;

            // The old text and media are removed before the new content is added, because the
            // control is reused for each post.
            PostText.Document.Blocks.Clear();
            PostText.Document.Blocks.Add(FormatText(data));
            
            PostImageGrid.Children.Clear();
            if (data.Images != null)
            {
                PostImageGrid.Children.Add(ImageBlock(data));
            }
            if (data.VideoUrl != null)
            {
                // The video goes into the same grid, after any image block. LoadedBehavior is set
                // to Manual so the explicit Play and Stop calls control playback; the MediaEnded
                // handler stops and plays again, which loops the video.
                var media = new MediaElement();
                PostImageGrid.Children.Add(media);
                media.LoadedBehavior = MediaState.Manual;
                media.MediaEnded += (object sender, RoutedEventArgs args) =>
                {
                    media.Stop();
                    media.Play();
                };
                media.Volume = 0.6;
                // Playback starts muted at volume 0.6; a left click toggles mute, so the first
                // click makes the video audible at that volume.
                media.IsMuted = true;
                media.MouseLeftButtonUp += (object sender, MouseButtonEventArgs args) =>
                {
                    media.IsMuted = !media.IsMuted;
                };
                media.Source = new Uri(data.VideoUrl, UriKind.Absolute);
                media.Play();
                Extend.Log("【VIDEO MEDIA】" + data.VideoUrl + " LOADED");
            }
        }
        /// <summary>
        /// 文本解析
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Paragraph FormatText(PopupData data)
        {
            // 防止为空
            string text = data.Text;
            // A null text yields a paragraph with a fixed error marker instead of throwing further
            // down.
            if (text == null)
            {
                return new Paragraph(new Run("[ERROR:NULL]"));
            }

            // RSS text is HTML, so its tags are stripped before escaping; text from other sources
            // is treated as plain text.
            if (data.PopupDataCat == PopupData.PopupDataCatEnum.Rss)
            {
                text = StripHtml(text);
            }

            // Escaping makes the text literal XAML content, so characters such as "<" cannot
            // create elements when parsed. "&" is replaced first so the entities added by the
            // later replacements are not escaped again. Example: "a<b & c" becomes "a&lt;b &amp;
            // c".
            text = text.Replace("&", "&amp;")
                        .Replace("<", "&lt;")
                        .Replace(">", "&gt;")
                        .Replace("\"", "&quot;");

            // 1. 替换超链接
            MatchEvaluator hyperlink = match => "<Hyperlink NavigateUri=\"" + match.Value + "\"  TargetName=\"_blank\">" +
                                                "<TextBlock Text=\"&#xf360;\" FontFamily=\"{ DynamicResource FontAwesomeSolid }\"></TextBlock> 网页链接" +
                                                "</Hyperlink>";
            // This runs on already-escaped text, so the pattern accepts "&amp;" (but no other
            // entity) to keep query strings such as "a=1&amp;b=2" inside the link. The escaped
            // URL sits in NavigateUri, and XamlReader turns it back into a plain "&".
            text = Regex.Replace(text, "(http|ftp|https):\\/\\/[\\w\\-_]+(\\.[\\w\\-_]+)+(([\\w\\-\\.,@?^=%:/~\\+#]|&amp;)*([\\w\\-\\@?^=%/~\\+#]|&amp;))?", hyperlink, RegexOptions.IgnoreCase);

            // The LineBreak tag is added after escaping so its angle brackets survive. CRLF and a
            // bare "\n" both end a line.
            text = text.Replace("\r\n", "\n").Replace("\n", "<LineBreak/>");
            
            // 表情解析器
            if (data.PopupDataCat == PopupData.PopupDataCatEnum.Weibo && WeiboSource.Emotions != null)
            {
                // Each emotion phrase is replaced by a 22 by 22 Image element, in list order.
                // Phrases are matched against the already escaped text, and each URL passes
                // through SecurityElement.Escape so it stays a valid attribute value.
                text = WeiboSource.Emotions.Aggregate(text, (current, emotion) => current.Replace(emotion.Phrase, "<Image Source=\"" + SecurityElement.Escape(emotion.Url) + "\" Height=\"22\" Width=\"22\" />"));
            }

            // The XAML presentation namespace on the root element lets XamlReader resolve
            // Paragraph, Hyperlink, TextBlock, Image and LineBreak.
            text = "<Paragraph xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/presentation\">" + text + "</Paragraph>";
            Paragraph paragraph = null;
            try
            {
                // The "as" cast yields null instead of throwing when the root is not a Paragraph;
                // the fallback at the end handles that case.
                paragraph = XamlReader.Parse(text) as Paragraph;
                if (paragraph != null)
                {
                    // Only the paragraph's direct inlines are scanned, and that is where the link
                    // rewrite places each Hyperlink. A click passes the link's OriginalString to
                    // Process.Start.
                    foreach (var link in paragraph.Inlines.OfType<Hyperlink>())
                    {
                        link.Click += (object sender, RoutedEventArgs args) =>
                        {
                            Extend.Log(link.NavigateUri.OriginalString);
                            System.Diagnostics.Process.Start(link.NavigateUri.OriginalString);
                        };
                    }

                    paragraph.TextAlignment = TextAlignment.Justify;
                }
            }
            catch (Exception ex)
            {
                // Malformed markup throws inside the try block; the message and the full generated
                // markup are logged, and paragraph stays null.
                Extend.Log(ex.Message, ex.HelpLink, "原文↓", text);
            }
            // The fallback shows the raw, unescaped data.Text as one Run, with no links, line
            // breaks or emotions.
            return paragraph ?? new Paragraph(new Run(data.Text));
        }
        /// <summary>
        /// 图片渲染
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Border ImageBlock(PopupData data)
        {
            // Callers pass data with a non-null Images list; with zero images, the empty Border is
            // returned.
            var result = new Border();
            // A single image is shown as one 240 by 150 rounded thumbnail that opens the preview
            // at position 0.
            if (data.Images.Count == 1)
            {
                var image = new System.Windows.Media.Imaging.BitmapImage(new Uri(data.Images[0].ThumbUrl, UriKind.Absolute));
                var border = new Border { CornerRadius = new CornerRadius(8), Background = new ImageBrush { Stretch = Stretch.UniformToFill, ImageSource = image }, Height = 150, Width = 240 };
                var button = new Button();
                button.Click += (object sender, RoutedEventArgs args) =>
                {
                    PreviewImage(data.Images, 0);
                };
                button.Template = FindResource("QuavarelTransparentButtonControlTemplate") as ControlTemplate;

                var panel = new Grid { Margin = new Thickness(4) };
                button.Content = border;
                button.Cursor = Cursors.Hand;
                panel.Children.Add(button);
                result.Child = panel;
            }
            else if (data.Images.Count > 1)
            {
                var panel = new WrapPanel { Margin = new Thickness(2) };
                // Two or more images become 78 by 78 tiles in a WrapPanel, nine at most; images
                // after the ninth get no tile but remain in the list passed to the preview.
                foreach (var url in data.Images.Take(9))
                {
                    var border = new Border
                    {
                        CornerRadius = new CornerRadius(8),
                        Background = new ImageBrush
                        {
                            Stretch = Stretch.UniformToFill,
                            ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(url.ThumbUrl, UriKind.Absolute))
                        }
                    };
                    var button = new Button { Width = 78, Height = 78, Margin = new Thickness(4) };
                    // The position passed to the preview is found with IndexOf on this tile's
                    // entry, at the time of the click.
                    button.Click += (object sender, RoutedEventArgs args) => { PreviewImage(data.Images, data.Images.IndexOf(url)); };
                    button.Template = FindResource("QuavarelTransparentButtonControlTemplate") as ControlTemplate;
                    button.Content = border;
                    button.Cursor = Cursors.Hand;
                    panel.Children.Add(button);
                }

                result.Child = panel;
            }
            return result;
        }
        /// <summary>
        /// 去除HTML标签.
        /// </summary>
        /// <param name="strhtml">The strhtml.</param>
        /// <returns></returns>
        public static string StripHtml(string strhtml)
        {
            // Example: "<b>Hello</b> world" loses both tags and becomes "Hello world".
            var regex = new Regex("<[^>]+>|</[^>]+>");
            // Tags are removed first. Then stray ">" characters, "nbsp;" remnants and double
            // spaces are removed, so "a&nbsp;b" becomes "a&b".
            return regex.Replace(strhtml, "").Replace("nbsp;", "").Replace(">", "").Replace("  ", "");
        }

        /// <summary>
        /// One preview window is shared through App.ImagePreviewWindow. The first call creates and
        /// shows it; later calls load the new list and position into the same window and bring it
        /// to the front.
        /// </summary>
        public void PreviewImage(PopupData.ImageInfos infos, int pos)
        {
            if (App.ImagePreviewWindow == null)
            {
                this.App.ImagePreviewWindow = new ImagePreviewWindow(this.App);
                this.App.ImagePreviewWindow.Init(infos, pos);
                this.App.ImagePreviewWindow.Show();
            }
            else
            {
                this.App.ImagePreviewWindow.Init(infos, pos);
                this.App.ImagePreviewWindow.Activate();
            }
        }
    }
}
