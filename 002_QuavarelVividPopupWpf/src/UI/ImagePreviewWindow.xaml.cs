using Quavarel.VividPopup.Wpf.Core;

namespace Quavarel.VividPopup.Wpf.UI
{
    public partial class ImagePreviewWindow
    {
        private App App { get; }
        public ImagePreviewWindow(App app) { App = app; InitializeComponent(); }
        public void Init(PopupData.ImageInfos infos, int pos) { }
    }
}
