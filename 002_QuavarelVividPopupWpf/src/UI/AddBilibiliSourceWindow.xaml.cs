using Quavarel.VividPopup.Wpf.Core;

namespace Quavarel.VividPopup.Wpf.UI
{
    public partial class AddBilibiliSourceWindow
    {
        public AddBilibiliSourceWindow(ref BilibiliSource source) { InitializeComponent(); }
    }
}
