// Stand-in for the melnedor.live / streamdesk.example server (API, WebSocket, version check), for runs and tests only.
using System.Collections.Concurrent;
using System.Net;
using System.Net.WebSockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var dir = Directory.GetCurrentDirectory();
var data = JsonNode.Parse(File.ReadAllText(Path.Combine(dir, "accounts.json")));
var accounts = data["accounts"].AsArray().Select(a => new Account(a)).ToList();
var streams = new ConcurrentDictionary<string, Account>();

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var cert = X509Certificate2.CreateFromPemFile(Path.Combine(dir, "cert.pem"), Path.Combine(dir, "key.pem"));
builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 443, l => l.UseHttps(X509CertificateLoader.LoadPkcs12(cert.Export(X509ContentType.Pkcs12), null))));
var app = builder.Build();
app.UseWebSockets();

Account ByToken(string token) => accounts.FirstOrDefault(a => !string.IsNullOrEmpty(token) && a.Token == token);
Account ByHash(string hash) => accounts.FirstOrDefault(a => a.Hash == hash);

app.MapPost("/live/tools/hash/get-by-token/", async (HttpRequest req) =>
{
    var form = req.HasFormContentType ? await req.ReadFormAsync() : null;
    var acc = ByToken(form?["api_token"]);
    return acc == null
        ? Results.Json(new { message = "RDPClient matching query does not exist." })
        : Results.Json(new { message = "success", hash = acc.Hash, ws_host = "wss://streamdesk.example" });
});

app.MapGet("/api/get-links/", (HttpRequest req) =>
{
    var acc = ByToken(req.Headers["api_token"]);
    if (acc == null) return Results.Json(new { detail = "Invalid token." }, statusCode: 401);
    return Results.Json(new { count = acc.Links.Count, results = acc.Links });
});

app.MapPost("/api/check-stream-link/", async (HttpRequest req) =>
{
    var body = JsonNode.Parse(await new StreamReader(req.Body).ReadToEndAsync());
    var acc = ByToken((string)body?["api_token"]);
    return Results.Json(new { result = acc?.StreamId != null });
});

app.MapGet("/api/generate-stream-link/", (HttpRequest req) =>
{
    var acc = ByToken(req.Headers["api_token"]);
    if (acc == null) return Results.Json(new { detail = "Invalid token." }, statusCode: 401);
    if (acc.StreamId != null) streams.TryRemove(acc.StreamId, out _);
    acc.StreamId = Convert.ToHexString(Guid.NewGuid().ToByteArray()).ToLowerInvariant();
    streams[acc.StreamId] = acc;
    return Results.Json(new { link = acc.StreamLink });
});

app.MapGet("/api/delete-stream-link/", (HttpRequest req) =>
{
    var acc = ByToken(req.Headers["api_token"]);
    if (acc == null) return Results.Json(new { detail = "Invalid token." }, statusCode: 401);
    if (acc.StreamId != null) streams.TryRemove(acc.StreamId, out _);
    acc.StreamId = null;
    return Results.Json(new { result = true });
});

app.MapGet("/live/{id}/", (string id) =>
    streams.TryGetValue(id, out var acc) && acc.Frame != null ? Results.Bytes(acc.Frame, "image/jpeg") : Results.NotFound());

app.MapGet("/api/get-last-version/windows/", () => Results.Json(new { data = data["windows"] }))
   .RequireHost("melnedor.live");

app.Map("/ws/{hash}/", async (HttpContext ctx, string hash) =>
{
    if (!ctx.WebSockets.IsWebSocketRequest) return Results.BadRequest();
    var ws = await ctx.WebSockets.AcceptWebSocketAsync();
    var acc = ByHash(hash);
    if (acc == null)
    {
        await ws.CloseAsync(WebSocketCloseStatus.PolicyViolation, "unknown hash", default);
        return Results.Empty;
    }
    acc.Socket = ws;
    var buffer = new byte[1 << 16];
    try
    {
        while (ws.State == WebSocketState.Open)
        {
            using var message = new MemoryStream();
            WebSocketReceiveResult r;
            do
            {
                r = await ws.ReceiveAsync(buffer, default);
                message.Write(buffer, 0, r.Count);
            } while (!r.EndOfMessage);
            if (r.MessageType == WebSocketMessageType.Close) break;
            if (r.MessageType == WebSocketMessageType.Binary)
            {
                acc.Frame = message.ToArray();
                acc.Frames++;
                continue;
            }
            var msg = JsonNode.Parse(message.ToArray());
            var cmd = (string)msg?["cmd"];
            if (cmd == "start_play" || cmd == "stop_play")
            {
                acc.Playing = cmd == "start_play";
                await acc.Send(JsonSerializer.Serialize(new { cmd }));
            }
            else if (cmd == "log")
            {
                acc.Log = Encoding.UTF8.GetString(Convert.FromBase64String((string)msg["log"] ?? ""));
            }
        }
        if (ws.State == WebSocketState.CloseReceived) await ws.CloseAsync(WebSocketCloseStatus.NormalClosure, "", default);
    }
    catch (Exception) { }
    finally
    {
        if (acc.Socket == ws) acc.Socket = null;
    }
    return Results.Empty;
});

app.MapPost("/stub/command/{hash}", async (HttpRequest req, string hash) =>
{
    var acc = ByHash(hash);
    if (acc?.Socket == null) return Results.NotFound();
    await acc.Send(await new StreamReader(req.Body).ReadToEndAsync());
    return Results.Ok();
});

app.MapGet("/stub/state/{hash}", (string hash) =>
{
    var acc = ByHash(hash);
    if (acc == null) return Results.NotFound();
    return Results.Json(new
    {
        connected = acc.Socket?.State == WebSocketState.Open,
        playing = acc.Playing,
        frames = acc.Frames,
        log = acc.Log,
        link = acc.StreamId == null ? null : acc.StreamLink
    });
});

app.Run();

class Account(JsonNode node)
{
    public string Token = (string)node["api_token"];
    public string Hash = (string)node["hash"];
    public JsonArray Links = node["links"].AsArray();
    public string StreamId;
    public string StreamLink => "https://streamdesk.example/live/" + StreamId + "/";
    public WebSocket Socket;
    public bool Playing = true;
    public int Frames;
    public byte[] Frame;
    public string Log = "";
    readonly SemaphoreSlim sending = new(1, 1);

    public async Task Send(string text)
    {
        await sending.WaitAsync();
        try { await Socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, default); }
        finally { sending.Release(); }
    }
}
