namespace Pridevio.Entities
{
    static class UtcEnums
    {
        /// <summary>
        /// How seal data is written (NoEncSealStr/EncSealStr) and through which interface it is
        /// read. Requests send the Enc/NoEnc choice as its number ("0"/"1") or its name.
        /// </summary>
        public enum SealSignType
        {
            /// <summary>
            /// 印章数据未加密，写入时加密
            /// </summary>
            NoEncSealStr = 0,
            /// <summary>
            /// 印章数据已加密，原样写入
            /// </summary>
            EncSealStr = 1,
            UKey = 2,
            P11,
            SKF,
            /// <summary>
            /// 自助服务导入的印章、签字图片：未加密，写入时加密（同 NoEncSealStr）
            /// </summary>
            签名数字证书 = NoEncSealStr
        }

        /// <summary>
        /// Requests send it as a number; "1", the default when absent, is P11.
        /// </summary>
        public enum InterFaceType
        {
            P11 = 1,
            SKF = 2
        }

        /// <summary>
        /// 业务记录类型
        /// </summary>
        public enum BizRecd
        {
            /// <summary>
            /// 补授权时间
            /// </summary>
            ReAuthTime
        }
    }
}
