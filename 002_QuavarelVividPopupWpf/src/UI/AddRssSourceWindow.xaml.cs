using Quavarel.VividPopup.Wpf.Core;

namespace Quavarel.VividPopup.Wpf.UI
{
    public partial class AddRssSourceWindow
    {
        public AddRssSourceWindow(ref RssSource source) { InitializeComponent(); }
    }
}
