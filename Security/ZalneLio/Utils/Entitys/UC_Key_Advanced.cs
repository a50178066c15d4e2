/*
 * Process-wide static state for key handling: a device list and a counter in UC_Key_Event, and a
 * PIN and key ID in StaticKey. StaticKey.CleanAll sets both to empty strings rather than null;
 * UC_Key_Event has no reset.
 */
using Net.Pkcs11Admin;
using System.Collections.Generic;

namespace ZalneLio.Utils.Entitys
{
    static class UC_Key_Event
    {
        public static List<PnDevice> usbdev { get; set; }

        public static int keyDealCount { get; set; }

    }

    static class StaticKey
    {
        /// <summary>
        /// 静态的密钥PIN码
        /// </summary>
        public static string S_KeyPin { get; set; }

        /// <summary>
        /// 静态的KeyID
        /// </summary>
        public static string S_KeyID { get; set; }

        /// <summary>
        /// 清除全部静态转换数据
        /// </summary>
        public static void CleanAll()
        {
            S_KeyPin = string.Empty;
            S_KeyID = string.Empty;
        }
    }
}
