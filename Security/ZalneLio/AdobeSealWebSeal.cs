/*
 * Seals PDF files with visible CMS signatures and checks web-seal envelopes, as part of the
 * partial AdobeSeal class. The two web-seal methods first pass the Base64 envelope to UTCCrypt,
 * then open it as CMS signed data with BouncyCastle and read JSON fields from its content;
 * DoWebSealVerify also checks val against the envelope's signStr with a detached verify and
 * returns its picVal. The signing methods each turn a certificate into a one-element BouncyCastle
 * chain and open a PdfStamper in append mode on a temp file. They then place the seal image by
 * shared coordinate rules, sign with SHA-256 CMS, hand the temp file and source path to
 * UTCEnDe.ChangeFile and clear the RSA private key. They share the sealScale field, which the
 * PIN-based SignWithCert swaps for its call and later sets back to 0.75f. Success is reported as
 * the string "200"; failures come back as JSON from HandleException, as raw reply strings or as
 * exceptions, depending on the method.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.IO;
using Org.BouncyCastle.X509;
using iTextSharp.text.pdf.security;
using System.Resources;
using System.Security.Cryptography;
using System.Drawing;
using Newtonsoft.Json;
using ZalneLio.Utils;
using UTCCrypt;
using Image = iTextSharp.text.Image;
using Rectangle = iTextSharp.text.Rectangle;
using Font = System.Drawing.Font;
namespace ZalneLio
{
    public partial class AdobeSeal
    {
        /**
         * 解析绑定的id
         * @param sealinfo 返回的信封
         */
        public String DoWebSealGetBoundId(String sealinfo)
        {
             // Every reply is a string: a serialized Return for empty input, caught exceptions and
             // success, or the raw UTCCrypt reply when its Code is not "0".
             Return result = new Return();

            //非空校验
            if (sealinfo == null || sealinfo.Equals(""))
            {
                // A null or empty envelope returns the serialized E0x05000001 code without calling
                // the crypto library.
                result = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));       //为空
                return JsonConvert.SerializeObject(result);
            }
            UTCCrypt.UTCCrypt crypt = new UTCCrypt.UTCCrypt();
            // VerifyMsg runs before the try, so an exception from it reaches the caller instead of
            // becoming a HandleException reply; its result is read below as a JSON object with a
            // Code field.
            string temp = crypt.VerifyMsg(sealinfo);
            try
            {
                // Only a Code of "0" goes on to read the bound id; a reply that is not a JSON
                // object or lacks Code throws, and the outer catch reports it.
                if (((Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(temp))["Code"].ToString().Equals("0"))
                {
                    //解析可以得到绑定id
                    String content = "";
                    try
                    {
                        // The same Base64 envelope is parsed again as CMS SignedData to reach its
                        // encapsulated content; bad Base64 or a non-CMS blob throws and is caught
                        // just below.
                        Org.BouncyCastle.Cms.CmsSignedData s_data = new Org.BouncyCastle.Cms.CmsSignedData(Convert.FromBase64String(sealinfo));
                        Globals.logger.Error("签名数据（信封）sig:" + s_data);
                        byte[] content_data = (byte[])s_data.SignedContent.GetContent();
                        // Encoding.Default is the platform default encoding, so the content bytes
                        // must be in that encoding before they are parsed as JSON.
                        content = Encoding.Default.GetString(content_data);
                    }
                    catch (Exception e)
                    {
                        return HandleException(e, result);
                    }

                    // Content without a boundID key makes the indexer return null and ToString
                    // throw, which the outer catch turns into a HandleException reply.
                    String boundId = ((Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(content))["boundID"].ToString();
                    result.Code = "0";
                    result.Result = boundId;
                    return JsonConvert.SerializeObject(result);
                }
                else
                {
                    Globals.logger.Error(temp);
                    // A failed envelope check is logged and its reply returned as it is, not
                    // wrapped in a Return object.
                    return temp;
                }
            }
            catch (Exception e)
            {
                return HandleException(e, result);
            }
        }

       
        /**
         * 验章
         * @param val 验证的串
         * @param sealinfo 返回的信封
         * @return 验证结果
         */
        public String DoWebSealVerify(String val, String sealinfo)
        {
            // Checks the envelope's own signature, then checks val against the signStr it carries,
            // and on success returns the envelope's picVal in Result.
            Return result = new Return();

            //非空校验
            if (sealinfo == null || sealinfo.Equals("") || val == null || val.Equals(""))
            {
                // Either argument null or empty yields the E0x05000001 reply.
                result = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));       //为空
                return JsonConvert.SerializeObject(result);
            }
            //验证信封的签名
            String code = "";
            UTCCrypt.UTCCrypt crypt = new UTCCrypt.UTCCrypt();
            String temp = "";
            try
            {
                // Here VerifyMsg and the Code lookup sit inside a try, so their failures come back
                // through HandleException.
                temp = crypt.VerifyMsg(sealinfo);
                code = ((Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(temp))["Code"].ToString();
            }
            catch (Exception e)
            {
                return HandleException(e, result);
            }
            if (code.Equals("0"))
            {
                String content = "";
                try
                {
                    // Content extraction follows the same steps as DoWebSealGetBoundId: Base64
                    // decode, CMS parse, then the platform default encoding.
                    Org.BouncyCastle.Cms.CmsSignedData s_data = new Org.BouncyCastle.Cms.CmsSignedData(Convert.FromBase64String(sealinfo));
                    Globals.logger.Error("签名数据（信封）sig:" + s_data);
                    byte[] content_data = (byte[])s_data.SignedContent.GetContent();
                    content = Encoding.Default.GetString(content_data);
                }
                catch (Exception e)
                {
                    return HandleException(e, result);
                }

                String signStr = "";
                Newtonsoft.Json.Linq.JObject json_result = null;
                try
                {
                    // json_result is declared outside the try because picVal is read from it only
                    // after the detached check passes.
                    json_result = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(content);
                    signStr = json_result["signStr"].ToString();
                }
                catch (Exception e)
                {
                    return HandleException(e, result);
                }
                // signStr is checked as a detached signature over val; this call is outside any
                // try, so its exceptions reach the caller.
                String verifyMsgHashStr = crypt.VerifyMsgDetached(signStr, val);
                try
                {
                    if (((Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(verifyMsgHashStr))["Code"].ToString().Equals("0"))
                    {

                        result.Code = "0";
                        // A content object without picVal throws on ToString and falls into the
                        // catch below.
                        result.Result = json_result["picVal"].ToString();
                        return JsonConvert.SerializeObject(result);
                    }
                    else
                    {
                        Globals.logger.Error(verifyMsgHashStr);
                        // A failed detached check is logged and its UTCCrypt reply returned
                        // unchanged.
                        return verifyMsgHashStr;
                    }
                }
                catch (Exception e)
                {
                    return HandleException(e, result);
                }
            }
            else
            {
                Globals.logger.Error(temp);
                // A failed envelope check returns the VerifyMsg reply unchanged.
                return temp;
            }
        }
      
        //QEsign签名
        public String SignWithCert(PdfReader pdfReader, String sourcefile, X509Certificate2 cert, string imgpath, int page, float x, float y,string pinCode)
        {

            // sealScale holds sealScale1 only for this call; once the try below is entered, its
            // finally sets it to 0.75f, while the early returns before that try leave it at
            // sealScale1.
            sealScale = sealScale1;
            Globals.logger.Error("参数：" + pdfReader + "||:" + sourcefile + "||:" + cert + "||:" + imgpath + "||:" + x + "||:" + y);

             Return result = new Return();

            //非空校验
            if (pdfReader == null || sourcefile == null || sourcefile.Equals("") || cert == null || imgpath == null || imgpath.Equals("") || page <= 0)
            {
                result = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));       //为空
                return JsonConvert.SerializeObject(result);
            }
            //json转换transpate处理
            String tfPic = "";
            try
            {
                // transportPic turns imgpath into the value later handed to Image.GetInstance; a
                // failure here returns before any temp file or service exists.
                tfPic = UTCEnDe.transportPic(imgpath); 
            }
            catch (Exception e)
            {
                Globals.logger.Error("透明处理:" + e.ToString());
                return HandleException(e, result);
            }

            String tempFileName = "";
            Org.BouncyCastle.X509.X509CertificateParser cp = null;
            Org.BouncyCastle.X509.X509Certificate[] chain = null;
            IExternalSignature externalSignature = null;
            System.IO.FileStream os = null;
            PdfStamper stamper = null;
            PdfSignatureAppearance appearance = null;
            Image image = null;
            Rectangle rect = null;
            float pageWidth = 0;
            float pageHeight = 0;

            // GetTempFileName creates an empty file at once; the signed PDF is written there first
            // and reaches ChangeFile only after the stamper and stream are closed.
            tempFileName = System.IO.Path.GetTempFileName();
           
          
            //创建service接口
           privedor.Service service = new privedor.Service();
            try
            {

                //登录
                String loginResult = service.loginAndRemeberPin( pinCode);
                // Any login reply other than "0" ends the call with that raw reply; the Return
                // object filled in below is only logged. The finally block still logs out of the
                // slot and disposes the library.
                if (!loginResult.Equals("0"))
                {                 
                    //记录系统错误    
                    try
                    {
                        result.Code = "0x03000000";
                        result.Message = "登录失败" + loginResult;
                        result.Result = null;
                        Globals.logger.Error(JsonConvert.SerializeObject(result));
                    }
                    catch { 
                    }
                    return loginResult;
                }


                cp = new Org.BouncyCastle.X509.X509CertificateParser();
                // The chain holds only the signer's certificate converted to BouncyCastle form; no
                // issuer certificates are added.
                chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(cert.RawData) };
                // FileShare.ReadWrite lets other handles open the temp file while the stamper
                // writes to it.
                os = new System.IO.FileStream(tempFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                // The certificate must carry a usable private key, since X509Certificate2Signature
                // signs the SHA-256 digest with it.
                externalSignature = new X509Certificate2Signature(cert, "SHA-256");
              
                // '\0' keeps the source PDF version and the final true writes the signature as an
                // incremental update, so earlier revisions and signatures in the file stay as they
                // were.
                stamper = PdfStamper.CreateSignature(pdfReader, os, '\0', null, true);
                appearance = stamper.SignatureAppearance;
                appearance.Reason = @"braderexsafeseal";
                appearance.Location = @"braderex";
                // DESCRIPTION is overwritten by GRAPHIC further down, so only the seal image is
                // drawn in the field.
                appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.DESCRIPTION;
                image = Image.GetInstance(tfPic);

                // x picks the mode: below 1 and not -1, both x and y are fractions of the rotated
                // page size; otherwise they are points, with -1 meaning a default position. A
                // given y is measured from the top and flipped to PDF's bottom-up axis.
                rect = pdfReader.GetPageSizeWithRotation(page);
                pageWidth = rect.Width;
                pageHeight = rect.Height;
                // Example: page 595x842, image 200x200, sealScale 0.75, x=0.5, y=0.5 gives
                // x=297.5, y=421, then y=842-421-150=271; after the half-size shifts the box spans
                // 222.5..372.5 by 346..496, centred on the requested point.
                if (x < 1 && x != -1)
                {
                    x = pageWidth * x;
                    y = pageHeight * y;
                    y = pageHeight - y - image.Height * sealScale;
                }
                else
                {
                    if (x == -1)
                    {
                        // Default x sits 300 points left of the right edge before the half-width
                        // shift; a width of 595 gives 295, then 220 for a seal 150 points wide.
                        x = pageWidth - 300;
                    }
                    if (y == -1)
                    {
                        // The default y of 100 is taken from the bottom without the top-down flip,
                        // so the box's lower edge ends at 100 plus half the scaled height.
                        y = 100;
                    }
                    else
                    {
                        // A y given in points is flipped the same way as in the fraction branch.
                        y = pageHeight - y - image.Height * sealScale;
                    }
                }

                // Shifting by half the scaled size makes the requested point the seal's centre
                // rather than its corner.
                x = x - (image.Width * sealScale / 2);
                y = y + (image.Height * sealScale / 2);
                // Adding the page box origin places the seal correctly on pages whose box does not
                // start at 0,0.
                x = x + rect.Left;
                y = y + rect.Bottom;
           
                // The box is the image size times sealScale; GetNewSigName supplies a field name
                // not yet used in the document.
                appearance.SetVisibleSignature(new Rectangle(x, y, x + image.Width * sealScale, y + image.Height * sealScale), page, appearance.GetNewSigName());
                appearance.SignatureGraphic = image;
                appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.GRAPHIC;
                appearance.SignDate = System.DateTime.Now;

                try
                {
                    // No CRLs, OCSP client or timestamp authority are used, and 0 lets iText
                    // estimate the space it reserves for the CMS signature.
                    MakeSignature.SignDetached(appearance, externalSignature, chain, null, null, null, 0, CryptoStandard.CMS);
                    Globals.logger.Error("文件临时签署成功");
                }
                catch (Exception e)
                {
                    Globals.logger.Error(e.ToString());
                    // Rethrowing after logging lets the outer catches choose the reply, while the
                    // finally below still closes the files.
                    throw;
                }
                finally
                {
                    //关闭读写
                    try
                    {
                        // stamper and os are closed in separate tries so a failure closing one
                        // still lets the other close; the temp file must be complete before
                        // ChangeFile uses it.
                        stamper.Close();
                    }
                    catch (Exception e) {
                        Globals.logger.Error("关闭pdfStamper" + e.ToString());
                    }
                    try
                    {
                        os.Close();
                    }
                    catch (Exception e) {
                        Globals.logger.Error("关闭signedPdf" + e.ToString());
                    }
                }
                // Reached only when signing succeeded: the signed temp file and the source path go
                // to ChangeFile.
                UTCEnDe.ChangeFile(tempFileName, sourcefile);
                Globals.logger.Error("替换文件成功了");
            }
            catch (CryptographicException e)
            {
                Globals.logger.Error("签名:" + e.ToString());
                // Cryptographic errors are reported directly; other errors first close and delete
                // the temp file.
                return HandleException(e, result);
            }
            catch (Exception e)
            {
                Globals.logger.Error("其他异常:" + e.ToString());
                os.Close();
                try
                {
                    // If deleting the temp file fails, that error is what the caller sees instead
                    // of the original one.
                    System.IO.File.Delete(tempFileName);
                }
                catch (Exception e2)
                {
                    return HandleException(e2, result);
                }
                return HandleException(e, result);
            }

            finally 
            {
                // Runs on every path out of the try, including the login-failure return, so the
                // slot session and library are released each time.
                privedor.Service.LogOutFromSlot();
                service.DisposeLibrary();
                // The next call on this object starts from 0.75f unless it sets sealScale itself.
                sealScale = 0.75f;

            }
            //clear
            try
            {
                // Clear releases the key held by this RSA provider; a key of another type makes
                // the cast throw, and that error is returned even though the source PDF was
                // already handed to ChangeFile.
                RSACryptoServiceProvider pkey = (RSACryptoServiceProvider)cert.PrivateKey;
                if (pkey != null)
                {
                    pkey.Clear();
                }
            }
            catch (Exception e)
            {
                Globals.logger.Error(e.ToString());
                return HandleException(e, result);
            }
            // Success is the plain string "200", not a serialized Return.
            return "200";
        }



        //QEsign签名
        public String SignWithCert(PdfReader pdfReader, String sourcefile, byte[] certBytes, string imgpath, int page, float x, float y, string pfxPwd)
        {
            // Same flow as the PIN-based overload, but the certificate and key come from PFX bytes
            // opened with pfxPwd, no slot login happens and sealScale keeps its current value.
            X509Certificate2 cert = null;

             Return result = new Return();

            //非空校验
            if (pdfReader == null || sourcefile == null || sourcefile.Equals("") || certBytes == null || imgpath == null || imgpath.Equals("") || page <= 0)
            {
                result = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));       //为空
                return JsonConvert.SerializeObject(result);
            }
            //json转换transpate处理
            String tfPic = "";
            try
            {
                tfPic = UTCEnDe.transportPic(imgpath); 
            }
            catch (Exception e)
            {
                return HandleException(e, result);
            }

            String tempFileName = "";
            Org.BouncyCastle.X509.X509CertificateParser cp = null;
            Org.BouncyCastle.X509.X509Certificate[] chain = null;
            IExternalSignature externalSignature = null;
            System.IO.FileStream os = null;
            PdfSignatureAppearance appearance = null;
            Image image = null;
            Rectangle rect = null;
            float pageWidth = 0;
            float pageHeight = 0;

            tempFileName = System.IO.Path.GetTempFileName();  
          
            //创建service接口
           privedor.Service service = new privedor.Service();
            try
            {
               
                // A wrong pfxPwd or bad PFX data throws CryptographicException here, which the
                // first catch returns through HandleException.
                cert = new X509Certificate2(certBytes, pfxPwd);
                cp = new Org.BouncyCastle.X509.X509CertificateParser();
                chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(cert.RawData) };
                os = new System.IO.FileStream(tempFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                externalSignature = new X509Certificate2Signature(cert, "SHA-256");
               
                PdfStamper stamper = PdfStamper.CreateSignature(pdfReader, os, '\0', null, true); 
                appearance = stamper.SignatureAppearance;
                appearance.Reason = @"braderexsafeseal";
                appearance.Location = @"braderex";
                appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.DESCRIPTION;
                image = Image.GetInstance(tfPic);

                // Coordinates are computed against the size, with rotation applied, of the page
                // the seal is placed on.
                rect = pdfReader.GetPageSizeWithRotation(page);
                pageWidth = rect.Width;
                pageHeight = rect.Height;
                // Placement uses the same rules as the PIN-based overload; its worked example
                // applies unchanged.
                if (x < 1 && x != -1)
                {
                    x = pageWidth * x;
                    y = pageHeight * y;
                    y = pageHeight - y - image.Height * sealScale;
                }
                else
                {
                    if (x == -1)
                    {
                        x = pageWidth - 300;
                    }
                    if (y == -1)
                    {
                        y = 100;
                    }
                    else
                    {
                        y = pageHeight - y - image.Height * sealScale;
                    }
                }

                x = x - (image.Width * sealScale / 2);
                y = y + (image.Height * sealScale / 2);
                x = x + rect.Left;
                y = y + rect.Bottom;

                appearance.SetVisibleSignature(new Rectangle(x, y, x + image.Width * sealScale, y + image.Height * sealScale), page, appearance.GetNewSigName());
                appearance.SignatureGraphic = image;
                appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.GRAPHIC;
                appearance.SignDate = System.DateTime.Now;
             
                MakeSignature.SignDetached(appearance, externalSignature, chain, null, null, null, 0, CryptoStandard.CMS);

                UTCEnDe.ChangeFile(tempFileName, sourcefile);
                stamper.Close();
            }
            catch (CryptographicException e)
            {
                return HandleException(e, result);
            }
            catch (Exception e)
            {
                // For any non-cryptographic failure the temp file is closed and deleted before the
                // error is reported.
                os.Close();
                try
                {
                    System.IO.File.Delete(tempFileName);
                }
                catch (Exception e2)
                {
                    return HandleException(e2, result);
                }
                return HandleException(e, result);
            }
            //clear
            try
            {
                // The cast checks the key type; a key that is not an RSACryptoServiceProvider is
                // reported through HandleException.
                RSACryptoServiceProvider pkey = (RSACryptoServiceProvider)cert.PrivateKey;
                if (pkey != null)
                {
                    pkey.Clear();
                }
            }
            catch (Exception e)
            {
                return HandleException(e, result);
            }
            return "200";
        }
        

        //存证客户端-QEsign生成标准公章
        public String DoPdfStdSealByKeyLSizeSeal(PdfReader pdfReader, String sourcefile, X509Certificate2 cert, string imgpath, int page, float x, float y)
         {
            // Signs like SignWithCert, but the visible box is sized from the raw image, not from
            // sealScale.
            Return result = new Return();
            //非空校验
            if (pdfReader == null || sourcefile == null || sourcefile.Equals("") || cert == null || imgpath == null || imgpath.Equals("") || page <= 0)
            {
                result = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));       //为空
                return JsonConvert.SerializeObject(result);
            }
            //json转换
            String tfPic = "";
            try
            {
                tfPic = UTCEnDe.transportPic(imgpath);//json 转换
            }
            catch (Exception e)
            {
                return HandleException(e, result);
            }
            String tempFileName = "";
            Org.BouncyCastle.X509.X509CertificateParser cp=null;
            Org.BouncyCastle.X509.X509Certificate[] chain=null;
            IExternalSignature externalSignature=null;
            System.IO.FileStream os = null;
            PdfSignatureAppearance appearance=null;
            Image image=null;
            Rectangle rect=null;
            float pageWidth=0;
            float pageHeight=0 ;
            tempFileName = System.IO.Path.GetTempFileName();
            try
            {

                cp = new Org.BouncyCastle.X509.X509CertificateParser();                

                chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(cert.RawData) };
                os = new System.IO.FileStream(tempFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                externalSignature = new X509Certificate2Signature(cert, "SHA-256");
                PdfStamper stamper = PdfStamper.CreateSignature(pdfReader, os, '\0', null, true);
                   
                appearance = stamper.SignatureAppearance;
                appearance.Reason = @"braderexsafeseal";
                appearance.Location = @"braderex";
                appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.DESCRIPTION;
                image = Image.GetInstance(tfPic);

                rect = pdfReader.GetPageSizeWithRotation(page);
                pageWidth = rect.Width;
                pageHeight = rect.Height;
                // The centre point is computed with sealScale as in SignWithCert; only the box
                // below differs.
                if (x < 1 && x != -1)
                {
                    x = pageWidth * x;
                    y = pageHeight * y;
                    y = pageHeight - y - image.Height * sealScale;
                }
                else
                {
                    if (x == -1)
                    {
                        x = pageWidth - 300;
                    }
                    if (y == -1)
                    {
                        y = 100;
                    }
                    else
                    {
                        y = pageHeight - y - image.Height * sealScale;
                    }
                }

                x = x - (image.Width * sealScale / 2);
                y = y + (image.Height * sealScale / 2);
                x = x + rect.Left;
                y = y + rect.Bottom;

                // The box starts a tenth of the image size past (x, y) and is 80% of the unscaled
                // image; a 200x200 image at x=222.5, y=346 gets 242.5..402.5 by 366..526, whatever
                // sealScale is.
                appearance.SetVisibleSignature(new Rectangle(x + (image.Width * 1 / 10), y + (image.Height * 1 / 10), x + (image.Width * 1 / 10) + (image.Width * 80 / 100), y + (image.Height * 1 / 10) + (image.Height * 80 / 100)), page, appearance.GetNewSigName());
                appearance.SignatureGraphic = image;
                appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.GRAPHIC;
                appearance.SignDate = System.DateTime.Now;

                MakeSignature.SignDetached(appearance, externalSignature, chain, null, null, null, 0, CryptoStandard.CMS);
                   //更改pdf文件
                UTCEnDe.ChangeFile(tempFileName, sourcefile);
                stamper.Close();
            }
            catch (CryptographicException e)
            {
                return HandleException(e, result);
            }
            catch (Exception e)
            {
                os.Close();
                try
                {
                    System.IO.File.Delete(tempFileName);
                }
                catch (Exception e2)
                {
                    return HandleException(e2, result);
                }
                return HandleException(e, result);
            }
            finally {
                // Clearing the locals in finally runs on every path, including the returns from
                // the catches.
                tempFileName = "";
                cp = null;
                chain = null;
                externalSignature = null;
                os = null;
                appearance = null;
                image = null;
                rect = null;
                pageWidth = 0;
                pageHeight = 0;
            }
            //clear
                try
                {
                    // The key is cleared as in SignWithCert; a failure here is reported even
                    // though the source PDF has already been handed to ChangeFile.
                    RSACryptoServiceProvider pkey = (RSACryptoServiceProvider)cert.PrivateKey;
                    if (pkey != null)
                    {
                        pkey.Clear();//清空内存里私钥
                    }
                }
                catch (Exception e)
                {
                    return HandleException(e, result);
                }
          
                return "200";
         }




        //存证客户端-QEsign生成标准公章缩小变长

        public String DoPdfStdSealByKeyDrawCNAndTimeStr(PdfReader pdfReader, String sourcefile, X509Certificate2 cert, string imgpath, int page, float x, float y)
        {
            // No argument checks happen here and transportPic runs outside any try, so bad input
            // surfaces as an exception. Its result is used both as an image source and as a path
            // for File.Copy, so it must name an existing file.
            imgpath = UTCEnDe.transportPic(imgpath);//json 转换
            String tempFileName = "";
            Org.BouncyCastle.X509.X509CertificateParser cp = null;
            Org.BouncyCastle.X509.X509Certificate[] chain = null;
            IExternalSignature externalSignature = null;
            System.IO.FileStream os = null;
            PdfSignatureAppearance appearance = null;
            Image image = null;
            Rectangle rect = null;
            float pageWidth = 0;
            float pageHeight = 0;
            string result = "200";

            try
            {

                tempFileName = System.IO.Path.GetTempFileName();

                cp = new Org.BouncyCastle.X509.X509CertificateParser();

                chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(cert.RawData) };
                os = new System.IO.FileStream(tempFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                // The inner catches only rethrow, so a key problem reaches the outer catch like
                // any other error.
                try
                {
                    externalSignature = new X509Certificate2Signature(cert, "SHA-256");
                }
                catch (CryptographicException e)
                {
                    throw e;
                }
                catch (Exception e)
                {
                    throw e;
                }
                PdfStamper stamper = PdfStamper.CreateSignature(pdfReader, os, '\0', null, true);

                appearance = stamper.SignatureAppearance;
                appearance.Reason = @"braderexsafeseal";
                appearance.Location = @"braderex";
                appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.DESCRIPTION;
                Image image2 = Image.GetInstance(imgpath);
                // Three temp files are used: the PDF output, a copy of the seal image, and the
                // file that receives the combined seal, which is created empty first so the path
                // exists.
                string tempFileImageOut = System.IO.Path.GetTempFileName();
                File.Copy(imgpath, tempFileImageOut, true);
                String tempPicFileName = System.IO.Path.GetTempFileName();
                new System.IO.FileStream(tempPicFileName, FileMode.Create).Close();
                UTCEnDe.AndStrToPic(cert, image2, tempFileImageOut, tempPicFileName);//两张图片结合生成拼接后的公章图片
                // The combined picture, not the original, is placed and signed, so its size drives
                // the position and box below.
                image = Image.GetInstance(tempPicFileName);

                rect = pdfReader.GetPageSizeWithRotation(page);
                pageWidth = rect.Width;
                pageHeight = rect.Height;
                if (x < 1 && x != -1)
                {
                    x = pageWidth * x;
                    y = pageHeight * y;
                    y = pageHeight - y - image.Height * sealScale;
                }
                else
                {
                    if (x == -1)
                    {
                        x = pageWidth - 300;
                    }
                    if (y == -1)
                    {
                        y = 100;
                    }
                    else
                    {
                        y = pageHeight - y - image.Height * sealScale;
                    }
                }

                x = x - (image.Width * sealScale / 2);
                y = y + (image.Height * sealScale / 2);
                x = x + rect.Left;
                y = y + rect.Bottom;

                // The box runs from 1/40 to 95/100 of the combined image size past (x, y), which
                // is 92.5% of it; a 200x240 image gives width 185 and height 222.
                appearance.SetVisibleSignature(new Rectangle(x + (image.Width * 1 / 40), y + (image.Height * 1 / 40), x + (image.Width * 95 / 100), y + (image.Height * 95 / 100)), page, appearance.GetNewSigName());
                appearance.SignatureGraphic = image;
                appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.GRAPHIC;
                appearance.SignDate = System.DateTime.Now;
                MakeSignature.SignDetached(appearance, externalSignature, chain, null, null, null, 0, CryptoStandard.CMS);
                //更改pdf文件
                UTCEnDe.ChangeFile(tempFileName, sourcefile);
                stamper.Close();
            }
            catch (Exception e)
            {
                // On failure the PDF temp file is closed and deleted; a deletion error is returned
                // as a message string, otherwise the original exception is rethrown.
                os.Close();
                try
                {
                    System.IO.File.Delete(tempFileName);
                }
                catch (Exception e2)
                {
                    string result_err2 = e2.Message + "||" + e2.Source + "||" + e2.StackTrace;
                    return result_err2;
                }
                result = e.Message + "||" + e.Source + "||" + e.StackTrace;
                throw e;
            }
            finally
            {
                tempFileName = "";
                cp = null;
                chain = null;
                externalSignature = null;
                os = null;
                appearance = null;
                image = null;
                rect = null;
                pageWidth = 0;
                pageHeight = 0;
            }
            //clear
            RSACryptoServiceProvider pkey = (RSACryptoServiceProvider)cert.PrivateKey;
            // Clear runs only when the cast above produced a provider; that cast is outside any
            // try, so a different key type throws to the caller.
            if (pkey != null)
            {
                pkey.Clear();//清空内存里私钥
            }
            // Returns "200" on success; errors come back either as a message string or as the
            // rethrown exception.
            return result;
        }     


        //合并图片
        private void mergenPicAndStr(X509Certificate2 cert, iTextSharp.text.Image imageOr, String CopySinPic, String sTempFileNameOut)
        {
            // Builds a text strip for a seal picture: the certificate CN and today's short date
            // are drawn on a bitmap as wide as imageOr and a quarter as tall, then StitchImages
            // joins CopySinPic and the strip vertically, in that list order, into
            // sTempFileNameOut.
            Bitmap icOr = null;
            String CN = "";
            try
            {
                // The subject name is split on commas and then on '='; the first part whose key is
                // CN supplies the name, and with no CN part the strip shows only the date.
                String[] d_name = cert.SubjectName.Name.Trim().Split(',');
                foreach (String arr in d_name)
                {
                    String[] item = arr.Split('=');
                    if (item[0].Trim().Equals("CN"))
                    {
                        CN = item[1];
                        break;
                    }
                }
                String dataPath = System.IO.Path.GetTempFileName();
                new System.IO.FileStream(dataPath, FileMode.Create).Close();
                // A new Format32bppArgb bitmap starts fully transparent, so only the drawn text
                // shows; a 200x240 seal gives a 200x60 strip.
                icOr = new Bitmap(Convert.ToInt32(imageOr.Width), Convert.ToInt32(imageOr.Height / 4), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (Graphics graphics = Graphics.FromImage(icOr))
                {
                    Font fontToUse = new Font("Calibri", 9, System.Drawing.FontStyle.Regular);
                    StringFormat sf = new StringFormat();
                    sf.LineAlignment = StringAlignment.Center;
                    sf.Alignment = StringAlignment.Center;
                    // The point is the centre of the strip, half its width and an eighth of the
                    // image height, which is half the strip height; the centred StringFormat
                    // centres both lines on it.
                    PointF pointF = new PointF(imageOr.Width / 2, imageOr.Height / 8);
                    // ToShortDateString uses the current culture's date format.
                    String TimeStr = DateTime.Now.ToShortDateString().ToString();
                    graphics.DrawString(CN + "\n" + TimeStr, fontToUse, Brushes.Black, pointF, sf);
                    //加载时间文本后再次刷新(drawstring只做绘制，但必须调用flush才会刷新到icorr)
                    graphics.Flush();
                }
                icOr.Save(dataPath);
                icOr.Dispose();
                UTCEnDe utcEndDe = new UTCEnDe();
                List<String> list_picFile = new List<String>();
                list_picFile.Add(CopySinPic);
                list_picFile.Add(dataPath);
                //stitch picture
                utcEndDe.StitchImages(list_picFile, "Vertically", sTempFileNameOut);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        //比较字节数组
        private bool PasswordEquals(Byte[] b1, Byte[] b2)
        {
            // Null on either side counts as unequal, even when both are null.
            if (b1 == null || b2 == null) return false;
            if (b1.Length != b2.Length) return false;
            // Arrays of equal length are compared byte by byte, returning false at the first
            // difference.
            for (int i = 0; i < b1.Length; i++)
            {
                if (b1[i] != b2[i]) return false; //byte 不等
            }
            return true;//bytes equals
        }



        //UTCsign签名(参数传图片)
        public String SignWithCert(String sourcefile, X509Certificate2 cert, byte[] imgdata, int page, float x, float y)
        {
            // Signs sourcefile from in-memory image bytes; errors are returned as text built from
            // the exception instead of going through HandleException.
            String result = "200";
            String tempOutFileNamePdf = sourcefile;
            String tempFileName = System.IO.Path.GetTempFileName();//输出临时文件

  
     
            FileStream os = null;
            try
            {
                Org.BouncyCastle.X509.X509CertificateParser cp = new Org.BouncyCastle.X509.X509CertificateParser();
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(cert.RawData) };
                os = new System.IO.FileStream(tempFileName, FileMode.Create);
                IExternalSignature externalSignature = new X509Certificate2Signature(cert, "SHA-256");
                // The reader is opened on the source path itself; the signed output goes to the
                // temp file, and ChangeFile then receives both paths.
                PdfReader pdfReader = new PdfReader(tempOutFileNamePdf);
                PdfStamper stamper = PdfStamper.CreateSignature(pdfReader, os, '\0', null, true);
                PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                appearance.Reason = @"braderexsafeseal";
                appearance.Location = @"braderex";
                appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.DESCRIPTION;
                // The seal picture is read straight from imgdata rather than from a path.
                Image image = Image.GetInstance(imgdata);

                //签名图片的大小应当根据所要显示的位置作调整
                Rectangle rect = pdfReader.GetPageSizeWithRotation(page);
                float pageWidth = rect.Width;
                float pageHeight = rect.Height;
                if (x < 1 && x != -1)
                {
                    x = pageWidth * x;
                    y = pageHeight * y;
                    y = pageHeight - y - image.Height * sealScale;
                }
                else
                {
                    if (x == -1)
                    {
                        x = pageWidth - 300;
                    }
                    if (y == -1)
                    {
                        y = 100;
                    }
                    else
                    {
                        y = pageHeight - y - image.Height * sealScale;
                    }
                }

                x = x - (image.Width * sealScale / 2);
                y = y + (image.Height * sealScale / 2);
                x = x + rect.Left;
                y = y + rect.Bottom;


             


                // Centre and box follow the same sealScale rules as the other SignWithCert
                // overloads.
                appearance.SetVisibleSignature(new Rectangle(x, y, x + image.Width * sealScale, y + image.Height * sealScale), page, appearance.GetNewSigName());
                appearance.SignatureGraphic = image;
                appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.GRAPHIC;
                //pdf P7格式
                MakeSignature.SignDetached(appearance, externalSignature, chain, null, null, null, 0, CryptoStandard.CMS);
                UTCEnDe.ChangeFile(tempFileName, tempOutFileNamePdf);
            }
            catch (Exception e)
            {
                // On failure the temp file is closed and deleted and the exception text becomes
                // the return value; the key is still cleared below.
                os.Close();
                System.IO.File.Delete(tempFileName);
                result = e.Message + "||" + e.Source + "||" + e.StackTrace;
            }
            //clear
            RSACryptoServiceProvider pkey = (RSACryptoServiceProvider)cert.PrivateKey;
            // The cast above is outside any try, so a key that is not an RSACryptoServiceProvider
            // throws to the caller.
            if (pkey != null)
            {
                pkey.Clear();//清空内存里私钥
            }
            return result;
        }

    }
}
