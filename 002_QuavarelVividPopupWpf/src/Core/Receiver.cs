/*
 * Builds one feed source per configured account, choosing the source class from the account kind
 * and passing it that account's token, URL or cookie, and starts the update check, start-up
 * statistics and thanks-list lookups through a new Updater. Construction only creates the sources;
 * Start must be called afterwards to make them begin receiving.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using static Quavarel.VividPopup.Wpf.Core.Settings;

namespace Quavarel.VividPopup.Wpf.Core
{
    internal class Receiver
    {
        public Updater CurrentUpdater { get; set; }

        private App App { get; }
        public ObservableCollection<FeedSourceBase> CurrentSources { get; set; } = new ObservableCollection<FeedSourceBase>();

        public Receiver(App app)
        {
            App = app;
            foreach (FeedAccount account in app.Settings.FeedAccounts)//绑定各数据提供源
            {
                switch (account.AccountKind)
                {
                    case FeedAccount.AccountEnum.Weibo:
                        CurrentSources.Add(new WeiboSource(App) { AccessToken = account.WeiboAccessToken });
                        break;
                    case FeedAccount.AccountEnum.Rss:
                        CurrentSources.Add(new RssSource(App) { RssUrl = account.RssUrl });
                        break;
                    case FeedAccount.AccountEnum.Bilibili:
                        CurrentSources.Add(new BilibiliSource(App) { BCookie = account.BilibiliCookie });
                        break;
                    default:
                        // Any account kind besides the three handled throws, so one unrecognised
                        // account stops the whole Receiver from being built.
                        throw new ArgumentOutOfRangeException();
                }
            }
            CurrentUpdater = new Updater(App);
            try //最新消息获取
            {
                CurrentUpdater.CheckUpdateAsync();
                CurrentUpdater.StaticsAsync();
            }
            catch (Exception ex)
            {
                // With a debugger attached the exception is rethrown; otherwise its message is
                // queued as a popup titled 错误.
                if(System.Diagnostics.Debugger.IsAttached)
                    throw;
                App.PopupDataList.Add(new PopupData(ex.Message,"错误"));
            }
            CurrentUpdater.CheckThanksUserAsync();
        }

        public void Start()
        {
            // Each source gets StartReceive in the order its account appears in the settings.
            foreach (var source in CurrentSources)
            {
               source.StartReceive();
            }
        }
    }
}
