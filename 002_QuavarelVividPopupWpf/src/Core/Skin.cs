using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Xml;

namespace Quavarel.VividPopup.Wpf.Core
{
    /// <summary>
    /// A popup skin: a folder under the user skin folder holding Config.xml and the background
    /// image, or the built-in default skin.
    /// </summary>
    public class Skin
    {
        /// <summary>
        /// Loads the skin folder <paramref name="name"/>; null or a folder that does not exist gives
        /// the default skin. A folder whose Config.xml or image cannot be read gives a broken skin.
        /// </summary>
        public Skin(string name)
        {
            var dir = name == null ? null : new DirectoryInfo(Path.Combine(AppRes.UserSkinDir, name));
            if (dir == null || !dir.Exists)
            {
                IsDefault = true;
                DisplayName = "默认皮肤";
                return;
            }

            Name = name;
            CurrentSkinDirectory = dir;
            DisplayName = name;
            try
            {
                var doc = new XmlDocument();
                doc.Load(Path.Combine(dir.FullName, "Config.xml"));
                var root = doc.DocumentElement;
                DisplayName = root.GetAttributeString("DisplayName", name);
                Author = root.GetAttributeString("Author");
                Website = root.GetAttributeString("Website");
                IsUseDarkTheme = bool.TryParse(root.GetAttributeString("IsUseDarkTheme"), out var dark) && dark;
                var popupWindow = root.SelectSingleNode("PopupWindow");
                SizingMargin = popupWindow.GetAttributeString("SizingMargin").GetThicknessFromString();
                ContentMargin = popupWindow.GetAttributeString("ContentMargin").GetThicknessFromString();
                if (double.TryParse(popupWindow.GetAttributeString("DpiScale"), NumberStyles.Float,
                    CultureInfo.InvariantCulture, out var scale)) DpiScale = scale;

                var image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri(Path.Combine(dir.FullName, popupWindow.GetAttributeString("BackgroundImage")));
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                image.Freeze();
                BackgroundImage = image;
            }
            catch (Exception e)
            {
                Extend.Log("皮肤加载失败", name, e.Message);
                IsBroken = true;
            }
        }

        /// <summary>
        /// The folder name; null for the default skin.
        /// </summary>
        public string Name { get; }
        public string DisplayName { get; set; }
        public string Author { get; set; }
        public string Website { get; set; }
        public bool IsDefault { get; set; }
        public bool IsBroken { get; }
        public DirectoryInfo CurrentSkinDirectory { get; }
        public BitmapImage BackgroundImage { get; set; }

        /// <summary>
        /// Nine-grid margins of the background image, in image pixels.
        /// </summary>
        public Thickness SizingMargin { get; set; }

        /// <summary>
        /// Space between the image edges and the popup content, in image pixels.
        /// </summary>
        public Thickness ContentMargin { get; set; }

        /// <summary>
        /// Image pixels per layout unit.
        /// </summary>
        public double DpiScale { get; set; } = 1;
        public bool? IsUseDarkTheme { get; set; } = false;

        /// <summary>
        /// Whether this is the skin in use, for the settings window's skin list.
        /// </summary>
        public bool IsApply { get; set; }
    }
}
