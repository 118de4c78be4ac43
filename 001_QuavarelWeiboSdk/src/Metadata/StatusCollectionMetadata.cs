using Newtonsoft.Json;
using System.Collections.Generic;

namespace Quavarel.WeiboSdk.Metadata
{
    public class StatusCollectionMetadata : BaseMetadata
    {
        [JsonProperty("statuses")]
        public List<StatusMetadata> Statuses { get; set; }

        /// <summary>
        /// repost_timeline answers its list under "reposts"; it lands in Statuses too.
        /// </summary>
        [JsonProperty("reposts")]
        private List<StatusMetadata> Reposts { set => Statuses = value; }
    }
}
