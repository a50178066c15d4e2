/*
 * String constants for the stage names, message types and status values exchanged in signing
 * messages. The stage constants come in get/set pairs for seal info, seal data, DN and digest.
 */
namespace ZalneLio {
    class UTPEConst {
        //阶段标准定义
        public const string Start = "start";//初始化
        public const string GetSealInfo = "getsealinfo";//获取印章数字信息
        public const string SetSealInfo = "setsealinfo";//回写印章信息，印章码或印章
        public const string GetSealData = "getsealdata";//获取当前容器对应的印章编码
        public const string SetSealData = "setsealdata";//设置当前容器对应的印章编码
        public const string GetSealDataSuccess = "getsealdatasuccess";//是否设置当前容器对应的印章编码成功
        public const string GetCertInfo = "getcertinfo";//获取证书
        public const string GetDn = "getdn";//获取证书DN
        public const string SetDn = "setdn";//回写证书DN

        public const string GetDigest = "getdigest";//获取需要签名串
        public const string SetDigest = "setdigest";//回写已经签名串

        //type定义
        public const string SealType = "seal";
        public const string OfficeSealType = "oseal";
        public const string DigType = "digest";
        public const string OfficeDigType = "odigest";
        public const string HashType = "hash";
        public const string CertType = "cert";

        //主机验证
        public const string SignHashType = "signhash";

        //Msg定义
        public const string SignMsgType = "signdata";
        /// <summary>
        /// It has the same value as SignMsgType, so the two message kinds cannot be told apart by
        /// this string.
        /// </summary>
        public const string OfficeSignMsgType = "signdata";//Office电子签章

        //状态
        public const string Success = "success";
        public const string Fail = "fail";
    }
}
