/*
 * Puts the app's icon in the notification area and routes its events to the app's windows. A
 * single click or the show-window menu item shows the notify window, and a double click or the
 * settings item opens or focuses the settings window. The exit item saves the settings and then
 * closes the notify window. When no feed accounts are configured, the constructor queues a welcome
 * popup and opens settings at once.
 */
using Quavarel.VividPopup.Wpf.UI;
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Application = System.Windows.Application;
using MenuItem = System.Windows.Forms.MenuItem;


namespace Quavarel.VividPopup.Wpf.Core
{
    public class TrayIcon : IDisposable
    {
        private NotifyIcon NotifyIcon { get; }
        private App App { get; }

        public TrayIcon(App app)
        {
            App = app;
            NotifyIcon = new NotifyIcon
            {
                Icon = new System.Drawing.Icon(System.IO.Path.Combine(AppRes.AppDir, @"Assets\vividpopup-icon.ico")),
                Text = AppRes.AppDisplayName,
                Visible = true
            };
            NotifyIcon.Click += (sender, args) => App.NotifyWindow.Appear();
            NotifyIcon.DoubleClick += NotifyIconOnDoubleClick;
            var exitMenuItem = new MenuItem("退出", Exit);
            // The settings item reuses the double-click handler, passing null event arguments,
            // which that handler never reads.
            var optionMenuItem = new MenuItem("设置", (sender, args) => NotifyIconOnDoubleClick(this, null));
            var showWindowItem = new MenuItem("显示通知窗", (sender, args) => App.NotifyWindow.Appear());
            NotifyIcon.ContextMenu = new ContextMenu(new[] { showWindowItem, optionMenuItem, exitMenuItem });
            if (app.Settings.FeedAccounts.Count == 0) //第一次运行，弹出配置窗口。
            {
                App.PopupDataList.Add(new PopupData("欢迎使用新博速读，您可以双击通知栏图标进行账号登陆和设置~",
                    AppRes.AppDisplayName));
                NotifyIconOnDoubleClick(this, null);
            }
        }

        private void NotifyIconOnDoubleClick(object sender, EventArgs e)
        {
            // App.SettingWindow acts as the single-instance guard: a new window is created only
            // while it is null, and otherwise the existing window is just brought to the front.
            if (App.SettingWindow == null)
            {
                App.SettingWindow = new SettingWindow(App);
                App.SettingWindow.Show();
                App.SettingWindow.Activate();
            }
            else
            {
                App.SettingWindow.Activate();
            }
        }

        private void Exit(object sender, EventArgs e)
        {
            // Settings are saved before the notify window closes.
            App.Settings.SaveToJsonFile();
            App.NotifyWindow?.Close();
        }

        public void Dispose()
        {
            // Disposing the NotifyIcon removes the icon from the notification area.
            NotifyIcon.Dispose();
        }
    }
}
