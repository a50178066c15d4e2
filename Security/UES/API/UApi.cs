/*
 * Keeps a process-wide licence gate in static fields that the API classes share. CheckInvoked must
 * run first: it resolves the calling assembly's identifier once, checks that assembly's licence
 * and, on success, sets a flag that stays true. A failed check only records an error message.
 * CheckInvokeFn then authorises individual functions by name, and FnInvokeFail serialises the last
 * recorded message with a fixed error code.
 */
using System;
using System.Runtime.CompilerServices;

using Pridevio.Utils;
using Pridevio.Entities;
using PridevioResult = Pridevio.Entities.UtcResult;

namespace UES.API
{
    /// <summary>
    /// API调用许可校验基类
    /// </summary>
    public class UApi
    {
        private static string assGuid = string.Empty;
        /// <summary>
        /// Once this is set to true it is never reset, so later CheckInvoked calls skip the licence
        /// check entirely.
        /// </summary>
        private static bool bInvoked = false;
        private static string invokErrMsg = "";

        protected internal UApi()
        {
        }

        /// <summary>
        /// 校验调用程序集的调用许可
        /// </summary>
        /// <param name="invokeLicense">调用许可</param>
        /// <returns></returns>
        protected internal static bool CheckInvoked(string invokeLicense = "")
        {
            try
            {
                if (!bInvoked)
                {
                    if (string.IsNullOrEmpty(assGuid))
                    {
                        assGuid = ApiUtil.GetCallAssGuid();
                    }
                    var licAuth = Commons.GetDllFnLic(assGuid);
                    if (licAuth != null)
                    {
                        Tentity.LicInvok = licAuth;
                    }
                    if (ApiUtil.CheckInvokeLic(invokeLicense, assGuid))
                    {
                        bInvoked = true;
                    }
                    else
                    {
                        // Thrown only to reach the catch below, which records the message and
                        // returns false.
                        throw new Exception("Liceness is Invalid or Expired");
                    }
                }
            }
            catch (Exception ex)
            {
                invokErrMsg = ex.Message;
                Globals.logger.Error("CheckInvoked:" + invokErrMsg);
            }
            return bInvoked;
        }

        /// <summary>
        /// 校验功能调用授权
        /// </summary>
        /// <param name="fnName">功能名称</param>
        /// <returns></returns>
        protected internal static bool CheckInvokeFn([CallerMemberName] string fnName = "")
        {
            try
            {
                // Refuses every function until CheckInvoked has succeeded; in that case
                // invokErrMsg holds the licence error, if one was recorded.
                if (!bInvoked)
                {
                    return false;
                }
                if (!ApiUtil.CheckInvokeFn(fnName))
                {
                    invokErrMsg = string.Format("Invoke Funtion:{0}, Not Authorize For {1}", fnName, assGuid);
                    Globals.logger.Error("CheckInvokeFn:" + invokErrMsg);
                    return false;
                }
                return true;
            }
            catch
            {
                // Any exception during authorisation counts as not authorised.
                return false;
            }
        }

        protected internal static string FnInvokeFail()
        {
            // Returns whatever message was stored last, which may come from an earlier, unrelated
            // call because the field is shared.
            return JsonUtil.Serialize(new PridevioResult() { Code = "0x25000001", Message = invokErrMsg });
        }
    }
}
