using System;

namespace Quavarel.VividPopup.Wpf.Core
{
    public class BilibiliPostVideoMetadata
    {
        public class Data
        {
            public class Feed
            {
                public Source source { get; set; }
                public Addition addition { get; set; }
                public DateTime CreatTime { get; set; }
                public class Source { public string uname { get; set; } public string avatar { get; set; } public long mid { get; set; } }
                public class Addition { public string link { get; set; } public string title { get; set; } public string description { get; set; } public string pic { get; set; } }
            }
        }
    }
}
