using System;
using Microsoft.Win32;
using Pridevio.Utils;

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

        /// <summary>
        /// 用户统一标识；取用户信息失败时为空
        /// </summary>
        public string unionid { get; set; }
    }

    /// <summary>
    /// 微信登录的凭证：用 code 换 access_token，再用它取用户信息（PriveDor.WXAPI）
    /// </summary>
    class OAuth_Token
    {
        public string _access_token;

        public string access_token
        {
            get { return _access_token; }
            set { _access_token = value; }
        }

        public string openid { get; set; }

        /// <summary>
        /// 用 code 换取 access_token；code 无效时各项为空
        /// </summary>
        public OAuth_Token Get_token(string code)
        {
            string json = HttpUtil.HttpGet(PriveDor.PriveDor.Default.WXAPI + "oauth2/access_token?code=" + Uri.EscapeDataString(code) + "&grant_type=authorization_code", 0);
            return JsonUtil.Deserialize<OAuth_Token>(json);
        }

        /// <summary>
        /// 取用户信息；凭证无效时各项为空
        /// </summary>
        public OAuth_User Get_UserInfo(string access_token, string openid)
        {
            string json = HttpUtil.HttpGet(PriveDor.PriveDor.Default.WXAPI + "userinfo?access_token=" + Uri.EscapeDataString(access_token ?? "") + "&openid=" + Uri.EscapeDataString(openid ?? ""), 0);
            return JsonUtil.Deserialize<OAuth_User>(json);
        }
    }

    /// <summary>
    /// 扫码登录的结果
    /// </summary>
    static class QRResult
    {
        public static string accessToken { get; set; }

        public static void ClearQRResult()
        {
            accessToken = null;
        }
    }

    /// <summary>
    /// WebBrowser 控件的 IE 内核版本
    /// </summary>
    static class IEVersion
    {
        /// <summary>
        /// 本程序的 WebBrowser 用 IE11 内核（FEATURE_BROWSER_EMULATION）
        /// </summary>
        public static void BrowserEmulationSet()
        {
            string exe = System.IO.Path.GetFileName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
            Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION", exe, 11001, RegistryValueKind.DWord);
        }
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
        /// 登录的凭证
        /// </summary>
        public static OAuth_Token L_AuthToken { get; set; }

        /// <summary>
        /// 清除账号
        /// </summary>
        public static void ClearAccount()
        {
            L_AuthUser = null;
            L_AuthToken = null;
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
        /// 登录 BPC: no BPC call is known; it tells whether the WeChat sign-in (QR_Brow) has an account.
        /// </summary>
        public static bool LoginBpc(object state)
        {
            return ISWXLogin();
        }
    }
    }
}
