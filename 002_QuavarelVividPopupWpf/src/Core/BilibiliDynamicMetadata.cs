using System;

namespace Quavarel.VividPopup.Wpf.Core
{
    public class BilibiliDynamicMetadata
    {
        public class Data
        {
            public class Cards
            {
                public Desc desc { get; set; }
                public dynamic cardJson { get; set; }
                public class Desc
                {
                    public int type { get; set; }
                    public int orig_type { get; set; }
                    public long dynamic_id { get; set; }
                    public DateTime TimeStamp { get; set; }
                    public Profile user_profile { get; set; }
                }
                public class Profile { public Info info { get; set; } }
                public class Info { public string uname { get; set; } public string face { get; set; } public long uid { get; set; } }
            }
        }
    }
}
