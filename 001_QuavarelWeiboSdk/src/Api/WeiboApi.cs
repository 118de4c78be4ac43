/*
 * Holds the fixed endpoint URLs that the API classes pass to Swap, grouped into nested structs by
 * area: comments, favorites, OAuth2, statuses and users. The structs only scope const strings, and
 * the compiler copies each const into every caller.
 */
namespace Quavarel.WeiboSdk.Api
{
    internal struct WeiboApi
    {
        internal const string Emotions = "https://api.weibo.com/2/emotions.json";

        internal struct Comments
        {
            internal const string Show = "https://api.weibo.com/2/comments/show.json";
            internal const string Creat = "https://api.weibo.com/2/comments/create.json";
        }

        internal struct Favorites
        {
            internal const string Create = "https://api.weibo.com/2/favorites/create.json";
            internal const string Destroy = "https://api.weibo.com/2/favorites/destroy.json";
        }

        /// <summary>
        /// These endpoints use the oauth2 path without the version segment or the .json suffix that
        /// the other endpoints carry.
        /// </summary>
        internal struct OAuth2
        {
            /// <summary>
            /// Authorize is the browser page: GetAuthorizeUrl appends client_id, redirect_uri and
            /// response_type to it rather than sending a request.
            /// </summary>
            internal const string Authorize = "https://api.weibo.com/oauth2/authorize";//authorize
            internal const string AccessToken = "https://api.weibo.com/oauth2/access_token";
            internal const string TokenInfo = "https://api.weibo.com/oauth2/get_token_info";
        }

        /// <summary>
        /// Timeline reads, single and batch post reads, and the write endpoints for posts.
        /// </summary>
        internal struct Statuses
        {
            internal const string PublicTimeline = "https://api.weibo.com/2/statuses/public_timeline.json";
            internal const string HomeTimeline = "https://api.weibo.com/2/statuses/home_timeline.json";
            internal const string FriendTimeline = "https://api.weibo.com/2/statuses/friends_timeline.json";
            internal const string UserTimeline = "https://api.weibo.com/2/statuses/user_timeline.json";
            internal const string UserTimelineIds = "https://api.weibo.com/2/statuses/user_timeline/ids.json";
            internal const string Mentions = "https://api.weibo.com/2/statuses/mentions.json";
            internal const string BilateralTimeline = "https://api.weibo.com/2/statuses/bilateral_timeline.json";
            internal const string RepostTimeline = "https://api.weibo.com/2/statuses/repost_timeline.json";

            internal const string Show = "https://api.weibo.com/2/statuses/show.json";
            internal const string ShowBatch = "https://api.weibo.com/2/statuses/show_batch.json";

            internal const string Update = "https://api.weibo.com/2/statuses/update.json";
            /// <summary>
            /// Picture posts go to a separate upload host, while text-only posts use Update on the
            /// main host.
            /// </summary>
            internal const string Upload = "https://upload.api.weibo.com/2/statuses/upload.json";
            internal const string Repost = "https://api.weibo.com/2/statuses/repost.json";
            internal const string Destroy = "https://api.weibo.com/2/statuses/destroy.json";
        }

        internal struct Users
        {
            internal const string Show = "https://api.weibo.com/2/users/show.json";
        }
    }
}
