using System.Windows.Forms;

namespace TalreRex.Utils
{
    /// <summary>
    /// 客户端弹出的单例窗口
    /// </summary>
    static class UTCService
    {
        /// <summary>
        /// 当前打开的单例窗口
        /// </summary>
        public static Form FrmSingleton { get; set; }

        /// <summary>
        /// 关闭错误提示窗口
        /// </summary>
        public static void CloseErrorForm()
        {
            if (FrmSingleton != null)
            {
                FrmSingleton.Close();
                FrmSingleton = null;
            }
        }
    }

    /// <summary>
    /// 接口白名单 (UC_WhiteList)。The lists are not supplied with the code: empty, so no
    /// function is whitelisted.
    /// </summary>
    static class UDAEnums
    {
        public static string[] WhiteAPIs = new string[0];
        public static string[] BPCWhiteAPIs = new string[0];
        public static string[] MakeKeyAPIs = new string[0];
    }
}
