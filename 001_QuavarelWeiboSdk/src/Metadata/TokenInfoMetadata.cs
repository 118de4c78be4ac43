using Newtonsoft.Json;

namespace Quavarel.WeiboSdk.Metadata
{
    /// <summary>
    /// What get_token_info answers; uid is a number on the wire.
    /// </summary>
    public class TokenInfoMetadata : BaseMetadata
    {
        [JsonProperty("uid")]
        public string Uid { get; set; }

        [JsonProperty("appkey")]
        public string AppKey { get; set; }

        [JsonProperty("scope")]
        public string Scope { get; set; }

        [JsonProperty("create_at")]
        public long CreateAt { get; set; }

        [JsonProperty("expire_in")]
        public long ExpireIn { get; set; }
    }
}
