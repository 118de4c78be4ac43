using Quavarel.WeiboSdk.Api;

namespace Quavarel.WeiboSdk
{
    /// <summary>
    /// One Weibo application: its keys, callback and the signed-in token, shared by every API group.
    /// </summary>
    public class WeiboApp
    {
        /// <summary>
        /// Every API group gets this instance, so they all read the same keys and the AccessToken
        /// set later.
        /// </summary>
        public WeiboApp(string appKey, string appSecret, string callbackUrl)
        {
            AppKey = appKey;
            AppSecret = appSecret;
            CallbackUrl = callbackUrl;
            Auth = new AuthApi(this);
            Statues = new StatuesApi(this);
            Comments = new CommentsApi(this);
            Favorites = new FavoritesApi(this);
            User = new UserApi(this);
        }

        public string AppKey { get; }
        public string AppSecret { get; }
        public string CallbackUrl { get; }
        /// <summary>
        /// LogOnAsync sets it; VerifyAccessTokenValidAsync answers "Token is null" without a
        /// request while it is unset.
        /// </summary>
        public string AccessToken { get; set; }

        public AuthApi Auth { get; }
        public StatuesApi Statues { get; }
        public CommentsApi Comments { get; }
        public FavoritesApi Favorites { get; }
        public UserApi User { get; }
    }
}
