using Quavarel.WeiboSdk.Metadata;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace Quavarel.WeiboSdk.Api
{
    public class AuthApi : BaseApi
    {
        public AuthApi(WeiboApp client) : base(client)
        {
        }

        /// <summary>
        /// get access_token with auth code after auth-page success.
        /// https://open.weibo.com/wiki/Oauth2
        /// </summary>
        /// <param name="authorizationCode">request code which from auth-page</param>
        /// <returns></returns>
        public async Task<AccessTokenMetadata> GetAccessTokenByAuthCodeAsync(string authorizationCode)
        {
            // redirect_uri must match the one sent with the authorize URL, so both read
            // Client.CallbackUrl.
            return await Swap.PostMetadataAsync<AccessTokenMetadata>(WeiboApi.OAuth2.AccessToken, new[]
            {
                Para.Form("client_id",Client.AppKey),
                Para.Form("client_secret",Client.AppSecret),
                Para.Form("grant_type","authorization_code"),
                Para.Form("code",authorizationCode),
                Para.Form("redirect_uri",Client.CallbackUrl)
            });
        }

        /// <summary>
        /// Check whether the token is valid, please call WeiboApp.AccessToken first
        /// https://open.weibo.com/wiki/Oauth2/get_token_info
        /// </summary>
        /// <returns></returns>
        public async Task<TokenInfoMetadata> VerifyAccessTokenValidAsync()
        {
            // An empty token short-circuits with a local error instead of a network call; callers
            // must check ErrorMessage.
            if (string.IsNullOrEmpty(Client.AccessToken))
                return new TokenInfoMetadata { ErrorMessage = "Token is null" };
            return await Swap.PostMetadataAsync<TokenInfoMetadata>(WeiboApi.OAuth2.TokenInfo, new[]
            {
                Para.FormAuth(Client)
            });
        }

        /// <param name="accessToken">Access permission certificate, you can either have a res-tricted access to the Public resources OAuth2 and get(GET), if it is POST method, it can only be posted in the form of an access_token</param>
        /// <returns></returns>
        public async Task<TokenInfoMetadata> LogOnAsync(string accessToken)
        {
            // The token is stored on the shared client before validation, so every later call uses
            // it even when it turns out empty or invalid.
            Client.AccessToken = accessToken;
            if (string.IsNullOrEmpty(Client.AccessToken)) return new TokenInfoMetadata { ErrorMessage = "Token is null" };
            return await Swap.PostMetadataAsync<TokenInfoMetadata>(WeiboApi.OAuth2.TokenInfo, new[]
            {
                Para.FormAuth(Client)
            });
        }



        public string GetAuthorizeUrl()
        {
            // AppKey and CallbackUrl are inserted without URL encoding, so a callback containing
            // '&' or '?' changes the query.
            return $"{Swap.ToHost(WeiboApi.OAuth2.Authorize)}?client_id={Client.AppKey}&redirect_uri={Client.CallbackUrl}&response_type=code";
        }

        /// <summary>
        /// Returns the authorization code found in the callback URL, not an access token; exchange
        /// it through GetAccessTokenByAuthCodeAsync.
        /// </summary>
        public string GetAccessTokenFromUrl(string url)
        {
            var queryString = url.Split('?');
            // Only a URL with exactly one '?' is parsed; anything else yields null rather than
            // throwing.
            if (queryString.Length != 2) return null;
            // The query must be a single key=value pair, so a URL carrying "code" plus any other
            // parameter (such as state) returns null.
            var query = queryString[1].Split('=');
            if (query.Length != 2 || query[0] != "code") return null;
            return query[1];
        }
    }
}
