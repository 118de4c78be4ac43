using Newtonsoft.Json;

namespace Quavarel.WeiboSdk.Metadata
{
    /// <summary>
    /// Phrase is the bracketed text form of an emoticon; Url is its image.
    /// </summary>
    public class EmotionMetadata
    {
        [JsonProperty("phrase")]
        public string Phrase { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
