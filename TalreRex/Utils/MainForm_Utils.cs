/*
 * Static helpers for the main window: read the trial flag and optionally tell the user, check the
 * stored authorisation code against this program's licence, switch .NET Framework 4 to strong
 * cryptography in the registry, and restart the running executable. The helpers keep no state of
 * their own; each reads configuration or the registry at the moment it is called.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Win32;
using Pridevio.Entities;
using Pridevio.Utils;

namespace TalreRex.Utils
{
    /// <summary>
    /// 主界面工具
    /// </summary>
    partial class MainForm_Utils
    {
        /// <summary>
        /// 是否试用版：[UECfgs] IsTrialVer；showTip 时提示试用版
        /// </summary>
        internal static bool CheckTrialVer(bool showTip)
        {
            bool trial = UECfgs.IsTrialVer;
            if (trial && showTip)
            {
                MessageBox.Show("当前为试用版");
            }
            return trial;
        }

        /// <summary>
        /// 授权码校验：[UECfgs] AuthCode 须是签发给本程序的许可码；没有或解不开都不通过
        /// </summary>
        internal static bool CheckAuthCode()
        {
            string code = PRIDEVIOFn.ReadUtcekaciIniValue("UECfgs", "AuthCode");
            // A missing or empty code fails here, before the licence check is asked, so an
            // unconfigured machine simply returns false.
            if (string.IsNullOrEmpty(code))
            {
                return false;
            }
            return ApiUtil.CheckInvokeLic(code, "TalreRex");
        }

        /// <summary>
        /// 打开 .NET 的强加密 (TLS 1.2)；改了注册表返回 true (需要重启计算机)
        /// </summary>
        internal static bool WriteTlsReg()
        {
            bool changed = false;
            string[] paths = { @"SOFTWARE\Microsoft\.NETFramework\v4.0.30319", @"SOFTWARE\Wow6432Node\Microsoft\.NETFramework\v4.0.30319" };
            foreach (string path in paths)
            {
                // Each path is tried on its own: a failure on one, such as lacking rights to HKLM,
                // is logged and the other path is still tried.
                try
                {
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(path))
                    {
                        // A missing value converts to an empty string and gets written; a value
                        // already equal to "1" is left alone, so a second call returns false.
                        if (!"1".Equals(Convert.ToString(key.GetValue("SchUseStrongCrypto"))))
                        {
                            key.SetValue("SchUseStrongCrypto", 1, RegistryValueKind.DWord);
                            changed = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Globals.logger.Error("WriteTlsReg:" + ex.Message);
                }
            }
            return changed;
        }

        /// <summary>
        /// 重启签章客户端
        /// </summary>
        internal static void RestartApp()
        {
            try
            {
                // The new instance is launched before Exit; if the launch fails, the error is
                // logged and the current instance still exits.
                Process.Start(Application.ExecutablePath);
            }
            catch (Exception ex)
            {
                Globals.logger.Error("RestartApp:" + ex);
            }
            Application.Exit();
        }
    }
}
