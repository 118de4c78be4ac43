using System;
using System.IO;
using System.Reflection;

namespace Quavarel.VividPopup.Wpf.Core
{
    /// <summary>
    /// The program's names, version and places on disk.
    /// </summary>
    public static class AppRes
    {
        public const string AppDisplayName = "新博速读";

        public static Version AppVersion { get; } = Assembly.GetExecutingAssembly().GetName().Version;

        /// <summary>
        /// The folder of the exe, where Assets\ lies.
        /// </summary>
        public static string AppDir { get; } = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// Base address of update.json and thanklist.xml.
        /// </summary>
        public const string AppSaeUrl = "http://popup.example/weibopopup/";

        public static string AppDataDir { get; } = Directory.CreateDirectory(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VividPopup")).FullName;

        public static string AppSettingJsonFilePath { get; } = Path.Combine(AppDataDir, "Settings.json");

        /// <summary>
        /// One folder a skin, each with its Config.xml and image.
        /// </summary>
        public static string UserSkinDir { get; } = Directory.CreateDirectory(Path.Combine(AppDataDir, "Skins")).FullName;
    }
}
