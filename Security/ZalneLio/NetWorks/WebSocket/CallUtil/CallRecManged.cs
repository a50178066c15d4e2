/*
 * Extension method that reads one complete WebSocket message from a ClientWebSocket. It gathers
 * every frame until EndOfMessage, joins them, decodes the bytes as UTF-8 and returns them in a
 * MsgInfo together with the last receive result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZalneLio.SealService.Entitys;
using System.Net.WebSockets;

namespace ZalneLio.NetWorks.WebSocket.CallUtil
{
    static class CallRecManged
    {
        public static async Task<MsgInfo> ReceiveMsg(this ClientWebSocket ws, int Capacity = 1024 * 1024)
        {
            ArraySegment<byte> buffer = new ArraySegment<byte>(new byte[Capacity]);
            // Seeding the result with EndOfMessage false makes the loop below run at least once,
            // so a receive is always attempted.
            System.Net.WebSockets.WebSocketReceiveResult result = new System.Net.WebSockets.WebSocketReceiveResult(0, System.Net.WebSockets.WebSocketMessageType.Binary, false);

            List<byte[]> Message = new List<byte[]>();
            while (!result.EndOfMessage)
            {
                result = await ws.ReceiveAsync(buffer, CancellationToken.None);
                // The same buffer is reused for each frame, so only the first result.Count bytes
                // of each read are copied; frames of 3 and 2 bytes give a 5-byte message.
                Message.Add(buffer.Take(result.Count).ToArray());

            }
            byte[] temp = new byte[0];

            Message.ForEach(u =>
            {
                temp = temp.Concat(u).ToArray();
            });
            buffer = new ArraySegment<byte>(temp);

            byte[] msg = buffer.Array;
            string str = Encoding.UTF8.GetString(msg);
            return new MsgInfo() { Buffer = str, Result = result };
        }
    }
}
