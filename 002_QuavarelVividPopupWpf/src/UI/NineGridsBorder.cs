using System.Windows;
using System.Windows.Media.Imaging;

namespace Quavarel.VividPopup.Wpf.UI
{
    public class NineGridsBorder : FrameworkElement
    {
        public BitmapSource BackgroundImage { get; set; }
        public Thickness SizingMargins { get; set; }
        public double DpiScale { get; set; } = 1;
    }
}
