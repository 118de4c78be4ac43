/*
 * Polls one RSS or Atom feed: each DispatcherTimer tick downloads RssUrl, on the first successful
 * read takes the feed's title and image for the account list, and passes unseen items to
 * App.PopupDataList. _seenKeys grows across ticks with a key for every item read, so each item
 * pops up once. StartReceive runs one tick at once and starts the timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.ServiceModel.Syndication;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml;
using static Quavarel.VividPopup.Wpf.Core.Settings;

namespace Quavarel.VividPopup.Wpf.Core
{
    /// <summary>
    /// Polls one RSS or Atom feed on a timer and turns each new item into a popup.
    /// </summary>
    public class RssSource : FeedSourceBase
    {
        /// <summary>
        /// One static client serves every instance and the LoadFeedAsync calls made by the add
        /// dialog.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// Keys of the items already seen; null means nothing loaded yet.
        /// </summary>
        private HashSet<string> _seenKeys;

        private App App { get; }

        private DispatcherTimer RefreshTimer { get; } = new DispatcherTimer();

        public string RssUrl { get; set; }

        public RssSource(App app)
        {
            App = app;
            RefreshTimer.Interval = TimeSpan.FromMinutes(App.Settings.WeiboRefreshTime);
            RefreshTimer.Tick += RefreshTimerOnTick;
            App.Settings.PropertyChanged += SettingsOnPropertyChanged;
        }

        /// <summary>
        /// Downloads and reads the feed; throws when the address cannot be read as a feed.
        /// </summary>
        public static async Task<SyndicationFeed> LoadFeedAsync(string url)
        {
            // The whole body is read into memory before XmlReader parses it; SyndicationFeed.Load
            // accepts both RSS 2.0 and Atom 1.0.
            using var stream = new MemoryStream(await Client.GetByteArrayAsync(url));
            using var reader = XmlReader.Create(stream);
            return SyndicationFeed.Load(reader);
        }

        private void SettingsOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Settings.WeiboRefreshTime))
                RefreshTimer.Interval = TimeSpan.FromMinutes(App.Settings.WeiboRefreshTime);
        }

        /// <summary>
        /// First fetch: the newest 2 items; later: every item not seen before.
        /// </summary>
        private async void RefreshTimerOnTick(object sender, EventArgs eventArgs)
        {
            if (string.IsNullOrEmpty(RssUrl))
                return;
            try
            {
                var feed = await LoadFeedAsync(RssUrl);
                if (!IsLogon)
                {
                    // Done only until the first successful read sets IsLogon; a feed without a
                    // title is listed by its address.
                    FeedInfo = feed.Title?.Text ?? RssUrl;
                    // Only an absolute image address is used; otherwise UserImage stays unset.
                    if (feed.ImageUrl?.IsAbsoluteUri == true)
                        UserImage = new BitmapImage(feed.ImageUrl);
                    IsLogon = true;
                }
                // Untitled items are dropped since GetKey may fall back to the title; newest first
                // by publish date, then by last update.
                var items = feed.Items.Where(i => i.Title != null)
                    .OrderByDescending(i => i.PublishDate).ThenByDescending(i => i.LastUpdatedTime).ToList();
                var newItems = _seenKeys == null ? items.Take(2) : items.Where(i => !_seenKeys.Contains(GetKey(i)));
                // Reverse makes the oldest new item pop up first.
                foreach (var item in newItems.Reverse())
                    App.PopupDataList.InsertByDate(new PopupData(item, feed));
                // Keys are only added, so an item that leaves the feed and comes back is not shown
                // again.
                _seenKeys ??= new HashSet<string>();
                _seenKeys.UnionWith(items.Select(GetKey));
            }
            catch (Exception e)
            {
                Extend.Log("RssSource 获取失败", RssUrl, e.Message);
                App.PopupDataList.InsertByDate(new PopupData("Rss获取失败，信息：" + e.Message, FeedInfo));
            }
        }

        private static string GetKey(SyndicationItem item)
        {
            // Id first, then the first link's address, then the title; two items with the same
            // title and no id or link share one key.
            return item.Id ?? item.Links.FirstOrDefault()?.Uri.OriginalString ?? item.Title.Text;
        }

        public override void StartReceive()
        {
            RefreshTimerOnTick(this, null);
            RefreshTimer.Start();
        }

        public override void Destroy()
        {
            RefreshTimer.Stop();
        }

        public override FeedAccount GetAccountSetting()
        {
            return new FeedAccount
            {
                AccountKind = FeedAccount.AccountEnum.Rss,
                RssUrl = RssUrl
            };
        }
    }
}
