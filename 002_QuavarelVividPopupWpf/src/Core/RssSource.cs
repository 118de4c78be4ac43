using System.Windows.Media.Imaging;

namespace Quavarel.VividPopup.Wpf.Core
{
    public class RssSource : FeedSourceBase
    {
        private App App { get; }
        public RssSource(App app) { App = app; }
        public string RssUrl { get; set; }
        public override void StartReceive() { }
        public override void Destroy() { }
        public override string FeedInfo { get; set; }
        public override bool IsLogon { get; set; }
        public override BitmapImage UserImage { get; set; }
        public override Settings.FeedAccount GetAccountSetting() => null;
    }
}
