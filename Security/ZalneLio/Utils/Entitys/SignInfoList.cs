/*
 * Plain data holders for the signing flow. EveryToSigEntity describes one file and where its seal
 * goes. The other types hold USB key device details, a coded response with a list payload, a key
 * count, and the current key's ID, PIN and slot. UC_Key_Event and StaticKey keep their state in
 * static properties, so it is shared across the process until it is overwritten or cleared.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using ZalneLio.Utils.Entitys;
using ZalneLio.Utils;
using Net.Pkcs11Admin;

namespace ZalneLio.Utils.Entitys
{
    /// <summary>
    /// 单页
    /// </summary>
    public class EveryToSigEntity
    {
        /// <summary>
        /// 签章文件的相对路径,base64编码或者FilePath
        /// </summary>
        public string PdfOrOffpath { get; set; }
        /// <summary>
        /// 页码，单个页码设置（从左往右输入）
        /// </summary>
        public int PageNo { get; set; }
        /// <summary>
        /// X轴坐标
        /// </summary>
        public float XPos { get; set; }
        /// <summary>
        /// Y轴坐标
        /// </summary>
        public float YPos { get; set; }
        /// <summary>
        /// 签章原因
        /// </summary>
        public string SignReason { get; set; }
        /// <summary>
        /// 签章地点
        /// </summary>
        public string SignLocation { get; set; }
        /// <summary>
        /// 关键字查找（关键字查找为空时，为位置坐标签章）
        /// </summary>
        public string KeyWord { get; set; }
        /// <summary>
        /// X轴偏移量
        /// </summary>
        public int XDev { get; set; }
        /// <summary>
        /// Y轴偏移量
        /// </summary>
        public int YDev { get; set; }

        /// <summary>
        /// Nothing is initialized here: numbers start at 0 and strings at null. DetchAPI treats a
        /// null or empty KeyWord as position mode.
        /// </summary>
        public EveryToSigEntity()
        {

        }
    }

    /// <summary>
    /// Mixes auto-properties (Id through Vendor, DriverIsAvailbale, DriverUrl) with public fields
    /// (DriverDLL through ClassGuid).
    /// </summary>
    public class PnDevice
    {

        /// <summary>
        /// ID
        /// </summary>
        public int Id{ get; set; }
        public string VID { get; set; }
        public string PID { get; set; }

        public string Vendor { get; set; }
        public string DriverDLL;
        public string PNPDeviceID;
        public string Name;
        public string Description;
        public string Service;
        public string Status;
        public Guid ClassGuid;
        public bool DriverIsAvailbale { get; set; }
        public string DriverUrl { get; set; }
    }

    /// <summary>
    /// Carries a code, a message and a list payload; Data stays null until it is assigned.
    /// </summary>
    public class EResp<T>
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public List<T> Data { get; set; }
    }

    public class KeyCountAs
    {
        public int KeyNum { get; set; }
    }

    class UC_KeyInfo_Entify
    {
        /// <summary>
        /// 当前的EKeyID
        /// </summary>
        public string KeyID { get; set; }
        /// <summary>
        /// 是否已经插入Key
        /// </summary>
        public bool IsInsertKey { get; set; }
        /// <summary>
        /// 当前KEyPin
        /// </summary>
        public string KeyPin { get; set; }

        public Pkcs11Slot slot { get; set; }
        /// <summary>
        /// 清除
        /// </summary>
        public void CleanAll()
        {
            // Strings are reset to empty rather than null, and slot goes to null.
            KeyID = string.Empty;
            IsInsertKey = false;
            KeyPin = string.Empty;
            slot = null;
        }

    }



    static class UC_Key_Event
    {

        /// <summary>
        /// One static device list for the whole process; it is null until set.
        /// </summary>
        public static List<PnDevice> usbdev { get; set; }

        /// <summary>
        /// 当前已经处理的Key数量
        /// </summary>
        public static int keyDealCount { get; set; }
    }

    static class StaticKey
    {
        /// <summary>
        /// 当前使用的KeyPin
        /// </summary>
        public static string S_KeyPin { get; set; }
        /// <summary>
        /// KeyID
        /// </summary>
        public static string S_KeyID { get; set; }

        /// <summary>
        /// Resets both values to empty strings, so string.IsNullOrEmpty checks treat the key as
        /// unset afterwards.
        /// </summary>
        public static void CleanAll()
        {
            S_KeyPin = string.Empty;
            S_KeyID = string.Empty;
        }
    }
}
