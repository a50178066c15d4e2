namespace ZalneLio.SealService.Entitys
{
    /// <summary>The "111" server's answer: {data: {certStr, certPwd, sealStr[], signStr[]}}.</summary>
    class SealInfoParent
    {
        public SealInfo data { get; set; }
    }

    class SealInfo
    {
        /// <summary>The PFX, Base64.</summary>
        public string certStr { get; set; }
        /// <summary>The PFX password, encrypted with UTCEncryptString.</summary>
        public string certPwd { get; set; }
        public string[] sealStr { get; set; }
        public string[] signStr { get; set; }
    }
}
