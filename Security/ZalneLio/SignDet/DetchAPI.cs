/*
 * Runs detached signing for PDF and Office files in two phases. The digest methods read each file
 * and return a map from a key, holding the file and its seal position, to a digest string. The
 * Tool_General methods then take a map keyed the same way and write the seal into each file. Both
 * Tool_General methods report progress through the static _general callback. An instance
 * constructor sets that callback, and every instance shares it. The two terminal entry points sign
 * directly with the hardware key when KeyUtils returns a PIN; otherwise they open a modal login
 * form and return the JSON text it leaves in WS_Login.AllResult.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Pridevio.Utils;
using Gif.Components;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Word;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using ZalneLio.Utils;
using ZalneLio.Utils.Entitys;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using Globals = Pridevio.Entities.Globals;
namespace ZalneLio.SignDet
{
    /// <summary>
    /// 分离签章接口
    /// </summary>
    public class DetchAPI
    {
        /// <summary>
        /// 代理类
        /// </summary>
        static Delegate_General _general;

        /// <summary>
        /// Set only by the DetchAPI(Delegate_GetDigest) constructor; within this class it is only
        /// ever assigned, never called.
        /// </summary>
        public static Delegate_GetDigest _getDigest;

        /// <summary>
        /// 终端接口，输出锁
        /// </summary>
        /// <param name="allfiles"></param>
        /// <returns></returns>
        public static string DoStdSealByTerminal(List<SortedList<string, string>> allfiles,string model)
        {
            Return result = new Return();
            string result_info = string.Empty;
            string PinRela= KeyUtils.GetKeyPin();
            // An invalid file list ends the call at once with a serialized error result, before
            // any key lookup or login form.
            if (!PagUtils.CheckFilesIsCorrect(allfiles))
            {
                return JsonUtil.Serialize(UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000000),new Exception("0 length file")));
            }
            // A non-empty PIN means the key can be used without asking the user. The seal data and
            // certificate are read from the key and the files are sealed directly, and success is
            // reported as soon as SealByKey returns without throwing.
            if (!string.IsNullOrEmpty(PinRela))
            {
                string sealInfo = KeyUtils.GetSeal(PinRela, false);
                X509Certificate2 cert = KeyUtils.GetCertDn();
                KeyUtils.SealByKey(PinRela, sealInfo, cert, allfiles);
                result = new Return() { Code = "0", Result = "Success" };
                return JsonUtil.Serialize(result);
            }
            //设置窗体
            FormList.WS_Login wS_Login = new FormList.WS_Login(allfiles,model);
            wS_Login.ShowDialog();
            wS_Login.Refresh();
            result_info = FormList.WS_Login.AllResult;
            // The form's result text is logged at Error level whatever it contains.
            Globals.logger.Error(result_info);
            return result_info;
        }

        /// <summary>
        /// 终端接口，输出锁
        /// </summary>
        /// <param name="pdfs"></param>
        /// <returns></returns>
        public static string SigEncSigFileByTerminal(List<string> pdfs,string model, string endname, string base64)
        {
            Return result = new Return();
            string result_info = string.Empty;
            // Same two paths as DoStdSealByTerminal, but the branches are swapped and there is no
            // file check; an empty PIN opens the login form, which also receives endname and
            // base64.
            string PinRela = KeyUtils.GetKeyPin();
            if (string.IsNullOrEmpty(PinRela))
            {
                FormList.WS_Login wS_Login = new FormList.WS_Login(pdfs, model,endname,base64);
                wS_Login.ShowDialog();
                result_info = FormList.WS_Login.AllResult;
                Globals.logger.Error(result_info);
                return result_info;
            }
            else
            {
                // The success result below is built once SignEncSignByKey returns without
                // throwing.
                KeyUtils.SignEncSignByKey(PinRela, pdfs,endname,base64, false);
            }

            result = new Return() { Code = "0", Result = "Success" };
            return JsonUtil.Serialize(result);
        }

        public DetchAPI() { }

        /// <summary>
        /// Writing the static field replaces the progress callback for every DetchAPI, not only for
        /// the new instance.
        /// </summary>
        public DetchAPI(Delegate_General handle) 
        {
            _general = handle;
        }
        /// <summary>
        /// Also writes a static field, so the most recent construction decides which digest handler
        /// is held.
        /// </summary>
        public DetchAPI(Delegate_GetDigest dighandle)
        {
            _getDigest = dighandle;
        }


       

        #region  SealOffice系列
        /// <summary>
        /// 文件获取批量私钥签名结果系列工具方法
        /// </summary>
        /// <param name="dics">Pdf|FilePath,base64</param>
        /// <returns></returns>
        internal bool Tool_GeneralOfficeFile(Dictionary<string, string> dics)
        {
            try
            {

                // Every seal is drawn at 150 by 150, whatever the entry.
                int width = 150;
                int height = 150;
                int successDIdx = 0;
                int lDCount = dics.Count;
                int lPage = 0;
                // Page, X and Y are reset to their starting values (0, -1, -1) for each entry and
                // read from that entry's key. For example, with "1|100|200|a.docx" and
                // "3|50|60|b.docx", a.docx is sealed on page 1 at (100, 200) and b.docx on page 3
                // at (50, 60).
                int lX = -1;
                int lY = -1;
                // An empty map counts as failure, not as a batch with nothing to do.
                if (dics.Count <= 0)
                {
                    return false;
                }
                else
                {
                    int i = 0;
                    foreach (var dic in dics)
                    {
                        i++;
                        lPage = 0;
                        lX = -1;
                        lY = -1;
                        // Keys are expected in the form page|x|y|path that
                        // Tool_GetOfficeDigestByPos builds. A key that is only a bare path, as
                        // stored for a failed digest, has no fourth field; the index then throws,
                        // and the outer catch logs it and returns false.
                        string sSourceFile = dic.Key.Split('|')[3];
                        if (lPage == 0)
                        {
                            lPage = Convert.ToInt32(dic.Key.Split('|')[0]);
                        }
                        if (lX == -1)
                        {
                            lX = Convert.ToInt32(dic.Key.Split('|')[1]);
                        }
                        if (lY == -1)
                        {
                            lY = Convert.ToInt32(dic.Key.Split('|')[2]);
                        }
                        string signret = dic.Value;
                        // SignOffice returns a single entry keyed 0 when the seal succeeds and an
                        // empty map otherwise.
                        Dictionary<int, Object> res_ret = SignOfficeDetach.SignOffice(sSourceFile, lPage, UTSealByApp.Seal, lX, lY, width, height, signret);
                        if (res_ret.Count > 0)
                        {
                            foreach (KeyValuePair<int, Object> b in res_ret)
                            {
                                if (b.Key == 0)
                                {
                                    successDIdx++;
                                }
                            }
                        }
                        else
                        {
                            // The first failed file ends the batch with false, and later entries
                            // are not attempted.
                            return false;
                        }
                        // Any exception from the progress callback is swallowed, including the one
                        // thrown when no callback was ever set, so reporting can't end the batch.
                        // With three entries the callback gets (1,3), (2,3), (3,3).
                        try
                        {
                            DetchAPI._general(i, dics.Count);
                        }
                        catch (Exception){}
                    }
                    // True only if every entry produced a 0 result: with 3 entries, successDIdx
                    // must reach 3.
                    if (successDIdx != 0 && successDIdx == lDCount)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from parsing keys, sealing or the loop itself are logged here and end
                // as false.
                Globals.logger.Error("进度" + ex);
            }
            return false;
        }

        /// <summary>
        /// Pdf文档流批量签名算法摘要请求  
        /// </summary>
        /// <param name="AllFiles">存储多个文件批量对象  <"pageNo,X,Y,SignReason,SignLocation"，"FileFullName,base64" ></param>
        /// <param name="sealInfo">文档签章串数据</param>
        /// <returns>Dictionary<pdfPath,stddigestinfo></returns>
        internal Dictionary<string, string> Tool_GetPdfStdDigestByPositionAndKw(List<Dictionary<string, string>> AllFiles, Byte[] sealInfo)
        {
            EveryToSigEntity ets = new EveryToSigEntity();
            Dictionary<string, string> dicetss = new Dictionary<string, string>();
            foreach (var everys in AllFiles)
            {
                // Each entry is converted to an EveryToSigEntity, and the whole file is read into
                // memory to build the digest.
                ets = UTCFn.ConvertToSig(new SortedList<string, string>(everys));
                string signret = string.Empty;
                // A non-empty keyword selects keyword placement with XDev/YDev offsets; otherwise
                // PageNo with XPos/YPos gives the position.
                if (!string.IsNullOrEmpty(ets.KeyWord))
                {
                    signret = SignPDFDetach.GetPdfStdDigestByKw(File.ReadAllBytes(ets.PdfOrOffpath), sealInfo, ets.KeyWord, ets.XDev, ets.YDev, ets.SignReason, ets.SignLocation);
                }
                else
                {
                    signret = SignPDFDetach.GetPdfStdDigestByPosition(File.ReadAllBytes(ets.PdfOrOffpath), sealInfo, ets.PageNo, ets.XPos, ets.YPos, ets.SignReason, ets.SignLocation);
                }
                // A result without '|' counts as a failure and is stored as an empty string, so
                // the file still appears in the map.
                if (signret.Contains("|"))
                {
                    // Dictionary.Add throws on a duplicate path, and nothing here catches it, so
                    // the same file can't appear twice in one batch.
                    dicetss.Add(ets.PdfOrOffpath, signret);
                }
                else
                {
                    dicetss.Add(ets.PdfOrOffpath, "");
                }
            }
            return dicetss;
        }

        /// <summary>
        /// GET摘要，按位置
        /// </summary>
        /// <param name="pdfstreams"></param>
        /// <param name="pageNo"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        internal static Dictionary<string, string> Tool_GetOfficeDigestByPos(List<string> pdfstreams, int pageNo, int x, int y)
        {
            Dictionary<string, string> dicetss = new Dictionary<string, string>();
            // Every file gets the same page and x/y values.
            foreach (var stream in pdfstreams)
            {
                string signret = SignOfficeDetach.GetOfficeDigest(stream);
                if (!string.IsNullOrEmpty(signret))
                {
                    // Page 1, x 100, y 200 and "a.docx" give the key "1|100|200|a.docx"; the value
                    // is the digest prefixed with "||".
                    dicetss.Add(pageNo + "|" + x + "|" + y + "|" + stream, "||" + signret);
                }
                else
                {
                    // An unsupported or failed file is stored under its bare path with an empty
                    // value.
                    dicetss.Add(stream, "");
                }
            }
            return dicetss;
        }

        /// <summary>
        /// GET摘要，按坐标位置
        /// </summary>
        /// <param name="allFiles"></param>
        /// <returns></returns>
        internal Dictionary<string, string> Tool_GetOfficeDigestByPos(List<Dictionary<string, string>> allFiles)
        {
            Dictionary<string, string> dicetss = new Dictionary<string, string>();
            foreach (var everys in allFiles)
            {
                // Unlike the overload above, each file brings its own page and position.
                var stream = UTCFn.ConvertToSig(new SortedList<string, string>(everys));
                string signret = SignOfficeDetach.GetOfficeDigest(stream.PdfOrOffpath);
                if (!string.IsNullOrEmpty(signret))
                {
                    // The float coordinates are rounded to whole numbers before they go into the
                    // key, so Convert.ToInt32 can parse them back in any culture.
                    dicetss.Add(stream.PageNo + "|" + Convert.ToInt32(stream.XPos) + "|" + Convert.ToInt32(stream.YPos) + "|" + stream.PdfOrOffpath, "||" + signret);
                }
                else
                {
                    dicetss.Add(stream.PdfOrOffpath, "");
                }
            }
            return dicetss;
        }
        #endregion


        #region  SealPdf系列
        /// <summary>
        /// 文件获取批量私钥签名结果系列工具方法
        /// </summary>
        /// <param name="dics">Pdf|FilePath,base64</param>
        /// <returns></returns>
        internal bool Tool_GeneralFile(Dictionary<string, string> dics)
        {
            try
            {
                int successDIdx = 0;
                int lDCount = dics.Count;
                // An empty map counts as failure.
                if (dics.Count <= 0)
                {
                    return false;
                }
                else
                {
                    int i = 0;
                    foreach (var dic in dics)
                    {
                        i++;
                        string sdvalue = dic.Key;
                        string signret = dic.Value;
                        // The map value is passed first and the key second; in the map from
                        // Tool_GetPdfStdDigestByPositionAndKw the key is the file path.
                        Dictionary<int, Object> res_ret = SignPDFDetach.SignStdSignature(signret, sdvalue);
                        // An empty result map ends the batch with false; otherwise each entry
                        // keyed 0 counts as one success.
                        if (res_ret.Count > 0)
                        {
                            foreach (KeyValuePair<int, Object> b in res_ret)
                            {
                                if (b.Key == 0)
                                {
                                    successDIdx++;
                                }
                            }
                        }
                        else
                        {
                            return false;
                        }
                        try
                        {
                            // Exceptions from the progress callback, including a missing callback,
                            // are swallowed.
                            DetchAPI._general(i, dics.Count);
                        }
                        catch (Exception) { }
                    }
                    // True only when the number of 0 entries is non-zero and equals the number of
                    // files.
                    if (successDIdx != 0 && successDIdx == lDCount)
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error("进度" + ex);
            }
            return false;
        }

        #endregion
    }
}
