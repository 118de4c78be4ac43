/*
 * Lets a list response expose its parsed elements as one settable List<T>.
 */
using System.Collections.Generic;

namespace Quavarel.WeiboSdk.Metadata
{
    public interface IMetadataList<T>
    {
        List<T> Items { get; set; }
    }
}
