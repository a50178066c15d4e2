/*
 * Places one image seal, as a visible digital signature, at one or more positions in a PDF, using
 * a certificate either passed in as an X509Certificate2 or built from PFX data. The batch methods
 * log into the key slot once with the PIN and then call the per-file core with login turned off,
 * so the slot is logged out and the library disposed only once, in the batch's finally block. The
 * single-file overloads write to a temporary file and then call the string-path core, which opens
 * a PdfReader and hands it to the reader-based core. The reader-based core turns each coordinate
 * entry into a seal rectangle and signs all of them under one signature name. The keyword methods
 * find positions of a search string in the PDF and follow the same placement and signing steps
 * with a PFX certificate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using iTextSharp.text;
using iTextSharp.text.pdf.security;
using iTextSharp.text.pdf;
using Org.BouncyCastle.X509;
using ZalneLio.Utils;
using privedor;
using static iTextSharp.text.pdf.UTCPdfSignatureAppearance;
using ZalneLio.Cert;
using Pridevio.Utils;
using System.Runtime.Remoting.Contexts;
using Utc.Utility;
using Newtonsoft.Json;
using UTCCrypt;
using UTCCrypt.service;
using UTCCrypt.component;
using System.Linq;
using Org.BouncyCastle.Asn1.Esf;

namespace ZalneLio
{
    public partial class AdobeSeal
    {
        /// <summary>
        /// 批量文件PDF标准印章签章接口
        /// </summary>
        /// <param name="files">文件名列表</param>
        /// <param name="pinCode">pin码</param>
        /// <param name="certPdf">证书</param>
        /// <param name="sealBase64">印章base64串</param>
        /// <param name="arrlists">sizelist</param>
        /// <returns></returns>
        public string DoFilesPdfStdSealByKeyAnyWhere(List<string> files, string pinCode, X509Certificate2 certPdf, string sealBase64, ArrayList arrlists)
        {

            Dictionary<string, string> resultlist = new Dictionary<string, string>();

            // The batch's own Return carries code "0" and the per-file results, whether or not
            // every file succeeded.
            Return ret = new Return();

            /** 登录slot */
            String ExDec007_login_result = new privedor.Service().loginAndRemeberPin(pinCode);
            // Any login result other than "0" is returned to the caller as-is, and no file is
            // processed.
            if (!ExDec007_login_result.Equals("0"))
            {
                return ExDec007_login_result;
            }

            try
            {
                foreach (string f in files)
                {
                    // Every input name gets ".sig.pdf" appended, so "a.pdf" becomes
                    // "a.pdf.sig.pdf" and the source file is kept.
                    string desName = "";
                    try
                    {
                        if (f.Contains(".pdf"))
                        {
                            desName = f + ".sig.pdf";
                        }
                        else
                        {
                            desName = f + ".sig.pdf";
                        }

                    }
                    catch { }
                    Return retmax = new Return();
                    try
                    {
                        // The fourth argument fills the core's changeFile parameter and the third
                        // fills login, so both are false: the core neither logs in again nor logs
                        // out, and it does not clear the key, because the batch owns the session.
                        retmax = DoPdfStdSealByKeyAnyWhere(f, desName, false, false, pinCode, certPdf, sealBase64, arrlists);
                    }
                    catch (Exception e)
                    {
                        // A file that throws is recorded with this code, and the loop goes on to
                        // the next file.
                        retmax.Code = "0x03000000";
                        Globals.logger.Error("批量盖章中的文件的盖章，文件为：" + f + ";" + e);
                    }

                    // Each file maps to its output path on success or to its error code on
                    // failure. Dictionary.Add throws on a repeated file name, and that exception
                    // reaches the outer catch and ends the whole batch.
                    if ("0".Equals(retmax.Code))
                    {
                        resultlist.Add(f, desName);
                    }
                    else
                    {
                        resultlist.Add(f, retmax.Code);
                    }

                }

                ret.Code = "0";
                ret.Message = resultlist;
                // In this overload the per-file map is stored in Message, not in Result.
                return UTCFn.SerializeToJson(ret);
            }
            catch (Exception e)
            {
                Globals.logger.Error("批签：" + e);
                return HandleException(e, ret);
            }
            finally
            {
                try
                {
                    // The key is cleared even when the batch fails. The cast throws if the private
                    // key is not an RSACryptoServiceProvider, and that exception propagates from
                    // the finally block.
                    RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)certPdf.PrivateKey;
                    if (rsa != null)
                    {
                        rsa.Clear();
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }

                // These calls close the session opened by loginAndRemeberPin above, so the inner
                // calls must not log out themselves.
                UTCServices.LogoutSlot();
                UTCServices.DisposeLibrary();
            }

        }

        /// <summary>
        /// 批量文件PDF标准印章签章接口
        /// </summary>
        /// <param name="files">文件名列表</param>
        /// <param name="readers">PdfReader读取的PDF文件</param>
        /// <param name="pinCode">pin码</param>
        /// <param name="certPdf">证书</param>
        /// <param name="sealBase64">印章base64串</param>
        /// <param name="arrlists">sizelist</param>
        /// <returns></returns>
        public string DoFilesPdfStdSealByKeyAnyWhere(List<string> files, List<PdfReader> readers, string pinCode, X509Certificate2 certPdf, string sealBase64, List<ArrayList> arrlists)
        {

            // Overload for callers that already hold open readers. readers[i] and arrlists[i]
            // belong to files[i], so both lists must be at least as long as files.
            Dictionary<string, string> resultlist = new Dictionary<string, string>();
            Return ret = new Return();

            /** 登录slot */
            String ExDec007_login_result = new privedor.Service().loginAndRemeberPin(pinCode);
            if (!ExDec007_login_result.Equals("0"))
            {
                return ExDec007_login_result;
            }

            try
            {
                for (int i = 0; i < files.Count; i++)
                {
                    string f = files[i];
                    // ".pdf" is replaced with ".sig.pdf" ("a.pdf" gives "a.sig.pdf"). A name with
                    // no ".pdf" gets the suffix appended ("a.txt" gives "a.txt.sig.pdf"). Replace
                    // changes every occurrence of ".pdf" in the path.
                    string desName = f.Contains(".pdf") ? f.Replace(".pdf", ".sig.pdf") : f + ".sig.pdf";
                    Return retmax = new Return();
                    try
                    {
                        // An index beyond the end of readers or arrlists throws inside this try,
                        // so only that file is marked with the error code.
                        PdfReader reader = readers[i];
                        ArrayList arrlist = arrlists[i];
                        // The core closes the reader in its finally block, so a reader passed in
                        // here cannot be reused after the call.
                        retmax = DoPdfStdSealByKeyAnyWhere(reader, desName, false, false, pinCode, certPdf, sealBase64, arrlist);
                    }
                    catch (Exception e)
                    {
                        retmax.Code = "0x03000000";
                        Globals.logger.Error("批量盖章中的文件的盖章，文件为：" + f + ";" + e);
                    }

                    if ("0".Equals(retmax.Code))
                    {
                        resultlist.Add(f, desName);
                    }
                    else
                    {
                        resultlist.Add(f, retmax.Code);
                    }
                }

                ret.Code = "0";
                // This overload stores the per-file map in Result, unlike the overload above,
                // which uses Message.
                ret.Result = resultlist;
                return UTCFn.SerializeToJson(ret);
            }
            catch (Exception e)
            {
                Globals.logger.Error("批签：" + e);
                return HandleException(e, ret);
            }
            finally
            {
                try
                {
                    RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)certPdf.PrivateKey;
                    if (rsa != null)
                    {
                        rsa.Clear();
                    }
                }
                catch (Exception e)
                {
                    throw e;
                }

                // The session opened at the start is logged out once, after every file has been
                // tried.
                UTCServices.LogoutSlot();
                UTCServices.DisposeLibrary();
            }

        }
      

        /// <summary>
        /// PDF标准印章签章接口
        /// </summary>
        /// <param name="sourcefile">原文件名</param>
        /// <param name="pinCode">pin码</param>
        /// <param name="certPdf">证书</param>
        /// <param name="sealBase64">印章base64串</param>
        /// <param name="arrlists">sizelist</param>
        /// <param name="sealpercent">印章的总缩放比例 默认先用印章本身的缩放比例0.75 然后总体在考虑控制它，默认比例是：1，最小比例0.1，最大比例2</param>
        /// <param name="leftop">是否以坐边为原点计算 默认为true</param>
        /// <returns></returns>
        
        public string DoPdfStdSealByKeyAnyWhere(string sourcefile, string pinCode, X509Certificate2 certPdf, string sealBase64, ArrayList arrlists,float sealpercent=0.75f,bool leftop=true)
        {
            // Single-file entry point that lets the caller set the seal scale and the coordinate
            // origin. The signed output goes to a new temporary file.
            Return ret = new Return();
            bool login = true;
            bool change = true;
            string desFile = Path.GetTempFileName();
          
            try
            {
                // The positional order places change in the core's login parameter and login in
                // changeFile. Both are true, so the core logs in if needed, logs out afterwards
                // and passes the output back through ChangeFile with the source path.
                ret = DoPdfStdSealByKeyAnyWhere(sourcefile, desFile, change, login, pinCode, certPdf, sealBase64, arrlists,sealpercent,leftop);
            }
            catch (Exception e)
            {
                // An exception becomes a serialized error Return. A normal result is serialized
                // below, whatever its code.
                return HandleException(e, ret);
            }

            return UTCFn.SerializeToJson(ret);

        }

        /// <summary>
        /// PDF标准印章签章接口
        /// </summary>
        /// <param name="sourcefile">原文件名</param>  
        /// <param name="pinCode">pin码</param>
        /// <param name="certPdf">证书</param>
        /// <param name="sealBase64">印章base64串</param>
        /// <param name="arrlists">sizelist</param>
        /// <returns></returns>
        public string DoPdfStdSealByKeyAnyWhere(string sourcefile, string pinCode, X509Certificate2 certPdf, string sealBase64, ArrayList arrlists)
        {
            // When a call passes exactly these five arguments, C# overload resolution picks this
            // overload over the ones with optional parameters. It fixes the scale at 0.75 and the
            // origin at top-left.
            Return ret = new Return();
            bool login = true;
            bool change = true;
            float sealpercent = 0.75f;
            bool leftop = true;
            string desFile = Path.GetTempFileName();

            try
            {
                // This has the same flow as the overload above, with the default scale and origin
                // filled in.
                ret = DoPdfStdSealByKeyAnyWhere(sourcefile, desFile, change, login, pinCode, certPdf, sealBase64, arrlists, sealpercent, leftop);
            }
            catch (Exception e)
            {
                return HandleException(e, ret);
            }

            return UTCFn.SerializeToJson(ret);

        }

        /// <summary>
        /// PDF标准印章签章接口
        /// </summary>
        /// <param name="sourcefile">原文件名</param>
        /// <param name="pinCode">pin码</param>
        /// <param name="certPdf">证书</param>
        /// <param name="sealBase64">印章base64串</param>
        /// <param name="arrlists">sizelist</param>
        /// <param name="percent">印章的总缩放比例 默认先用印章本身的缩放比例0.75 然后总体在考虑控制它，默认比例是：1，最小比例0.1，最大比例2</param>
        /// <returns></returns>
        public string DoPdfStdSealByKeyAnyWhere(string sourcefile,  string pinCode, X509Certificate2 certPdf, string sealBase64, ArrayList arrlists, float percent=1.0f)
        {
            Return ret = new Return();
            bool login = true;
            bool change = true;
            bool leftop = true;
            float sealpercent = 0.75f;
            // Factors of 0.1 or less are rejected before any temporary file is created.
            if (percent <= 0.1)
            {
                ret=UTCENUM.codeStr(UTCENUM.DES((Enum)CODECLA.E0x05000001));
                return UTCFn.SerializeToJson(ret);
            }
            string desFile = Path.GetTempFileName();

            try
            {

                // The caller's factor multiplies the base scale of 0.75. For example, percent 2
                // gives 1.5, and percent 0.5 gives 0.375 of the image's pixel size.
                sealpercent = percent * sealpercent;

                ret = DoPdfStdSealByKeyAnyWhere(sourcefile, desFile, change, login, pinCode, certPdf, sealBase64, arrlists, sealpercent,leftop);
            }
            catch (Exception e)
            {
                return HandleException(e, ret);
            }
            return UTCFn.SerializeToJson(ret);

        }

        /// <summary>
        /// PDF标准印章签章接口
        /// </summary>
        /// <param name="sourcefile">原文件名</param>
        /// <param name="desfile">目标文件名</param>
        /// <param name="login">是否登录slot</param>
        /// <param name="changeFile">是否需要转换文件</param>
        /// <param name="pinCode">pin码</param>
        /// <param name="certPdf">证书</param>
        /// <param name="sealBase64">印章base64串</param>
        /// <param name="arrlists">sizelist</param>
        /// <param name="sealpercent">印章的总缩放比例 默认先用印章本身的缩放比例0.75 然后总体在考虑控制它，默认比例是：1，最小比例0.1，最大比例2</param>
        /// <param name="leftop">是否以坐边为原点计算 默认为true</param>
        /// <returns></returns>
        public Return DoPdfStdSealByKeyAnyWhere(string sourcefile, string desfile, bool login, bool changeFile, string pinCode, X509Certificate2 certPdf, string sealBase64, ArrayList arrlists,float sealpercent=0.75f,bool leftop=true)
        {
            Return ret = new Return();

            // A null or empty path returns the E0x05000001 result without throwing. The other
            // checks are done by the reader-based overload.
            if (sourcefile == null || "".Equals(sourcefile))
            {
                return UTCENUM.codeStr(UTCENUM.DES((Enum)CODECLA.E0x05000001));
            }

            // PdfReader throws here if the file cannot be read. That exception is outside the try,
            // so no temporary file is deleted.
            PdfReader sourcefilereader = new PdfReader(sourcefile);
            string tempFile = desfile;
            privedor.Service ad = new privedor.Service();
            try
            {
                // The reader-based overload writes the signed PDF to desfile and closes the
                // reader.
                Return x= DoPdfStdSealByKeyAnyWhere(sourcefilereader, desfile, login, changeFile, pinCode, certPdf, sealBase64, arrlists, sealpercent, leftop);
                if ("0".Equals(x.Code))
                {
                    // The output is handed back through ChangeFile with the source path only on
                    // success. If the code is not "0", desfile is left as it is.
                    if (changeFile)
                    {
                        UTCEnDe.ChangeFile(tempFile, sourcefile);
                    }

                }

                return x;
            }
            catch (Exception e)
            {
                try
                {
                    // On an exception the partly written output is deleted and the original
                    // exception is rethrown. If the delete itself fails, its exception replaces
                    // the original.
                    File.Delete(tempFile);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                throw e;

            }
        }
        /// <summary>
        /// PDF标准印章签章接口
        /// </summary>
        /// <param name="sourcefilereader">原文件reader</param>
        /// <param name="desfile">目标文件名</param>
        /// <param name="login">是否登录slot</param>
        /// <param name="changeFile">是否需要转换文件</param>
        /// <param name="pinCode">pin码</param>
        /// <param name="certPdf">证书</param>
        /// <param name="sealBase64">印章base64串</param>
        /// <param name="arrlists">sizelist</param>
        /// <param name="sealpercent">印章的总缩放比例 默认先用印章本身的缩放比例0.75 然后总体在考虑控制它，默认比例是：1，最小比例0.1，最大比例2</param>
        /// <param name="leftop">是否以坐边为原点计算 默认为true</param>
        /// <returns></returns>
        public Return DoPdfStdSealByKeyAnyWhere(PdfReader sourcefilereader, string desfile, bool login, bool changeFile, string pinCode, X509Certificate2 certPdf, string sealBase64, ArrayList arrlists, float sealpercent = 0.75f, bool leftop = true)
        {
            // sealScale is an instance field read by all the placement arithmetic below, so it
            // holds this call's factor until the finally block restores it from sealScale1.
            sealScale = sealpercent;
            UTCPdfSignatureAppearance appearance = null;
            // SM2 certificates take a separate signing path that uses the PIN and subject name
            // instead of an IExternalSignature.
            bool pkType = "SM2".Equals(CertUtils.GetCertType(certPdf));

            Pridevio.Utils.Return ret = new Pridevio.Utils.Return();

            List<iTextSharp.text.Rectangle> KWRectlist = new List<iTextSharp.text.Rectangle>();
            List<int> KWPagelist = new List<int>();
            List<float[]> KWlist = new List<float[]>();

            // A null certificate, empty seal data or an empty coordinate list returns E0x05000001
            // before any file is created.
            if (certPdf == null || sealBase64 == null || arrlists == null || "".Equals(sealBase64) || arrlists.Count <= 0)
            {
                ret = UTCENUM.codeStr(UTCENUM.DES((Enum)CODECLA.E0x05000001));
                return ret;
            }

            if (arrlists.Count <= 0)
            {
                Globals.logger.Error("坐标数组为0");
                ret = UTCENUM.codeStr(UTCENUM.DES((Enum)CODECLA.E0x05000001));
                return ret;
            }

            // The seal is decoded to an image file. transportPic returns the path that is used for
            // the image from here on.
            string sealPath = Path.GetTempFileName();
            try
            {
                sealBase64 = DecryptBase64(sealBase64);
                UTCEnDe.Base64StringToImage(sealBase64, sealPath);
                sealPath = UTCEnDe.transportPic(sealPath);
                Globals.logger.Info("base64转Image完成，图片透明处理完成");
            }
            catch (Exception e)
            {
                throw e;
            }

            X509Certificate2 cert = null;
            int page = -1;
            float x = 0;
            float y = 0;
            ArrayList arrlist = null;

            try
            {
                cert = certPdf;
                if (cert == null)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES((Enum)CODECLA.E0x05000003));
                    return ret;
                }
                Globals.logger.Info("证书获取成功：" + cert.ToString());
            }
            catch (Exception e)
            {
                ret.Code = "0x03000000";
                Globals.logger.Error(e);
                ret.Message = e.Message;
                return ret;
            }

            PdfReader pdfReader = null;
            try
            {
                arrlist = new ArrayList();
                pdfReader = sourcefilereader;
                arrlist = arrlists;
                // Each entry is a float array {page, x, y}. It is stored as {x, y, page} in
                // KWlist, and page keeps the page of the last entry.
                for (int i = 0; i < arrlist.Count; i++)
                {
                    // A non-float[] entry throws InvalidCastException, and reading lo[0] before
                    // the null check means a null entry throws too. Both exceptions are rethrown.
                    float[] lo = (float[])arrlist[i];
                    Console.WriteLine(lo[0] + "," + lo[1] + "," + lo[2]);
                    if (lo != null)
                    {
                        page = Convert.ToInt32(lo[0]); //pagenum
                        x = lo[1];
                        y = lo[2];
                        KWlist.Add(new float[] { x, y, lo[0] });
                    }
                }

            }
            catch (Exception e)
            {
                throw e;
            }
                       

            if (cert == null || sealPath == null)
            {
                ret = UTCENUM.codeStr(UTCENUM.DES((Enum)CODECLA.E0x05000001));
                return ret;
            }

            // Page numbers are 1-based, so a last entry with page 0 or less returns E0x05000009.
            if (page <= 0)
            {
                ret = UTCENUM.codeStr(UTCENUM.DES((Enum)CODECLA.E0x05000009));
                return ret;
            }

            // The signed PDF is first written to this temporary file and moved to desfile through
            // ChangeFile only after signing succeeds.
            string sourcefile = Path.GetTempFileName();

            PdfReader reader = null;
            FileStream outputStream = null;
            Service ad = new Service();
            try
            {
                /** 如果pinCode不为空或者不等于数字证书密码的时候，退回后台处理。*/
                if (!(string.IsNullOrEmpty(pinCode)) && !(pinCode.Equals(PINCODE)))
                {
                    // A login happens only if a PIN is given, it differs from PINCODE, and the
                    // caller asked for a login. Otherwise the existing session is used.
                    if (login)
                    {
                        string login_result = ad.loginAndRemeberPin(pinCode);
                        if (!login_result.Equals("0"))
                        {
                            // The failed login result is itself JSON, so it is parsed back into a
                            // Return for this method's return type.
                            return UTCFn.DeserializeJson<Return>(login_result);
                        }
                    }
                }

                /** 获取证书的公共要素 */
                X509CertificateParser cp = new X509CertificateParser();
                // The chain passed to the signer holds only the signer's certificate, re-parsed by
                // BouncyCastle from its DER bytes.
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(cert.RawData) };

                outputStream = new FileStream(sourcefile, FileMode.Create); //文件的实际输出路径 

                IExternalSignature pks = null;
                if (pkType)
                {
                    Globals.logger.Error("国密证书");
                }
                else
                {
                    // Only non-SM2 certificates get this SHA-256 signer. For SM2, pks stays null
                    // and the other UTCSignDetachedKW overload is used.
                    pks = new X509Certificate2Signature(cert, "SHA-256");
                }

                /**以下是印章签署:**/
                reader = pdfReader;
                
                // The stamper writes into outputStream, and the last argument true appends the
                // signature as an incremental update, so earlier signatures in the file stay
                // valid.
                CreateSignatureKW(reader, outputStream, '\0', null, true, out appearance);

                appearance.Reason = "";
                appearance.Location = "";
                appearance.SignatureRenderingMode = RenderingMode.DESCRIPTION;

                // Image.Width and Height are in the image's own units. Multiplied by sealScale
                // they give the seal size in PDF points.
                Image image = Image.GetInstance(sealPath);
                // The size of the last entry's page is used for every rectangle, and rotation is
                // included, so a rotated page has width and height swapped.
                Rectangle pageSize = reader.GetPageSizeWithRotation(page);
                float PageWidth = pageSize.Width;
                float pageHeight = pageSize.Height;

                foreach (float[] o in KWlist)
                {
                    x = o[0];
                    y = o[1];
                    // With a right-hand origin, coordinates are mirrored. Fractions become 1 -
                    // value (x 0.2 gives 0.8), and absolute values are measured from the far edge
                    // (x 100 on a 600-wide page gives 500). A value of -1 is kept as is.
                    if (!leftop)
                    {
                        // x decides the mode for both axes: when x is below 1 and not -1, y is
                        // also treated as a fraction, even if it is 1 or more.
                        if (x < 1 && x!=-1)
                        {
                            x = 1 - x;
                            y = 1 - y;
                        }
                        else
                        {
                            if (x != -1) x = PageWidth - x;
                            if (y != -1) y = pageHeight - y;
                        }
                        
                    }
                    if (x < 1 && x != -1)
                    {
                        // Worked example: page 600 by 800, image 200 by 200, scale 0.75, and x
                        // 0.5, y 0.25. Then x = 300, y = 200, and y is flipped to 800 - 200 - 150
                        // = 450, measured from the bottom because PDF y grows upward.
                        x = PageWidth * x;
                        y = pageHeight * y;
                        //y调整为右上角
                        y = pageHeight - y - image.Height * sealScale;
                    }
                    else
                    {
                        // -1 means a default position: x at 300 points from the right edge and y
                        // at 100 points from the bottom. The default y is not flipped, unlike a
                        // given y.
                        if (x == -1) { x = PageWidth - 300; }
                        if (y == -1) { y = 100; }
                        else {
                            //y调整为右上角
                            y = pageHeight - y - image.Height * sealScale;
                        }
                    }

                    // The rectangle is shifted left by half the seal width and up by half its
                    // height. In the example above, x goes from 300 to 225 and y from 450 to 525,
                    // so the seal spans 225 to 375 horizontally and 525 to 675 vertically.
                    x = x - image.Width * sealScale/2;//调整签章文字
                    y = y + image.Height * sealScale/2;

                    // The offsets of the page box origin are added, so pages whose box does not
                    // start at 0,0 still get the seal in the right place.
                    x = x + pageSize.Left;
                    y = y + pageSize.Bottom;

                    int pagenum = Convert.ToInt32(o[2]);
                    KWRectlist.Add(new iTextSharp.text.Rectangle(x, y, x + image.Width*sealScale , y + image.Height*sealScale));
                    KWPagelist.Add(pagenum);
                }
                // Every rectangle, each with its own page, is registered under one new signature
                // name, so all the positions belong to a single signature.
                appearance.SetVisibleSignatureKW(KWRectlist, KWPagelist, appearance.GetNewSigName());

                appearance.SignatureGraphic = image;
                // The mode is switched to GRAPHIC after the fields are set, so the seal image
                // alone is drawn and no description text appears.
                appearance.SignatureRenderingMode = RenderingMode.GRAPHIC;

                // The RSA path passes the number of coordinate entries to the signer together with
                // the SHA-256 signer and the one-certificate chain.
                if (!pkType)
                {
                    UTCSignDetachedKW(appearance, appearance.GetNewSigName(),pks, chain, null, null, null, 0, CryptoStandard.CMS, null, arrlist.Count);
                }
                else
                {
                    // The SM2 path gives the PIN and the certificate's subject name to the signer
                    // instead of an IExternalSignature.
                    UTCSignDetachedKW(appearance, appearance.GetNewSigName(), pinCode, cert.SubjectName.Name, chain, null, null, null, 0, CryptoStandard.CMS, null);
                }

                // The finished temporary PDF is handed to ChangeFile with desfile only after
                // signing has returned without error.
                UTCEnDe.ChangeFile(sourcefile, desfile);
                ret.Code = "0";
                ret.Message = null;
                ret.Result = "success";
                Globals.logger.Info(Newtonsoft.Json.JsonConvert.SerializeObject(ret));
            }
            catch (Exception e)
            {
                try
                {
                    // On failure the stream is closed before the delete, so the temporary file is
                    // not held open by this process. The original exception is then rethrown.
                    if (outputStream != null)
                    {
                        outputStream.Close();
                        File.Delete(sourcefile);
                    }
                    else
                    {
                        File.Delete(sourcefile);
                    }


                }
                catch (Exception ex)
                {
                    throw ex;
                }
                throw e;
            }
            finally
            {
                // Restoring the field here means a failed call does not leave its scale behind for
                // the next call on this instance.
                sealScale = sealScale1;
                try
                {
                    // The reader is closed here whether signing succeeded or failed, including
                    // readers that the batch overload passed in.
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }

                // Logout, library disposal and key clearing happen only when this call was allowed
                // to manage the session. Batch callers pass login false and do these steps
                // themselves.
                if (login)
                {
                    Service.LogOutFromSlot();
                    ad.DisposeLibrary();
                    appearance = null;
                }
                if (login)
                {
                    try
                    {
                        RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)cert.PrivateKey;
                        if (rsa != null)
                        {
                            rsa.Clear();
                        }
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                }

            }

            // This is reached only on success, with code "0" and Result "success". Failures either
            // returned earlier or threw.
            return ret;
        }



        /// <summary>
        /// PDF证书结构性签章（KeyWord）
        /// </summary>
        /// <param name="sourcefile">原文件名</param>
        /// <param name="pfxPath">证书地址</param>
        /// <param name="passWord">证书密码</param>
        /// <param name="sealPath">签章图片地址</param>
        /// <param name="charString">关键字内容</param>
        /// <returns></returns>
        public string DoPdfStdSealByPfxAtKw(string sourcefile, string pfxPath, string passWord, string sealPath, string charString)
        {
            // Zero offsets place the seal at the keyword positions themselves.
            float devX = 0;
            float devY = 0;
            return DoPdfStdSealByPfxAtKw(sourcefile, pfxPath, passWord, sealPath, charString, devX, devY);
        }
        /// <summary>
        /// PDF证书结构性签章（KeyWord）
        /// </summary>
        /// <param name="sourcefile">原文件名</param>
        /// <param name="pfxbase64">证书base64</param>
        /// <param name="passWord">证书密码</param>
        /// <param name="sealbase64">签章图片base64</param>
        /// <param name="charString">关键字内容</param>
        /// <param name="devX">偏移量X</param>
        /// <param name="devY">偏移量Y</param>
        /// <returns></returns>
        public string DoPdfStdSealByPfxAtKwFromBae64(string sourcefile, string pfxbase64, string passWord, string sealbase64, string charString,float devX=0,float devY=0)
        {
            Return ret = new Return();
            Globals.logger.Error("sourcefile:"+sourcefile + "||||charString："+charString);
            // The seal data is not checked here. An empty or invalid value fails later, when the
            // image is decoded.
            if (string.IsNullOrEmpty(sourcefile) ||
               string.IsNullOrEmpty(pfxbase64) || string.IsNullOrEmpty(passWord) ||
               string.IsNullOrEmpty(charString))
            {
                ret = UTCENUM.codeStr(UTCENUM.DES((Enum)CODECLA.E0x05000001));
                return Newtonsoft.Json.JsonConvert.SerializeObject(ret);
            }

            X509Certificate2 cert = null;

            List<iTextSharp.text.Rectangle> KWRectlist = new List<iTextSharp.text.Rectangle>();
            List<int> KWPagelist = new List<int>();
            List<float[]> KWlist = new List<float[]>();
            int page = -1;
            float x = 0;
            float y = 0;
            ArrayList arrlist = null;

            try
            {
                FileInfo fi = new FileInfo(sourcefile);
                // A missing source file returns E0x05000010 without creating a temporary file.
                if (!fi.Exists)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES((Enum)CODECLA.E0x05000010));
                    Globals.logger.Error(ret);
                    return Newtonsoft.Json.JsonConvert.SerializeObject(ret);
                }
            }
            catch (Exception e) {
                Globals.logger.Error(e.ToString());
                return HandleException(e, ret);
            }
           

            try
            {
                // The certificate and its private key are loaded from the PFX bytes with the
                // password. A wrong password throws and is turned into an error result by
                // HandleException.
                cert = new X509Certificate2(Convert.FromBase64String(pfxbase64), passWord); ;

                Globals.logger.Error(cert.ToString());
                if (cert == null)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES((Enum)CODECLA.E0x05000003));
                    Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(ret));
                    return Newtonsoft.Json.JsonConvert.SerializeObject(ret);
                }
            }
            catch (Exception exCertificate)
            {
                return HandleException(exCertificate, ret);
            }


            PdfReader sourcefilereader = null;
            try
            {
                arrlist = new ArrayList();
                sourcefilereader = new PdfReader(sourcefile);
                // Each match is an array {page, x, y}. With no match, page stays -1, and the check
                // below then returns E0x05000009.
                arrlist = ZalneLio.findAllKeyStringPosition(sourcefilereader, charString);
                Globals.logger.Error("foundStringList:" + arrlist.Count);
                for (int i = 0; i < arrlist.Count; i++)
                {
                    float[] lo = (float[])arrlist[i];
                    if (lo != null)
                    {
                        page = Convert.ToInt32(lo[0]); //pagenum
                        // The offsets are added before the fraction test below. A fractional match
                        // x 0.5 with devX 10 becomes 10.5 and is then placed as an absolute value
                        // in points.
                        x = lo[1]+devX;
                        y = lo[2]+devY;
                        KWlist.Add(new float[] { x, y, lo[0] });
                    }
                }

            }
            catch (Exception e)
            {
                return HandleException(e, ret);
            }
            finally
            {             
                // This reader is used only for the keyword search and is closed before the file is
                // opened again for signing.
                if (sourcefilereader != null && File.Exists(sourcefile))
                {
                    sourcefilereader.Close();
                    Globals.logger.Info(sourcefile + ":PDFReader关闭");
                }
            }

            if (page <= 0)
            {
                ret = UTCENUM.codeStr(UTCENUM.DES((Enum)CODECLA.E0x05000009));
                return Newtonsoft.Json.JsonConvert.SerializeObject(ret);
            }

            string file = sourcefile;
            // The signed copy is written to this temporary file and later passed to ChangeFile
            // with the source path, so the result ends up at the input path.
            string temp = Path.GetTempFileName();


            PdfReader reader = null;
            FileStream outputStream = null;
            try
            {
                /** 获取证书的公共要素 */
                X509CertificateParser cp = new X509CertificateParser();
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(cert.RawData) };

                outputStream = new FileStream(temp, FileMode.Create); //文件的实际输出路径 
                IExternalSignature pks = new X509Certificate2Signature(cert, "SHA-256");

                /**以下是印章签署:**/
                reader = new PdfReader(file);

                UTCPdfSignatureAppearance appearance = null;
                // The appearance is set up through utcappearance, so the steps below act on that
                // field.
                CreateSignatureKW(reader, outputStream, '\0', null, true, out appearance);
                utcappearance.Reason = "";
                utcappearance.Location = "";
                utcappearance.SignatureRenderingMode = RenderingMode.DESCRIPTION;

                // The seal image is decoded straight from the base64 bytes. Unlike the key path,
                // no temporary image file and no transportPic step are used.
                Image image = Image.GetInstance(System.Convert.FromBase64String(sealbase64));
                Rectangle pageSize = reader.GetPageSizeWithRotation(page);
                float PageWidth = pageSize.Width;
                float pageHeight = pageSize.Height;

                foreach (float[] o in KWlist)
                {
                    x = o[0];
                    y = o[1];
                    // Placement follows the key-based core with a top-left origin: fractions are
                    // scaled to the page, y is flipped, the rectangle is centred on the point and
                    // the page box offset is added.
                    if (x < 1 && x != -1)
                    {
                        x = PageWidth * x;
                        y = pageHeight * y;
                        y = pageHeight - y - image.Height * sealScale;
                    }
                    else
                    {
                        if (x == -1) { x = PageWidth - 300; }
                        if (y == -1) { y = 100; }
                        else { y = pageHeight - y - image.Height * sealScale; }
                    }
                    x = x - image.Width*sealScale/2;//调整签章文字
                    y = y + image.Height * sealScale/2;

                    x = x + pageSize.Left;
                    y = y + pageSize.Bottom;

                    int pagenum = Convert.ToInt32(o[2]);
                    KWRectlist.Add(new iTextSharp.text.Rectangle(x, y, x + image.Width * sealScale, y + image.Height * sealScale));
                    KWPagelist.Add(pagenum);
                }
                utcappearance.SetVisibleSignatureKW(KWRectlist, KWPagelist, utcappearance.GetNewSigName());

                utcappearance.SignatureGraphic = image;
                utcappearance.SignatureRenderingMode = RenderingMode.GRAPHIC;

                // Signing uses the RSA or other .NET key of the PFX certificate through
                // X509Certificate2Signature with SHA-256. This method has no SM2 branch.
                UTCSignDetachedKW(utcappearance, pks, chain, null, null, null, 0, CryptoStandard.CMS, null);

                Globals.logger.Error("开始重新写文件");
                // After signing, the output is passed to ChangeFile with the source path, so the
                // source file path receives the signed PDF.
                UTCEnDe.ChangeFile(temp, file);
                ret.Code = "0";
                ret.Message = null;
                ret.Result = "success";
                Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(ret));
                return Newtonsoft.Json.JsonConvert.SerializeObject(ret);
            }
            catch (Exception e)
            {
                // Errors are returned as serialized Returns, never thrown. If the temporary file
                // cannot be deleted, that error is returned instead of the signing error.
                Globals.logger.Error("关键字盖章PFX"+e);
                try
                {
                    if (outputStream != null)
                    {
                        outputStream.Close();
                        File.Delete(temp);
                    }
                    else
                    {
                        File.Delete(temp);
                    }


                }
                catch (Exception ex)
                {
                    return HandleException(ex, ret);
                }
                return HandleException(e, ret);
            }
            finally
            {
                utcappearance = null;
            }
        }
        /// <summary>
        /// PDF证书结构性签章（KeyWord）
        /// </summary>
        /// <param name="sourcefile">原文件名</param>
        /// <param name="pfxPath">证书地址</param>
        /// <param name="passWord">证书密码</param>
        /// <param name="sealPath">签章图片地址</param>
        /// <param name="charString">关键字内容</param>
        /// <param name="devX">偏移量X</param>
        /// <param name="devY">偏移量Y</param>
        /// <returns></returns>
        public string DoPdfStdSealByPfxAtKw(string sourcefile, string pfxPath, string passWord, string sealPath, string charString, float devX = 0, float devY = 0)
        {

            // Both files are read fully into memory and passed on as base64, so the keyword logic
            // lives only in the base64 overload.
            string pfx64 = System.Convert.ToBase64String(System.IO.File.ReadAllBytes(pfxPath));
            string sealbase64 = System.Convert.ToBase64String(System.IO.File.ReadAllBytes(sealPath));
            return DoPdfStdSealByPfxAtKwFromBae64(sourcefile, pfx64, passWord, sealbase64, charString, devX, devY);
        }


        /// <summary>
        /// PDF证书图片印章签章
        /// </summary>
        /// <param name="sourcefile">原文件名</param>
        /// <param name="cert">证书</param>
        /// <param name="imgpath">印章路径</param>
        /// <param name="page">印章插入页码</param>
        /// <param name="x">印章位置X</param>
        /// <param name="y">印章位置Y</param>
        /// <returns></returns>
        public string SignWithCert(string sourcefile, X509Certificate2 cert, string imgpath, int page, float x, float y)
        {
            // The image path is replaced with the path returned by transportPic before the null
            // check below runs.
            imgpath= UTCEnDe.transportPic(imgpath);

            // Bad input returns null instead of an error string. A page of 0 counts as bad input,
            // but a negative page is not checked here.
            if (cert == null || sourcefile == null || imgpath == null || page == 0)
            {
                return null;
            }
            /** 返回值 */
            string result = "200";
            /** 文件路径 */
            string file = sourcefile;

            /** 文件输出路径 */
            string temp = Path.GetTempFileName();

            FileStream outputStream = null;

            try
            {
                /** 获取证书的公共要素 */
                X509CertificateParser cp = new X509CertificateParser();
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(cert.RawData) };

                outputStream = new FileStream(temp, FileMode.Create); //文件的实际输出路径 

                IExternalSignature pks = new X509Certificate2Signature(cert, "SHA-256");

                /**以下是印章签署:**/
                PdfReader reader = new PdfReader(file);

                // Uses the plain iTextSharp stamper and signature appearance, with a single
                // visible field. The last argument true appends the signature as an incremental
                // update.
                PdfSignatureAppearance appearance = PdfStamper.CreateSignature(reader, outputStream, '\0', null, true).SignatureAppearance;
                appearance.Reason = "braderexsafeseal";
                appearance.Location = "braderex";
                appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.DESCRIPTION;

                Image image = Image.GetInstance(imgpath);
                Rectangle pageSize = reader.GetPageSizeWithRotation(page);
                float pageWidth = pageSize.Width;
                float pageHeight = pageSize.Height;

                // Same placement rules as the core: x decides between the fraction and absolute
                // modes, -1 gives the default positions, and the rectangle is centred on the
                // point.
                if (x < 1 && x != -1)
                {
                    x = pageWidth * x;
                    y = pageHeight * y;
                    y = pageHeight - y - image.Height * sealScale;
                }
                else
                {
                    if (x == -1) { x = pageWidth - 300; }
                    if (y == -1) { y = 100; }
                    else { y = pageHeight - y - image.Height * sealScale; }
                }

                x = x - image.Width * sealScale / 2; //调整签章文字
                y = y + image.Height * sealScale / 2; //调整签章文字

                x = x + pageSize.Left;
                y = y + pageSize.Bottom;

                appearance.SetVisibleSignature(new iTextSharp.text.Rectangle(x, y, x + image.Width * sealScale, y + image.Height * sealScale), page, appearance.GetNewSigName());
                appearance.SignatureGraphic = image;
                appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.GRAPHIC;

                // MakeSignature.SignDetached signs with SHA-256 through the certificate's private
                // key and embeds a detached CMS signature in the field.
                MakeSignature.SignDetached(appearance, pks, chain, null, null, null, 0, CryptoStandard.CMS);
                // The temporary output is passed to ChangeFile with the source path, so the source
                // path receives the signed PDF.
                UTCEnDe.ChangeFile(temp, file);

            }
            catch (Exception e)
            {
                // The exception text, its source and its stack trace, joined by "||", become the
                // return value instead of "200".
                outputStream.Close();
                try
                {
                    File.Delete(temp);
                }
                catch (Exception ex)
                {
                    return ex.Message + "||" + ex.Source + "||" + ex.StackTrace;
                }

                result = e.Message + "||" + e.Source + "||" + e.StackTrace;
            }

            // The key is cleared after either outcome. The cast throws if the private key is not
            // an RSACryptoServiceProvider.
            RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)cert.PrivateKey;
            if (rsa != null)
            {
                Globals.logger.Error("rsa:" + rsa.ToString());
                rsa.Clear();
            }


            // Returns "200" on success, or the joined exception text on failure.
            return result;
        }
        /// <summary>
        /// PDF国密结构性关键字签章
        /// </summary>
        /// <param name="sourcefile">原文件</param>
        /// <param name="pinCode">证书口令</param>
        /// <param name="dnName">证书dnname</param>
        /// <param name="sealBase64">图片</param>
        /// <param name="page">页码</param>
        /// <param name="x">横坐标</param>
        /// <param name="y">纵坐标</param>
        /// <returns></returns>
        public string DoPdfStdSealByKeyAtPosBase_ECP20New(string sourcefile, string pinCode, string dnName, string sealBase64, int page, float x, float y)
        {
            // The returned JSON is always a Return, whose code depends on whether result is empty.
            var ret = new Return();


            List<string> files = new List<string>();
            files.Add(sourcefile);

            string result = string.Empty;

            try
            {
                if (!string.IsNullOrEmpty(result))
                {
                    //成功
                    ret = new Return()
                    {
                        Code = "0",
                        Result = "Success"
                    };
                }
                else
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES((Enum)CODECLA.E0x05000015));
                }
            }
            catch (Exception e)
            {
                // An exception inside the try is mapped to E0x05000000, and the exception is
                // passed along to the Return.
                ret = UTCENUM.codeStr(UTCENUM.DES((Enum)CODECLA.E0x05000000), e);
            }
            // This method serializes with JsonUtil.Serialize, while most other methods here use
            // UTCFn.SerializeToJson or JsonConvert.
            return JsonUtil.Serialize(ret);
        }

    }
}
