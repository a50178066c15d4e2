/*
 * Computes a digest for each Office document and applies a seal to it through UTCOffice. For Word
 * files the digest is a hash of the document text, read through Word COM automation. For Excel
 * files it is the current Unix time, Base64-encoded, and other extensions give an empty string.
 * SignOffice wraps UTCOffice.SignSeal and reports success as a map holding key 0, the shape that
 * DetchAPI's sealing loop counts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Pridevio.Entities;
using Pridevio.Utils;
using PriveDor;

namespace ZalneLio.SignDet
{
    #region  对office类型文档的操作.
	/// <summary>
    /// 对office类型文档的操作.
    /// </summary>
	internal class SignOfficeDetach{

		public static  string GetOfficeDigest(string sSourceFile)
		{
			string extension = Path.GetExtension(sSourceFile);
			string retmd = Path.GetTempFileName();
			// The leading dot is dropped and case is ignored, so "Report.DOCX" becomes "docx". A
			// path with no extension gives an empty string, and Substring(1) then throws out of
			// this method.
			string convert = extension.ToLower().Substring(1);
            string ret = string.Empty;
            UTCOffice officeHelper = new UTCOffice("");
			switch (convert)
			{
				// Excel
				case "xls":
				case "xlsx":
                        // The Excel value is not read from the file. It is the current Unix time
                        // as text, UTF-8 encoded and then Base64-encoded, so two calls on the same
                        // file can return different values.
                        ret=DateUtil.GetUnixTime().ToString();
                        ret=Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(ret));
					break;
				// Word
				case "doc":
				case "docx":
					#region Word
					{
						// Word and WPS processes without a window title (left-over automation
						// instances) are ended first so the automation instance opens the file
						// cleanly; a user's open document windows are left alone.
						officeHelper.killWinWordProcess();
						officeHelper.killWpsWordProcess();
                    
						Microsoft.Office.Interop.Word.Application Word = null;
						Microsoft.Office.Interop.Word.Document WDoc = null;
						object nullobj = System.Reflection.Missing.Value;
						try
						{
							// Word is created from the type that CFn.GetUsableProgType returns for
							// "Word", and every optional Open argument is passed as Missing.
							Word = System.Activator.CreateInstance(CFn.GetUsableProgType("Word")) as Microsoft.Office.Interop.Word.Application;
							object filename = sSourceFile;
							WDoc = Word.Documents.Open(
							 ref filename,
							 ref nullobj,
							 ref nullobj, ref nullobj,
							 ref nullobj, ref nullobj,
							 ref nullobj, ref nullobj,
							 ref nullobj, ref nullobj,
							 ref nullobj, ref nullobj,
							 ref nullobj, ref nullobj,
							 ref nullobj, ref nullobj
							 );
                            
                            // Only the document's plain text is covered: it is UTF-8 encoded and
                            // hashed by GetBytsHash, so changes to formatting alone leave the
                            // digest unchanged.
                            ret=WDoc.Content.Text;
                            ret=Utils.UTCFn.GetBytsHash(System.Text.Encoding.UTF8.GetBytes(ret));


						}
						catch (Exception eee)
						{
							// On failure ret keeps whatever it held, which is empty if the text
							// was never read, and callers treat an empty digest as a failed file.
							Globals.logger.Error("打开WD文档插入章:" + eee);
							Console.WriteLine(eee);
						}
						finally
						{
							try
							{
								// The document is closed before Word quits, and each COM object is
								// released so the automation instance ends. A cleanup error is
								// only logged, and the digest is still returned.
								if (WDoc != null)
								{
									WDoc.Close(ref nullobj, ref nullobj, ref nullobj);
							
									System.Runtime.InteropServices.Marshal.ReleaseComObject(WDoc);
									WDoc = null;
								}

								if (Word != null)
								{
									Word.Quit(ref nullobj, ref nullobj, ref nullobj);
									System.Runtime.InteropServices.Marshal.ReleaseComObject(Word);
									Word = null;
								}
							}
							catch (Exception ef)
							{
                                Globals.logger.Error(ef.ToString());
							}
						}
					}
					#endregion

					break;

				default:
					ret= string.Empty;
					break;
        
			}

            return ret;

		}

		/// <summary>
		/// 对Office文档签章.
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
		public static Dictionary<int,object> SignOffice(string sSourceFile, int lPage,string seal,int lX,int lY,int width,int height, string signret)
		{
			Dictionary<int,object> dic = new Dictionary<int,object>();
            UTCOffice officeHelper = new UTCOffice("");
            Return ret = new Return();
            // The integer position and size are widened to float for SignSeal, and the returned
            // code alone decides the outcome.
            ret = officeHelper.SignSeal(sSourceFile, lPage, seal, (float)lX, (float)lY, (float)width, (float)height, signret);
            // Only Code "0" adds an entry, key 0 with an empty value; any other code leaves the
            // map empty, which DetchAPI counts as a failed file.
            if (ret.Code.Equals("0"))//成功添加印章
            {
                dic.Add(Convert.ToInt32(ret.Code), "");
            }
            return dic;

		}

    }
    #endregion
}
