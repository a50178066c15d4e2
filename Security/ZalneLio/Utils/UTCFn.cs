/*
 * Provides helpers for the signing flow. They merge sorted maps without overwriting, split file
 * lists or path maps into PDF and Office groups by extension, and turn a key/value description
 * into an EveryToSigEntity through a JSON round-trip. Other helpers compute SHA-1 hashes, fetch
 * certificate, seal and signature data from a sign service, and create empty temporary files. The
 * split methods and PagUtils.IsPDF/IsOffice recognise the same extensions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalneLio.FormList;
using ZalneLio.SealService;
using ZalneLio.SealService.Entitys;
using ZalneLio.SignDet;
using ZalneLio.Utils.Entitys;
using Pridevio.Utils;
using Pridevio.Utils.NLog;
using System.IO;

namespace ZalneLio.Utils
{
    class UTCFn
    {
        internal const string OID_RSA = "RSA";
        internal const string OID_ECC = "ECC";//1.2.156.10197.1.301
        /// <summary>
        /// 往一个SortedList里合并第二个SortedList，其中相同的Key丢弃
        /// </summary>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <returns></returns>
        public static SortedList<string, string> MergeDictionary(SortedList<string, string> first, SortedList<string, string> second)
        {
            // Mutates and returns first, keeping its value on duplicate keys. Example: first {a:1}
            // and second {a:2,b:3} give {a:1,b:3}. A null first starts from an empty list, and a
            // null second returns first unchanged.
            if (first == null)
                first = new SortedList<string, string>();
            if (second == null)
                return first;
            foreach (KeyValuePair<string, string> secondPair in second)
            {
                if (!first.ContainsKey(secondPair.Key))
                {
                    first.Add(secondPair.Key, secondPair.Value);
                }
            }
            return first;
        }

        internal static void SplitListTo(List<string> allFiles, out List<string> pdfs, out List<string> offices)
        {
            // The extension test is case-insensitive. Files with any other extension land in
            // neither list.
            pdfs = new List<string>();
            offices = new List<string>();
            if (allFiles.Count <= 0)
                return;
            foreach (string file in allFiles)
            {
                if (file.ToLower().EndsWith(".pdf"))
                {
                    pdfs.Add(file);
                }
                else if (file.ToLower().EndsWith(".docx")
                    || file.ToLower().EndsWith(".doc"))
                {
                    offices.Add(file);
                }
                else if (file.ToLower().EndsWith(".xlsx")
                    || file.ToLower().EndsWith(".xls"))
                {
                    offices.Add(file);
                }
            }
        }


        internal static List<string> ConvertToSig(List<SortedList<string, string>> dics)
        {
            // The returned paths keep the order of the input list.
            List<string> stringlist = new List<string>();
            foreach (SortedList<string, string> sddd in dics)
            {
                EveryToSigEntity every = ConvertToSig(sddd);
                stringlist.Add(every.PdfOrOffpath);
            }
            return stringlist;
        }

        internal static EveryToSigEntity ConvertToSig(SortedList<string, string> dics)
        {
            //（1，每个值{Name，PdfOrOffpath，DoType}）
            string json = Pridevio.Utils.JsonUtil.Serialize(dics);
            EveryToSigEntity every = Pridevio.Utils.JsonUtil.Deserialize<EveryToSigEntity>(json);
            return every;
        }

        // 将收到的签署列表分割为pdf、office docs
        internal static void SplitListTo(List<SortedList<string, string>> allFiles, out List<Dictionary<string, string>> pdfs,
            out List<Dictionary<string, string>> offices)
        {
            // Each entry is copied into a new Dictionary, so the outputs do not share instances
            // with allFiles. An entry whose PdfOrOffpath is null throws.
            pdfs = new List<Dictionary<string, string>>();
            offices = new List<Dictionary<string, string>>();
            if (allFiles.Count <= 0)
                return;
            foreach (SortedList<string, string> sddd in allFiles)
            {
                EveryToSigEntity every = ConvertToSig(sddd);
                if (every.PdfOrOffpath.ToLower().EndsWith(".pdf"))
                {
                    pdfs.Add(new Dictionary<string, string>(sddd));
                }
                else if (every.PdfOrOffpath.ToLower().EndsWith(".docx")
                    || every.PdfOrOffpath.ToLower().EndsWith(".doc"))
                {
                    offices.Add(new Dictionary<string, string>(sddd));
                }
                else if (every.PdfOrOffpath.ToLower().EndsWith(".xlsx")
                   || every.PdfOrOffpath.ToLower().EndsWith(".xls"))
                {
                    offices.Add(new Dictionary<string, string>(sddd));
                }
            }
        }



        // 将收到的签署列表分割为pdf、office docs
        internal static void SplitDictionaryTo(Dictionary<string, string> allFiles, out Dictionary<string, string> pdfs,
            out Dictionary<string, string> offices)
        {
            // Keys are file paths, as produced by PagUtils.DigestList_Comp. Values pass through
            // unchanged, and entries whose extension is not PDF or Office are dropped.
            pdfs = new Dictionary<string, string>();
            offices = new Dictionary<string, string>();
            if (allFiles.Count <= 0)
                return;
            foreach (var file in allFiles)
            {
                var path = file.Key;
                var name = file.Value;
                if (path.ToLower().EndsWith(".pdf"))
                {
                    pdfs.Add(path, name);
                }
                else if (path.ToLower().EndsWith(".docx")
                    || path.ToLower().EndsWith(".doc"))
                {
                    offices.Add(path, name);
                }
                else if (path.ToLower().EndsWith(".xlsx")
                    || path.ToLower().EndsWith(".xls"))
                {
                    offices.Add(path, name);
                }
            }
        }

        internal static string GetBytsHash(byte[] filebts)
        {
            // SHA-1 gives 20 bytes, which encode to a 28-character base64 string including one "="
            // of padding.
            return Convert.ToBase64String(System.Security.Cryptography.SHA1.Create().ComputeHash(filebts));
        }

        internal static void GetInfoFrom111Server(string hostname, string username, string userpwd,
            out string certinfo, out string certpwd, out string sealinfo, out string signinfo)
        {
            // The login fragment is encrypted with UTCEncryptString and posted as the form field
            // Value. The reply's certStr and certPwd are required, and the first entries of
            // sealStr and signStr are optional individually but not both. All four outputs start
            // empty and stay empty for any part that is absent.
            string some111 = string.Format("<Flag>{0}</Flag><UserName>{1}</UserName><UserPassword>{2}</UserPassword>",
                            111, username, userpwd);
            string heoku = hostname + "/SignService/interface/common.do";
            string rest = string.Empty;
            certinfo = string.Empty;
            certpwd = string.Empty;
            sealinfo = string.Empty;
            signinfo = string.Empty;
            try
            {
                rest = HttpUtil.HttpPost(heoku, "Value=" + UTCEnDe.UTCEncryptString(some111), false, 5000);
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                // Network errors are logged and then propagated. An empty or unparseable reply
                // also throws, so the caller only gets outputs from a usable reply.
                throw ex;
            }
            if (!string.IsNullOrEmpty(rest))
            {
                SealInfoParent sip = JsonUtil.Deserialize<SealInfoParent>(rest);
                if (sip != null && sip.data != null)
                {
                    string cert = "", cp = "", seal = "", sign = "";
                    try
                    {
                        cert = sip.data.certStr;
                    }
                    catch
                    {
                        throw new Exception("no cert from server");
                    }
                    try
                    {
                        cp = sip.data.certPwd;
                    }
                    catch { throw new Exception("no cert pwd from server"); }
                    try
                    {
                        seal = sip.data.sealStr[0];
                    }
                    catch
                    {
                        Globals.logger.Error("无印章");
                    }
                    try
                    {
                        sign = sip.data.signStr[0];
                    }
                    catch
                    {
                        Globals.logger.Error("无签字");
                    }
                    // A missing seal or signature is only logged, but having neither aborts with
                    // an exception.
                    if (string.IsNullOrEmpty(seal) && string.IsNullOrEmpty(sign))
                        throw new Exception("无印章无签字");
                    // The password is decrypted only when a certificate string came back.
                    // Otherwise certpwd stays empty.
                    if (!string.IsNullOrEmpty(cert))
                        certpwd = UTCEnDe.UTCDecryptString(cp);
                    else
                        Globals.logger.Error("certPwd为空");
                    if (!string.IsNullOrEmpty(seal))
                        sealinfo = ServiceUtil.UTCDECSealAndSign(seal);
                    if (!string.IsNullOrEmpty(sign))
                        signinfo = ServiceUtil.UTCDECSealAndSign(sign);
                    certinfo = cert;
                    return;
                }
                else { Globals.logger.Error(rest); throw new Exception("null from server"); }
            }
            else { Globals.logger.Error("网络请求失败"); throw new Exception("网络请求失败"); }
        }


        /// <summary>
        /// 随机创建一个带指定扩展名的临时文件
        /// </summary>
        /// <param name="extension">指定后缀名，必须带“.”号，如“.ini"</param>
        /// <returns></returns>
        public static string GetTempFileName(string extension)
        {
            // Path.GetTempFileName creates an empty .tmp file, and the move renames it, so the
            // returned file exists and is empty. Example: "tmp12.tmp" becomes "tmp12.ini". The
            // move throws if that name already exists.
            string baseFileName = Path.GetTempFileName();
            string newFileName = Path.ChangeExtension(baseFileName, extension);
            File.Move(baseFileName, newFileName);
            return newFileName;
        }

        public static string GetTempFileName(string prefix, string extension)
        {
            return GetTempFileName(prefix, extension, null);
        }

        /// <summary>
        /// The name is prefix + new GUID + extension in the given directory, or in the user temp
        /// directory when none is given. For example, "sig_" and ".pdf" give
        /// "sig_&lt;guid&gt;.pdf". The directory is created if needed and an empty file is left in
        /// place.
        /// </summary>
        public static string GetTempFileName(string prefix, string extension, string directory)
        {
            string fileName = string.Empty;
            if (string.IsNullOrEmpty(directory))
            {
                directory = System.IO.Path.GetTempPath();
            }
            if (!System.IO.Directory.Exists(directory))
            {
                System.IO.Directory.CreateDirectory(directory);
            }
            fileName = prefix + Guid.NewGuid().ToString() + extension;
            fileName = System.IO.Path.Combine(directory, fileName);
            new FileInfo(fileName).Create().Close();
            return fileName;
        }

        public static void writeUTCinfo(string path, string data)
        {
            // Appends the text and creates the file if it does not exist.
            System.IO.File.AppendAllText(path, data);
        }
    }
}
