/*
 * Connects to a signing WebSocket service whose address is the configured base URL plus a channel
 * id, hands each incoming message to a signing routine and sends that routine's JSON reply back.
 * Three flavours share this pattern, chosen by overload: multi-file PDF signing, office signing
 * with a page number and x/y coordinates, and P7 signing. All instances share one static socket,
 * so each InitConnection closes the previous socket before opening a new one, and a receive loop
 * bound to the old socket stops once it has been replaced. When the reply's msgType marks success,
 * the passed login form is closed and disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ZalneLio.SealService.Entitys;
using Pridevio.Extensions;
using Pridevio.Utils;
using ClientWebSocket = System.Net.WebSockets.ClientWebSocket;

namespace ZalneLio.NetWorks.WebSocket.CallUtil
{
    class CallResponse
    {
        #region .签收签证调用签名赋值
        /// <summary>
        /// Shared by every instance and every overload; it is replaced on each InitConnection, and
        /// the receive loops compare against it to tell whether they are stale.
        /// </summary>
        public static ClientWebSocket ws = null;
        /// <summary>
        /// Channel ids are appended directly to this string to form the connection URI.
        /// </summary>
        private static string urlstr = global::ZalneLio.Properties.Settings.Default.WS_URL_UNS;

        private static byte[] sealInfo = null;//签收签证获取的印章信息

        #endregion

        internal void GetOnClose(string summary, string body)
        {
        }
        private static List<string> DigestList = null;
        internal void GetOnError(string summary, string body)
        {
        }

        /// <summary>
        /// 签署多个PDF文件(背书时)
        /// </summary>
        /// <param name="wc"></param>
        /// <param name="summary"></param>
        /// <param name="body"></param>
        /// <param name="allfiles"></param>
        internal void GetOnMsg(FormList.WS_Login wc, string summary, string body, List<SortedList<string, string>> allfiles)
        {
            string rtMsg = string.Empty;
            // The signing helper gets the raw message body and the file list and returns the JSON
            // to send back; an empty result means nothing is sent and the form stays open.
            rtMsg = new ZalneLio.SignDet.SignPdfUtils(new SignDet.Delegate_Display(FormList.QR_Sign.wc_LoadDisplay))
                            .GetOnMsg_SigFile(wc, body, allfiles);
            if (!string.IsNullOrEmpty(rtMsg))
            {
                ArraySegment<byte> abuffer = new ArraySegment<byte>(Encoding.UTF8.GetBytes(rtMsg));
                ws.SendAsync(abuffer, WebSocketMessageType.Text, true, CancellationToken.None);
                // The reply is parsed back only to read its msgType, which decides whether the
                // session is finished.
                var code = JsonUtil.Deserialize<UEntitys>(rtMsg).msgType;
                // This overload also counts UTPEConst.GetSealDataSuccess as finished, and it
                // closes the socket's output side before closing the form, ignoring any failure
                // from that close.
                if (code == "success" || code == UTPEConst.GetSealDataSuccess)
                {
                    try
                    {
                        ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "client requested", CancellationToken.None).Wait();
                    }
                    catch
                    {
                    }
                    wc.Close();
                    wc.Dispose();
                }
            }
        }

        /// <summary>
        /// 签署OFFICE
        /// </summary>
        internal void GetOnMsg(FormList.WS_Login wc, string summary, string body, List<string> pdfstreams, int pageNo, int x, int y)
        {
            string rtMsg = string.Empty;
            // Unlike the multi-file overload, this one closes the form only on a literal "success"
            // and does not close the socket.
            rtMsg = new ZalneLio.SignDet.SignPdfUtils()
                            .GetOnMsg_Office(wc, summary, body, pdfstreams, pageNo, x, y);
            if (!string.IsNullOrEmpty(rtMsg))
            {
                ArraySegment<byte> abuffer = new ArraySegment<byte>(Encoding.UTF8.GetBytes(rtMsg));
                ws.SendAsync(abuffer, WebSocketMessageType.Text, true, CancellationToken.None);
                var code = JsonUtil.Deserialize<UEntitys>(rtMsg).msgType;
                if (code == "success")
                {
                    wc.Close();
                    wc.Dispose();
                }
            }
        }

        /// <summary>
        /// 签署p7
        /// </summary>
        /// <param name="summary"></param>
        /// <param name="body"></param>
        internal void GetOnMsg(FormList.WS_Login wc, string summary, string body, List<string> pdfstreams, string endname, string certbase64)
        {
            string rtMsg = string.Empty;
            // Uses the static P7 routine with the endname and certbase64 values passed through
            // from InitConnection; like the office overload, it closes only the form on "success".
            rtMsg = ZalneLio.SignDet.SignPdfUtils.GetOnMsg_SignFile(wc, body, pdfstreams, endname, certbase64);
            if (!string.IsNullOrEmpty(rtMsg))
            {
                ArraySegment<byte> abuffer = new ArraySegment<byte>(Encoding.UTF8.GetBytes(rtMsg));
                ws.SendAsync(abuffer, WebSocketMessageType.Text, true, CancellationToken.None);
                var code = JsonUtil.Deserialize<UEntitys>(rtMsg).msgType;
                if (code == "success")
                {
                    wc.Close();
                    wc.Dispose();
                }
            }
        }

        public async Task InitConnection(FormList.WS_Login wc, string chanelid, List<SortedList<string, string>> allfiles)
        {
            var msgu = urlstr + chanelid;
            // Any failure while closing, building the URI or connecting is swallowed, so callers
            // get no error and ws may be left as an unconnected socket.
            try
            {
                // Closing the previous socket and replacing the reference makes that socket's
                // receive loop see that ws has changed, so it exits.
                if (ws != null)
                {
                    try
                    {
                        ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "client requested", CancellationToken.None).Wait();
                    }
                    catch { }

                    ws = null;
                }
                ws = new ClientWebSocket();
                // A freshly constructed ClientWebSocket is in the None state, so this check passes
                // every time here.
                var sut = ws.State.ToString().ToUpper();
                if (sut != "OPEN")
                {
                    var senData = new UEntitys() { body = "connect success", msgTo = "", msgType = "", tsp = "", ver = "" };
                    await ws.ConnectAsync(new Uri(msgu), CancellationToken.None);
                    // Started without await: the async void loop runs on its own, so
                    // InitConnection completes once the connection is open, not when messages
                    // stop.
                    ContinousReceiveAsync(wc, allfiles);
                    
                }
            }
            catch { }
        }

        /// <summary>
        /// Receive loop bound to the socket that is current when it starts. It reads whole messages
        /// until that socket leaves the Open state or the static ws is replaced. A message is
        /// dispatched only while its socket is still current, so a late message from a replaced
        /// connection is dropped. Any exception, including a close during a pending receive, ends
        /// the loop silently.
        /// </summary>
        private async void ContinousReceiveAsync(FormList.WS_Login wc, List<SortedList<string, string>> allfiles)
        {
            var socket = ws;
            try
            {
                while (socket == ws && socket.State == WebSocketState.Open)
                {
                    ArraySegment<byte> buffer = new ArraySegment<byte>(new byte[1024 * 1024]);
                    WebSocketReceiveResult result = new WebSocketReceiveResult(0, WebSocketMessageType.Binary, false);

                    List<byte[]> Message = new List<byte[]>();
                    while (!result.EndOfMessage)
                    {
                        result = await socket.ReceiveAsync(buffer, CancellationToken.None);
                        // The 1 MB buffer is reused for each frame, so only result.Count bytes of
                        // each read are kept before the next read overwrites them.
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
                    if (socket == ws)
                        GetOnMsg(wc, "WebSocket Message", str, allfiles);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// string Send
        /// </summary>
        public async Task SendTextAsync(string msg)
        {
            // Nothing is sent, and no error is raised, if the shared socket is not open; ws must
            // not be null, because its state is read directly.
            if (ws.State == WebSocketState.Open)
            {
                ArraySegment<byte> abuffer = new ArraySegment<byte>(Encoding.UTF8.GetBytes(msg));
                await SendAsync(abuffer, WebSocketMessageType.Text);
            }
        }

        /// <summary>
        /// Binary Send
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public async Task SendBinaryAsync(byte[] data)
        {
            // Same open-state guard as the text send; the whole array goes out as one final binary
            // frame.
            if (ws.State == WebSocketState.Open)
            {
                ArraySegment<byte> abuffer = new ArraySegment<byte>(data);
                await SendAsync(abuffer, WebSocketMessageType.Binary);
            }
        }

        /// <summary>
        /// WebSocke Send
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private async Task SendAsync(ArraySegment<byte> buffer, WebSocketMessageType type)
        {
            // Every send marks end of message, so one message cannot be spread across several
            // calls.
            await ws.SendAsync(buffer, type, true, CancellationToken.None);
        }
        /// <summary>
        /// 打印方式_pdf
        /// </summary>
        public async Task InitConnection(FormList.WS_Login wc, string chanelid, List<string> pdfstreams, int pageNo, int x, int y)
        {
            var msgu = urlstr + chanelid;
            try
            {
                if (ws != null)
                {
                    ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "client requested", CancellationToken.None).Wait();
                    ws = null;
                }
            }
            catch { }
            // From here on nothing is caught: connection or receive failures fault the returned
            // Task instead of being swallowed.
            ws = new ClientWebSocket();
            var sut = ws.State.ToString().ToUpper();
            if (sut != "OPEN")
            {
                var senData = new UEntitys() { body = "connect success", msgTo = "", msgType = "", tsp = "", ver = "" };
                await ws.ConnectAsync(new Uri(msgu), CancellationToken.None);
                // The 1 KB buffer is reused, so longer replies arrive over several reads that are
                // appended until EndOfMessage. Reading starts before the greeting goes out and is
                // awaited after the send, so the first reply is captured however quickly it comes.
                ArraySegment<byte> buffer = new ArraySegment<byte>(new byte[1024]);
                var readTask = ws.ReceiveAsync(buffer, CancellationToken.None);
                ArraySegment<byte> abuffer = new ArraySegment<byte>(Encoding.UTF8.GetBytes(JsonUtil.Serialize(senData)));
                await ws.SendAsync(abuffer, WebSocketMessageType.Text, true, CancellationToken.None);
                WebSocketReceiveResult result = await readTask;
                List<byte> received = new List<byte>(buffer.Array.Take(result.Count));
                while (!result.EndOfMessage)
                {
                    result = await ws.ReceiveAsync(buffer, CancellationToken.None);
                    received.AddRange(buffer.Array.Take(result.Count));
                }
                string mystr = Encoding.UTF8.GetString(received.ToArray());
                // Only this single reply is handled; no further messages are read on this
                // connection.
                GetOnMsg(wc, "WebSocket Message", mystr, pdfstreams, pageNo, x, y);
            }
        }

        /// <summary>
        /// 签署p7
        /// </summary>
        public async Task InitConnection(FormList.WS_Login wc, string channelid, List<string> pdfstreams, string endex, string cerbase64)
        {
            var msgu = urlstr + channelid;
            try
            {
                if (ws != null)
                {
                    try
                    {
                        ws.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "client requested", CancellationToken.None).Wait();
                    }
                    catch { }
                    ws = null;
                }
                ws = new ClientWebSocket();
                var sut = ws.State.ToString().ToUpper();
                if (sut != "OPEN")
                {
                    var senData = new UEntitys() { body = "connect success", msgTo = "", msgType = "", tsp = "", ver = "" };
                    await ws.ConnectAsync(new Uri(msgu), CancellationToken.None);
                    // Same fire-and-forget receive loop as the multi-file overload, here
                    // dispatching to the P7 GetOnMsg.
                    ContinousReceiveAsync(wc, pdfstreams, endex, cerbase64);
                }
            }
            catch { }
        }

        /// <summary>
        /// Twin of the multi-file receive loop; the only difference is the GetOnMsg overload it
        /// calls with the P7 arguments.
        /// </summary>
        private async void ContinousReceiveAsync(FormList.WS_Login wc, List<string> pdfstreams, string endex, string cerbase64)
        {
            var socket = ws;
            try
            {
                while (socket == ws && socket.State == WebSocketState.Open)
                {
                    ArraySegment<byte> buffer = new ArraySegment<byte>(new byte[1024 * 1024]);
                    WebSocketReceiveResult result = new WebSocketReceiveResult(0, WebSocketMessageType.Binary, false);


                    List<byte[]> Message = new List<byte[]>();
                    while (!result.EndOfMessage)
                    {
                        result = await socket.ReceiveAsync(buffer, CancellationToken.None);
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
                    if (socket == ws)
                        GetOnMsg(wc, "WebSocket Message", str, pdfstreams, endex, cerbase64);
                }
            }
            catch
            {
            }
        }

        public void PrintMsg(FormList.WS_Login wc, string channelid, List<SortedList<string, string>> allfiles)
        {
            // InitConnection is not awaited, so this returns at once and any later outcome shows
            // only through GetOnMsg.
            InitConnection(wc, channelid, allfiles);
        }

        public void PrintMsg(FormList.WS_Login wc, string channelid, List<string> pdfstreams, int pageNo, int x, int y)
        {
            // Same fire-and-forget start, for the office overload, which handles a single reply.
            InitConnection(wc, channelid, pdfstreams, pageNo, x, y);
        }

        public void PrintMsg(FormList.WS_Login wc, string channelid, List<string> pdfstreams, string endex, string cerbase64)
        {
            // Same fire-and-forget start, for the P7 overload.
            InitConnection(wc, channelid, pdfstreams, endex, cerbase64);
        }
    }
}
