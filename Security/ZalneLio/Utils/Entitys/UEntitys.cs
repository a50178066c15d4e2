/*
 * Defines the message envelope used in both directions. Requests arrive with msgFrom and body, and
 * replies are built by EntityPackage with msgTo. UTPEConst supplies the msgType and status strings
 * carried in those envelopes, and UTSealByApp keeps the most recent seal body in a static
 * property.
 */
namespace ZalneLio.Utils.Entitys
{
    class UEntitys
    {
        public string ver { get; set; }
        public string tsp { get; set; }
        public string body { get; set; }
        public string msgTo { get; set; }
        public string msgFrom { get; set; }
        public string msgType { get; set; }
        /// <summary>
        /// Resets all six fields to empty strings rather than null.
        /// </summary>
        public void Clear()
        {
            this.ver = string.Empty;
            this.tsp = string.Empty;
            this.body = string.Empty;
            this.msgTo = string.Empty;
            this.msgFrom = string.Empty;
            this.msgType = string.Empty;
        }
    }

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
        /// <summary>
        /// This has the same value as SignMsgType, so msgType alone cannot tell Office sign data
        /// from other sign data.
        /// </summary>
        public const string OfficeSignMsgType = "signdata";
        public const string Success = "success";
        public const string Fail = "fail";
    }

    class UTSealByApp
    {
        static public string Seal { get; set; }
    }
}
