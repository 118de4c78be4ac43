/*
 * Polls the logged-in account's friends timeline on a DispatcherTimer and inserts statuses into
 * the app's popup list by date. StartReceive runs one poll at once and then starts the timer. Each
 * tick logs on if needed, fetches up to 50 statuses, and uses _latestId, the highest status id
 * already shown, so later ticks add only newer ones. Logon checks AccessToken, loads emotions and
 * the user's profile, and sets IsLogon, FeedInfo and UserImage. Logout and Destroy clear the
 * token, and Destroy also stops the timer. The interval follows Settings.WeiboRefreshTime plus
 * random jitter.
 */
using Quavarel.WeiboSdk;
using Quavarel.WeiboSdk.Metadata;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using static Quavarel.VividPopup.Wpf.Core.Settings;

namespace Quavarel.VividPopup.Wpf.Core
{
    public class WeiboSource : FeedSourceBase
    {
        private const string AppKey = "YOUR_APP_KEY";
        private const string AppSecret = "YOUR_APP_SECRET";
        private const string CallBackUrl = "http://popup.example/weibopopup/authok.php";

        /// <summary>
        /// Zero means nothing has been shown yet and selects the initial-load branch of the tick.
        /// </summary>
        private ulong _latestId;

        public WeiboApp Client { get; set; }

        public string AccessToken { get; set; }

        public UserMetadata LogonedUser { get; set; } = new UserMetadata();

        public List<EmotionMetadata> Emotions { get; set; }

        private App App { get; }

        private DispatcherTimer RefreshTimer { get; } = new DispatcherTimer();

        public WeiboSource(App app)
        {
            App = app;
            Client = new WeiboApp(AppKey, AppSecret, CallBackUrl);
            // WeiboRefreshTime is read as minutes; the PropertyChanged handler keeps the interval
            // in step when that setting changes.
            RefreshTimer.Interval = TimeSpan.FromMinutes(App.Settings.WeiboRefreshTime);
            RefreshTimer.Tick += RefreshTimerOnTick;
            App.Settings.PropertyChanged += SettingsOnPropertyChanged;
        }

        private void SettingsOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var set = (Settings)sender;
            if(e.PropertyName == nameof(set.WeiboRefreshTime))
            {
                RefreshTimer.Interval = TimeSpan.FromMinutes(set.WeiboRefreshTime);
            }
        }

        internal async void RefreshTimerOnTick(object sender, EventArgs eventArgs)
        {
            if (Client == null)
                return;
            if (!IsLogon)
                Logon();
            Extend.Log("开始获取 Timeline Client.Statues.ShowTimelineAsync");
            try
            {
                StatusCollectionMetadata statuses = await Client.Statues.ShowTimelineAsync(type: TimelineType.Friends, sinceId: null, maxId: null, count: 50);
                // On an unsuccessful response _latestId is left as it was, so the next tick
                // compares against the same id.
                if (statuses.IsSuccess)
                {
                    if (_latestId == 0) //装载最新几条记录
                    {
                        // On first load statuses without a user are dropped, the two newest by
                        // numeric id are kept (twenty under a debugger), and these are put back in
                        // ascending order so _latestId ends at the newest; ids 105, 103 and 101
                        // insert 103, then 105, leaving _latestId at 105.
                        foreach (var status in statuses.Statuses.Where(s => s.User!=null).OrderByDescending(s => ulong.Parse(s.Id)).Take(Debugger.IsAttached ? 20 : 2).OrderBy(s => ulong.Parse(s.Id)))
                        {
                            App.PopupDataList.InsertByDate(new PopupData(status, this));
                            _latestId = ulong.Parse(status.Id);
                        }
                    }
                    else
                    {
                        // Later ticks take only ids above _latestId, in ascending order, so
                        // _latestId ends at the largest; with _latestId 105 and fetched ids 107,
                        // 106 and 104, ids 106 and 107 are inserted and _latestId becomes 107.
                        foreach (var status in statuses.Statuses.Where(s=>s.User!=null).Where(s=> ulong.Parse(s.Id)> _latestId).OrderBy(s => ulong.Parse(s.Id)))
                        {
                            App.PopupDataList.InsertByDate(new PopupData(status, this));
                                _latestId = ulong.Parse(status.Id);
                            }
                        }
                }
                else
                {
                    Extend.Log("ShowTimelineAsync失败，异常:{0}", statuses.ErrorMessage);
                    App.PopupDataList.InsertByDate(new PopupData("微博列表获取失败，信息：" + statuses.ErrorMessage, AppRes.AppDisplayName));
                }
            }
            catch (Exception e)
            {
                Extend.Log("ShowTimelineAsync失败，异常:" + e.Message);
                App.PopupDataList.InsertByDate(new PopupData("微博列表获取失败，信息：" + e.Message, AppRes.AppDisplayName));
            }
            // After every tick the interval becomes the setting plus Next(-20, 20) seconds, whose
            // upper bound is exclusive; with a five-minute setting the next tick comes after
            // between 4:40 and 5:19.
            RefreshTimer.Interval = TimeSpan.FromMinutes(App.Settings.WeiboRefreshTime)+TimeSpan.FromSeconds((new Random()).Next(-20,20));
        }

        internal async void Logon()//微博登陆
        {
            // With no token the method returns and IsLogon stays false, so every tick calls Logon
            // again.
            if (string.IsNullOrEmpty(AccessToken))
                return;
            Client.AccessToken = AccessToken;
            TokenInfoMetadata meta = await Client.Auth.VerifyAccessTokenValidAsync();
            if(!meta.IsSuccess)
                App.PopupDataList.InsertByDate(new PopupData("微博登录失败，信息：" + meta.ErrorMessage, AppRes.AppDisplayName));
            if (!meta.IsSuccess)
                return;
            Extend.Log("验证微博 AccessToken 成功");
            Emotions = (await Client.Statues.ReadEmotionsAsync(null)).Items;
            // A failed emotions load is only logged and does not stop the login.
            Extend.Log(Emotions?.Count > 0 ? "获取微博表情成功" : "获取微博表情失败！！");
            var user = await Client.User.ShowInfoByUid(meta.Uid);
            if(!user.IsSuccess)
                App.PopupDataList.InsertByDate(new PopupData("微博登录失败，信息：" + user.ErrorMessage, AppRes.AppDisplayName));
            if (!user.IsSuccess)
                return;
            // IsLogon is set only after both the token check and the profile lookup have
            // succeeded.
            IsLogon = true;
            LogonedUser = user;
            FeedInfo = user.Name;
            try
            {
                UserImage =new BitmapImage(new Uri(user.AvatarLarge));
            }
            catch (Exception e)
            {
                // If the avatar URI is invalid, UserImage keeps its earlier value and the welcome
                // popup below may get a null image path.
                Extend.Log("WeiboSource 设置UserImage异常",e.Message);
            }
            App.PopupDataList.InsertByDate(new PopupData("微博登录成功！" + user.ScreenName + "，欢迎你^_^",
                "新博速读", UserImage?.UriSource?.OriginalString));
        }

        internal void Logout()
        {
            // The token is cleared on both the source and the client, so a later GetAccountSetting
            // returns an account with no token.
            AccessToken = null;
            Client.AccessToken = null;
            IsLogon = false;
            LogonedUser = null;
        }

        public override void StartReceive()
        {
            // The first poll runs at once rather than waiting a full interval for the timer's
            // first tick.
            RefreshTimerOnTick(this, null);
            RefreshTimer.Start();
        }

        public override void Destroy()
        {
            Logout();
            RefreshTimer.Stop();
        }

        private string _feedInfo;

        public override string FeedInfo
        {
            get => _feedInfo;
            set => SetField(ref _feedInfo, value);
        }

        private bool _isLogon;

        public override bool IsLogon
        {
            get => _isLogon;
            set => SetField(ref _isLogon, value);
        }

        private BitmapImage _userImage;

        public override BitmapImage UserImage
        {
            get => _userImage;
            set => SetField(ref _userImage, value);
        }

        /// <summary>
        /// Produces the account entry a Receiver turns back into a WeiboSource, carrying only the
        /// current token.
        /// </summary>
        public override FeedAccount GetAccountSetting()
        {
            return new FeedAccount
            {
                AccountKind = FeedAccount.AccountEnum.Weibo,
                WeiboAccessToken = AccessToken
            };
        }
    }
}
