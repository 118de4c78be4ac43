using Quavarel.VividPopup.Wpf.Core;

namespace Quavarel.VividPopup.Wpf.UI
{
    public partial class AddWeiboSourceWindow
    {
        public AddWeiboSourceWindow(ref WeiboSource source) { InitializeComponent(); }
    }
}
