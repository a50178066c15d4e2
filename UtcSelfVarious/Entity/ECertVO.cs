/*
 * Carries the data part of RC5201 and AC5201 replies inside JsonData. ImportCert reads dn, p10Str,
 * certContent, refNo and authCode from it, and which of these are empty decides how the
 * certificate is obtained.
 */
namespace UtcSelfVarious.Entity
{
    class ECertVO
    {
        /// <summary>
        /// ImportCert sends refNo as the serial number of the old applycerfromra request. When
        /// p10Str is empty, a non-empty refNo together with authCode selects local key generation.
        /// </summary>
        public string refNo { get; set; }

        //制定鉴证码
        public string authCode { get; set; }

        //制定鉴证码的时间
        public string authCodeAfterTime { get; set; }

        //证书对应的dn
        public string dn { get; set; }

        //证书base64
        public string certContent { get; set; }

        //错误信息，错误编码为005时，返回code
        public string errorInfo { get; set; }

        //错误编码：
        // "002":dnError,
        // "005":refNoIsExists,
        // "010":fatalError,
        // "014":gainDataNull,
        // "016":p10Error,
        // "018":authCodeError,
        // "020":verifyOverFreq,
        // "001":p10DnInconsistent，
        // "311":"离证书失效过去30天前，不可重新制证"
        public string errorCode { get; set; }

        //证书算法
        public string keyAlg { get; set; }

        //生成时间
        public string notBefore { get; set; }

        //失效时间
        public string notAfter { get; set; }

        //证书状态:对应CA配置（0311）
        public string certStatus { get; set; }

        //p10请求:新增字段
        public string p10Str { get; set; }

        //证书标识:新增字段
        public string applyID { get; set; }


    }
}
