using System.Collections.Generic;

namespace Quavarel.WeiboSdk.Metadata
{
    public class EmotionListMetadata : BaseMetadata, IMetadataList<EmotionMetadata>
    {
        /// <summary>
        /// Filled from a bare JSON array by Swap.GetListMetadataAsync, not by key.
        /// </summary>
        public List<EmotionMetadata> Items { get; set; }
    }
}
