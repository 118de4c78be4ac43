using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Quavarel.WeiboSdk.Metadata
{
    public class StatusMetadata : BaseMetadata
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("mid")]
        public string Mid { get; set; }

        /// <summary>
        /// Weibo's form, e.g. "Tue May 31 17:46:55 +0800 2011".
        /// </summary>
        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }

        [JsonProperty("text")]
        public string Text { get; set; }

        [JsonProperty("user")]
        public UserMetadata User { get; set; }

        [JsonProperty("pic_urls")]
        public List<PicUrl> PicUrls { get; set; }

        [JsonProperty("thumbnail_pic")]
        public string ThumbnailPictureUrl { get; set; }

        [JsonProperty("bmiddle_pic")]
        public string MiddleSizePictureUrl { get; set; }

        [JsonProperty("original_pic")]
        public string OriginalPictureUrl { get; set; }

        [JsonProperty("retweeted_status")]
        public StatusMetadata RetweetedStatus { get; set; }

        /// <summary>
        /// Derived from the thumbnail address, so it is null when the post has no picture.
        /// </summary>
        [JsonIgnore]
        public string LargePictureUrl => PicUrl.Large(ThumbnailPictureUrl);

        /// <summary>
        /// The post's web address, built from the ids: the answer carries none.
        /// </summary>
        [JsonIgnore]
        public string Url => $"https://weibo.com/{User?.Id}/{Id}";

        /// <summary>
        /// Converts to the machine's local time: "Tue May 31 17:46:55 +0800 2011" is 09:46:55 UTC,
        /// shown as 10:46:55 on a UTC+1 machine. A null or differently shaped CreatedAt throws.
        /// </summary>
        [JsonIgnore]
        public DateTime CreatedAtDataTime =>
            DateTimeOffset.ParseExact(CreatedAt, "ddd MMM dd HH:mm:ss zzz yyyy", CultureInfo.InvariantCulture).LocalDateTime;

        public class PicUrl
        {
            [JsonProperty("thumbnail_pic")]
            public string ThumbnailPic { get; set; }

            /// <summary>
            /// Weibo lists thumbnails only; the large picture sits at the same address under "large".
            /// </summary>
            [JsonIgnore]
            public string LargePic => Large(ThumbnailPic);

            /// <summary>
            /// Swaps every "/thumbnail/" segment; an address without one comes back unchanged, and
            /// null stays null.
            /// </summary>
            internal static string Large(string thumbnail) => thumbnail?.Replace("/thumbnail/", "/large/");
        }
    }
}
