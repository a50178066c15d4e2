// Stand-in for the vendor's web servers (the update server, the key self-service endpoints in
// SelfVarious.cs). Not the vendor's code: a small server bound to 127.0.0.1 on the port of its
// setting "Urls" (appsettings.json), serving each endpoint from its data folder ("DataFolder",
// relative to the program), and the WebSocket relay of phone signing (Relay.cs). In an .xml
// or .INF file the text {server} becomes this server's own address.
using Microsoft.Extensions.FileProviders;

var app = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory }).Build();
var data = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, app.Configuration["DataFolder"] ?? "data"));

Relay.Map(app); // /ws/{cid}: the phone-signing relay (Relay.cs), before the catch-all below.

// Update XML (<Update><Soft Name=..>..</Soft></Update>), e.g. /res/c/pc/install.xml; the download centre's list
// /utcres/UESSV.INF and the placeholder setup programs it names (stubs/DLCenterSetup).
app.MapGet("/{**path}", async (HttpContext ctx, string path) =>
{
    var file = Path.GetFullPath(Path.Combine(data, path));
    if (!file.StartsWith(data) || !File.Exists(file)) return Results.NotFound();
    bool inf = file.EndsWith(".INF", StringComparison.OrdinalIgnoreCase);
    if (!inf && !file.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)) return Results.File(file, "application/octet-stream");
    var xml = (await File.ReadAllTextAsync(file)).Replace("{server}", $"{ctx.Request.Scheme}://{ctx.Request.Host}");
    return Results.Text(xml, inf ? "text/plain" : "text/xml");
});

// The key drivers' download list (TalreRex.UTCDriver): data/utcbpc/drivers.json, {server} as in the update XML; the
// installers it names are placeholders under data/driver.
app.MapGet("/utcbpc/daemon/getKeyDriverDownloadUrl", (HttpContext ctx) => Results.Text(File.ReadAllText(Path.Combine(data, "utcbpc", "drivers.json"))
    .Replace("{server}", $"{ctx.Request.Scheme}://{ctx.Request.Host}"), "application/json"));

SelfVarious.Map(app, data);
Sign111.Map(app, data);
WeChat.Map(app, data);

app.Run();
