namespace Quavarel.WeiboSdk.Tests;

[Collection("weibo")]
public class ErrorTests
{
    [Fact]
    public async Task ErrorAnswers_ComeBackAsMetadata_NotExceptions()
    {
        var stranger = StandInFixture.NewApp();
        stranger.AccessToken = "not-a-token";
        var timeline = await stranger.Statues.ShowTimelineAsync(TimelineType.Friends);
        // A bad token comes back as error metadata that carries the server's message.
        Assert.Equal((false, "invalid_access_token"), (timeline.IsSuccess, timeline.ErrorMessage));
        Assert.False((await stranger.Auth.VerifyAccessTokenValidAsync()).IsSuccess);

        var alice = await StandInFixture.SignInAsync();
        // No post has id "1", so the answer is an error.
        var missing = await alice.Statues.ShowById("1");
        Assert.False(missing.IsSuccess);
        Assert.False(string.IsNullOrEmpty(missing.ErrorMessage));
        Assert.False((await alice.User.ShowInfoByUid("1")).IsSuccess);
    }

    [Fact]
    public async Task Photo_MissingOrOver5MiB_IsRefusedLocally()
    {
        var alice = await StandInFixture.SignInAsync();
        var file = new FileInfo(Path.Combine(Path.GetTempPath(), $"weibo-big-{Guid.NewGuid():N}.jpg"));
        Assert.Equal("Photo file does not exist.", (await alice.Statues.SentAsync("no photo", file)).ErrorMessage);

        // One byte over 5 MiB, 5,242,881 bytes; SetLength sizes the file without writing data.
        using (var stream = file.Create()) stream.SetLength(5 * 1024 * 1024 + 1);
        try
        {
            // Refresh makes the FileInfo see that the file exists and has its new length.
            file.Refresh();
            Assert.Equal("Photo is too large.", (await alice.Statues.SentAsync("big photo", file)).ErrorMessage);
        }
        finally
        {
            file.Delete();
        }
    }
}
