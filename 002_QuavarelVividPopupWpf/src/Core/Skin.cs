using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Quavarel.VividPopup.Wpf.Core
{
    public class Skin
    {
        public Skin(string name) { Name = name; IsDefault = true; }
        public string Name { get; }
        public string DisplayName { get; set; }
        public string Author { get; set; }
        public string Website { get; set; }
        public bool IsDefault { get; set; }
        public bool IsBroken { get; }
        public DirectoryInfo CurrentSkinDirectory { get; }
        public BitmapImage BackgroundImage { get; set; }
        public Thickness SizingMargin { get; set; }
        public Thickness ContentMargin { get; set; }
        public double DpiScale { get; set; } = 1;
        public bool? IsUseDarkTheme { get; set; }
        public bool IsApply { get; set; }
    }
}
