using Pridevio.Entities;

namespace TalreRex.Utils.FireWall
{
    /// <summary>
    /// 防火墙例外。Stand-in: Windows registers the exception through the firewall's COM object
    /// (HNetCfg.FwMgr), which a Mono host does not have, so the request is only logged.
    /// </summary>
    static class NetFwManager
    {
        /// <summary>
        /// 添加应用程序到防火墙例外
        /// </summary>
        public static void NetFwAddApps(string name, string exePath)
        {
            Globals.logger.Info("防火墙例外(stand-in)：" + name + " " + exePath);
        }
    }
}
