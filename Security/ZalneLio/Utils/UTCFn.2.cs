/*
 * Static helpers for the signing workflow: writing and reading bytes, slicing a seal image into
 * strips, merging and sorting file lists by PDF or Office extension, hashing, temporary file
 * names, a QR code image, and fetching certificate, seal and signature data from a sign service.
 * The list sorters rely on ConvertToSig, which turns a key-value list into a signing entity
 * through a JSON round trip, so the keys must match that entity's property names.
 * GetInfoFrom111Server encrypts the credentials, posts them, and decodes the returned parts before
 * handing them out.
 */
using System;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Collections;
using System.Xml.Serialization;
using Pridevio.Entities;
using System.IO;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using Pridevio.Utils;
using PriveDor;
using System.Runtime.InteropServices;
using ZalneLio.SealService.Entitys;
using System.Linq;
using ZalneLio.SealService;
using iTextSharp.text.pdf;
using static TorbeRio.PRIDEVIOEnDe;
namespace ZalneLio.Utils
{
    class UTCFn
    {
        /// <summary>
        /// FileMode.Create replaces an existing file, so none of the old content is left, even when
        /// the new array is shorter.
        /// </summary>
        internal static void WriteFile(byte[] bts, string filename)
        {
            using (System.IO.FileStream fs = new System.IO.FileStream(filename, System.IO.FileMode.Create))
            {
                fs.Write(bts, 0, bts.Length);
            }
        }
        /// <summary>
        /// The buffer size comes from Length, so the stream must support it. Afterwards the
        /// position goes back to the start so the caller can read the stream again. If anything
        /// throws, the error is logged and the buffer is returned as it stands.
        /// </summary>
        public static byte[] StreamToBytes(Stream stream)
        {
            byte[] bytes = new byte[stream.Length];
            try
            {
                stream.Read(bytes, 0, bytes.Length);
                // 设置当前流的位置为流的开始
                stream.Seek(0, SeekOrigin.Begin);
                return bytes;
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
            return bytes;
        }

        /// <summary>
        /// Cuts the image into vertical strips from left to right, each at full height; horizontal
        /// is fixed at 1. The last strip takes the leftover pixels: width 100 with vertical 3 gives
        /// strips at X 0, 33 and 66 with widths 33, 33 and 34. Each strip is encoded as PNG and
        /// then Base64, keyed from 1. A vertical of zero or less gives an empty list.
        /// </summary>
        public static SortedList<int, string> PicSlice(byte[] imgbts, int vertical)
        {
            int horizontal = 1;
            SortedList<int, string> list = new SortedList<int, string>();
            using (Stream stream = new MemoryStream(imgbts))
            {
                using (Image image = Image.FromStream(stream, true))
                {
                    for (int i = 0; i < horizontal * vertical; i++)
                    {
                        var height = image.Height / horizontal;
                        var width = image.Width / vertical;

                        Rectangle cloneRect = new Rectangle();
                        cloneRect.X = i % vertical * width;
                        cloneRect.Y = 0;
                        // True only for the last strip.
                        if (horizontal * vertical - i == 1)
                        {
                            var i1 = image.Width % vertical;
                            if (i1 > 0)
                                width += i1;
                            var i2 = image.Height % horizontal;
                            if (i2 > 0)
                                height += i2;
                        }
                        cloneRect.Width = width;
                        cloneRect.Height = height;

                        // Every strip makes a full copy of the source image before it clones its
                        // rectangle.
                        using (Bitmap nowbmp = new Bitmap(image))
                        {
                            using (Bitmap newbmp = nowbmp.Clone(cloneRect, PixelFormat.Format32bppArgb))
                            {
                                using (var ms = new MemoryStream())
                                {
                                    newbmp.Save(ms, ImageFormat.Png);
                                    byte[] bts = new byte[ms.Length];
                                    ms.Seek(0, SeekOrigin.Begin);
                                    ms.Read(bts, 0, Convert.ToInt32(ms.Length));
                                    string base64Str = Convert.ToBase64String(bts);
                                    list.Add(i + 1, base64Str); // 从1开始
                                }
                            }
                        }
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// 两个字典类组合一起
        /// </summary>
        /// <param name="first"></param>
        /// <param name="second"></param>
        /// <returns></returns>
        public static SortedList<string, string> MergeDictionary(SortedList<string, string> first, SortedList<string, string> second)
        {
            // The first list is changed in place and returned. On a duplicate key, first keeps its
            // own value and the entry from second is dropped. A null first becomes a new empty
            // list, so the result is never null.
            if (first == null)
            {
                first = new SortedList<string, string>();
            }
            if (second == null)
            {
                return first;
            }
            foreach (var item in second)
            {
                if (!first.ContainsKey(item.Key))
                    first.Add(item.Key, item.Value);
            }
            return first;
        }

        /// <summary>
        /// Extensions are compared without regard to case. .pdf goes to pdfs; .doc, .docx, .xls and
        /// .xlsx go to offices; anything else is dropped. Both outputs are created before the empty
        /// check, so an empty input still gives two empty lists.
        /// </summary>
        internal static void SplitListTo(List<string> allFiles, out List<string> pdfs, out List<string> offices)
        {
            pdfs = new List<string>();
            offices = new List<string>();
            if (allFiles.Count <= 0)
            {
                return;
            }
            foreach (var item in allFiles)
            {
                if (item.ToLower().EndsWith(".pdf"))
                {
                    pdfs.Add(item);
                }
                else if (item.ToLower().EndsWith(".docx") || item.ToLower().EndsWith(".doc"))
                {
                    offices.Add(item);
                }
                else if (item.ToLower().EndsWith(".xlsx") || item.ToLower().EndsWith(".xls"))
                {
                    offices.Add(item);
                }
            }
        }
        /// <summary>
        /// Returns the PdfOrOffpath of each entry, in input order.
        /// </summary>
        internal static List<string> ConvertToSig(List<SortedList<string, string>> dics)
        {
            List<string> list = new List<string>();
            foreach (var item in dics)
            {
                var entity = ConvertToSig(item);
                list.Add(entity.PdfOrOffpath);
            }
            return list;
        }
        /// <summary>
        /// 转成签署服务文件类
        /// </summary>
        /// <param name="dics"></param>
        /// <returns></returns>
        internal static EveryToSigEntity ConvertToSig(SortedList<string, string> dics)
        {
           // Serialising the list and reading it back as EveryToSigEntity fills each property from
           // the key of the same name.
           string json= JsonUtil.Serialize(dics);
           var ety= JsonUtil.Deserialize<EveryToSigEntity>(json);
            return ety;
        }
        /// <summary>
        /// Uses the same extension rule as the string overload, but reads the path from the entity
        /// that ConvertToSig builds, and copies each kept entry into a new Dictionary.
        /// </summary>
        internal static void SplitListTo(List<SortedList<string, string>> allFiles, out List<Dictionary<string, string>> pdfs, out List<Dictionary<string, string>> offices)
        {
            pdfs = new List<Dictionary<string, string>>();
            offices = new List<Dictionary<string, string>>();
            if (allFiles.Count <= 0)
            {
                return;
            }
            foreach (var item in allFiles)
            {
                var ety = ConvertToSig(item);
                var path = ety.PdfOrOffpath;
                if (path.ToLower().EndsWith(".pdf"))
                {
                    pdfs.Add(new Dictionary<string, string>(item));
                }
                else if (path.ToLower().EndsWith(".docx") || path.ToLower().EndsWith(".doc"))
                {
                    offices.Add(new Dictionary<string, string>(item));
                }
                else if (path.ToLower().EndsWith(".xlsx") || path.ToLower().EndsWith(".xls"))
                {
                    offices.Add(new Dictionary<string, string>(item));
                }
            }
        }

        /// <summary>
        /// Sorts by the key, treated as a file name, and keeps its value unchanged. Other
        /// extensions are dropped.
        /// </summary>
        internal static void SplitDictionaryTo(Dictionary<string, string> allFiles, out Dictionary<string, string> pdfs, out Dictionary<string, string> offices)
        {
            pdfs = new Dictionary<string, string>();
            offices = new Dictionary<string, string>();
            if (allFiles.Count <= 0)
            {
                return;
            }
            foreach (KeyValuePair<string, string> item in allFiles)
            {
                string key = item.Key;
                string value = item.Value;
                if (key.ToLower().EndsWith(".pdf"))
                {
                    pdfs.Add(key, value);
                }
                else if (key.ToLower().EndsWith(".docx") || key.ToLower().EndsWith(".doc"))
                {
                    offices.Add(key, value);
                }
                else if (key.ToLower().EndsWith(".xlsx") || key.ToLower().EndsWith(".xls"))
                {
                    offices.Add(key, value);
                }
            }
        }
        /// <summary>
        /// 计算字节数组的摘要
        /// the base64 string
        /// </summary>
        /// <param name="filebts"></param>
        /// <returns></returns>
        internal static string GetBytsHash(byte[] filebts)
        {
            // SHA-1 yields 20 bytes, so the Base64 text is always 28 characters and ends in one =.
            var bhash = SHA1.Create().ComputeHash(filebts);
            string outb64 = Convert.ToBase64String(bhash);
            return outb64;
        }

        /// <summary>
        /// 利用111接口获取证书 印章 签字（用3DES加密密码来获取）
        /// </summary>
        /// <param name="hostname"></param>
        /// <param name="username"></param>
        /// <param name="userpwd"></param>
        /// <param name="certinfo"></param>
        /// <param name="certpwd"></param>
        /// <param name="sealinfo"></param>
        /// <param name="signinfo"></param>
        internal static void GetInfoFrom111Server(string hostname, string username, string userpwd, out string certinfo, out string certpwd, out string sealinfo, out string signinfo)
        {
            /// 获取服务的返回
            string values = string.Format("<Flag>{0}</Flag><UserName>{1}</UserName><UserPassword>{2}</UserPassword>", 111, username, userpwd);

            // The credentials go in one tagged text block with Flag 111, which is encrypted as a
            // whole and sent as the Value form field.
            string url = hostname + "/SignService/interface/common.do";
            string resultStr = string.Empty;
            // All outputs start empty, so they hold a value even when the method throws.
            certinfo = string.Empty;
            certpwd = string.Empty;
            sealinfo = string.Empty;
            signinfo = string.Empty;
            try
            {
                resultStr = HttpUtil.HttpPost(url, "Value=" + UTCEncryptString(values), false, 5000);
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                // Network failures are logged and then passed on to the caller.
                throw ex;
            }
            if (!string.IsNullOrEmpty(resultStr))
            {
                SealInfoParent result = JsonUtil.Deserialize<SealInfoParent>(resultStr);
                if (result != null && result.data != null)
                {
                    string base64CertStr = "";
                    string base64CertPwd = "";
                    string base64SealStr = "";
                    string base64SignStr = "";
                    try
                    {
                        base64CertStr = result.data.certStr;
                    }
                    catch { throw new Exception("no cert from server"); }
                    try
                    {
                        base64CertPwd = result.data.certPwd;
                    }
                    catch { throw new Exception("no cert pwd from server"); }

                    // A missing or empty seal array is only logged, and the signature array is
                    // treated the same way. The method fails only when both are absent.
                    try
                    {
                        base64SealStr = result.data.sealStr[0];
                    }
                    catch (Exception)
                    {
                        Globals.logger.Error("无印章");
                    }
                    try
                    {
                        base64SignStr = result.data.signStr[0];
                    }
                    catch (Exception)
                    {
                        Globals.logger.Error("无签字");
                    }
                    if (string.IsNullOrEmpty(base64SealStr) && string.IsNullOrEmpty(base64SignStr))
                    {
                        throw new Exception("无印章无签字");
                    }

                    // The password is decrypted only when a certificate came back. The certificate
                    // itself is returned as the server's Base64 text.
                    if (!string.IsNullOrEmpty(base64CertStr))
                    {
                        certpwd = UTCDecryptString(base64CertPwd);
                    }
                    else
                    {
                        Globals.logger.Error("certPwd为空");
                    }
                    // ServiceUtil decodes the seal and signature text before it is returned.
                    if (!string.IsNullOrEmpty(base64SealStr))
                    {
                        sealinfo = ServiceUtil.UTCDECSealAndSign(base64SealStr);
                    }
                    if (!string.IsNullOrEmpty(base64SignStr))
                    {
                        signinfo = ServiceUtil.UTCDECSealAndSign(base64SignStr);
                    }
                    certinfo = base64CertStr;
                    return;
                }
                else
                {
                    // A response without data is logged in full before the exception.
                    Globals.logger.Error(resultStr);
                    throw new Exception("null from server");
                }
            }
            else
            {
                Globals.logger.Error("网络请求失败");
                throw new Exception("网络请求失败");
            }
        }
        /// <summary>
        /// 获取一个自带时间的随机文件名
        /// 在临时目录下
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        public static string GetTempFileName(string extension)
        {
            // GetTempFileName creates an empty .tmp file, which is then renamed to the new
            // extension, so tmpA1.tmp with .pdf becomes tmpA1.pdf. The move throws if a file with
            // that name already exists.
            string tempFileName = Path.GetTempFileName();

            // 带上扩展名
            string newTempFileName = Path.ChangeExtension(tempFileName, extension);
            File.Move(tempFileName, newTempFileName);
            return newTempFileName;
        }
        /// <summary>
        /// 获取一个自带时间的随机文件名
        /// 在临时目录下
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        public static string GetTempFileName(string prefix, string extension)
        {
            // Null as the directory means the system temp path.
            return GetTempFileName(prefix, extension, null);
        }
        /// <summary>
        /// 可以指定临时目录
        /// </summary>
        /// <param name="prefix"></param>
        /// <param name="extension"></param>
        /// <param name="directory"></param>
        /// <returns></returns>
        public static string GetTempFileName(string prefix, string extension, string directory)
        {
            string filePath = string.Empty;
            // A null or empty directory falls back to the temp path, and a missing directory is
            // created. The extension is added as given, so it needs its own dot: prefix seal_ with
            // .png gives seal_ plus a new GUID plus .png.
            if (string.IsNullOrEmpty(directory))
            {
                directory = Path.GetTempPath();
            }
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);
            filePath = prefix + Guid.NewGuid().ToString() + extension;
            filePath = Path.Combine(directory, filePath);
            // Creating an empty file and closing it at once reserves the name on disk.
            new FileInfo(filePath).Create().Close();
            return filePath;
        }

        public static void writeUTCinfo(string path, string data)
        {
            // Appends to the file, and creates it if it does not exist.
            System.IO.File.AppendAllText(path, data);
        }

        #region qrcode 二维码
        public static Image GetQRCodeBase64(string w, string fgcolor, string m, string text)
        {
            try
            {
                var barcodeinfo = PriveDor.PriveDor.Default.JHQRCode;
                // Uses error correction level M and ten pixels per module, then scales the result
                // to a w by w square. Any failure, including a w that is not a number, returns
                // null.
                var barcodeqrcode = new QRCoder.QRCode(new QRCoder.QRCodeGenerator().CreateQrCode(text, QRCoder.QRCodeGenerator.ECCLevel.M));
                var outputimage = new Bitmap(barcodeqrcode.GetGraphic(10), Convert.ToInt32(w), Convert.ToInt32(w));
                return outputimage;
            }
            catch (Exception ex)
            {

                return null;
            }
        }

        #endregion
    }
}
