using Newtonsoft.Json;

namespace Quavarel.WeiboSdk.Metadata
{
    public class AccessTokenMetadata : BaseMetadata
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        /// <summary>
        /// Lifetime of the token in seconds, as OAuth 2.0 defines expires_in.
        /// </summary>
        [JsonProperty("expires_in")]
        public long ExpiresIn { get; set; }

        [JsonProperty("uid")]
        public string Uid { get; set; }
    }
}
