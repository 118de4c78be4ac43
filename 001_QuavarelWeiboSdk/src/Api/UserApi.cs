/*
 * Looks up one user's profile by uid, sending the current access token with it and reading the
 * reply into a UserMetadata.
 */
using Quavarel.WeiboSdk.Metadata;
using System.Threading.Tasks;

namespace Quavarel.WeiboSdk.Api
{
    public class UserApi : BaseApi
    {
        public UserApi(WeiboApp client) : base(client)
        {
        }

        public async Task<UserMetadata> ShowInfoByUid(string uid)
        {
            return await Swap.GetMetadataAsync<UserMetadata>(WeiboApi.Users.Show, new[] {
                Para.FormAuth(Client),
                Para.Form("uid", uid)
            });
        }
    }
}
