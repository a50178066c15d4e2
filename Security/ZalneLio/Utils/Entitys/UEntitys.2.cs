/*
 * Defines the JSON message envelope that PagUtils.EntityPackage serializes, the msgType strings
 * used in it, and a static slot for the seal string received in the digest round. Clear sets all
 * six envelope fields to empty strings.
 */
namespace ZalneLio.Utils.Entitys
{
    class UEntitys
    {
        public string ver
        {
            get;
            set;
        }
        public string tsp
        {
            get;
            set;
        }
        public string body
        {
            get;
            set;
        }
        public string msgTo
        {
            get;
            set;
        }
        public string msgFrom
        {
            get;
            set;
        }
        public string msgType
        {
            get;
            set;
        }
        public void Clear()
        {
            ver = string.Empty;
            tsp = string.Empty;
            body = string.Empty;
            msgTo = string.Empty;
            msgFrom = string.Empty;
            msgType = string.Empty;
        }
    }
    /// <summary>
    /// SignMsgType and OfficeSignMsgType share the value "signdata", so comparing a msgType against
    /// either matches the same messages.
    /// </summary>
    class UTPEConst
    {
        public const string SealType = "seal";
        public const string OfficeSealType = "oseal";
        public const string DigType = "digest";
        public const string OfficeDigType = "odigest";
        public const string HashType = "hash";
        public const string CertType = "cert";
        public const string SignHashType = "signhash";
        public const string SignMsgType = "signdata";
        public const string OfficeSignMsgType = "signdata";
        public const string Success = "success";    //服务端返回成功通用消息     
        public const string Fail = "fail";          //服务端失败  
    }

    /// <summary>
    /// Seal is written by PagUtils.WS_GetPDFAndOfficeDigest with the Base64 body it received, and
    /// it is shared by all code in the process.
    /// </summary>
    class UTSealByApp
    {
        public static string Seal { get; set; }
    }
}
