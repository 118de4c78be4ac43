/*
 * Runs the settings window: it binds to the shared App settings, lists the current feed sources,
 * lets the user add or log out sources, pick or apply skins, and set where the popup sits. The
 * feed list is rebuilt from App.FeedReceiver.CurrentSources on every change, and
 * App.Settings.FeedAccounts is refilled in the same order, so each account's index matches its
 * source's index. Slider and radio handlers write straight into App.Settings. When the window
 * closes, the settings are saved to JSON, the window unhooks from the shared source collection,
 * and App.SettingWindow is cleared.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Linq;
using Quavarel.VividPopup.Wpf.Core;
using Microsoft.Win32;

namespace Quavarel.VividPopup.Wpf.UI
{
    public partial class SettingWindow
    {
        private App App { get; }

        public SettingWindow(App app)
        {
            App = app;
            // Registers itself on App before InitializeComponent, so App can find the open window
            // while it is being built.
            App.SettingWindow = this;
            InitializeComponent();
            Initialize();
        }

        private void Initialize()
        {
            DataContext = App.Settings;
            Closed += OnClosed;

            App.FeedReceiver.CurrentSources.CollectionChanged += CurrentSourcesOnCollectionChanged;
            AddWeiboFeedSourceButton.Click += AddWeiboFeedSourceButtonOnClick;
            AddBilibiliFeedSourceButton.Click += AddBilibiliFeedSourceButtonOnClick;
            AddRssFeedSourceButton.Click += AddRssFeedSourceButtonOnClick;
            // Called once by hand with null arguments to fill the panel and FeedAccounts from the
            // sources that already exist.
            CurrentSourcesOnCollectionChanged(this, null);

            SkinSelectionListBox.ItemsSource = App.AllSkins;
            
            SkinApplyButton.Click += SkinApplyButtonOnClick;
            AddSkinButton.Click += (sender, args) => Process.Start("explorer", AppRes.UserSkinDir);
            SkinEditorButton.Click += SkinEditorButtonOnClick;
            UpdateSkinListUi();

            SkinVisitWebsiteButton.Click += (sender, args) => OpenWebsite(SkinVisitWebsiteTextBlock.Text);

            // Fills the controls from the saved settings before the ValueChanged and Checked
            // handlers are attached, so this first fill does not write back into App.Settings.
            UpdatePositionTab(App.Settings.PopupWindowMargin, App.Settings.PopupWindowPosition);
            MarginLeftSlider.ValueChanged += MarginSliderOnValueChanged;
            MarginRightSlider.ValueChanged += MarginSliderOnValueChanged;
            MarginTopSlider.ValueChanged += MarginSliderOnValueChanged;
            MarginBottomSlider.ValueChanged += MarginSliderOnValueChanged;
            LeftBottomRadio.Checked += (sender, args) =>
                App.Settings.PopupWindowPosition = Settings.PopupWindowPositionEnum.LeftBottom;
            LeftTopRadio.Checked += (sender, args) =>
                App.Settings.PopupWindowPosition = Settings.PopupWindowPositionEnum.LeftTop;
            RightTopRadio.Checked += (sender, args) =>
                App.Settings.PopupWindowPosition = Settings.PopupWindowPositionEnum.RightTop;
            RightBottomRadio.Checked += (sender, args) =>
                App.Settings.PopupWindowPosition = Settings.PopupWindowPositionEnum.RightBottom;
            // Reset works through UpdatePositionTab: setting each slider and checking the
            // RightBottom radio fire the handlers above, which store a 10-unit margin on all sides
            // and the RightBottom position.
            ResetPositionButton.Click +=
                (sender, args) => UpdatePositionTab(new Thickness(10, 10, 10, 10),
                    Settings.PopupWindowPositionEnum.RightBottom);
            
            VersionText.Text = AppRes.AppVersion.ToString(3);
            var thanksUsers = App.FeedReceiver.CurrentUpdater.ThanksUsers;
            // The thanks heading is hidden when the list is null or empty; otherwise one control
            // is added per user.
            if (thanksUsers != null)
            {
                foreach (var item in thanksUsers.Select(user => new ThanksUserControl()
                {
                    NameText = {Text = user.Name},
                    HeadImage = {Source = user.Head},
                    ItemButton = {ToolTip = user.Notes}
                }))
                {
                    ThanksUsersWrapPanel.Children.Add(item);
                }

                if (thanksUsers.Count == 0) ThanksUsersText.Visibility = Visibility.Collapsed;
            }
            else ThanksUsersText.Visibility = Visibility.Collapsed;

            AboutHomeButton.Click += (sender, args) => Process.Start("http://vendor.example/");
            AboutWeiboButton.Click += (sender, args) => Process.Start("https://weibo.com/1000000000/");
            AboutMailButton.Click += (sender, args) => Process.Start("mailto:support@vendor.example");
            AboutQQButton.Click += (sender, args) => Process.Start("http://shang.qq.com/wpa/qunwpa?idkey=YOUR_QQ_GROUP_KEY");
            AboutWebsiteButton.Click += (sender, args) => Process.Start("http://vendor.example/works/");
        }

        /// <summary>
        /// Opens only absolute http or https addresses and ignores anything else. Null or blank
        /// text fails TryCreate, "example.com" without a scheme is not absolute, and a file: URI is
        /// rejected by the scheme check.
        /// </summary>
        private static void OpenWebsite(string address)
        {
            if (!Uri.TryCreate(address?.Trim(), UriKind.Absolute, out var uri)) return;
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) return;
            Process.Start(uri.AbsoluteUri);
        }

        /// <summary>
        /// Rebuilds both the UI panel and FeedAccounts from nothing on every change, so both always
        /// mirror CurrentSources entry for entry.
        /// </summary>
        private void CurrentSourcesOnCollectionChanged(object sender,
            System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            CurrentFeedSourcesPanel.Children.Clear();
            App.Settings.FeedAccounts.Clear();
            foreach (var source in App.FeedReceiver.CurrentSources)
            {
                var item = new FeedInfoControl(source);
                item.LogoutButton.Click += (o, args) =>
                {
                    source.Destroy();
                    // Must run before Remove: IndexOf finds the source only while it is still in
                    // the collection, and FeedAccounts is kept parallel to CurrentSources. Remove
                    // then raises CollectionChanged, which rebuilds everything again.
                    App.Settings.FeedAccounts.RemoveAt(App.FeedReceiver.CurrentSources.IndexOf(source));
                    App.FeedReceiver.CurrentSources.Remove(source);
                };
                CurrentFeedSourcesPanel.Children.Add(item);
                // Adds the account setting in the same loop as the control, so it lands at the
                // same index as its source.
                App.Settings.FeedAccounts.Add(source.GetAccountSetting());
            }
        }

        private void AddRssFeedSourceButtonOnClick(object sender, RoutedEventArgs e)
        {
            // At most six sources; once six exist, this button and the other two add buttons do
            // nothing. The source is started and added only if the dialog returns true. Adding it
            // triggers the rebuild, which records its account setting.
            if (App.FeedReceiver.CurrentSources.Count >= 6) return;
            var source = new RssSource(App);
            var dialog = new AddRssSourceWindow(ref source);
            if (dialog.ShowDialog() != true) return;
            source.StartReceive();
            App.FeedReceiver.CurrentSources.Add(source);
        }

        private void AddBilibiliFeedSourceButtonOnClick(object sender, RoutedEventArgs e)
        {
            if (App.FeedReceiver.CurrentSources.Count >= 6) return;
            var source = new BilibiliSource(App);
            var dialog = new AddBilibiliSourceWindow(ref source);
            if (dialog.ShowDialog() != true) return;
            source.StartReceive();
            App.FeedReceiver.CurrentSources.Add(source);
        }

        private void AddWeiboFeedSourceButtonOnClick(object sender, RoutedEventArgs e)
        {
            if (App.FeedReceiver.CurrentSources.Count >= 6) return;
            var source = new WeiboSource(App);
            var dialog = new AddWeiboSourceWindow(ref source);
            if (dialog.ShowDialog() != true) return;
            source.StartReceive();
            App.FeedReceiver.CurrentSources.Add(source);
        }

        /// <summary>
        /// Pushes a margin and position into the controls, and through their handlers into the
        /// settings. Any position that is not one of the four cases throws.
        /// </summary>
        private void UpdatePositionTab(Thickness m, Settings.PopupWindowPositionEnum pos)
        {
            MarginLeftSlider.Value = m.Left;
            MarginTopSlider.Value = m.Top;
            MarginRightSlider.Value = m.Right;
            MarginBottomSlider.Value = m.Bottom;
            switch (pos)
            {
                case Settings.PopupWindowPositionEnum.LeftBottom:
                    LeftBottomRadio.IsChecked = true;
                    break;
                case Settings.PopupWindowPositionEnum.LeftTop:
                    LeftTopRadio.IsChecked = true;
                    break;
                case Settings.PopupWindowPositionEnum.RightTop:
                    RightTopRadio.IsChecked = true;
                    break;
                case Settings.PopupWindowPositionEnum.RightBottom:
                    RightBottomRadio.IsChecked = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Clears IsApply on every skin, then flags and selects the one whose Name matches the
        /// popup's current skin. Refresh redraws the list so the changed flags show.
        /// </summary>
        private void UpdateSkinListUi()
        {
            var allSkins = App.AllSkins;
            foreach (var skin in allSkins)
            {
                skin.IsApply = false;
                if (App.NotifyWindow.CurrentSkin.Name != skin.Name) continue;
                SkinSelectionListBox.SelectedIndex = allSkins.IndexOf(skin);
                skin.IsApply = true;
            }

            SkinSelectionListBox.Items.Refresh();
        }

        private void OnClosed(object sender, EventArgs eventArgs)
        {
            App.Settings.SaveToJsonFile();
            // The collection lives on App and outlives this window, so the handler must be removed
            // or it would keep updating a closed window.
            App.FeedReceiver.CurrentSources.CollectionChanged -= CurrentSourcesOnCollectionChanged;
            App.SettingWindow = null;
        }

        private void SkinApplyButtonOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            // SelectedIndex is used directly as the index into AllSkins; with no selection there is
            // nothing to apply.
            if (SkinSelectionListBox.SelectedIndex < 0) return;
            // Only the skin name is stored in the settings; the list is then redrawn against the
            // popup's current skin.
            App.Settings.UsingSkin = App.AllSkins[SkinSelectionListBox.SelectedIndex].Name;
            UpdateSkinListUi();
        }

        private void SkinEditorButtonOnClick(object sender, RoutedEventArgs routedEventArgs)
        {
            // Keeps a single editor: it is created when App has none, otherwise the open one is
            // brought forward. The editor clears App.SkinEditorWindow when it closes.
            if (App.SkinEditorWindow == null)
            {
                App.SkinEditorWindow = new SkinEditorWindow(App);
                App.SkinEditorWindow.Show();
            }
            else
            {
                App.SkinEditorWindow.Activate();
            }
        }

        /// <summary>
        /// Shared by all four sliders. Each change rebuilds the whole Thickness from every slider,
        /// in the order left, top, right, bottom.
        /// </summary>
        private void MarginSliderOnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> routedPropertyChangedEventArgs)
        {
            App.Settings.PopupWindowMargin = new Thickness(MarginLeftSlider.Value, MarginTopSlider.Value,
                MarginRightSlider.Value, MarginBottomSlider.Value);
        }
    }
}
