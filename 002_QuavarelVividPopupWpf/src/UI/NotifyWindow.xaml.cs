/*
 * Shows queued posts in a popup window one at a time and advances through them on a two-second
 * timer. App.PopupDataList is the queue of posts still to show, and App.PopupDataRecycleList holds
 * posts already shown, newest at index 0. The close and pull-back buttons move posts between these
 * two lists and then run the tick handler at once. _updateTimePoint decides when the next post may
 * replace the current one. _isShow changes only when the show or hide storyboard finishes, and it
 * decides whether the tick starts the show animation or the hide animation.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Quavarel.VividPopup.Wpf.Core;

namespace Quavarel.VividPopup.Wpf.UI
{
    public partial class NotifyWindow : Window
    {
        /// <summary>
        /// Set only by the storyboard Completed handlers, so it stays false while the show
        /// animation is still running.
        /// </summary>
        private bool _isShow = false;
        /// <summary>
        /// Lets one tick advance even while the mouse is over the popup. It is cleared only when a
        /// tick gets past all of its early returns.
        /// </summary>
        private bool _closeButtonClicked;
        private bool _pullBackButtonClicked;
        /// <summary>
        /// The earliest time the tick may replace the current post. Each post shown moves it
        /// forward by PopupFlowTime seconds.
        /// </summary>
        private DateTime _updateTimePoint;

        private App App { get; }
        private Storyboard HideStoryboard => (Storyboard)Resources["HideStoryboard"];
        private Storyboard PopupStoryboard => (Storyboard)Resources["PopupStoryboard"];
        private readonly System.Windows.Threading.DispatcherTimer _displayTimer = new System.Windows.Threading.DispatcherTimer();
        private PopupData CurrentData { get; set; }
        public Skin CurrentSkin
        {
            get => _currentSkin;
            // LoadSkin runs before the field is stored, so a broken skin is still kept as
            // CurrentSkin even though it was never applied.
            set
            {
                LoadSkin(value);
                _currentSkin = value;
            }
        }

        private Skin _currentSkin;

        public NotifyWindow(App app)
        {
            App = app;
            InitializeComponent();
            Initialize();
            Loaded += OnLoaded;
        }
        #region 初始化

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            Extend.RemoveTaskWindow(this);
        }

        private void Initialize()
        {
            #region 控制层
            PostControl.Initialize(App);
            RepostControl.Initialize(App);
            RepostControl.UserHadGrid.Visibility = Visibility.Collapsed;
            RepostControl.NameOperationGrid.Orientation = Orientation.Horizontal;
            RepostControl.PostCatImage.Visibility = Visibility.Collapsed;

            #endregion
            #region 通知窗口

            // Bindings in the window read their values from the settings object.
            DataContext = App.Settings;

            HideStoryboard.Completed += (sender,args) => _isShow = false;
            PopupStoryboard.Completed += (sender, args) => _isShow = true;


            _displayTimer.Tick += DisplayTimerOnTick;
            _displayTimer.Interval = TimeSpan.FromSeconds(2);
            _updateTimePoint = DateTime.Now;
            // The timer keeps running for the whole life of the window, even when no post is
            // queued.
            _displayTimer.Start();

            PopupCloseButton.Click += PopupCloseButtonOnClick;
            PopupCloseButton.MouseRightButtonUp += PopupCloseButtonOnMouseRightButtonUp;
            // Escape works like a left click on the close button; the handler ignores its event
            // arguments, so null is passed.
            KeyDown += (sender, args) => { if (args.Key == Key.Escape) PopupCloseButtonOnClick(this, null); };

            PostControl.CommentButton.Click += (sender, args) => InputControl.Show(CurrentData, UI.InputControl.SentType.Comment);
            RepostControl.CommentButton.Click += (sender, args) => InputControl.Show(CurrentData, UI.InputControl.SentType.Repost);

            PopupPullBackButton.Click += PopupPullBackButtonOnClick;

            PopupMainGrid.Visibility = Visibility.Collapsed;
            // These two calls apply the current position and topmost settings, because the
            // PropertyChanged subscription below only reacts to later changes.
            SettingsOnPropertyChanged(App.Settings, new System.ComponentModel.PropertyChangedEventArgs("PopupWindowPosition"));
            SettingsOnPropertyChanged(App.Settings, new System.ComponentModel.PropertyChangedEventArgs("TopmostMode"));

            // Setting the skin also calls UpdateWindowPosition, which recomputes the width now
            // that the skin's content margin is in place.
            CurrentSkin = new Skin(App.Settings.UsingSkin);
            App.Settings.PropertyChanged += SettingsOnPropertyChanged;
            PopupSoundPlayer.Source = new Uri("pack://siteoforigin:,,,/Assets/Popup.wav");
            SizeChanged += OnSizeChanged;

            #endregion
        }
        #endregion
        #region 通知窗口
        private void PopupCloseButtonOnMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            _updateTimePoint = DateTime.Now;
            // Moves every queued post to the end of the recycle list, oldest first. The queue is
            // then empty, so the tick hides the popup unless the settings window is open.
            while (App.PopupDataList.Count > 0)
            {
                App.PopupDataRecycleList.Add(App.PopupDataList[0]);
                App.PopupDataList.RemoveAt(0);
            }
            _closeButtonClicked = true;
            DisplayTimerOnTick(null,null);
        }


        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
        }

        private void PopupCloseButtonOnClick(object sender, RoutedEventArgs e)
        {
            // Setting the time point to now passes the time check in the tick, so the next queued
            // post is shown at once.
            _updateTimePoint = DateTime.Now;
            _closeButtonClicked = true;
            DisplayTimerOnTick(null, null);
        }

        private void PopupPullBackButtonOnClick(object sender, RoutedEventArgs e)
        {
            var popupDataList = App.PopupDataList;
            var popupDataRecycleList = App.PopupDataRecycleList;
            // Index 0 of the recycle list is the post on screen, so two entries are needed to go
            // back one post. For example, with recycle [C, B, A] and queue [D], the queue becomes
            // [B, C, D] and recycle becomes [A]. The tick then shows B again.
            if (popupDataRecycleList.Count < 2) return;

            var data = popupDataRecycleList.FirstOrDefault();
            if (data == null) return;
            popupDataRecycleList.RemoveAt(0);
            popupDataList.Insert(0, data);

            data = popupDataRecycleList.FirstOrDefault();
            if (data == null) return;
            popupDataRecycleList.RemoveAt(0);
            popupDataList.Insert(0, data);

            _updateTimePoint = DateTime.Now;
            _pullBackButtonClicked = true;
            DisplayTimerOnTick(null, null);
        }

        private void DisplayTimerOnTick(object sender, EventArgs e)
        {
            var popupDataList = App.PopupDataList;
            var popupDataRecycleList = App.PopupDataRecycleList;

            // Only starts the show animation; whether a post is shown is decided below. An open
            // settings window keeps the popup visible even when the queue is empty.
            if (!_isShow && (popupDataList.Count > 0 || App.SettingWindow != null))
                Appear();

            // The popup stays on its current post while an image preview or the input control is
            // open, and while the mouse rests over it unless a button just forced an update.
            if (App.ImagePreviewWindow != null || InputControl.IsShow) return;
            if (DateTime.Now < _updateTimePoint) return;
            if (PopupMainGrid.IsMouseOver && !_closeButtonClicked && !_pullBackButtonClicked) return;

            if (_isShow && popupDataList.Count == 0 && App.SettingWindow == null)
            {
                Fade();
                return;
            }

            // Shows the head of the queue and records it at the front of the recycle list,
            // trimming that list to 20 entries by dropping the oldest one at the end.
            if (DateTime.Now >= _updateTimePoint && popupDataList.Count > 0)
            {
                ShowPost(popupDataList[0]);
                popupDataRecycleList.Insert(0, popupDataList[0]);
                if (popupDataRecycleList.Count > 20) popupDataRecycleList.RemoveAt(popupDataRecycleList.Count - 1);
                popupDataList.RemoveAt(0);
                _updateTimePoint = DateTime.Now + TimeSpan.FromSeconds(App.Settings.PopupFlowTime);
            }

            // These flags are reached only when no early return happened, so a click made while an
            // image preview is open still counts on a later tick.
            _closeButtonClicked = false;
            _pullBackButtonClicked = false;
        }

        private void ShowPost(PopupData data)
        {
            // The null-conditional operators let a post with no text or no image list still be
            // logged.
            Extend.Log($"【SHOWPOST:{data.PopupDataCat}】名称：{data.UserScreenName}>>时间：{data.CreatTime}>>字数：{data.Text?.Length}>>>图片:{data.Images?.Count}");

            CurrentData = data;

            PostControl.ShowPost(data);
            if (data.QuoteData != null)
            {
                RepostBorder.Visibility = Visibility.Visible;
                RepostControl.ShowPost(data.QuoteData);
            }
            else
            {
                RepostBorder.Visibility = Visibility.Collapsed;
            }

            // Each post recomputes the window size and position.
            UpdateWindowPosition();

            // Mode 1 raises the window above others once per post without leaving it always on
            // top; mode 2 keeps Topmost set.
            if (App.Settings.TopmostMode == 1)
            {
                Topmost = true;
                Topmost = false;
            }

            if (App.Settings.IsPlayPopupSound == true)
            {
                // Stopping first makes the sound play from the beginning, even if the previous
                // sound is still playing.
                PopupSoundPlayer.Stop();
                PopupSoundPlayer.Play();
            }
        }


        private void SettingsOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The cast assumes the sender is always the Settings instance; Initialize passes
            // App.Settings explicitly.
            var settings = (Settings)sender;
            switch (e.PropertyName)
            {
                case "PopupWindowPosition":
                case "PopupWindowMargin":
                case "PopupWindowWidth": UpdateWindowPosition();
                    break;
                case "UsingSkin": CurrentSkin = new Skin(settings.UsingSkin);
                    break;
                case "TopmostMode":
                    // A TopmostMode value other than 0, 1 or 2 leaves Topmost as it is.
                    switch (settings.TopmostMode)
                    {
                        case 2: Topmost = true; break;
                        case 0:
                        case 1:
                            Topmost = false;
                            break;
                    }
                    break;
            }
        }

        #endregion
            
        #region 方法

        /// <summary>
        /// 更新窗口的位置
        /// </summary>
        public void UpdateWindowPosition()
        {
            var screenSize = SystemParameters.WorkArea.Size;
            // The window always fills the full work-area height, with Top set to 0. Top and bottom
            // placement therefore come from the grid's VerticalAlignment, not from moving the
            // window.
            Height = screenSize.Height;
            // For example, a width of 300, a content margin of 10 on each side and a setting
            // margin of 5 on each side give a window width of 330.
            Width = App.Settings.PopupWindowWidth + NotifyContentParentGrid.Margin.Left + NotifyContentParentGrid.Margin.Right
                    + App.Settings.PopupWindowMargin.Left + App.Settings.PopupWindowMargin.Right;
            switch (App.Settings.PopupWindowPosition)
            {
                case Settings.PopupWindowPositionEnum.LeftBottom:
                        Left = 0;
                        Top = 0;
                        PopupMainGrid.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                case Settings.PopupWindowPositionEnum.LeftTop:
                        Left = 0;
                        Top = 0;
                        PopupMainGrid.VerticalAlignment = VerticalAlignment.Top;
                    break;
                case Settings.PopupWindowPositionEnum.RightTop:
                    Top = 0;
                    // On a work area 1920 wide, a window 330 wide gets Left 1590, which puts it
                    // flush with the right edge.
                    Left = screenSize.Width - Width;
                    PopupMainGrid.VerticalAlignment = VerticalAlignment.Top;
                    break;
                case Settings.PopupWindowPositionEnum.RightBottom:
                    Top = 0;
                    Left = screenSize.Width - Width;
                    PopupMainGrid.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
            }
        }

        /// <summary>
        /// 加载一个皮肤
        /// </summary>
        /// <param name="skin"></param>
        public void LoadSkin(Skin skin)
        {
            if (skin.IsBroken)
            {
                MessageBox.Show(skin.CurrentSkinDirectory.Name + " 皮肤加载失败！");
            }
            else
            {
                if (skin.IsDefault)
                {
                    PopupBorder.Visibility = Visibility.Visible;
                    PopupNineGridsBorder.Visibility = Visibility.Collapsed;

                    // The default skin removes all of the nine-grid margins and minimum sizes so
                    // that the content fills the plain border.
                    NotifyContentParentGrid.Margin = new Thickness(0);
                    NotifyContentParentGrid.MinHeight = 0;
                    NotifyContentParentGrid.MinWidth = 0;

                }
                else
                {
                    PopupBorder.Visibility = Visibility.Collapsed;
                    PopupNineGridsBorder.Visibility = Visibility.Visible;
                    var skinMargin = skin.ContentMargin;
                    var skinScale = skin.DpiScale;
                    PopupNineGridsBorder.BackgroundImage = skin.BackgroundImage;
                    PopupNineGridsBorder.SizingMargins = skin.SizingMargin;

                    // Skin margins are given in image pixels and are divided by DpiScale to turn
                    // them into layout units. A margin of 20 at a scale of 2 becomes 10.
                    NotifyContentParentGrid.Margin = new Thickness(
                        skinMargin.Left / skinScale, skinMargin.Top / skinScale,
                        skinMargin.Right / skinScale, skinMargin.Bottom / skinScale);
                    PopupNineGridsBorder.DpiScale = skin.DpiScale;
                    // The minimum size keeps the background image from shrinking below its own
                    // size. For example, an image 200 pixels high with top and bottom margins of
                    // 20 and 30 at scale 2 gives a MinHeight of 75.
                    NotifyContentParentGrid.MinHeight = (skin.BackgroundImage.PixelHeight - skinMargin.Top - skinMargin.Bottom) / skinScale;
                    NotifyContentParentGrid.MinWidth = (skin.BackgroundImage.PixelWidth - skinMargin.Left - skinMargin.Right) / skinScale;

                    // Only non-default skins change the dark-theme setting; choosing the default
                    // skin leaves it as it was.
                    App.Settings.IsUseDarkTheme = skin.IsUseDarkTheme;
                }

                // The window width depends on the content margin set above, so the position is
                // recomputed after every skin that loads.
                UpdateWindowPosition();
            }
            
        }
        #endregion

        #region 动画处理
        /// <summary>
        /// 显示更新
        /// </summary>
        public void Appear()
        {
            // When the popup is already showing, this only delays the next post by a full
            // PopupFlowTime instead of animating again.
            if (_isShow)
            {
                _updateTimePoint = DateTime.Now + TimeSpan.FromSeconds(App.Settings.PopupFlowTime);
            }
            else PopupStoryboard.Begin();
        }

        public void Fade()
        {
            HideStoryboard.Begin();
        }
        #endregion
    }
}
