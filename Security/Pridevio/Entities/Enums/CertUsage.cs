namespace Pridevio.Entities.Enums
{
    /// <summary>
    /// What a certificate may be used for, as CertUtil.GetCertUsage reads it from the key usage
    /// extension. The values are stored as int (UtcEUkey.CertUsage), where 256 means SIGN.
    /// </summary>
    enum CertUsage
    {
        /// <summary>
        /// 签名证书
        /// </summary>
        SIGN = 256,
        /// <summary>
        /// 加密证书
        /// </summary>
        ENC,
        /// <summary>
        /// 签名证书（机构）
        /// </summary>
        SIGN_ORG,
        /// <summary>
        /// 加密证书（机构）
        /// </summary>
        ENC_ORG,
        /// <summary>
        /// 签名及加密证书
        /// </summary>
        ENC_DEC,
        /// <summary>
        /// 不限用途
        /// </summary>
        All
    }
}
