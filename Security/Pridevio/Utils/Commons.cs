/*
 * Answers whether the machine is online and reachable, and supplies license and configuration
 * records that are cached as timestamped strings in PriveDor.PriveDor.Default settings, so network
 * fetches happen only when the cache is missing, malformed or stale. GetDllFnLic and GetUESCINF
 * first try their cached string, checked by AreLastLicValidity or AreUESCfgValidity, and otherwise
 * fall back to GetUESCfg. GetUESCfg downloads UESSC.INF and stores the result in UECfgs.UESCINF.
 * GlobalVars.NetworkConnectState gates that download: after one failure it becomes -1 and later
 * fetches are skipped. A static list of function names acts as a wait queue in which only the
 * first entry may proceed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using Pridevio.Entities;
using System.Runtime.InteropServices;
using Pridevio.Utils.NLog;
using PriveDor.Utils;

namespace Pridevio.Utils
{
    internal class Commons
    {
        #region 域名文件服务器
        const int INTERNET_CONNECTION_MODEM = 1;
        const int INTERNET_CONNECTION_LAN = 2;

        [DllImport("winInet.dll")]
        private static extern bool InternetGetConnectedState(ref int dwFlag, int dwReserved);
        /// <summary>
        /// 构建主机动态地址
        /// </summary>
        /// <returns></returns>
        public static string GetPridevioHost()
        {
            return Pridevio.Entities.UECfgs.HostUrl;
        }

        /// <summary>
        /// 获取其他在线服务器
        /// </summary>
        /// <returns></returns>
        public static string GetOtherHost()
        {
            return PriveDor.PriveDor.Default.BaiDuHostName;
        }
        #endregion


        /// <summary>
        /// The network counts as up only when the host XML fetch returns non-empty text; both
        /// global flags are set together, and on an exception OutStr is empty and false is returned
        /// instead of throwing.
        /// </summary>
        public static bool CheckNetworkAgain(out string OutStr)
        {
            UTChkUpdate pridevio = new UTChkUpdate();
            try
            {
                OutStr = pridevio.GetUTC3WHostXmlContents();
                if (string.IsNullOrEmpty(OutStr))
                {
                    GlobalVars.IsConnectPridevioServer = false;
                    GlobalVars.IsConnectNetwork = false;
                    return false;
                }
                GlobalVars.IsConnectPridevioServer = true;
                GlobalVars.IsConnectNetwork = true;
                return true;
            }
            catch (Exception err)
            {
                OutStr = string.Empty;
                Globals.logger.Error(err.ToString());
                GlobalVars.IsConnectPridevioServer = false;
                GlobalVars.IsConnectNetwork = false;
                return false;
            }

        }

        /// <summary>
        /// Requires both the local connected-state check and a successful ping with a 5-second
        /// timeout to the host from GetOtherHost; only the ping outcome is returned, while the
        /// local state is just logged. An empty host setting leaves the result false.
        /// </summary>
        public static bool CheckNetwork()
        {
            bool isConnect = false;
            bool isConnectNetwork = false;
            try
            {
                //判断连网
                isConnectNetwork = CheckLocalConnectionStatus();
                if (isConnectNetwork)
                {
                    string IPStr = GetOtherHost();
                    if (!string.IsNullOrEmpty(IPStr))
                    {
                        using (var myPing = new Ping())
                        {
                            // The setting holds a URL, so only its host part is pinged; a value
                            // that is not an absolute URI throws and is caught below, giving
                            // false.
                            IPStr = new Uri(IPStr).Host;
                            PingReply result = myPing.Send(IPStr, 5000);
                            if (result.Status == System.Net.NetworkInformation.IPStatus.Success)
                            {
                                Globals.logger.Error("res.Status:" + result.Status.ToString());
                                isConnect = true;
                            }

                        }

                    }
                }
            }
            catch (Exception err)
            {
                isConnect = false;
                Globals.logger.Error("判断网络异常的地方报错了：" + err);
            }
            Globals.logger.Error("第一次判断GlobalVars.IsConnectPridevioServer:" + isConnect.ToString());
            Globals.logger.Error("第一次判断GlobalVars.IsConnectNetwork:" + isConnectNetwork.ToString());
            return isConnect;
        }

        /// <summary>
        /// 网络连接问题
        /// </summary>
        /// <returns></returns>
        static bool CheckLocalConnectionStatus()
        {

            int dwFlag = 0;

            // A false return means no connection at all; otherwise dwFlag has been filled with the
            // connection flags.
            if (!InternetGetConnectedState(ref dwFlag, 0))
            {
                Pridevio.Entities.Globals.logger.Error("LocalConnectionStatus--未连网!");
                return false;

            }

            // Any flag value other than 32 counts as connected; exactly 32 is reported as not
            // connected.
            if (dwFlag != 32)
            {
                return true;
            }

            return false;

        }


        /// <summary>
        /// 获取单个DLL对应的单个DLL授权内容
        /// </summary>
        /// <param name="projCode"></param>
        /// <returns></returns>
        internal static LicAuth GetDllFnLic(string projCode)
        {
            // The cached string has the form projCode||yyyyMMddHHmmss||encrypted JSON and is
            // reused for 7 days for the same projCode only, so alternating between two projects
            // overwrites it and forces a fresh lookup each time. If the config is missing or its
            // DllFnLic list is empty, null is returned and nothing is cached.
            LicAuth las = null;
            try
            {
                string lastest = PriveDor.PriveDor.Default.FnLicAuth;
                string lastvalue = "";
                if (!AreLastLicValidity(lastest, projCode, ref lastvalue))
                {
                    UESCINF cfg = GetUESCfg();
                    if (cfg != null && cfg.DllFnLic != null && cfg.DllFnLic.Count() > 0)
                    {
                        //授权期限检查，完整性检查
                        las = cfg.DllFnLic.FirstOrDefault(p => p.ProjCode.Contains(projCode));
                        if (las == null)
                        {
                            throw new Exception(string.Format("当前程序集{0}，暂未取得授权许可，请联系平台方。", projCode));
                        }
                        // Local time is stored, matching the DateTime.Now comparison in
                        // AreLastLicValidity.
                        lastest = $"{projCode}||{DateTime.Now.ToString("yyyyMMddHHmmss")}||{EnDeUtil.URC4Encrypt(JsonUtil.SerializeIgnoreNull(las))}";
                        PriveDor.PriveDor.Default.FnLicAuth = lastest;
                        PriveDor.PriveDor.Default.Save();
                    }
                }
                else
                {
                    lastvalue = EnDeUtil.URC4Decrypt(lastvalue);
                    las = JsonUtil.Deserialize<LicAuth>(lastvalue);
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error("GetDllFnLic:" + ex.Message);
                // Unlike GetUESCINF, failures here, including a malformed cached timestamp, are
                // logged and then propagated to the caller.
                throw ex;
            }


            return las;
        }
        /// <summary>
        /// 获取UelocDp的UESC配置信息
        /// </summary>
        /// <returns></returns>
        internal static UESCINF GetUESCINF()
        {
            // The in-memory config is returned first; the settings cache is trusted for 1 day, and
            // exceptions are only logged, so the result may be null.
            UESCINF cfg = UECfgs.UESCINF;
            try
            {
                if (cfg != null)
                {
                    return cfg;
                }
                string lastest = PriveDor.PriveDor.Default.UESCfgLast;
                string lastvalue = "";
                if (!AreUESCfgValidity(lastest, ref lastvalue))
                {
                    cfg = GetUESCfg();
                    if (cfg != null)
                    {
                        // cfg is the same object GetUESCfg stored in UECfgs.UESCINF, so clearing
                        // DllFnLic also removes it from memory; license data is kept only in
                        // FnLicAuth.
                        cfg.DllFnLic = null;
                        lastest = $"{DateTime.Now.ToString("yyyyMMddHHmmss")}||{JsonUtil.SerializeIgnoreNull(cfg)}";
                        PriveDor.PriveDor.Default.UESCfgLast = lastest;
                        PriveDor.PriveDor.Default.Save();
                    }
                }
                else
                {
                    cfg = JsonUtil.Deserialize<UESCINF>(lastvalue);
                    if (cfg != null)
                    {
                        UECfgs.UESCINF = cfg;
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error("GetDllFnLic:" + ex.Message);
            }


            return cfg;
        }

        /// <summary>
        /// Downloads only when nothing is in memory and NetworkConnectState is not negative;
        /// success sets the state to 1, and a failure sets -1, which blocks every later attempt.
        /// Returns the deserialized config, which may be null, and null in all other cases.
        /// </summary>
        private static UESCINF GetUESCfg()
        {
            try
            {
                if (UECfgs.UESCINF == null && Pridevio.Entities.GlobalVars.NetworkConnectState >= 0)
                {
                    string lastvalue = string.Empty;
                    try
                    {
                        // The file name is appended directly to UtcresUrl with no separator added.
                        lastvalue = HttpUtil.HttpGet(UECfgs.UtcresUrl + "UESSC.INF", 0);
                        Pridevio.Entities.GlobalVars.NetworkConnectState = 1;
                    }
                    catch (Exception err)
                    {
                        Pridevio.Entities.GlobalVars.NetworkConnectState = -1;
                        Globals.logger.Error("网络通讯异常：" + err);
                    }


                    if (!string.IsNullOrEmpty(lastvalue))
                    {
                        UESCINF cfg = JsonUtil.Deserialize<UESCINF>(lastvalue);
                        if (cfg != null)
                        {
                            UECfgs.UESCINF = cfg;
                        }
                        return cfg;
                    }
                }
            }
            catch (Exception err)
            {
                Globals.logger.Error("加载UESSC配置项失败：" + err);
            }
            return null;
        }


        /// <summary>
        /// Expects exactly two parts after splitting on "||" with empty parts dropped; an entry
        /// written at 12:00 is accepted until 12:00 the following day. A malformed timestamp makes
        /// ParseExact throw to the caller.
        /// </summary>
        private static bool AreUESCfgValidity(string lastest, ref string scfg)
        {
            if (string.IsNullOrEmpty(lastest))
            {
                return false;
            }
            var utcfgs = lastest.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
            if (utcfgs == null || utcfgs.Length != 2)
            {
                return false;
            }
            //授权期限检查
            if (ParseDateTime(utcfgs[0]).AddDays(1) < DateTime.Now)
            {
                return false;
            }
            scfg = utcfgs[1];

            return true;
        }

        /// <summary>
        /// Needs exactly three parts and an exact projCode match, which is stricter than the
        /// substring match used when the license is fetched; entries older than 7 days are
        /// rejected.
        /// </summary>
        private static bool AreLastLicValidity(string lastest, string projCode, ref string licAuth)
        {
            if (string.IsNullOrEmpty(lastest))
            {
                return false;
            }

            var pairLic = lastest.Split(new string[] { "||" }, StringSplitOptions.RemoveEmptyEntries);
            if (pairLic == null || pairLic.Length != 3)
            {
                return false;
            }
            /*判断lastTime项目与ProjCode是否一致避免不通项目共享的授权信息*/
            if (!pairLic[0].Equals(projCode))
            {
                return false;
            }
            //授权期限检查
            if (ParseDateTime(pairLic[1]).AddDays(7) < DateTime.Now)
            {
                return false;
            }
            licAuth = pairLic[2];
            return true;
        }

        /// <summary>
        /// Accepts only the 14-digit yyyyMMddHHmmss form with invariant culture and throws
        /// FormatException otherwise.
        /// </summary>
        private static DateTime ParseDateTime(string s)
        {
            return DateTime.ParseExact(s, "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
        }



        #region 等待队列
        /// <summary>
        /// Insertion order decides which name runs first; a duplicate name is not added twice.
        /// </summary>
        private static List<string> InvokWaitQueue = new List<string>();
        internal static void TaskInvokWaitQueue(string fnName)
        {
            if (!InvokWaitQueue.Contains(fnName))
            {
                InvokWaitQueue.Add(fnName);
            }
        }

        /// <summary>
        /// Removing the head lets the next queued name become the one allowed to run.
        /// </summary>
        internal static void TaskInvokAwayQueue(string fnName)
        {
            if (InvokWaitQueue.Contains(fnName))
            {
                InvokWaitQueue.Remove(fnName);
            }
        }

        /// <summary>
        /// Returns true, meaning wait, when the queue is non-empty and fnName is not its first
        /// entry. With queue [A, B]: A gives false, while B gives true, and so does C even though
        /// it is not queued; an empty queue gives false.
        /// </summary>
        internal static bool CheckWaitForInvok(string fnName)
        {
            if (InvokWaitQueue.Count > 0 && InvokWaitQueue.First() != fnName)
            {
                return true;
            }
            return false;
        }

        #endregion
    }
}
