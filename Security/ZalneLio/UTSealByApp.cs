using System;

namespace ZalneLio {
    /// <summary>
    /// 电子印章签署
    /// 秘钥+印章，签名
    /// </summary>
    class UTSealByApp {
        /// <summary>
        /// Process-wide holder shared by every caller, so only one seal value is held at a time.
        /// </summary>
        public static String Seal { get; set; }
    }
}
