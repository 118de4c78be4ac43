namespace Quavarel.VividPopup.Wpf.UI
{
    public partial class ThanksUserControl
    {
        public ThanksUserControl()
        {
            InitializeComponent();
        }
    }
}
