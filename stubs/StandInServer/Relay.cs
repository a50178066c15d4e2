// Stand-in for the vendor's WebSocket relay that phone ("码上签", QR) signing goes through. Not the
// vendor's code: written from the client, which opens the setting WS_URL_UNS + cid (here
// ws://127.0.0.1:18080/ws/<cid>) while the phone app joins the same URL from the QR code.
// All sockets of one cid form a channel; each text message (reassembled if fragmented) that one
// member sends is passed on unchanged to every other member. A member that closes leaves; an
// empty channel is dropped. The relay knows nothing of the messages themselves.
using System.Net.WebSockets;

static class Relay
{
    const int MaxMessage = 64 * 1024 * 1024;

    sealed class Member
    {
        public readonly WebSocket Socket;
        public readonly SemaphoreSlim SendLock = new SemaphoreSlim(1, 1);
        public Member(WebSocket socket) => Socket = socket;
    }

    static readonly Dictionary<string, List<Member>> Channels = new Dictionary<string, List<Member>>();

    public static void Map(WebApplication app)
    {
        app.UseWebSockets();
        app.MapGet("/ws/{cid}", async (HttpContext ctx, string cid) =>
        {
            if (!ctx.WebSockets.IsWebSocketRequest)
            {
                ctx.Response.StatusCode = StatusCodes.Status400BadRequest;
                return;
            }
            using WebSocket socket = await ctx.WebSockets.AcceptWebSocketAsync();
            Member me = new Member(socket);
            Join(cid, me);
            app.Logger.LogInformation("ws {Cid}: joined", cid);
            try
            {
                await Pump(cid, me, ctx.RequestAborted);
            }
            catch (Exception e) when (e is WebSocketException || e is OperationCanceledException)
            {
            }
            finally
            {
                Leave(cid, me);
                app.Logger.LogInformation("ws {Cid}: left", cid);
            }
        });
    }

    static async Task Pump(string cid, Member me, CancellationToken aborted)
    {
        WebSocket socket = me.Socket;
        byte[] buffer = new byte[64 * 1024];
        using MemoryStream message = new MemoryStream();
        while (socket.State == WebSocketState.Open)
        {
            WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), aborted);
            if (result.MessageType == WebSocketMessageType.Close)
            {
                if (socket.State == WebSocketState.CloseReceived) await Close(me, WebSocketCloseStatus.NormalClosure);
                return;
            }
            message.Write(buffer, 0, result.Count);
            if (message.Length > MaxMessage)
            {
                await Close(me, WebSocketCloseStatus.MessageTooBig);
                return;
            }
            if (!result.EndOfMessage) continue;
            byte[] data = message.ToArray();
            message.SetLength(0);
            if (result.MessageType != WebSocketMessageType.Text) continue;
            await Forward(cid, me, data);
        }
    }

    static async Task Forward(string cid, Member from, byte[] data)
    {
        Member[] others;
        lock (Channels)
        {
            if (!Channels.TryGetValue(cid, out List<Member> members)) return;
            others = members.Where(m => m != from).ToArray();
        }
        foreach (Member to in others)
        {
            await to.SendLock.WaitAsync();
            try
            {
                if (to.Socket.State == WebSocketState.Open)
                    await to.Socket.SendAsync(new ArraySegment<byte>(data), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception e) when (e is WebSocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
                // That member's own loop ends and takes it off the channel.
            }
            finally
            {
                to.SendLock.Release();
            }
        }
    }

    static async Task Close(Member member, WebSocketCloseStatus status)
    {
        await member.SendLock.WaitAsync();
        try
        {
            await member.Socket.CloseOutputAsync(status, "", CancellationToken.None);
        }
        finally
        {
            member.SendLock.Release();
        }
    }

    static void Join(string cid, Member member)
    {
        lock (Channels)
        {
            if (!Channels.TryGetValue(cid, out List<Member> members)) Channels[cid] = members = new List<Member>();
            members.Add(member);
        }
    }

    static void Leave(string cid, Member member)
    {
        lock (Channels)
        {
            if (!Channels.TryGetValue(cid, out List<Member> members)) return;
            members.Remove(member);
            if (members.Count == 0) Channels.Remove(cid);
        }
    }
}
