/*
 * Provides signing entry points for outside callers, plus the steps around detached signing of PDF
 * and Office files. The two static terminal methods sign directly with the key when KeyUtils
 * returns a PIN. Otherwise they fall back to the WS_Login dialog and return its static AllResult.
 * The instance helpers first build digests for each file, keyed by path for PDFs or by
 * "page|x|y|path" for Office files. They then take a map of file keys to signature values, apply
 * each one through SignPDFDetach or SignOfficeDetach, and report progress through the static
 * _general callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Pridevio.Entities;
using Pridevio.Utils;
using ZalneLio.Utils;

namespace ZalneLio.SignDet
{
    /// <summary>
    /// 第三方接口请调用本类的静态方法.
    /// </summary>
    class DetchAPI
    {
        /// <summary>
        /// Progress callback, called with (current index, total count) after each file. It is
        /// static, so it is shared by all instances, and only the Delegate_General constructor sets
        /// it. If it was never set, the call throws and the empty catch around it skips the report.
        /// </summary>
        static Delegate_General _general;
        /// <summary>
        /// Digest callback stored by the Delegate_GetDigest constructor; being public and static,
        /// it can be read or replaced without any instance.
        /// </summary>
        public static Delegate_GetDigest _getDigest;

        /// <summary>
        /// 通过终端对文档进行签章.
        /// </summary>
        /// <param name="allfiles">文档需要的数据集合，键值对.</param>
        /// <param name="model">终端操作方式.</param>
        /// <returns></returns>
        public static string DoStdSealByTerminal(List<SortedList<string, string>> allfiles, string model)
        {
            var result = new Return();
            string ret = string.Empty;
            var keypin = KeyUtils.GetKeyPin();
            // The file check runs before the PIN lookup is used, so invalid input returns the
            // serialized E0x05000000 error JSON without touching the key or opening a dialog.
            if (!PagUtils.CheckFilesIsCorrect(allfiles))
            {
                return JsonUtil.Serialize(
                    UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000000), new Exception("0 length file")));
            }

            // With a PIN, the seal and certificate DN are read from the key and all files are
            // sealed in-process; the fixed Code "0" success JSON is returned once SealByKey
            // returns.
            if (!string.IsNullOrEmpty(keypin))
            {
                var s = KeyUtils.GetSeal(keypin, false);
                var d = KeyUtils.GetCertDn();
                KeyUtils.SealByKey(keypin, s, d, allfiles);
                return JsonUtil.Serialize(new Return()
                {
                    Code = "0",
                    Result = "Success"
                });

            }

            // Without a PIN the login dialog takes over. ShowDialog blocks until it closes, and
            // the outcome is then read from the static WS_Login.AllResult.
            var ws = new ZalneLio.FormList.WS_Login(allfiles, model);
            ws.ShowDialog();
            ws.Refresh();
            ret = FormList.WS_Login.AllResult;
            Pridevio.Entities.Globals.logger.Error(ret);
            return ret;
        }
      


        /// <summary>
        /// Makes the same key-or-dialog choice as DoStdSealByTerminal, but the dialog branch comes
        /// first and the file list is not validated. pdfs, endname and base64 are passed unchanged
        /// to either SignEncSignByKey or the dialog.
        /// </summary>
        public static string SigEncSigFileByTerminal(List<string> pdfs, string model, string endname, string base64)
        {

            var result = new Return();
            string ret = string.Empty;
            var keypin = KeyUtils.GetKeyPin();
            if (string.IsNullOrEmpty(keypin))
            {
                var ws = new ZalneLio.FormList.WS_Login(pdfs, model, endname, base64);
                ws.ShowDialog();
                ret = FormList.WS_Login.AllResult;
                Pridevio.Entities.Globals.logger.Error(ret);
                return ret;
            }

            KeyUtils.SignEncSignByKey(keypin, pdfs, endname, base64, false);
            return JsonUtil.Serialize(new Return()
            {
                Code = "0",
                Result = "Success"
            });


        }

        public DetchAPI()
        {
        }
        /// <summary>
        /// Each of these constructors overwrites a static delegate, so creating a new DetchAPI
        /// changes the callback seen by every existing instance.
        /// </summary>
        public DetchAPI(Delegate_General handle)
        {
            _general = handle;
        }
        public DetchAPI(Delegate_GetDigest dighandle)
        {
            _getDigest = dighandle;
        }
        /// <summary>
        /// 一般OFFICE文档签章处理.
        /// </summary>
        /// <param name="dics">Office类型的文档.</param>
        /// <returns>Bool.</returns>
        internal bool Tool_GeneralOfficeFile(Dictionary<string, string> dics)
        {
            try
            {
                #region 一般文档
                // Every Office seal uses a fixed size of 150 by 150; only the page and offsets
                // vary from file to file.
                int width = 150;
                int height = 150;
                int doneCount = 0;
                int totalCount = dics.Count;
                int nPage = 0;
                int fx = -1;
                int fy = -1;
                // An empty map returns false, so success always needs at least one sealed file.
                if (dics.Count <= 0)
                {
                    return false;
                }
                int index = 0;
                foreach (KeyValuePair<string, string> item in dics)
                {
                    index++;
                    nPage = 0;
                    fx = -1;
                    fy = -1;
                    // Keys use the "page|x|y|path" layout built by Tool_GetOfficeDigestByPos; for
                    // example "2|100|300|C:\a.docx" gives page 2, x 100, y 300 and that path. A
                    // bare path key, which the digest step emits when no digest was produced, has
                    // no field 3, so this indexing throws and the outer catch turns the whole call
                    // into false.
                    string sSourceFile = item.Key.Split('|')[3];
                    // Page and offsets are reset above and read from each entry's own key, so
                    // every file is sealed at its own page and position.
                    if (nPage == 0)
                    {
                        nPage = Convert.ToInt32(item.Key.Split('|')[0]);
                    }
                    if (fx == -1)
                    {
                        fx = Convert.ToInt32(item.Key.Split('|')[1]);
                    }
                    if (fy == -1)
                    {
                        fy = Convert.ToInt32(item.Key.Split('|')[2]); ;
                    }

                    string seal = UTSealByApp.Seal;
                    string signret = item.Value;
                    // The entry's value is passed on as the signature result. SignOffice returns a
                    // map holding key 0 on success and an empty map otherwise.
                    Dictionary<int, object> dic = SignDet.SignOfficeDetach.SignOffice(sSourceFile, nPage, seal, fx, fy, width, height, signret);
                    if (dic.Count > 0)
                    {
                        foreach (var item2 in dic)
                        {
                            if (item2.Key == 0)
                            {
                                doneCount++;
                            }
                        }
                    }
                    else
                    {
                        // The first failing file stops the loop and returns false; files already
                        // sealed stay sealed, and no further progress is reported.
                        return false;
                    }

                    try
                    {
                        // index counts from 1, so for three files the callback sees (1,3), (2,3)
                        // and then (3,3).
                        _general(index, dics.Count);
                    }
                    catch (Exception)
                    {
                         
                    }
                }
                // True only when every file produced a key-0 entry; for example, 3 files with 2
                // successes returns false.
                if (doneCount != 0 && doneCount == totalCount)
                {
                    return true;
                }
                #endregion
            }
            catch (Exception e)
            {

                // Parse, file and signing exceptions all end here and yield false.
                Globals.logger.Error("进度" + e);
            }
            return false;
        }

        /// <summary>
        /// 通用PDF签章.
        /// </summary>
        /// <param name="dics">需要签章的PDF文档.</param>
        /// <returns>Bool.</returns>
        internal bool Tool_GeneralFile(Dictionary<string, string> dics)
        {
            try
            {

                #region 一般文档
                int doneCount = 0;
                int totalCount = dics.Count;
                if (dics.Count <= 0)
                {
                    return false;
                }
                int index = 0;
                foreach (KeyValuePair<string, string> item in dics)
                {
                    index++;
                    // PDF keys are plain file paths, unlike the Office layout; the value and the
                    // path are passed to SignStdSignature in that order.
                    string sSourceFile = item.Key;
                    Dictionary<int, object> dic = SignDet.SignPDFDetach.SignStdSignature(item.Value, sSourceFile);
                    if (dic.Count > 0)
                    {
                        foreach (var item2 in dic)
                        {
                            if (item2.Key == 0)
                            {
                                doneCount++;
                            }
                        }
                    }
                    else
                    {
                        // As with Office files, an empty result map stops at this file and returns
                        // false.
                        return false;
                    }

                    try
                    {
                        _general(index, dics.Count);
                    }
                    catch (Exception)
                    {
                    }
                }
                if (doneCount != 0 && doneCount == totalCount)
                {
                    return true;
                }
                #endregion
            }
            catch (Exception e)
            {
                Globals.logger.Error("进度" + e);
            }
            return false;
        }

        /// <summary>
        /// 获取PDF文档的摘要信息.
        /// </summary>
        /// <param name="AllFiles">需要签章的PDF文档的摘要.</param>
        /// <param name="sealInfo">关联印章信息.</param>
        /// <returns>返回n个PDF文档的摘要.</returns>
        internal Dictionary<string, string> Tool_GetPdfStdDigestByPositionAndKw(List<Dictionary<string, string>> AllFiles, byte[] sealInfo)
        {
            EveryToSigEntity enty = new EveryToSigEntity();
            Dictionary<string, string> retFilesAndMds = new Dictionary<string, string>();
            foreach (var item in AllFiles)
            {
                // Each input map is copied into a SortedList and converted to the entity that
                // carries the path, placement and signing texts.
                enty = Utils.UTCFn.ConvertToSig(new SortedList<string, string>(item));
                string md = string.Empty;
                // A non-empty keyword selects placement by keyword with X/Y offsets; otherwise the
                // explicit page and X/Y position are used. There is no catch here, so a missing
                // file makes File.ReadAllBytes throw out of this method.
                if (!string.IsNullOrEmpty(enty.KeyWord))
                {
                    md = SignDet.SignPDFDetach.GetPdfStdDigestByKw(File.ReadAllBytes(enty.PdfOrOffpath), sealInfo, enty.KeyWord, enty.XDev, enty.YDev, enty.SignReason, enty.SignLocation);
                }
                else
                {
                    md = SignDet.SignPDFDetach.GetPdfStdDigestByPosition(File.ReadAllBytes(enty.PdfOrOffpath), sealInfo, enty.PageNo, enty.XPos, enty.YPos, enty.SignReason, enty.SignLocation);
                }
                // A digest counts only if it contains "|". Anything else is stored as an empty
                // string, so the caller can tell which files failed. A repeated path makes Add
                // throw.
                if (md.Contains("|"))
                {
                    retFilesAndMds.Add(enty.PdfOrOffpath, md);
                }
                else
                {
                    retFilesAndMds.Add(enty.PdfOrOffpath, "");
                }
            }
            return retFilesAndMds;
        }

        /// <summary>
        /// 获取Office文档的摘要信息.
        /// </summary>
        /// <param name="pdfstreams">输入的n个Office的文档的路径.</param>
        /// <param name="pageNo">页码-骑缝.</param>
        /// <param name="x">X.</param>
        /// <param name="y">y.</param>
        /// <returns>输出n个Office对应的摘要.</returns>
        internal static Dictionary<string, string> Tool_GetOfficeDigestByPos(List<string> pdfstreams, int pageNo, int x, int y)
        {
            Dictionary<string, string> retFilesAndMds = new Dictionary<string, string>();
            foreach (var item in pdfstreams)
            {
                string md = SignDet.SignOfficeDetach.GetOfficeDigest(item);
                if (!string.IsNullOrEmpty(md))
                {
                    // A successful entry is keyed "page|x|y|path" so that Tool_GeneralOfficeFile
                    // can recover the placement, and its value gets a "||" prefix. For example,
                    // page 1, x 50, y 80 and a.docx give the key "1|50|80|a.docx". All files share
                    // the one page and position passed in.
                    retFilesAndMds.Add(pageNo.ToString() + '|' + x.ToString() + '|' + y.ToString() + '|' + item, ("||" + md));
                }
                else
                {
                    // A failure uses the bare path as key with an empty value, a key that does not
                    // split into four fields.
                    retFilesAndMds.Add(item, "");
                }
            }
            return retFilesAndMds;
        }

        /// <summary>
        /// 获取office文档的摘要信息and job.
        /// </summary>
        /// <param name="allFiles">需要签章的PDF文档的摘要.</param>
        /// <returns>返回n个PDF文档的摘要.</returns>
        internal Dictionary<string, string> Tool_GetOfficeDigestByPos(List<Dictionary<string, string>> allFiles)
        {
            Dictionary<string, string> retFilesAndMds = new Dictionary<string, string>();
            foreach (var item in allFiles)
            {
                // Add throws if two entries produce the same key, whether that is a bare path or a
                // full page|x|y|path key.
                EveryToSigEntity enty = Utils.UTCFn.ConvertToSig(new SortedList<string, string>(item));
                string md = SignDet.SignOfficeDetach.GetOfficeDigest(enty.PdfOrOffpath);
                if (!string.IsNullOrEmpty(md))
                {
                    // Same "page|x|y|path" key and "||" prefix as the static overload, with
                    // placement taken from each file's own entry. The float coordinates are
                    // rounded to whole numbers so Convert.ToInt32 can parse them back.
                    retFilesAndMds.Add(enty.PageNo.ToString() + '|' + Convert.ToInt32(enty.XPos).ToString() + '|' + Convert.ToInt32(enty.YPos).ToString() + '|' + enty.PdfOrOffpath, ("||" + md));
                }
                else
                {
                    retFilesAndMds.Add(enty.PdfOrOffpath, "");
                }
            }
            return retFilesAndMds;
        }




    }
}
