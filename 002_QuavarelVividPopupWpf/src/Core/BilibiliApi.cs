using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Quavarel.VividPopup.Wpf.Core
{
    public static class BilibiliApi
    {
        public const string Thumb = "https://api.vc.bilibili.com/dynamic_like/v1/dynamic_like/thumb";
        public class Meta { public int code { get; set; } public string message { get; set; } }
        public static Task<Meta> PostMetaAsync(HttpClient client, Dictionary<string, string> form, string url) => Task.FromResult<Meta>(null);
    }
}
