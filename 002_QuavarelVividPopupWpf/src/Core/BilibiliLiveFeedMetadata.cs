using System.Collections.Generic;

namespace Quavarel.VividPopup.Wpf.Core
{
    /// <summary>
    /// Answer of the list of followed rooms that are live now.
    /// </summary>
    public class BilibiliLiveFeedMetadata : BilibiliApi.Meta
    {
        /// <summary>
        /// Lower-case names mirror the JSON keys; data or list stays null when the answer leaves it
        /// out.
        /// </summary>
        public Data data { get; set; }

        public class Data
        {
            public List<BList> list { get; set; }

            public class BList
            {
                public string face { get; set; }
                public string link { get; set; }
                public string uname { get; set; }
                public string title { get; set; }
                public string cover { get; set; }
                public long roomid { get; set; }
            }
        }
    }
}
