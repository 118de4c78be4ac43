/*
 * Maps a user object from a JSON reply onto properties through the JsonProperty names, so the C#
 * names can change freely but the attribute strings must match the reply keys. It is the reply
 * type of UserApi.ShowInfoByUid. Keys absent from the reply leave their properties at defaults
 * such as null, 0 or false.
 */
using Newtonsoft.Json;

namespace Quavarel.WeiboSdk.Metadata
{
    public class UserMetadata : BaseMetadata
    {
        /// <summary>
        /// Id and IdString are both strings, read separately from the id and idstr keys.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("idstr")]
        public string IdString { get; set; }

        [JsonProperty("screen_name")]
        public string ScreenName { get; set; }
        
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("province")]
        public string Province { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("location")]
        public string Location { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("profile_image_url")]
        public string ProfileImageUrl { get; set; }

        [JsonProperty("profile_url")]
        public string ProfileUrl { get; set; }

        [JsonProperty("domain")]
        public string Domain { get; set; }

        [JsonProperty("weihao")]
        public string Weihao { get; set; }

        [JsonProperty("gender")]
        public string Gender { get; set; }

        [JsonProperty("followers_count")]
        public int FollowersCount { get; set; }

        [JsonProperty("friends_count")]
        public int FriendsCount { get; set; }

        [JsonProperty("statuses_count")]
        public int StatusesCount { get; set; }

        /// <summary>
        /// Unlike the other counts, this one is a long.
        /// </summary>
        [JsonProperty("favourites_count")]
        public long FavouritesCount { get; set; }

        /// <summary>
        /// Kept as the raw text of the reply, with no date parsing.
        /// </summary>
        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }

        [JsonProperty("following")]
        public bool Following { get; set; }

        [JsonProperty("allow_all_act_msg")]
        public bool AllowAllActMsg { get; set; }

        [JsonProperty("geo_enabled")]
        public bool GeoEnabled { get; set; }

        [JsonProperty("verified")]
        public bool Verified { get; set; }

        [JsonProperty("verified_type")]
        public string VerifiedType { get; set; }

        [JsonProperty("remark")]
        public string Remark { get; set; }

        /// <summary>
        /// A post nested inside the user object, parsed with the same StatusMetadata type the post
        /// endpoints return.
        /// </summary>
        [JsonProperty("status")]
        public StatusMetadata Status { get; set; }

        [JsonProperty("allow_all_comment")]
        public bool AllowAllComment { get; set; }

        [JsonProperty("avatar_large")]
        public string AvatarLarge { get; set; }

        [JsonProperty("verified_reason")]
        public string VerifiedReason { get; set; }

        [JsonProperty("follow_me")]
        public bool FollowMe { get; set; }

        [JsonProperty("online_status")]
        public int OnlineStatus { get; set; }

        [JsonProperty("bi_followers_count")]
        public int BiFollowersCount { get; set; }

        [JsonProperty("lang")]
        public string Lang { get; set; }
    }
}
