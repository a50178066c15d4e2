/*
 * Holds the process-wide state of the relay WebSocket session as static fields, shared by
 * MessageUtil's connect, receive and signing steps, plus helpers that read connection settings.
 */
using System.Net.WebSockets.Managed;

namespace ZalneLio.NetWorks.WebSocket
{
    class WSEntity
    {
        /// <summary>
        /// Set to null by OnClosed; MessageUtil reads it without checking for null.
        /// </summary>
        internal static ClientWebSocket WSC;

        internal static object WSResult;

        internal static string WSBody;//body待加密,转发服务时在被封装前用来存储属性Desc

        internal static string WScene;

        internal static string WSState;//状态

        internal static bool WSPreClose;//是否准备关闭

        internal static string WSMsgType;//发送(结束、接收（解密、签名）结果)消息类型

        internal static string WSMsgFrom;//发送(结束、结束、接收（解密、签名）)消息来源

        internal static string TbsPublicKey; //用于ws(WS_CalculateDigest)计算摘要对象中,记录服务发来的公钥,用于后面封装(WS_SignHash)

        internal static string TbsDigest;   //用于ws(WS_SignHash)封装摘要
        #region 定义

        /// <summary>
        /// A way of 1 selects WS_URL_UNS and any other value selects WS_URL_SEC; cid is appended
        /// directly, and null is returned when settings are unavailable.
        /// </summary>
        internal static string WSClientUrl(string cid, int way = 0)
        { 
            if (global::ZalneLio.Properties.Settings.Default == null) { return null; }
            if (way == 1) { return (global::ZalneLio.Properties.Settings.Default.WS_URL_UNS + cid); }
            else { return (global::ZalneLio.Properties.Settings.Default.WS_URL_SEC + cid); }
        }

        /// <summary>
        /// Falls back to 120 when settings are unavailable.
        /// </summary>
        internal static int WSIntervalS()
        {
            if (global::ZalneLio.Properties.Settings.Default != null)
            {
                return Properties.Settings.Default.WS_IntervalS;
            }
            else
            {
                return 120;
            }
        }
        #endregion
    }
}
