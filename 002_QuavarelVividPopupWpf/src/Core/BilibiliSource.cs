/*
 * Polls a signed-in Bilibili account with a cookie pasted from the browser. The BCookie setter
 * puts the cookie on every request of one HttpClient and reads the user id and csrf token out of
 * it. Each DispatcherTimer tick signs in when needed, then reads new dynamics and newly live rooms
 * and hands each to App.PopupDataList, with _latestDynamicId and _liveRoomIds remembering what was
 * shown. StartReceive runs one tick at once and starts the timer; Destroy stops it and clears the
 * cookie and sign-in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using static Quavarel.VividPopup.Wpf.Core.Settings;

namespace Quavarel.VividPopup.Wpf.Core
{
    /// <summary>
    /// Polls the dynamics and the live rooms of the followed users with the user's browser cookie.
    /// </summary>
    public class BilibiliSource : FeedSourceBase
    {
        /// <summary>
        /// Highest dynamic id already shown; 0 means nothing loaded yet.
        /// </summary>
        private long _latestDynamicId;

        /// <summary>
        /// Rooms live at the last fetch; null means nothing loaded yet.
        /// </summary>
        private HashSet<long> _liveRoomIds;

        private App App { get; }

        private DispatcherTimer RefreshTimer { get; } = new DispatcherTimer();

        public BilibiliSource(App app)
        {
            App = app;
            // UseCookies is off so the handler keeps no cookie container of its own; the cookie
            // goes out only as the raw header set in BCookie.
            Client = new HttpClient(new HttpClientHandler { UseCookies = false });
            Client.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/5.0 (Windows NT 10.0; Win64; x64)");
            Client.DefaultRequestHeaders.Referrer = new Uri("https://t.bilibili.com/");
            // The interval is the WeiboRefreshTime setting in minutes, and
            // SettingsOnPropertyChanged updates it when that setting changes.
            RefreshTimer.Interval = TimeSpan.FromMinutes(App.Settings.WeiboRefreshTime);
            RefreshTimer.Tick += RefreshTimerOnTick;
            App.Settings.PropertyChanged += SettingsOnPropertyChanged;
        }

        private string _bCookie;

        /// <summary>
        /// The cookie string copied from the browser; every request of Client sends it.
        /// </summary>
        public string BCookie
        {
            get => _bCookie;
            set
            {
                _bCookie = value;
                // Removing first leaves at most one Cookie header, and a null or empty value
                // leaves none; TryAddWithoutValidation lets the raw browser string through
                // unparsed.
                Client.DefaultRequestHeaders.Remove("Cookie");
                if (!string.IsNullOrEmpty(value))
                    Client.DefaultRequestHeaders.TryAddWithoutValidation("Cookie", value);
                // Both are read back from the new cookie, so they become null when it is cleared
                // or lacks those names.
                DedeUserId = GetCookieValue("DedeUserID");
                BiliJct = GetCookieValue("bili_jct");
            }
        }

        public HttpClient Client { get; }

        /// <summary>
        /// The signed-in user's id.
        /// </summary>
        public string DedeUserId { get; private set; }

        /// <summary>
        /// The csrf token that posts must carry.
        /// </summary>
        public string BiliJct { get; private set; }

        /// <summary>
        /// Bilibili's dynamic type numbers.
        /// </summary>
        public enum BiliDynamicType
        {
            CommentTerminal = 1, WithPic1 = 2, PureText = 4, VideoPost = 8, ShortVideo = 16,
            ColumnPost = 64, AudioPost = 256, Bangumini = 512, MovieGuangChuan = 2048, PgcLive = 4200
        }

        private string GetCookieValue(string name)
        {
            // Splits on ';', trims each part and splits it at the first '=' only, so a value
            // holding '=' stays whole; e.g. 'a=1; DedeUserID=42' gives '42'. A missing name or
            // null cookie gives null, and the first match wins.
            return BCookie?.Split(';').Select(part => part.Trim().Split(new[] { '=' }, 2))
                .FirstOrDefault(pair => pair.Length == 2 && pair[0] == name)?[1];
        }

        private void SettingsOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Settings.WeiboRefreshTime))
                RefreshTimer.Interval = TimeSpan.FromMinutes(App.Settings.WeiboRefreshTime);
        }

        /// <summary>
        /// Reads the account behind the cookie; returns null when signed in, else why not.
        /// </summary>
        internal async Task<string> LogonAsync()
        {
            try
            {
                var nav = await BilibiliApi.GetMetaAsync<BilibiliApi.NavMeta>(Client, BilibiliApi.Nav);
                // A null answer, null data or isLogin not true all count as not signed in; the
                // answer's message goes into the returned text.
                if (nav?.data?.isLogin != true)
                    return $"Cookie 无效或已过期（{nav?.message}）";
                FeedInfo = nav.data.uname;
                try
                {
                    // A bad avatar address is only logged, so sign-in still succeeds without the
                    // picture.
                    UserImage = new BitmapImage(new Uri(nav.data.face));
                }
                catch (Exception e)
                {
                    Extend.Log("BilibiliSource 设置UserImage异常", e.Message);
                }
                IsLogon = true;
                Extend.Log("哔哩哔哩登录成功", FeedInfo);
                return null;
            }
            catch (Exception e)
            {
                // Errors come back as text instead of throwing, so callers treat every non-null
                // return alike.
                return e.Message;
            }
        }

        /// <summary>
        /// With no cookie the tick does nothing. While not signed in, each tick tries LogonAsync; a
        /// failure posts an error popup and skips fetching until a later tick succeeds.
        /// </summary>
        private async void RefreshTimerOnTick(object sender, EventArgs eventArgs)
        {
            if (string.IsNullOrEmpty(BCookie))
                return;
            if (!IsLogon)
            {
                var error = await LogonAsync();
                if (error != null)
                {
                    Extend.Log("哔哩哔哩登录失败", error);
                    App.PopupDataList.InsertByDate(new PopupData("哔哩哔哩登录失败，信息：" + error, AppRes.AppDisplayName));
                    return;
                }
            }
            await ReadDynamicsAsync();
            await ReadLivesAsync();
        }

        /// <summary>
        /// First fetch: the newest 2 dynamics; later: every dynamic above the highest id shown.
        /// </summary>
        private async Task ReadDynamicsAsync()
        {
            try
            {
                var meta = await BilibiliApi.GetMetaAsync<BilibiliDynamicMetadata>(Client, string.Format(BilibiliApi.DynamicNew, DedeUserId));
                if (meta.code != 0)
                    throw new Exception(meta.message);
                // Cards without desc are dropped because the filter and orderings read
                // desc.dynamic_id.
                var cards = (meta.data?.cards ?? new List<BilibiliDynamicMetadata.Data.Cards>()).Where(c => c.desc != null);
                // Example: a first fetch with ids 5, 9, 7 takes 9 and 7; later, with
                // _latestDynamicId 9, only ids above 9 pass.
                cards = _latestDynamicId == 0
                    ? cards.OrderByDescending(c => c.desc.dynamic_id).Take(2)
                    : cards.Where(c => c.desc.dynamic_id > _latestDynamicId);
                // Shown oldest first, so _latestDynamicId ends at the highest id shown; ToList
                // runs the query, which reads _latestDynamicId, before the loop changes it.
                foreach (var card in cards.OrderBy(c => c.desc.dynamic_id).ToList())
                {
                    App.PopupDataList.InsertByDate(new PopupData(card, this));
                    _latestDynamicId = card.desc.dynamic_id;
                }
            }
            catch (Exception e)
            {
                Extend.Log("BilibiliSource 动态获取失败", e.Message);
                App.PopupDataList.InsertByDate(new PopupData("哔哩哔哩动态获取失败，信息：" + e.Message, AppRes.AppDisplayName));
            }
        }

        /// <summary>
        /// First fetch: the first 2 live rooms; later: rooms that were not live at the last fetch.
        /// </summary>
        private async Task ReadLivesAsync()
        {
            try
            {
                var meta = await BilibiliApi.GetMetaAsync<BilibiliLiveFeedMetadata>(Client, BilibiliApi.LiveFeed);
                if (meta.code != 0)
                    throw new Exception(meta.message);
                var lives = meta.data?.list ?? new List<BilibiliLiveFeedMetadata.Data.BList>();
                // While _liveRoomIds is null only the first 2 rooms in list order pop up;
                // afterwards only rooms missing from the last set do.
                var newLives = _liveRoomIds == null ? lives.Take(2) : lives.Where(l => !_liveRoomIds.Contains(l.roomid));
                foreach (var live in newLives)
                    App.PopupDataList.InsertByDate(new PopupData(live));
                // Replaced with this fetch's rooms, so a room that goes offline and comes live
                // again pops up again.
                _liveRoomIds = new HashSet<long>(lives.Select(l => l.roomid));
            }
            catch (Exception e)
            {
                Extend.Log("BilibiliSource 直播获取失败", e.Message);
                App.PopupDataList.InsertByDate(new PopupData("哔哩哔哩直播获取失败，信息：" + e.Message, AppRes.AppDisplayName));
            }
        }

        public override void StartReceive()
        {
            // The first tick is not awaited, so the timer starts while it is still fetching.
            RefreshTimerOnTick(this, null);
            RefreshTimer.Start();
        }

        /// <summary>
        /// Stops polling and forgets the cookie.
        /// </summary>
        public override void Destroy()
        {
            RefreshTimer.Stop();
            // Going through the setter also removes the Cookie header and clears DedeUserId and
            // BiliJct.
            BCookie = null;
            IsLogon = false;
        }

        public override FeedAccount GetAccountSetting()
        {
            return new FeedAccount
            {
                AccountKind = FeedAccount.AccountEnum.Bilibili,
                BilibiliCookie = BCookie
            };
        }
    }
}
