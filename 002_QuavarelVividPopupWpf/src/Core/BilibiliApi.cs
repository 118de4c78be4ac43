using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Quavarel.VividPopup.Wpf.Core
{
    /// <summary>
    /// Bilibili web API addresses and calls; the HttpClient passed in carries the user's cookie.
    /// </summary>
    public static class BilibiliApi
    {
        public const string Thumb = "https://api.vc.bilibili.com/dynamic_like/v1/dynamic_like/thumb";
        public const string Nav = "https://api.bilibili.com/x/web-interface/nav";
        public const string DynamicNew = "https://api.vc.bilibili.com/dynamic_svr/v1/dynamic_svr/dynamic_new?uid={0}&type_list=268435455";
        public const string LiveFeed = "https://api.live.bilibili.com/relation/v1/feed/feed_list?page=1&pagesize=30";

        /// <summary>
        /// Every answer carries code (0 is success) and message.
        /// </summary>
        public class Meta
        {
            public int code { get; set; }
            public string message { get; set; }
        }

        public class NavMeta : Meta
        {
            public NavData data { get; set; }

            public class NavData
            {
                public bool isLogin { get; set; }
                public string uname { get; set; }
                public string face { get; set; }
            }
        }

        /// <summary>
        /// Posts the form; null when the request or the answer fails.
        /// </summary>
        public static async Task<Meta> PostMetaAsync(HttpClient client, Dictionary<string, string> form, string url)
        {
            try
            {
                using var response = await client.PostAsync(url, new FormUrlEncodedContent(form));
                return JsonConvert.DeserializeObject<Meta>(await response.Content.ReadAsStringAsync());
            }
            catch (Exception e)
            {
                Extend.Log("BilibiliApi.PostMetaAsync 失败", url, e.Message);
                return null;
            }
        }

        /// <summary>
        /// Reads a JSON answer; throws when the request fails.
        /// </summary>
        public static async Task<T> GetMetaAsync<T>(HttpClient client, string url) where T : Meta
        {
            return JsonConvert.DeserializeObject<T>(await client.GetStringAsync(url));
        }
    }
}
