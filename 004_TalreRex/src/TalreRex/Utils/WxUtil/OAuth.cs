namespace TalreRex.Utils.WxUtil
{
    /// <summary>
    /// 微信登录的用户信息
    /// </summary>
    class OAuth_User
    {
        /// <summary>
        /// 头像地址
        /// </summary>
        public string headimgurl { get; set; }
    }

    /// <summary>
    /// 当前微信登录的账号
    /// </summary>
    static class OAuth
    {
        /// <summary>
        /// 登录的用户；未登录为 null
        /// </summary>
        public static OAuth_User L_AuthUser { get; set; }

        /// <summary>
        /// 清除账号
        /// </summary>
        public static void ClearAccount()
        {
            L_AuthUser = null;
        }
    }

    /// <summary>
    /// 微信登录 (callers write WxUtil.WXlogin)
    /// </summary>
    static class WxUtil
    {
    internal static class WXlogin
    {
        /// <summary>
        /// 是否已经登录
        /// </summary>
        public static bool ISWXLogin()
        {
            return OAuth.L_AuthUser != null;
        }

        /// <summary>
        /// 登录 BPC。The WeChat login page (QR_Brow, Login_APP) is not in the build, so no
        /// login is made and the account stays empty.
        /// </summary>
        public static bool LoginBpc(object state)
        {
            return ISWXLogin();
        }
    }
    }
}
