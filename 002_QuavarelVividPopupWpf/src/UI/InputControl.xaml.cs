using Quavarel.VividPopup.Wpf.Core;

namespace Quavarel.VividPopup.Wpf.UI
{
    public partial class InputControl
    {
        public enum SentType { Comment, Repost }
        public bool IsShow { get; private set; }
        public InputControl() { InitializeComponent(); }
        public void Show(PopupData data, SentType type) { }
    }
}
