/*
 * Holds shared constants. myStr seeds every RC4 key in the request and seal code, CODE_LICIV is
 * set as the adapter API license before SynthManager runs, and KeyLen, KeyAlg and KeyHash
 * parameterize PKCS#10 generation on the key.
 */
using System;

namespace UtcSelfVarious.Utils
{
   class UConsts
    {

        internal const string myStr = "<SHARED_SECRET>";
        #region 软件关系的参数

        internal const int UpdateKeyLabel = 68;

        internal const String UPSEAL = "upkseal";
        internal const String UPAUTH = "upkauth";
        internal const String UPCERT = "renewcert";


        #endregion 软件关系的参数


        internal const string CODE_LICIV = "<ADAPTER_LICENSE_KEY>";//保存证书时需要署名
        
        public const string SGCCNAME = "QUALATIA";
        public const string PCPNAME = "MIDALOR";
        public const string DATANGNAME = "NORVELIO";
        public const string EVVABEXNAME = "EVVABEX";
        public const string SCAPTEST = "SCAPTEST";
        public const string SGCCSCAP = "SGCCSCAP";
        /// <summary>
        /// SetBFCert hard-codes RSA and 1024 on its own, so changing these constants does not
        /// change the installation parameters.
        /// </summary>
        public const int KeyLen = 1024;              //生成密钥长度
        public const string KeyAlg = "RSA";          //生成密钥算法
        public const string KeyHash = "SHA-1";       //生成密钥摘要算法

    }
}
