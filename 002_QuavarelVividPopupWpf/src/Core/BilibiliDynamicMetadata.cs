using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace Quavarel.VividPopup.Wpf.Core
{
    /// <summary>
    /// Answer of the dynamics feed of the followed users.
    /// </summary>
    public class BilibiliDynamicMetadata : BilibiliApi.Meta
    {
        public Data data { get; set; }

        /// <summary>
        /// Property names match the JSON keys, so no JsonProperty attributes are needed.
        /// </summary>
        public class Data
        {
            public List<Cards> cards { get; set; }

            public class Cards
            {
                public Desc desc { get; set; }

                /// <summary>
                /// The card as sent: a JSON string of its own, parsed into cardJson.
                /// </summary>
                public string card { get; set; }

                /// <summary>
                /// Never read from JSON. It is filled after deserialization with a dynamic token
                /// tree, or null when card is absent.
                /// </summary>
                [JsonIgnore]
                public dynamic cardJson { get; set; }

                /// <summary>
                /// Newtonsoft.Json calls this once the object has been read. Invalid JSON inside
                /// card throws and fails the whole answer.
                /// </summary>
                [OnDeserialized]
                private void OnDeserialized(StreamingContext context)
                {
                    cardJson = card == null ? null : JsonConvert.DeserializeObject(card);
                }

                public class Desc
                {
                    public int type { get; set; }
                    public int orig_type { get; set; }
                    public long dynamic_id { get; set; }

                    /// <summary>
                    /// Unix seconds.
                    /// </summary>
                    public long timestamp { get; set; }

                    /// <summary>
                    /// Converted to the machine's local time; 0 gives the Unix epoch, 1970-01-01
                    /// 00:00 UTC.
                    /// </summary>
                    [JsonIgnore]
                    public DateTime TimeStamp => DateTimeOffset.FromUnixTimeSeconds(timestamp).LocalDateTime;

                    public Profile user_profile { get; set; }
                }

                public class Profile
                {
                    public Info info { get; set; }
                }

                public class Info
                {
                    public string uname { get; set; }
                    public string face { get; set; }
                    public long uid { get; set; }
                }
            }
        }
    }
}
