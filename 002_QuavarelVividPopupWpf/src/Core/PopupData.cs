/*
 * Turns Weibo statuses, Bilibili live, video and dynamic feeds, RSS entries and plain messages
 * into one PopupData shape holding author, text, links, time and images. Each source has its own
 * constructor that fills the common fields, logs a summary line through Extend.Log, and may nest a
 * second PopupData in QuoteData for reposted content. Images go through ImageInfos.Add, which
 * builds a download file name from a caller prefix, random digits and the thumbnail's file name.
 * Bilibili dynamic cards are read as dynamic JSON by SetDynamicCard, which switches on the card
 * type and calls itself once for a reposted original.
 */
using Quavarel.WeiboSdk.Metadata;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Text.RegularExpressions;
using System.Windows;

namespace Quavarel.VividPopup.Wpf.Core
{
    public class PopupData
    {
        /// <summary>
        /// Source category; the Bilibili dynamic constructor also uses BilibiliPost, and Message
        /// marks locally built notices.
        /// </summary>
        public enum PopupDataCatEnum
        {
            BilibiliLive,
            BilibiliPost,
            BilibiliUser,
            Weibo,
            Rss,
            Message
        }

        public PopupDataCatEnum PopupDataCat { get; set; }

        /// <summary>
        /// 唯一识别码，用于多显示器上的重复消息过滤等功能
        /// </summary>
        public string UniId { get; set; }
        public string Text { get; set; }
        public string UserScreenName { get; set; }

        /// <summary>
        /// Defaults to construction time; most constructors overwrite it with the source's own
        /// time.
        /// </summary>
        public DateTime CreatTime { get; set; } = DateTime.Now;
        public string UserHeadImageUrl { get; set; }

        public string UserHomeUrl { get; set; }

        public string LinkUrl { get; set; }
        public string VideoUrl { get; set; }

        public bool IsThumb { get; set; }
        public bool IsFav { get; set; }

        /// <summary>
        /// The reposted or quoted item shown inside this one; constructors fill it only for Weibo
        /// retweets and Bilibili reposts.
        /// </summary>
        public PopupData QuoteData { get; set; }
        public StatusMetadata WeiboStatus { get; set; }
        public WeiboSource WeiboSource { get; set; }
        public BilibiliSource BiliSource { get; set; }
        public ImageInfos Images { get; set; } = new ImageInfos();//多图

        public class ImageInfo
        {
            public string ThumbUrl { get; set; }
            public string OriginUrl { get; set; }

            public string DownloadFileName { get; set; }
        }

        /// <summary>
        /// List of images with an overload that takes URLs directly; the single-argument Add called
        /// inside it is the base List&lt;ImageInfo&gt;.Add.
        /// </summary>
        public class ImageInfos : List<ImageInfo>
        {
            /// <summary>
            /// 注意：调用此方法一定要传文件名！文件名用于多显示器判断重复并丢弃数据，但是文件名不能完全判断重复，所以添加随机数来摆脱前面。
            /// </summary>
            /// <param name="thumb"></param>
            /// <param name="org"></param>
            /// <param name="filename"></param>
            public void Add(string thumb, string org, string filename = null)
            {
                // A null prefix becomes empty, so the name then starts with the random digits.
                var info = new ImageInfo { ThumbUrl = thumb, OriginUrl = org, DownloadFileName = filename ?? string.Empty };
                Random random = new Random();
                // Random.Next's upper bound is exclusive, so this appends five digits from 10000
                // to 99998. For prefix "u42-0", digits 48213 and a thumbnail ending in "abc.jpg",
                // the name becomes "u42-048213abc.jpg".
                info.DownloadFileName += $"{random.Next(10000, 99999)}";
                try
                {
                    // If GetFileName throws on the thumbnail string, the name is finished with
                    // ".jpg" instead of the URL's file name.
                    info.DownloadFileName += Path.GetFileName(thumb);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    info.DownloadFileName += ".jpg";
                }
                Add(info);
            }

            /// <summary>
            /// Compares against ThumbUrl only, by exact string equality; the RSS constructor uses
            /// it to skip repeated image URLs.
            /// </summary>
            public bool Contains(string url)
            {
                foreach (var i in this)
                    if (url == i.ThumbUrl) return true;
                return false;
            }
        }

        public BilibiliDynamicMetadata.Data.Cards BiliDynamicCards { get; set; }

        public PopupData() { }

        /// <summary>
        /// Weibo popup; UniId is "Weibo" plus the status Mid, so the same status seen twice yields
        /// the same id.
        /// </summary>
        public PopupData(StatusMetadata meta, WeiboSource weiboSource)
        {
            UniId = "Weibo" + meta.Mid;
            PopupDataCat = PopupDataCatEnum.Weibo;
            WeiboStatus = meta;
            WeiboSource = weiboSource;
            UserScreenName = meta.User.ScreenName;
            UserHeadImageUrl = meta.User.ProfileImageUrl;
            UserHomeUrl = meta.User.ProfileUrl;
            LinkUrl = meta.Url;
            // With two or more entries in PicUrls each becomes an image, numbered from 0 in the
            // file name prefix; otherwise a single picture is taken only when a thumbnail URL
            // exists, using the middle size as preview and the original as full image.
            if (meta.PicUrls is { Count: > 1 })
            {
                int index = 0;
                foreach (var i in meta.PicUrls)
                {
                    Images.Add(i.ThumbnailPic, i.LargePic, $"{meta.User.Name}{meta.Id}-{index}");
                    index++;
                }
            }
            else if (!string.IsNullOrEmpty(meta.ThumbnailPictureUrl))
            {
                Images.Add(meta.MiddleSizePictureUrl, meta.OriginalPictureUrl, meta.User.Name + meta.Id);
            }
            Text = meta.Text;
            // Replaces the construction-time default with the status's own creation time.
            CreatTime = meta.CreatedAtDataTime;
            Extend.Log($"WEIBO_POST>>>用户：{UserScreenName}>时间：{CreatTime}>字数：{Text?.Length}");

            //引用
            if (meta.RetweetedStatus == null) return;
            // The retweet copy gets no UniId and keeps its default CreatTime, so only the outer
            // item carries the status identity and time.
            QuoteData = new PopupData
            {
                PopupDataCat = PopupDataCatEnum.Weibo,
                UserScreenName = meta.RetweetedStatus.User.ScreenName,
                UserHeadImageUrl = meta.RetweetedStatus.User.ProfileImageUrl,
                UserHomeUrl = meta.RetweetedStatus.User.ProfileUrl,
                Text = meta.RetweetedStatus.Text,
                WeiboStatus = meta.RetweetedStatus,
                WeiboSource = weiboSource,
            };
            if (meta.RetweetedStatus.PicUrls is { Count: > 1 })
            {
                int index = 0;
                foreach (var i in meta.RetweetedStatus.PicUrls)
                {
                    QuoteData.Images.Add(i.ThumbnailPic, i.LargePic, $"{meta.User.Name}{meta.Id}-{index}");
                    index++;
                }
            }
            else if (!string.IsNullOrEmpty(meta.RetweetedStatus.ThumbnailPictureUrl))
            {
                // For a single retweeted picture the full image comes from LargePictureUrl, not
                // the original URL used for the outer status.
                QuoteData.Images.Add(meta.RetweetedStatus.MiddleSizePictureUrl, meta.RetweetedStatus.LargePictureUrl, meta.RetweetedStatus.User.Name + meta.RetweetedStatus.Id);
            }
        }

        /// <summary>
        /// Live-start notice; the time is the moment of construction because no start time is read
        /// from the item.
        /// </summary>
        public PopupData(BilibiliLiveFeedMetadata.Data.BList item)
        {
            PopupDataCat = PopupDataCatEnum.BilibiliLive;
            UserHeadImageUrl = item.face;
            UserHomeUrl = item.link;
            UserScreenName = item.uname;
            LinkUrl = item.link;
            Text = $"【哔哩哔哩直播-开播提醒】\r\n{item.title}\r\n{item.link}";
            // The cover serves as both preview and full image; with no prefix its file name is
            // just random digits plus the cover's file name.
            Images.Add(item.cover, item.cover);
            CreatTime = DateTime.Now;

            Extend.Log($"BILIBILI_LIVE>>>用户：{UserScreenName}>时间：{CreatTime}>字数：{Text?.Length}");
        }

        public PopupData(BilibiliPostVideoMetadata.Data.Feed item)
        {
            PopupDataCat = PopupDataCatEnum.BilibiliPost;
            UserScreenName = item.source.uname;
            UserHeadImageUrl = item.source.avatar;
            // The profile link is built from the uploader's mid rather than taken from the item.
            UserHomeUrl = $"https://space.bilibili.com/{item.source.mid}/";
            LinkUrl = item.addition.link;
            Text = $"{item.addition.title}\r\n{item.addition.link}\r\n{item.addition.description}";
            Images.Add(item.addition.pic, item.addition.pic);
            CreatTime = item.CreatTime;

            Extend.Log($"BILIBILI_POS>>>用户：{UserScreenName}>时间：{CreatTime}>字数：{Text?.Length}");
        }

        /// <summary>
        /// Header fields come from desc; the body, images and any quote come from SetDynamicCard
        /// using the card's JSON and its type codes.
        /// </summary>
        public PopupData(BilibiliDynamicMetadata.Data.Cards cards, BilibiliSource biliSource)
        {
            BiliDynamicCards = cards;
            BiliSource = biliSource;
            PopupDataCat = PopupDataCatEnum.BilibiliPost;
            // When user_profile is null, name and face stay null and the home link has an empty
            // uid segment.
            UserScreenName = cards.desc.user_profile?.info.uname;
            UserHeadImageUrl = cards.desc.user_profile?.info.face;
            UserHomeUrl = $"https://space.bilibili.com/{cards.desc.user_profile?.info.uid}/#/dynamic";
            LinkUrl = $"https://t.bilibili.com/{cards.desc?.dynamic_id}";
            CreatTime = (DateTime)cards.desc?.TimeStamp;
            // orig_type is passed along so a repost can read its embedded original with the right
            // type.
            SetDynamicCard(this, cards.cardJson, cards.desc?.type, cards.desc?.orig_type);
            Extend.Log($"BILI_DYNAMIC>>>用户：{UserScreenName}>时间：{CreatTime}>字数：{Text?.Length}>Type:{cards.desc?.type}>OrgType:{cards.desc?.orig_type}");
        }

        /// <summary>
        /// Fills text, links, images and, for quoted cards, the author name from a dynamic JSON
        /// card according to type; a null or unmatched type falls to the default text. When isquote
        /// is true the author is read from the card itself, since the outer header belongs to the
        /// reposter.
        /// </summary>
        private static void SetDynamicCard(PopupData data, dynamic card, int? type, int? orgtype, bool isquote = false)
        {
            switch (type)
            {
                // Repost card: handled only at the top level; as a quote it sets nothing, so
                // recursion never goes deeper than one level.
                case (int)BilibiliSource.BiliDynamicType.CommentTerminal:
                    if (!isquote)
                    {
                        data.Text = $"{card.item?.content}";
                        // Without an origin, the quote holds only the item's tips text and no
                        // author or images.
                        if (card.origin == null)
                        {
                            data.QuoteData = new PopupData { Text = card.item?.tips };
                            return;
                        }
                        // origin is a JSON string inside the card, so it is parsed again before
                        // recursing with orgtype as its type and -1 as the unused original type.
                        dynamic origin = JsonConvert.DeserializeObject((string)card.origin);
                        data.QuoteData = new PopupData();
                        SetDynamicCard(data.QuoteData, origin, orgtype, -1, true);
                    }
                    return;
                // Picture post: each picture with an img_src is added with the same URL as preview
                // and full image.
                case (int)BilibiliSource.BiliDynamicType.WithPic1:
                    if (isquote) data.UserScreenName = $"{card.user?.name}";
                    data.Text = $"{card.item?.description}";
                    if (card.item?.pictures != null)
                    {
                        foreach (var p in card.item.pictures)
                        {
                            if (p.img_src != null)
                                data.Images.Add($"{p.img_src}", $"{p.img_src}");
                        }
                    }
                    return;
                case (int)BilibiliSource.BiliDynamicType.PureText:
                    if (isquote) data.UserScreenName = $"{card.user?.uname}";
                    data.Text = $"{card.item?.content}";
                    return;
                // Video post: text and link use the av number built from aid; the cover, when
                // present, is the single image.
                case (int)BilibiliSource.BiliDynamicType.VideoPost:
                    if (isquote) data.UserScreenName = $"{card.owner?.name}";
                    var pic = card.pic;
                    if (pic != null)
                        data.Images.Add($"{pic}", $"{pic}");
                    data.Text = $"【视频投稿】{card.title}\r\nhttps://www.bilibili.com/video/av{card.aid}\r\n{card.desc}";
                    data.LinkUrl = $"https://www.bilibili.com/video/av{card.aid}";
                    return;
                // Short video keeps any incoming author name and stores the play URL in VideoUrl,
                // with a fixed fallback string when it is missing.
                case (int)BilibiliSource.BiliDynamicType.ShortVideo:
                    data.Text = $"【小视频】{card.item?.description}";
                    data.VideoUrl = $"{card.item?.video_playurl ?? "Videio"}";
                    return;
                case (int)BilibiliSource.BiliDynamicType.ColumnPost:
                    if (isquote) data.UserScreenName = $"{card.author?.name}";
                    data.Text = $"【专题】{card.title}\r\nhttps://www.bilibili.com/read/cv{card.id}\r\n{card.summary}";
                    if (card.image_urls != null)
                    {
                        foreach (var p in card.image_urls)
                            data.Images.Add($"{p}", $"{p}");
                    }
                    return;
                case (int)BilibiliSource.BiliDynamicType.AudioPost:
                    data.Text = $"【音频】{card.title}\r\nhttps://www.bilibili.com/audio/au{card.id}\r\n{card.intro}";
                    data.LinkUrl = $"https://www.bilibili.com/audio/au{card.id}";
                    return;
                // These cards always take a fixed display name, quoted or not, and link to the
                // card's url.
                case (int)BilibiliSource.BiliDynamicType.Bangumini:
                    data.UserScreenName = "哔哩哔哩追番";
                    data.Text = $"【番剧】{card.apiSeasonInfo?.title}\r\n{card.url}\r\n{card.index_title}";
                    data.LinkUrl = $"{card.url}";
                    var cover = card.apiSeasonInfo?.cover;
                    if (cover != null)
                        data.Images.Add($"{cover}", $"{cover}");
                    return;
                case (int)BilibiliSource.BiliDynamicType.MovieGuangChuan:
                    data.Text = $"{card.vest?.content}";
                    var sketchCover = card.sketch?.cover_url;
                    if (sketchCover != null)
                        data.Images.Add($"{sketchCover}", $"{sketchCover}");
                    return;
                // Live card: the link is the live room address built from roomid.
                case (int)BilibiliSource.BiliDynamicType.PgcLive:
                    if (isquote) data.UserScreenName = $"{card.uname}";
                    string url = $"https://live.bilibili.com/{card.roomid}";
                    data.Text = $"【直播】{card.title}\r\n{url}";
                    data.LinkUrl = url;
                    if (card.cover != null)
                        data.Images.Add($"{card.cover}", $"{card.cover}");
                    return;
                // The text names the unhandled type number so it shows in the popup; no images or
                // link are set.
                default:
                    data.Text = $"未知类型【type:{type}】";
                    break;
            }
        }

        /// <summary>
        /// RSS entry: the feed title names the sender, with a fixed fallback when the feed has
        /// none.
        /// </summary>
        public PopupData(SyndicationItem item, SyndicationFeed feed)
        {
            PopupDataCat = PopupDataCatEnum.Rss;
            UserScreenName = feed.Title?.Text ?? "新博速读 - Rss提醒";
            UserHomeUrl = feed.Links.FirstOrDefault()?.Uri.OriginalString;
            // Favicon guess from the feed's first link, used only when the feed has no ImageUrl; a
            // link ending in a slash would give a doubled slash before favicon.ico, which the
            // Replace collapses. With no links the result is just "/favicon.ico".
            var faviconUrl = $"{feed.Links.FirstOrDefault()?.Uri.OriginalString}/favicon.ico".Replace("//favicon", "/favicon");
            UserHeadImageUrl = (feed.ImageUrl?.OriginalString) ?? faviconUrl;
            string text = item.Title.Text + Environment.NewLine;
            // Every link URI is appended to the text on its own line, and the first one becomes
            // LinkUrl.
            if (item.Links.Count > 0 && item.Links[0] != null)
            {
                foreach (var link in item.Links)
                {
                    text += link.Uri.OriginalString + "\r\n";
                }

                LinkUrl = item.Links[0].Uri.OriginalString;
            }

            if (!string.IsNullOrWhiteSpace(item.Summary?.Text))
            {
                // Pulls http or https URLs ending in .jpg or .png, ignoring case, out of the
                // summary; each distinct match is added once as both preview and full image.
                Regex reg = new Regex("(http|https)://[^'\"]+\\.(jpg|png)", RegexOptions.IgnoreCase);
                var matches = reg.Matches(item.Summary.Text);
                foreach (Match match in matches)
                {
                    if (!match.Success) continue;
                    if (Images.Contains(match.Value))
                        continue;
                    Images.Add(match.Value, match.Value);
                }

                // The summary is appended as it stands, markup included.
                text += item.Summary.Text;
            }

            Text = text;
            // PublishDate is a DateTimeOffset; .DateTime drops the offset and keeps the clock time
            // as written.
            CreatTime = item.PublishDate.DateTime;
            Extend.Log($"RSS_POST>>>名称：{UserScreenName}----时间：{CreatTime}----字数：{text.Length}");
        }

        /// <summary>
        /// Local message: a null uname falls back to the app display name, a null head URL leaves
        /// UserHeadImageUrl unset, and the time is set to DateTime.MinValue instead of the
        /// construction-time default.
        /// </summary>
        public PopupData(string text, string uname, string userheadurl = null)
        {
            this.PopupDataCat = PopupDataCatEnum.Message;
            this.UserScreenName = uname ?? AppRes.AppDisplayName;
            this.Text = text;
            this.CreatTime = DateTime.MinValue;
            if (userheadurl != null) this.UserHeadImageUrl = userheadurl;
        }
    }
}
