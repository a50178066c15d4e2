/*
 * Data payload of JsonData<ECertVO_Old> from the applycerfromra endpoint. ImportCert reads only
 * certContent, which it decodes as a base64 certificate.
 */
namespace UtcSelfVarious.Entity
{
   class ECertVO_Old
    {
        //证书base64
        public string certContent { get; set; }
        //错误信息，错误编码为005时，返回code
        public string errorInfo { get; set; }
        //错误编码：002:dnError,005:refNoIsExists,010:fatalError,014:gainDataNull,016:p10Error,018:authCodeError,020:verifyOverFreq,001:p10DnInconsistent
        public string errorCode { get; set; }
        public string dn { get; set; }
    }
}
