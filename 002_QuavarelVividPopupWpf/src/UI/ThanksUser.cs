/*
 * Holds one supporter's name, head image, link and notes, with no logic of its own.
 */
using System.Windows.Media.Imaging;

namespace Quavarel.VividPopup.Wpf.UI
{
    public class ThanksUser
    {
        public string Name { get; set; }
        public BitmapImage Head { get; set; }
        public string Link { get; set; }
        public string Notes { get; set; }
    }
}
