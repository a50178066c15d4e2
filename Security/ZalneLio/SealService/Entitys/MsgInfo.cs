using System.Net.WebSockets;

namespace ZalneLio.SealService.Entitys
{
    /// <summary>A message received on a websocket: its text and the last receive result.</summary>
    class MsgInfo
    {
        public string Buffer { get; set; }
        public WebSocketReceiveResult Result { get; set; }
    }
}
