/*
 * Wraps the post endpoints: reading timelines, reposts and single or batched posts, sending text
 * or picture posts, reposting, deleting and listing emotions. Each method builds a Para array that
 * starts with the access token and hands it with an endpoint constant to Swap for a GET or POST
 * whose reply is read into the named metadata type. Checks that can be made locally, such as the
 * photo's existence and size, return a StatusMetadata carrying an ErrorMessage without sending
 * anything.
 */
using Quavarel.WeiboSdk.Metadata;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Quavarel.WeiboSdk.Api
{
    public class StatuesApi : BaseApi
    {
        public StatuesApi(WeiboApp client) : base(client)
        {
        }

        /// <summary>
        /// 根据关注人微博读取最新、最热微博消息。
        /// </summary>
        /// <param name="type">微博类型，0 表示好友微博+我的微博（Friends）,1首页（Home）,2我的微博（User）,3（public）,4跟我相关的（Mention）,5双方关注的人中的微博（Bilateral）。目前只支持获取0、1、3、4、5类型</param>
        /// <param name="sinceId">若指定此参数，则返回ID比since_id大的微博（即比since_id时间晚的微博），默认为0</param>
        /// <param name="maxId">若指定此参数，则返回ID小于或等于max_id的微博，默认为0。</param>
        /// <param name="count">单页返回的记录条数，最大不超过100，默认为20。</param>
        /// <param name="page">返回结果的页码，默认为1。</param>
        /// <param name="feature">过滤类型ID，0：全部、1：原创、2：图片、3：视频、4：音乐，默认为0。</param>
        /// <returns>微博集合实体类</returns>
        public async Task<StatusCollectionMetadata> ShowTimelineAsync(
            TimelineType type = TimelineType.Home,
            string sinceId = null,
            string maxId = null,
            int? count = null,
            int? page = null,
            Metadata.StatusType? feature = null)
        {
            string api;
            // The timeline type only picks the endpoint; it is never sent as a parameter.
            switch (type)
            {
                case TimelineType.Friends:
                    api = WeiboApi.Statuses.FriendTimeline;
                    break;
                case TimelineType.Public:
                    api = WeiboApi.Statuses.PublicTimeline;
                    // The public timeline gets no id paging, page number or feature filter, so
                    // these are cleared and only count is forwarded.
                    sinceId = null;
                    maxId = null;
                    page = null;
                    feature = null;
                    break;
                case TimelineType.Home:
                    api = WeiboApi.Statuses.HomeTimeline;
                    break;
                case TimelineType.Mentions:
                    api = WeiboApi.Statuses.Mentions;
                    break;
                case TimelineType.Bilateral:
                    api = WeiboApi.Statuses.BilateralTimeline;
                    break;
                // TimelineType.User and any value outside the enum fall back to the friends
                // timeline.
                default:
                    api = WeiboApi.Statuses.FriendTimeline;
                    break;
            }

            // The feature filter is sent as its ordinal, e.g. StatusType.Picture becomes 2.
            return await Swap.GetMetadataAsync<StatusCollectionMetadata>(api, new[] {
                Para.FormAuth(Client),
                Para.Form("since_id", sinceId),
                Para.Form("max_id", maxId),
                Para.Form("count", count),
                Para.Form("page", page),
                Para.Form("feature", (int?)feature)
            });
        }

        public async Task<StatusCollectionMetadata> ShowRepostTimelineAsync(string id, string sinceId = null, string maxId = null,
            int? count = null, int? page = null, FilterByAuthor? filter = null)
        {
            // filter_by_author gets the FilterByAuthor number, e.g. Strangers sends 2.
            return await Swap.GetMetadataAsync<StatusCollectionMetadata>(WeiboApi.Statuses.RepostTimeline, new[] {
                Para.FormAuth(Client),
                Para.Form("id", id),
                Para.Form("since_id", sinceId),
                Para.Form("max_id", maxId),
                Para.Form("count", count),
                Para.Form("page", page),
                Para.Form("filter_by_author", (int?)filter)
            });
        }

        public async Task<StatusMetadata> ShowById(string id)
        {
            return await Swap.GetMetadataAsync<StatusMetadata>(WeiboApi.Statuses.Show, new[] {
                Para.FormAuth(Client),
                Para.Form("id", id)
            });
        }

        public async Task<StatusCollectionMetadata> ShowByIds(params string[] ids)
        {
            // Each id is prefixed with a comma, so ids 1 and 2 build ",1,2", and the next line
            // drops the leading comma to give "1,2".
            var idStr = ids.Aggregate(string.Empty, (current, id) => current + "," + id);
            // With no ids the string is empty and Remove throws ArgumentOutOfRangeException, so at
            // least one id must be passed.
            idStr = idStr.Remove(0, 1);
            return await Swap.GetMetadataAsync<StatusCollectionMetadata>(WeiboApi.Statuses.ShowBatch, new[] {
                Para.FormAuth(Client),
                Para.Form("ids", idStr)
            });
        }

        public async Task<StatusMetadata> SentAsync(string postText, FileInfo img = null)
        {
            // Text-only posts go to the update endpoint; a picture switches to the upload endpoint
            // on its own host.
            if (img == null)
            {
                return await Swap.PostMetadataAsync<StatusMetadata>(WeiboApi.Statuses.Update, new[] {
                    Para.FormAuth(Client),
                    Para.Form("status",Swap.UrlEncode(postText))
                });
            }

            else
            {
                // Existence is checked first because FileInfo.Length throws for a file that does
                // not exist.
                if (!img.Exists) return new StatusMetadata { ErrorMessage = "Photo file does not exist." };
                // 5242880 bytes is 5 × 1024 × 1024, so the limit is 5 MiB; a larger file is
                // rejected before any request.
                if (img.Length > 5242880) return new StatusMetadata { ErrorMessage = "Photo is too large." };
                // The picture travels as a file Para, so Swap receives it through FileValue with
                // Value left null.
                return await Swap.PostMetadataAsync<StatusMetadata>(WeiboApi.Statuses.Upload, new[] {
                    Para.FormAuth(Client),
                    Para.Form("status", Swap.UrlEncode(postText)),
                    Para.Form("pic",img)
                });
            }
        }

        public async Task<StatusMetadata> RepostByIdAsync(string id, string text = null, IsComment? isComment = null)
        {
            // Text is URL-encoded only when given and stays null otherwise; is_comment sends the
            // IsComment number, e.g. ToOriginStatus sends 2.
            return await Swap.PostMetadataAsync<StatusMetadata>(WeiboApi.Statuses.Repost, new[] {
                    Para.FormAuth(Client),
                    Para.Form("id", id),
                     Para.Form("status", text==null?null:Swap.UrlEncode(text)),
                    Para.Form("is_comment", (int?)isComment)
                });
        }

        public async Task<StatusMetadata> DeleteByIdAsync(string id)
        {
            return await Swap.PostMetadataAsync<StatusMetadata>(WeiboApi.Statuses.Destroy, new[] {
                     Para.FormAuth(Client),
                    Para.Form("id", id)
                });
        }
        /// <summary>
        /// 获取微博表情
        /// </summary>
        /// <param name="type">Emotion type.0: Normal emotions.1: Animation emotions</param>
        /// <param name="lang">"cnname" for chinese, "twname" for taiwan</param>
        /// <returns></returns>
        public async Task<EmotionListMetadata> ReadEmotionsAsync(EmotionsType? type = null, EmotionsLanguage? lang = null)
        {
            // Type and language are sent by enum name, e.g. EmotionsType.ani sends ani and
            // EmotionsLanguage.twname sends twname, so the member names are the values sent; a
            // null enum gives ToString no value to throw on. The token goes in as a plain form
            // pair rather than through FormAuth, and Swap is given both the list type and its
            // element type.
            return await Swap.GetListMetadataAsync<EmotionListMetadata, EmotionMetadata>(WeiboApi.Emotions, new[] {
                Para.Form("access_token", Client.AccessToken) ,
                Para.Form("type", type.ToString()),
                Para.Form("language", lang.ToString())
            });
        }
    }
}
