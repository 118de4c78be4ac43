// Signs in, posts a status and prints the friends timeline, against the Weibo stand-in (or any base address).
// Usage: dotnet run --project 001_QuavarelWeiboSdk/example -- http://127.0.0.1:5080
using Quavarel.WeiboSdk;

if (args.Length != 1)
{
    Console.Error.WriteLine("usage: example <base address of the Weibo API, e.g. http://127.0.0.1:5080>");
    return 2;
}
Swap.BaseAddress = args[0];
var weibo = new WeiboApp("example-app-key", "example-app-secret", "http://127.0.0.1/callback");

// The sign-in page answers with a redirect to the callback carrying the code.
using var browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
using var page = await browser.GetAsync(weibo.Auth.GetAuthorizeUrl());
var code = weibo.Auth.GetAccessTokenFromUrl(page.Headers.Location?.ToString() ?? "");
if (code is null) return Fail($"no code in the sign-in answer ({(int)page.StatusCode})");

var token = await weibo.Auth.GetAccessTokenByAuthCodeAsync(code);
if (!token.IsSuccess) return Fail(token.ErrorMessage);
var logOn = await weibo.Auth.LogOnAsync(token.AccessToken);
if (!logOn.IsSuccess) return Fail(logOn.ErrorMessage);
Console.WriteLine($"Signed in as uid {logOn.Uid}");

var posted = await weibo.Statues.SentAsync($"Hello from the example at {DateTime.Now:HH:mm:ss}");
if (!posted.IsSuccess) return Fail(posted.ErrorMessage);
Console.WriteLine($"Posted {posted.Id}");

var timeline = await weibo.Statues.ShowTimelineAsync(TimelineType.Friends, count: 20);
if (!timeline.IsSuccess) return Fail(timeline.ErrorMessage);
Console.WriteLine("Friends timeline:");
foreach (var status in timeline.Statuses)
    Console.WriteLine($"  {status.CreatedAtDataTime:yyyy-MM-dd HH:mm:ss}  {status.User?.ScreenName}: {status.Text}  ({status.Id})");
return 0;

static int Fail(string? message)
{
    Console.Error.WriteLine($"failed: {message}");
    return 1;
}
