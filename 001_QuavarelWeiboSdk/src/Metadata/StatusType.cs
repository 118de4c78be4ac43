/*
 * Sent by ordinal as the feature filter, from All as 0 through Music as 4.
 */
using Newtonsoft.Json;

namespace Quavarel.WeiboSdk.Metadata
{
    public enum StatusType
    {
        All,
        Original,
        Picture,
        Video,
        Music
    }
}
