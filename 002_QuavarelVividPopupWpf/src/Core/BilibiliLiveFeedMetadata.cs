namespace Quavarel.VividPopup.Wpf.Core
{
    public class BilibiliLiveFeedMetadata
    {
        public class Data
        {
            public class BList
            {
                public string face { get; set; }
                public string link { get; set; }
                public string uname { get; set; }
                public string title { get; set; }
                public string cover { get; set; }
            }
        }
    }
}
