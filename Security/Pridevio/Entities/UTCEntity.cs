/*
 * Holds process-wide static state: a string cleared by CleanEntity, one shared NLogger from
 * GetInstance, and network reachability flags.
 */
using System;
using Pridevio.Utils.NLog;

namespace Pridevio.Entities
{
    class UTCEntity
    {
        public static string chkold { get; set; }
        public static void CleanEntity()
        {
            chkold = "";
        }
    }

    class Globals
    {
        /// <summary>
        /// Set when the class initializes, so every caller logs through this one instance.
        /// </summary>
        internal static NLogger logger = NLogger.GetInstance();
    }

    class GlobalVars
    {
        /// <summary>
        /// 网络是否连接成功。避免崩溃问题
        /// </summary>
        public static Boolean IsConnectNetwork { get; set; }

        /// <summary>
        /// 是否能连接到服务器，是否在内网环境
        /// </summary>
        public static bool IsConnectPridevioServer { get; set; }

        /// <summary>
        /// 网络连接情况 0 正常连接 1 只能ping通网关 2 完全没网络
        /// </summary>
        public static int NetworkConnectState { get; set; }
    }
}
