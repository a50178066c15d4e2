/*
 * Helpers for the environment check covering key driver processes, OS and .NET detection, and the
 * result color and tooltip. KeyProcesses maps a driver DLL name, ignoring case, to the processes
 * it needs. IsKeyProcessRuning and RunKeyProcess both look the name up, so a DLL absent from the
 * map counts as running and is never started. ChkOSversion produces the name that
 * ChkOSversionIsValid matches against its list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;

namespace TalreRex.Utils
{
    /// <summary>
    /// 主界面工具：环境检测用 (钥匙进程、操作系统、.NET、检测结果的颜色与提示)
    /// </summary>
    partial class MainForm_Utils
    {
        /// <summary>
        /// 电子钥匙驱动 (PKCS#11 DLL) 的常驻进程：飞天 ngp11v211.dll 为 %ProgramFiles%\ngsrv 的 ngslotd、epsng_certd；其他钥匙没有
        /// </summary>
        static readonly Dictionary<string, string[]> KeyProcesses = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "ngp11v211.dll", new[] { "ngslotd", "epsng_certd" } }
        };

        /// <summary>
        /// 检测通过的文字颜色
        /// </summary>
        internal static Color GetOKColor()
        {
            return Color.FromArgb(0, 160, 70);
        }

        internal static void TipShow(Control ctl, string text)
        {
            UC_CHKey_Utils.TipTool(ctl, text);
        }

        /// <summary>
        /// 钥匙驱动的进程都在运行 (没有进程的驱动为 true)
        /// </summary>
        internal static bool IsKeyProcessRuning(string dll)
        {
            string[] names;
            // An unknown DLL gives true without looking at processes; otherwise every listed name
            // needs at least one running process, e.g. ngslotd running but epsng_certd not gives
            // false.
            return !KeyProcesses.TryGetValue(dll, out names) || names.All(n => Process.GetProcessesByName(n).Length > 0);
        }

        /// <summary>
        /// 启动钥匙驱动未运行的进程
        /// </summary>
        internal static void RunKeyProcess(string dll)
        {
            string[] names;
            if (!KeyProcesses.TryGetValue(dll, out names)) return;
            // Only the missing processes are started, each from ProgramFiles\ngsrv\<name>.exe;
            // without the ProgramFiles variable the path becomes relative to the working
            // directory.
            foreach (string n in names.Where(n => Process.GetProcessesByName(n).Length == 0))
            {
                UC_CHKey_Utils.RunKeyDriver(Path.Combine(Environment.GetEnvironmentVariable("ProgramFiles") ?? "", "ngsrv", n + ".exe"));
            }
        }

        /// <summary>
        /// 操作系统名称 (Windows7...)；不是 Windows NT 时为系统的版本串
        /// </summary>
        internal static string ChkOSversion()
        {
            OperatingSystem os = Environment.OSVersion;
            if (os.Platform != PlatformID.Win32NT) return os.VersionString;
            // Major and minor are joined as text, e.g. 6 and 1 give "6.1" and so "Windows7"; an
            // unlisted pair falls back to the full version string, which ChkOSversionIsValid
            // rejects.
            switch (os.Version.Major + "." + os.Version.Minor)
            {
                case "5.1": return "WindowsXP";
                case "5.2": return "Windows2003";
                case "6.0": return "WindowsVista";
                case "6.1": return "Windows7";
                case "6.2": return "Windows8";
                case "6.3": return "Windows8.1";
                case "10.0": return "Windows10";
                default: return os.VersionString;
            }
        }

        /// <summary>
        /// 签章客户端支持 Windows 7 及以上
        /// </summary>
        internal static bool ChkOSversionIsValid(string osver)
        {
            return new[] { "Windows7", "Windows8", "Windows8.1", "Windows10" }.Contains(osver);
        }

        internal static string GetOSDigit()
        {
            return Environment.Is64BitOperatingSystem ? "64" : "32";
        }

        /// <summary>
        /// .NET 4 是否安装 (NDP\v4\Full Install=1)；"4.5" 为 Release ≥ 378389 (4.5 及以上)
        /// </summary>
        internal static bool GetVersionFromRegistryForNET(string ver)
        {
            using (RegistryKey ndp = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full"))
            {
                // With no v4 Full key, "4.5" and any other version string both return false.
                if (ndp == null) return false;
                if (ver == "4.5") return Convert.ToInt32(ndp.GetValue("Release", 0)) >= 378389;
                // Any ver other than "4.5" checks only the Install flag.
                return Convert.ToInt32(ndp.GetValue("Install", 0)) == 1;
            }
        }

        /// <summary>
        /// 重启签章客户端
        /// </summary>
        internal void Restart()
        {
            RestartApp();
        }
    }
}
