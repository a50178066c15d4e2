using System.Collections.Generic;
using System.ComponentModel;

namespace Pridevio.Entities
{
    /// <summary>
    /// Error codes of the API layer (ZalneLio.API, UES.API). The OES_* functions return the value
    /// as int, where 0 is success, so every member carries its code as a non-zero value.
    /// </summary>
    static class UErrs
    {
        /// <summary>
        /// Texts by code ("0x25000000").
        /// </summary>
        internal static Dictionary<string, string> ErrMsgDict = new Dictionary<string, string>()
        {
            {"0x25000000", "调用许可无效或已过期\r\n请联系平台方取得授权许可" },
            {"0x25000001", "非法调用\r\n当前程序未取得该功能的调用许可" },
        };

        public enum ErrCode
        {
            /// <summary>
            /// 调用许可无效或已过期
            /// </summary>
            [Description("调用许可无效或已过期")]
            E0x25000000 = 0x25000000,
            /// <summary>
            /// 非法调用
            /// </summary>
            [Description("非法调用")]
            ERR_INVALID_INVOKE = 0x25000001,
        }
    }
}
