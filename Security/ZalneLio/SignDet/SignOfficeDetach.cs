/*
 * Produces a digest for an Office file and later stamps a seal into it. For Word files the digest
 * is a hash of the document's text, read through a Word automation instance that is shut down
 * again in finally. Excel files get the Base64 of the current Unix time text, and any other
 * extension gets an empty string. SignOffice wraps UTCOffice.SignSeal and turns its Return code
 * into the map shape that DetchAPI's batch methods count.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Word;
using System.Security.Cryptography.X509Certificates;
using Gif.Components;
using System.Runtime.InteropServices;
using System.Reflection;
using ZalneLio.Utils;
namespace ZalneLio.SignDet
{
    public class SignOfficeDetach
    {
        /// <summary>
        /// 签署文档摘要
        /// </summary>
        /// <param name="sSourceFile"></param>
        /// <returns>摘要</returns>
        public static string GetOfficeDigest(string sSourceFile)
        {
            // The extension, lowercased and without its dot, picks the branch: "Report.DOCX" gives
            // "docx".
            string doc = Path.GetExtension(sSourceFile);//获取所选签章文件后缀
            string tempFilePath = Path.GetTempFileName();
            string s = doc.ToLower().Substring(1);
            string GetOfficeDigest = string.Empty;
            UTCOffice UTCOffice = new UTCOffice("");
            switch (s)
            {
                case "xls"://excel文档
                case "xlsx"://excel文档
                    // The Excel digest comes from the clock, not the file content: the Unix time
                    // as text, UTF-8 encoded and then Base64 encoded.
                    GetOfficeDigest = Pridevio.Utils.DateUtil.GetUnixTime().ToString();
                    GetOfficeDigest = Convert.ToBase64String(Encoding.UTF8.GetBytes(GetOfficeDigest));
                    break;
                case "doc"://word文档
                case "docx"://word文档
                    // UTCOffice is asked to end Word and WPS processes before a new Word instance
                    // is created from the prog ID that CFn returns.
                    UTCOffice.killWinWordProcess();
                    UTCOffice.killWpsWordProcess();
                    //创建应用程序对象 
                    Microsoft.Office.Interop.Word.Application wordApp = null;
                    //创建文档对象
                    Document doc1 = null;
                    Object missObj = System.Reflection.Missing.Value;
                    try
                    {
                        wordApp = Activator.CreateInstance(CFn.GetUsableProgType("Word")) as Microsoft.Office.Interop.Word.Application;
                        Object fileName = sSourceFile;

                        //打开文档
                        doc1 = wordApp.Documents.Open(ref fileName, ref missObj, ref missObj,
                            ref missObj, ref missObj, ref missObj, ref missObj, ref missObj,
                            ref missObj, ref missObj, ref missObj, ref missObj, ref missObj,
                            ref missObj, ref missObj, ref missObj);

                        // Only the plain text of the document body is hashed, so changes to
                        // formatting alone leave the digest unchanged.
                        GetOfficeDigest = doc1.Content.Text;
                        GetOfficeDigest = UTCFn.GetBytsHash(Encoding.UTF8.GetBytes(GetOfficeDigest));
                        // A break inside try still runs the finally block before leaving the
                        // switch.
                        break;
                    }
                    catch (Exception ex)
                    {
                        // On failure the error is logged and the digest stays empty, which callers
                        // record as a failed file.
                        Globals.logger.Error("打开WD文档插入章:" + ex.ToString());
                        Console.WriteLine(ex);
                        break;
                    }
                    finally
                    {
                        // Cleanup closes the document, quits Word and releases each COM object,
                        // passing Missing for the save, format and routing options; errors here
                        // are logged and swallowed.
                        try
                        {
                            if (doc1 != null)
                            {
                                Object saveChange = System.Type.Missing;
                                Object originalFormat = System.Type.Missing;
                                Object routeDocument = System.Type.Missing;

                                doc1.Close(ref saveChange, ref originalFormat, ref routeDocument);
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(doc1); //doc1 设为 null 以销毁。                         
                                doc1 = null;
                            }

                            if (wordApp != null)
                            {
                                Object saveChange = System.Type.Missing;
                                Object originalFormat = System.Type.Missing;
                                Object routeDocument = System.Type.Missing;

                                wordApp.Quit(ref saveChange, ref originalFormat, ref routeDocument);
                                System.Runtime.InteropServices.Marshal.ReleaseComObject(wordApp);//word设为 null 以销毁。                
                                wordApp = null;
                            }
                        }
                        catch (Exception ex1)
                        {
                            Globals.logger.Error(ex1.ToString());
                        }

                    }
                // Any other extension, such as ppt or pdf, gives an empty digest.
                default:
                    GetOfficeDigest = string.Empty;
                    break;
            }
            return GetOfficeDigest;

        }



        /// <summary>
        /// 生成已签署的Office文档
        /// </summary>
        /// <param name="sSourceFile"></param>
        /// <param name="lPage"></param>
        /// <param name="seal"></param>
        /// <param name="lX"></param>
        /// <param name="lY"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="signret"></param>
        /// <returns></returns>
        public static Dictionary<int, Object> SignOffice(string sSourceFile, int lPage,
                                                        string seal, int lX, int lY,
                                                        int width, int height, string signret)
        {
            Dictionary<int, Object> ret = new Dictionary<int, Object>();
            UTCOffice UTCOffice = new UTCOffice("");

            Return rt = new Return();
            // The seal, position, size and signature data all go to UTCOffice.SignSeal.
            rt = UTCOffice.SignSeal(sSourceFile, lPage, seal, lX, lY, width, height, signret);
            // Only a code of "0" adds an entry (key 0, empty value); any other code leaves the map
            // empty, which Tool_GeneralOfficeFile treats as failure.
            if (rt.Code.Equals("0"))
            {
                ret.Add(Convert.ToInt32(rt.Code), "");
            }
            return ret;
        }

    }
}
