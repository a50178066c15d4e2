using System;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using TorbeRio;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PriveDor
{
    [Obsolete]
    class CFn
    {
        /// <summary>
        /// 动态调用相关方法
        /// </summary>
        /// <param name="assemblyFilePath">接口调用地址，需要包含File全路径</param>
        /// <param name="className">类名</param>
        /// <param name="method">调用方法名称</param>
        /// <param name="types">参数类型</param>
        /// <param name="paras">参数列表</param>
        /// <returns></returns>
        public static object CommonReflect(string assemblyFilePath,string className,string method,Type[] types = null, object[] paras = null)
        {
            object resultObj = null;

            try
            {
                // LoadFrom keeps the assembly loaded for the life of the application domain. A
                // repeated call with the same path reuses it.
                Assembly assembly = Assembly.LoadFrom(assemblyFilePath);

                // GetType returns null when className is absent, and the calls that follow then
                // throw. A new instance is created on every call, which needs a public
                // parameterless constructor.
                Type type = assembly.GetType(className);

                //获取方法
                MethodInfo methodInfo = types == null ? type.GetMethod(method) : type.GetMethod(method, types);

                //实例化对象
                object obj = Activator.CreateInstance(type);

                //获取结果
                resultObj = methodInfo.Invoke(obj, paras);
            }catch(Exception e)
            {
                throw e;
            }

            return resultObj;
        }


        public static object CommonReflect_CFCA(string assemblyFilePath, string method, Type[] types = null, object[] paras = null)
        {
            object resultObj = null;

            try
            {

                // assemblyFilePath is a folder prefix joined without a separator, so it must end
                // with a backslash.
                string refDllAssem = assemblyFilePath + @"Interop.CryptoKitLib.dll";
                
                string className = "CryptoKitLib.CryptoAgentClass";
                // Any failure is swallowed and null is returned, the same value as a method that
                // returns null.
                resultObj = CommonReflect(refDllAssem, className, method, types, paras);
            }
            catch
            {

            }


            return resultObj;
        }

        /// <summary>
        /// 格式化错误码输出
        /// </summary>
        public static TorbeRio.Return FormatErrorCode(Enum value, string desc = "")
        {
            TorbeRio.Return resultInfo = new TorbeRio.Return
            {
                Message = desc,
            };

            // A null value ignores desc and always yields code "0x000000".
            if(value == null)
            {
                resultInfo.Code = "0x000000";
                resultInfo.Message = "未知错误";

                return resultInfo;
            }

            // A non-empty desc wins over the enum's Description attribute. Only the first custom
            // attribute on the field is read.
            if (string.IsNullOrEmpty(desc))
            {
                object[] info = value.GetType().GetField(value.ToString()).GetCustomAttributes(false);

                if (info != null && info.Length > 0)
                {
                    DescriptionAttribute att = info[0] as DescriptionAttribute;

                    resultInfo.Message = att.Description;
                }
                
            }
            
            // Hex without padding: an underlying value of 50331734 gives "0x3000056", with no
            // leading zero.
            resultInfo.Code = string.Format("0x{0:X}", Convert.ToInt32(value));

            return resultInfo;

        }


        /// <summary>
        /// 尝试流程Ini配置文件
        /// </summary>
        public static string ReadIniValue(string section, string key, string defaultText, string iniFilePath)
        {
            try
            {
                // A missing file or any failure gives an empty string, not defaultText.
                if (File.Exists(iniFilePath))
                {

                    int MAX_CHAR = 1024;
                    StringBuilder temp = new StringBuilder(MAX_CHAR);

                    UExterns.GetPrivateProfileString(section, key, defaultText, temp, MAX_CHAR, iniFilePath);
                    return temp.ToString();
                }
            }
            catch
            {

            }

            return String.Empty;
        }

        public static string ReadUtcekaciIniValue(string section, string key)
        {
            //加密机
            string iniFilePath = Environment.SystemDirectory + "\\" + "UTCEKACI";


            return ReadIniValue(section, key, String.Empty, iniFilePath);
        }

        /// <summary>
        /// 检查JSON返回是否正确
        /// </summary>
        public static bool CheckResult(string json)
        {
            bool isok = false;

            // Only a top-level object whose Code prints as "0" counts. The JSON literal null gives
            // false, while an array or an object without Code throws.
            JObject result = (JObject)JsonConvert.DeserializeObject(json);

            if(result != null)
            {
                if (result["Code"].ToString() == "0")
                {
                   isok = true;
                }
            }

            return isok;
        }

        /// <summary>
        /// Word's or Excel's automation class ("Word" or "Excel"), for Activator.CreateInstance. This build's Office
        /// is the stand-in of stubs/Office (no Office here, and Mono has no COM), so its Application class.
        /// </summary>
        internal static Type GetUsableProgType(string progName)
        {
            return progName == "Excel" ? typeof(Microsoft.Office.Interop.Excel.ApplicationClass) : typeof(Microsoft.Office.Interop.Word.ApplicationClass);
        }

        /// <summary>
        /// 结束残留的Word/WPS进程 (those without a window).
        /// </summary>
        internal static void KillWordProcess()
        {
            foreach (Process p in Process.GetProcessesByName("WINWORD").Concat(Process.GetProcessesByName("wps")))
            {
                if (p.MainWindowTitle == "")
                {
                    p.Kill();
                }
            }
        }

        /// <summary>
        /// The extension without its dot, as written ("docx").
        /// </summary>
        internal static string GetFileExtension(string path)
        {
            return Path.GetExtension(path).TrimStart('.');
        }

        internal static bool IsWord(string ext)
        {
            return new[] { "doc", "docx" }.Contains(ext.ToLower());
        }

        internal static bool IsExcel(string ext)
        {
            return new[] { "xls", "xlsx" }.Contains(ext.ToLower());
        }

        internal static string SerializeToJson(object obj)
        {
            return JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// Writes the image bytes to a new temp file and gives its path.
        /// </summary>
        internal static string ByteStreamToImg(byte[] img)
        {
            string path = PRIDEVIOEnDe.createTempFile("png");
            File.WriteAllBytes(path, img);
            return path;
        }

        /// <summary>
        /// Detached PKCS#7 signature (Base64) of data with the certificate dn (empty: the key's), which a seal picture
        /// carries as its alternative text. With useKey the key is logged in with keypin first. Throws on failure.
        /// </summary>
        internal static string GetSign(string data, string keypin, bool useKey, string dn)
        {
            Return login = useKey ? Pridevio.Cores.UTCKey.LoginKey(keypin) : null;
            if (login != null && login.Code != "0")
            {
                throw new Exception("电子钥匙登录失败：" + login.Message);
            }
            JObject ret = JObject.Parse(new UTCCrypt.UTCCrypt().SignMsgDetached(data, dn, UTCCrypt.UTCCrypt.SHA1));
            if (ret["Code"].ToString() != "0")
            {
                throw new Exception(ret["Message"].ToString());
            }
            return ret["Result"].ToString();
        }

        /// <summary>
        /// Whether sign (from GetSign) is a valid signature of data.
        /// </summary>
        internal static bool VerifySign(string sign, string data)
        {
            return CheckResult(new UTCCrypt.UTCCrypt().VerifyMsgDetached(sign, data));
        }

        /// <summary>
        /// MD5 of the text (UTF-8), hex.
        /// </summary>
        internal static string GetMD5(string text)
        {
            return BitConverter.ToString(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "");
        }
    }
}
