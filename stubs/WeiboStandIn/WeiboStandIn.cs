// Stand-in for the Weibo open API (api.weibo.com and upload.api.weibo.com), written from the calls that
// Quavarel.WeiboSdk makes. Accounts, tokens, posts, photos, comments and favourites live in memory only;
// the sign-in page is a plain redirect that hands out a code for a local account. Loopback only.
using System.Globalization;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

public static class WeiboStandIn
{
    /// <summary>Starts the stand-in on url (http://127.0.0.1:PORT; port 0 picks a free one, see app.Urls).</summary>
    public static WebApplication Start(string url)
    {
        if (new Uri(url).Host != "127.0.0.1") throw new ArgumentException("The stand-in listens on 127.0.0.1 only.");
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseUrls(url);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var app = builder.Build();
        new Weibo().Map(app);
        app.StartAsync().GetAwaiter().GetResult();
        return app;
    }
}

sealed class WeiboError(int status, int code, string message) : Exception(message)
{
    public int Status => status;
    public int Code => code;
}

sealed class Account(long id, string name)
{
    public long Id => id;
    public string Name => name;
    public HashSet<long> Follows { get; } = [];
}

sealed class Post(long id, Account user, string text, Post? retweeted, byte[]? pic)
{
    public long Id => id;
    public Account User => user;
    public string Text => text;
    public Post? Retweeted => retweeted;
    public byte[]? Pic => pic;
    public DateTimeOffset At { get; } = DateTimeOffset.Now;
    public HashSet<long> FavoritedBy { get; } = [];
    public List<Comment> Comments { get; } = [];
}

sealed record Comment(long Id, Account User, string Text, Post Status)
{
    public DateTimeOffset At { get; } = DateTimeOffset.Now;
}

/// <summary>One request: its parameters (query and form, empty = absent), its photo and the caller.</summary>
sealed class Call(Func<string, string?> arg, byte[]? pic, string host, Func<string?, Account> caller)
{
    public string? Arg(string key) => arg(key);
    public long? Long(string key) => long.TryParse(Arg(key), out var v) ? v : null;
    public string Need(string key) => Arg(key) ?? throw new WeiboError(400, 10016, $"miss required parameter ({key}), see doc for more info.");
    public byte[]? Pic => pic;
    public string Host => host;
    public Account Me => caller(Arg("access_token"));
}

sealed class Weibo
{
    const long TokenLife = 157679999;
    static readonly JsonSerializerOptions Json = new()
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
    };

    readonly object gate = new();
    readonly List<Account> accounts = [new(1000000001, "Alice"), new(1000000002, "Bob"), new(1000000003, "Carol")];
    readonly List<Post> posts = [];
    readonly Dictionary<string, (Account User, string AppKey, string Redirect)> codes = [];
    readonly Dictionary<string, (Account User, string AppKey, DateTimeOffset At)> tokens = [];
    readonly JsonArray emotions;
    long lastPost = 4000000000, lastComment = 5000000000;

    public Weibo()
    {
        foreach (var a in accounts)
        {
            a.Follows.UnionWith(accounts.Where(b => b != a).Select(b => b.Id));
            posts.Add(new Post(++lastPost, a, $"Hello from {a.Name}", null, null));
        }
        using var data = typeof(Weibo).Assembly.GetManifestResourceStream("emotions.json")!;
        emotions = JsonNode.Parse(data)!.AsArray();
    }

    public void Map(WebApplication app)
    {
        Api(app, "/oauth2/authorize", Authorize);
        Api(app, "/oauth2/access_token", AccessToken);
        Api(app, "/oauth2/get_token_info", c =>
        {
            var me = c.Me;
            var t = tokens[c.Need("access_token")];
            return new { uid = me.Id, appkey = t.AppKey, scope = "", create_at = t.At.ToUnixTimeSeconds(), expire_in = TokenLife - (long)(DateTimeOffset.Now - t.At).TotalSeconds };
        });

        Api(app, "/2/statuses/public_timeline.json", c => Page(c, posts));
        Api(app, "/2/statuses/friends_timeline.json", c => Page(c, Feature(c, Followed(c, false))));
        Api(app, "/2/statuses/home_timeline.json", c => Page(c, Feature(c, Followed(c, false))));
        Api(app, "/2/statuses/bilateral_timeline.json", c => Page(c, Feature(c, Followed(c, true))));
        Api(app, "/2/statuses/user_timeline.json", c => Page(c, Feature(c, PostsOf(c))));
        Api(app, "/2/statuses/user_timeline/ids.json", c =>
        {
            var list = Window(c, Feature(c, PostsOf(c)), p => p.Id);
            return new { statuses = Paged(c, list).Select(p => p.Id.ToString()), total_number = list.Count };
        });
        Api(app, "/2/statuses/mentions.json", c => Page(c, Feature(c, posts.Where(p => p.Text.Contains("@" + c.Me.Name)))));
        Api(app, "/2/statuses/repost_timeline.json", c =>
        {
            var id = Find(c).Id;
            // filter_by_author: 1 reposts by followed accounts, 2 by the others.
            return Page(c, posts.Where(p => p.Retweeted?.Id == id && c.Long("filter_by_author") switch
            {
                1 => c.Me.Follows.Contains(p.User.Id),
                2 => !c.Me.Follows.Contains(p.User.Id),
                _ => true
            }), "reposts");
        });

        Api(app, "/2/statuses/show.json", c => Status(c, Find(c)));
        Api(app, "/2/statuses/show_batch.json", c => new
        {
            statuses = c.Need("ids").Split(',').Select(s => posts.Find(p => p.Id.ToString() == s.Trim()))
                .OfType<Post>().Select(p => Status(c, p))
        });
        Api(app, "/2/statuses/update.json", c => Status(c, Publish(c.Me, Text(c), null, null)));
        Api(app, "/2/statuses/upload.json", c =>
            Status(c, Publish(c.Me, Text(c), null, c.Pic ?? throw new WeiboError(400, 10016, "miss required parameter (pic), see doc for more info."))));
        Api(app, "/2/statuses/repost.json", c =>
        {
            var target = Find(c);
            var root = target.Retweeted ?? target;
            var post = Publish(c.Me, c.Arg("status") is { } s ? Uri.UnescapeDataString(s) : "转发微博", root, null);
            var isComment = c.Long("is_comment") ?? 0;
            if (isComment is 1 or 3) AddComment(c.Me, post.Text, target);
            if (isComment is 2 or 3 && root != target) AddComment(c.Me, post.Text, root);
            return Status(c, post);
        });
        Api(app, "/2/statuses/destroy.json", c =>
        {
            var post = Find(c);
            if (post.User != c.Me) throw new WeiboError(403, 20112, "not your own weibo!");
            posts.Remove(post);
            return Status(c, post);
        });

        Api(app, "/2/comments/show.json", c =>
        {
            var list = Window(c, Find(c).Comments, x => x.Id);
            return new { comments = Paged(c, list).Select(x => CommentJson(c, x)), total_number = list.Count, previous_cursor = 0, next_cursor = 0 };
        });
        Api(app, "/2/comments/create.json", c =>
        {
            var post = Find(c);
            var comment = AddComment(c.Me, c.Need("comment"), post);
            if (c.Arg("comment_ori") == "1" && post.Retweeted is { } root) AddComment(c.Me, comment.Text, root);
            return CommentJson(c, comment);
        });

        Api(app, "/2/favorites/create.json", c =>
        {
            var post = Find(c);
            if (!post.FavoritedBy.Add(c.Me.Id)) throw new WeiboError(400, 20704, "you have already favorited this status!");
            return Status(c, post);
        });
        Api(app, "/2/favorites/destroy.json", c =>
        {
            var post = Find(c);
            if (!post.FavoritedBy.Remove(c.Me.Id)) throw new WeiboError(400, 20705, "this status is not your favorite!");
            return Status(c, post);
        });

        Api(app, "/2/users/show.json", c => UserJson(c, Account(c) ?? throw new WeiboError(400, 20003, "User does not exists!")));
        Api(app, "/2/emotions.json", c =>
        {
            var type = c.Arg("type") ?? "face";
            var language = c.Arg("language") ?? "cnname";
            return emotions.Where(e => (string?)e!["type"] == type && (string?)e!["language"] == language).ToList();
        });

        app.MapGet("/pics/{size}/{id}.jpg", (string size, long id) =>
        {
            lock (gate)
            {
                // Each of the three size names returns the same uploaded bytes, unlike Weibo,
                // which serves the thumbnail, bmiddle and large pictures at different sizes.
                var pic = size is "thumbnail" or "bmiddle" or "large" ? posts.Find(p => p.Id == id)?.Pic : null;
                return pic is null ? Results.NotFound() : Results.File(pic, "image/jpeg");
            }
        });
    }

    /// <summary>Maps one endpoint for GET and POST; every /2/ call needs a known access_token.</summary>
    void Api(WebApplication app, string path, Func<Call, object> answer) =>
        app.MapMethods(path, ["GET", "POST"], async (HttpContext http) =>
        {
            var request = http.Request;
            var form = request.HasFormContentType ? await request.ReadFormAsync() : null;
            byte[]? pic = null;
            if (form?.Files["pic"] is { } file)
            {
                using var bytes = new MemoryStream();
                await file.CopyToAsync(bytes);
                pic = bytes.ToArray();
            }
            string? Arg(string key)
            {
                var value = form is not null && form.ContainsKey(key) ? form[key].ToString() : request.Query[key].ToString();
                return value.Length == 0 ? null : value;
            }
            var call = new Call(Arg, pic, $"{request.Scheme}://{request.Host}", Caller);
            lock (gate)
            {
                try
                {
                    if (path.StartsWith("/2/")) _ = call.Me;
                    var result = answer(call);
                    return result as IResult ?? Results.Json(result, Json);
                }
                catch (WeiboError e)
                {
                    return Results.Json(new { error = e.Message, error_code = e.Code, request = path }, Json, statusCode: e.Status);
                }
            }
        });

    /// <summary>
    /// Only the token's presence in the table is checked, never its age, so a token here works
    /// until the process stops, unlike Weibo, where an expired token is refused.
    /// </summary>
    Account Caller(string? token) =>
        token is not null && tokens.TryGetValue(token, out var t) ? t.User : throw new WeiboError(401, 21332, "invalid_access_token");

    object Authorize(Call c)
    {
        var appKey = c.Need("client_id");
        var redirect = c.Need("redirect_uri");
        if (c.Arg("response_type") != "code") throw new WeiboError(400, 21323, "unsupported_response_type");
        var user = c.Arg("uid") is { } uid ? accounts.Find(a => a.Id.ToString() == uid) : accounts[0];
        var code = Guid.NewGuid().ToString("N");
        codes[code] = (user ?? throw new WeiboError(400, 20003, "User does not exists!"), appKey, redirect);
        return Results.Redirect(redirect + (redirect.Contains('?') ? "&" : "?") + "code=" + code);
    }

    object AccessToken(Call c)
    {
        if (c.Arg("grant_type") != "authorization_code") throw new WeiboError(400, 21323, "unsupported_grant_type");
        var appKey = c.Need("client_id");
        // The secret only has to be present here and is never compared with anything, unlike
        // Weibo, which rejects a wrong client_secret.
        c.Need("client_secret");
        var code = c.Need("code");
        if (!codes.Remove(code, out var grant)) throw new WeiboError(400, 21325, "invalid_grant");
        if (grant.AppKey != appKey) throw new WeiboError(400, 21324, "invalid_client");
        if (grant.Redirect != c.Arg("redirect_uri")) throw new WeiboError(400, 21322, "redirect_uri_mismatch");
        var token = "2.00" + Guid.NewGuid().ToString("N");
        tokens[token] = (grant.User, appKey, DateTimeOffset.Now);
        return new { access_token = token, remind_in = TokenLife.ToString(), expires_in = TokenLife, uid = grant.User.Id.ToString() };
    }

    // The library URL-encodes status text inside the form, as real Weibo expects: decode once more.
    static string Text(Call c) => Uri.UnescapeDataString(c.Need("status"));

    Post Publish(Account user, string text, Post? retweeted, byte[]? pic)
    {
        var post = new Post(++lastPost, user, text, retweeted, pic);
        posts.Add(post);
        return post;
    }

    Comment AddComment(Account user, string text, Post post)
    {
        var comment = new Comment(++lastComment, user, text, post);
        post.Comments.Add(comment);
        return comment;
    }

    Post Find(Call c)
    {
        var id = c.Need("id");
        return posts.Find(p => p.Id.ToString() == id) ?? throw new WeiboError(400, 20101, "target weibo does not exist!");
    }

    Account? Account(Call c) => c.Arg("uid") is { } uid ? accounts.Find(a => a.Id.ToString() == uid)
        : c.Arg("screen_name") is { } name ? accounts.Find(a => a.Name == name) : null;

    IEnumerable<Post> PostsOf(Call c)
    {
        var user = c.Arg("uid") is null && c.Arg("screen_name") is null ? c.Me : Account(c) ?? throw new WeiboError(400, 20003, "User does not exists!");
        return posts.Where(p => p.User == user);
    }

    /// <summary>Own posts and those of followed accounts (bilateral: only those who follow back).</summary>
    IEnumerable<Post> Followed(Call c, bool bilateral) => posts.Where(p =>
        p.User == c.Me || c.Me.Follows.Contains(p.User.Id) && (!bilateral || p.User.Follows.Contains(c.Me.Id)));

    /// <summary>since_id and max_id, newest first.</summary>
    static List<T> Window<T>(Call c, IEnumerable<T> items, Func<T, long> id) =>
        items.Where(x => (c.Long("since_id") is not { } s || id(x) > s) && (c.Long("max_id") is not { } m || id(x) <= m))
            .OrderByDescending(id).ToList();

    /// <summary>feature: 1 originals only (no reposts), 2 posts with a picture.</summary>
    static IEnumerable<Post> Feature(Call c, IEnumerable<Post> list) => c.Long("feature") switch
    {
        1 => list.Where(p => p.Retweeted is null),
        2 => list.Where(p => p.Pic is not null),
        _ => list
    };

    static IEnumerable<T> Paged<T>(Call c, List<T> newestFirst)
    {
        var count = (int)Math.Clamp(c.Long("count") ?? 20, 1, 200);
        var page = (int)Math.Max(c.Long("page") ?? 1, 1);
        return newestFirst.Skip((page - 1) * count).Take(count);
    }

    object Page(Call c, IEnumerable<Post> list, string key = "statuses")
    {
        var found = Window(c, list, p => p.Id);
        return new Dictionary<string, object>
        {
            [key] = Paged(c, found).Select(p => Status(c, p)).ToList(),
            ["total_number"] = found.Count, ["previous_cursor"] = 0, ["next_cursor"] = 0
        };
    }

    static string Time(DateTimeOffset at) => at.ToOffset(TimeSpan.FromHours(8)).ToString("ddd MMM dd HH:mm:ss +0800 yyyy", CultureInfo.InvariantCulture);

    Dictionary<string, object?> Status(Call c, Post p)
    {
        var pic = p.Pic is null ? null : $"{c.Host}/pics/{{0}}/{p.Id}.jpg";
        // attitudes_count is fixed at 0 here, unlike Weibo, which counts the likes a post has
        // received.
        return new()
        {
            ["created_at"] = Time(p.At), ["id"] = p.Id, ["idstr"] = p.Id.ToString(), ["mid"] = p.Id.ToString(),
            ["text"] = p.Text, ["source"] = "<a href=\"http://127.0.0.1\" rel=\"nofollow\">Weibo stand-in</a>",
            ["favorited"] = p.FavoritedBy.Contains(c.Me.Id), ["truncated"] = false,
            ["pic_urls"] = pic is null ? Array.Empty<object>() : [new { thumbnail_pic = string.Format(pic, "thumbnail") }],
            ["thumbnail_pic"] = pic is null ? null : string.Format(pic, "thumbnail"),
            ["bmiddle_pic"] = pic is null ? null : string.Format(pic, "bmiddle"),
            ["original_pic"] = pic is null ? null : string.Format(pic, "large"),
            ["user"] = UserJson(c, p.User),
            ["retweeted_status"] = p.Retweeted is null ? null : Status(c, p.Retweeted),
            ["reposts_count"] = posts.Count(x => x.Retweeted == p), ["comments_count"] = p.Comments.Count, ["attitudes_count"] = 0
        };
    }

    object CommentJson(Call c, Comment x) => new
    {
        created_at = Time(x.At), id = x.Id, idstr = x.Id.ToString(), mid = x.Id.ToString(), text = x.Text,
        source = "Weibo stand-in", user = UserJson(c, x.User), status = Status(c, x.Status)
    };

    object UserJson(Call c, Account a) => new
    {
        id = a.Id, idstr = a.Id.ToString(), screen_name = a.Name, name = a.Name, province = "11", city = "1",
        location = "北京", description = "Local stand-in account", url = "", profile_image_url = $"{c.Host}/avatars/50/{a.Id}.jpg",
        profile_url = $"u/{a.Id}", domain = "", weihao = "", gender = "n",
        followers_count = accounts.Count(b => b.Follows.Contains(a.Id)), friends_count = a.Follows.Count,
        statuses_count = posts.Count(p => p.User == a), favourites_count = posts.Count(p => p.FavoritedBy.Contains(a.Id)),
        created_at = Time(new DateTimeOffset(2011, 5, 31, 17, 46, 55, TimeSpan.FromHours(8))),
        following = c.Me.Follows.Contains(a.Id), follow_me = a.Follows.Contains(c.Me.Id),
        allow_all_act_msg = true, geo_enabled = false, verified = false, verified_type = -1, remark = "",
        allow_all_comment = true, avatar_large = $"{c.Host}/avatars/180/{a.Id}.jpg", verified_reason = "",
        online_status = 0, bi_followers_count = accounts.Count(b => b.Follows.Contains(a.Id) && a.Follows.Contains(b.Id)), lang = "zh-cn"
    };
}
