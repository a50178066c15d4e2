/*
 * Removes, locates, orders and verifies the signature fields (seals) of a PDF with iTextSharp.
 * Each method that changes a document opens a PdfStamper in append mode and writes to a temporary
 * file. It then passes the temporary path and the original path to UTCEnDe.ChangeFile, and deletes
 * the temporary file if something fails. Seal order comes from the signing time in each signature
 * dictionary's M entry, cut to its 14 date digits; CheckSealNameIsLast and GetLatSecondSealName
 * use it to pick the newest and second-newest seal. The clearing methods set the class field
 * deleteseal to "1", and both RemoveSealFild overloads remove nothing until it is "1". Results
 * come back as status strings ("200", "301", negative codes), as serialized Return objects, or as
 * thrown exceptions.
 */
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using Pridevio.Entities;
using UTCEnDe = TorbeRio.PRIDEVIOEnDe;

namespace ZalneLio
{
    public partial class AdobeSeal
    {
        #region ESealProcess

        /// <summary>
        /// 清除签章，可能不完全，只能清除最后一次，需要再次验证是否存在签章并清除
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public string ClearSeals(string filepath)
        {
            // Result codes are "" when the document has no signatures, or "200" or "301"
            // reflecting only the last name processed, or the exception text joined with "||". For
            // example, with two seals where the first clears and is removed but the second cannot
            // be cleared, the method returns "301" even though one seal was removed.
            string code = "";
            // The temporary file sits next to the original, so that folder must be writable, and
            // an existing file with this name is overwritten by FileMode.Create.
            string temppath = filepath + ".tmp";
            try
            {
                PdfReader pdfReader = new PdfReader(filepath);
                FileStream pdfCopy = new FileStream(temppath, FileMode.Create);
                // The '\0' and true arguments keep the PDF version and open the stamper in append
                // mode, so changes are written as an incremental update after the original bytes.
                PdfStamper stamper = new PdfStamper(pdfReader, pdfCopy, '\0', true);
                AcroFields autoFields = stamper.AcroFields;
                // The names are copied into a new list so the loop runs over a snapshot taken
                // before any field is cleared or removed.
                List<string> sealNames = new List<string>(autoFields.GetSignatureNames());
                foreach (string name in sealNames)
                {
                    // A field is removed only after its signature value could be cleared; when
                    // clearing succeeds but removal fails, code keeps whatever the previous name
                    // left in it.
                    if (autoFields.ClearSignatureField(name))
                    {
                        if (autoFields.RemoveField(name))
                        {
                            code = "200";
                            // Setting deleteseal to "1" is what later allows RemoveSealFild to
                            // act.
                            deleteseal = "1";
                        }
                    }
                    else
                        code = "301";
                }
                // The stamper is closed first so its incremental update is written into the
                // temporary file before that file is handed to ChangeFile.
                stamper.Close();
                pdfReader.Close();
                pdfCopy.Close();
                UTCEnDe.ChangeFile(temppath, filepath);
            }
            catch (Exception e)
            {
                // On failure the returned text is the exception's message, source and stack trace
                // joined with "||". The temporary file is removed, and ChangeFile is not called in
                // this case.
                code = e.Message + "||" + e.Source + "||" + e.StackTrace;
                File.Delete(temppath);
            }
            return code;
        }

        /// <summary>
        /// 清除所有签章，并返回第一个签章之前的内容
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public string ClearSealsFields(string filepath)
        {
            // Uses the same result codes as ClearSeals, but fields are only removed, not cleared
            // first. When any seal exists, the temporary file ends up holding the revision signed
            // by the first listed seal rather than the stamper's output.
            string code = "";
            string temppath = filepath + ".tmp";
            try
            {
                PdfReader pdfReader = new PdfReader(filepath);
                FileStream pdfCopy = new FileStream(temppath, FileMode.Create);
                PdfStamper stamper = new PdfStamper(pdfReader, pdfCopy, '\0', true);
                AcroFields afs = stamper.AcroFields;
                List<string> sealNames = new List<string>(afs.GetSignatureNames());
                foreach (string name in sealNames)
                {
                    // Each pass removes the signature field with this name, and only the last
                    // result is kept in code.
                    if (afs.RemoveField(name))
                    {
                        code = "200";
                        deleteseal = "1";
                    }
                    else
                        code = "301";
                }
                // ExtractRevision returns the bytes of the file as they stood when the earliest
                // signed field was signed, which is the content before any later seal was added.
                // GetSignatureNames lists the earliest revision first.
                if (sealNames.Count > 0)
                {
                    Stream sr = afs.ExtractRevision(sealNames[0]);
                    // The extracted revision replaces what the stamper already wrote to the same
                    // stream; the stamper is never closed, so the temp file holds only the revision.
                    pdfCopy.SetLength(0);
                    // The revision stream is copied in 8 KB chunks; a Read that returns 0 marks
                    // its end.
                    byte[] buf = new byte[8192]; int n;
                    while ((n = sr.Read(buf, 0, buf.Length)) > 0) pdfCopy.Write(buf, 0, n);
                    pdfCopy.Flush();
                    sr.Close();
                }
                // With no signatures the copy step is skipped, code stays "", and the temporary
                // file is still passed to ChangeFile.
                pdfCopy.Close();
                pdfReader.Close();
                UTCEnDe.ChangeFile(temppath, filepath);
            }
            catch (Exception e)
            {
                code = e.Message + "||" + e.Source + "||" + e.StackTrace;
                File.Delete(temppath);
            }
            return code;
        }
        /// <summary>
        /// 清除签名的字典信息标记
        /// </summary>
        /// <param name="dic"></param>
        private void ClearSignatureDictionary(PdfDictionary dic)
        {
            // Removes field entries (FT, T, P, DA), annotation entries (Type, Subtype, F) and
            // form-level entries (DR, Fields, SigFlags) from the given dictionary in place.
            dic.Remove(PdfName.Ft);
            dic.Remove(PdfName.T);
            dic.Remove(PdfName.F);
            dic.Remove(PdfName.TYPE);
            dic.Remove(PdfName.Subtype);
            dic.Remove(PdfName.P);
            dic.Remove(PdfName.Dr);
            dic.Remove(PdfName.Fields);
            dic.Remove(PdfName.Da);
            dic.Remove(PdfName.Sigflags);
            // F is put back after being removed, so the annotation flags end up as exactly 4. That
            // is the Print bit of the PDF annotation flags, so any other flag the entry had is
            // dropped.
            dic.Put(PdfName.F, new PdfNumber(4));
        }

        /// <summary>
        /// 删除某个签名域
        /// 最后一个签名可以真正意义从文档中删除，不是最后一个只能显示删除，不能改变文档
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>

        public string DeleteSigBySealID(string filepath, string sealname)
        {
            // Returns a serialized Return object. Only the newest seal by M-entry time can be
            // deleted. With several seals the file is rewritten to the revision signed by the
            // second-newest seal, which drops the newest seal and everything appended after it.
            // With a single seal, RemoveSealDetails and RemoveSealFild remove its details and
            // field. Any other seal yields error E0x05000008.
            Return returnClass = new Return();
            // Null or empty arguments return E0x05000001 without touching the file.
            if ((filepath == null) || (sealname == null) || filepath.Equals("") || sealname.Equals(""))
            {
                returnClass = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                return JsonConvert.SerializeObject(returnClass);
            }

            // Path.GetTempFileName creates an empty file in the system temp folder, which is then
            // reopened with FileMode.Create below.
            var temppath = Path.GetTempFileName();
            PdfReader pdfReader = null; FileStream pdfCopy = null; AcroFields afs = null;
            try
            {
                pdfReader = new PdfReader(filepath);
                AcroFields acroFields = pdfReader.AcroFields;
                pdfCopy = new FileStream(temppath, FileMode.Create);
                // Nothing is changed through this stamper; it only supplies afs, whose signature
                // dictionaries and ExtractRevision are used below.
                PdfStamper stamper = new PdfStamper(pdfReader, pdfCopy, '\0', true);
                afs = stamper.AcroFields;

                // Both helpers read every signature's M time and throw if one is missing or
                // malformed. GetLatSecondSealName also throws when two seals share the same
                // second, and such exceptions land in the catch below.
                bool checkSealBool = CheckSealNameIsLast(afs, sealname);
                var latSecondSealName = GetLatSecondSealName(afs);
                if (checkSealBool)
                {
                    // This holds only when the document has one seal, because GetLatSecondSealName
                    // returns the lone seal in that case and a different seal otherwise.
                    if (latSecondSealName.Equals(sealname))
                    {
                        pdfCopy.Close(); pdfReader.Close();
                        // Each helper returns "200" on success. RemoveSealFild returns "301"
                        // unless deleteseal is already "1", and in that case this success branch
                        // is skipped.
                        if (RemoveSealDetails(filepath, sealname).Equals("200") && RemoveSealFild(filepath, sealname).Equals("200"))
                        {
                            returnClass.Code = "0";returnClass.Message=null;returnClass.Result = "success";
                            Globals.logger.Info(JsonConvert.SerializeObject(returnClass));
                            return JsonConvert.SerializeObject(returnClass);
                        }
                    }
                    // ExtractRevision yields the document bytes as they stood when the
                    // second-newest seal was signed, so writing them out drops the newest seal and
                    // every later update. For example, with seals A, B and C signed in that order
                    // and C as sealname, the file is reduced to the revision ending with B's
                    // signature.
                    Stream sr = afs.ExtractRevision(latSecondSealName);
                    // SetLength(0) discards what the stamper had written to the temporary file, so
                    // it holds only the extracted revision.
                    pdfCopy.SetLength(0);
                    byte[] buf = new byte[8192]; int n;
                    while ((n = sr.Read(buf, 0, buf.Length)) > 0) pdfCopy.Write(buf, 0, n);
                    pdfCopy.Flush();
                    sr.Close();
                    pdfCopy.Close();
                    pdfReader.Close();
                    // The temporary path goes first and the original second, the same argument
                    // order used by every ChangeFile call here.
                    UTCEnDe.ChangeFile(temppath, filepath);

                    returnClass.Code = "0"; returnClass.Message = null; returnClass.Result = "success";
                    Globals.logger.Info(JsonConvert.SerializeObject(returnClass));
                    return JsonConvert.SerializeObject(returnClass);
                }
                // Reached when sealname is not the newest seal; the document is left untouched and
                // the temporary file is deleted.
                stamper.Close();
                pdfReader.Close();
                pdfCopy.Close();
                File.Delete(temppath);
                returnClass = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000008));
                Globals.logger.Error(JsonConvert.SerializeObject(returnClass));
                return JsonConvert.SerializeObject(returnClass);
            }
            catch (Exception x)
            {
                // Cleanup runs in its own try because the reader or stream may not have been
                // opened. If cleanup throws, that exception rather than the original one is passed
                // to HandleException.
                try
                {
                    pdfCopy.Close();
                    pdfReader.Close();
                    File.Delete(temppath);
                }
                catch (Exception y)
                {
                    return HandleException(y, returnClass);
                }
                return HandleException(x, returnClass);
            }
        }

        /// <summary>
        /// Validates the path and opens the document with an append-mode stamper. It then closes
        /// the reader and stream without closing the stamper or removing any field, passes the
        /// temporary file to ChangeFile and returns success as a serialized Return.
        /// </summary>
        public string DeleteSigBySealID(string filepath)
        {
            Return returnClass = new Return();
            if (filepath == null || filepath.Equals(""))
            {
                returnClass = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                return JsonConvert.SerializeObject(returnClass);
            }

            // The temporary file comes from Path.GetTempFileName and is passed to ChangeFile as
            // its first argument on the success path.
            var temppath = Path.GetTempFileName();
            PdfReader pdfReader = null; FileStream pdfCopy = null;
            try
            {
                pdfReader = new PdfReader(filepath);
                AcroFields acroFields = pdfReader.AcroFields;
                pdfCopy = new FileStream(temppath, FileMode.Create);
                PdfStamper stamper = new PdfStamper(pdfReader, pdfCopy, '\0', true);
                AcroFields afs = stamper.AcroFields;
                // The stream and reader are closed without closing the stamper, so the temporary
                // file holds only what the stamper had written by this point.
                pdfCopy.Close(); pdfReader.Close();
                UTCEnDe.ChangeFile(temppath, filepath);

                returnClass.Code = "0";returnClass.Message = null;returnClass.Result = "success";
                Globals.logger.Info(JsonConvert.SerializeObject(returnClass));
                return JsonConvert.SerializeObject(returnClass);
            }
            catch (Exception x)
            {
                // As in the other overload, a failure during cleanup replaces the original
                // exception in the result.
                try
                {
                    pdfCopy.Close();
                    pdfReader.Close();
                    File.Delete(temppath);
                }
                catch (Exception y)
                {
                    return HandleException(y, returnClass);
                }
                return HandleException(x, returnClass);

            }
        }

        /// <summary>
        /// 保留ESealMessage，删除ESealField。
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public string RemoveSealFild(string filepath, string sealname)
        {
            // Works only after a clearing method has set deleteseal to "1"; otherwise it returns
            // "301" without opening the file. The field is removed on the page of its first
            // widget, found through GetFieldItem, in an append-mode update written to a temporary
            // file.
            string code = "200";

            if (deleteseal.Equals("1"))
            {
                var temppath = Path.GetTempFileName();
                try { 
                    PdfReader pdfReader = new PdfReader(filepath);
                    PdfStamper pdfStamper = new PdfStamper(pdfReader, new FileStream(temppath, FileMode.Create), '\0', true);
                    AcroFields acroFields = pdfStamper.AcroFields;
                    AcroFields.Item item = acroFields.GetFieldItem(sealname);
                    int pagenum = 0;
                    if (item != null)
                    {
                        // GetPage(0) is the page of the field's first widget. When the field is
                        // not found, pagenum stays 0 and RemoveField is asked to remove it on page
                        // 0.
                        pagenum = item.GetPage(0);
                    }

                    // The initial "200" is overwritten here: "200" when RemoveField reports
                    // success, "301" when it does not.
                    if (acroFields.RemoveField(sealname, pagenum))
                    {
                        code = "200";
                    }
                    else
                        code = "301";
                    // Closing the stamper writes the update into the temporary file before
                    // ChangeFile receives it.
                    pdfStamper.Close();
                    pdfReader.Close();
                    UTCEnDe.ChangeFile(temppath, filepath);
                }
                catch (Exception e)
                {
                    // On failure the temporary file is deleted and the exception text, joined with
                    // "||", is returned.
                    code = e.Message + "||" + e.Source + "||" + e.StackTrace;
                    File.Delete(temppath);
                }
            }
            else
                code = "301";
            return code;
        }

        public string RemoveSealFild(PdfReader pdfReader, string filepath, string sealname)
        {
            // Takes ownership of pdfReader, which is closed on every path, so the caller must not
            // reuse it. The update goes to a ".ftmp" file beside filepath, which is passed to
            // ChangeFile on success. The starting "-1" is replaced on every path.
            string code = "-1";
            var temppath = filepath + ".ftmp";
            FileStream fileStream = null;
            try
            {
                if (deleteseal.Equals("1"))
                {
                    // FileShare.ReadWrite lets other handles open the temporary file while it is
                    // being written.
                    fileStream = new FileStream(temppath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                    PdfStamper pdfStamper = new PdfStamper(pdfReader, fileStream, '\0', true);
                    // This overload calls RemoveField without a page, unlike the path-based
                    // overload, which passes the first widget's page.
                    if (pdfStamper.AcroFields.RemoveField(sealname))
                    {
                        code = "200";
                    }
                    else
                        code = "301";
                    pdfStamper.Close();
                    pdfReader.Close();
                    fileStream.Close();
                    UTCEnDe.ChangeFile(temppath, filepath);
                }
                else
                {
                    // fileStream is still null on this path, so only the reader is closed.
                    // File.Delete does not throw for the never-created ".ftmp" path, and any other
                    // failure there is returned as exception text instead of "301".
                    pdfReader.Close();
                    if (fileStream != null)
                        fileStream.Close();
                    try
                    {
                        File.Delete(temppath);
                    }
                    catch (Exception e)
                    {
                        return e.Message + "||" + e.Source + "||" + e.StackTrace;
                    }
                    code = "301";
                }
            }
            catch (Exception e)
            {
                pdfReader.Close();
                code = e.Message + "||" + e.Source + "||" + e.StackTrace;
            }
            return code;
        }

        /// <summary>
        /// 获取所有印章名称
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        public List<string> GetAllSealNames(string filepath)
        {
            // Returns the signature field names in the order iTextSharp reports them. Any failure
            // returns null rather than an empty list, so callers must tell null apart from no
            // seals.
            try
            {
                PdfReader pdfReader = new PdfReader(filepath);
                List<string> list = new List<string>(pdfReader.AcroFields.GetSignatureNames());
                pdfReader.Close();
                return list;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 获取印章字段的坐标
        /// </summary>
        /// <param name="filepath"></param>
        public IList<Dictionary<string, float>> GetSealPosition(string filepath, string sealname)
        {
            try
            {
                // Each widget of the named seal becomes one dictionary of floats, with positions
                // in PDF user space units.
                PdfReader pdfReader = new PdfReader(filepath);
                IList<FieldPosition> listFieldPosition = pdfReader.AcroFields.FieldPositions(sealname);
                IList<Dictionary<string, float>> listDicFieldPosition = new List<Dictionary<string, float>>();

                foreach (var wz in listFieldPosition)
                {
                    Dictionary<string, float> dic = new Dictionary<string, float>();
                    // GetPageSize ignores page rotation, while GetSealNamesBySealPosition uses
                    // GetPageSizeWithRotation, so on rotated pages width and height here are
                    // swapped relative to that method.
                    var pagesize = pdfReader.GetPageSize(wz.page);
                    var pagewidth = pagesize.Width;
                    var pageheight = pagesize.Height;
                    float left = wz.position.Left;
                    float bottom = wz.position.Bottom;
                    float imageWidth = wz.position.Width;
                    float imageHeight = wz.position.Height;
                    // The page number is stored as a float because every value in the dictionary
                    // shares that type. For example, a seal on page 2 of an A4 page gives page 2,
                    // pageWidth 595, pageHeight 842, plus its rectangle's left, bottom, width and
                    // height.
                    dic.Add("page", wz.page);
                    dic.Add("pageWidth", pagewidth);
                    dic.Add("pageHeight", pageheight);
                    dic.Add("left", left);
                    dic.Add("bottom", bottom);
                    dic.Add("imageWidth", imageWidth);
                    dic.Add("imageHeight", imageHeight);
                    listDicFieldPosition.Add(dic);
                }
                pdfReader.Close();
                return listDicFieldPosition;
            }
            catch
            {
                // Any exception returns null instead of a partial list.
                return null;
            }
        }

        /// <summary>
        /// 根据所选位置（页面宽高的比例）获取该位置上的印章名称
        /// </summary>
        /// <param name="filepath">文件路径</param>
        /// <param name="page">页码</param>
        /// <param name="selectleft">横向比例</param>
        /// <param name="selectbottom">纵向比例</param>
        /// <returns></returns>
        public List<string> GetSealNamesBySealPosition(string filepath, int page, float selectleft, float selectbottom)
        {
            // Input coordinates are fractions of page width and height, so they do not depend on
            // page size. The method returns each signature whose widget rectangle on the requested
            // page contains the point, edges included.
            List<string> sealNames = new List<string>();
            PdfReader pdfReader = null;
            try
            {
                pdfReader = new PdfReader(filepath);
                AcroFields acroFields = pdfReader.AcroFields;
                foreach (string sealName in acroFields.GetSignatureNames())
                {
                    foreach (FieldPosition wz in acroFields.FieldPositions(sealName))
                    {
                        if (wz.page == page)
                        {
                            var pagesize = pdfReader.GetPageSizeWithRotation(wz.page);
                            float pagewidth = pagesize.Width;
                            float pageheight = pagesize.Height;
                            float left = wz.position.Left;
                            float bottom = wz.position.Bottom;
                            float imageWidth = wz.position.Width;
                            float imageHeight = wz.position.Height;
                            // Worked example: on a 595 by 842 page, a widget at left 100, bottom
                            // 200, width 150, height 80 spans 100/595≈0.168 to 250/595≈0.420
                            // horizontally and 200/842≈0.238 to 280/842≈0.333 vertically. A
                            // selection of 0.3, 0.3 matches it and 0.5, 0.3 does not.
                            float minLeft = left / pagewidth;
                            float minBottom = bottom / pageheight;
                            float maxLeft = (left + imageWidth) / pagewidth;
                            float maxBottom = (bottom + imageHeight) / pageheight;
                            if (selectleft >= minLeft && selectleft <= maxLeft && selectbottom >= minBottom && selectbottom <= maxBottom)
                            {
                                // A seal with several widgets on the page that all contain the
                                // point is added once per widget.
                                sealNames.Add(sealName);
                            }
                        }
                    }
                }
                pdfReader.Close();
            }
            catch (Exception e)
            {
                // Errors are written to the console only, and the names collected before the
                // failure are still returned, so a failure and a miss can both yield a partial or
                // empty list.
                Console.WriteLine(e.Message);
                Console.WriteLine(e.Source);
                Console.WriteLine(e.StackTrace);
                if (pdfReader != null && File.Exists(filepath))
                {
                    pdfReader.Close();
                }
            }
            return sealNames;
        }

        /// <summary>
        /// 检查电子印章是否最后一次签署
        /// </summary>
        /// <param name="filepath">文件路径</param>
        /// <param name="sealname">印章名称</param>
        /// <returns></returns>
        public bool CheckSealNameIsLast(string filepath, string sealname)
        {
            // Compares the seal's signing time with the newest signing time among all seals and
            // returns true when they match. Seals with equal times, to the second, all count as
            // newest. Exceptions propagate to the caller.
            PdfReader pdfReader = null;
            try
            {
                pdfReader = new PdfReader(filepath);
                AcroFields acroFields = pdfReader.AcroFields;

                PdfDictionary dic = acroFields.GetSignatureDictionary(sealname);
                string signtime = "";
                // The M entry is a PDF date string: "D:", then year, month, day, hour, minute and
                // second digits, then an optional time-zone part. Splitting on ':' and keeping 14
                // characters leaves just those digits. A missing M entry, a value without ':', or
                // fewer than 14 characters after it throws.
                signtime = dic.GetDirectObject(PdfName.M).ToString();
                signtime = signtime.Split(new char[] { ':' })[1];
                signtime = signtime.Substring(0, 14);
                List<string> list = new List<string>();
                var sealnamelist = acroFields.GetSignatureNames();
                string sigtime = "";
                foreach (var sealName in sealnamelist)
                {
                    var sigDict = acroFields.GetSignatureDictionary(sealName);
                    sigtime = sigDict.GetDirectObject(PdfName.M).ToString();
                    sigtime = sigtime.Split(new char[] { ':' })[1];
                    sigtime = sigtime.Substring(0, 14);
                    list.Add(sigtime);
                }
                // Fixed-width digit strings sort in time order, so the last element is the newest
                // time. Time-zone offsets were dropped, so seals from different zones compare by
                // their local clock digits.
                list.Sort();
                string lastSigtime = list[list.Count - 1];
                if (signtime.Equals(lastSigtime))
                    return true;
                else
                    return false;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // The reader is closed only when it was opened and the file still exists.
                if (pdfReader != null && File.Exists(filepath))
                {
                    pdfReader.Close();
                }
            }
        }

        /// <summary>
        /// Makes the same comparison as the path-based overload, but on fields the caller already
        /// opened. Nothing is closed here, so the caller keeps ownership of the reader or stamper
        /// behind afs.
        /// </summary>
        public bool CheckSealNameIsLast(AcroFields afs, string sealname)
        {
            try
            {

                PdfDictionary dic = afs.GetSignatureDictionary(sealname);
                string signtime = "";
                signtime = dic.GetDirectObject(PdfName.M).ToString();
                signtime = signtime.Split(new char[] { ':' })[1];
                signtime = signtime.Substring(0, 14);
                List<string> list = new List<string>();
                var sealnamelist = afs.GetSignatureNames();
                string sigtime = "";
                foreach (var sealName in sealnamelist)
                {
                    var sigDict = afs.GetSignatureDictionary(sealName);
                    sigtime = sigDict.GetDirectObject(PdfName.M).ToString();
                    sigtime = sigtime.Split(new char[] { ':' })[1];
                    sigtime = sigtime.Substring(0, 14);
                    list.Add(sigtime);
                }
                list.Sort();
                string lastSigtime = list[list.Count - 1];
                if (signtime.Equals(lastSigtime))
                    return true;
                else
                    return false;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Copies the entries into a list sorted by key in descending order, then clears the given
        /// dictionary, so the caller's dictionary is empty afterwards. With time keys the newest
        /// comes first: "...0900" and "...1000" sort as "...1000", "...0900".
        /// </summary>
        private List<KeyValuePair<string, string>> sorts(Dictionary<string, string> dic)
        {
            List<KeyValuePair<string, string>> vList =
               new List<KeyValuePair<string, string>>(dic);
            // Swapping s1 and s2 in the comparison is what makes the order descending; for
            // digit-only keys the string comparison matches numeric order.
            vList.Sort(
               delegate (KeyValuePair<string, string> s1, KeyValuePair<string, string> s2)
               { return s2.Key.CompareTo(s1.Key); }
               );
            dic.Clear();
            return vList;
        }

        /// <summary>
        /// Returns the name of the second-newest seal by M time, or the only seal when there is
        /// exactly one, and throws when there is none. Every exception, these included, is rethrown
        /// wrapped in a new Exception whose message is the original's full text.
        /// </summary>
        public string GetLatSecondSealName(AcroFields afs)
        {
            try
            {
                Dictionary<string, string> dicSealnameByTime = new Dictionary<string, string>();
                var sealnamelist = afs.GetSignatureNames();
                if (sealnamelist.Count > 0)
                {
                    string sigtime = "";
                    foreach (var sealName in sealnamelist)
                    {
                        var sigDict = afs.GetSignatureDictionary(sealName);
                        sigtime = sigDict.GetDirectObject(PdfName.M).ToString();
                        sigtime = sigtime.Split(new char[] { ':' })[1];
                        sigtime = sigtime.Substring(0, 14);
                        // Times are dictionary keys, so two seals signed in the same second make
                        // Add throw an ArgumentException.
                        dicSealnameByTime.Add(sigtime, sealName);
                    }
                    if (dicSealnameByTime.Count >= 1)
                    {
                        if (dicSealnameByTime.Count == 1)
                        {
                            // With exactly one entry, the lone seal name is returned directly.
                            return sealnamelist[0];
                        }
                        // After the descending sort, index 0 is the newest seal and index 1 the
                        // one signed just before it. For example, seals A, B and C signed in that
                        // order give the list C, B, A, and B is returned.
                        var newlist = sorts(dicSealnameByTime);
                        int index = 0;
                        foreach (var item in newlist)
                        {
                            if (index == 1)
                            {
                                var time = item.Key;
                                return item.Value;
                            }
                            index++;
                        }
                        throw new Exception("wrong index");
                    }
                    else
                        throw new Exception("no signature");
                }
                else
                    throw new Exception("no signature");

            }
            catch (Exception e)
            {
                throw new Exception(e.ToString());
            }
        }
        /// <summary>
        /// 获取电子印章明细
        /// </summary>
        /// <param name="filepath">文件路径</param>
        /// <param name="sealname">印章名称</param>
        /// <returns>电子印章明细</returns>
        public PdfPkcs7 SealDetailsAndVerify(string filepath, string sealname)
        {
            // Returns the PdfPkcs7 that iTextSharp builds for the seal without calling Verify on
            // it, so callers must call Verify to learn whether the signature holds. Null is
            // returned when VerifySignature gives null. A null path throws an Exception with the
            // message "PdfPkcs7 is null".
            if (filepath != null)
            {
                PdfReader pdfReader = null;
                try
                {
                    pdfReader = new PdfReader(filepath);
                    AcroFields acroFields = pdfReader.AcroFields;
                    if (acroFields != null)
                    {
                        PdfPkcs7 checkResult = acroFields.VerifySignature(sealname);
                        if (checkResult != null)
                            return checkResult;
                       
                        return null;
                    }
                   
                    return null;
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    if (File.Exists(filepath))
                    {
                        pdfReader.Close();
                    }
                }
            }
            else
                throw new Exception("PdfPkcs7 is null");
        }

        /// <summary>
        /// Verifies every signature with iTextSharp and returns a serialized Return whose Result
        /// holds one text record per signature, each ending in "||". For example, one valid seal
        /// gives "signatureName:Sig1,result:True,location:...,signDate:...,dn:...||". With no
        /// signatures Result is the empty string and Code is still "0".
        /// </summary>
        public string VerifyAdobeSignature(string pdfFile)
        {
            Return result = new Return();
            string returns = "";
            if (pdfFile != null)
            {
                PdfReader reader = null;
                try { 
                    reader = new PdfReader(pdfFile);
                    AcroFields af = reader.AcroFields;
                    AcroFields afs = reader.AcroFields;
                    List<string> names = new List<string>(afs.GetSignatureNames());
                    foreach (string name in names)
                    {
                        if (afs != null)
                        {
                            PdfPkcs7 pkcs7 = afs.VerifySignature(name);
                            if (pkcs7 != null)
                            {
                                returns += "signatureName:" + name + ",";
                                // Verify checks the signature against the signed content, and its
                                // bool is printed as "True" or "False".
                                returns += "result:" + pkcs7.Verify().ToString() + ",";
                                returns += "location:" + pkcs7.Location + ",";
                                // SignDate is converted to the process's local time zone before
                                // formatting, so this text depends on the server's zone and
                                // culture.
                                returns += "signDate:" + pkcs7.SignDate.ToLocalTime().ToString() + ",";
                                returns += "dn:" + pkcs7.SigningCertificate.SubjectDN.ToString() + "||";
                            }
                        }
                        else
                        {
                            // This branch closes the reader and returns E0x05000002.
                            reader.Close();
                            result = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000002));
                            Globals.logger.Error(JsonConvert.SerializeObject(result));
                            return JsonConvert.SerializeObject(result);
                        }
                    }
                    reader.Close();
                    result.Code = "0";result.Message = null;result.Result = returns;
                    Globals.logger.Info(JsonConvert.SerializeObject(result));
                    return JsonConvert.SerializeObject(result);
                }
                catch (Exception e)
                {
                    if (reader != null)
                        reader.Close();
                    return HandleException(e, result);
                }
            }
            else
            {
                // A null path returns E0x05000001 without reading anything.
                result = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));//参数为空
                return JsonConvert.SerializeObject(result);
            }

        }

        /// <summary>
        ///旧接口，不要再用哈
        /// </summary>
        [Obsolete("PDFSeal.VerifyESeal")]
        public string SM2RSASealDetailsAndVerify(string filepath, string sealname)
        {
            // Verifies one seal and returns "0" when it verifies, "-1" when it fails, "-3" when
            // iTextSharp gives no PKCS#7 for an RSA seal, and "-2" when the form fields are null.
            // The algorithm path is chosen from the type CertUtils.GetCertType reports for a
            // certificate loaded from the signature's Contents bytes.
            if (filepath != null)
            {
                PdfReader pdfReader = null;
                try
                {
                    pdfReader = new PdfReader(filepath);
                    AcroFields acroFields = pdfReader.AcroFields;
                    if (acroFields != null)
                    {
                        PdfString pdfStringCert = acroFields.GetSignatureDictionary(sealname).GetAsString(PdfName.Contents);
                        // The certificate is built from the raw bytes of the Contents entry; the
                        // X509Certificate2 constructor throws if those bytes cannot be loaded.
                        System.Security.Cryptography.X509Certificates.X509Certificate2 pdfCert = new System.Security.Cryptography.X509Certificates.X509Certificate2(pdfStringCert.GetOriginalBytes());
                        string strCert = pdfCert.SubjectName.Name;
                        string certType = CertUtils.GetCertType(pdfCert);
                        if (certType.Contains("SM2"))
                        {
                            //签章是SM2算法时
                            var strs = UTCEnDe.split(pdfStringCert.ToString(), "UTCSIG", true);
                            // For SM2 seals, the Contents string is split at the "UTCSIG" marker
                            // and the second piece is verified by UTCCrypt.VerifyMsg. Its JSON
                            // reply counts as success only when its Code is "0".
                            string verifyResultJson = new UTCCrypt.UTCCrypt().VerifyMsg(strs[1]);

                            if (((JObject)JsonConvert.DeserializeObject(verifyResultJson))["Code"].ToString().Equals("0"))
                            {
                                return "0";
                            }
                            else
                            {
                                Globals.logger.Error(verifyResultJson);
                                return "-1";
                            }


                        }
                        else
                        {
                            //签章是RSA算法时
                            PdfPkcs7 checkResult = acroFields.VerifySignature(sealname);
                            // RSA seals go through iTextSharp's own PKCS#7 verification instead.
                            if (checkResult != null)
                            {
                                if (checkResult.Verify())
                                    return "0";
                                else
                                    return "-1";
                            }
                            else
                                return "-3";
                        }
                    }
                    else
                        return "-2";
                }
                catch (Exception e)
                {
                    // Exceptions, such as a seal name with no signature dictionary, propagate to
                    // the caller after the finally block closes the reader.
                    throw e;
                }
                finally
                {
                    if (File.Exists(filepath))
                    {
                        pdfReader.Close();
                    }
                }
            }
            else
                throw new Exception("PdfPkcs7 is null");
        }

        /// <summary>
        /// 验证pdf中所有电子印章(可以验证旧接口生成的有端对端安全的电子印章)
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        [Obsolete("PDFSeal.VerifyESeal")]
        public string SigSM2RSASealDetailsAndVerify(string filepath)
        {
            // Builds a JSON array with one object per seal, in GetSignatureNames order. Each
            // object holds result ("True" or "False"), dn (certificate subject), sigTime (the M
            // string) and aftertime (NotBefore and NotAfter joined with "--"). An RSA seal with no
            // PKCS#7 adds no entry, so the array can be shorter than the seal list; "-2" means the
            // form fields were null.
            if (filepath != null)
            {

                PdfReader pdfReader = null;
                try
                {
                    pdfReader = new PdfReader(filepath);
                    AcroFields acroFields = pdfReader.AcroFields;
                    if (acroFields != null)
                    {
                        var sealnamelist = acroFields.GetSignatureNames();
                        JArray jarray = new JArray();
                        foreach (var sealname in sealnamelist)
                        {
                            PdfDictionary dicSealName = acroFields.GetSignatureDictionary(sealname);
                            PdfString pdfStringCert = dicSealName.GetAsString(PdfName.Contents);
                            // sigTime keeps the full PDF date text, not the 14-digit form used by
                            // CheckSealNameIsLast.
                            PdfString pdfSealTime = dicSealName.GetAsString(PdfName.M);
                            System.Security.Cryptography.X509Certificates.X509Certificate2 pdfCert = new System.Security.Cryptography.X509Certificates.X509Certificate2(pdfStringCert.GetOriginalBytes());
                            string strCert = pdfCert.SubjectName.Name;
                            string certType = CertUtils.GetCertType(pdfCert);
                            bool result = false;
                            if (certType.Contains("SM2"))
                            {
                                JObject item = new JObject();
                                //签章是SM2算法时
                                var strs = UTCEnDe.split(pdfStringCert.ToString(), "UTCSIG", true);
                                string verifyResultJson = new UTCCrypt.UTCCrypt().VerifyMsg(strs[1]);

                                // A failed SM2 verification is logged with the full reply and
                                // recorded as "False"; the loop goes on to the next seal.
                                if (((JObject)JsonConvert.DeserializeObject(verifyResultJson))["Code"].ToString().Equals("0"))
                                {
                                    result = true;
                                }
                                else
                                {
                                    result = false;
                                    Globals.logger.Error(verifyResultJson);
                                }
                                item.Add("result", result.ToString());
                                item.Add("dn", pdfCert.SubjectName.Name);
                                item.Add("sigTime", pdfSealTime.ToString());
                                item.Add("aftertime", pdfCert.NotBefore.ToString() + "--" + pdfCert.NotAfter.ToString());
                                jarray.Add(item);

                            }
                            else
                            {
                                JObject item = new JObject();
                                //签章是RSA算法时
                                PdfPkcs7 checkResult = acroFields.VerifySignature(sealname);
                                if (checkResult != null)
                                {
                                    // For RSA seals the result is iTextSharp's Verify outcome.
                                    result = checkResult.Verify();
                                    item.Add("result", result.ToString());
                                    item.Add("dn", pdfCert.SubjectName.Name);
                                    item.Add("sigTime", pdfSealTime.ToString());
                                    item.Add("aftertime", pdfCert.NotBefore.ToString() + "--" + pdfCert.NotAfter.ToString());
                                    jarray.Add(item);
                                }
                            }
                        }
                        return JsonConvert.SerializeObject(jarray);
                    }
                    else
                        return "-2";
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    if (File.Exists(filepath))
                    {
                        pdfReader.Close();
                    }
                }
            }
            else
                throw new Exception("PdfPkcs7 is null");
        }


        /// <summary>
        /// 验证pdf中指定电子印章(可以验证旧接口生成的有端对端安全的电子印章)
        /// </summary>
        /// <param name="filepath"></param>
        /// <returns></returns>
        [Obsolete("PDFSeal.VerifyESeal")]
        public string SigSM2RSASealDetailsAndVerify(string filepath, string sealname)
        {
            // Runs the same checks as the all-seal overload for one named seal and returns a
            // single JSON object. That object also carries the certificate's raw DER bytes in
            // Base64 under "cert". It returns "-3" when an RSA seal yields no PKCS#7 and "-2" when
            // the form fields are null.
            if (filepath != null)
            {
                PdfReader pdfReader = null;
                try
                {
                    pdfReader = new PdfReader(filepath);
                    AcroFields acroFields = pdfReader.AcroFields;
                    if (acroFields != null)
                    {

                        PdfDictionary dicSealName = acroFields.GetSignatureDictionary(sealname);
                        PdfString pdfStringCert = dicSealName.GetAsString(PdfName.Contents);
                        PdfString pdfSealTime = dicSealName.GetAsString(PdfName.M);
                        System.Security.Cryptography.X509Certificates.X509Certificate2 pdfCert = new System.Security.Cryptography.X509Certificates.X509Certificate2(pdfStringCert.GetOriginalBytes());
                        string strCert = pdfCert.SubjectName.Name;
                        string certType = CertUtils.GetCertType(pdfCert);
                        bool result = false;
                        if (certType.Contains("SM2"))
                        {
                            JObject item = new JObject();
                            //签章是SM2算法时
                            var strs = UTCEnDe.split(pdfStringCert.ToString(), "UTCSIG", true);
                            string verifyResultJson = new UTCCrypt.UTCCrypt().VerifyMsg(strs[1]);

                            if (((JObject)JsonConvert.DeserializeObject(verifyResultJson))["Code"].ToString().Equals("0"))
                            {
                                result = true;
                            }
                            else
                            {
                                result = false;
                                Globals.logger.Error(verifyResultJson);
                            }
                            item.Add("result", result.ToString());
                            item.Add("dn", pdfCert.SubjectName.Name);
                            item.Add("sigTime", pdfSealTime.ToString());
                            item.Add("aftertime", pdfCert.NotBefore.ToString() + "--" + pdfCert.NotAfter.ToString());
                            item.Add("cert", Convert.ToBase64String(pdfCert.RawData));
                            // The SM2 object is returned even when verification failed, so only
                            // its result field shows the outcome.
                            return JsonConvert.SerializeObject(item);

                        }
                        else
                        {
                            JObject item = new JObject();
                            //签章是RSA算法时
                            PdfPkcs7 checkResult = acroFields.VerifySignature(sealname);
                            if (checkResult != null)
                            {
                                result = checkResult.Verify();
                                item.Add("result", result.ToString());
                                item.Add("dn", pdfCert.SubjectName.Name);
                                item.Add("sigTime", pdfSealTime.ToString());
                                item.Add("aftertime", pdfCert.NotBefore.ToString() + "--" + pdfCert.NotAfter.ToString());
                                item.Add("cert", Convert.ToBase64String(pdfCert.RawData));
                                return JsonConvert.SerializeObject(item);
                            }
                            else
                            {
                                return "-3";
                            }

                        }
                    }
                    else
                        return "-2";
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    if (File.Exists(filepath))
                    {
                        pdfReader.Close();
                    }
                }
            }
            else
                throw new Exception("PdfPkcs7 is null");
        }
        #endregion
    }
}
