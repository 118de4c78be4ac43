/*
 * Shows a single feed source in a user control. The source becomes the data context so the
 * bindings resolve against it, and the control displays the kind icon that matches the source's
 * exact runtime type. If the source is some other type, no icon is shown.
 */
using System.Windows;
using System.Windows.Controls;
using Quavarel.VividPopup.Wpf.Core;
using System.ComponentModel;

namespace Quavarel.VividPopup.Wpf.UI
{
    /// <summary>
    /// Interaction logic for FeedInfoControl.xaml
    /// </summary>
    public partial class FeedInfoControl : UserControl
    {
        /// <summary>
        /// The feed source.
        /// </summary>
        public FeedSourceBase FeedSource { get; set; }

        /// <summary>
        /// FeedInfoControl
        /// </summary>
        /// <param name="source">source</param>
        public FeedInfoControl(FeedSourceBase source)
        {
            InitializeComponent();
            FeedSource = source;
            // The data context is set after InitializeComponent, so the bindings declared in the
            // markup pick up the source.
            DataContext = FeedSource;
            this.FeedSource.PropertyChanged += FeedSourceOnPropertyChanged;

            // All three icons are hidden first so that at most one is visible after the checks
            // below.
            KindIconBilibiliImage.Visibility = Visibility.Collapsed;
            KindIconWeiboImage.Visibility = Visibility.Collapsed;
            KindIconRssImage.Visibility = Visibility.Collapsed;

            // These are exact type comparisons, so a subclass of one of these sources matches no
            // branch and leaves every icon collapsed.
            if (source.GetType()==typeof(WeiboSource))
            {
                KindIconWeiboImage.Visibility = Visibility.Visible;
            }
            else if (source.GetType() == typeof(RssSource))
            {
                KindIconRssImage.Visibility = Visibility.Visible;
            }
            else if (source.GetType() == typeof(BilibiliSource))
            {
                KindIconBilibiliImage.Visibility = Visibility.Visible;
            }
        }

        private void FeedSourceOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }
}
