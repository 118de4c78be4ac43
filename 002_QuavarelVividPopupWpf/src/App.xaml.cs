using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Newtonsoft.Json;
using Quavarel.VividPopup.Wpf.Core;
using Quavarel.VividPopup.Wpf.UI;

namespace Quavarel.VividPopup.Wpf
{
    /// <summary>
    /// The start: loads the settings, then builds the popup window, the feed receiver and the tray icon.
    /// </summary>
    public partial class App
    {
        public Settings Settings { get; private set; }

        /// <summary>
        /// Posts waiting to be shown, oldest first.
        /// </summary>
        public PopupDataList PopupDataList { get; } = new PopupDataList();

        /// <summary>
        /// Posts already shown, newest first, for pull-back.
        /// </summary>
        public PopupDataList PopupDataRecycleList { get; } = new PopupDataList();

        public List<Skin> AllSkins { get; private set; }

        internal Receiver FeedReceiver { get; private set; }

        public NotifyWindow NotifyWindow { get; private set; }

        public TrayIcon TrayIcon { get; private set; }

        public SettingWindow SettingWindow { get; set; }

        public SkinEditorWindow SkinEditorWindow { get; set; }

        public ImagePreviewWindow ImagePreviewWindow { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // A missing settings file gives defaults; a malformed one throws here, before any
            // window exists.
            Settings = File.Exists(AppRes.AppSettingJsonFilePath)
                ? JsonConvert.DeserializeObject<Settings>(File.ReadAllText(AppRes.AppSettingJsonFilePath))
                : new Settings();
            // The built-in skin, with a null name, always comes first, then one skin per folder in
            // UserSkinDir. GetDirectories throws if that folder is missing.
            AllSkins = new[] { new Skin(null) }
                .Concat(Directory.GetDirectories(AppRes.UserSkinDir).Select(dir => new Skin(Path.GetFileName(dir))))
                .ToList();
            FeedReceiver = new Receiver(this);
            NotifyWindow = new NotifyWindow(this);
            // Closing the popup window ends the whole app.
            NotifyWindow.Closed += (sender, args) => Shutdown();
            NotifyWindow.Show();
            TrayIcon = new TrayIcon(this);
            // Started last, once the windows and the tray icon are built.
            FeedReceiver.Start();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // TrayIcon is null if startup stopped before it was built.
            TrayIcon?.Dispose();
            base.OnExit(e);
        }
    }
}
