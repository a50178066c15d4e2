/*
 * Converts a Word or Excel file into a PDF next to it by driving the installed Office application
 * through COM, and reports the outcome as a JSON string. The public ConvertToPDF takes the export
 * route; the private ConvertToPDF overload checks the extension, builds the target path and hands
 * off to WordToPDF or ExcelToPDF. Each of those starts its own hidden Office instance, either
 * exports the file or prints it to a file, and fills a Return with a code, a message or the target
 * path. Both close the document and quit the application in their finally blocks, whether they
 * succeed or fail.
 */
using System;
using System.Reflection;
using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;

namespace ZalneLio
{
    /// <summary>
    /// PDF转换
    /// </summary>
    public class PRIDEVIOPdfConvert
    {
        /// <summary>
        /// Word转PDF
        /// </summary>
        /// <param name="srcWordPath"></param>
        /// <param name="targetPath"></param>
        private Return WordToPDF(string srcWordPath, string targetPath, ConvertMode mode)
        {
            var result = new Return();
            // 杀词干净才开始
            Word.Application objWord = null;
            Word.Document objDoc = null;

            // The Word interop methods take their optional arguments as ref object, so
            // Missing.Value stands in for every argument left at its default, and the source path
            // is boxed into an object so it can be passed by ref to Documents.Open.
            object missing = Missing.Value;
            object srcPath = srcWordPath;
            try
            {
                // Called before the new Word instance is created, so the conversion begins from a
                // fresh Word application.
                CFn.KillWordProcess();
                // 创建一个Word服务器对象
                objWord = Activator.CreateInstance(Type.GetTypeFromProgID("Word.Application")) as Word.Application;
                // A null here means the ProgID did not give a usable Word application; the method
                // returns early and the finally block has nothing to release.
                if (objWord == null)
                {
                    result.Code = "0x03001001";
                    result.Message = "您电脑未安装Office或Word程序可能已损坏";
                    return result;
                }
                objWord.Visible = false;
                // 打开一个已存在的文档
                objDoc = objWord.Documents.Open(ref srcPath, ref missing, ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing,
                    ref missing, ref missing, ref missing);


                // In print mode, PrintOut runs in the background without appending, with
                // PrintToFile set to true and targetPath as the output file name, so the result
                // depends on the default printer. In export mode, ExportAsFixedFormat writes the
                // whole document as a PDF with no bookmarks, does not open it afterwards and does
                // not use PDF/A.
                if (mode == ConvertMode.Print)
                {
                    objDoc.PrintOut(true, false, System.Type.Missing, targetPath, System.Type.Missing, System.Type.Missing, System.Type.Missing,
                        System.Type.Missing, System.Type.Missing, System.Type.Missing, true, System.Type.Missing, System.Type.Missing, System.Type.Missing,
                        System.Type.Missing, System.Type.Missing, System.Type.Missing, missing);
                }
                else
                {
                    // 设置参数
                    objDoc.ExportAsFixedFormat(targetPath, Word.WdExportFormat.wdExportFormatPDF, false,
                        Word.WdExportOptimizeFor.wdExportOptimizeForPrint, Word.WdExportRange.wdExportAllDocument, 1, 1,
                        Word.WdExportItem.wdExportDocumentContent, false, true,
                        Word.WdExportCreateBookmarks.wdExportCreateNoBookmarks, true, true, false, ref missing);
                }

                // A code of "0" marks success, and Result carries the path the caller should look
                // for.
                result.Code = "0";
                result.Result = targetPath;

                return result;
            }
            catch (Exception ex)
            {
                // Any COM or file error ends up here, and the exception message is passed back to
                // the caller instead of being thrown.
                result.Code = "0x03004000";
                result.Message = ex.Message;
                return result;
            }
            finally
            {
                // The document is closed before Word quits; this runs on success, on failure and
                // on the early return, and a null check skips any object that was never created.
                if (objDoc != null)
                {
                    objDoc.Close(ref missing, ref missing, ref missing);
                }
                if (objWord != null)
                {
                    objWord.Quit(ref missing, ref missing, ref missing);
                }
            }
        }

        /// <summary>
        /// Excel转PDF
        /// </summary>
        /// <param name="srcExcelPath">源Excel路径</param>
        /// <param name="targetPath">PDF路径</param>
        private Return ExcelToPDF(string srcExcelPath, string targetPath, ConvertMode mode)
        {
            var result = new Return();
            Excel.Application objApp = null;
            Excel.Workbook objBook = null;

            try
            {
                // 创建一个Excel服务器对象
                objApp = Activator.CreateInstance(Type.GetTypeFromProgID("Excel.Application")) as Excel.Application; ;
                if (objApp == null)
                {
                    result = new Return
                    {
                        Code = "0x03001001",
                        Message = "您电脑未安装Office或Excel程序可能已损坏",
                    };

                    return result;
                }
                objApp.Visible = false;
                // Turning off alerts keeps Excel from stopping on dialogs while it runs hidden.
                objApp.DisplayAlerts = false;

                // 打开Excel文档
                objBook = objApp.Workbooks.Open(srcExcelPath, System.Type.Missing, true, System.Type.Missing, System.Type.Missing
                    , System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing
                    , System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);

                // The third argument to Workbooks.Open opens the workbook read-only. In print
                // mode, PrintOutEx sets PrintToFile to true with targetPath as the file name and
                // keeps print areas; otherwise the whole workbook is exported to PDF with default
                // settings.
                if (mode == ConvertMode.Print)
                    objBook.PrintOutEx(System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, true,
                        System.Type.Missing, targetPath, false);
                else
                {
                    // 设置参数
                    objBook.ExportAsFixedFormat(Excel.XlFixedFormatType.xlTypePDF, targetPath,
                        System.Type.Missing, System.Type.Missing,
                        System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing, System.Type.Missing);
                }

                result.Code = "0";
                result.Result = targetPath;

                return result;
            }
            catch (Exception ex)
            {
                result.Code = "0x03004000";
                result.Message = ex.Message;
                return result;
            }
            finally
            {
                // The workbook is closed before Excel quits; this runs on every path out of the
                // try block.
                if (null != objBook)
                {
                    objBook.Close(System.Type.Missing, System.Type.Missing, System.Type.Missing);
                }
                if (null != objApp)
                {
                    objApp.Quit();
                }
            }
        }

        /// <summary>
        /// Office转Pdf
        /// </summary>
        /// <param name="srcFileName">源文件</param>
        /// <param name="mode">打印还是导出</param>
        private string ConvertToPDF(string srcFileName, ConvertMode mode)
        {
            var result = new Return();
            var srcExtension = CFn.GetFileExtension(srcFileName);

            // Only extensions that CFn accepts as Word or Excel go on; any other file gets an
            // error result serialized to JSON without starting Office.
            if (!CFn.IsWord(srcExtension) && !CFn.IsExcel(srcExtension))
            {
                result.Code = "0x03001000";
                result.Message = "非法文件格式，不是有效的Office文档";
                return CFn.SerializeToJson(result);
            }

            // The extension is cut off the end of the name and "pdf" is appended, so if the
            // extension is "docx", "C:\a\b.docx" becomes "C:\a\b.pdf" in the same folder.
            var targetFileName = srcFileName.Substring(0, srcFileName.Length - srcExtension.Length) + "pdf";
            // The Excel check comes first, and every other accepted extension goes to Word.
            if (CFn.IsExcel(srcExtension))
            {
                result = ExcelToPDF(srcFileName, targetFileName, mode);
            }
            else
            {
                result = WordToPDF(srcFileName, targetFileName, mode);
            }

            return CFn.SerializeToJson(result);
        }

        /// <summary>
        /// Office转pdf 导出
        /// </summary>
        /// <param name="srcFileName"></param>
        public string ConvertToPDF(string srcFileName)
        {
            // Callers always get JSON back, both on success and on error.
            return ConvertToPDF(srcFileName, ConvertMode.Export);
        }

        /// <summary>
        /// Office转Pdf 打印
        /// </summary>
        /// <param name="srcFileName"></param>
        private string ConvertToPDF2(string srcFileName)
        {
            return ConvertToPDF(srcFileName, ConvertMode.Print);
        }

        /// <summary>
        /// Chooses between printing to a file through the printer and exporting directly to PDF.
        /// </summary>
        private enum ConvertMode
        {
            /// <summary>
            /// 导出
            /// </summary>
            Export = 0,
            /// <summary>
            /// 打印
            /// </summary>
            Print = 1
        }
    }
}
