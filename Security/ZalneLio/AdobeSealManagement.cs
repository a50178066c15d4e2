/*
 * Removes, lists, locates and verifies the signature fields ("seals") of PDF files with
 * iTextSharp, and reports results as status strings or as serialized Return JSON. Most methods
 * that change a file open it with a PdfReader, write through a PdfStamper in append mode to a
 * temporary file, close every handle, then call ChangeFile with the original path. Which seal may
 * be removed is decided by comparing the modification time M in each signature dictionary. The
 * shared deleteseal field links the steps: the clearing methods set it to "1" on success, and both
 * RemoveSealFild overloads act only when it holds "1", so a clearing call must come first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using PRIDEVIOCrypt;
using ZalneLio.Cert;
using ZalneLio.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ZalneLio
{
    public partial class AdobeSeal
    {
        /// <summary>
        /// Clears the signature field sealname only if its M time is the latest of all signatures
        /// in the file. Returns "200" when cleared, "301" when ClearSignatureField refused, "300"
        /// when another signature is newer, or the exception's message, source and stack trace
        /// joined by "||".
        /// </summary>
        public string RemoveSealDetails(string filepath, string sealname)
        {
            string result = "";
            // Output goes to a system temp file so that filepath stays open for reading until the
            // stamper is done; the temp file replaces filepath only on the clearing branch and is
            // deleted otherwise.
            string tmpfile = Path.GetTempFileName();
            PdfReader reader = null;
            FileStream fos = null;
            try
            {
                reader = new PdfReader(filepath);
                fos = new FileStream(tmpfile, FileMode.Create);
                // Append mode writes an incremental update after the existing bytes, so earlier
                // revisions and the other signatures' signed byte ranges are left as they were.
                PdfStamper stamper = new PdfStamper(reader, fos, '\0', true);

                AcroFields afs = stamper.AcroFields;
                List<string> names = afs.GetSignatureNames();
                DateTime dt = new DateTime();
                int i = 0;
                foreach (string s in names)
                {
                    // Turns the M string into a DateTime: it takes the text MidStrEx returns for
                    // the ":" and "+" delimiters, then inserts '-' after the year and month, a
                    // separator at FILEIDLEN, and ':' between hours, minutes and seconds, so that
                    // Convert.ToDateTime can parse it.
                    DateTime curFindDateTime = Convert.ToDateTime((afs.GetSignatureDictionary(s).GetAsString(PdfName.M).ToString().MidStrEx(":", "+")).Insert(4, "-").Insert(7, "-").Insert(FILEIDLEN, " ").Insert(13, ":").Insert(16, ":"));
                    // The counter only marks the first signature, whose time seeds dt; after that
                    // dt keeps the maximum. Example: times t1 < t3 < t2 in list order give dt =
                    // t1, then t2, and t3 does not replace it.
                    if (i == 0)
                    {
                        dt = curFindDateTime;
                        i++;
                    }
                    else
                    {
                        if (curFindDateTime.CompareTo(dt) > 0)
                        {
                            dt = curFindDateTime;
                        }
                    }
                }
                // sealname's time is parsed the same way; a name with no signature dictionary
                // makes this chain throw, and the catch returns the exception text.
                DateTime findByNameDateTime = Convert.ToDateTime((afs.GetSignatureDictionary(sealname).GetAsString(PdfName.M).ToString().MidStrEx(":", "+")).Insert(4, "-").Insert(7, "-").Insert(FILEIDLEN, " ").Insert(13, ":").Insert(16, ":"));

                // Equal times mean sealname is the newest signature or shares the newest time;
                // only then is it cleared.
                if (findByNameDateTime.CompareTo(dt) == 0)
                {
                    if (afs.ClearSignatureField(sealname))
                    {
                        // RemoveXfa drops any XFA form data, so viewers render from the AcroForm
                        // fields changed here.
                        afs.RemoveXfa();
                        // After clearing, the merged, widget and value dictionaries of the field's
                        // first instance each lose their field and annotation keys through
                        // ClearSignatureDictionary.
                        AcroFields.Item curr = afs.GetFieldItem(sealname);
                        ClearSignatureDictionary(curr.GetMerged(0));
                        ClearSignatureDictionary(curr.GetWidget(0));
                        ClearSignatureDictionary(curr.GetValue(0));
                        result = "200";
                        // deleteseal = "1" lets a later RemoveSealFild call remove the emptied
                        // field itself.
                        deleteseal = "1";
                    }
                    else
                    {
                        result = "301";
                    }
                    // With CloseStream set, stamper.Close also closes fos, so the fos.Close that
                    // follows is a repeat close.
                    stamper.Writer.CloseStream = true;
                    stamper.Close();
                    reader.Close();
                    fos.Close();
                    // ChangeFile is called only after the stamper, reader and fos are closed, so
                    // no handle is still open on either path.
                    tmpfile.ChangeFile(filepath);
                }
                else
                {
                    // When the seal is not the newest, the stamper is still closed to release the
                    // reader and the temp stream; the temp file is then deleted and filepath is
                    // left as it was.
                    stamper.Close();
                    reader.Close();
                    fos.Close();
                    result = "300";
                    File.Delete(tmpfile);
                }
            }
            catch (Exception e)
            {
                // The exception text is returned rather than rethrown, so callers must tell it
                // apart from the status codes.
                result = e.Message + "||" + e.Source + "||" + e.StackTrace;
                if (fos != null) fos.Close();
                if (reader != null) reader.Close();
                File.Delete(tmpfile);
            }
            return result;
        }

        /// <summary>
        /// This variant takes an already opened reader and closes it on every path, so the caller
        /// must not use pdfReader afterwards. The newest check re-reads filepath from disk rather
        /// than using pdfReader, so both must refer to the same file. Unlike the path overload, it
        /// does not strip the field dictionaries.
        /// </summary>
        public string RemoveSealDetails(PdfReader pdfReader, string filepath, string sealname)
        {
            string result = "";
            string tmpfile = Path.GetTempFileName();
            FileStream fos = null;
            try
            {
                // FileShare.ReadWrite lets other handles open the temp file while this stream
                // holds it.
                fos = new FileStream(tmpfile, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                PdfStamper stamper = new PdfStamper(pdfReader, fos, '\0', true);

                AcroFields afs = stamper.AcroFields;
                // CheckSealNameIsLast opens filepath with its own reader; if sealname has no
                // signature dictionary it throws, and the catch below handles that.
                bool isLast = CheckSealNameIsLast(filepath, sealname);
                Console.WriteLine("是否是最新章---" + isLast.ToString());

                if (isLast)
                {
                    if (afs.ClearSignatureField(sealname))
                    {
                        result = "200";
                        deleteseal = "1";
                    }
                    else
                    {
                        result = "301";
                    }
                    stamper.Close();
                    pdfReader.Close();
                    fos.Close();

                    tmpfile.ChangeFile(filepath);
                }
                else
                {
                    stamper.Close();
                    pdfReader.Close();
                    fos.Close();
                    result = "300";
                }
            }
            catch (Exception e)
            {
                pdfReader.Close();
                fos.Close();
                // A failure while deleting the temp file returns that error instead of the
                // original exception's text.
                try
                {
                    File.Delete(tmpfile);
                }
                catch (Exception ex)
                {
                    return ex.Message + "||" + ex.Source + "||" + ex.StackTrace;
                }
                result = e.Message + "||" + e.Source + "||" + e.StackTrace;
            }
            return result;
        }

        /// <summary>
        /// Clears and then removes every signature field in one stamper pass. result is overwritten
        /// for each signature: "200" when clearing and removal both succeed, "301" when clearing
        /// fails, and unchanged when only the removal fails. With no signatures it stays "". The
        /// temp file sits next to the original as filepath + ".tmp".
        /// </summary>
        public string ClearSeals(string filepath)
        {
            string result = "";
            string tmpfile = filepath + ".tmp";
            try
            {
                PdfReader reader = new PdfReader(filepath);
                FileStream fos = new FileStream(tmpfile, FileMode.Create);
                PdfStamper stamper = new PdfStamper(reader, fos, '\0', true);

                AcroFields afs = stamper.AcroFields;
                foreach (string s in afs.GetSignatureNames())
                {
                    if (afs.ClearSignatureField(s))
                    {
                        // RemoveField runs only after a successful clear, so a field that could
                        // not be cleared stays in the form.
                        if (afs.RemoveField(s))
                        {
                            result = "200";
                            deleteseal = "1";
                        }
                    }
                    else
                    {
                        result = "301";
                    }
                }

                stamper.Close();
                reader.Close();
                fos.Close();

                tmpfile.ChangeFile(filepath);
            }
            catch (Exception exception)
            {
                result = exception.Message + "||" + exception.Source + "||" + exception.StackTrace;
                File.Delete(tmpfile);
            }
            return result;
        }

        /// <summary>
        /// Removes every signature field, then replaces the temp file's content with the revision
        /// belonging to the first name GetSignatureNames returns. result is overwritten for each
        /// field in the same way as in ClearSeals.
        /// </summary>
        public string ClearSealsFields(string filepath)
        {
            string result = "";
            string tmpfile = filepath + ".tmp";
            try
            {
                PdfReader reader = new PdfReader(filepath);
                FileStream fos = new FileStream(tmpfile, FileMode.Create);
                PdfStamper stamper = new PdfStamper(reader, fos, '\0', true);
                AcroFields acroFields = stamper.AcroFields;

                List<string> sigNames = acroFields.GetSignatureNames();
                foreach (string sigName in sigNames)
                {
                    if (acroFields.RemoveField(sigName))
                    {
                        result = "200";
                        deleteseal = "1";
                    }
                    else
                    {
                        result = "301";
                    }
                }

                // The earliest seal's revision, whatever its name, is the content before any seal.
                if (sigNames.Count > 0)
                {
                    Stream processreader = acroFields.ExtractRevision(sigNames[0]);
                    // SetLength(0) discards what the stamper has written to the temp file so far.
                    // The loop then copies the revision stream in 8192-byte chunks until Read
                    // returns 0, so the temp file holds only that revision.
                    fos.SetLength(0);
                    byte[] buf = new byte[8192]; int n;
                    while ((n = processreader.Read(buf, 0, buf.Length)) > 0) fos.Write(buf, 0, n);
                    fos.Flush();
                    processreader.Close();
                }
                // Only fos and reader are closed here; the file handed to ChangeFile is whatever
                // fos holds at this point.
                fos.Close();
                reader.Close();

                tmpfile.ChangeFile(filepath);
            }
            catch (Exception exception)
            {
                result = exception.Message + "||" + exception.Source + "||" + exception.StackTrace;
                File.Delete(tmpfile);
            }
            return result;
        }

        /// <summary>
        /// Clears the seal sealname when it is the newest signature and reports the outcome as a
        /// serialized Return object. Null or empty arguments return CODECLA.E0x05000001 without
        /// opening the file. A seal that is not the newest returns CODECLA.E0x05000008, and the
        /// file is not replaced.
        /// </summary>
        public string DeleteSigBySealID(string filepath,string sealname)
        {
            Return ret = new Return();
            if (filepath == null || sealname ==null || filepath.Equals("") || sealname .Equals(""))
            {
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                return JsonConvert.SerializeObject(ret);
            }

            string tmpfile = Path.GetTempFileName();
            PdfReader reader = null;
            FileStream fos = null;
            AcroFields acroFields = null;
            try
            {
                reader = new PdfReader(filepath);
                AcroFields afs = reader.AcroFields;
                fos = new FileStream(tmpfile, FileMode.Create);
                PdfStamper stamper = new PdfStamper(reader, fos, '\0', true);
                acroFields = stamper.AcroFields;
                // Both checks read dates from the stamper's AcroFields, so no second reader is
                // opened. GetLatSecondSealName throws when there are no signatures or when two
                // share the same time, and that exception goes to the catch.
                bool isLast = CheckSealNameIsLast(acroFields, sealname);
                string lastSealName = GetLatSecondSealName(acroFields);
                if (isLast)
                {
                    // Clearing happens only when sealname is also the name GetLatSecondSealName
                    // returns. With a single signature that is the only name, so the newest seal
                    // is cleared. When the names differ, the stamper is still closed, the file is
                    // replaced and success is reported.
                    if (lastSealName.Equals(sealname))
                    {
                        if (acroFields.ClearSignatureField(sealname))
                        {
                            acroFields.RemoveXfa();
                        }
                        else
                        {
                            ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000008));
                            Globals.logger.Error("Clear失败");
                            return JsonConvert.SerializeObject(ret);
                        }

                        AcroFields.Item curr = acroFields.GetFieldItem(sealname);
                        ClearSignatureDictionary(curr.GetMerged(0));
                        ClearSignatureDictionary(curr.GetWidget(0));
                        ClearSignatureDictionary(curr.GetValue(0));
                    }
                    stamper.Close();
                    fos.Close();
                    reader.Close();

                    tmpfile.ChangeFile(filepath);
                    // Code "0" with Result "success" is the success shape; Message is set to null
                    // explicitly on the fresh Return.
                    ret.Code = "0";
                    ret.Message = null;
                    ret.Result = "success";
                    Globals.logger.Info(JsonConvert.SerializeObject(ret));
                    return JsonConvert.SerializeObject(ret);
                }
                else
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000008));
                    Globals.logger.Error(JsonConvert.SerializeObject(ret));
                    return JsonConvert.SerializeObject(ret);
                }
            }
            catch (Exception e)
            {
                // Cleanup has its own try. If fos or reader was never created, or if closing or
                // deleting fails, that exception is reported through HandleException instead of
                // the original one.
                try
                {
                    fos.Close();
                    reader.Close();
                    File.Delete(tmpfile);
                }
                catch (Exception ex)
                {
                    return HandleException(ex, ret);
                }
                return HandleException(e, ret);
            }
        }

        /// <summary>
        /// Strips the keys that mark a dictionary as a signature form field or describe it as an
        /// annotation: field type, name, flags, type, subtype, page, default resources, child
        /// fields, default appearance and signature flags. F is removed and then put back as 4, so
        /// the dictionary ends with F = 4 whatever it held before. Callers pass the merged, widget
        /// and value dictionaries in turn.
        /// </summary>
        private static void ClearSignatureDictionary(PdfDictionary dic)
        {
            dic.Remove(PdfName.FT);
            dic.Remove(PdfName.T);
            dic.Remove(PdfName.F);
            dic.Remove(PdfName.TYPE);
            dic.Remove(PdfName.SUBTYPE);
            dic.Remove(PdfName.P);
            dic.Remove(PdfName.DR);
            dic.Remove(PdfName.FIELDS);
            dic.Remove(PdfName.DA);
            dic.Remove(PdfName.SIGFLAGS);
            dic.Put(PdfName.F, new PdfNumber(4));
        }

        /// <summary>
        /// Validates filepath, opens a stamper in append mode and, without changing any field,
        /// closes the temp stream and the reader, calls ChangeFile and returns the success JSON.
        /// Errors go through HandleException as in the two-argument overload.
        /// </summary>
        public string DeleteSigBySealID(string filepath)
        {
            Return ret = new Return();
            if (filepath == null || filepath.Equals(""))
            {
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                return JsonConvert.SerializeObject(ret);
            }

            string tmpfile = Path.GetTempFileName();
            PdfReader reader = null;
            FileStream fos = null;
            try
            {
                reader = new PdfReader(filepath);
                AcroFields afs = reader.AcroFields;
                fos = new FileStream(tmpfile, FileMode.Create);
                PdfStamper stamper = new PdfStamper(reader, fos, '\0', true);
                AcroFields acroFields = stamper.AcroFields;
                fos.Close();
                reader.Close();

                tmpfile.ChangeFile(filepath);

                ret.Code = "0";
                ret.Message = null;
                ret.Result = "success";
                Globals.logger.Info(JsonConvert.SerializeObject(ret));
                return JsonConvert.SerializeObject(ret);
            }
            catch (Exception e)
            {
                try
                {
                    fos.Close();
                    reader.Close();
                    File.Delete(tmpfile);
                }
                catch (Exception ex)
                {
                    return HandleException(ex, ret);
                }
                return HandleException(e, ret);
            }
        }

        /// <summary>
        /// Removes the field sealname only when deleteseal is "1", that is, after a clearing method
        /// in this object has succeeded; otherwise it returns "301" without opening the file. The
        /// result starts as "200" and is overwritten on every path that opens the file.
        /// </summary>
        public string RemoveSealFild(string filepath, string sealname)
        {
            string result = "200";
            if (deleteseal.Equals("1"))
            {
                string tmpfile = Path.GetTempFileName();
                try
                {
                    PdfReader reader = new PdfReader(filepath);
                    FileStream fos = new FileStream(tmpfile, FileMode.Create);
                    PdfStamper stamper = new PdfStamper(reader, fos, '\0', true);

                    AcroFields afs = stamper.AcroFields;
                    AcroFields.Item ai = afs.GetFieldItem(sealname);
                    // GetPage(0) is the page of the field's first widget. RemoveField with that
                    // page removes only the widgets on that page and leaves any widgets of the
                    // field on other pages.
                    int pageNum = ai.GetPage(0);
                    if (afs.RemoveField(sealname, pageNum))
                    {
                        result = "200";
                    }
                    else
                    {
                        result = "301";
                    }
                    stamper.Close();
                    reader.Close();

                    tmpfile.ChangeFile(filepath);
                }
                catch (Exception e)
                {
                    result = e.Message + "||" + e.Source + "||" + e.StackTrace;
                    File.Delete(tmpfile);
                }
            }
            else
            {
                result = "301";
            }
            return result;
        }

        /// <summary>
        /// Acts only when deleteseal is "1" and calls RemoveField without a page, so the field is
        /// removed from every page. pdfReader is closed on every path, so callers must not reuse
        /// it. The temp file is filepath + ".ftmp".
        /// </summary>
        public string RemoveSealFild(PdfReader pdfReader, string filepath, string sealname)
        {
            string result = "-1";
            string tmpfile = filepath + ".ftmp";
            FileStream fos = null;
            try
            {
                if (deleteseal.Equals("1"))
                {
                    fos = new FileStream(tmpfile, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                    PdfStamper stamper = new PdfStamper(pdfReader, fos, '\0', true);
                    AcroFields afs = stamper.AcroFields;
                    if (afs.RemoveField(sealname))
                    {
                        result = "200";
                    }
                    else
                    {
                        result = "301";
                    }
                    stamper.Close();
                    pdfReader.Close();
                    fos.Close();

                    tmpfile.ChangeFile(filepath);
                }
                else
                {
                    // When deleteseal is not "1", nothing is written: the reader is closed, any
                    // leftover .ftmp file is deleted and "301" is returned; a failed delete
                    // returns its error text instead. fos is still null on this branch.
                    pdfReader.Close();
                    if (fos != null)
                    {
                        fos.Close();
                    }
                    try
                    {
                        File.Delete(tmpfile);
                    }
                    catch (Exception ex)
                    {
                        return ex.Message + "||" + ex.Source + "||" + ex.StackTrace;
                    }
                    result = "301";
                }
            }
            catch (Exception e)
            {
                // The catch closes only the reader and returns the exception text.
                pdfReader.Close();
                result = e.Message + "||" + e.Source + "||" + e.StackTrace;
            }
            return result;
        }

        /// <summary>
        /// Returns the signature field names as iText reports them, or null when the file cannot be
        /// opened or read.
        /// </summary>
        public List<string> GetAllSealNames(string filepath)
        {
            try
            {
                PdfReader reader = new PdfReader(filepath);
                AcroFields afs = reader.AcroFields;
                List<string> names = afs.GetSignatureNames();
                reader.Close();
                return names;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns one dictionary per widget of sealname with the keys page, pageWidth, pageHeight,
        /// left, bottom, imageWidth and imageHeight, all in PDF points measured from the lower-left
        /// corner. The page size comes from GetPageSize, which ignores page rotation, unlike
        /// GetSealNamesBySealPosition. Any failure returns null.
        /// </summary>
        public IList<Dictionary<string, float>> GetSealPosition(string filepath, string sealname)
        {
            try
            {
                PdfReader reader = new PdfReader(filepath);
                AcroFields afs = reader.AcroFields;
                IList<AcroFields.FieldPosition> positions = afs.GetFieldPositions(sealname);
                IList<Dictionary<string, float>> retlist = new List<Dictionary<string, float>>();
                foreach (AcroFields.FieldPosition position in positions)
                {
                    Dictionary<string, float> ret = new Dictionary<string, float>();
                    int page = position.page;

                    iTextSharp.text.Rectangle cropBox = reader.GetPageSize(page);
                    float pageWidth = cropBox.Width;
                    float pageHeight = cropBox.Height;

                    float left = position.position.Left;
                    float bottom = position.position.Bottom;
                    float imageWidth = position.position.Width;
                    float imageHeight = position.position.Height;

                    // The page number is stored as a float because every value in the dictionary
                    // shares the float type.
                    ret.Add("page", page);
                    ret.Add("pageWidth", pageWidth);
                    ret.Add("pageHeight", pageHeight);
                    ret.Add("left", left);
                    ret.Add("bottom", bottom);
                    ret.Add("imageWidth", imageWidth);
                    ret.Add("imageHeight", imageHeight);

                    retlist.Add(ret);
                }
                reader.Close();
                return retlist;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Hit-tests a point given as fractions of the page: selectleft is a fraction of the width
        /// and selectbottom a fraction of the height, both from the lower-left corner. Every
        /// signature whose widget on that page contains the point, edges included, is returned, so
        /// overlapping seals give several names. Errors are written to the console and the names
        /// found so far are returned.
        /// </summary>
        public List<string> GetSealNamesBySealPosition(string filepath, int page, float selectleft, float selectbottom)
        {
            List<string> retlist = new List<string>();
            PdfReader reader = null;
            try
            {
                reader = new PdfReader(filepath);
                AcroFields afs = reader.AcroFields;
                List<string> names = afs.GetSignatureNames();
                for (int m = 0; m < names.Count; m++)
                {
                    string name = names[m];
                    IList<AcroFields.FieldPosition> positions = afs.GetFieldPositions(name);
                    for (int n = 0; n < positions.Count; n++)
                    {
                        AcroFields.FieldPosition position = positions[n];
                        if (position.page == page)
                        {
                            // GetPageSizeWithRotation swaps width and height on pages rotated by
                            // 90 or 270 degrees.
                            iTextSharp.text.Rectangle cropBox = reader.GetPageSizeWithRotation(position.page);
                            float pageWidth = cropBox.Width;
                            float pageHeight = cropBox.Height;

                            float left = position.position.Left;
                            float bottom = position.position.Bottom;
                            float imageWidth = position.position.Width;
                            float imageHeight = position.position.Height;

                            // Example: a page 600 points wide with a widget at left 150 and width
                            // 60 gives tleft 0.25 and tright 0.35, so selectleft 0.30 falls inside
                            // horizontally. The vertical test works the same way with bottom,
                            // height and page height.
                            float tleft = left / pageWidth;
                            float tbottom = bottom / pageHeight;
                            float tright = (left + imageWidth) / pageWidth;
                            float ttop = (bottom + imageHeight) / pageHeight;
                            if (selectleft >= tleft && selectleft <= tright && selectbottom >= tbottom && selectbottom <= ttop)
                            {
                                retlist.Add(name);
                            }
                        }
                    }
                }
                reader.Close();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                Console.WriteLine(e.Source);
                Console.WriteLine(e.StackTrace);
                if (reader != null)
                {
                    if (File.Exists(filepath))
                        reader.Close();
                }
            }
            return retlist;
        }

        /// <summary>
        /// Reports whether sealname's M time is the latest among all signatures, reading its own
        /// copy of filepath. Ties count as latest, so two seals with the same time both return
        /// true. Exceptions, including the one raised when sealname has no signature dictionary,
        /// are rethrown to the caller.
        /// </summary>
        public bool CheckSealNameIsLast(string filepath, string sealname)
        {
            PdfReader reader = null;
            try
            {
                reader = new PdfReader(filepath);
                AcroFields afs = reader.AcroFields;

                PdfDictionary sigduct = afs.GetSignatureDictionary(sealname);
                String curDate = "";
                curDate = sigduct.GetDirectObject(PdfName.M).ToString();
                // Split(':')[1] takes the part after "D:", and Substring(0, 14) keeps the
                // fixed-width YYYYMMDDHHmmSS digits and drops any time-zone offset. Every key has
                // the same 14-digit width, so string order matches time order, which list.Sort
                // relies on.
                curDate = curDate.Split(':')[1];
                curDate = curDate.Substring(0, 14);

                List<string> list = new List<string>();

                List<string> names = afs.GetSignatureNames();
                string date = "";
                foreach (string s in names)
                {
                    date = afs.GetSignatureDictionary(s).GetDirectObject(PdfName.M).ToString();
                    date = date.Split(':')[1];
                    date = date.Substring(0, 14);
                    list.Add(date);
                }
                list.Sort();

                // After the ascending sort, the last entry is the newest time among all
                // signatures.
                String finadDate = list[list.Count - 1];

                if (curDate.Equals(finadDate))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (reader != null)
                {
                    if (File.Exists(filepath))
                        reader.Close();
                }
            }
        }

        /// <summary>
        /// Runs the same test as the path overload, but on AcroFields the caller already holds, so
        /// no file is opened or closed here.
        /// </summary>
        public bool CheckSealNameIsLast(AcroFields afs, string sealname)
        {
            try
            {
                PdfDictionary sigduct = afs.GetSignatureDictionary(sealname);
                String curDate = "";
                curDate = sigduct.GetDirectObject(PdfName.M).ToString();
                curDate = curDate.Split(':')[1];
                curDate = curDate.Substring(0, 14);

                List<string> list = new List<string>();

                List<string> names = afs.GetSignatureNames();
                string date = "";
                foreach (string s in names)
                {
                    date = afs.GetSignatureDictionary(s).GetDirectObject(PdfName.M).ToString();
                    date = date.Split(':')[1];
                    date = date.Substring(0, 14);
                    list.Add(date);
                }
                list.Sort();

                String finadDate = list[list.Count - 1];

                if (curDate.Equals(finadDate))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Returns the entries of dic ordered by key, largest first, and then empties dic, so
        /// callers must not read dic afterwards. With 14-digit time keys, this puts the newest
        /// signature first.
        /// </summary>
        private List<KeyValuePair<string, string>> sorts(Dictionary<string, string> dic)
        {
            List<KeyValuePair<string, string>> dicList = new List<KeyValuePair<string, string>>(dic);
            dicList.Sort(delegate (KeyValuePair<string, string> s1, KeyValuePair<string, string> s2)
            {
                return s2.Key.CompareTo(s1.Key);
            }
                );
            dic.Clear();
            return dicList;

        }

        /// <summary>
        /// Returns the name at index 1 of the newest-first order, the second-newest signature,
        /// except that a single signature returns names[0]. Times are the same 14-digit keys used
        /// in CheckSealNameIsLast. No signatures, or two signatures with the same time, end in an
        /// exception whose text is the inner exception's ToString.
        /// </summary>
        public string GetLatSecondSealName(AcroFields afs)
        {
            try
            {
                Dictionary<string,string> d = new Dictionary<string, string>();
                List<string> names = afs.GetSignatureNames();

                if (names.Count > 0)
                {
                    String date = "";
                    foreach (string s in names)
                    {
                        date = afs.GetSignatureDictionary(s).GetDirectObject(PdfName.M).ToString();
                        date = date.Split(':')[1];
                        date = date.Substring(0, 14);
                        // Keys are the times and values are the names; Dictionary.Add throws on a
                        // second signature with an equal time.
                        d.Add(date, s);
                    }

                    if(d.Count >= 1)
                    {
                        if (d.Count == 1)
                        {
                            return names[0];
                        }
                        else
                        {
                            List<KeyValuePair<string, string>> sortedDic = sorts(d);
                            int index = 0;
                            foreach (var ds in sortedDic)
                            {
                                // Index 1 is the second entry of the list that sorts returned
                                // newest first.
                                if (index == 1)
                                {
                                    return ds.Value;
                                }
                                ++index;
                            }
                            throw new Exception("wrong index");
                        }
                    }
                    else
                    {
                        throw new Exception("no signature");
                    }
                    
                }
                else
                {
                    throw new Exception("no signature");
                }
            }
            catch (Exception exception)
            {
                throw new Exception(exception.ToString());
            }
        }

        /// <summary>
        /// Get the number of Seals through the file path
        /// </summary>
        private int GetSealNum(string filepath)
        {
            // This stamper is not in append mode, and its output goes to a throwaway file beside
            // the original that is deleted right after; only the count of signature names is kept.
            string tmpfile = filepath + ".numtmp";
            // Read original file to get PdfStamper
            PdfReader reader = new PdfReader(filepath);
            FileStream os = new FileStream(tmpfile, FileMode.Create);
            PdfStamper stamper = new PdfStamper(reader, os, '\0');

            // Get the signature names
            List<string> names = stamper.AcroFields.GetSignatureNames();

            // The stamper, reader and stream are closed before the delete so that the temp file is
            // not held open.
            stamper.Close();
            reader.Close();
            os.Close();
            File.Delete(tmpfile);
            return names.Count;
        }

        /// <summary>
        /// Verify Seal and Details
        /// </summary>
        public PdfPKCS7 SealDetailsAndVerify(string filepath, string sealname)
        {
            // Returns the PdfPKCS7 that iText builds for sealname without calling Verify, which is
            // left to the caller; returns null when VerifySignature gives none. A null filepath
            // throws instead of returning null.
            if (filepath != null)
            {
                PdfReader reader = null;
                try
                {
                    reader = new PdfReader(filepath);
                    AcroFields acroFields = reader.AcroFields;
                    if (acroFields != null)
                    {
                        PdfPKCS7 pkcs7 = acroFields.VerifySignature(sealname);
                        if (pkcs7 != null)
                        {
                            return pkcs7;
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                        return null;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    // The reader is closed in finally only while filepath still exists.
                    if (File.Exists(filepath))
                        reader.Close();
                }
            }
            else
            {
                throw new Exception("PdfPKCS7 is null");
            }
        }

        /// <summary>
        /// Builds one text record per signature (signatureName, the result of Verify, location,
        /// local signDate and subject DN), with fields split by "," and each record ended by "||".
        /// The text is returned as Result in a serialized Return with Code "0". A null path returns
        /// CODECLA.E0x05000001; other failures go through HandleException.
        /// </summary>
        public string VerifyAdobeSignature(string pdfFile)
        {
            Return ret = new Return();
            string result = "";
            if (pdfFile != null)
            {
                try
                {
                    PdfReader reader = new PdfReader(pdfFile);
                    AcroFields acroFields = reader.AcroFields;
                    List<string> names = acroFields.GetSignatureNames();

                    foreach (string name in names)
                    {
                        if (acroFields != null)
                        {
                            PdfPKCS7 pkcs7 = acroFields.VerifySignature(name);
                            // Signatures for which VerifySignature gives no PKCS#7 are skipped
                            // rather than reported.
                            if (pkcs7 != null)
                            {
                                result = result + "signatureName:" + name + ",";
                                result = result + "result:" + pkcs7.Verify().ToString() + ",";
                                result = result + "location:" + pkcs7.Location + ",";
                                // ToLocalTime makes the text follow the machine's time zone.
                                result = result + "signDate:" + pkcs7.SignDate.ToLocalTime().ToString() + ",";
                                result = result + "dn:" + pkcs7.SigningCertificate.SubjectDN.ToString() + "||";
                            }
                        }
                        else
                        {
                            ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000002));
                            Globals.logger.Error(JsonConvert.SerializeObject(ret));
                            return JsonConvert.SerializeObject(ret);
                        }
                    }

                    ret.Code = "0";
                    ret.Message = null;
                    ret.Result = result;
                    Globals.logger.Info(JsonConvert.SerializeObject(ret));
                    return JsonConvert.SerializeObject(ret);
                }
                catch (Exception ex)
                {
                    return HandleException(ex, ret);
                }
            }
            else
            {
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                return JsonConvert.SerializeObject(ret);
            }
        }

        /// <summary>
        /// Verify Seal and Details
        /// </summary>
        public string SM2RSASealDetailsAndVerify(string filepath, string sealname)
        {
            // Returns "0" for a valid signature, "-1" for a failed check, "-3" when iText yields
            // no PKCS#7 for a non-SM2 signature and "-2" when there are no AcroFields. Exceptions
            // are rethrown, and a null path throws.
            if (filepath != null)
            {
                PdfReader reader = null;
                try
                {
                    reader = new PdfReader(filepath);
                    AcroFields acroFields = reader.AcroFields;

                    if (acroFields != null)
                    {
                        PdfString pdfStr = acroFields.GetSignatureDictionary(sealname).GetAsString(PdfName.CONTENTS);

                        // The raw bytes of the signature's Contents entry go to X509Certificate2,
                        // and the certificate type text from CertUtils decides between the
                        // PRIDEVIOCrypt check and iText's PKCS#7 check.
                        X509Certificate2 certificate2 = new X509Certificate2(pdfStr.GetOriginalBytes());
                        if (CertUtils.GetCertType(certificate2).Contains("SM2"))
                        {
                            // For SM2 the Contents string is split on the "UTCSIG" marker and the
                            // second piece goes to VerifyMsg. That call answers with JSON; only a
                            // "Code" of "0" counts as verified, and other answers are logged.
                            string[] strs = pdfStr.ToString().split("UTCSIG", true);
                            PRIDEVIOCrypt.PRIDEVIOCrypt crypt = new PRIDEVIOCrypt.PRIDEVIOCrypt();
                            string isVerfy = crypt.VerifyMsg(strs[1]);
                            JObject result = (JObject)JsonConvert.DeserializeObject(isVerfy);
                            if (result["Code"].ToString().Equals("0"))
                            {
                                return "0";
                            }
                            else
                            {
                                Globals.logger.Error(isVerfy);
                                return "-1";
                            }
                        }
                        else
                        {
                            PdfPKCS7 pkcs7 = acroFields.VerifySignature(sealname);
                            if (pkcs7 != null)
                            {
                                // The boolean from Verify maps directly to "0" or "-1".
                                if (pkcs7.Verify())
                                {
                                    return "0";
                                }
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
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    if (File.Exists(filepath))
                        reader.Close();
                }
            }
            else
            {
                throw new Exception("PdfPKCS7 is null");
            }
        }


        /// <summary>
        /// Verifies every signature and returns a JSON array with result, dn, sigTime and aftertime
        /// per signature, using the same SM2 or PKCS#7 split as SM2RSASealDetailsAndVerify. Non-SM2
        /// signatures without a PKCS#7 are left out of the array, and "-2" means there are no
        /// AcroFields.
        /// </summary>
        [Obsolete]
        public string SigSM2RSASealDetailsAndVerify(string filepath)
        {
            if (filepath != null)
            {
                PdfReader reader = null;
                try
                {
                    reader = new PdfReader(filepath);
                    AcroFields acroFields = reader.AcroFields;
                    if (acroFields != null)
                    {
                        List<string> names = acroFields.GetSignatureNames();

                        JArray jarrs = new JArray();
                        foreach (string name in names)
                        {
                            PdfDictionary fieldDic = acroFields.GetSignatureDictionary(name);
                            PdfString pdfStr = fieldDic.GetAsString(PdfName.CONTENTS);
                            // M is read as a PdfString and goes into sigTime as raw text, without
                            // parsing.
                            PdfString time = fieldDic.GetAsString(PdfName.M);
                            X509Certificate2 certificate2 = new X509Certificate2(pdfStr.GetOriginalBytes());
                            String certType = CertUtils.GetCertType(certificate2);
                            bool vert = false;
                            if (certType.Contains("SM2"))
                            {
                                JObject jo = new JObject();
                                string[] strs = pdfStr.ToString().split("UTCSIG", true);
                                PRIDEVIOCrypt.PRIDEVIOCrypt crypt = new PRIDEVIOCrypt.PRIDEVIOCrypt();
                                string isVerfy = crypt.VerifyMsg(strs[1]);
                                JObject r = (JObject)JsonConvert.DeserializeObject(isVerfy);
                                if (r["Code"].ToString().Equals("0"))
                                {
                                    vert = true;
                                }
                                else
                                {
                                    vert = false;
                                    Globals.logger.Error(isVerfy);
                                }
                                jo.Add("result", vert.ToString());
                                jo.Add("dn", certificate2.SubjectName.Name);
                                jo.Add("sigTime", time.ToString());
                                // NotBefore and NotAfter are joined with "--" to give the
                                // certificate's validity window as one string.
                                jo.Add("aftertime", certificate2.NotBefore + "--" + certificate2.NotAfter);
                                jarrs.Add(jo);
                            }
                            else
                            {
                                JObject jo = new JObject();
                                PdfPKCS7 pkcs7 = acroFields.VerifySignature(name);
                                if (pkcs7 != null)
                                {
                                    vert = pkcs7.Verify();
                                    jo.Add("result", vert.ToString());
                                    jo.Add("dn", certificate2.SubjectName.Name);
                                    jo.Add("sigTime", time.ToString());
                                    jo.Add("aftertime", certificate2.NotBefore + "--" + certificate2.NotAfter);
                                    jarrs.Add(jo);
                                }
                            }
                        }
                        return JsonConvert.SerializeObject(jarrs);
                    }
                    else
                        return "-2";
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    // As in the other verify methods, the reader is closed only while the file
                    // still exists.
                    if (File.Exists(filepath))
                        reader.Close();
                }
            }
            else
            {
                throw new Exception("PdfPKCS7 is null");
            }
        }



    }
}
