/*
 * Shapes the JSON answer of the followed users' video posts feed so Newtonsoft.Json can fill it: a
 * list of feed entries, each with its uploader, its link, title, description and picture, and its
 * publish time in Unix seconds, which CreatTime turns into local time.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Quavarel.VividPopup.Wpf.Core
{
    /// <summary>
    /// Answer of the video posts feed of the followed users.
    /// </summary>
    public class BilibiliPostVideoMetadata : BilibiliApi.Meta
    {
        public List<Data.Feed> data { get; set; }

        public class Data
        {
            public class Feed
            {
                public Source source { get; set; }
                public Addition addition { get; set; }

                /// <summary>
                /// Unix seconds.
                /// </summary>
                public long pubdate { get; set; }

                /// <summary>
                /// JsonIgnore keeps this derived value out of serialization; for example pubdate
                /// 3600 gives one hour after the Unix epoch in UTC, then shifted to the machine's
                /// time zone.
                /// </summary>
                [JsonIgnore]
                public DateTime CreatTime => DateTimeOffset.FromUnixTimeSeconds(pubdate).LocalDateTime;

                public class Source
                {
                    public string uname { get; set; }
                    public string avatar { get; set; }
                    public long mid { get; set; }
                }

                public class Addition
                {
                    public string link { get; set; }
                    public string title { get; set; }
                    public string description { get; set; }
                    public string pic { get; set; }
                }
            }
        }
    }
}
