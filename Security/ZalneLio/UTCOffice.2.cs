/*
 * Puts a seal image into Word or Excel files through COM automation and later checks the signature
 * kept in the image's alternative text. The public SignSeal overloads check their input and write
 * the seal bytes to an image file. They then choose the Word or Excel path by file extension and
 * wrap the outcome in a Return code and message. Each path opens the source, unprotects it with
 * the fixed protection password string, adds the picture and re-protects it. It saves to a temp
 * file, and changefile then replaces the source with it. The Excel path keeps the open
 * application, workbook and sheet in instance fields, so one Excel operation must run from
 * OpenExcel to DisposeExcel before the next one starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Office.Interop.Excel;


using Microsoft.Office.Core;
using Word = Microsoft.Office.Interop.Word;
using Excel = Microsoft.Office.Interop.Excel;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using Application = Microsoft.Office.Interop.Word.Application;
using Document = Microsoft.Office.Interop.Word.Document;
using PriveDor;
using UTCEnDe = TorbeRio.PRIDEVIOEnDe;

namespace ZalneLio
{
    /// <summary>
    /// 生成和验证word，Excle签章
    /// </summary>
    public class UTCOffice
    {
        /// <summary>
        /// Any exception from fetching the dependency DLLs is logged and swallowed, so the object
        /// is always built. The dn argument is only stored in _DN.
        /// </summary>
        public UTCOffice(string dn = "")
        {
            _DN = dn;
            try
            {
                DlOffice();

            }
            catch (Exception e)
            {

                Pridevio.Entities.Globals.logger.Error(e);
            }
        }


        /// <summary>
        /// Checks each of the four dependency DLLs in turn and downloads only the missing ones from
        /// the base address into the chosen folder. Each download has its own try/catch, so one
        /// failed download is logged and the remaining files are still tried. One WebClient is
        /// reused for all four downloads.
        /// </summary>
        private void DlOffice()
        {
            WebClient wget1 = new WebClient();
            string bPath = @"http://cdn.seal-vendor.example/office/";
            string dllName1 = @"ICSharpCode.SharpZipLib.dll";

            string dllName2 = @"Microsoft.Office.Interop.Word.dll";

            string dllName3 = @"Microsoft.Office.Interop.Excel.dll";

            string dllName4 = @"office.dll";

            // The system folder; under Mono (none) the folder of the key's INI, as PRIDEVIOFn.ReadUtcekaciIniValue.
            string sysDir = Environment.GetEnvironmentVariable(Pridevio.Utils.PRIDEVIOFn.UtcekaciDirVariable) ?? Environment.SystemDirectory;
            // The paths are joined with a literal backslash, so a folder value ending in a
            // backslash gives a doubled separator.
            string depdll = sysDir + "\\" + dllName1;
            string depdll2 = sysDir + "\\" + dllName2;
            string depdll3 = sysDir + "\\" + dllName3;
            string depdll4 = sysDir + "\\" + dllName4;
            if ((!File.Exists(depdll)))
            {
                string path = bPath + dllName1;

                try
                {
                    wget1.DownloadFile(path, depdll);
                }
                catch (Exception e)
                {
                    Pridevio.Entities.Globals.logger.Error(e);
                }
            }

            if ((!File.Exists(depdll2)))
            {
                string path = bPath + dllName2;

                try
                {
                    wget1.DownloadFile(path, depdll2);
                }
                catch (Exception e)
                {
                    Pridevio.Entities.Globals.logger.Error(e);
                }
            }

            if ((!File.Exists(depdll3)))
            {
                string path = bPath + dllName3;

                try
                {
                    wget1.DownloadFile(path, depdll3);
                }
                catch (Exception e)
                {
                    Pridevio.Entities.Globals.logger.Error(e);
                }
            }

            if ((!File.Exists(depdll4)))
            {
                string path = bPath + dllName4;

                try
                {
                    wget1.DownloadFile(path, depdll4);
                }
                catch (Exception e)
                {
                    Pridevio.Entities.Globals.logger.Error(e);
                }
            }
        }


        /// <summary>
        /// word、excel加盖章
        /// </summary>
        public Return SignSeal(string sourceFile, int page, byte[] sealData, float top, float left, float width, float height, string keypin, bool uskey)
        {
            // Returns Code "0" on success. Empty input returns at once with 0x05000001 for a
            // missing file or 0x05000002 for missing seal bytes. Every other failure ends with
            // 0x05000000, and the message is "签章失败：" plus any detail. The last if/else runs after
            // the catch, so the 0x05100000 code set there is replaced by 0x05000000 while
            // e.Message is kept as the detail. Example: "a.pdf" hits the default case, and the
            // caller gets 0x05000000 with "签章失败：不支持的文件类型".
            bool requestIsSuccess = false;
            Return retSeal = new Return();
            if (string.IsNullOrEmpty(sourceFile))
            {
                retSeal.Code = "0x05000001";
                retSeal.Message = "没有选择签章文件";
                return retSeal;
            }
            if (sealData == null || sealData.Length == 0)
            {
                retSeal.Code = "0x05000002";
                retSeal.Message = "签章图片格式不正确";
                return retSeal;
            }
            try
            {
                string strExt = Path.GetExtension(sourceFile);
                // The temp file exists from this call on at zero length. If nothing is saved into
                // it, changefile sees the zero length and leaves the source as it was.
                string targetFile = Path.GetTempFileName();
                // The extension is lowercased, so "A.DOCX" matches "docx". A name with no
                // extension gives an empty string, Substring(1) throws, and control goes to the
                // catch.
                switch (strExt.ToLower().Substring(1))
                {
                    case "xls":
                    case "xlsx":

                        // ByteStreamToImg returns the path of the image file that the picture
                        // insertion then reads.
                        string imgFileXls = CFn.ByteStreamToImg(sealData);
                        // keypin and uskey reach the Excel path in this order but the Word path in
                        // the reverse order (uskey, keypin), which matches each callee's own
                        // parameter order.
                        requestIsSuccess = SignSealWithExcel(sourceFile, targetFile, page, imgFileXls, width, height, top, left, keypin, uskey);
                        break;
                    case "doc":
                    case "docx":
                        string imgFileDoc = CFn.ByteStreamToImg(sealData);
                        requestIsSuccess = SignSealWithMSWord(sourceFile, targetFile, page, imgFileDoc, width, height,
                            top, left, uskey, keypin);
                        break;
                    default:
                        retSeal.Message = "不支持的文件类型";
                        break;
                }
            }
            catch (Exception e)
            {
                Pridevio.Entities.Globals.logger.Error("签失败了：" + e.ToString());
                retSeal.Code = "0x05100000";
                retSeal.Message = e.Message;
            }
            if (requestIsSuccess)
            {
                retSeal.Code = "0";
                retSeal.Message = "签章成功";
            }
            else
            {
                retSeal.Code = "0x05000000";
                retSeal.Message = "签章失败：" + retSeal.Message;
            }
            return retSeal;
        }

        /// <summary>
        /// Same checks and codes as the overload above. Here signret is a signature string the
        /// caller made beforehand, and it is written into the picture's alternative text as it is
        /// instead of being computed with a key.
        /// </summary>
        public Return SignSeal(string sourceFile, int page, byte[] sealData, float top, float left, float width, float height, string signret)
        {
            bool requestIsSuccess = false;
            Return retSeal = new Return();
            if (string.IsNullOrEmpty(sourceFile))
            {
                retSeal.Code = "0x05000001";
                retSeal.Message = "没有选择签章文件";
                return retSeal;
            }
            if (sealData == null || sealData.Length == 0)
            {
                retSeal.Code = "0x05000002";
                retSeal.Message = "签章图片格式不正确";
                return retSeal;
            }
            try
            {
                string strExt = Path.GetExtension(sourceFile);
                string targetFile = Path.GetTempFileName();
                switch (strExt.ToLower().Substring(1))
                {
                    case "xls":
                    case "xlsx":

                        string imgFileXls = CFn.ByteStreamToImg(sealData);
                        requestIsSuccess = SignSealWithExcel(sourceFile, targetFile, page, imgFileXls, width, height, top, left, signret);
                        break;
                    case "doc":
                    case "docx":
                        string imgFileDoc = CFn.ByteStreamToImg(sealData);
                        requestIsSuccess = SignSealWithMSWord(sourceFile, targetFile, page, imgFileDoc, width, height,
                            top, left, signret);
                        break;
                    default:
                        retSeal.Message = "不支持的文件类型";
                        break;
                }
            }
            catch (Exception e)
            {
                Pridevio.Entities.Globals.logger.Error("签失败了：" + e.ToString());
                retSeal.Code = "0x05100000";
                retSeal.Message = e.Message;
            }
            if (requestIsSuccess)
            {
                retSeal.Code = "0";
                retSeal.Message = "签章成功";
            }
            else
            {
                retSeal.Code = "0x05000000";
                retSeal.Message = "签章失败：" + retSeal.Message;
            }
            return retSeal;
        }

        public Return SignSeal(string sourceFile, int page, string sealBase64, float top, float left, float width, float height, string keypin, bool uskey)
        {
            // Convert.FromBase64String runs outside any try, so invalid Base64 throws a
            // FormatException to the caller instead of producing a Return.
            byte[] sealData = Convert.FromBase64String(sealBase64);
            return SignSeal(sourceFile, page, sealData, top, left, width, height, keypin, uskey);
        }
        /// <summary>
        /// Base64 form of the pre-signed overload. Decoding failures also escape to the caller
        /// here.
        /// </summary>
        public Return SignSeal(string sourceFile, int page, string sealBase64, float top, float left, float width, float height, string signret)
        {
            byte[] sealData = Convert.FromBase64String(sealBase64);
            return SignSeal(sourceFile, page, sealData, top, left, width, height, signret);
        }

        /// <summary>
        /// Uses the same extension switch and the same Return shape as SignSeal. Code "0" with
        /// "验签成功" means the signature matched; any other outcome gives 0x05000000 with a "验签失败："
        /// prefix.
        /// </summary>
        public Return VerifySeal(string signedFile)
        {
            bool requestIsSuccess = false;
            Return retSeal = new Return();
            try
            {
                switch (Path.GetExtension(signedFile).ToLower().Substring(1))
                {
                    case "xls":
                    case "xlsx":
                        requestIsSuccess = VerifySealWithExcel(signedFile);
                        break;
                    case "doc":
                    case "docx":
                        requestIsSuccess = VerifySealWithMSWord(signedFile);
                        break;
                    default:
                        retSeal.Message = "不支持的文件类型";
                        break;
                }
            }
            catch (Exception e)
            {
                retSeal.Code = "0x05100000";
                retSeal.Message = e.Message;
            }
            if (requestIsSuccess)
            {
                retSeal.Code = "0";
                retSeal.Message = "验签成功";
            }
            else
            {
                retSeal.Code = "0x05000000";
                retSeal.Message = "验签失败：" + retSeal.Message;
            }
            return retSeal;
        }


        /// <summary>
        /// Turns a 1-based page into a 0-based sheet index clamped to [0, sheetQty - 1]. For
        /// example, page 0 or 1 gives 0, page 2 gives 1, and page 5 with 3 sheets gives 2.
        /// </summary>
        int GetCurrSheet(int page, int sheetQty)
        {
            if (page <= 1)
            {
                return 0;
            }
            if (page > sheetQty)
            {
                return sheetQty - 1;
            }
            return page - 1;
        }

        /// <summary>
        /// The signature is computed from the document's full text with keypin and needKey and
        /// stored as the picture's alternative text. VerifySealWithMSWord later reads it back from
        /// there. Returns true only after SaveAs to the temp path succeeds. Any failure is logged
        /// and gives false, and the source file is then left unchanged.
        /// </summary>
        bool SignSealWithMSWord(object srcWordPath, string targetWordPath, object page, string picPath, float picWidth, float picHeight, float picTop, float picLeft, bool needKey,string keypin)
        {
            // Before a new Word instance starts, processes named WINWORD or wps that have an empty
            // main window title are killed.
            killWinWordProcess();
            killWpsWordProcess();
            Word.Application wordApp = null;
            Word.Document wordDoc = null;
            bool isSign = false;
            Object oMissing = System.Reflection.Missing.Value;
            
            try
            {
                Object oTrue = true;
                Object oFalse = false;
                // The COM type comes from CFn.GetUsableProgType("Word"), so the Application is
                // created from whichever type that call returns.
                wordApp = Activator.CreateInstance(CFn.GetUsableProgType("Word")) as Microsoft.Office.Interop.Word.Application;
                //打开word文档
                object src = srcWordPath;
                wordDoc = wordApp.Documents.Open(ref src, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing);
                //当文档改为只可提交修订保护时，加入图章无法生成，动态写入alt文字报错
                //解决方法修改文本保护方式为不保护

                //保护方式为 WdProtectionType.wdNoProtection=保护未开始
                //是否只读为 不只读=false
                var protection = wordDoc.ProtectionType;
                var wordIsReadonly = wordDoc.ReadOnly;
                //解除文档保护
                if (wordDoc.ProtectionType != Word.WdProtectionType.wdNoProtection)
                {
                    // The picture and its alternative text can only be added to an unprotected
                    // document, so protection is removed with the same password string that is
                    // used to re-protect it below.
                    wordDoc.Unprotect("DOCUMENT_PROTECTION_PASSWORD");
                }



                //插入图片
                object unit = Word.WdGoToItem.wdGoToPage;
                object what = Word.WdGoToDirection.wdGoToNext;
                // With wdGoToPage and wdGoToNext, page is passed as the Name argument, which moves
                // the selection to that page.
                wordDoc.ActiveWindow.Selection.GoTo(ref unit, ref what, ref oMissing, ref page);
                object oRange = wordApp.Selection.Range;
                // The picture is embedded (LinkToFile false, SaveWithDocument true) at the current
                // selection range, so it goes to the page chosen above.
                Word.InlineShape curInlineShape = wordApp.Selection.InlineShapes.AddPicture(picPath, ref oFalse, ref oTrue, ref oRange);
                curInlineShape.Width = picWidth;
                curInlineShape.Height = picHeight;
                curInlineShape.Select();
                // Turning the inline picture into a floating shape with no wrapping is what lets
                // Top and Left set an absolute position instead of following the text flow.
                Word.Shape curShape = curInlineShape.ConvertToShape();
                curShape.WrapFormat.Type = Word.WdWrapType.wdWrapNone;
                // The text is read after the picture is added, so the signed text is the document
                // content as it stands with the seal inserted.
                string sign = CFn.GetSign(wordDoc.Content.Text, keypin, needKey, "");
                curShape.Top = picTop;
                curShape.Left = picLeft;
                curShape.AlternativeText = sign;

                //***************************保护文档**********************
                wordDoc.Protect(Word.WdProtectionType.wdAllowOnlyReading, oMissing, "DOCUMENT_PROTECTION_PASSWORD", oMissing, oMissing);

                //***************************保存文档**********************

                //用一个word 文档的内容覆盖词另一个Word文件m
                wordDoc.SaveAs(targetWordPath, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing,
                    oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing);
                // This flag is set only after every step above finished without throwing, so any
                // COM error on the way leaves it false.
                isSign = true;

            }
            catch (Exception ex)
            {
                Pridevio.Entities.Globals.logger.Error("打开WD文档插入章:" + ex.ToString());
                Console.WriteLine(ex);
            }
            finally
            {
                try
                {
                    // Close and Quit have their own try/catch, so a COM error during cleanup is
                    // logged and the file replacement below still runs.
                    if (null != wordDoc)
                    {
                        wordDoc.Close(oMissing, oMissing, oMissing);
                        Marshal.ReleaseComObject(wordDoc);
                        wordDoc = null;
                    }
                    if (null != wordApp)
                    {
                        wordApp.Quit(oMissing, oMissing, oMissing);
                        Marshal.ReleaseComObject(wordApp);
                        wordApp = null;
                    }
                }
                catch (Exception ex)
                {
                    Pridevio.Entities.Globals.logger.Error(ex.ToString());
                }
                // Runs on success and on failure alike. changefile copies the saved temp file over
                // the source only when it has content, and then deletes the temp file.
                changefile(targetWordPath, srcWordPath.ToString());


            }
            Pridevio.Entities.Globals.logger.Error("isSign:" + isSign.ToString());
            return isSign;
        }


        /// <summary>
        /// Same steps as the keyed Word overload, with the given signret written into the
        /// alternative text instead of a signature computed from the document text.
        /// </summary>
        bool SignSealWithMSWord(object srcWordPath, string targetWordPath, object page, string picPath, float picWidth, float picHeight, float picTop, float picLeft, string signret)
        {
            killWinWordProcess();
            killWpsWordProcess();
            Word.Application wordApp = null;
            Word.Document wordDoc = null;
            bool isSign = false;
            Object oMissing = System.Reflection.Missing.Value;

            try
            {
                Object oTrue = true;
                Object oFalse = false;
                wordApp = Activator.CreateInstance(CFn.GetUsableProgType("Word")) as Microsoft.Office.Interop.Word.Application;
                //打开word文档
                object src = srcWordPath;
                wordDoc = wordApp.Documents.Open(ref src, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing);
                //当文档改为只可提交修订保护时，加入图章无法生成，动态写入alt文字报错
                //解决方法修改文本保护方式为不保护

                //保护方式为 WdProtectionType.wdNoProtection=保护未开始
                //是否只读为 不只读=false
                var protection = wordDoc.ProtectionType;
                var wordIsReadonly = wordDoc.ReadOnly;
                //解除文档保护
                if (wordDoc.ProtectionType != Word.WdProtectionType.wdNoProtection)
                {
                    wordDoc.Unprotect("DOCUMENT_PROTECTION_PASSWORD");
                }



                //插入图片
                object unit = Word.WdGoToItem.wdGoToPage;
                object what = Word.WdGoToDirection.wdGoToNext;
                wordDoc.ActiveWindow.Selection.GoTo(ref unit, ref what, ref oMissing, ref page);
                object oRange = wordApp.Selection.Range;
                Word.InlineShape curInlineShape = wordApp.Selection.InlineShapes.AddPicture(picPath, ref oFalse, ref oTrue, ref oRange);
                curInlineShape.Width = picWidth;
                curInlineShape.Height = picHeight;
                curInlineShape.Select();
                Word.Shape curShape = curInlineShape.ConvertToShape();
                curShape.WrapFormat.Type = Word.WdWrapType.wdWrapNone;
                curShape.Top = picTop;
                curShape.Left = picLeft;
                curShape.AlternativeText = signret;


                //***************************保护文档**********************
                wordDoc.Protect(Word.WdProtectionType.wdAllowOnlyReading, oMissing, "DOCUMENT_PROTECTION_PASSWORD", oMissing, oMissing);

                //***************************保存文档**********************

                //用一个word 文档的内容覆盖词另一个Word文件m
                wordDoc.SaveAs(targetWordPath, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing,
                    oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing, oMissing);
                isSign = true;

            }
            catch (Exception ex)
            {
                Pridevio.Entities.Globals.logger.Error("打开WD文档插入章:" + ex.ToString());
                Console.WriteLine(ex);
            }
            finally
            {
                try
                {
                    if (null != wordDoc)
                    {
                        wordDoc.Close(oMissing, oMissing, oMissing);
                        Marshal.ReleaseComObject(wordDoc);
                        wordDoc = null;
                    }
                    if (null != wordApp)
                    {
                        wordApp.Quit(oMissing, oMissing, oMissing);
                        Marshal.ReleaseComObject(wordApp);
                        wordApp = null;
                    }
                }
                catch (Exception ex)
                {
                    Pridevio.Entities.Globals.logger.Error(ex.ToString());
                }
                changefile(targetWordPath, srcWordPath.ToString());


            }
            Pridevio.Entities.Globals.logger.Error("isSign:" + isSign.ToString());
            return isSign;
        }


        /// <summary>
        /// Only the first floating shape with non-empty alternative text is checked, against the
        /// document's full text. If no shape has such text, or opening fails, the result is false.
        /// </summary>
        bool VerifySealWithMSWord(string srcWordPath)
        {
            killWinWordProcess();
            killWpsWordProcess();
            Word.Application wordApp = null;
            Word.Document wordDoc = null;
            bool verifyIsSuccess = false;
            Object oMissing = System.Reflection.Missing.Value;
            try
            {
                wordApp = Activator.CreateInstance(CFn.GetUsableProgType("Word")) as Microsoft.Office.Interop.Word.Application;
                //打开word文档
                object src = srcWordPath;
                wordDoc = wordApp.Documents.Open(ref src, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing, ref oMissing,
                    ref oMissing, ref oMissing, ref oMissing);
                foreach (Word.Shape picInDoc in wordDoc.Shapes)
                {
                    if (!string.IsNullOrEmpty(picInDoc.AlternativeText))
                    {
                        verifyIsSuccess = CFn.VerifySign(picInDoc.AlternativeText, wordDoc.Content.Text);
                        // Returning from inside the try still runs the finally, so Word is closed
                        // and released before the result reaches the caller.
                        return verifyIsSuccess;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                try
                {
                if (null != wordDoc)
                {
                    wordDoc.Close(oMissing, oMissing, oMissing);
                    Marshal.ReleaseComObject(wordDoc);
                    wordDoc = null;
                }
                if (null != wordApp)
                {
                    wordApp.Quit(oMissing, oMissing, oMissing);
                    Marshal.ReleaseComObject(wordApp);
                    wordApp = null;
                }
                }
                catch (Exception ex)
                {
                    Pridevio.Entities.Globals.logger.Error(ex.ToString());
                }
            }
            return verifyIsSuccess;
        }

        /// <summary>
        /// 关闭WD进程
        /// </summary>
        internal void killWinWordProcess()
        {
            try
            {
                // Only processes with an empty MainWindowTitle are chosen, so Word windows that
                // show a document title are left running. An exception on any process stops the
                // loop and is logged.
                Process[] myproc = Process.GetProcessesByName("WINWORD");
                foreach (Process p in myproc)
                {
                    if (p.MainWindowTitle == "")
                    {
                        p.CloseMainWindow();
                        p.Kill();
                        Pridevio.Entities.Globals.logger.Error("关闭所有word进程");
                    }
                }
            }
            catch (Exception e)
            {
                Pridevio.Entities.Globals.logger.Error("关闭WD进程出现异常:" + e.ToString());
            }
        }

        /// <summary>
        /// Same rule as killWinWordProcess, applied to processes named "wps".
        /// </summary>
        internal void killWpsWordProcess()
        {
            try
            {
                Process[] myproc = Process.GetProcessesByName("wps");
                foreach (Process p in myproc)
                {
                    if (p.MainWindowTitle == "")
                    {
                        p.CloseMainWindow();
                        p.Kill();
                        Pridevio.Entities.Globals.logger.Error("关闭所有excel进程");
                    }
                }
            }
            catch (Exception e)
            {
                Pridevio.Entities.Globals.logger.Error("关闭WD进程出现异常:" + e.ToString());
            }
        }
        /// <summary>
        /// The steps run in a fixed order: OpenExcel fills the instance fields, and
        /// InsertPictureToExcel and SaveExcelFile use them. The finally releases them with
        /// DisposeExcel before changefile runs. Top and left are truncated to int before the call,
        /// so 12.7 becomes 12.
        /// </summary>
        bool SignSealWithExcel(string srcExcelPath, string targetExcelPath, int page, string picPath, float picWidth, float picHeight, float picTop, float picLeft,string keypin, bool uskey)
        {
            bool isSign = false;
            try
            {
                // page goes straight to the 1-based Worksheets indexer, so a page past the last
                // sheet throws here and the method returns false.
                OpenExcel(srcExcelPath, page);
                InsertPictureToExcel((int)picTop, (int)picLeft, picPath, picWidth, picHeight,keypin, uskey);
                SaveExcelFile(targetExcelPath);
                isSign = true;
            }
            catch (Exception ex)
            {
                Pridevio.Entities.Globals.logger.Error("打开文档插入章：" + ex.ToString());
          
            }
            finally
            {
                // DisposeExcel closes the workbook without saving, so the source is changed only
                // through changefile's copy of the temp file.
                DisposeExcel();
                changefile(targetExcelPath, srcExcelPath);
            }
            return isSign;
        }


        /// <summary>
        /// Same flow as the keyed Excel overload, with a caller-supplied signret stored as the
        /// picture's alternative text.
        /// </summary>
        bool SignSealWithExcel(string srcExcelPath, string targetExcelPath, int page, string picPath, float picWidth, float picHeight, float picTop, float picLeft, string signret)
        {
            bool isSign = false;
            try
            {
                OpenExcel(srcExcelPath, page);
                InsertPictureToExcel((int)picTop, (int)picLeft, picPath, picWidth, picHeight, signret);
                SaveExcelFile(targetExcelPath);
                isSign = true;
            }
            catch (Exception ex)
            {
                Pridevio.Entities.Globals.logger.Error("打开文档插入章：" + ex.ToString());

            }
            finally
            {
                DisposeExcel();
                changefile(targetExcelPath, srcExcelPath);
            }
            return isSign;
        }

        static void changefile(string newfile, string sourcefile)
        {
            try
            {
                // A seal that failed leaves the new file empty: the document stays as it was.
                if (new FileInfo(newfile).Length > 0) UTCEnDe.ChangeFile(newfile, sourcefile);
            }
            catch (Exception ex)
            {
                Pridevio.Entities.Globals.logger.Error("替换文件出错了：" + ex.ToString());
            }
            finally
            {
                try
                {
                    // The temp file is deleted whether or not the copy worked, and a failed delete
                    // is only logged.
                    File.Delete(newfile);
                }
                catch (Exception ee)
                {
                    Pridevio.Entities.Globals.logger.Error("删除临时文件：" + ee.ToString());
                }

            }

        }
        /// <summary>
        /// The file's last write time is read before Excel opens it, and the check is made against
        /// that moment. Any exception gives false, and the Excel objects are always released.
        /// </summary>
        bool VerifySealWithExcel(string srcExcelPath)
        {
            bool isSign = false;
            try
            {
                DateTime excelDateTime = new FileInfo(srcExcelPath).LastWriteTime;
                OpenExcel(srcExcelPath);
                isSign = CheckExcelSign(excelDateTime);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
            }
            finally
            {
                DisposeExcel();
            }
            return isSign;
        }

        void OpenExcel(string TemplateFilePath, int Page = 1)
        {

            // Headless EXCEL and "et" processes are killed before a new instance starts.
            killWinExcelProcess();
            killWpsExcelProcess();
            Type excelApplicationType = CFn.GetUsableProgType("Excel");
            m_objExcel = Activator.CreateInstance(excelApplicationType) as Excel.Application;
            // Hidden and with alerts off, the automation instance shows no dialogs that could
            // block Open or SaveCopyAs.
            m_objExcel.Visible = false;
            m_objExcel.DisplayAlerts = false;
            //字符串 密码 可写性密码 只读 格式（格式取决于打开的文件 CSV:13是Macintosh  14是Windows  15是MS_DOS）
            //分隔符 用于指定剪贴板或光盘是分隔符 可编辑 渲染此WorkbookNotificationDelay TRUE如果编辑模块在Excel定位 语言类型
            m_objBooks = m_objExcel.Workbooks;
            // m_objOpt is Missing.Value, so every optional Open argument keeps Excel's default.
            m_objBook = m_objBooks.Open(TemplateFilePath, m_objOpt, m_objOpt, m_objOpt, m_objOpt, m_objOpt, m_objOpt, m_objOpt,
                  m_objOpt, m_objOpt, m_objOpt, m_objOpt, m_objOpt, m_objOpt, m_objOpt);
            m_objSheets = m_objBook.Worksheets;
            // Only this sheet is the signing target. Checking code walks all sheets of m_objBook
            // itself.
            m_objSheet = (Excel._Worksheet)m_objSheets[Page];
        }

        /// <summary>
        /// Requires OpenExcel to have set m_objSheet. The signed value is the insertion time in
        /// seconds from GetSignTime, not the cell contents. The same seconds value becomes the
        /// shape name, which CheckExcelSign later parses and verifies the alternative text against.
        /// </summary>
        void InsertPictureToExcel(float PicTop, float PicLeft, string PicturePath, float PictuteWidth, float PictureHeight,string keypin, bool uskey)
        {
            //解除工作表保护
            if (m_objSheet.ProtectContents)
            {
                m_objSheet.Unprotect("DOCUMENT_PROTECTION_PASSWORD");
            }
            // AddPicture takes left before top, which is why PicLeft comes first even though the
            // parameters list top first. The picture is embedded, not linked.
            Excel.Shape picShape = m_objSheet.Shapes.AddPicture(PicturePath,
                MsoTriState.msoFalse, MsoTriState.msoTrue, PicLeft, PicTop, PictuteWidth, PictureHeight);
            // If GetSignTime fails it returns 0, and the name becomes "0".
            string signTime = GetSignTime(DateTime.Now).ToString();
            picShape.AlternativeText = CFn.GetSign(signTime, keypin, uskey, "");
            //用图片签章的时间作为名称
            picShape.Name = signTime;
        }

        /// <summary>
        /// Same placement and naming as the keyed overload. signret is stored as is, and the time
        /// is still written as the shape name.
        /// </summary>
        void InsertPictureToExcel(float PicTop, float PicLeft, string PicturePath, float PictuteWidth, float PictureHeight, string signret)
        {
            //解除工作表保护
            if (m_objSheet.ProtectContents)
            {
                m_objSheet.Unprotect("DOCUMENT_PROTECTION_PASSWORD");
            }
            Excel.Shape picShape = m_objSheet.Shapes.AddPicture(PicturePath,
                MsoTriState.msoFalse, MsoTriState.msoTrue, PicLeft, PicTop, PictuteWidth, PictureHeight);
            string signTime = GetSignTime(DateTime.Now).ToString();
            picShape.AlternativeText = signret;
            //用图片签章的时间作为名称
            picShape.Name = signTime;
        }

        /// <summary>
        /// The sheet is protected first, so the saved copy carries the protection. A missing output
        /// folder throws before anything is written.
        /// </summary>
        void SaveExcelFile(string OutputFilePath)
        {
            m_objSheet.Protect("DOCUMENT_PROTECTION_PASSWORD", Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing,
                Type.Missing, Type.Missing, Type.Missing, Type.Missing);

            string directory = Path.GetDirectoryName(OutputFilePath);
            DirectoryInfo directoryInfo = new DirectoryInfo(directory);
            if (directoryInfo.Exists == false)
            {
                throw new Exception("文件夹不存在：" + directory);
            }

            // SaveCopyAs writes a copy to the output path while the open workbook stays linked to
            // its source path. The source itself is not saved here.
            m_objBook.SaveCopyAs(OutputFilePath);
        }
        /// <summary>
        /// 关闭excel进程
        /// </summary>
        internal void killWinExcelProcess()
        {
            try
            {
                // Only EXCEL processes with an empty main window title are killed, so visible
                // Excel windows are left open.
                Process[] myproc = Process.GetProcessesByName("EXCEL");
                foreach (Process p in myproc)
                {
                    if (p.MainWindowTitle == "")
                    {
                        p.CloseMainWindow();
                        p.Kill();
                        Pridevio.Entities.Globals.logger.Error("关闭所有Excel进程");
                    }
                }
            }
            catch (Exception e)
            {
                Pridevio.Entities.Globals.logger.Error("关闭Excel进程出现异常:" + e.ToString());
            }
        }


        /// <summary>
        /// Same rule as killWinExcelProcess, applied to processes named "et".
        /// </summary>
        void killWpsExcelProcess()
        {
            try
            {
                Process[] myproc = Process.GetProcessesByName("et");
                foreach (Process p in myproc)
                {
                    if (p.MainWindowTitle == "")
                    {
                        p.CloseMainWindow();
                        p.Kill();
                        Pridevio.Entities.Globals.logger.Error("关闭所有Excel进程");
                    }
                }
            }
            catch (Exception e)
            {
                Pridevio.Entities.Globals.logger.Error("关闭Excel进程出现异常:" + e.ToString());
            }
        }

        /// <summary>
        /// 关闭Excel应用程序
        /// </summary>
        void CloseExcelApp()
        {
            // Closing with SaveChanges false drops the changes made in memory. The saved copy
            // already holds them.
            m_objBook.Close(false, m_objOpt, m_objOpt);
            //这里直接关闭整个Excel程序，不管有多少个打开的Excel工作簿
            m_objExcel.Quit();
        }

        /// <summary>
        /// Excel对象销毁
        /// </summary>
        void DisposeExcel()
        {
            // Objects are released after the app quits. The forced GC and finalizer wait then let
            // the runtime drop its remaining COM references, so the Excel process can exit.
            CloseExcelApp();
            ReleaseObj(m_objSheets);
            ReleaseObj(m_objBook);
            ReleaseObj(m_objBooks);
            ReleaseObj(m_objExcel);
            System.GC.Collect();//垃圾回收
            System.GC.WaitForPendingFinalizers();//终结对象上所有Finalize()方法

            //强制关闭excel
            if (AreKillExcelProcess)
            {
                // The extra process kill runs only when the static AreKillExcelProcess flag is
                // set. Its default is false.
                killWinExcelProcess();
                killWpsExcelProcess();
            }
        }



        /// <summary>
        /// 释放Excel的对象
        /// </summary>
        void ReleaseObj(object o)
        {
            try
            {
                // Any exception from the release is swallowed, so one bad object does not stop
                // DisposeExcel from releasing the others.
                Marshal.ReleaseComObject(o);
                return;
            }
            catch
            {
                return;
            }
            finally
            {
                o = null;
            }
        }

        /// <summary>
        /// 读取Excel 内容
        /// </summary>
        string GetExcelContent()
        {


            //Word A excel单元格里面最大支持的字符串长度为32767字符
            int textLenMax = 32767;
            // Gathers the displayed text of each non-empty cell in the used range of every sheet,
            // row by row and column by column. The buffer is kept at or below 32767 characters by
            // folding it into an MD5. Example: with 32760 characters buffered and a 10-character
            // cell, 32770 > 32767, so the buffer becomes the MD5 of its text and the cell is then
            // appended. The result is the MD5 of the final buffer, or an empty string if no cell
            // has text.
            StringBuilder sb = new StringBuilder(textLenMax);
            string source = string.Empty;
            try
            {

                //遍历Excel的每个工作簿
                for (int i = 0; i < m_objBook.Sheets.Count; i++)
                {
                    // Sheets and Cells are 1-based in COM, hence i + 1 and the +1 on row and
                    // column. The loop counters stay 0-based.
                    Worksheet currentSheet = m_objBook.Sheets[i + 1];
                    for (int RowId = 0; RowId < currentSheet.UsedRange.Rows.Count; RowId++)
                    {
                        for (int ColumnId = 0; ColumnId < currentSheet.UsedRange.Columns.Count; ColumnId++)
                        {
                            Microsoft.Office.Interop.Excel.Range range = currentSheet.Cells[RowId + 1, ColumnId + 1]; //遍历 
                            if (!(null == range || null == range.Text || string.IsNullOrEmpty(range.Text.ToString())))
                            {
                                string cellText = range.Text.ToString();
                                if (sb.Length + cellText.Length > textLenMax)
                                {
                                    source = CFn.GetMD5(sb.ToString());
                                    sb.Remove(0, sb.Length);
                                    sb.Append(source);
                                }
                                sb.Append(cellText);
                            }
                        }
                    }
                }                
                if (sb.Length > 0)
                {
                    source = CFn.GetMD5(sb.ToString());
                }
                return source;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// 是否存在数字签章
        /// </summary>
        /// <returns></returns>
        bool CheckExcelSign()
        {
            bool checkResult = false;
            try
            {
                // Every picture on every sheet is verified against the same content hash. The
                // first mismatch returns false, and a workbook with no pictures returns false.
                string source = GetExcelContent();
                for (int i = 0; i < m_objBook.Sheets.Count; i++)
                {
                    Worksheet currentSheet = m_objBook.Sheets[i + 1];
                    foreach (Microsoft.Office.Interop.Excel.Shape shape in currentSheet.Shapes)
                    {
                        if (shape.Type == MsoShapeType.msoPicture)
                        {

                            checkResult = CFn.VerifySign(shape.AlternativeText, source);
                            if (!checkResult)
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
            return checkResult;
        }

        /// <summary>
        /// signTime is the file's last write time. Only pictures with alternative text whose name,
        /// read as seconds, satisfies check time minus name &lt;= 60 are verified. Example: check
        /// time 1000060 with name 1000000 gives 60, so it is verified. Name 999999 gives 61, so it
        /// is skipped. The first failed check returns false, and if no picture qualifies the result
        /// stays false.
        /// </summary>
        bool CheckExcelSign(DateTime signTime)
        {
            bool checkResult = false;
            try
            {
                // The result of this check is the file's write moment in the same seconds as the
                // shape names, so the two can be subtracted directly.
                int chechTime = GetSignTime(signTime);
                for (int i = 0; i < m_objBook.Sheets.Count; i++)
                {
                    Worksheet currentSheet = m_objBook.Sheets[i + 1];
                    foreach (Microsoft.Office.Interop.Excel.Shape shape in currentSheet.Shapes)
                    {
                        if (shape.Type == MsoShapeType.msoPicture)
                        {
                            string aString = shape.AlternativeText;
                            //加入存在性判断
                            if (!string.IsNullOrEmpty(aString))
                            {
                                // A name that is not an integer throws here. The empty catch below
                                // then returns whatever checkResult held at that point.
                                if (chechTime - Convert.ToInt32(shape.Name) <= 60)//一分钟时间内的
                                {
                                    // Because the signed value was the time string itself, the
                                    // shape name is what the signature is checked against.
                                    checkResult = CFn.VerifySign(aString, shape.Name);
                                    if (!checkResult)
                                    {
                                        return false;
                                    }
                                }
                            }

                        }
                    }
                }
            }
            catch
            {

            }
            return checkResult;
        }

        /// <summary>
        /// Returns whole seconds between dt and 1970-01-01, where that date is first converted to
        /// local time. For a local dt this gives Unix seconds: a dt one minute after that local
        /// moment gives 60. Any exception in the conversion, including a value too large for int,
        /// returns 0.
        /// </summary>
        int GetSignTime(DateTime dt)
        {
            try
            {
                TimeSpan toNow = dt - TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
                // Convert.ToInt32 rounds the fractional seconds to the nearest whole second
                // instead of truncating them.
                return Convert.ToInt32(toNow.TotalSeconds);
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// Static, so setting it changes DisposeExcel for every instance in the process.
        /// </summary>
        public static bool AreKillExcelProcess = false;
        /// <summary>
        /// Passed for every optional COM argument so Excel uses its defaults.
        /// </summary>
        private object m_objOpt = System.Reflection.Missing.Value;
        private string _DN;
        /// <summary>
        /// These Excel fields are set by OpenExcel and released in DisposeExcel. They hold one
        /// workbook at a time, so overlapping Excel calls on one instance would overwrite each
        /// other's objects.
        /// </summary>
        private Excel.Application m_objExcel;
        private Excel.Workbooks m_objBooks;
        private Excel._Workbook m_objBook;
        private Excel.Sheets m_objSheets;
        private Excel._Worksheet m_objSheet;

    }

}
