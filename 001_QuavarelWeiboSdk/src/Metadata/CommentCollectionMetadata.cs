using Newtonsoft.Json;
using System.Collections.Generic;

namespace Quavarel.WeiboSdk.Metadata
{
    /// <summary>
    /// A comment carries the same id, text, user and created_at fields as a post.
    /// </summary>
    public class CommentCollectionMetadata : BaseMetadata
    {
        [JsonProperty("comments")]
        public List<StatusMetadata> Comments { get; set; }
    }
}
