// Stand-in for the WeChat sign-in service (web QR login, OAuth 2.0) that TalreRex's QR_Brow uses. Not
// WeChat's code: written from the client (TalreRex.Utils.WxUtil.OAuth_Token, settings PriveDor.WXQR and
// PriveDor.WXAPI). The QR login page /connect/qrconnect stands for the page whose QR the phone scans: it
// redirects at once to redirect_uri?code=<code>&state=<state>, with a fresh code (one use, 5 minutes).
// /sns/oauth2/access_token turns an unused code into an access_token (2 hours) and the user's openid;
// /sns/userinfo gives the user of a valid access_token and openid. Errors are WeChat's {errcode, errmsg}.
// The one user is <DataFolder>/wx/user.json ({server} becomes this server's address; its avatar is
// wx/avatar.png, served from the data folder).
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

static class WeChat
{
    public static void Map(WebApplication app, string data)
    {
        var codes = new ConcurrentDictionary<string, DateTime>();   // code -> expiry
        var tokens = new ConcurrentDictionary<string, DateTime>();  // access_token -> expiry
        Func<HttpContext, JsonObject> user = ctx => JsonNode.Parse(File.ReadAllText(Path.Combine(data, "wx", "user.json"))
            .Replace("{server}", $"{ctx.Request.Scheme}://{ctx.Request.Host}"))!.AsObject();
        Func<string> fresh = () => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        JsonObject error(int code, string msg) => new JsonObject { ["errcode"] = code, ["errmsg"] = msg };

        app.MapGet("/connect/qrconnect", (string? redirect_uri, string? state) =>
        {
            if (string.IsNullOrEmpty(redirect_uri)) return Results.BadRequest("redirect_uri missing");
            string code = fresh();
            codes[code] = DateTime.UtcNow.AddMinutes(5);
            return Results.Redirect(redirect_uri + (redirect_uri.Contains('?') ? "&" : "?") + "code=" + code + "&state=" + Uri.EscapeDataString(state ?? ""));
        });

        app.MapGet("/sns/oauth2/access_token", (HttpContext ctx, string? code) =>
        {
            if (code == null || !codes.TryRemove(code, out DateTime expiry) || expiry < DateTime.UtcNow) return error(40029, "invalid code");
            string token = fresh();
            tokens[token] = DateTime.UtcNow.AddHours(2);
            JsonObject u = user(ctx);
            return new JsonObject { ["access_token"] = token, ["expires_in"] = 7200, ["refresh_token"] = fresh(), ["openid"] = u["openid"]!.GetValue<string>(),
                ["scope"] = "snsapi_login", ["unionid"] = u["unionid"]!.GetValue<string>() };
        });

        app.MapGet("/sns/userinfo", (HttpContext ctx, string? access_token, string? openid) =>
        {
            JsonObject u = user(ctx);
            if (access_token == null || !tokens.TryGetValue(access_token, out DateTime expiry) || expiry < DateTime.UtcNow) return error(40001, "invalid credential, access_token is invalid");
            if (openid != u["openid"]!.GetValue<string>()) return error(40003, "invalid openid");
            return u;
        });
    }
}
