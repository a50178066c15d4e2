/*
 * Holds data shapes for server replies, key hardware, certificates, seals and platform lists, plus
 * static state for the current key session and a thin wrapper over the ASP.NET HttpRuntime cache.
 * UtcEUkey keeps one process-wide session. LoginOK stamps the login time and OnLogedValid treats
 * the login as expired after 3600 units of DateUtil.GetUnixTime. SetX509Cert copies subject,
 * algorithm and usage from a certificate, and GetX509Cert discards the certificate after the same
 * interval. Clear resets the whole session. ZalneLioPro reads ZalneLioParam values that must first
 * be stored with UTCache.Set under a key id.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Net.Pkcs11Admin;
using Newtonsoft.Json;
using Pridevio.Utils;
using Pridevio.Utils.NLog;
namespace Pridevio.Entities
{
    /// <summary>
    /// Result envelope whose data is an untyped Object, so callers must cast it or re-read it. Its
    /// success flag is held as a string.
    /// </summary>
    class CloudResult
    {
        public int code { get; set; }
        public string message { get; set; }
        public Object data { get; set; }
        public string success { get; set; }
    }

    /// <summary>
    /// Non-generic result with an Object payload. UtcResult&lt;T&gt; below carries a typed Result,
    /// so no cast is needed.
    /// </summary>
    public class UtcResult
    {
        /// <summary>
        /// 返回代码
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 成功与否判断，成功为true失败为false
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 返回数据
        /// </summary>
        public Object Result { get; set; }
    }


    /// <summary>
    /// 可返回多种格式的<T>泛型类
    /// </summary>
    /// <typeparam name="T">扩展类属性参数可为任意</typeparam>
    public class UtcResult<T>
    {
        /// <summary>
        /// 返回代码
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 成功与否判断，成功为true失败为false
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 返回数据
        /// </summary>
        public T Result { get; set; }
    }

    /// <summary>
    /// One USB plug-and-play device. PID and VID are strings, and several members are public fields
    /// rather than properties, which Newtonsoft.Json serializes by default.
    /// </summary>
    class USPnDevice
    {
        public int Id { get; set; }
        public string PID { get; set; }//product device id
        public string VID { get; set; }//vender device id
        public string DriverDLL;
        public string PNPDeviceID;
        public string Vendor { get; set; }
        public string Name;
        public string Description;
        public string Service;
        public string Status;
        public Guid ClassGuid;
        public bool DriverIsAvailbale { get; set; }
        public string DriverUrl { get; set; }
    }

    /// <summary>
    /// Hardware details of a key, all held as strings, including the free memory figures.
    /// </summary>
    class HWInfo
    {
        public string cspname { get; set; }
        public string firversion { get; set; }
        public string freeprimemory { get; set; }
        public string freepubmemory { get; set; }
        public string hardver { get; set; }
        public string manuid { get; set; }
        public string model { get; set; }
        public string serialnumber { get; set; }
    }

    /// <summary>
    /// Every member is static, so there is one key session per process and all callers share it.
    /// Clear must run when the key changes, or later reads return the previous key's values.
    /// </summary>
    class UtcEUkey
    {
        /// <summary>
        /// Private int timestamps from DateUtil.GetUnixTime. LoginOK and SetX509Cert set them, and
        /// the validity checks subtract them from the current time.
        /// </summary>
        static int LogedTime { get; set; }
        static int CertReadTime { get; set; }
        public static string KeyId { get; set; }
        public static string KeyPin { get; set; }
        public static string KeyCsp { get; set; }
        public static string CertDn { get; set; }
        public static string CertAlg { get; set; }
        public static int CertUsage { get; set; }
        public static X509Certificate2 X509Cert { get; set; }
        public static bool OnLoged { get; set; }
        public static string VerifyedPin { get; set; }
        public static string VerifyedAuth { get; set; }
        public static bool OnPlugIn { get; set; }
        public static Pkcs11Slot p11slot { get; set; }
        public static UtcECert Cert { get; set; }
        public static UtcESeal Seal { get; set; }
        public static UtcEAuth Auth { get; set; }
        public static UtcEWare Ware { get; set; }
        /// <summary>
        /// Certificates listed from the key's PKCS#11 slot. This is null after Clear, so callers
        /// check it before enumerating.
        /// </summary>
        public static List<Pkcs11CertificateInfo> x509cers { get; set; }
        public static Dictionary<string, string> GBSes { get; set; }//印章公司公章list
        /// <summary>
        /// Resets every static member to empty, zero, false or null. X509Cert is only dropped here,
        /// without the Cores.UTCert.ClearRsaPrivateKey call that GetX509Cert makes on expiry.
        /// </summary>
        public static void Clear()
        {
            KeyId = string.Empty;
            KeyPin = string.Empty;
            KeyCsp = string.Empty;
            CertDn = string.Empty;
            CertAlg = string.Empty;
            CertUsage = 0;
            OnLoged = false;
            LogedTime = 0;
            VerifyedPin = string.Empty;
            VerifyedAuth = string.Empty;
            OnPlugIn = false;
            Cert = null;
            Seal = null;
            Auth = null;
            Ware = null;
            p11slot = null;
            x509cers = null;
            GBSes = null;
            X509Cert = null;
            CertReadTime = 0;
        }
        /// <summary>
        /// Records the PIN and the login time. A second call restarts the 3600-unit window checked
        /// by OnLogedValid.
        /// </summary>
        public static void LoginOK(string pin)
        {
            KeyPin = pin;
            OnLoged = true;
            LogedTime = (int)(DateUtil.GetUnixTime());
        }
        /// <summary>
        /// Clears the logged-in flag and the time but keeps KeyPin, which only Clear resets.
        /// </summary>
        public static void Logout()
        {
            OnLoged = false;
            LogedTime = 0;
        }
        public static bool OnLogedValid()
        {
            // Example: with LogedTime 1000, a current time of 4599 gives 3599, so the login is
            // valid. At 4600 the difference is 3600 and the login counts as expired.
            return OnLoged && ((int)(DateUtil.GetUnixTime()) - LogedTime < 3600);
        }
        /// <summary>
        /// Caches a certificate with its subject, signature algorithm and usage, and starts the
        /// timer that GetX509Cert checks.
        /// </summary>
        public static void SetX509Cert(X509Certificate2 xcert)
        {
            X509Cert = xcert;
            // On null, only X509Cert is cleared. CertDn, CertAlg, CertUsage and CertReadTime keep
            // their earlier values.
            if (xcert != null)
            {
                CertDn = xcert.Subject;
                // SignatureAlgorithm.Value is the dotted OID string, not the friendly algorithm
                // name.
                CertAlg = xcert.SignatureAlgorithm.Value;
                CertReadTime = (int)(DateUtil.GetUnixTime());
                CertUsage = (int)(CertUtil.GetCertUsage(xcert));
            }
        }
        /// <summary>
        /// Returns the cached certificate, or null when none is set or it was read more than 3600
        /// units ago.
        /// </summary>
        public static X509Certificate2 GetX509Cert()
        {
            // The comparison is strict. With CertReadTime 1000 the certificate is still returned
            // at 4600 and discarded from 4601, one unit later than the cutoff in OnLogedValid.
            if (X509Cert != null && ((int)(DateUtil.GetUnixTime()) - CertReadTime > 3600))
            {
                // Cores.UTCert.ClearRsaPrivateKey runs on the old certificate before the reference
                // is dropped.
                Cores.UTCert.ClearRsaPrivateKey(X509Cert);
                X509Cert = null;
            }
            return X509Cert;
        }

    }

    /// <summary>
    /// Holds only static name strings. The public constructor creates an instance with no state of
    /// its own.
    /// </summary>
    class UTCBPCURL
    {
        public UTCBPCURL() { }
        /// <summary>
        /// These three strings equal the property names groupid, platformcode and platformoldcode
        /// used by GroupList and ProList.
        /// </summary>
        public static string gID = "groupid";
        public static string pCode = "platformcode";
        public static string pOldCode = "platformoldcode";
    }

    class ProList
    {
        public int platformid { get; set; }
        public string platformname { get; set; }
        public string platformoldcode { get; set; }//原code
        public string platformcode { get; set; }
        public string grouplist { get; set; }
        public string projectlist { get; set; }
        public string updatetime { get; set; }

        /// <summary>
        /// Resets the properties to empty or zero. projectlist is not touched and keeps its value.
        /// </summary>
        public void Clear()
        {
            platformname = String.Empty;
            platformoldcode = String.Empty;
            platformcode = String.Empty;
            platformid = 0;
            updatetime = String.Empty;
            grouplist = String.Empty;
        }
    }


    /// <summary>
    /// Platform group entry. Clear resets all four properties.
    /// </summary>
    class GroupList
    {
        public int groupid { get; set; }
        public string groupname { get; set; }
        public string projectlist { get; set; }
        public string updatetime { get; set; }
        public void Clear()
        {

            groupname = String.Empty;
            groupid = 0;
            updatetime = String.Empty;
            projectlist = String.Empty;
        }
    }


    /// <summary>
    /// Paged reply: data wraps a total count, kept as a string, and the list of T items.
    /// </summary>
    class BPCPROResult<T>
    {
        public Boolean success { get; set; }
        public BPCData<T> data { get; set; }
        public string message { get; set; }
        public string code { get; set; }
        /// <summary>
        /// Marks the result as failed and drops data. message and code keep their values.
        /// </summary>
        public void Clear()
        {
            success = false;
            data = null;
        }
    }

    class BPCData<T>
    {

        public string total { get; set; }
        public List<T> datas { get; set; }
    }

    /// <summary>
    /// Driver and library details for the key hardware. InitTime is an int timestamp, and UseBC is
    /// kept as a string.
    /// </summary>
    class UtcEWare
    {
        public string VID { get; set; }
        public string PID { get; set; }
        public string CspName { get; set; }
        public string DllName { get; set; }
        public string LibraryName { get; set; }
        public bool DriverIsAvailable { get; set; }
        public int InitTime { get; set; }
        public string DriverUrl { get; set; }
        public string UseBC { get; set; }
    }

    class UtcECert
    {
        public string CertDN { get; set; }
        public string CertAlg { get; set; }
        public int StartUnixTime { get; set; }
        public int ExpireUnixTime { get; set; }
    }
    class UtcEX509Cert
    {
        public string SerialNumber { get; set; }
        public string IssuerName { get; set; }
        public string SubjectName { get; set; }
        public string NotBefore { get; set; }
        public string NotAfter { get; set; }
        public string CertAlg { get; set; }
        public string TbsPublicKey { get; set; }
    }
    class UtcEAuth
    {
        public bool IsAuth { get; set; }
        public string AuthName { get; set; }
        public string AuthTime { get; set; }
        /// <summary>
        /// 数字签名证书的使用权限时间
        /// </summary>
        public int StartUnixTime { get; set; }
        public int ExpireUnixTime { get; set; }
        public bool isNeedRewrite { get; set; }
        public bool isAuthEnc { get; set; }
    }

    /// <summary>
    /// 数字签名证书的签章
    /// </summary>
    public class UtcESeal
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
        public string Signature { get; set; }
    }

    class UtcESealParm
    {
        /// <summary>
        /// Serialization writes these three as sealID, sealName and sealType, while Signature is
        /// written under its own name.
        /// </summary>
        [JsonProperty("sealID")]
        public string SealId { get; set; }
        [JsonProperty("sealName")]
        public string SealName { get; set; }
        [JsonProperty("sealType")]
        public string SealType { get; set; }
        public string Signature { get; set; }
    }
    class VerInfo
    {
        public string devVer { get; set; }
        public string licTime { get; set; }
        public string verNum { get; set; }
        public string IsRleaseVer { get; set; }
    }
    /// <summary>
    /// Static holder for one origin name id. cleanUTCORGN sets it to an empty string, not null.
    /// </summary>
    static class UTCORGN
    {
        internal static string OriginNameID { get; set; }
        internal static void cleanUTCORGN()
        {
            OriginNameID = "";
        }
    }
    /// <summary>
    /// Single shared UI control configuration, which stays null until a caller assigns it.
    /// </summary>
    static class UC_CtrlUI{
        public static UTC_UIControl uc_ctrl { get;set;}
    }
    class UTC_UIControl
    {
        public string AllFunc { get; set; }
        public string UTCBPCService { get; set; }
        public string SealInfo { get; set; }
        public string CertInfo { get; set; }
        public string LicFunc { get; set; }
        public string LicFunc_AllLic { get; set; }
        public string ToolUI { get; set; }
        public string Tool_PDF { get; set; }
        public string Tool_Office { get; set; }
        public string Tool_QRCode { get; set; }
    }
    static class ZalneLio_RS
    {
        public static string SelectSeal { get; set; }
        public static Dictionary<int, string> ZalneLios { get; set; }
        public static void CleanDic()
        {
            // ZalneLios is never initialized here. It must be assigned before CleanDic, or this
            // throws NullReferenceException.
            ZalneLios.Clear();
        }
    }
    //远程签章返回
    class RemoteSigRet
    {
        public int code { get; set; }
        public string message { get; set; }
        public RemoteSigRet_Data data { get; set; }
    }
    class RemoteSigResult
    {
        public int code { get; set; }
        public string message { get; set; }
        public string result { get; set; }
    }
    //远程签章返回
    class RemoteSigRet_Data
    {
        public string digest { get; set; }
        public string qrId { get; set; }

    }
    class RemoteSigRet_Qrinf
    {
        public string fileName { get; set; }
        public string sigPos { get; set; }
        public string keyId { get; set; }
        public string kqrId { get; set; }
        public string fileId { get; set; }
        public string sigState { get; set; }
        public string fqrId { get; set; }
    }

    //云证书接口需要
    class ZalneLioParam
    {
        public string KeyPin { get; set; }
        public string SealData { get; set; }
        public bool IsGetSeal { get; set; }
    }
    /// <summary>
    /// Static wrapper over the ASP.NET HttpRuntime cache, so entries are shared by the whole
    /// process.
    /// </summary>
    class UTCache
    {
        /// <summary>
        /// Returns null both for a missing key and for any exception from the cache, so a null
        /// result does not tell the two apart.
        /// </summary>
        public static Object Get(string CacheKey)
        {
            try
            {
                return System.Web.HttpRuntime.Cache.Get(CacheKey);
            }
            catch
            {
                return null;
            }

        }
        public static T Get<T>(string CacheKey)
        {
            try
            {
                // A missing key yields null. Casting null to a value type T throws, and so does a
                // stored value of another type; both end in the catch, which returns default(T).
                // For a reference type T, a missing key simply returns null.
                return (T)System.Web.HttpRuntime.Cache.Get(CacheKey);
            }
            catch
            {
                return default(T);

            }

        }
        public static void Set(string CacheKey, Object Data, TimeSpan Timeout)
        {

            // Expiry is absolute. With a 10-minute Timeout the entry is dropped 10 minutes after
            // insertion however often it is read, because sliding expiration is off. Insert
            // replaces any entry under the same key.
            DateTime NewTime = DateTime.Now.Add(Timeout);
            System.Web.HttpRuntime.Cache.Insert(CacheKey, Data, null, NewTime, System.Web.Caching.Cache.NoSlidingExpiration);
        }
    }
    /// <summary>
    /// Returns the ZalneLioParam stored in UTCache under the key id. It returns null when nothing
    /// is stored, the entry has expired, or the value is of another type.
    /// </summary>
    class ZalneLioPro
    {
        public ZalneLioParam GetSealParam(string keyid)
        {
            return UTCache.Get<ZalneLioParam>(keyid);
        }
    }

}
