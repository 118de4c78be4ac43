namespace Quavarel.VividPopup.Wpf.UI
{
    /// <summary>
    /// One supporter in the about tab: round head image with the name below.
    /// </summary>
    public partial class ThanksUserControl
    {
        public ThanksUserControl()
        {
            InitializeComponent();
        }
    }
}
