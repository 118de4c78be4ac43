using Microsoft.AspNetCore.Builder;
using Quavarel.WeiboSdk;

namespace Quavarel.WeiboSdk.Tests;

/// <summary>One Weibo stand-in on a free loopback port for every test; Swap's host setting points at it.</summary>
public sealed class StandInFixture : IDisposable
{
    private readonly WebApplication app = WeiboStandIn.Start("http://127.0.0.1:0");

    public StandInFixture() => Swap.BaseAddress = BaseAddress;

    public string BaseAddress => app.Urls.First();

    public const string Alice = "1000000001", Bob = "1000000002";

    public static WeiboApp NewApp() => new("test-app-key", "test-app-secret", "http://127.0.0.1/callback");

    /// <summary>Goes through the sign-in page as a browser would, without following the redirect itself.</summary>
    public static async Task<string?> AuthorizeAsync(WeiboApp weibo, string uid)
    {
        using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
        using var page = await browser.GetAsync(weibo.Auth.GetAuthorizeUrl() + "&uid=" + uid);
        return weibo.Auth.GetAccessTokenFromUrl(page.Headers.Location!.ToString());
    }

    public static async Task<WeiboApp> SignInAsync(string uid = Alice)
    {
        var weibo = NewApp();
        var token = await weibo.Auth.GetAccessTokenByAuthCodeAsync((await AuthorizeAsync(weibo, uid))!);
        Assert.True((await weibo.Auth.LogOnAsync(token.AccessToken)).IsSuccess);
        return weibo;
    }

    public void Dispose() => app.DisposeAsync().AsTask().GetAwaiter().GetResult();
}

[CollectionDefinition("weibo")]
public sealed class WeiboCollection : ICollectionFixture<StandInFixture>;
