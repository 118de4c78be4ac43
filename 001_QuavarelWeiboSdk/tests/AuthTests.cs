namespace Quavarel.WeiboSdk.Tests;

[Collection("weibo")]
public class AuthTests
{
    [Fact]
    public async Task SignIn_GoesFromAuthorizePageToCodeToTokenToUid()
    {
        var weibo = StandInFixture.NewApp();
        var code = await StandInFixture.AuthorizeAsync(weibo, StandInFixture.Bob);
        Assert.False(string.IsNullOrEmpty(code));

        var token = await weibo.Auth.GetAccessTokenByAuthCodeAsync(code!);
        Assert.True(token.IsSuccess, token.ErrorMessage);
        Assert.Equal(StandInFixture.Bob, token.Uid);

        var logOn = await weibo.Auth.LogOnAsync(token.AccessToken);
        Assert.True(logOn.IsSuccess, logOn.ErrorMessage);
        Assert.Equal(StandInFixture.Bob, logOn.Uid);
        // LogOnAsync also stores the token on the app, and the next call relies on that.
        Assert.Equal(token.AccessToken, weibo.AccessToken);

        var info = await weibo.Auth.VerifyAccessTokenValidAsync();
        Assert.Equal((StandInFixture.Bob, "test-app-key"), (info.Uid, info.AppKey));
    }

    [Fact]
    public async Task EmptyToken_IsRefusedWithoutACall()
    {
        var weibo = StandInFixture.NewApp();
        // Without a token, both calls fail before any request is made.
        Assert.Equal("Token is null", (await weibo.Auth.VerifyAccessTokenValidAsync()).ErrorMessage);
        Assert.Equal("Token is null", (await weibo.Auth.LogOnAsync("")).ErrorMessage);
    }

    /// <summary>
    /// Even a callback that carries a code next to another parameter yields null.
    /// </summary>
    [Theory]
    [InlineData("http://127.0.0.1/callback?code=abc&state=1")]
    [InlineData("http://127.0.0.1/callback?error=access_denied")]
    [InlineData("http://127.0.0.1/callback")]
    public void CallbackUrl_WithAnythingButOneCode_GivesNoCode(string url)
    {
        Assert.Null(StandInFixture.NewApp().Auth.GetAccessTokenFromUrl(url));
    }
}
