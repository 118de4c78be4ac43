using Quavarel.WeiboSdk.Metadata;
using System.Threading.Tasks;

namespace Quavarel.WeiboSdk.Api
{
    public class CommentsApi : BaseApi
    {
        public CommentsApi(WeiboApp client) : base(client) { }

        /// <summary>
        /// 根据微博id返回某条微博的评论列表。
        /// </summary>
        /// <param name="id">需要查询的微博ID。</param>
        /// <param name="sinceId">返回ID比sinceId大的评论（result.comments.first().id),即若指定此参数，则只返回ID比since_id大的评论（新评论）。默认为0。</param>
        /// <param name="maxId">返回ID不大于max_id的评论（.result.comments.last().id)，即若指定此参数，则返回ID小于或等于max_id的评论（旧评论）。默认为0。</param>
        /// <param name="count">	- count: 单页返回的记录条数，默认为50。 count</param>
        /// <param name="page">返回结果的页码，默认为1。 page</param>
        /// <returns></returns>
        public async Task<CommentCollectionMetadata> ShowById(string id, string sinceId = null, string maxId = null, int? count = null, int? page = null)
        {
            // Unset optional arguments are still passed as parameters, with null values.
            return await Swap.GetMetadataAsync<CommentCollectionMetadata>(WeiboApi.Comments.Show, new[]
            {
                Para.FormAuth(Client),
                Para.Form("id", id),
                Para.Form("since_id", sinceId),
                Para.Form("max_id", maxId),
                Para.Form("count", count),
                Para.Form("page", page)
            });
        }

        /// <summary>
        /// 发表评论
        /// </summary>
        /// <param name="comment">评论内容。</param>
        /// <param name="id">发表评论的ID。</param>
        /// <param name="isCommentOrigin">评论转发微博时，是否评论给原博主。</param>
        /// <returns></returns>
        public async Task<StatusMetadata> Creat(string comment, string id, bool isCommentOrigin = false)
        {
            // The answer is the one new comment, which carries a post's fields, not a list.
            return await Swap.PostMetadataAsync<StatusMetadata>(WeiboApi.Comments.Creat, new[]
            {
                Para.FormAuth(Client),
                Para.Form("comment", comment),
                Para.Form("id", id),
                Para.Form("comment_ori", isCommentOrigin?"1":"0")
            });
        }

    }
}
