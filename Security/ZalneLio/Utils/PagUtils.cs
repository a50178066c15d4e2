/*
 * Runs the WebSocket signing exchange. A digest request hashes files and swaps each file key for a
 * random UUID. The client signs those hashes. The returned signatures are mapped back to files and
 * merged into signed PDF or Office files. Each request method reads the incoming UEntitys body and
 * answers with a JSON envelope from EntityPackage, whose msgType tells the client the outcome.
 * DigestList_Slip hands back, through an out parameter, the UUID-to-file map that the caller must
 * keep and pass to the later merge call, where DigestList_Comp reverses it. Merge outcomes are
 * also stored in the shared WS_Login.AllResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using UTCCrypt.BLL;
using privedor;
using System.IO;
using Pridevio.Entities;
using Pridevio.Cores;
using Pridevio.Utils;
using System.Windows.Forms;
using ZalneLio.FormList;
using ZalneLio.SignDet;

namespace ZalneLio.Utils
{
    class PagUtils
    {
        #region WEBSOCKET 相关
        /// <summary>
        /// 处理合成文件
        /// </summary>
        /// <param name="wc"></param>
        /// <param name="tity"></param>
        /// <param name="endname"></param>
        /// <param name="encbase64"></param>
        /// <param name="relates"></param>
        /// <param name="relatesout"></param>
        /// <returns></returns>
        public static string WS_GeneralSignFile(WS_Login wc, UEntitys tity, string endname, string encbase64, SortedList<string, string> relates, out SortedList<string, string> relatesout)
        {
            // msg stays empty when the body is empty, so the caller then gets an empty string and
            // WS_Login.AllResult is left untouched.
            string msg = "";

            #region 收到签名值，合成文件
            Console.WriteLine("收到了hash签名值，合成文件");
            relatesout = new SortedList<string, string>();
            try
            {
                string signeddata = tity.body.ToString();
                if (!string.IsNullOrEmpty(signeddata))
                {
                    // WS_SIG.MainCert must already be set by the time this runs; without it the
                    // reply is a fail envelope and no merging is tried.
                    if (WS_SIG.MainCert != null)
                    {
                        // The body is a JSON map from the UUIDs issued by DigestList_Slip to
                        // signature values. DigestList_Comp turns it back into file key to
                        // signature through relates, dropping any UUID that relates does not hold.
                        SortedList<string, string> signlist = JsonUtil.Deserialize<SortedList<string, string>>(signeddata);
                        SortedList<string, string> finallist = PagUtils.DigestList_Comp(relates, signlist);
                        // An empty result means no returned UUID matched a known file, so there is
                        // nothing to merge.
                        if (finallist.Count <= 0)
                        {
                            msg = PagUtils.EntityPackage("sign fail", tity.msgFrom, "fail");
                        }
                        else
                        {
                            // GeneralFiles gets the recovered map, endname, the shared certificate
                            // and encbase64. A Code other than "0" is answered with "sign fail".
                            ERet back = AtachAPI.GeneralFiles(new Dictionary<string, string>(finallist), endname, WS_SIG.MainCert, encbase64);
                            if (back.Code == "0")
                            {
                                // Read after GeneralFiles has run: entries left in
                                // AtachAPI.dicSignOneStatic mean some files need another signing
                                // round.
                                bool Is_Repair = AtachAPI.dicSignOneStatic.Count > 0;
                                if (back.Result != null && back.Result.ToString() == "Success")
                                {
                                    msg = PagUtils.EntityPackage("sign success", tity.msgFrom, "success");
                                }
                                else if (Is_Repair)
                                {
                                    // For that round the remaining files are hashed again and
                                    // given fresh UUIDs. relatesout carries the new UUID-to-file
                                    // map, which the caller must pass as relates on the next call.
                                    // The "hash" reply sends the masked hashes back to the client.
                                    SortedList<string, string> fileAfterSplit = AtachAPI.GetFileHash(AtachAPI.dicSignOneStatic);
                                    if (fileAfterSplit.Count > 0)
                                    {
                                        SortedList<string, string> outrelate = new SortedList<string, string>();
                                        SortedList<string, string> split = PagUtils.DigestList_Slip(fileAfterSplit, out outrelate);
                                        relatesout = outrelate;
                                        msg = PagUtils.EntityPackage(JsonUtil.Serialize(split), tity.msgFrom, "hash");
                                    }
                                    else
                                    {
                                        msg = PagUtils.EntityPackage("", tity.msgFrom, "digest");
                                    }
                                }
                            }
                            else
                            {
                                msg = PagUtils.EntityPackage("sign fail", tity.msgFrom, "fail");

                            }
                        }
                        // Only outcomes reached with a certificate are recorded in the shared
                        // result; a missing certificate or an exception is only returned.
                        WS_Login.AllResult = msg;
                    }
                    else
                    {
                        msg = PagUtils.EntityPackage("证书为空", tity.msgFrom, "fail");
                    }
                }
            }
            catch (Exception e)
            {
                msg = PagUtils.EntityPackage(e.Message, tity.msgFrom, "fail");
            }
            #endregion
            return msg;
        }


        /// <summary>
        /// 处理获得pdf文本摘要值
        /// </summary>
        /// <param name="cert"></param>
        /// <param name="pdfstreams"></param>
        /// <param name="tity"></param>
        /// <param name="relates"></param>
        /// <returns></returns>
        public static string WS_GetFileDigestSign(string cert,List<string> pdfstreams, UEntitys tity, out SortedList<string, string> relates)
        {
            // relates is assigned first, so the out value is an empty list when hashing throws or
            // finds nothing.
            relates = new SortedList<string, string>();
            string msg = "";
            #region   获得摘要
            try
            {
                SortedList<string, string> fileAfterSplit = new SortedList<string, string>();
                fileAfterSplit = AtachAPI.GetFileHash(pdfstreams);
                if (fileAfterSplit.Count > 0)
                {
                    SortedList<string, string> outrelate = new SortedList<string, string>();
                    SortedList<string, string> split = PagUtils.DigestList_Slip(fileAfterSplit, out outrelate);
                    relates = outrelate;
                    // Here the masked hashes are wrapped under a "hash" key, unlike the "odigest"
                    // reply, which sends the UUID map directly.
                    msg = PagUtils.EntityPackage(JsonUtil.Serialize(new SortedList<string, SortedList<string, string>> { { "hash", split } }), tity.msgFrom, "getdigest");
                }
                else
                {
                    msg = PagUtils.EntityPackage("", tity.msgFrom, "digest");
                }
            }
            catch (Exception e)
            {
                msg = PagUtils.EntityPackage(e.Message, tity.msgFrom, "fail");
            }
            #endregion
            return msg;
        }

        /// <summary>
        /// 处理获得office摘要值
        /// </summary>
        /// <param name="tity"></param>
        /// <param name="pdfstreams"></param>
        /// <returns></returns>
        public static string WS_GetOfficesDigest(UEntitys tity, List<string> pdfstreams, int pageNo, float x, float y, string strReason, string strLocation, out SortedList<string, string> relates)
        {
            string msg = string.Empty;
            relates = new SortedList<string, string>();
            Console.WriteLine("开始生产摘要");
            try
            {
                // Convert.ToInt32 rounds the coordinates to the nearest integer, with halves going
                // to the even neighbour, so 2.5 becomes 2 and 3.5 becomes 4.
                Dictionary<string, string> response = DetchAPI.Tool_GetOfficeDigestByPos(pdfstreams, pageNo, Convert.ToInt32(x), Convert.ToInt32(y));
                if (response != null && response.Count > 0)
                {
                    SortedList<string, string> outrelate = new SortedList<string, string>();
                    // Office digests get the same UUID masking as PDF hashes. A null or empty
                    // response still answers "odigest", but with an empty body.
                    SortedList<string, string> split = PagUtils.DigestList_Slip(new SortedList<string, string>(response), out outrelate);
                    relates = outrelate;
                    msg = PagUtils.EntityPackage(JsonUtil.Serialize(split), tity.msgFrom, "odigest");
                }
                else
                {
                    msg = PagUtils.EntityPackage("", tity.msgFrom, "odigest");
                }
            }
            catch (Exception e)
            {
                msg = PagUtils.EntityPackage(e.Message, tity.msgFrom, "fail");
            }
            return msg;
        }

        /// <summary>
        /// 处理合成pdf或者office文件
        /// </summary>
        /// <param name="tity"></param>
        /// <param name="relates"></param>
        /// <returns></returns>
        public static string WS_GeneralPDFOrOffice(UEntitys tity, SortedList<string, string> relates)
        {
            string msg = string.Empty;
            try
            {
                Console.WriteLine("开始合成文件");
                string signeddata = tity.body.ToString();
                if (string.IsNullOrEmpty(signeddata))
                {
                    msg = PagUtils.EntityPackage("empty signdatas", tity.msgFrom, "fail");
                }
                else
                {
                    // The body must be the JSON UUID-to-signature map, and relates must be the map
                    // returned by the digest call that issued those UUIDs.
                    SortedList<string, string> signlist = JsonUtil.Deserialize<SortedList<string, string>>(signeddata);
                    SortedList<string, string> finallist = PagUtils.DigestList_Comp(relates, signlist);
                    if (finallist.Count < 0)
                    {
                        msg = PagUtils.EntityPackage("empty files", tity.msgFrom, "fail");
                    }
                    Dictionary<string, string> dicpdf = new Dictionary<string, string>();
                    Dictionary<string, string> dicofc = new Dictionary<string, string>();
                    // UTCFn.SplitDictionaryTo divides the recovered file-to-signature map into PDF
                    // and Office entries, so each goes to its own merge tool.
                    UTCFn.SplitDictionaryTo(new Dictionary<string, string>(finallist), out dicpdf, out dicofc);

                    DetchAPI det = new DetchAPI(FormList.QR_Sign.wc_DownloadProgressChanged);
                    // pdfOk carries a PDF failure into the Office branch, because each later
                    // branch overwrites msg. With both kinds present, the final reply is only a
                    // success when both merges succeed.
                    bool pdfOk = true;
                    if (dicpdf.Count <= 0 && dicofc.Count <= 0)
                    {
                        // Nothing returns here; with both dictionaries empty neither later branch
                        // runs, so this message is the one returned.
                        msg = PagUtils.EntityPackage("no files to be sign", tity.msgFrom, "fail");
                    }
                    if (dicpdf.Count > 0)
                    {
                        if (det.Tool_GeneralFile(dicpdf))  //合成文件
                        {
                            msg = PagUtils.EntityPackage("sign success", tity.msgFrom, "getsealdatasuccess");
                        }
                        else
                        {
                            pdfOk = false;
                            msg = PagUtils.EntityPackage("sign fail", tity.msgFrom, "fail");
                        }
                    }
                    if (dicofc.Count > 0)
                    {
                        // Tool_GeneralOfficeFile is evaluated before pdfOk, so Office files are
                        // still merged after a PDF failure, yet the reply is then "fail".
                        if (det.Tool_GeneralOfficeFile(dicofc) && pdfOk)
                        {
                            msg = PagUtils.EntityPackage("sign success", tity.msgFrom, "getsealdatasuccess");
                        }
                        else
                        {
                            msg = PagUtils.EntityPackage("sign fail", tity.msgFrom, "fail");
                        }
                    }
                }
                // The reply is wrapped in a Return with Code "0" whatever its msgType, so readers
                // of AllResult must look inside Result for the outcome; the catch path leaves
                // AllResult unchanged.
                WS_Login.AllResult = JsonUtil.Serialize(new Return() { Code = "0", Result = msg });
            }
            catch (Exception e)
            {
                msg = PagUtils.EntityPackage(e.Message, tity.msgFrom, "fail");
            }

            return msg;
        }
        #endregion


        /// <summary>
        /// 获得印章
        /// </summary>
        /// <param name="tity"></param>
        /// <returns></returns>
        public static string WS_GetSealinfo(UEntitys tity)
        {
            string keyid = string.Empty;
            Console.WriteLine("开始获取印章");
            // Replies at once with an empty "getsealinfo" envelope; no seal lookup happens here.
            return PagUtils.EntityPackage("", tity.msgFrom, "getsealinfo");
        }

        /// <summary>
        /// 获得证书
        /// </summary>
        /// <param name="tity"></param>
        /// <returns></returns>
        public static string WS_GetCertinfo(UEntitys tity)
        {
            string keyid = string.Empty;
            Console.WriteLine("开始获取证书");
            // Replies at once with an empty "getdn" envelope; no certificate lookup happens here.
            return PagUtils.EntityPackage("", tity.msgFrom, "getdn");
        }
        /// <summary>
        /// 获得PDF摘要
        /// </summary>
        /// <param name="tity"></param>
        /// <param name="AllFiles"></param>
        /// <param name="relates"></param>
        /// <returns></returns>
        public static string WS_GetPDFAndOfficeDigest(UEntitys tity, List<SortedList<string, string>> AllFiles, out SortedList<string, string> relates)
        {
            string outstr = string.Empty;
            relates = new SortedList<string, string>();  //原始 与分割文件Key值
            Console.WriteLine("开始生产摘要");


            #region 获得摘要
            // The body here is the base64 certificate. An empty body skips all work and returns an
            // empty string with empty relates.
            string certBase64 = tity.body.ToString();


            if (!string.IsNullOrEmpty(certBase64))
            {
                try
                {
                    // Invalid base64 throws a FormatException, which becomes a "fail" reply below.
                    // The text is kept in UTSealByApp.Seal before any digest work starts.
                    byte[] cert = Convert.FromBase64String(certBase64);
                    UTSealByApp.Seal = certBase64;
                    List<Dictionary<string, string>> pdfStdFiles = new List<Dictionary<string, string>>();
                    List<Dictionary<string, string>> officeFiles = new List<Dictionary<string, string>>();
                    // UTCFn.SplitListTo sorts the file descriptions into standard-PDF and Office
                    // lists.
                    UTCFn.SplitListTo(AllFiles, out pdfStdFiles, out officeFiles);

                    if (pdfStdFiles.Count <= 0 && officeFiles.Count <= 0)
                    {
                        return PagUtils.EntityPackage("no files to be sign", tity.msgFrom, "fail");
                    }
                    Dictionary<string, string> response = new Dictionary<string, string>();
                    SortedList<string, SortedList<string, string>> hash = new SortedList<string, SortedList<string, string>>();
                    SortedList<string, string> split = new SortedList<string, string>();

                    DetchAPI det = new DetchAPI();
                    if (pdfStdFiles.Count > 0)
                    {
                        // PDF digests use the decoded certificate bytes. An empty result returns
                        // at once with an empty "getsealdata" body, so Office files are then not
                        // hashed.
                        response = det.Tool_GetPdfStdDigestByPositionAndKw(pdfStdFiles, cert);
                        if (response != null && response.Count > 0)
                        {
                            SortedList<string, string> outrelate = new SortedList<string, string>();
                            SortedList<string, string> _split = PagUtils.DigestList_Slip(new SortedList<string, string>(response), out outrelate);
                            relates = outrelate;
                            split = _split;
                        }
                        else
                        {
                            return PagUtils.EntityPackage("", tity.msgFrom, "getsealdata");
                        }
                    }
                    if (officeFiles.Count > 0)
                    {
                        response = det.Tool_GetOfficeDigestByPos(officeFiles);
                        if (response != null && response.Count > 0)
                        {
                            SortedList<string, string> outrelate = new SortedList<string, string>();
                            SortedList<string, string> _split = PagUtils.DigestList_Slip(new SortedList<string, string>(response), out outrelate);
                            // Office results are combined with the PDF ones through
                            // UTCFn.MergeDictionary, so relates and the reply cover both kinds of
                            // file.
                            relates = UTCFn.MergeDictionary(relates, outrelate);
                            split = UTCFn.MergeDictionary(split, _split);
                        }
                        else
                        {
                            return PagUtils.EntityPackage("", tity.msgFrom, "odigest");
                        }
                    }
                    // The client receives every masked hash under the "dig" key.
                    hash.Add("dig", split);
                    outstr = PagUtils.EntityPackage(JsonUtil.Serialize(hash), tity.msgFrom, "getsealdata");
                }
                catch (Exception e)
                {
                    outstr = PagUtils.EntityPackage(e.Message, tity.msgFrom, "fail");
                }
            }
            #endregion



            return outstr;
        }

        /// <summary>
        /// PRIDEVIOEntity to Json
        /// </summary>
        /// <param name="body"></param>
        /// <param name="msgTo"></param>
        /// <param name="msgType"></param>
        /// <returns></returns>
        public static string EntityPackage(string body, string msgTo, string msgType)
        {
            // Every reply uses this envelope: version "10", the current Unix time as tsp, and
            // body, msgTo and msgType as given. Callers pass the request's msgFrom as msgTo, so
            // the answer goes back to its sender.
            return JsonUtil.Serialize(new UEntitys
            {
                ver = "10",
                tsp = DateUtil.GetUnixTime().ToString(),
                body = body, msgTo = msgTo, msgType = msgType
            });
        }

        /// <summary>
        /// For example ["a","b"] gives "a,b", and an empty list gives an empty string.
        /// </summary>
        public static string ConvertListToStr(List<string> list)
        {
            return string.Join(",", list.ToArray());
        }

        public static bool IsPDF(string path)
        {
            // ToLower makes the test case-insensitive, so "Doc.PDF" counts; only the end of the
            // path is checked.
            if (path.ToLower().EndsWith(".pdf"))
            {
                return true;
            }
            return false;
        }

        public static bool IsOffice(string path)
        {
            // Only .doc, .docx, .xls and .xlsx count; any other extension returns false.
            if (path.ToLower().EndsWith(".docx") || path.ToLower().EndsWith(".doc") || path.ToLower().EndsWith(".xlsx") || path.ToLower().EndsWith(".xls"))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// 转成 随机 UID -》Hash
        /// </summary>
        /// <param name="dics"></param>
        /// <param name="outrelate"></param>
        /// <returns></returns>
        public static SortedList<string, string> DigestList_Slip(SortedList<string, string> dics, out SortedList<string, string> outrelate)
        {
            SortedList<string, string> outdic = new SortedList<string, string>();
            SortedList<string, string> fileAfterSplit = new SortedList<string, string>(dics);
            outrelate = new SortedList<string, string>();
            // Example: {"a.pdf":"H1","b.pdf":"H2"} gives {u1:"H1",u2:"H2"} and outrelate
            // {u1:"a.pdf",u2:"b.pdf"}. Only the UUIDs reach the client, and outrelate alone links
            // them back to files. Add throws if a UUID repeats.
            foreach (KeyValuePair<string, string> kp in fileAfterSplit)
            {
                string uuidstr = Pridevio.Utils.PRIDEVIOFn.NewUuidString();
                outdic.Add(uuidstr, kp.Value);
                outrelate.Add(uuidstr, kp.Key);
            }
            return outdic;
        }

        public static bool CheckFilesIsCorrect(List<SortedList<string, string>> lists)
        {
            foreach (SortedList<string, string> list in lists)
            {
                // Each entry is converted with UTCFn.ConvertToSig to get the path of the file it
                // describes.
                EveryToSigEntity objs = UTCFn.ConvertToSig(new SortedList<string, string>(list));
                FileInfo fileinfo = new FileInfo(objs.PdfOrOffpath);
                // A missing or zero-length file fails the whole set at the first such entry; an
                // empty lists argument returns true.
                if (!fileinfo.Exists || fileinfo.Length <= 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 获得重新排列的Relates
        /// </summary>
        /// <param name="outrelate"></param>
        /// <param name="splits"></param>
        /// <returns></returns>
        public static SortedList<string, string> DigestList_Comp(SortedList<string, string> outrelate, SortedList<string, string> splits)
        {
            SortedList<string, string> outdic = new SortedList<string, string>();
            // Example: outrelate {u1:"a.pdf"} with splits {u1:"S1",u9:"S9"} gives {"a.pdf":"S1"};
            // u9 is unknown and dropped. The output is keyed and sorted by the original file key.
            foreach (KeyValuePair<string, string> kp in splits)
            {
                if (outrelate.ContainsKey(kp.Key))
                {
                    string reunids = string.Empty;
                    // ContainsKey was checked just above, so TryGetValue always finds the key
                    // here.
                    outrelate.TryGetValue(kp.Key, out reunids);
                    outdic.Add(reunids, kp.Value);
                }
            }
            return outdic;
        }
    }
}
