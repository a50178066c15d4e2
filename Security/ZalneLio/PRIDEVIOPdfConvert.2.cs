/*
 * Converts a Word or Excel file to a PDF beside it by driving the installed Office application
 * through COM interop, and returns the outcome as a JSON-serialized Return. The public
 * ConvertToPDF fixes the mode to Export and hands off to the private dispatcher. The dispatcher
 * checks the extension, derives the target path and picks WordToPDF or ExcelToPDF. Each converter
 * starts its own hidden Office instance, opens the source, then either exports it as PDF or prints
 * it to a file. It closes the document and the application in a finally block, and reports Code
 * "0" on success or a hex-style code on failure.
 */
using Microsoft.Office.Interop.Excel;
using System;
using Microsoft.Office.Interop.Word;
using System.IO;
using System.Reflection;
using PriveDor;

namespace ZalneLio
{
    public class PRIDEVIOPdfConvert
    {
        #region 将Office文档转换为PDF ---------

        /// <summary>
        /// Starts a fresh Word instance and converts srcWordPath to targetPath. On success the
        /// Return gets Code "0" and Result targetPath; any exception is caught and reported as
        /// "0x03004000" with its message instead of propagating.
        /// </summary>
        private Return WordToPDF(string srcWordPath, string targetPath, ConvertMode mode)
        {
            var ret = new Return();
            Microsoft.Office.Interop.Word.Application appWord = null;
            Document doc = null;
            try
            {
                //结束当前进程防止出现word残留进程
                CFn.KillWordProcess();
               
                // The `as` cast yields null rather than throwing when the created object is not a
                // Word Application, which the null check below relies on.
                appWord = Activator.CreateInstance(CFn.GetUsableProgType("Word")) as Microsoft.Office.Interop.Word.Application;
                if(appWord==null)
                {
                    ret.Code = "0x03001001";
                    ret.Message = "您电脑未安装Office或Word程序可能已损坏";
                    // Returning inside try still runs finally, but both handles are still null
                    // there, so nothing is closed.
                    return ret;
                }
                appWord.Visible = false;
                // Missing.Value fills every optional COM parameter passed by ref, so Word applies
                // its own defaults.
                object obj = Missing.Value;
                object path = srcWordPath;
                doc = appWord.Documents.Open(ref path, ref obj, ref obj, ref obj, ref obj,
                                      ref obj, ref obj, ref obj, ref obj, ref obj, ref obj,
                                      ref obj, ref obj, ref obj, ref obj, ref obj);
                //打印服务文档对象
                if(mode==ConvertMode.Print)
                {
                    // Print mode sends Word's print output to targetPath through PrintToFile
                    // instead of using the PDF exporter, so what lands in the file comes from the
                    // printer Word prints with.
                    doc.PrintOut(
                                 Background: true,
                                 Append: false,
                                 Range: obj,
                                 OutputFileName: targetPath,
                                 Collate: obj,
                                 Item: obj,
                                 Copies: obj,
                                 Pages: obj,
                                 PageType: obj,
                                 PrintToFile: true,
                                 ManualDuplexPrint: obj,
                                 PrintZoomColumn: obj,
                                 PrintZoomRow: obj,
                                 PrintZoomPaperWidth: obj,
                                 PrintZoomPaperHeight: obj);

                }
                else
                {
                    //导出文档,Word导出 PDF 的参数设置
                    doc.ExportAsFixedFormat(OutputFileName: targetPath,
                                            ExportFormat: WdExportFormat.wdExportFormatPDF,
                                            OpenAfterExport: false,
                                            OptimizeFor: WdExportOptimizeFor.wdExportOptimizeForPrint,
                                            Range: WdExportRange.wdExportAllDocument,
                                            From: 1,
                                            To: 1,
                                            Item: WdExportItem.wdExportDocumentContent,
                                            IncludeDocProps: false,
                                            KeepIRM: true,
                                            CreateBookmarks: WdExportCreateBookmarks.wdExportCreateNoBookmarks,
                                            DocStructureTags: true,
                                            BitmapMissingFonts: true,
                                            UseISO19005_1: false,
                                            FixedFormatExtClassPtr: obj);
                }
                // Reached only when opening and converting did not throw.
                ret.Code = "0";
                ret.Result = targetPath;
                 
            }
            catch (Exception ex)
            {
                ret.Code = "0x03004000";
                ret.Message = ex.Message;
            }
            finally
            {
                // The casts to _Document and _Application are needed because Close and Quit are
                // both methods and events on the Document and Application interfaces, so a direct
                // call would be ambiguous. The document is closed before Word quits.
                if (doc != null) ((Microsoft.Office.Interop.Word._Document)doc).Close();
                if(appWord!=null) ((Microsoft.Office.Interop.Word._Application)appWord).Quit();
            }
          

            return ret;
        }
        

        #endregion

        #region 将Excel 文档 转换为 pdf ---
        /// <summary>
        /// Follows the same flow and Return codes as WordToPDF, but for Excel. Unlike the Word
        /// path, it does not call anything to end running processes first.
        /// </summary>
        private Return ExcelToPDF(string srcExcelPath, string targetPath, ConvertMode mode)
        {
            var ret = new Return();
            Microsoft.Office.Interop.Excel.Application appExcel = null;
            Workbook workbook = null;
            try
            {
                appExcel = Activator.CreateInstance(CFn.GetUsableProgType("Excel")) as Microsoft.Office.Interop.Excel.Application;
                if (appExcel == null)
                {
                    ret.Code = "0x03001001";
                    ret.Message = "您电脑未安装Office或Excel程序可能已损坏";
                    return ret;
                }

                appExcel.Visible = false;
                // With alerts off, the hidden Excel instance does not stop on dialogs that nobody
                // could answer.
                appExcel.DisplayAlerts = false;
                // The third argument opens the workbook read-only; the remaining optional
                // arguments keep Excel's defaults.
                workbook = appExcel.Workbooks.Open(srcExcelPath, System.Type.Missing, true, System.Type.Missing, System.Type.Missing,
                                                                System.Type.Missing, System.Type.Missing, System.Type.Missing,System.Type.Missing,
                                                                System.Type.Missing,System.Type.Missing,System.Type.Missing,System.Type.Missing,
                                                                 System.Type.Missing,System.Type.Missing);
                if(mode == ConvertMode.Print)
                {
                    Object outputFileName = targetPath;
                    // The five leading Missing values leave From, To, Copies, Preview and
                    // ActivePrinter at their defaults. Output goes to PrToFileName because
                    // PrintToFile is true.
                    workbook.PrintOutEx(System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing,
                    PrintToFile: true,
                     Collate: System.Type.Missing,
                      PrToFileName: outputFileName,
                      IgnorePrintAreas: false);

                }
                else
                {
                    // Only the format and file name are set; every other export option is left to
                    // Excel's defaults.
                    workbook.ExportAsFixedFormat(Type: XlFixedFormatType.xlTypePDF,
                                                 Filename: targetPath,
                                                 Quality: System.Type.Missing,
                                                 IncludeDocProperties: System.Type.Missing,
                                                 IgnorePrintAreas: System.Type.Missing,
                                                 From: System.Type.Missing,
                                                 To: System.Type.Missing,
                                                 OpenAfterPublish: System.Type.Missing,
                                                 FixedFormatExtClassPtr: System.Type.Missing);
                }
                ret.Code = "0";
                ret.Result = targetPath;
                 
                
            }
            catch (Exception ex)
            {
                ret.Code = "0x03004000";
                ret.Message = ex.Message;
            }
            finally
            {
                // The workbook is closed before Excel quits, mirroring the Word path.
                if (workbook != null) workbook.Close(System.Type.Missing, System.Type.Missing, System.Type.Missing);
                if (appExcel != null) appExcel.Quit();

            }
            return ret;
        }
        #endregion

        #region 将Office文档转换为PDF入口 -----------

        /// <summary>
        /// 将Office文档转换为PDF入口
        /// </summary>
        /// <param name="srcFileName"></param>
        /// <returns></returns>
        private string ConvertToPDF(string srcFileName, ConvertMode mode)
        {
            // Validates the extension, then routes to a converter. Every outcome, including
            // rejection, comes back as a JSON string rather than an exception.
            var ret = new Return();
            string sourceFileExtension = CFn.GetFileExtension(srcFileName);
            // An extension that CFn recognizes as neither Word nor Excel is rejected with
            // "0x03001000" before any Office instance starts.
            if (!CFn.IsWord(sourceFileExtension) && !CFn.IsExcel(sourceFileExtension))
            {
                ret.Code = "0x03001000";
                ret.Message = "非法文件格式，不是有效的Office文档";
                return CFn.SerializeToJson(ret);
            }
            // The PDF goes next to the source with only the extension swapped; for example,
            // "D:\docs\report.xlsx" gives "D:\docs\report.pdf".
            string targetFileName = Path.ChangeExtension(srcFileName, "pdf");
            // The Excel test comes first, so an extension that passed both checks would be handled
            // as Excel.
            if (CFn.IsExcel(sourceFileExtension))
            {
                ret = ExcelToPDF(srcFileName, targetFileName, mode);
            }
            else
            {
                ret = WordToPDF(srcFileName, targetFileName, mode);
            }
            return CFn.SerializeToJson(ret);
        }

        /// <summary>
        /// Public entry point; it always uses Export mode, so the result comes from the Office PDF
        /// exporter.
        /// </summary>
        public string ConvertToPDF(string srcFileName)
        {
            return ConvertToPDF(srcFileName, ConvertMode.Export);
        }

        /// <summary>
        /// Same as the public overload, but in Print mode, writing the output through the
        /// print-to-file path.
        /// </summary>
        private string ConvertToPDF2(string srcFileName)
        {
            return ConvertToPDF(srcFileName, ConvertMode.Print);
        }

        #endregion

        /// <summary>
        /// Chooses between the Office PDF exporter and printing to a file; Export is the enum's
        /// default value 0.
        /// </summary>
        private enum ConvertMode
        {
            Export,
            Print
        }

    }
}
