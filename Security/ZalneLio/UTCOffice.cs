/*
 * Places a seal picture on a Word or Excel document through Office COM automation, stores a
 * signature string in that picture's alternative text, and later checks such pictures. The public
 * SignSeal overloads validate their input, turn the seal bytes into a picture path, and route by
 * file extension to a Word or an Excel helper. The helper opens the source in an automation
 * instance, lifts protection, inserts and places the picture, protects the document again and
 * saves it to a temporary file, which changefile hands on and then deletes. The Excel path keeps
 * its session in the m_obj fields, so OpenExcel must run first and DisposeExcel last. Windowless
 * Word, WPS, Excel and ET processes are killed around each session.
 */
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using Microsoft.Office.Interop.Excel;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Runtime.InteropServices;
using System.Diagnostics;
using Microsoft.Office.Interop;
using ZalneLio.Utils;
using System.Windows.Forms;


namespace ZalneLio
{
    /// <summary>
    /// One instance holds a single Excel session at a time in its m_obj fields, so Excel signing or
    /// verification calls on the same instance must not overlap.
    /// </summary>
    public class UTCOffice
    {


        private string _DN;
        /// <summary>
        /// Passed for every optional COM argument of Workbooks.Open and Workbook.Close, so Excel
        /// applies its own defaults for them.
        /// </summary>
        private object m_objOpt = System.Reflection.Missing.Value;
        /// <summary>
        /// Set by OpenExcel and released by DisposeExcel; InsertPictureToExcel, SaveExcelFile and
        /// the Excel check methods rely on these fields being filled.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Application m_objExcel;
        private Microsoft.Office.Interop.Excel.Workbooks m_objBooks;
        private Microsoft.Office.Interop.Excel._Workbook m_objBook;
        private Microsoft.Office.Interop.Excel.Sheets m_objSheets;
        /// <summary>
        /// The sheet chosen by the page number; picture insertion, unprotecting and protecting act
        /// only on this sheet.
        /// </summary>
        private Microsoft.Office.Interop.Excel._Worksheet m_objSheet;
        public UTCOffice(string dn = "")
        {
            this._DN = dn;
        }
        /// <summary>
        /// 文档签章
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="page"></param>
        /// <param name="sealData"></param>
        /// <param name="top"></param>
        /// <param name="left"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="keypin"></param>
        /// <param name="uskey"></param>
        /// <returns></returns>
        public Return SignSeal(string sourceFile, int page, byte[] sealData, float top, float left, float width, float height, string keypin, bool uskey)
        {
            // Stays false unless a helper reports success. The final block turns every false into
            // code 0x05000000, so both the unsupported-type path and the catch path end with that
            // code. The catch's own code 0x05100000 is overwritten; only its message survives,
            // behind the failure prefix.
            bool isSign = false;
            Return result = new Return();
            // A null or empty path returns code 0x05000001 at once, before any Office process is
            // touched.
            if (string.IsNullOrEmpty(sourceFile))
            {
                result.Code = "0x05000001";
                result.Message = "没有选择签章文件";
                return result;
            }
            // A null or zero-length seal returns 0x05000002 without creating a temporary file.
            if (sealData == null || sealData.Length == 0 )
            {
                result.Code = "0x05000002";
                result.Message = "签章图片格式不正确";
                return result;
            }
            try
            {
                // A path with no extension gives an empty string here, so Substring(1) below
                // throws ArgumentOutOfRangeException and the catch handles it; "C:\a\Report.DOCX"
                // gives ".docx", which becomes "docx".
                string docType = Path.GetExtension(sourceFile);
                // GetTempFileName creates an empty file and returns its path; the helper saves the
                // signed copy over it and changefile deletes it afterwards.
                string targetFile = Path.GetTempFileName();
                switch (docType.ToLower().Substring(1))
                {
                    case "xls":
                    case "xlsx":
                        string tempFileName = CFn.ByteStreamToImg(sealData);
                        // The helpers take width, height, top, left, in a different order from
                        // this method's top, left, width, height, so keep the order when changing
                        // either signature.
                        isSign = SignSealWithExcel(sourceFile, targetFile, page, tempFileName, width, height, top, left, keypin, uskey);
                        break;
                    case "doc":
                    case "docx":
                        string tempFileName2 = CFn.ByteStreamToImg(sealData);
                        // The Word helper takes the key flag before the PIN, the reverse of the
                        // Excel helper's order.
                        isSign = SignSealWithMSWord(sourceFile, targetFile, page, tempFileName2, width, height, top, left, uskey, keypin);
                        break;
                    default:
                        result.Message = "不支持的文件类型";
                        break;
                }
            }
            catch (System.Exception ex)
            {
                Globals.logger.Error("签失败了：" + ex.ToString());
                result.Code = "0x05100000";
                result.Message = ex.Message;
            }
            // On success the code is "0". Any earlier message, such as the unsupported-type text,
            // is only kept behind the failure prefix when isSign is false.
            if (isSign)
            {
                result.Code = "0";
                result.Message = "签章成功";
            }
            else
            {
                result.Code = "0x05000000";
                result.Message = "签章失败：" + result.Message;
            }
            return result;
        }

        /// <summary>
        /// 文本签章
        /// </summary>
        /// <param name="sourceFile"></param>
        /// <param name="page"></param>
        /// <param name="sealData"></param>
        /// <param name="top"></param>
        /// <param name="left"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="signret"></param>
        /// <returns></returns>
        public Return SignSeal(string sourceFile, int page, byte[] sealData, float top, float left, float width, float height, string signret)
        {
            // Follows the same flow as the overload above, but the caller supplies the signature
            // string signret, and it is stored unchanged instead of being computed with
            // CFn.GetSign.
            bool isSign = false;
            Return result = new Return();
            if (string.IsNullOrEmpty(sourceFile))
            {
                result.Code = "0x05000001";
                result.Message = "没有选择签章文件";
                return result;
            }
            if (sealData == null || sealData.Length == 0)
            {
                result.Code = "0x05000002";
                result.Message = "签章图片格式不正确";
                return result;
            }
            try
            {
                string docType = Path.GetExtension(sourceFile);
                string targetFile = Path.GetTempFileName();
                switch (docType.ToLower().Substring(1))
                {
                    case "xls":
                    case "xlsx":
                        string tempFileName = CFn.ByteStreamToImg(sealData);
                        // Arguments are reordered into width, height, top, left for the helper,
                        // the same as in the key-based overload.
                        isSign = SignSealWithExcel(sourceFile, targetFile, page, tempFileName, width, height, top, left, signret);
                        break;
                    case "doc":
                    case "docx":
                        string tempFileName2 = CFn.ByteStreamToImg(sealData);
                        isSign = SignSealWithMSWord(sourceFile, targetFile, page, tempFileName2, width, height, top, left,signret);
                        break;
                    default:
                        result.Message = "不支持的文件类型";
                        break;
                }
            }
            catch (System.Exception ex)
            {
                Globals.logger.Error("签失败了：" + ex.ToString());
                result.Code = "0x05100000";
                result.Message = ex.Message;
            }
            if (isSign)
            {
                result.Code = "0";
                result.Message = "签章成功";
            }
            else
            {
                result.Code = "0x05000000";
                result.Message = "签章失败：" + result.Message;
            }
            return result;
        }

        /// <summary>
        /// Convert.FromBase64String is outside any try, so invalid Base64 (FormatException) or null
        /// (ArgumentNullException) reaches the caller instead of a Return. An empty string decodes
        /// to a zero-length array and is rejected with 0x05000002.
        /// </summary>
        public Return SignSeal(string sourceFile, int page, string sealBase64, float top, float left, float width, float height, string keypin, bool uskey)
        {
            byte[] sealData = Convert.FromBase64String(sealBase64);
            return SignSeal(sourceFile, page, sealData, top, left, width, height, keypin, uskey);
        }

        /// <summary>
        /// Decodes the Base64 seal the same way as the overload above and passes the caller's
        /// signret through unchanged.
        /// </summary>
        public Return SignSeal(string sourceFile, int page, string sealBase64, float top, float left, float width, float height, string signret)
        {
            byte[] sealData = Convert.FromBase64String(sealBase64);
            return SignSeal(sourceFile, page, sealData, top, left, width, height, signret);
        }

        /// <summary>
        /// There is no path check. A null path makes ToLower throw, and an extensionless one makes
        /// Substring throw; both are caught and end as a verification failure with code 0x05000000.
        /// </summary>
        public Return VerifySeal(string signedFile)
        {
            bool isVerify = false;
            Return result = new Return();
            try
            {

                string docType = Path.GetExtension(signedFile).ToLower().Substring(1);
                switch (docType)
                {
                    case "xls":
                    case "xlsx":
                        isVerify = VerifySealWithExcel(signedFile);
                        break;
                    case "doc":
                    case "docx":
                        isVerify = VerifySealWithMSWord(signedFile);
                        break;
                    default:
                        result.Message = "不支持的文件类型";
                        break;
                }
            }
            catch (System.Exception ex)
            {
                // Like SignSeal, this code is replaced by 0x05000000 below because isVerify is
                // still false; only the exception message is kept.
                result.Code = "0x05100000";
                result.Message = ex.Message;
            }
            if (isVerify)
            {
                result.Code = "0";
                result.Message = "验签成功";
            }
            else
            {
                result.Code = "0x05000000";
                result.Message = "验签失败：" + result.Message;
            }
            return result;
        }
        /// <summary>
        /// Clamps a 1-based page to a 0-based sheet index. Page 0 or 1 gives 0, page 3 with 5
        /// sheets gives 2, and page 9 with 5 sheets gives 4. With sheetQty 0, any page above 1
        /// gives -1.
        /// </summary>
        private int GetCurrSheet(int page, int sheetQty)
        {
            if (page <= 1)
            {
                return 0;
            }
            else
            {
                if (page > sheetQty)
                {
                    return sheetQty - 1;
                }
                return page - 1;
            }
        }

        /// <summary>
        /// Kills windowless Word and WPS processes first, then opens the source in a new automation
        /// instance. It inserts the picture at the start of the requested page, floats it in front
        /// of the text, signs the document text and writes the signature into the shape's
        /// alternative text. The document is protected read-only and saved to targetWordPath.
        /// Cleanup and changefile run in finally.
        /// </summary>
        private bool SignSealWithMSWord(Object srcWordPath, string targetWordPath, Object page, string picPath, float picWidth, float picHeight, float picTop, float picLeft, bool needKey, string keypin)
        {
            killWinWordProcess();
            killWpsWordProcess();
            Microsoft.Office.Interop.Word.Application application = null;
            Microsoft.Office.Interop.Word.Document document = null;
            bool IsSign = false;
            Object nmissing = System.Reflection.Missing.Value;
            try
            {
                Object unite = false;
                Object blink = true;
                // CFn.GetUsableProgType chooses the COM type; the cast with as yields null if the
                // object is not a Word Application, and the next line then throws into the catch.
                application = Activator.CreateInstance(CFn.GetUsableProgType("Word")) as Microsoft.Office.Interop.Word.Application;
                Object strFileName = srcWordPath;
                document = application.Documents.Open(ref strFileName, ref nmissing, ref nmissing,
                    ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing);

                //关闭保护状态
                WdProtectionType wdProtectionType = document.ProtectionType;
                bool wdsesudor = document.ReadOnly;
                // The value -1 is WdProtectionType.wdNoProtection, so Unprotect runs only when
                // some protection is set. If the password does not match, Unprotect throws, and
                // the method returns false.
                if ((int)document.ProtectionType != -1)
                {
                    document.Unprotect("PROTECTION_PASSWORD_PLACEHOLDER");
                }
                //定位
                Object gotoItem = WdGoToItem.wdGoToPage;
                Object nextDirection = WdGoToDirection.wdGoToNext;
                // Moves the selection to the page whose number is in page, boxed and passed by ref
                // as COM requires. The picture is then inserted at that selection's range.
                document.ActiveWindow.Selection.GoTo(ref gotoItem, ref nextDirection, ref nmissing, ref page);
                //图片路径
                Object oRange = application.Selection.Range;
                // The arguments are LinkToFile false and SaveWithDocument true, so the image is
                // embedded in the document rather than linked to picPath.
                InlineShape oPic = application.Selection.InlineShapes.AddPicture(picPath, ref unite, ref blink, ref oRange);
                oPic.Width = picWidth;
                oPic.Height = picHeight;
                oPic.Select();
                // An inline picture cannot be placed by coordinates; after conversion to a
                // floating shape, Top and Left below position it, and wdWrapFront puts it over the
                // text.
                Microsoft.Office.Interop.Word.Shape _objShape = oPic.ConvertToShape();
                _objShape.WrapFormat.Type = WdWrapType.wdWrapFront;
                // The signature covers document.Content.Text as it is at this point, after the
                // picture has become a shape. VerifySealWithMSWord compares against Content.Text
                // of the saved file, so any text change made between here and SaveAs affects
                // verification.
                string signret = CFn.GetSign(document.Content.Text, keypin, needKey, "");
                
                _objShape.Top = picTop;
                _objShape.Left = picLeft;
                _objShape.AlternativeText = signret;

                string fRealName = targetWordPath;
                // Read-only protection is applied before saving, so the saved copy opens
                // protected; the next signing run lifts it again through the ProtectionType check
                // above.
                document.Protect(WdProtectionType.wdAllowOnlyReading, ref nmissing,
                "PROTECTION_PASSWORD_PLACEHOLDER", ref nmissing, ref nmissing);
                document.SaveAs( fRealName,ref nmissing,  ref nmissing,ref nmissing,ref nmissing,ref nmissing,
                    ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing);
                IsSign = true;
            }
            catch (System.Exception ex)
            {
                Globals.logger.Error("打开WD文档插入章:" + ex.ToString());
                Console.WriteLine(ex);
            }
            finally
            {
                // Close, Quit and ReleaseComObject are wrapped together, so a failure in closing
                // the document skips Quit; that failure is only logged.
                try
                {
                    if (document != null)
                    {
                        document.Close(ref nmissing, ref nmissing, ref nmissing);
                        Marshal.ReleaseComObject(document);
                        document = null;
                    }
                    if (application != null)
                    {
                        application.Quit(ref nmissing, ref nmissing, ref nmissing);
                        Marshal.ReleaseComObject(application);
                        application = null;
                    }
                }
                catch (System.Exception ex)
                {
                    Globals.logger.Error(ex.ToString());
                }
                // Because this sits in finally, changefile runs after every attempt, whether or
                // not IsSign is true, and it always ends by deleting targetWordPath.
                changefile(targetWordPath, srcWordPath.ToString());
            }
            // The outcome is logged at Error level for both success and failure.
            Globals.logger.Error("isSign:" + IsSign.ToString());
            return IsSign;
        }

        /// <summary>
        /// Does the same as the key-based Word overload, except that the caller's signret goes
        /// straight into the shape's alternative text and no signature is computed.
        /// </summary>
        private bool SignSealWithMSWord(Object srcWordPath, string targetWordPath, Object page, string picPath, float picWidth, float picHeight, float picTop, float picLeft, string signret)
        {

            killWinWordProcess();
            killWpsWordProcess();
            Microsoft.Office.Interop.Word.Application application = null;
            Microsoft.Office.Interop.Word.Document document = null;
            bool IsSign = false;
            Object nmissing = System.Reflection.Missing.Value;
            try
            {
                Object unite = false;
                Object blink = true;
                application = Activator.CreateInstance(CFn.GetUsableProgType("Word")) as Microsoft.Office.Interop.Word.Application;
                Object strFileName = srcWordPath;
                document = application.Documents.Open(ref strFileName, ref nmissing, ref nmissing,
                    ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing);

                //关闭保护状态
                WdProtectionType wdProtectionType = document.ProtectionType;
                bool wdsesudor = document.ReadOnly;
                if ((int)document.ProtectionType != -1)
                {
                    document.Unprotect("PROTECTION_PASSWORD_PLACEHOLDER");
                }
                //定位
                Object gotoItem = WdGoToItem.wdGoToPage;
                Object nextDirection = WdGoToDirection.wdGoToNext;
                document.ActiveWindow.Selection.GoTo(ref gotoItem, ref nextDirection, ref nmissing, ref page);
                //图片路径
                Object oRange = application.Selection.Range;
                InlineShape oPic = application.Selection.InlineShapes.AddPicture(picPath, ref unite, ref blink, ref oRange);
                oPic.Width = picWidth;
                oPic.Height = picHeight;
                oPic.Select();
                Microsoft.Office.Interop.Word.Shape _objShape = oPic.ConvertToShape();
                _objShape.WrapFormat.Type = WdWrapType.wdWrapFront;

                _objShape.Top = picTop;
                _objShape.Left = picLeft;
                _objShape.AlternativeText = signret;

                string fRealName = targetWordPath;
                document.Protect(WdProtectionType.wdAllowOnlyReading, ref nmissing,
                "PROTECTION_PASSWORD_PLACEHOLDER", ref nmissing, ref nmissing);
                document.SaveAs(fRealName, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing,
                    ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing);
                IsSign = true;
            }
            catch (System.Exception ex)
            {
                Globals.logger.Error("打开WD文档插入章:" + ex.ToString());
                Console.WriteLine(ex);
            }
            finally
            {
                try
                {
                    if (document != null)
                    {
                        document.Close(ref nmissing, ref nmissing, ref nmissing);
                        Marshal.ReleaseComObject(document);
                        document = null;
                    }
                    if (application != null)
                    {
                        application.Quit(ref nmissing, ref nmissing, ref nmissing);
                        Marshal.ReleaseComObject(application);
                        application = null;
                    }
                }
                catch (System.Exception ex)
                {
                    Globals.logger.Error(ex.ToString());
                }
                changefile(targetWordPath, srcWordPath.ToString());
            }
            Globals.logger.Error("isSign:" + IsSign.ToString());
            return IsSign;
        }
        /// <summary>
        /// 验签
        /// </summary>
        /// <param name="srcWordPath"></param>
        /// <returns></returns>
        private bool VerifySealWithMSWord(string srcWordPath)
        {
            killWinWordProcess();
            killWpsWordProcess();
            Microsoft.Office.Interop.Word.Application application = null;
            Microsoft.Office.Interop.Word.Document document = null;
            bool IsVerify = false;
            Object nmissing = System.Reflection.Missing.Value;
            try
            {
                application = Activator.CreateInstance(CFn.GetUsableProgType("Word")) as Microsoft.Office.Interop.Word.Application;
                Object strFileName = srcWordPath;
                document = application.Documents.Open(ref strFileName, ref nmissing, ref nmissing,
                    ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing, ref nmissing);
                foreach (Microsoft.Office.Interop.Word.Shape ISvalue in document.Shapes)
                {
                    if (!string.IsNullOrEmpty(ISvalue.AlternativeText))
                    {
                        // Only that first matching shape is checked; any later shapes are not
                        // looked at.
                        IsVerify = CFn.VerifySign( ISvalue.AlternativeText,document.Content.Text);
                        return IsVerify;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                    if (document != null)
                    {
                        document.Close(ref nmissing, ref nmissing, ref nmissing);
                        Marshal.ReleaseComObject(document);
                        document = null;
                    }
                    if (application != null)
                    {
                        application.Quit(ref nmissing, ref nmissing, ref nmissing);
                        Marshal.ReleaseComObject(application);
                        application = null;
                    }
            }
            return IsVerify;
        }




        /// <summary>
        /// 进程关闭
        /// </summary>
        internal void killWinWordProcess()
        {
            try
            {
                Process[] processes = Process.GetProcessesByName("WINWORD");
                foreach (Process p in processes)
                {
                    Boolean Is_killed = (p.MainWindowTitle == "");
                    if (p.MainWindowTitle == "")
                    {
                        p.CloseMainWindow();
                        p.Kill();
                        Globals.logger.Error("关闭所有word进程");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Globals.logger.Error("关闭WD进程出现异常:" + ex.ToString());
            }
        }
            /// <summary>
            /// 进程关闭
            /// </summary>
            internal void killWinExcelProcess()
        {
            try
            {
                Process[] processes = Process.GetProcessesByName("EXCEL");
                foreach (Process p in processes)
                {
                    Boolean Is_killed = (p.MainWindowTitle == "");
                    if (p.MainWindowTitle == "")
                    {
                        p.CloseMainWindow();
                        p.Kill();
                        Globals.logger.Error("关闭所有excel进程");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Globals.logger.Error("关闭ex进程出现异常:" + ex.ToString());
            }
        }
        /// <summary>
        /// Applies the same empty-title rule to WPS processes named "wps", which is run before each
        /// Word automation session.
        /// </summary>
        internal void killWpsWordProcess()
        {
            try
            {
                Process[] processes = Process.GetProcessesByName("wps");
                foreach (Process p in processes)
                {
                    Boolean Is_killed = (p.MainWindowTitle == "");
                    if (p.MainWindowTitle == "")
                    {
                        p.CloseMainWindow();
                        p.Kill();
                        Globals.logger.Error("关闭所有excel进程");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Globals.logger.Error("关闭WD进程出现异常:" + ex.ToString());
            }
        }
        /// <summary>
        /// 进程关闭
        /// </summary>
        private void killWpsExcelProcess()
        {
            try
            {
                Process[] processes = Process.GetProcessesByName("et");
                foreach (Process p in processes)
                {
                    Boolean Is_killed = (p.MainWindowTitle == "");
                    if (p.MainWindowTitle == "")
                    {
                        p.CloseMainWindow();
                        p.Kill();
                        Globals.logger.Error("关闭所有excel进程");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Globals.logger.Error("关闭WD进程出现异常:" + ex.ToString());
            }
        }
        /// <summary>
        /// 电子表格签章
        /// </summary>
        /// <param name="srcExcelPath"></param>
        /// <param name="targetExcelPath"></param>
        /// <param name="page"></param>
        /// <param name="picPath"></param>
        /// <param name="picWidth"></param>
        /// <param name="picHeight"></param>
        /// <param name="picTop"></param>
        /// <param name="picLeft"></param>
        /// <returns></returns>
        private bool SignSealWithExcel(string srcExcelPath, string targetExcelPath, int page, string picPath, float picWidth, float picHeight, float picTop, float picLeft, string keypin, bool uskey)
        {
            bool IsSign = false;
            killWinExcelProcess();
            killWpsExcelProcess();
            try
            {
                OpenExcel(srcExcelPath, page);
                // The int coordinates are widened back to float by the parameter types, but the
                // fractional part is already lost.
                InsertPictureToExcel((int)picTop, (int)picLeft, picPath, picWidth, picHeight, keypin, uskey);
                SaveExcelFile(targetExcelPath);
                IsSign = true;
            }
            catch (System.Exception ex)
            {
                Globals.logger.Error("打开文档插入章：" + ex.ToString());
            }
            finally
            {
                DisposeExcel();
                killWinExcelProcess();
                killWpsExcelProcess();
                changefile(targetExcelPath, srcExcelPath);
            }
            return IsSign;
        }
        /// <summary>
        /// 电子表格签章
        /// </summary>
        /// <param name="srcExcelPath"></param>
        /// <param name="targetExcelPath"></param>
        /// <param name="page"></param>
        /// <param name="picPath"></param>
        /// <param name="picWidth"></param>
        /// <param name="picHeight"></param>
        /// <param name="picTop"></param>
        /// <param name="picLeft"></param>
        /// <returns></returns>
        private bool SignSealWithExcel(string srcExcelPath, string targetExcelPath, int page, string picPath, float picWidth, float picHeight, float picTop, float picLeft, string signret)
        {
            // This has the same session order and cleanup as the key-based overload; the caller's
            // signret is written unchanged.
            bool IsSign = false;
            killWinExcelProcess();
            killWpsExcelProcess();
            try
            {
                OpenExcel(srcExcelPath, page);
                InsertPictureToExcel((int)picTop, (int)picLeft, picPath, picWidth, picHeight, signret);
                SaveExcelFile(targetExcelPath);
                IsSign = true;
            }
            catch (System.Exception ex)
            {
                Globals.logger.Error("打开文档插入章：" + ex.ToString());
            }
            finally
            {
                DisposeExcel();
                killWinExcelProcess();
                killWpsExcelProcess();
                changefile(targetExcelPath, srcExcelPath);
            }
            return IsSign;
        }

        /// <summary>
        /// Passes the temporary output and the source path to UTCEnDe.ChangeFile and only logs its
        /// exceptions, so the signing result is not affected by them. The temporary file is deleted
        /// in finally either way; File.Delete does nothing when the file is already gone.
        /// </summary>
        private static void changefile(string newfile, string sourcefile)
        {
            try
            {
                UTCEnDe.ChangeFile(newfile, sourcefile);
            }
            catch (Exception  ex)
            {
                Globals.logger.Error("替换文件出错了：" + ex.ToString());
            }
            finally
            {
                try
                {
                    File.Delete(newfile);
                }
                catch (Exception ex)
                {
                    Globals.logger.Error("删除临时文件：" + ex.ToString());
                }
            }
        }
        /// <summary>
        /// 验证文档签名
        /// </summary>
        /// <param name="srcExcelPath"></param>
        /// <returns></returns>
        private bool VerifySealWithExcel(string srcExcelPath)
        {
            bool IsSign = false;
            killWinExcelProcess();
            killWpsExcelProcess();
            try
            {
                //修改时间
                DateTime lastTime = new FileInfo(srcExcelPath).LastWriteTime;
                OpenExcel(srcExcelPath, 1);
                IsSign = CheckExcelSign(lastTime);
            }
            catch (System.Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                DisposeExcel();
                killWinExcelProcess();
                killWpsExcelProcess();
            }
            return IsSign;
        }
        #region  EXCEL操作

        /// <summary>
        /// excel 模板位置，页码
        /// </summary>
        /// <param name="TemplateFilePath"></param>
        /// <param name="Page"></param>
        private void OpenExcel(string TemplateFilePath, int Page = 1)
        {
            killWinExcelProcess();
            killWpsExcelProcess();
            Type officeType = CFn.GetUsableProgType("Excel");
            object WordApplication = Activator.CreateInstance(officeType);
            m_objExcel = WordApplication as Microsoft.Office.Interop.Excel.Application;
            m_objExcel.Visible = false;
            m_objExcel.DisplayAlerts = false;
            m_objBooks = m_objExcel.Workbooks;
            m_objBook = m_objBooks.Open(
                TemplateFilePath, m_objOpt, m_objOpt, m_objOpt,
                m_objOpt, m_objOpt, m_objOpt, m_objOpt, m_objOpt,
                m_objOpt, m_objOpt, m_objOpt, m_objOpt, m_objOpt, m_objOpt);
            m_objSheets = m_objBook.Worksheets;
            //创建sheet表
            m_objSheet = (Microsoft.Office.Interop.Excel._Worksheet)m_objSheets.get_Item(Page);
        }
        /// <summary>
        /// excel 图片位置，图片，图片宽度，图片高度
        /// </summary>
        /// <param name="PicTop"></param>
        /// <param name="PicLeft"></param>
        /// <param name="PicturePath"></param>
        /// <param name="PictuteWidth"></param>
        /// <param name="PictureHeight"></param>
        private void InsertPictureToExcel(float PicTop, float PicLeft, string PicturePath, float PictuteWidth,
            float PictureHeight, string keypin, bool uskey)
        {
            if (m_objSheet.ProtectContents == true)
            {
                m_objSheet.Unprotect("PROTECTION_PASSWORD_PLACEHOLDER");
            }

            //插入图片名命名规则为：时间XXX
            Microsoft.Office.Interop.Excel.Shape _objPic = m_objSheet.Shapes.AddPicture(PicturePath, MsoTriState.msoFalse,
                MsoTriState.msoTrue, PicLeft, PicTop, PictuteWidth, PictureHeight);
            // GetSignTime gives whole seconds as an int, and ToString makes it a decimal string
            // such as "90". It becomes both the signed text and the shape's Name, and
            // CheckExcelSign(DateTime) parses the Name back with Convert.ToInt32.
            string strName = GetSignTime(DateTime.Now).ToString();//取获取XXX
            _objPic.AlternativeText = CFn.GetSign(strName, keypin, uskey, "");//数字签章
            _objPic.Name = strName;
        }

        /// <summary>
        /// Inserts and names the picture in the same way, but stores the caller's signret instead
        /// of computing one.
        /// </summary>
        private void InsertPictureToExcel(float PicTop, float PicLeft, string PicturePath, float PictuteWidth,
    float PictureHeight, string signret)
        {
            if (m_objSheet.ProtectContents == true)
            {
                m_objSheet.Unprotect("PROTECTION_PASSWORD_PLACEHOLDER");
            }

            //插入图片名命名规则为：时间XXX
            Microsoft.Office.Interop.Excel.Shape _objPic = m_objSheet.Shapes.AddPicture(PicturePath, MsoTriState.msoFalse,
                MsoTriState.msoTrue, PicLeft, PicTop, PictuteWidth, PictureHeight);
            string strName =  GetSignTime(DateTime.Now).ToString();//取获取XXX
            _objPic.AlternativeText = signret;//数字签章
            _objPic.Name = strName;
        }

        /// <summary>
        /// 保存另存为EXCEL文档
        /// </summary>
        /// <param name="OutputFilePath"></param>
        private void SaveExcelFile(string OutputFilePath)
        {
           m_objSheet.Protect("PROTECTION_PASSWORD_PLACEHOLDER", System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                                           System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                                           System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value,
                                           System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value, System.Reflection.Missing.Value);

            string directoryPath = Path.GetDirectoryName(OutputFilePath);
            
            DirectoryInfo directory = new DirectoryInfo(directoryPath);
            
            if(!directory.Exists)
            {
                // A missing folder throws here before any write. The caller's catch then reports
                // failure, and its finally still disposes the session.
                throw new Exception("文件夹不存在：" + directoryPath);
            }
            m_objBook.SaveCopyAs(OutputFilePath);
        }
        /// <summary>
        /// 关闭EXCEL文档
        /// </summary>
        private void CloseExcelApp()
        {
            m_objBook.Close(false, m_objOpt, m_objOpt);
            m_objExcel.Quit();
        }
        /// <summary>
        /// 释放资源
        /// </summary>
        private void DisposeExcel()
        {
            CloseExcelApp();
            ReleaseObj(m_objSheets);
            ReleaseObj(m_objBook);
            ReleaseObj(m_objBooks);
            ReleaseObj(m_objExcel);
            GC.Collect();  //垃圾回收
            GC.WaitForPendingFinalizers();
            killWinExcelProcess(); //杀进程
        }


        /// <summary>
        /// ReleaseComObject throws for null or for a non-COM object; the empty catch ignores both,
        /// so DisposeExcel continues with the next field.
        /// </summary>
        private void ReleaseObj(Object o)
        {
            try
            {
                System.Runtime.InteropServices.Marshal.ReleaseComObject(o);
            }
            catch
            { }
            finally
            {
                o = null;
            }
        }
        /// <summary>
        /// 获取整个excel按顺序转换成字符串
        /// </summary>
        /// <returns></returns>
        private string GetExcelContent()
        {
            int IMAX_CHAR_BYTE = 32767;
            StringBuilder slAllContent = new StringBuilder(IMAX_CHAR_BYTE);
            string strKey = string.Empty;
            try
            {
                for (int k = 0; k < m_objBook.Sheets.Count; k++)
                {
                    Microsoft.Office.Interop.Excel.Worksheet wsheet
                        = (Microsoft.Office.Interop.Excel.Worksheet)m_objBook.Sheets[k + 1];

                    for (int i = 0; i < wsheet.UsedRange.Rows.Count; i++)
                    {
                        for (int j = 0; j < wsheet.UsedRange.Columns.Count; j++)
                        {
                            Microsoft.Office.Interop.Excel.Range range
                                = (Microsoft.Office.Interop.Excel.Range)wsheet.Cells[i + 1, j + 1];
                            if (range != null && range.Text != null && (!String.IsNullOrEmpty(range.Text.ToString())))
                            {

                                string sl_value = range.Text.ToString();
                                if (slAllContent.Length + sl_value.Length > IMAX_CHAR_BYTE)
                                {
                                    strKey = CFn.GetMD5(slAllContent.ToString());
                                    slAllContent.Remove(0, slAllContent.Length);
                                    slAllContent.Append(strKey);
                                }
                                slAllContent.Append(sl_value);

                            }
                        }
                    }
                }
                if (slAllContent.Length > 0)
                {
                    strKey = CFn.GetMD5(slAllContent.ToString());
                }
                return strKey;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        /// <summary>
        /// 验证excel签章信息
        /// </summary>
        /// <returns></returns>
        private bool CheckExcelSign()
        {
            //判断值
            bool convalue = false;
            try
            {
                string sl_value = GetExcelContent();
                //枚举对象查找PictureId
                for (int k = 0; k < m_objBook.Sheets.Count; k++)
                {
                    Microsoft.Office.Interop.Excel.Worksheet wsheet
                        = (Microsoft.Office.Interop.Excel.Worksheet)m_objBook.Sheets[k + 1];
                    foreach (Microsoft.Office.Interop.Excel.Shape _objPicture in wsheet.Shapes)
                    {
                        if (_objPicture.Type == MsoShapeType.msoPicture)
                        {
                            convalue = CFn.VerifySign(_objPicture.AlternativeText,sl_value);
                            if (!convalue)
                            {
                                return false;
                            }
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }


            return convalue;
        }

        /// <summary>
        /// 验证excel签章信息
        /// </summary>
        /// <returns></returns>
        private bool CheckExcelSign(DateTime signTime)
        {
            //判断值
            bool convalue = false;
            try
            {
                int intTime = GetSignTime(signTime);
                //枚举对象查找PictureId
                for (int k = 0; k < m_objBook.Sheets.Count; k++)
                {
                    Microsoft.Office.Interop.Excel.Worksheet wsheet
                        = (Microsoft.Office.Interop.Excel.Worksheet)m_objBook.Sheets[k + 1];


                    foreach (Microsoft.Office.Interop.Excel.Shape _objPicture in wsheet.Shapes)
                    {
                        if (_objPicture.Type == MsoShapeType.msoPicture)
                        {
                            string sl_value = _objPicture.AlternativeText;

                            // The && stops before Convert.ToInt32 when the alternative text is
                            // empty. A non-numeric Name throws FormatException; the empty catch
                            // below then ends the scan and returns convalue as it stands.
                            if (!String.IsNullOrEmpty(sl_value) && intTime - Convert.ToInt32(_objPicture.Name) <= 60)
                            {
                                convalue = CFn.VerifySign(sl_value, _objPicture.Name);
                                if (!convalue)
                                {
                                    return false;
                                }
                            }
                        }
                    }


                }
            }
            catch
            {

            }

            return convalue;
        }

        /// <summary>
        /// 获取签名时间
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private int GetSignTime(DateTime dt)
        {
            try
            {
                DateTime dd = new DateTime(1970, 1, 1);
                dd = TimeZone.CurrentTimeZone.ToLocalTime(dd);
                TimeSpan ts = ((DateTime)dt - dd);
                return Convert.ToInt32(ts.TotalSeconds);
            }
            catch
            { }
            return 0;
        }
        #endregion
    }
}
