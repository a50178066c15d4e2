/*
 * Sends requests to a remote service whose base URL is the host name plus "/utcbpc/", taken from
 * ReqUrl. The three RecdAuthTimeAtChk overloads each build a dictionary, serialize it to JSON and
 * post it to one endpoint. They return the response text, or "" if anything throws.
 * CheckUkeyProjAuth posts form data and CheckInvokeAuthFuns turns the reply into a bool. All of
 * them share the host name cached in PridevioECfg.HostName, which ReqUrl fills on first use.
 */
using PridevioEnums = Pridevio.Entities.UtcEnums;
using PridevioECfg = Pridevio.Entities.UtcECfg;
namespace Pridevio.Cores
{
    using System;
    using System.Collections.Generic;
    using Pridevio.Entities;
    using Pridevio.Utils;
    using Pridevio.Utils.NLog;
    using PriveDor;

    /// <summary>
    /// 全文签章端支持调用的本地适配器函数内部程序
    /// 请求包格式：
    ///   {
    ///        "responseFormat":"json",
    ///        "apiName": "daemon.getCloudSeals",
    ///        "params":
    ///        {"ukeyId": "xxx", "itmeCode": "xxx",  "version": "xxx"
    ///        }
    ///    }
    /// </summary>
    internal class PRIDEVIORemote
    {
        private const bool bAddStatisData = false;

        /// <summary>
        /// Host name is read from the ini file only while PridevioECfg.HostName is null or empty,
        /// then kept there for later calls; every endpoint path is appended after "/utcbpc/".
        /// </summary>
        private static string ReqUrl
        {
            get
            {
                // If the ini lookup itself gives an empty value, nothing is cached and the file is
                // read again on the next call.
                if (string.IsNullOrEmpty(PridevioECfg.HostName))
                {
                    PridevioECfg.HostName = PRIDEVIOFn.ReadUtcekaciIniValue("UTCHOST", "hostName"); 
                }

                return $"{PridevioECfg.HostName}/utcbpc/";
            }
        }

        internal static string RecdAuthTimeAtChk(string ukeyId, string certDn, string sealData, string sealType,
            string itemCode)
        {
            try
            {
                // All five arguments are sent exactly as given, with no check for null or empty
                // values.
                var j1 = new Dictionary<string, object>
                {
                    {"ukeyId", ukeyId},
                    {"certDn", certDn},
                    {"sealData", sealData},
                    {"sealType", sealType},
                    {"itemCode", itemCode}
                };

                // The catch below turns any serialization or HTTP exception into "", so callers
                // cannot tell a failure from an empty reply.
                return PRIDEVIOFn.HttpPost(ReqUrl + "daemon/addCloudSeal", PRIDEVIOFn.SerializeToJson(j1),
                    forceSync: true);
            }
            catch
            {
                return "";
            }
        }

        internal static string RecdAuthTimeAtChk(string ukeyId, string itemCode, int sealType = -1)
        {
            try
            {
                //sealType 非必传
                var j1 = new Dictionary<string, object>
                {
                    {"ukeyId", ukeyId},
                    {"itemCode", itemCode}
                };
                // -1 means no seal type, and the key is left out of the request. Any other value,
                // including 0, is sent as an integer.
                if (sealType != -1)
                {
                    j1.Add("sealType", sealType);
                }

                return PRIDEVIOFn.HttpPost(ReqUrl + "daemon/getCloudSeals", PRIDEVIOFn.SerializeToJson(j1), forceSync: true);
            }
            catch
            {
                return "";
            }
        }

        internal static string RecdAuthTimeAtChk(string ukeyId, int oldAuthExpireTime, int authExpireTime, string certDN)
        {
            try
            {
                // The record's content is fixed text followed by the old expiry, so
                // oldAuthExpireTime 30 gives "补授权时间30". ReAuthTime appears both inside the record
                // and at the top level of the request.
                var j1 = new Dictionary<string, object>
                {
                    {"key", new {ukeyId, authExpireTime}},
                    {
                        "record",
                        new
                        {
                            bizType = PridevioEnums.BizRecd.ReAuthTime,
                            content = "补授权时间" + oldAuthExpireTime,
                            certDN
                        }
                    },
                    {"bizType", PridevioEnums.BizRecd.ReAuthTime}
                };


                return PRIDEVIOFn.HttpPost(
                    ReqUrl + "backstage/saveKeyInfoAndRecords",

                    PRIDEVIOFn.SerializeToJson(j1),
                    true);
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// A single logger is shared by every member of this class.
        /// </summary>
        private static NLogger logger = NLogger.GetInstance();

        internal static Dictionary<string, string> recordDataJson = null;

        internal static byte typeRecord = 0;

        internal void AddStatisDetail(Dictionary<string, string> recordData, byte RecordT)
        {
            try
            {
            }
            catch (Exception ee)
            {
                logger.Error("制证回调函数：" + ee.ToString());
            }
        }

        internal static void RecordDataToSer()
        {
            var sRecordData = string.Empty;
            try
            {
            }
            catch (Exception ee)
            {
                logger.Error("数据统计出错了：" + ee.ToString());
            }
        }

        internal static string CheckUkeyProjAuth(Dictionary<string, string> data)
        {
            // This call has no try/catch, so any exception from the request reaches the caller.
            // The dictionary is handed over as is rather than serialized to JSON here.
            return HttpRequest.CreatePostHttpResponse(ReqUrl + "project/platformcontainsproject", data);
        }

        internal static bool CheckInvokeAuthFuns(Dictionary<string, string> data)
        {
            string cacheKey = "";

            // A null or empty reply returns false before any parsing is done.
            var j1 = PRIDEVIOFn.HttpPost($"{ReqUrl}daemon/ukey.useauthfuns", JsonUtil.Serialize(data), true);
            if (string.IsNullOrEmpty(j1))
                return false;
            // Deserialization errors are not caught here and reach the caller. Only a result code
            // accepted by IsResultOk writes the cache entry and returns true.
            if (ValidateUtil.IsResultOk(JsonUtil.DeserializeJson<string>(j1).Code))
            {
                CacheUtil.Set(cacheKey, "", 2);
                return true;
            }

            return false;
        }
    }
}
