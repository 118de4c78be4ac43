// Stand-in for the Weibo open API, written from the calls that Quavarel.WeiboSdk makes.
// Usage: dotnet run --project stubs/WeiboStandIn -- --urls http://127.0.0.1:5080
var i = Array.IndexOf(args, "--urls");
var url = i >= 0 && i + 1 < args.Length ? args[i + 1] : "http://127.0.0.1:5080";
var app = WeiboStandIn.Start(url);
Console.WriteLine($"Weibo stand-in listening on {string.Join(", ", app.Urls)} (Ctrl+C stops it)");
app.WaitForShutdown();
