using Quavarel.WeiboSdk.Metadata;

namespace Quavarel.WeiboSdk.Tests;

[Collection("weibo")]
public class StatusTests(StandInFixture standIn)
{
    [Fact]
    public async Task Timelines_ListNewestFirst_AndHonourSinceIdCountAndMentions()
    {
        var alice = await StandInFixture.SignInAsync(StandInFixture.Alice);
        var bob = await StandInFixture.SignInAsync(StandInFixture.Bob);
        var first = await alice.Statues.SentAsync("timeline start");
        var mention = await bob.Statues.SentAsync("hello @Alice");

        // since_id leaves out first itself, so only the later mention remains.
        var friends = await alice.Statues.ShowTimelineAsync(TimelineType.Friends, sinceId: first.Id);
        Assert.Equal([mention.Id], friends.Statuses.Select(s => s.Id));

        // count 2 with newest first gives mention, then first.
        var latest = await alice.Statues.ShowTimelineAsync(TimelineType.Friends, count: 2);
        Assert.Equal([mention.Id, first.Id], latest.Statuses.Select(s => s.Id));

        // The expected result starts with mention itself, so since_id must not narrow the public
        // timeline.
        var all = await alice.Statues.ShowTimelineAsync(TimelineType.Public, sinceId: mention.Id, count: 50);
        Assert.Equal(mention.Id, all.Statuses[0].Id);
        Assert.Contains(all.Statuses, s => s.Id == first.Id);

        // Only posts naming @Alice, newest first; her own post is left out.
        var mentions = await alice.Statues.ShowTimelineAsync(TimelineType.Mentions);
        Assert.Equal(mention.Id, mentions.Statuses[0].Id);
        Assert.Equal("Bob", mentions.Statuses[0].User.ScreenName);
        Assert.DoesNotContain(mentions.Statuses, s => s.Id == first.Id);
    }

    [Fact]
    public async Task Reading_OnePost_SeveralPosts_AndRepostsOfAPost()
    {
        var alice = await StandInFixture.SignInAsync();
        var bob = await StandInFixture.SignInAsync(StandInFixture.Bob);
        var one = await alice.Statues.SentAsync("read me");
        var two = await alice.Statues.SentAsync("read me too");
        var repost = await bob.Statues.RepostByIdAsync(one.Id, "passing it on");

        var shown = await bob.Statues.ShowById(one.Id);
        Assert.Equal(("read me", StandInFixture.Alice), (shown.Text, shown.User.Id));

        var batch = await bob.Statues.ShowByIds(one.Id, two.Id);
        // show_batch may answer in any order, so both sides are sorted.
        Assert.Equal(new[] { one.Id, two.Id }.Order(), batch.Statuses.Select(s => s.Id).Order());

        var reposts = await alice.Statues.ShowRepostTimelineAsync(one.Id);
        Assert.True(reposts.IsSuccess, reposts.ErrorMessage);
        Assert.Equal([repost.Id], reposts.Statuses.Select(s => s.Id));
        // Alice follows Bob, so his repost is no stranger's.
        Assert.Single((await alice.Statues.ShowRepostTimelineAsync(one.Id, filter: FilterByAuthor.MyFocus)).Statuses);
        // Bob is followed, so no repost counts as a stranger's.
        Assert.Empty((await alice.Statues.ShowRepostTimelineAsync(one.Id, filter: FilterByAuthor.Strangers)).Statuses);
    }

    [Fact]
    public async Task Publishing_Text_Repost_ThenDelete()
    {
        var alice = await StandInFixture.SignInAsync();
        const string text = "你好 & 50%41 + a=b [哈哈] @Bob"; // %41 stays only if the library encodes
        var post = await alice.Statues.SentAsync(text);
        Assert.True(post.IsSuccess, post.ErrorMessage);
        // An exact round trip: every encoding added on the way is undone exactly once.
        Assert.Equal(text, post.Text);

        var repost = await alice.Statues.RepostByIdAsync(post.Id, "看看 & see", IsComment.ToCurrentStatus);
        // A repost's RetweetedStatus is the post it passes on.
        Assert.Equal(("看看 & see", post.Id), (repost.Text, repost.RetweetedStatus.Id));

        var deleted = await alice.Statues.DeleteByIdAsync(post.Id);
        Assert.Equal(post.Id, deleted.Id);
        // Once deleted, the post can only be read as an error answer.
        Assert.False((await alice.Statues.ShowById(post.Id)).IsSuccess);
    }

    [Fact]
    public async Task Publishing_Photo_ServesTheSameBytes()
    {
        var alice = await StandInFixture.SignInAsync();
        var bytes = new byte[3000];
        // A fixed seed gives the same bytes on every run.
        new Random(7).NextBytes(bytes);
        var file = new FileInfo(Path.Combine(Path.GetTempPath(), $"weibo-photo-{Guid.NewGuid():N}.jpg"));
        await File.WriteAllBytesAsync(file.FullName, bytes);
        try
        {
            var post = await alice.Statues.SentAsync("photo 照片", file);
            Assert.True(post.IsSuccess, post.ErrorMessage);
            Assert.Equal("photo 照片", post.Text);
            // Picture links must point at the server in use, not at weibo.com.
            Assert.StartsWith(standIn.BaseAddress, post.LargePictureUrl);
            Assert.Equal(post.ThumbnailPictureUrl, post.PicUrls.Single().ThumbnailPic);

            using var http = new HttpClient();
            Assert.Equal(bytes, await http.GetByteArrayAsync(post.LargePictureUrl));
            // Both large links, the one derived from ThumbnailPictureUrl and the one from PicUrls,
            // must serve the uploaded bytes.
            Assert.Equal(bytes, await http.GetByteArrayAsync(post.PicUrls[0].LargePic));
        }
        finally
        {
            file.Delete();
        }
    }

    [Fact]
    public void CreatedAt_ParsesWeiboTimeForm()
    {
        var status = new StatusMetadata { CreatedAt = "Tue May 31 17:46:55 +0800 2011" };
        // Compared in local time, because CreatedAtDataTime converts to it, so the test passes in
        // any time zone.
        Assert.Equal(new DateTimeOffset(2011, 5, 31, 17, 46, 55, TimeSpan.FromHours(8)).LocalDateTime, status.CreatedAtDataTime);
    }
}
