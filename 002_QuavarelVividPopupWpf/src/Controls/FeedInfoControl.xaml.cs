/*
 * Shows one feed source in a WPF user control by binding the XAML to the source and showing at
 * most one kind icon, chosen by the source's runtime type.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Quavarel.VividPopup.Wpf.Core;

namespace Quavarel.VividPopup.Wpf.Controls
{
    /// <summary>
    /// FeedInfoControl.xaml 的交互逻辑
    /// </summary>
    public partial class FeedInfoControl : UserControl
    {
        public FeedSourceBase FeedSource
        {
            get;
            set;
        }
        public FeedInfoControl(FeedSourceBase source)
        {
            // Must run first, because LogoutButton and the icon images used below are only created
            // by this call.
            InitializeComponent();
            FeedSource = source;
            this.DataContext = FeedSource;

            FeedSource.PropertyChanged += FeedSourceOnPropertyChanged;
            LogoutButton.Click += LogoutButtonOnClick;

            // All three icons start collapsed, so a source that matches no branch below shows no
            // icon.
            KindIconBilibiliImage.Visibility=Visibility.Collapsed;
            KindIconWeiboImage.Visibility=Visibility.Collapsed;
            KindIconRssImage.Visibility=Visibility.Collapsed;

            // This is an exact type comparison, so a class derived from one of these sources
            // matches no branch.
            if (source.GetType() == typeof(WeiboSource))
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

        private void LogoutButtonOnClick(object sender, RoutedEventArgs e)
        {
            
        }

        private void FeedSourceOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }
    }
}
