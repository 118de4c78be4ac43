namespace Quavarel.WeiboSdk.Tests;

[Collection("weibo")]
public class AccountTests
{
    [Fact]
    public async Task Comments_WrittenAreRead()
    {
        var alice = await StandInFixture.SignInAsync();
        var bob = await StandInFixture.SignInAsync(StandInFixture.Bob);
        var post = await alice.Statues.SentAsync("comment on me");

        // The '&' and the non-ASCII text check that form encoding is undone exactly once.
        var written = await bob.Comments.Creat("nice & 好", post.Id);
        Assert.True(written.IsSuccess, written.ErrorMessage);
        Assert.Equal(("nice & 好", "Bob"), (written.Text, written.User.ScreenName));

        var read = await alice.Comments.ShowById(post.Id);
        // Only Bob's comment: reading must not pick up comments from other posts.
        Assert.Equal([written.Id], read.Comments.Select(c => c.Id));
    }

    [Fact]
    public async Task Favourites_AddThenRemove()
    {
        var alice = await StandInFixture.SignInAsync();
        var post = await alice.Statues.SentAsync("keep me");

        var added = await alice.Favorites.AddAsync(post.Id);
        Assert.Equal(post.Id, added.Id);
        // Favouriting twice is an error answer, not an exception; so is removing twice below.
        Assert.False((await alice.Favorites.AddAsync(post.Id)).IsSuccess);

        var removed = await alice.Favorites.DeleteAsync(post.Id);
        Assert.Equal(post.Id, removed.Id);
        Assert.False((await alice.Favorites.DeleteAsync(post.Id)).IsSuccess);
    }

    [Fact]
    public async Task UserProfile_ByUid()
    {
        var alice = await StandInFixture.SignInAsync();
        var bob = await alice.User.ShowInfoByUid(StandInFixture.Bob);
        Assert.Equal((StandInFixture.Bob, "Bob"), (bob.Id, bob.ScreenName));
        // Every account starts out following all the others, so Alice follows Bob.
        Assert.True(bob.Following);
    }

    [Fact]
    public async Task Emotions_DefaultAndChosenType()
    {
        var alice = await StandInFixture.SignInAsync();
        var faces = await alice.Statues.ReadEmotionsAsync();
        Assert.NotEmpty(faces.Items);
        Assert.All(faces.Items, e => Assert.True(e.Phrase.StartsWith('[') && e.Url.StartsWith("http")));

        var animated = await alice.Statues.ReadEmotionsAsync(EmotionsType.ani, EmotionsLanguage.cnname);
        Assert.NotEmpty(animated.Items);
        // The animated set shares no phrase with the default face set, which shows the type really
        // reached the server.
        Assert.Empty(animated.Items.Select(e => e.Phrase).Intersect(faces.Items.Select(e => e.Phrase)));
    }
}
