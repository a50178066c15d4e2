/*
 * Holds the state of one hardware key (serial number, insert flag and count, PC/SC device ID, PIN
 * and PKCS#11 slot), which CleanAll resets. Static holders keep process-wide daemon, device-list
 * and charge values. ResultToken pairs a token string with its expiry string.
 */
using System.Collections.Generic;
using Net.Pkcs11Admin;
using UTCEntities = ZalneLio.Utils.Entitys;
namespace TalreRex.Entities
{
    class UC_KeyInfo_Entify
    {
        /// <summary>
        /// 当前钥匙序列号
        /// </summary>
        public string KeyID { get; set; }
        /// <summary>
        /// 是否是插作用的key
        /// </summary>
        public bool IsInsertKey { get; set; }

        public int InsertCount { get; set; }
        /// <summary>
        /// 当前钥匙PC/SC设备号
        /// </summary>
        public string PNDeviceID { get; set; }
        /// <summary>
        /// 钥匙Pin
        /// </summary>
        public string KeyPin { get; set; }

        public Pkcs11Slot slot { get; set; }
        /// <summary>
        /// Resets every field: strings become empty rather than null, while the slot becomes null,
        /// so callers should test strings with IsNullOrEmpty and the slot for null.
        /// </summary>
        public void CleanAll()
        {
            this.KeyID = string.Empty;
            this.IsInsertKey = false;
            this.KeyPin = string.Empty;
            this.slot = null;
            this.InsertCount = 0;
            this.PNDeviceID = string.Empty;
        }

    }

    /// <summary>
    /// Static, so there is one copy for the whole process and any caller sees the latest value set.
    /// </summary>
    static class UC_Daemon_Info
    {
        public static string UIList { get; set; }
        public static string UserLogined { get; set; }
    }

    static class UC_Key_Event
    {
        /// <summary>
        /// Has no initializer, so it stays null until something assigns a list.
        /// </summary>
        public static System.Collections.Generic.List<UTCEntities.PnDevice> usbdev {get;set;}

        /// <summary>
        /// 判断钥匙的收费情况
        /// </summary>
        public static int keyDealCount { get; set; }
    }
    class ResultToken
    {
        public string expire_time { get; set; }
        public string access_token { get; set; }
    }

}
