/*
 * Runs a two-round signing exchange for PDF and Office files. In the first round, a method hashes
 * or digests local files and swaps each file key for a fresh UUID. It returns the UUID-to-digest
 * map as a JSON message and hands back the UUID-to-path map through an out parameter. In the
 * second round, a method receives signed values keyed by those UUIDs, maps them back to paths with
 * DigestList_Comp, and has the signing library compose the signed files. The caller must keep the
 * relates map from the first call and pass it into the second. State is shared through statics:
 * WS_SIG.MainCert links WS_GetFileDigestSign to WS_GeneralSignFile, and both compose methods write
 * their reply into WS_Login.AllResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZalneLio.FormList;
using ZalneLio.SignDet;
using Pridevio.Utils;
using System.IO;
using ZalneLio.Utils.Entitys;

namespace ZalneLio.Utils.Entitys
{
    /// <summary>
    /// Stateless helpers apart from the statics they read and write (WS_SIG.MainCert,
    /// WS_Login.AllResult, UTSealByApp.Seal). Each WS_ method catches exceptions and returns the
    /// message text inside a fail-type envelope instead of throwing.
    /// </summary>
    class PagUtils
    {
        /// <summary>
        /// 合成文件并验签并生成最终结果给客户单
        /// </summary>
        /// <returns></returns>
        public static string WS_GeneralSignFile(WS_Login wc,UEntitys tity, string endname,string encbase64,
            SortedList<string, string> relates, out SortedList<string, string> relatesout)
        {
            // Second round of the certificate flow. The signed values from tity.body are mapped
            // back to paths and passed to GeneralFiles together with the certificate stored by
            // WS_GetFileDigestSign. If the library does not report Success but still holds pending
            // entries, those entries are hashed again and a new hash round is returned, with its
            // UUID map in relatesout.
            string result = "";
            Console.WriteLine("收到了hash签名值，合成文件");
            // The out map is assigned first so that every path except the re-hash branch leaves it
            // empty rather than unassigned.
            relatesout = new SortedList<string, string>();
            try
            {
                string body = tity.body;
                // An empty body skips everything, so the method returns an empty string and leaves
                // WS_Login.AllResult unchanged.
                if (!string.IsNullOrEmpty(body))
                {
                    // MainCert is only filled by WS_GetFileDigestSign, so calling this first
                    // yields the certificate-empty fail reply.
                    if (WS_SIG.MainCert != null)
                    {
                        //uuid,hash
                        SortedList<string, string> signdata = JsonUtil.Deserialize< SortedList<string, string>>(body);  
                        // Example: relates {"u1":"C:\a.pdf"} and body {"u1":"SIG","u9":"X"} give
                        // comp {"C:\a.pdf":"SIG"}. The unknown UUID u9 is dropped.
                        SortedList<string, string> comp = DigestList_Comp(relates, signdata);
                        if(comp.Count<=0)
                        {
                            // No UUID from the reply matched this session's map, so there is
                            // nothing to compose.
                            result = EntityPackage("sign fail", tity.msgFrom, UTPEConst.Fail);
                        }
                        else
                        {
                            var detch = UTCCrypt.BLL.AtachAPI.GeneralFiles(new Dictionary<string,string>(comp), endname,  WS_SIG.MainCert, encbase64);
                            if (detch.Code == "0")
                            {
                                // This is read right after GeneralFiles. When it holds entries and
                                // the result is not Success, the exchange continues with another
                                // hash round instead of ending.
                                var detc = UTCCrypt.BLL.AtachAPI.dicSignOneStatic.Count > 0;
                                if (detch.Result != null && detch.Result.ToString()=="Success")
                                {
                                    result = EntityPackage("sign success", tity.msgFrom, UTPEConst.Success);
                                }
                                else if (detc)
                                {
                                    SortedList<string, string> reshash = UTCCrypt.BLL.AtachAPI.GetFileHash(UTCCrypt.BLL.AtachAPI.dicSignOneStatic);
                                    if (reshash.Count > 0)
                                    {
                                        SortedList<string, string> re = new SortedList<string, string>();
                                        // The next round gets brand-new UUIDs, so the caller must
                                        // replace its stored map with relatesout; the UUIDs from
                                        // the previous round no longer match.
                                        SortedList<string, string> digs = DigestList_Slip(reshash,out re);
                                        relatesout = re;
                                        result = EntityPackage(JsonUtil.Serialize(digs), tity.msgFrom, UTPEConst.HashType);
                                    }
                                    else
                                    {
                                        result = EntityPackage("", tity.msgFrom, UTPEConst.DigType);
                                    }

                                }
                            }
                            else
                            {
                                result = EntityPackage("sign fail", tity.msgFrom, "fail");
                            }
                        }
                        // This is reached whenever a certificate was present, including after the
                        // fail and hash-round replies.
                        WS_Login.AllResult = result;
                    }
                    else
                    {
                        result = EntityPackage("证书为空", tity.msgFrom, UTPEConst.Fail);
                    }
                }
            }
            catch (Exception ex)
            {
                result = EntityPackage(ex.Message, tity.msgFrom, UTPEConst.Fail);
            }
            return result;
        }


         /// <summary>
         /// First round of the certificate flow. It stores the decoded certificate for
         /// WS_GeneralSignFile, hashes the given streams through GetFileHash, and returns
         /// UUID-keyed hashes with msgType "hash". The UUID-to-key map comes back through relates.
         /// </summary>
         public static string WS_GetFileDigestSign(string cert,List<string> pdfstreams,UEntitys tity, out SortedList<string, string> relates)
        {
            relates = new SortedList<string, string>();
            string result = "";            
            try
            {
                // Invalid base64 throws FormatException before the assignment, so the previously
                // stored certificate stays in place and the catch returns a fail message.
                WS_SIG.MainCert = Convert.FromBase64String(cert);
                SortedList<string, string> reshash = new SortedList<string, string>(); 
                   reshash = UTCCrypt.BLL.AtachAPI.GetFileHash(pdfstreams);
                   if (reshash.Count > 0)
                    {
                        SortedList<string, string> re = new SortedList<string, string>();
                        SortedList<string, string> digs = DigestList_Slip(reshash, out re);
                    relates = re;
                    result = EntityPackage(JsonUtil.Serialize(digs), tity.msgFrom, UTPEConst.HashType);
                    }
                    else
                    {
                        // No hashes produced gives an empty body with the digest type, not a fail
                        // reply.
                        result = EntityPackage("", tity.msgFrom, UTPEConst.DigType);
                    }
                
            }
            catch (Exception ex)
            {
                result = EntityPackage(ex.Message, tity.msgFrom, UTPEConst.Fail);
            }
            return result;
        }

        /// <summary>
        /// 获取office文件摘要
        /// </summary>
        /// <returns></returns>
        public static string WS_GetOfficesDigest(UEntitys tity, List<string> pdfstreams, int pageNo, float x, float y, string strReason, string strLocation, out SortedList<string, string> relates)
        {
            // Digests Office files at a single page position. The UUID-keyed digests are returned
            // with msgType "odigest", and the UUID-to-key map comes back through relates.
            string result = string.Empty;
            relates = new SortedList<string, string>();
            Console.WriteLine("开始生产摘要");
            try
            {
                // Convert.ToInt32 rounds to the nearest integer with ties going to even. For
                // example, x = 12.5 becomes 12 and x = 13.5 becomes 14, so fractional positions do
                // not truncate.
                Dictionary<string, string> digs = DetchAPI.Tool_GetOfficeDigestByPos(pdfstreams, pageNo, Convert.ToInt32(x), Convert.ToInt32(y));
                if (digs != null && digs.Count > 0)
                {
                    SortedList<string, string> re = new SortedList<string, string>();
                    SortedList<string, string> digsort = DigestList_Slip(new SortedList<string, string>(digs),out re);
                    relates = re;
                    result = EntityPackage(JsonUtil.Serialize(digsort), tity.msgFrom, UTPEConst.OfficeDigType);
                }
                else
                {
                    // An empty digest set still replies with the odigest type and an empty body
                    // rather than fail.
                    result = EntityPackage("", tity.msgFrom, UTPEConst.OfficeDigType);
                }
            }
            catch (Exception ex)
            {
                result = EntityPackage(ex.Message, tity.msgFrom, UTPEConst.Fail);
            }
            return result;
        }

        /// <summary>
        /// 通用
        /// </summary>
        /// <returns></returns>
        public static string WS_GeneralPDFOrOffice(UEntitys tity, SortedList<string, string> relates)
        {
            // Second round of the seal/digest flow. Signed values keyed by UUID are mapped back to
            // paths, split by file extension, and composed through DetchAPI, PDFs first and then
            // Office files. The last assignment to result is what gets returned.
            string result = string.Empty;
            try
            {
                Console.WriteLine("开始合成文件");

                string body = tity.body;
                if (string.IsNullOrEmpty(body))
                {
                    result = EntityPackage("empty signdatas", tity.msgFrom, UTPEConst.Fail);
                }
                else
                {
                    SortedList<string, string> signdata = JsonUtil.Deserialize<SortedList<string, string>>(body);  //每个文件的hash值
                    SortedList<string, string> comp = DigestList_Comp(relates, signdata);
                    if (comp.Count < 0)
                    {
                        result = EntityPackage("empty files", tity.msgFrom, UTPEConst.Fail);
                    }

                    Dictionary<string, string> pdfs = new Dictionary<string, string>();
                    Dictionary<string, string> offices = new Dictionary<string, string>();
                    // The keys of comp are paths from relates, so each file's group is decided by
                    // its extension. Paths that are neither PDF nor Office are left out of both
                    // groups.
                    UTCFn.SplitDictionaryTo(new Dictionary<string, string>(comp), out pdfs, out offices);
                    DetchAPI dea = new DetchAPI(QR_Sign.wc_DownloadProgressChanged);
                    if (pdfs.Count <= 0 && offices.Count <= 0)
                    {
                        result = EntityPackage("no files to be sign", tity.msgFrom, UTPEConst.Fail);
                    }
                    // Starts as true so that an Office-only batch is judged by the Office result
                    // alone.
                    bool pdfok = true;
                    if (pdfs.Count > 0)
                    {
                        pdfok = dea.Tool_GeneralFile(pdfs);
                        if (pdfok)
                        {
                            result = EntityPackage("sign success", tity.msgFrom, UTPEConst.Success);
                        }
                        else
                        {
                            result = EntityPackage("sign fail", tity.msgFrom, UTPEConst.Fail);
                        }
                    }
                    // When both groups exist, success is reported only if both succeed.
                    if (offices.Count > 0)
                    {
                        if (dea.Tool_GeneralOfficeFile(offices) && pdfok)
                        {
                            result = EntityPackage("sign success", tity.msgFrom, UTPEConst.Success);
                        }
                        else
                        {
                            result = EntityPackage("sign fail", tity.msgFrom, UTPEConst.Fail);
                        }
                    }
                }
                // The reply is stored wrapped in a Return with Code "0". If an exception is
                // thrown, AllResult is not updated.
                WS_Login.AllResult = JsonUtil.Serialize(new Return() { Code = "0", Result = result });
            }
            catch (Exception ex)
            {
                result = EntityPackage(ex.Message, tity.msgFrom, UTPEConst.Fail);
            }
            return result;
        }

        /// <summary>
        /// 合成后的pdf再次进行摆印章、摘要操作
        /// </summary>
        /// <param name="tity"></param>
        /// <returns></returns>
        public static string WS_GetPDFAndOfficeDigest(UEntitys tity, List<SortedList<string, string>> AllFiles,out SortedList<string,string> relates)
        {
            // Seal-placement digest round. The body is a base64 seal image, decoded to bytes and
            // also kept as a string in UTSealByApp.Seal. AllFiles is split into PDF and Office
            // entries, each group is digested and given UUIDs, and the two UUID maps are merged
            // into one reply and into relates. An empty body returns an empty string.
            string result = string.Empty;
            relates = new SortedList<string, string>();
            Console.WriteLine("开始生产摘要");
            string body = tity.body;
            if (!string.IsNullOrEmpty(body))
            {
                try
                {
                    // Decoding first makes a malformed seal fail with a FormatException reply
                    // before any file work starts.
                    byte[] detbts = Convert.FromBase64String(body);
                    UTSealByApp.Seal = body;
                    List<Dictionary<string, string>> pdfs = new List<Dictionary<string, string>>();
                    List<Dictionary<string, string>> offices = new List<Dictionary<string, string>>();
                    UTCFn.SplitListTo(AllFiles, out pdfs, out offices);
                    if (pdfs.Count <= 0 && offices.Count <= 0)
                    {
                        // This returns before any digest call when no entry has a PDF or Office
                        // extension.
                        return EntityPackage("no files to be sign", tity.msgFrom, UTPEConst.Fail);
                    }
                    Dictionary<string, string> digs = new Dictionary<string, string>();
                    SortedList<string, string> pdfdigsort = new SortedList<string, string>();
                    DetchAPI dea = new DetchAPI();
                    if (pdfs.Count > 0)
                    {
                        digs = dea.Tool_GetPdfStdDigestByPositionAndKw(pdfs, detbts);
                        if (digs != null && digs.Count > 0)
                        {
                            SortedList<string, string> re = new SortedList<string, string>();
                            SortedList<string, string> digsort = DigestList_Slip(new SortedList<string, string>(digs),out re);
                            relates = re;
                            pdfdigsort = digsort;
                        }
                        else
                        {
                            result = EntityPackage("", tity.msgFrom, UTPEConst.DigType);
                        }
                    }
                    SortedList<string, string> offdigsort = new SortedList<string, string>();
                    if (offices.Count > 0)
                    {
                        digs = dea.Tool_GetOfficeDigestByPos(offices);
                        if (digs != null && digs.Count > 0)
                        {
                            SortedList<string, string> re = new SortedList<string, string>();
                            SortedList<string, string> digsort = DigestList_Slip(new SortedList<string, string>(digs),out re);

                            // MergeDictionary keeps the first value when a key appears in both
                            // maps. Because the UUIDs are new, this is in effect a union of the
                            // PDF and Office maps.
                            relates = UTCFn.MergeDictionary(relates, re);


                            offdigsort = digsort;
                        }
                        else
                        {
                            result = EntityPackage("", tity.msgFrom, UTPEConst.OfficeDigType);
                        }
                    }
                    SortedList<string, string> addsort = UTCFn.MergeDictionary(pdfdigsort,offdigsort);
                    // This always replaces any empty-digest reply set above, so a group with no
                    // digests only shows up as missing entries, and the type is "digest" even for
                    // Office-only batches.
                    result = EntityPackage(JsonUtil.Serialize(addsort), tity.msgFrom, UTPEConst.DigType);
                }
                catch (Exception ex)
                {
                    result = EntityPackage(ex.Message, tity.msgFrom, UTPEConst.Fail);
                }
            }
            return result;
        }


        /// <summary>
        /// 打包模板
        /// </summary>
        /// <returns></returns>
        public static string EntityPackage(string  body, string msgTo, string msgType)
        {
            // Builds the reply envelope with ver "10", the current Unix time as text in tsp, and
            // msgFrom left unset. Every caller here passes the request's msgFrom as msgTo, so
            // replies go back to the sender.
            var result = JsonUtil.Serialize(new UEntitys()
            {
                ver = "10",
                tsp = DateUtil.GetUnixTime().ToString(),
                body = body,
                msgTo = msgTo,
                msgType = msgType
            });
            return result;
        }


        /// <summary>
        /// 将list转换为string，以逗号隔开
        /// </summary>
        public static string ConvertListToStr(List<string> list)
        {
            // Example: ["a","b"] gives "a,b", and an empty list gives "".
            string StrList = string.Join(",", list.ToArray());
            return StrList;
        }

        public static bool IsPDF(string path)
        {
            // The check is case-insensitive on the extension only: "X.PDF" is true and "x.pdf.bak"
            // is false. A null path throws.
            if (path.ToLower().EndsWith(".pdf"))
                return true;
            return false;
        }

        public static bool IsOffice(string path)
        {
            // Uses the same four extensions as UTCFn's split methods, so the two classifications
            // agree. The file contents are not examined.
            if (path.ToLower().EndsWith(".docx") ||
                path.ToLower().EndsWith(".doc") ||
                path.ToLower().EndsWith(".xlsx") ||
                path.ToLower().EndsWith(".xls"))
                return true;
            return false;
        }

        public static SortedList<string, string> DigestList_Slip(SortedList<string,string> dics,out SortedList<string, string> outrelate)
        {
            // Example: {"C:\a.pdf":"H1"} gives a returned map of {"u1":"H1"} and an outrelate of
            // {"u1":"C:\a.pdf"}. The returned map is ordered by UUID, not by path.
            SortedList<string, string> ret = new SortedList<string, string>();
            SortedList<string, string> newdic = new SortedList<string, string>(dics);
            outrelate = new SortedList<string, string>();
            foreach (KeyValuePair<string, string> dic in newdic)
            {
                // A new UUID on every call means the keys sent out in one round are only valid
                // with the outrelate produced in that same round.
                string guid = Pridevio.Utils.UTCFn.NewUuidString();
                ret.Add(guid, dic.Value);
                outrelate.Add(guid, dic.Key);
            }
            return ret;
        }

        //检测文件，看流在本地是否存在
        public static bool CheckFilesIsCorrect(List<SortedList<string, string>> lists)
        {
            // A missing or empty file gives false. An empty list gives true.
            foreach (SortedList<string, string> list in lists)
            {
                // The path is taken from the PdfOrOffpath field after the JSON round-trip in
                // ConvertToSig.
                EveryToSigEntity every = UTCFn.ConvertToSig(new SortedList<string, string>(list));
                string path = every.PdfOrOffpath;
                FileInfo file = new FileInfo(path);
                if (!file.Exists || file.Length <= 0)
                {
                    return false;
                }
            }
            return true;
        }

        public static SortedList<string, string> DigestList_Comp(SortedList<string, string> outrelate, SortedList<string, string> splits)
        {
            // Inverse of DigestList_Slip: for each UUID the outrelate knows, it records path to
            // signed value. Unknown UUIDs are skipped, so an empty result means that nothing
            // matched.
            SortedList<string, string> ret = new SortedList<string, string>();
            foreach (KeyValuePair<string, string> split in splits)
            {
                if (outrelate.ContainsKey(split.Key))
                {
                    string path = "";
                    outrelate.TryGetValue(split.Key, out path);
                    // Add throws ArgumentException if two UUIDs resolve to the same path, which
                    // the catch in the calling method turns into a fail reply.
                    ret.Add(path, split.Value);
                }
            }
            return ret;
        }
    }
}
