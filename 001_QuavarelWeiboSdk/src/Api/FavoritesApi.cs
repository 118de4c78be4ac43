/*
 * Adds and removes favorites for one post id, posting the current access token with the id and
 * reading the reply into a StatusMetadata.
 */
using Quavarel.WeiboSdk.Metadata;
using System.Threading.Tasks;

namespace Quavarel.WeiboSdk.Api
{
    public class FavoritesApi : BaseApi
    {
        public FavoritesApi(WeiboApp client) : base(client)
        {
        }

        public async Task<StatusMetadata> AddAsync(string id)
        {
            return await Swap.PostMetadataAsync<StatusMetadata>(WeiboApi.Favorites.Create, new[] {
                Para.FormAuth(Client),
                Para.Form("id", id)
            });
        }

        /// <summary>
        /// Sends the same form as AddAsync; only the endpoint differs.
        /// </summary>
        public async Task<StatusMetadata> DeleteAsync(string id)
        {
            return await Swap.PostMetadataAsync<StatusMetadata>(WeiboApi.Favorites.Destroy, new[] {
               Para.FormAuth(Client),
                Para.Form("id", id)
           });
        }
    }
}
