using System.Collections.Generic;

namespace Pridevio.Entities
{
    /// <summary>
    /// The client configuration the resource server publishes as JSON in UESSC.INF.
    /// </summary>
    class UESCINF
    {
        /// <summary>
        /// 可信扫码签章配置
        /// </summary>
        public class KXQRCfg
        {
            /// <summary>
            /// 1 turns trusted QR signing on.
            /// </summary>
            public int QRON { get; set; }
            /// <summary>
            /// Product codes that offer trusted QR signing.
            /// </summary>
            public List<string> QRProds { get; set; }
        }

        /// <summary>
        /// Per-assembly function licences; null when the file has none.
        /// </summary>
        public List<LicAuth> DllFnLic { get; set; }

        public KXQRCfg KXQR { get; set; }
    }
}
