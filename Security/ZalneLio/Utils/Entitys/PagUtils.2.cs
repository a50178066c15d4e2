/*
 * Runs a two-round signing exchange with a client, using the JSON envelope built by EntityPackage.
 * The digest methods hash the files, and DigestList_Slip swaps each file key for a fresh UUID. The
 * client receives UUID→digest, while the caller keeps UUID→file key in the relates out parameter.
 * When the client answers with UUID→signature, the general methods pass those same relates to
 * DigestList_Comp to map the signatures back to files and embed them. WS_GetFileDigestSign must
 * run before WS_GeneralSignFile because it stores the certificate in WS_SIG.MainCert. Replies are
 * also published through the static WS_Login.AllResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;


using Pridevio.Utils;
using Pridevio.Security;
using ZalneLio.Router;
using ZalneLio.FormList;
using ZalneLio.SignDet;
using PRIDEVIOCrypt.BLL;

namespace ZalneLio.Utils.Entitys
{
    /// <summary>
    /// Keeps no state of its own; what carries over between rounds travels in the relates maps or
    /// in static fields of other classes.
    /// </summary>
    class PagUtils
    {
        /// <summary>
        /// 合成文件
        /// </summary>
        /// <param name="wc">WS_Login</param>
        /// <param name="tity">UEntitys</param>
        /// <param name="endname">文件后缀 .pdf .officex .office</param>
        /// <param name="encbase64">Base64用户加密密钥</param>
        /// <param name="relates">文件对照组</param>
        /// <param name="relatesout">签章值对照组</param>
        /// <returns>对象 </returns>
        public static string WS_GeneralSignFile(WS_Login wc, UEntitys tity, string endname, string encbase64, SortedList<string, string> relates, out SortedList<string, string> relatesout)
        {
            // An empty body returns an empty string. The certificate-missing and exception paths
            // return a package without writing WS_Login.AllResult.
            string _result = "";
            Console.WriteLine("收到了hash签名值，合成文件");

            // Assigned before the try, so the out parameter is set on every path, exceptions
            // included; it is replaced only when a further hash round is issued.
            relatesout = new SortedList<string, string>();
            try
            {
                string body = tity.body;

                if (!string.IsNullOrEmpty(body))
                {
                    if (WS_SIG.MainCert != null)
                    {
                        // The body is a key→value map from the client; its keys are expected to be
                        // the UUIDs handed out in the previous round.
                        SortedList<string, string> HashDet = JsonUtil.Deserialize<SortedList<string, string>>(body);

                        // Maps UUIDs back to file keys. For example, relates {u1: a.pdf} and body
                        // {u1: S, x: T} give {a.pdf: S}, and the unknown key x is dropped. If
                        // nothing matches, the call reports fail without invoking GeneralFiles.
                        SortedList<string, string> ModifyHashList = DigestList_Comp(relates, HashDet);
                        if (ModifyHashList.Count > 0)
                        {
                            // GeneralFiles receives the file-keyed signatures, the suffix in
                            // endname, the certificate stored by WS_GetFileDigestSign and the
                            // encbase64 key.
                            ERet eret = PRIDEVIOCrypt.BLL.AtachAPI.GeneralFiles(new Dictionary<string, string>(ModifyHashList), endname, WS_SIG.MainCert, encbase64);
                            if (eret.Code == "0")
                            {
                                // The static dicSignOneStatic is read after GeneralFiles has run.
                                // It only matters when Result is not "Success": then a non-empty
                                // collection starts another hash round over its files instead of
                                // reporting fail.
                                bool tt = PRIDEVIOCrypt.BLL.AtachAPI.dicSignOneStatic.Count > 0;
                                if (eret.Result != null && eret.Result.ToString() == "Success")
                                {
                                    _result = EntityPackage("sign success", tity.msgFrom, "success");
                                }
                                else if (tt)////有签章时，继续取markHash返回
                                {
                                    //////生成摘要
                                    SortedList<string, string> AppHashDet = PRIDEVIOCrypt.BLL.AtachAPI.GetFileHash(PRIDEVIOCrypt.BLL.AtachAPI.dicSignOneStatic);
                                    if (AppHashDet.Count > 0)
                                    {
                                        SortedList<string, string> HashForJsonKey = new SortedList<string, string>();
                                        // New UUIDs are minted for this round, so the next
                                        // WS_GeneralSignFile call must be given relatesout, not
                                        // the earlier relates.
                                        SortedList<string, string> AppHashJsons = DigestList_Slip(AppHashDet, out HashForJsonKey);
                                        relatesout = HashForJsonKey;
                                        _result = EntityPackage(JsonUtil.Serialize(AppHashJsons), tity.msgFrom, "hash");
                                    }
                                    else
                                    {
                                        // Seals remain but no hashes were produced: the reply has
                                        // an empty body of type "digest".
                                        _result = EntityPackage("", tity.msgFrom, "digest");
                                    }
                                }
                                else
                                {
                                    _result = EntityPackage("sign fail", tity.msgFrom, "fail");
                                }
                            }
                            else
                            {
                                _result = EntityPackage("sign fail", tity.msgFrom, "fail");
                            }
                        }
                        else
                        {
                            _result = EntityPackage("sign fail", tity.msgFrom, "fail");
                        }
                        //返回给客户端数据                   
                        WS_Login.AllResult = _result;
                    }
                    else
                    {
                        _result = EntityPackage("证书为空", tity.msgFrom, "fail");
                    }
                }
            }
            catch (Exception e)
            {
                // The exception message becomes the body with type "fail"; AllResult is not
                // updated on this path.
                _result = EntityPackage(e.Message, tity.msgFrom, "fail");
            }
            return _result;
        }

        /// <summary>
        /// 标记文件签名
        /// </summary>
        /// <param name="cert">cert</param>
        /// <param name="pdfstreams">文件集合</param>
        /// <param name="tity">UEntitys</param>
        /// <param name="relates">返回摘要组</param>
        /// <returns>json</returns>
        public static string WS_GetFileDigestSign(string cert, List<string> pdfstreams, UEntitys tity, out SortedList<string, string> relates)
        {
            //：证书 数据中cert Base64编码 的证书
            relates = new SortedList<string, string>();
            string _result = "";
            try
            {
                // A malformed Base64 cert throws FormatException, which is caught below as a
                // "fail" reply, and leaves any earlier certificate in WS_SIG.MainCert.
                WS_SIG.MainCert = Convert.FromBase64String(cert);

                ////生成摘要     
                SortedList<string, string> HashDet = new SortedList<string, string>();
                // GetFileHash returns a map of file key→digest.
                HashDet = AtachAPI.GetFileHash(pdfstreams);

                if (HashDet.Count > 0)  // every pdf just one digest
                {
                    SortedList<string, string> HashForJsonKey = new SortedList<string, string>();
                    // The client gets UUID→digest under type "hash". relates gets UUID→file key
                    // and must be passed to WS_GeneralSignFile as its relates.
                    SortedList<string, string> HashJsons = DigestList_Slip(HashDet, out HashForJsonKey);
                    relates = HashForJsonKey;
                    _result = EntityPackage(JsonUtil.Serialize(HashJsons), tity.msgFrom, "hash");
                }
                else
                {
                    // With no digests, the reply is an empty body of type "digest", and relates
                    // stays empty.
                    _result = EntityPackage("", tity.msgFrom, "digest");
                }
            }
            catch (Exception e)
            {
                _result = EntityPackage(e.Message, tity.msgFrom, "fail");
            }
            return _result;
        }

        /// <summary>
        /// 获得Office摘要
        /// </summary>
        /// <param name="tity">UEntitys</param>
        /// <param name="pdfstreams">文件集合</param>
        /// <param name="relates">out 摘要所包含的key</param>
        /// <returns>string</returns>
        public static string WS_GetOfficesDigest(UEntitys tity, List<string> pdfstreams, int pageNo, float x, float y, string strReason, string strLocation, out SortedList<string, string> relates)
        {
            // Both the success and the empty case reply with type "odigest"; only the body
            // differs, a JSON map versus an empty string.
            String result = string.Empty;//处理之后的结果
            relates = new SortedList<string, string>();
            Console.WriteLine("开始生产摘要");
            // x and y reach Tool_GetOfficeDigestByPos through Convert.ToInt32, which rounds to
            // nearest with ties to even, so 10.5 becomes 10 and 11.5 becomes 12.
            try
            {
                ////OFFICE
                Dictionary<string, string> OfficeDigestData = DetchAPI.Tool_GetOfficeDigestByPos(pdfstreams, pageNo, Convert.ToInt32(x), Convert.ToInt32(y));
                //摘要组
                if (OfficeDigestData != null && OfficeDigestData.Count > 0)
                {
                    SortedList<string, string> HashForJsonKey = new SortedList<string, string>();
                    SortedList<string, string> HashJsons = DigestList_Slip(new SortedList<string, string>(OfficeDigestData), out HashForJsonKey);
                    // relates now maps the new UUIDs to Office file keys for the later merge call.
                    relates = HashForJsonKey;

                    result = EntityPackage(JsonUtil.Serialize(HashJsons), tity.msgFrom, "odigest");
                }
                else
                {
                    result = EntityPackage("", tity.msgFrom, "odigest");
                }
            }
            catch (Exception e)
            {
                result = EntityPackage(e.Message, tity.msgFrom, "fail");
            }
            return result;
        }


        /// <summary>
        /// 生成pdf或office签章
        /// </summary>
        /// <param name="tity">发来的数据</param>
        /// <param name="relates">发送出去的摘要组</param>
        /// <returns>返回成功结果</returns>
        public static string WS_GeneralPDFOrOffice(UEntitys tity, SortedList<string, string> relates)
        {
            // Every path except an exception ends at the AllResult assignment below, so the
            // empty-body and no-files failures are published there too.
            string result = string.Empty;
            try
            {
                Console.WriteLine("开始合成文件");
                //处理接受的字节流
                string body = tity.body;
                if (string.IsNullOrEmpty(body))
                {
                    result = PagUtils.EntityPackage("empty signdatas", tity.msgFrom, UTPEConst.Fail);
                }
                else
                {
                    SortedList<string, string> splitList = JsonUtil.Deserialize<SortedList<string, string>>(body);
                    // relates must be the map from the matching digest round; signatures whose
                    // UUID is not in it are dropped.
                    SortedList<string, string> retList = DigestList_Comp(relates, splitList);

                    if (retList.Count < 0)
                    {
                        result = PagUtils.EntityPackage("empty files", tity.msgFrom, UTPEConst.Fail);
                    }
                    Dictionary<string, string> PDFDictionary = new Dictionary<string, string>();
                    Dictionary<string, string> OFFICEDictionary = new Dictionary<string, string>();
                    // SplitDictionaryTo fills the two dictionaries that drive the PDF and Office
                    // branches. If both come back empty, neither branch runs and the "no files"
                    // reply stands.
                    PRIDEVIOFn.SplitDictionaryTo(new Dictionary<string, string>(retList), out PDFDictionary, out OFFICEDictionary);
                    DetchAPI det = new DetchAPI(new Delegate_General(QR_Sign.wc_DownloadProgressChanged));

                    if (PDFDictionary.Count <= 0 && OFFICEDictionary.Count <= 0)
                    {
                        result = EntityPackage("no files to be sign", tity.msgFrom, "fail");
                    }

                    // When both kinds are present, the Office result is reported only if the PDF
                    // merge succeeded, so a PDF failure is not hidden by an Office success.
                    bool pdfSigned = true;
                    if (PDFDictionary.Count > 0)
                    {
                        if (det.Tool_GeneralFile(PDFDictionary))
                        {
                            result = EntityPackage("sign success", tity.msgFrom, "success");
                        }
                        else
                        {
                            pdfSigned = false;
                            result = EntityPackage("sign fail", tity.msgFrom, "fail");
                        }
                    }
                    if (OFFICEDictionary.Count > 0)
                    {
                        // Tool_GeneralOfficeFile is evaluated before pdfSigned, so Office files
                        // are still processed after a failed PDF merge; only the reported result
                        // is fail. With only Office files, pdfSigned stays true and the Office
                        // outcome alone decides.
                        if (det.Tool_GeneralOfficeFile(OFFICEDictionary) && pdfSigned)
                        {
                            result = EntityPackage("sign success", tity.msgFrom, "success");
                        }
                        else
                        {
                            result = EntityPackage("sign fail", tity.msgFrom, "fail");
                        }
                    }
                }
                // The envelope Code is "0" on every path that reaches here; success or failure is
                // carried by the msgType inside result.
                WS_Login.AllResult = JsonUtil.Serialize(new Pridevio.Entities.Return { Code = "0", Result = result });
            }
            catch (Exception e)
            {
                // Exceptions skip the AllResult update and only return the fail package.
                result = PagUtils.EntityPackage(e.Message, tity.msgFrom, UTPEConst.Fail);
            }
            return result;
        }
        /// <summary>
        /// 获得PDFOffice摘要
        /// </summary>
        /// <param name="tity">UEntitys</param>
        /// <param name="AllFiles">List<SortedList<string, string>></param>
        /// <param name="relates">out 摘要所包含的key</param>
        /// <returns>string</returns>
        public static string WS_GetPDFAndOfficeDigest(UEntitys tity, List<SortedList<string, string>> AllFiles, out SortedList<string, string> relates)
        {
            // An empty body returns an empty string, and relates stays as reset here.
            string result = string.Empty;//处理之后的结果
            relates = new SortedList<string, string>();
            Console.WriteLine("开始生产摘要");
            string body = tity.body;//接受过来的证书字节流
            if (!string.IsNullOrEmpty(body))
            {
                try
                {
                    // The body must be Base64; a bad value throws FormatException here, before
                    // UTSealByApp.Seal is set, and is reported as "fail". The decoded bytes go to
                    // the PDF digest call, and the original string is kept in the static Seal.
                    byte[] sigbytes = Convert.FromBase64String(body);
                    UTSealByApp.Seal = body;
                    List<Dictionary<string, string>> PDFAndOFFICE_PDF = new List<Dictionary<string, string>>();
                    List<Dictionary<string, string>> PDFAndOFFICE_OFFICE = new List<Dictionary<string, string>>();
                    PRIDEVIOFn.SplitListTo(AllFiles, out PDFAndOFFICE_PDF, out PDFAndOFFICE_OFFICE);

                    if (PDFAndOFFICE_PDF.Count <= 0 && PDFAndOFFICE_OFFICE.Count <= 0)
                    {
                        // This early return leaves relates empty.
                        return EntityPackage("no files to be sign", tity.msgFrom, "fail");
                    }
                    //PDF
                    Dictionary<string, string> pdfDigestData = new Dictionary<string, string>();
                    SortedList<string, string> AllDigestList = new SortedList<string, string>();
                    DetchAPI DetchV = new DetchAPI();
                    if (PDFAndOFFICE_PDF.Count > 0)
                    {
                        //摘要
                        pdfDigestData = DetchV.Tool_GetPdfStdDigestByPositionAndKw(PDFAndOFFICE_PDF, sigbytes);
                        if (pdfDigestData != null && pdfDigestData.Count > 0)
                        {
                            SortedList<string, string> HashForJsonKey = new SortedList<string, string>();
                            SortedList<string, string> HashJsons = DigestList_Slip(new SortedList<string, string>(pdfDigestData), out HashForJsonKey);
                            // The PDF round sets relates and AllDigestList outright, and the
                            // Office round below merges into them, so one relates map covers both
                            // kinds.
                            relates = HashForJsonKey;
                            AllDigestList = HashJsons;
                        }
                        else
                        {
                            result = EntityPackage("", tity.msgFrom, "digest");
                        }
                    }
                    //OFFICE
                    if (PDFAndOFFICE_OFFICE.Count > 0)
                    {
                        pdfDigestData = DetchV.Tool_GetOfficeDigestByPos(PDFAndOFFICE_OFFICE);
                        //摘要组
                        if (pdfDigestData != null && pdfDigestData.Count > 0)
                        {
                            SortedList<string, string> HashForJsonKey = new SortedList<string, string>();
                            SortedList<string, string> HashJsons = DigestList_Slip(new SortedList<string, string>(pdfDigestData), out HashForJsonKey);
                            relates = PRIDEVIOFn.MergeDictionary(relates, HashForJsonKey);
                            AllDigestList = PRIDEVIOFn.MergeDictionary(AllDigestList, HashJsons);
                        }
                        else
                        {
                            result = EntityPackage("", tity.msgFrom, "odigest");
                        }
                    }

                    // The reply sent is always this "digest" package of AllDigestList; if neither
                    // round produced digests, it serializes an empty map.
                    result = EntityPackage(JsonUtil.Serialize(AllDigestList), tity.msgFrom, "digest");
                }
                catch (Exception e)
                {
                    result = EntityPackage(e.Message, tity.msgFrom, "fail");
                }
            }
            return result;
        }

        /// <summary>
        /// 返回JSON字符串
        /// </summary>
        /// <param name="body"></param>
        /// <param name="msgTo"></param>
        /// <param name="msgType"></param>
        /// <returns>返回正确json</returns>
        public static string EntityPackage(string body, string msgTo, string msgType)
        {
            // Builds the reply envelope: ver is fixed at "10" and tsp is the current Unix time
            // from DateUtil. Callers pass the incoming msgFrom as msgTo so the reply addresses the
            // sender; msgFrom is left unset.
            UEntitys entity = new UEntitys();
            entity.ver = "10";
            entity.tsp = DateUtil.GetUnixTime().ToString();
            entity.body = body;
            entity.msgTo = msgTo;
            entity.msgType = msgType;

            return JsonUtil.Serialize(entity);
        }

        //转换List为Str
        public static string ConvertListToStr(List<string> list)
        {
            // ["a","b"] gives "a,b", and an empty list gives an empty string.
            return string.Join(",", list.ToArray());
        }

        public static bool IsPDF(string path)
        {
            // Case-insensitive through ToLower: "A.PDF" is true and "a.pdf.bak" false; a null path
            // throws.
            if (path.ToLower().EndsWith(".pdf"))
            {
                return true;
            }
            return false;
        }
        public static bool IsOffice(string path)
        {
            // Only these four extensions count, case-insensitively; "a.pptx" or "a.docm" return
            // false.
            if (path.ToLower().EndsWith(".docx") ||
               path.ToLower().EndsWith(".doc")
               || path.ToLower().EndsWith(".xlsx")
               || path.ToLower().EndsWith(".xls"))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// SortedList 单摘要
        /// </summary>
        /// <param name="dics"></param>
        /// <returns></returns>
        public static SortedList<string, string> DigestList_Slip(SortedList<string, string> dics, out SortedList<string, string> outrelate)
        {
            // Example: {a.pdf: H1, b.pdf: H2} returns {u1: H1, u2: H2} and sets outrelate to {u1:
            // a.pdf, u2: b.pdf}, so the client never sees file keys. Each call mints fresh UUIDs,
            // so a map from an earlier round cannot be reused.
            SortedList<string, string> Hash = new SortedList<string, string>();//用於回传的hash
            SortedList<string, string> temp = new SortedList<string, string>(dics);
            outrelate = new SortedList<string, string>();//发送过去的Hash集合
            foreach (KeyValuePair<string, string> h in temp)
            {
                var id = Pridevio.Utils.PRIDEVIOFn.NewUuidString();
                Hash.Add(id, h.Value);

                outrelate.Add(id, h.Key);
            }
            return Hash;
        }

        /// <summary>
        /// Returns false on the first missing or empty file.
        /// </summary>
        public static bool CheckFilesIsCorrect(List<SortedList<string, string>> lists)
        {
            // An empty list returns true. Each entry is converted with ConvertToSig and only its
            // PdfOrOffpath is checked; a zero-length file fails like a missing one.
            foreach (SortedList<string, string> sConver in lists)
            {
                EveryToSigEntity etose = PRIDEVIOFn.ConvertToSig(new SortedList<string, string>(sConver));
                FileInfo file = new FileInfo(etose.PdfOrOffpath);
                if (!file.Exists || file.Length <= 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 合并摘要为正式摘要
        /// </summary>
        /// <param name="outrelate">给客户端的摘要</param>
        /// <param name="splits">客户端返回的摘要</param>
        /// <returns></returns>
        public static SortedList<string, string> DigestList_Comp(SortedList<string, string> outrelate, SortedList<string, string> splits)
        {
            // Reverses DigestList_Slip: each client key found in outrelate becomes its file key,
            // keeping the client's value. Keys absent from outrelate are skipped silently, and
            // files the client did not answer do not appear.
            SortedList<string, string> readydigest = new SortedList<string, string>();
            foreach (KeyValuePair<string, string> kv in splits)
            {
                if (outrelate.ContainsKey(kv.Key))
                {
                    string value = "";
                    outrelate.TryGetValue(kv.Key, out value);
                    readydigest.Add(value, kv.Value);
                }
            }
            return readydigest;
        }
    }
}
