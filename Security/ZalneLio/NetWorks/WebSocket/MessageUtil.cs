/*
 * Runs a relay handshake over a shared managed WebSocket held in WSEntity. InitConnection opens
 * the socket; then ContinousReceiveAsync loops, reading JSON UEntitys messages, turning each one
 * into a reply through OnSendMessage and OnMessageUni, and sending that reply when it has a
 * recipient. A "First" WSMsgType makes the loop send an opening FirstOK before it reads anything.
 * A TCDigest message digests the file or data named in WSBody using the public key in the message,
 * and a later TSignHash message wraps the received signature into PKCS#7; that result is what the
 * loop returns. The key and digest pass between these steps through WSEntity fields, so TSignHash
 * relies on a preceding TCDigest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Pridevio.Security;
using Pridevio.Utils;
using Encode = Pridevio.Security.CipherUtil;
using Pridevio.Extensions;
using ClientWebSocket = System.Net.WebSockets.Managed.ClientWebSocket;
using System.IO;

namespace ZalneLio.NetWorks.WebSocket
{
    /// <summary>
    /// Websocket消息处理
    /// </summary>
    class MessageUtil
    {
        #region wsClient Monitor
        /// <summary>
        /// 监听连接到健全与转发服务
        /// </summary>
        /// <param name="wscUrl"></param>
        /// <returns></returns>
        internal static async Task InitConnection(string wscUrl)
        {
            try
            {
                if (WSEntity.WSC != null)
                {
                    try
                    {
                        // The earlier socket has its output closed, with errors ignored, before it
                        // is replaced; it is not disposed here.
                        await WSEntity.WSC.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "client requested", CancellationToken.None);
                    }
                    catch { }
                }
                WSEntity.WSC = new ClientWebSocket();

                // A null or empty URL leaves the new socket unconnected and WSState unchanged;
                // connection errors are swallowed, so the socket state is the only sign of
                // success.
                if (!string.IsNullOrEmpty(wscUrl) && WSEntity.WSC.State != WebSocketState.Open)
                {
                    await WSEntity.WSC.ConnectAsync(new Uri(wscUrl), CancellationToken.None);
                    WSEntity.WSState = WebSocketState.Open.ToString();
                }
            }
            catch { }
        }

        /// <summary>
        /// 持续接收处理服务端消息
        /// </summary>
        /// <returns></returns>
        internal static async Task<object> ContinousReceiveAsync()
        {
            try
            {
                while (WSEntity.WSC.State == WebSocketState.Open)
                {
                    UEntitys urec = null;
                    // When WSMsgType is "First", nothing is read: urec stays null, and
                    // OnSendMessage builds the opening FirstOK and clears WSMsgType, so the next
                    // pass reads normally.
                    if (!"First".Equals(WSEntity.WSMsgType))
                    {
                        #region 接收服务消息
                        ArraySegment<byte> buffer = new ArraySegment<byte>(new byte[1024 * 1024]);
                        WebSocketReceiveResult result = new WebSocketReceiveResult(0, WebSocketMessageType.Binary, false);
                        List<byte[]> Message = new List<byte[]>();
                        while (!result.EndOfMessage)
                        {
                            // The reads share one 1 MB buffer, so each frame's bytes are copied
                            // out before the next read.
                            result = await WSEntity.WSC.ReceiveAsync(buffer, CancellationToken.None);
                            Message.Add(buffer.Take(result.Count).ToArray());

                        }
                        byte[] temp = new byte[0];

                        Message.ForEach(u =>
                        {
                            temp = temp.Concat(u).ToArray();
                        });
                        buffer = new ArraySegment<byte>(temp);

                        #endregion
                        // An empty message yields null, which OnSendMessage ignores unless
                        // WSMsgType is "First".
                        urec = OnReceiveMessage(buffer.Array);
                    }

                    UEntitys uem = OnSendMessage(urec);
                    if (uem != null)
                    {
                        #region （请求方）接收回馈消息转发
                        //转发状态
                        if (!string.IsNullOrEmpty(uem.msgTo))
                        {
                            // Replies with an empty msgTo are not sent, but they still go through
                            // the completion and close checks below.
                            ArraySegment<byte> abuffer = new ArraySegment<byte>(
                                                    Encoding.UTF8.GetBytes(
                                                    JsonUtil.Serialize(uem)));
                            await WSEntity.WSC.SendAsync(abuffer, WebSocketMessageType.Text, true, CancellationToken.None);
                        }

                        //是否接收完成
                        if (uem.body != null && (string)uem.body == "Recived")
                        {
                            // A "Recived" reply comes from a Last or a TSignHash message. For
                            // TSignHash, OnMessageUni has already replaced urec.body with the
                            // signing result JSON, so that JSON is what this returns. The socket
                            // is left open.
                            PreClose();
                            return urec.body;
                        }
                        //主动关闭状态
                        if (uem.msgType == "Closed")
                        {
                            OnClosed();
                        }


                        #endregion
                    }
                    urec = null;
                }
            }
            catch { }
            // Reached when the socket stops being open or when any step throws; callers then get
            // an empty string instead of a result.
            return string.Empty;
        }

        /// <summary>
        /// 关闭前声明状态
        /// </summary>
        private static void PreClose()
        {
            // Records the state only; the socket stays open.
            WSEntity.WSState = "PreClose";
        }

        internal static void OnClosed()
        {
            try
            {
                // Closes the output side, disposes and clears the shared socket, then records
                // Closed. All of these steps sit in one try, so a failure at any step skips the
                // rest.
                WSEntity.WSC.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "client requested", CancellationToken.None).Wait();
                WSEntity.WSC.Dispose();
                WSEntity.WSC = null;
                WSEntity.WSState = WebSocketState.Closed.ToString();
            }
            catch { }
        }

        /// <summary>
        /// 接收来自健全或服务
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        internal static UEntitys OnReceiveMessage(byte[] buffer)
        {
            UEntitys uen = null;
            // Null or empty input returns null instead of being parsed.
            if (buffer != null && buffer.Count() > 0)
            {
                uen = JsonUtil.Deserialize<UEntitys>(
                                        Encoding.UTF8.GetString(buffer));
            }
            return uen;
        }

        /// <summary>
        /// 回馈屏蔽转发之间的异常处理
        /// </summary>
        /// <param name="uen"></param>
        /// <returns></returns>
        internal static UEntitys OnSendMessage(UEntitys uen)
        {
            // A null message, or one without a msgType, produces a reply only for the pending
            // "First" handshake; anything else gets null, so the loop sends nothing.
            if (uen == null || uen.msgType == null)
            {
                if ("First".Equals(WSEntity.WSMsgType))//客户端第一次主动响应
                {
                    WSEntity.WSMsgType = null;
                    // The opening reply is addressed to WSMsgFrom and carries WSBody as its
                    // payload.
                    UEntitys uem = EntityPackage("FirstOK",
                                                 WSEntity.WSMsgFrom,
                                                 WSEntity.WSBody,
                                                 WSEntity.WScene);
                    return uem;
                }
            }
            else
            {
                if (uen.msgType == "Closed")
                {
                    // The receive loop then reads WSC.State on a null socket; its catch ends the
                    // loop with an empty string.
                    OnClosed();
                }
                else
                {
                    return OnMessageUni(uen);
                }
            }
            return null;
        }
        #endregion

        #region 步骤处理
        /// <summary>
        /// 初态指定解构
        /// </summary>
        /// <param name="uen"></param>
        /// <returns></returns>
        internal static UEntitys OnMessageUni(UEntitys uen)
        {
            string _body = "";
            string _msgType = "";
            // A First or start message is answered with WSBody, and its sender is remembered in
            // WSMsgFrom when one is given.
            if (uen.msgType == "First" || uen.msgType == "start")
            {
                _body = WSEntity.WSBody;//加的内容
                _msgType = "FirstOK";
                if (!string.IsNullOrEmpty(uen.msgFrom))
                {
                    WSEntity.WSMsgFrom = uen.msgFrom;
                }
            }
            else if (uen.msgType == "Last")
            {
                // Last is acknowledged as LastOK with body "Recived", which ends the receive loop.
                _body = "Recived";
            }
            else if (uen.msgType == "TCDigest")
            {
                // The Base64 digest is both sent back and kept in TbsDigest for the later
                // TSignHash step; it is an empty string when either JSON body yields null.
                _body = WS_CalculateDigest(uen.body.ToString());
                WSEntity.TbsDigest = _body;
            }
            else if (uen.msgType == "TSignHash")
            {
                // Overwrites the received message's body with the signing result so that
                // ContinousReceiveAsync can return it; the reply itself only says "Recived".
                uen.body = WS_SignHash(uen.body.ToString());
                _body = "Recived";
            }

            if (_msgType == "")
            {
                // Example: TCDigest is answered as TCDigestOK; an unrecognised type such as X gets
                // XOK with an empty body.
                _msgType = uen.msgType + "OK";
            }

            // Replies go back to the message's sender and are tagged with the current WScene.
            return EntityPackage(_msgType, uen.msgFrom, _body, WSEntity.WScene);
        }
        #endregion

        #region 客户端
        /// <summary>
        /// 数据包装
        /// </summary>
        /// <param name="msgType"></param>
        /// <param name="msgTo"></param>
        /// <param name="msgBody"></param>
        /// <param name="scene"></param>
        /// <returns></returns>
        static UEntitys EntityPackage(string msgType, string msgTo, string msgBody, string scene)
        {
            // Every outgoing message gets the same fixed src and ver values, and tsp is stamped
            // from DateUtil.GetUnixTime when the message is packaged.
            UEntitys ue = new UEntitys();
            ue.src = "UESDAE";
            ue.ver = "10.0";
            ue.tsp = DateUtil.GetUnixTime().ToString();
            ue.body = msgBody;
            ue.msgTo = msgTo;
            ue.msgType = msgType;
            ue.scene = scene;
            return ue;
        }

        static UEntitys EntityClosed(UEntitys uem)
        {
            // Changes the given object in place and returns that same object.
            uem.msgTo = "";
            uem.msgType = "Closed";
            return uem;
        }

        /// <summary>
        /// 文件计算摘要本身对象
        /// </summary>
        /// <param name="recBody">摘要计算状态 recept设备信息</param>
        /// <returns></returns>
        static string WS_CalculateDigest(string recBody)
        {
            byte[] vDigest = null;
            // WSBody supplies srcFile or data; the received body supplies type and pubKey.
            var root = JsonUtil.DeserializeDict<string>(WSEntity.WSBody);//参加摘要计算文件传入
            var recpt = JsonUtil.DeserializeDict<string>(recBody);//摘要计算状态 recept设备信息

            if (root != null && recpt != null)
            {
                //取出发送端公钥
                WSEntity.TbsPublicKey = recpt.GetString("pubKey");

                // The key has already been kept in TbsPublicKey for WS_SignHash. An invalid Base64
                // key throws here, and nothing in this method catches it, so the receive loop ends
                // with an empty string.
                var vPubKey = Convert.FromBase64String(WSEntity.TbsPublicKey);
                // Type "File" digests the bytes read from srcFile; any other type digests the
                // UTF-8 bytes of the data string.
                if ("File".Equals(recpt.GetString("type")))
                {
                    var srcFile = root.GetString("srcFile");
                    vDigest = Sig.CalculateDigest(File.ReadAllBytes(srcFile), vPubKey);
                }
                else
                {
                    vDigest = Sig.CalculateDigest(
                                    Encoding.UTF8.GetBytes(
                                        root.GetString("data")),
                                    vPubKey);
                }
            }

            return (vDigest == null) ? string.Empty : Convert.ToBase64String(vDigest);
        }

        /// <summary>
        /// 摘要签名
        /// </summary>
        /// <param name="recBody">封装状态 recept设备信息</param>
        /// <returns></returns>
        static string WS_SignHash(string recBody)
        {
            string resStr = string.Empty;
            try
            {
                var root = JsonUtil.DeserializeDict<string>(WSEntity.WSBody);//参加摘要计算文件传入
                var recpt = JsonUtil.DeserializeDict<string>(recBody);//摘要计算状态 recept设备信息、签名值

                if (root != null && recpt != null)
                {
                    // Type chooses file or in-memory data, as in WS_CalculateDigest; way "NS"
                    // decides whether srcFile or data is passed to the PKCS#7 builders, and null
                    // is passed otherwise.
                    var file = "File".Equals(recpt.GetString("type"));//文件(ns)
                    var ns = "NS".Equals(recpt.GetString("way"));//封装39(本身)
                    var sigVal = Convert.FromBase64String(recpt.GetString("sigVal"));//设备端签名
                    var vPubKey = Convert.FromBase64String(WSEntity.TbsPublicKey);//取出发送端公钥

                    if (file)
                    {
                        var t_srcFile = ns ? root.GetString("srcFile") : null;
                        var t_outFile = root.GetString("outFile");
                        byte[] vEnv = Sig.EncodedFilePKCS7(sigVal, vPubKey, t_srcFile);//生成设备端DigestFinal再封装P7
                        if (vEnv != null)
                        {
                            // The envelope is handed to Sig.SetFileSigRes together with outFile
                            // and the NS flag, and the string it returns becomes the result.
                            resStr = Sig.SetFileSigRes(vEnv, t_outFile, ns);
                        }
                    }
                    else
                    {
                        byte[] data = null;
                        byte[] digestfg = null;
                        if (ns)
                        {
                            data = Encoding.UTF8.GetBytes(root.GetString("data"));
                        }

                        // The digest stored by the preceding TCDigest step is decoded and passed
                        // along when it is present.
                        if (!string.IsNullOrEmpty(WSEntity.TbsDigest))
                        {
                            digestfg = Convert.FromBase64String(WSEntity.TbsDigest);//摘要再签
                        }

                        var vEnv = Sig.EncodedPKCS7(sigVal, vPubKey, data, digestfg);
                        if (vEnv != null)
                        {
                            resStr = Convert.ToBase64String(vEnv);
                        }
                    }
                }

                // An empty result, from a null parse or a null envelope, becomes an error JSON
                // with code E0x05100003; exceptions, for example from a missing TbsPublicKey, go
                // through TraceResult instead.
                if (string.IsNullOrEmpty(resStr))
                {
                    return UReturn.ErrJsonResult(CODECLA.E0x05100003, null);
                }
                else
                {
                    return UReturn.JsonResult(resStr, true);
                }
            }
            catch (Exception ex)
            {
                return UReturn.TraceResult(ex, "");
            }
        }
        #endregion

        /// <summary>
        /// Both checks take fileAbs by ref and may change it before the branch uses it. An envelope
        /// is unwrapped with DevelopMsgPKCS7, a Base64 value is decoded to UTF-8 text, and anything
        /// else is returned unchanged.
        /// </summary>
        internal static string WS_DevelopDigest(string fileAbs)
        {
            //p7p格式就是封装了摘要的pkcs7文件
            if (global::ZalneLio.Utils.UTConvert.AreEnvelopeDigest(ref fileAbs))
            {
                fileAbs = Encode.DevelopMsgPKCS7(fileAbs, "");
            }
            else if (global::ZalneLio.Utils.UTConvert.AreBase64Digest(ref fileAbs))
            {
                fileAbs = Encoding.UTF8.GetString(Convert.FromBase64String(fileAbs));
            }
            return fileAbs;
        }

    }
}
