using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json;
using Pridevio.Entities;
using Pridevio.Utils.NLog;
using TorbeRio;

namespace Pridevio.Utils
{
    /// <summary>
    /// Shared helpers of the key service: JSON, the vendor INI file UTCEKACI, the loaded PKCS#11
    /// library, the certificate authority's control loaded by reflection, the install registry
    /// entry and the server calls. Older callers name this class UTCFn.
    /// </summary>
    static class PRIDEVIOFn
    {
        private static NLogger logger = NLogger.GetInstance();

        /// <summary>
        /// Process name of the auto-updater. UTChkUpdate starts "&lt;install path&gt;\NordaRio.exe"
        /// (or NordaRioTool.exe) and looks the running updater up by this name.
        /// </summary>
        internal const string UpdateName = "NordaRio";

        /// <summary>
        /// Environment variable that, when set, names the folder holding UTCEKACI instead of the
        /// Windows system folder (which Mono leaves empty).
        /// </summary>
        internal const string UtcekaciDirVariable = "UTCEKACI_DIR";

        #region json
        /// <summary>
        /// 对象序列化成Json
        /// </summary>
        public static string SerializeToJson(this object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// Json反序列化成对象. Null or empty text gives default(T); malformed text throws.
        /// </summary>
        public static T DeserializeJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return default(T);
            }
            return JsonConvert.DeserializeObject<T>(json);
        }

        /// <summary>
        /// Extension form of DeserializeJson, used as text.Deserialize&lt;T&gt;().
        /// </summary>
        public static T Deserialize<T>(this string json)
        {
            return DeserializeJson<T>(json);
        }

        /// <summary>
        /// A result code counts as success only when it is exactly "0".
        /// </summary>
        public static bool ValidRetCode(this string code)
        {
            return code == "0";
        }

        /// <summary>
        /// 校验请求参数. True when the map holds every required key with a non-null value. An empty
        /// string passes here; the called job judges the value itself.
        /// </summary>
        public static bool checkParams<TValue>(Dictionary<string, TValue> map, string[] required)
        {
            if (map == null)
            {
                return false;
            }
            if (required == null)
            {
                return true;
            }
            foreach (string key in required)
            {
                TValue value;
                if (!map.TryGetValue(key, out value) || value == null)
                {
                    logger.Error("缺少参数：" + key);
                    return false;
                }
            }
            return true;
        }
        #endregion

        #region ini
        /// <summary>
        /// 读取加密机配置文件UTCEKACI. The file lies in the folder named by UTCEKACI_DIR when that
        /// variable is set, otherwise in the system folder. A missing file, a missing entry or any
        /// failure gives an empty string.
        /// </summary>
        public static string ReadUtcekaciIniValue(string section, string key)
        {
            try
            {
                string folder = Environment.GetEnvironmentVariable(UtcekaciDirVariable);
                if (string.IsNullOrEmpty(folder))
                {
                    folder = Environment.SystemDirectory;
                }
                string iniFilePath = Path.Combine(folder, "UTCEKACI");
                if (File.Exists(iniFilePath))
                {
                    int MAX_CHAR = 1024;
                    StringBuilder temp = new StringBuilder(MAX_CHAR);
                    UExterns.GetPrivateProfileString(section, key, string.Empty, temp, MAX_CHAR, iniFilePath);
                    return temp.ToString();
                }
            }
            catch (Exception ex)
            {
                logger.Error("ReadUtcekaciIniValue:" + ex.Message);
            }
            return string.Empty;
        }
        #endregion

        #region p11 library
        /// <summary>
        /// True when the key's PKCS#11 library is the CFCA one (CFCA_UKEY_P11.dll). The name is
        /// the one recorded for the plugged key in UtcEUkey.Ware, which is what the slot look-ups
        /// load.
        /// </summary>
        public static bool AreLibraryCfca()
        {
            return LoadedLibraryNames().Any(n => n.IndexOf("cfca", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// True when the key's PKCS#11 library is a Longmai GM3000 one (gm3000_pkcs11.dll,
        /// GM3000NJYT_P11.dll) and not the CFCA build.
        /// </summary>
        public static bool AreLibraryLM3000()
        {
            return !AreLibraryCfca()
                && LoadedLibraryNames().Any(n => n.IndexOf("gm3000", StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private static IEnumerable<string> LoadedLibraryNames()
        {
            UtcEWare ware = UtcEUkey.Ware;
            if (ware == null)
            {
                return Enumerable.Empty<string>();
            }
            return new[] { ware.LibraryName, ware.DllName }.Where(n => !string.IsNullOrEmpty(n));
        }
        #endregion

        #region http
        /// <summary>
        /// Posts a JSON body and returns the response text. With forceSync the call waits for the
        /// answer; otherwise the request is sent in the background and "" is returned at once. A
        /// failed request gives "" as well, which callers read as no answer.
        /// </summary>
        public static string HttpPost(string url, string jsonBody, bool forceSync = false)
        {
            if (!forceSync)
            {
                Task.Run(() => PostJson(url, jsonBody));
                return string.Empty;
            }
            return PostJson(url, jsonBody);
        }

        private static string PostJson(string url, string jsonBody)
        {
            try
            {
                return HttpUtil.HttpPost(url, jsonBody, true, 0) ?? string.Empty;
            }
            catch (Exception ex)
            {
                logger.Error("HttpPost " + url + "：" + ex.Message);
                return string.Empty;
            }
        }

        /// <summary>
        /// Server time used to judge certificate expiry: the Date header of the vendor host named
        /// in UTCEKACI [UTCHOST] hostName, as local time. When the host is not configured or does
        /// not answer, the local clock is used.
        /// </summary>
        public static DateTime GetStampTime()
        {
            string host = ReadUtcekaciIniValue("UTCHOST", "hostName");
            if (!string.IsNullOrEmpty(host))
            {
                try
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(host);
                    request.Method = "HEAD";
                    request.Timeout = 3000;
                    WebResponse response;
                    try
                    {
                        response = request.GetResponse();
                    }
                    catch (WebException we) when (we.Response != null)
                    {
                        // An error status still carries the server's Date header.
                        response = we.Response;
                    }
                    using (response)
                    {
                        DateTime serverTime;
                        if (DateTime.TryParse(response.Headers["Date"], System.Globalization.CultureInfo.InvariantCulture,
                            System.Globalization.DateTimeStyles.AssumeUniversal, out serverTime))
                        {
                            return serverTime;
                        }
                    }
                }
                catch (Exception ex)
                {
                    logger.Error("GetStampTime:" + ex.Message);
                }
            }
            return DateTime.Now;
        }
        #endregion

        #region cert
        /// <summary>
        /// 记录签名证书: keeps the certificate in UtcEUkey and its DN, algorithm and validity as
        /// UtcEUkey.Cert. A null certificate changes nothing.
        /// </summary>
        public static void SetGlobalVarsECert(X509Certificate2 cert)
        {
            if (cert == null)
            {
                return;
            }
            UtcEUkey.SetX509Cert(cert);
            UtcEUkey.Cert = new UtcECert
            {
                CertDN = cert.SubjectName.Name,
                CertAlg = cert.SignatureAlgorithm.Value,
                StartUnixTime = UTConvert.ToUnixTime(cert.NotBefore),
                ExpireUnixTime = UTConvert.ToUnixTime(cert.NotAfter)
            };
        }

        /// <summary>
        /// Orders the (NotBefore, serial) pairs newest first, so the oldest certificate is last.
        /// </summary>
        public static List<KeyValuePair<DateTime, string>> SortDics(Dictionary<DateTime, string> dics)
        {
            if (dics == null)
            {
                return null;
            }
            return dics.OrderByDescending(p => p.Key).ToList();
        }

        /// <summary>
        /// Whether certificates are used at all. On unless UTCEKACI [UserSet] UsingCert is "0";
        /// when off, the certificate look-ups return nothing.
        /// </summary>
        public static bool UsingCert()
        {
            return ReadUtcekaciIniValue("UserSet", "UsingCert") != "0";
        }

        /// <summary>
        /// Driver white-list check for the key id. The code holds no list of authorised driver
        /// ids, so no key passes.
        /// </summary>
        public static bool ISRigntDriverID(string keyId)
        {
            return false;
        }
        #endregion

        #region reflection (CFCA control)
        /// <summary>
        /// Calls a method of the certificate authority's control on the given instance. The
        /// overload is chosen by types; without types, by the argument values' types (no
        /// arguments: the parameterless one). An exception thrown inside the method is rethrown
        /// as it is.
        /// </summary>
        public static object CommonReflect_CFCA(string method, Type type, object instance, Type[] types = null, object[] args = null)
        {
            if (type == null)
            {
                throw new InvalidOperationException("CryptoKit控件未加载：" + method);
            }
            MethodInfo methodInfo = type.GetMethod(method, types ?? (args == null ? Type.EmptyTypes : Type.GetTypeArray(args)));
            if (methodInfo == null)
            {
                throw new MissingMethodException(type.FullName, method);
            }
            try
            {
                return methodInfo.Invoke(instance, args);
            }
            catch (TargetInvocationException tie) when (tie.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(tie.InnerException).Throw();
                throw;
            }
        }

        /// <summary>
        /// Loads the assembly from its bytes, so the file stays unlocked, and returns the named
        /// class, or null when the assembly has no such class.
        /// </summary>
        public static Type GetTypeComm(string asmPath, string className)
        {
            Assembly assembly = Assembly.Load(File.ReadAllBytes(asmPath));
            return assembly.GetType(className);
        }

        /// <summary>
        /// A new instance of the type through its parameterless constructor; null for no type.
        /// </summary>
        public static object GetInstanceComm(Type type)
        {
            return type == null ? null : Activator.CreateInstance(type);
        }
        #endregion

        #region install
        /// <summary>
        /// 辅控端安装路径: InstallPath of the ESealDaemon registry entry (as read by Service),
        /// without a trailing separator. Without that value, the folder of the running program.
        /// </summary>
        public static string GetAuxInstallPath()
        {
            string path = string.Empty;
            try
            {
                using (RegistryKey key = OpenAuxRegistryKey())
                {
                    if (key != null)
                    {
                        path = Convert.ToString(key.GetValue("InstallPath", string.Empty));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("GetAuxInstallPath:" + ex.Message);
            }
            if (string.IsNullOrEmpty(path))
            {
                path = AppDomain.CurrentDomain.BaseDirectory;
            }
            return path.TrimEnd('\\', '/');
        }

        /// <summary>
        /// 辅控端版本号: Version of the ESealDaemon registry entry, "" when absent. The value is
        /// cached under "GetAuxCtlVer", which is dropped when a key is pulled out.
        /// </summary>
        public static string GetAuxCtlVer()
        {
            object cached = CacheUtil.Get("GetAuxCtlVer");
            if (cached != null && !string.IsNullOrEmpty(cached.ToString()))
            {
                return cached.ToString();
            }
            string version = string.Empty;
            try
            {
                using (RegistryKey key = OpenAuxRegistryKey())
                {
                    if (key != null)
                    {
                        version = Convert.ToString(key.GetValue("Version", string.Empty));
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("GetAuxCtlVer:" + ex.Message);
            }
            if (!string.IsNullOrEmpty(version))
            {
                CacheUtil.Set("GetAuxCtlVer", version, 8);
            }
            return version;
        }

        private static RegistryKey OpenAuxRegistryKey()
        {
            if ("TES20".Equals(UtcECfg.ClientType))
            {
                return Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Quavotix\ESealDaemon", false);
            }
            return Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Braderex\ESealDaemon", false);
        }
        #endregion

        #region misc
        public static bool IsInt(string value)
        {
            int i;
            return int.TryParse(value, out i);
        }

        /// <summary>
        /// Stores the value in the process cache (CacheUtil, where the readers look) for the given
        /// time, rounded up to whole hours.
        /// </summary>
        public static void SetCache<T>(string key, T value, TimeSpan ttl)
        {
            int hours = Math.Max(1, (int)Math.Ceiling(ttl.TotalHours));
            CacheUtil.Set(key, value, hours);
        }

        public static string NewUuidString()
        {
            return Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Trial-version mark on a seal image; see UTConvert.AndStrToPic.
        /// </summary>
        public static string AndStrToPic(Bitmap bmp)
        {
            return UTConvert.AndStrToPic(bmp);
        }
        #endregion
    }
}
