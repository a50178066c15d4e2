/*
 * Finds which assembly called into this library and checks a license string against it, keeping
 * the granted functions in static state. CheckInvokeFn can only return true after a successful
 * CheckInvokeLic, because licFns starts empty.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using Pridevio.Entities;

namespace Pridevio.Utils
{
    /// <summary>
    /// 接口调用许可。许可码是厂商为调用程序集签发的密文（程序集GUID|可调用的功能），用内置私钥解开。
    /// </summary>
    static class ApiUtil
    {
        static string[] licFns = new string[0];

        /// <summary>
        /// 调用本库的程序集的GUID（没有GUID时为程序集名称）
        /// </summary>
        internal static string GetCallAssGuid()
        {
            Assembly self = typeof(ApiUtil).Assembly;
            // Walks the stack from the innermost frame and takes the first method declared outside
            // this assembly; frames with no declaring type are skipped.
            foreach (StackFrame frame in new StackTrace().GetFrames())
            {
                Assembly caller = frame.GetMethod()?.DeclaringType?.Assembly;
                if (caller != null && caller != self)
                {
                    GuidAttribute guid = (GuidAttribute)Attribute.GetCustomAttribute(caller, typeof(GuidAttribute));
                    return guid != null ? guid.Value : caller.GetName().Name;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 校验调用许可：解不开或不是签发给该程序集的许可码都不通过
        /// </summary>
        internal static bool CheckInvokeLic(string lic, string assGuid)
        {
            try
            {
                // The decrypted text is split at '|': part 0 must equal the caller's GUID, and
                // part 1 is a comma-separated list of functions.
                string[] parts = EnDeUtil.RsaDecrypt(lic).Split('|');
                if (parts[0] != assGuid)
                {
                    return false;
                }
                // licFns is replaced only on success; a license with no second part grants no
                // functions.
                licFns = parts.Length > 1 ? parts[1].Split(',') : new string[0];
                return true;
            }
            catch (Exception ex)
            {
                Globals.logger.Error("CheckInvokeLic:" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 许可码中是否有该功能
        /// </summary>
        internal static bool CheckInvokeFn(string fn)
        {
            return Array.IndexOf(licFns, fn) >= 0;
        }
    }
}
