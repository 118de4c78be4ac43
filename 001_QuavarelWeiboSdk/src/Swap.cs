using Newtonsoft.Json;
using Quavarel.WeiboSdk.Api;
using Quavarel.WeiboSdk.Metadata;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Quavarel.WeiboSdk
{
    /// <summary>
    /// Sends the API groups' requests and turns every answer, error answers included, into metadata.
    /// </summary>
    public static class Swap
    {
        /// <summary>
        /// One client for the whole process, so every request reuses its pooled connections.
        /// </summary>
        private static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// Base address that replaces the Weibo hosts (api and upload) in every request, e.g.
        /// "http://127.0.0.1:5080"; null keeps the real hosts. Starts from the WEIBO_API_BASE
        /// environment variable.
        /// </summary>
        public static string BaseAddress { get; set; } = Environment.GetEnvironmentVariable("WEIBO_API_BASE");

        public static string ToHost(string url)
        {
            if (string.IsNullOrEmpty(BaseAddress)) return url;
            return BaseAddress.TrimEnd('/') + new Uri(url).PathAndQuery;
        }

        public static string UrlEncode(string text) => Uri.EscapeDataString(text ?? string.Empty);

        public static Task<T> GetMetadataAsync<T>(string url, Para[] paras) where T : BaseMetadata, new()
        {
            return SendAsync(new HttpRequestMessage(HttpMethod.Get, ToHost(url) + Query(paras)), JsonConvert.DeserializeObject<T>);
        }

        public static Task<T> PostMetadataAsync<T>(string url, Para[] paras) where T : BaseMetadata, new()
        {
            // Listed once because it is scanned twice below.
            var sent = Sent(paras).ToList();
            HttpContent content;
            // Any file turns the whole body into multipart; otherwise it is a plain form whose
            // values FormUrlEncodedContent encodes.
            if (sent.Any(p => p.FileValue != null))
            {
                var multipart = new MultipartFormDataContent();
                foreach (var p in sent)
                {
                    if (p.FileValue != null)
                        multipart.Add(new ByteArrayContent(File.ReadAllBytes(p.FileValue.FullName)), p.Key, p.FileValue.Name);
                    else
                        multipart.Add(new StringContent(p.Value), p.Key);
                }
                content = multipart;
            }
            else
            {
                content = new FormUrlEncodedContent(sent.Select(p => new KeyValuePair<string, string>(p.Key, p.Value)));
            }
            return SendAsync(new HttpRequestMessage(HttpMethod.Post, ToHost(url)) { Content = content }, JsonConvert.DeserializeObject<T>);
        }

        /// <summary>
        /// For answers that are a bare JSON array: the items land in TList.Items.
        /// </summary>
        public static Task<TList> GetListMetadataAsync<TList, TItem>(string url, Para[] paras)
            where TList : BaseMetadata, IMetadataList<TItem>, new()
        {
            // TrimStart allows leading whitespace. An error answer is a JSON object, so it goes to
            // TList, where its error fields are read.
            return SendAsync(new HttpRequestMessage(HttpMethod.Get, ToHost(url) + Query(paras)), body =>
                body.TrimStart().StartsWith("[")
                    ? new TList { Items = JsonConvert.DeserializeObject<List<TItem>>(body) }
                    : JsonConvert.DeserializeObject<TList>(body));
        }

        /// <summary>
        /// A parameter with neither value nor file is dropped, so null optional arguments never
        /// reach the server.
        /// </summary>
        private static IEnumerable<Para> Sent(IEnumerable<Para> paras) => paras.Where(p => p.Value != null || p.FileValue != null);

        private static string Query(IEnumerable<Para> paras)
        {
            // Keys are sent as they are and values escaped: "a b&c" gives "a%20b%26c".
            var query = string.Join("&", Sent(paras).Select(p => p.Key + "=" + UrlEncode(p.Value)));
            // No parameters gives no "?".
            return query.Length > 0 ? "?" + query : string.Empty;
        }

        /// <summary>
        /// An error answer ({"error": ..., "error_code": ...}, or any 4xx/5xx) and a failed connection
        /// come back as metadata with ErrorMessage set.
        /// </summary>
        private static async Task<T> SendAsync<T>(HttpRequestMessage request, Func<string, T> read) where T : BaseMetadata, new()
        {
            string body;
            int status;
            try
            {
                using (var response = await Http.SendAsync(request))
                {
                    body = await response.Content.ReadAsStringAsync();
                    status = (int)response.StatusCode;
                }
            }
            catch (HttpRequestException e)
            {
                return new T { ErrorMessage = e.Message };
            }

            try
            {
                // A body of "null" deserializes to null, so an empty T is used instead.
                var meta = read(body) ?? new T();
                // A 4xx/5xx answer whose body reports success is still marked failed, with its
                // status.
                if (status >= 400 && meta.IsSuccess) meta.ErrorMessage = $"HTTP {status}";
                return meta;
            }
            catch (JsonException)
            {
                // A body that is not JSON, such as an HTML error page, is kept whole in the
                // message.
                return new T { ErrorMessage = $"HTTP {status}: {body}" };
            }
        }
    }
}
