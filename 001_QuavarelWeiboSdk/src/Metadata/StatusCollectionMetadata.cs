using Newtonsoft.Json;
using System.Collections.Generic;

namespace Quavarel.WeiboSdk.Metadata
{
    public class StatusCollectionMetadata : BaseMetadata
    {
        [JsonProperty("statuses")]
        public List<StatusMetadata> Statuses { get; set; }
    }
}
