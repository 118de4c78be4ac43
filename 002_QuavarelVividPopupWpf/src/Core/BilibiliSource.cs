using System.Windows.Media.Imaging;

namespace Quavarel.VividPopup.Wpf.Core
{
    public class BilibiliSource : FeedSourceBase
    {
        private App App { get; }
        public BilibiliSource(App app) { App = app; }
        public string BCookie { get; set; }
        public System.Net.Http.HttpClient Client { get; set; }
        public string DedeUserId { get; set; }
        public string BiliJct { get; set; }
        public enum BiliDynamicType
        {
            CommentTerminal = 1, WithPic1 = 2, PureText = 4, VideoPost = 8, ShortVideo = 16,
            ColumnPost = 64, AudioPost = 256, Bangumini = 512, MovieGuangChuan = 2048, PgcLive = 4200
        }
        public override void StartReceive() { }
        public override void Destroy() { }
        public override string FeedInfo { get; set; }
        public override bool IsLogon { get; set; }
        public override BitmapImage UserImage { get; set; }
        public override Settings.FeedAccount GetAccountSetting() => null;
    }
}
