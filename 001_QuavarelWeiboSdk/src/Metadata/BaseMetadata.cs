using Newtonsoft.Json;

namespace Quavarel.WeiboSdk.Metadata
{
    /// <summary>
    /// Every answer carries Weibo's error text when the call failed.
    /// </summary>
    public class BaseMetadata
    {
        [JsonProperty("error")]
        public string ErrorMessage { get; set; }

        [JsonIgnore]
        public bool IsSuccess => string.IsNullOrEmpty(ErrorMessage);
    }
}
