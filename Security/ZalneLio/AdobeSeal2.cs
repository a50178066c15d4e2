/*
 * Places a visible image seal on PDF files and signs them with a certificate taken from a key
 * device, using iTextSharp's detached CMS signing through the PRIDEVIO stamper and appearance
 * types. Each path follows the same order. It checks the inputs and prepares the seal image, then
 * finds the certificate and logs in with the PIN. Next it builds a one-certificate BouncyCastle
 * chain, opens a stamper that writes to a temp file, computes the seal rectangle or rectangles,
 * and signs with SHA-256. The keyword methods first collect text positions with
 * findAllKeyStringPosition and put one signature field on every match. The methods share
 * sealScale, which sizes every seal rectangle, and utcappearance, which CreateSignatureKW sets and
 * the keyword methods set back to null in their finally blocks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Drawing;
using ZalneLio.Log;
using iTextSharp.text.pdf;
using UTCSAFE.Security;
using ZalneLio.Utils;
using Newtonsoft.Json;
using System.Collections;
using iTextSharp.text;
using iTextSharp.text.pdf.security;
using iTextSharp.text.pdf.collection;
using System.Windows.Forms;
using Org.BouncyCastle.X509;
using iTextSharp.text.pdf.redaction;
using PRIDEVIOInterface;
using System.Security.Cryptography;
using iTextSharp.text.log;
using PriveDor;
using PRIDEVIOCore;
using PRIDEVIOInterface.Bean;
using PRIDEVIOInterface.Enum;
using PRIDEVIOLog;
using UTCMD5;
using PRIDEVIOCrypt.Crypt;
using Pridevio.Cores;

namespace ZalneLio
{
    public partial class AdobeSeal
    {
        /// <summary>
        /// pdf方法2/3
        /// </summary>
        /// <param name="pdfReader"></param>
        /// <param name="sourcefile"></param>
        /// <param name="cerDn"></param>
        /// <param name="sealPath"></param>
        /// <param name="keyPin"></param>
        /// <param name="reason"></param>
        /// <param name="location"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public string DoPdfStdSealByKeyAllPage(PdfReader pdfReader, string sourcefile, string cerDn, string sealPath, string keyPin, string reason, string location, float x, float y)
        {
            // Reset the shared scale before any placement math; every rectangle below multiplies
            // the image size by sealScale, and the finally block resets it again on the way out.
            sealScale = sealScale1;
            Return retObj = new Return();
            // GetTempFileName creates an empty file at once. Signed output goes here first,
            // ChangeFile gets this path and the source path only after signing returns, and the
            // catch block deletes the file on failure.
            string tempFile = System.IO.Path.GetTempFileName();
            string filePath = sourcefile;
            System.IO.FileStream outStream = null;


            X509Certificate2 cert = null;

            // A null or empty source path, seal path or PIN returns the error JSON before any
            // certificate lookup or login; cerDn is not part of this check.
            if (sourcefile == null || sealPath == null || keyPin == null || sourcefile.Equals("") || sealPath.Equals("") || keyPin.Equals(""))
            {
                retObj = UTCENUM.codeStr(UTCENUM.DES<CODECLA>(CODECLA.E0x05000001));
                Globals.logger.Error(JsonConvert.SerializeObject(retObj));
                return JsonConvert.SerializeObject(retObj);
            }
            // Only an existing seal file is converted by transportPic, and its returned path
            // replaces sealPath; any other value is passed on unchanged to Image.GetInstance
            // inside the signing try block.
            if (File.Exists(sealPath))
            {
                try
                {
                    sealPath = PRIDEVIOEnDe.transportPic(sealPath);
                }
                catch (Exception ex)
                {
                    return HandleException(ex, retObj);
                }
            }

            try
            {
                // The certificate is chosen by its DN. A null result returns error E0x05000003,
                // and any exception from the lookup returns code 0x03000000.
                cert = privedor.Service.GetSignerCertByDN(cerDn);
                if (cert == null)
                {
                    retObj = UTCENUM.codeStr(UTCENUM.DES<CODECLA>(CODECLA.E0x05000003));
                    Globals.logger.Error(JsonConvert.SerializeObject(retObj));
                    return JsonConvert.SerializeObject(retObj);
                }

                Globals.logger.Info("证书获取成功：" + cert);
            }
            catch (Exception ex)
            {
                // The full exception text, with its stack trace, goes to the log; Message is then
                // replaced with ex.Message, so the returned JSON carries only the short text.
                retObj.Code = "0x03000000";
                retObj.Message = ex.ToString();
                retObj.Result = null;
                Globals.logger.Error(JsonConvert.SerializeObject(retObj));
                retObj.Message = ex.Message;
                return JsonConvert.SerializeObject(retObj);
            }

            // This instance handles the PIN login, and the finally block calls DisposeLibrary on
            // it, so it has to exist before the try.
            privedor.Service service = new privedor.Service();
            try
            {
                // 增加登录代码

                string retcode = service.loginAndRemeberPin(keyPin);
                // A login code other than "0" ends the call here, and the caller receives that raw
                // code string instead of a serialized Return. The finally block still logs out and
                // disposes the library.
                if (!retcode.Equals("0"))
                {
                    try
                    {
                        retObj.Code = "0x03000000";
                        retObj.Message = "登录失败" + retcode;
                        retObj.Result = null;
                        Globals.logger.Error(JsonConvert.SerializeObject(retObj));

                    }
                    catch
                    {
                    }
                    return retcode;
                }

                Org.BouncyCastle.X509.X509CertificateParser cp = new Org.BouncyCastle.X509.X509CertificateParser();
                // The chain holds only the signer certificate, parsed from its DER bytes into the
                // BouncyCastle type the signing call takes; no intermediate certificates are
                // added.
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[1] { cp.ReadCertificate(cert.RawData) };

                // FileMode.Create truncates the empty temp file that GetTempFileName made.
                outStream = new System.IO.FileStream(tempFile, System.IO.FileMode.Create);

                // Signs the digest with the certificate's own private key, so the key must be
                // reachable through the logged-in device.
                IExternalSignature pks = new X509Certificate2Signature(cert, "SHA-256");//摘要算法:SHA-1还是A256

                // The arguments have the same meaning as CreateSignatureKW's below: no PDF version
                // change, no temp file and append mode.
                var stamper = PRIDEVIOPdfStamper.CreateSignature(pdfReader, outStream, '\0', null, true);
                PRIDEVIOPdfSignatureAppearance signatureAppearance = stamper.SignatureAppearance;

                signatureAppearance.Reason = reason;
                signatureAppearance.Location = location;

                // The mode is set twice: DESCRIPTION here, then GRAPHIC after SignatureGraphic is
                // assigned below, so the final appearance is the image alone.
                signatureAppearance.SignatureRenderingMode = PRIDEVIOPdfSignatureAppearance.RenderingMode.DESCRIPTION;

                // The image's size in points, times sealScale, gives the seal rectangle; for
                // example, a 200×160 image at scale 0.5 gives a 100×80 box.
                iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(sealPath);

                // Placement is computed from page 1's box, while SetVisibleSignature below puts
                // the field on the last page, pdfReader.NumberOfPages.
                iTextSharp.text.Rectangle rect = pdfReader.GetPageSize(1);

                float width = rect.Width;
                float height = rect.Height;

                // 判断用的是相对位置还是绝对位置

                if (x < 1 && x != -1)
                {
                    // 相对位置 底部坐标 （x , y ）转化

                    x = width * x;//相对位置  乘以 宽高
                    // Relative mode takes x and y as fractions of the page, with y measured down
                    // from the top. On an 842-high page with y 0.1, a 200-high image and scale
                    // 0.5, y becomes 84.2 and then 842 - 84.2 - 100 = 657.8.
                    y = height * y;
                    y = height - y - image.Height * sealScale;
                }
                else
                {

                    // 默认位置  （右小  与 作小）

                    // 绝对位置  底部 坐标  从左下角 开始

                    if (x == -1) x = width - 300;
                    // This branch is chosen by x alone, so y is read as an absolute offset from
                    // the top here even when it is below 1. The -1 sentinels give defaults: on a
                    // 595-wide page x becomes 295, and y becomes 100 measured from the bottom,
                    // with no flip.
                    if (y == -1) y = 100;
                    else
                        y = height - y - image.Height * sealScale;//   从下打倒数   一半  图片整个都没有被遮住
                }

                // Together with the flip above, these half-size shifts make the given point the
                // center of the seal. For a point (300, 200 from top) on a 595×842 page with a
                // 200×200 image at scale 0.5, x = 250 and y = 842 - 200 - 100 + 50 = 592, so the
                // box spans 250–350 and 592–692.
                x -= image.Width * sealScale / 2;
                y += image.Height * sealScale / 2;//  添加一半 即为 完美的开始坐标！
                // Adding the page box's left and bottom edges turns page-relative values into
                // absolute coordinates when the box does not start at the origin.
                x += rect.Left;
                y += rect.Bottom;

                // 盖章真实坐标  底部为y 顶部为y+ 缩放面域长度

                signatureAppearance.SetVisibleSignature(new iTextSharp.text.Rectangle(x, y, x + image.Width * sealScale, y + image.Height * sealScale), pdfReader.NumberOfPages, signatureAppearance.GetNewSigName());

                // The image has to be set before the mode switches to GRAPHIC, because GRAPHIC
                // draws only SignatureGraphic.
                signatureAppearance.SignatureGraphic = image;

                signatureAppearance.SignatureRenderingMode = PRIDEVIOPdfSignatureAppearance.RenderingMode.GRAPHIC;


                // Signs with no CRL, OCSP or timestamp clients, an estimated size of 0 and the CMS
                // standard. The reader, image and final x/y are passed along with the fully
                // configured appearance.
                PRIDEVIOPdfSignatureAppearance.PRIDEVIOSignDetached(signatureAppearance, pks, chain, null, null, null, 0, iTextSharp.text.pdf.security.CryptoStandard.CMS, null, pdfReader, image, x, y);

                // Runs only if the signing call returned without an exception; the success fields
                // below are set only after this step.
                PRIDEVIOEnDe.ChangeFile(tempFile, filePath);

                retObj.Code = "0";
                retObj.Message = null;
                retObj.Result = "success";
                Globals.logger.Info(JsonConvert.SerializeObject(retObj));
            }
            catch (Exception ex)
            {
                try
                {
                    // When the failure happened before the stream was opened, the temp file still
                    // exists from GetTempFileName and is deleted directly.
                    if (outStream != null)
                    {
                        outStream.Close();//关闭资源，不然删不掉
                        System.IO.File.Delete(tempFile);
                    }
                    else
                        System.IO.File.Delete(tempFile);
                }
                catch (Exception ex2)
                {
                    // If cleanup itself fails, that error is returned in place of the original
                    // signing exception.
                    return HandleException(ex2, retObj);
                }

                return HandleException(ex, retObj);
            }
            finally
            {
                // The finally block also runs on the failed-login return, so slot logout and
                // library disposal follow every login attempt, and the shared scale is restored.
                privedor.Service.LogOutFromSlot();
                service.DisposeLibrary();
                sealScale = sealScale1;

            }

            #region 清空环境
            try
            {
                // Reached only after a successful signing and logout; Clear releases the key
                // resources held by the certificate's RSA provider. A private key of another type
                // makes the cast throw, and the catch returns that as an error result.
                RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)cert.PrivateKey;

                if (rsa != null)
                {
                    rsa.Clear();
                }
            }
            catch (Exception ex)
            {

                return HandleException(ex, retObj);
            }
            #endregion

            // On the success path this is the Return with Code "0" and Result "success".
            return JsonConvert.SerializeObject(retObj);
        }
        /// <summary>
        /// pdf 方法6  用于文档解密   用于其文档解密后重新盖章
        /// </summary>
        /// <param name="pdfReader"></param>
        /// <param name="sealPath"></param>
        /// <param name="reason"></param>
        /// <param name="location"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public iTextSharp.text.pdf.PdfReader DoPdfStdSealByKeyAllPage(iTextSharp.text.pdf.PdfReader pdfReader, string sealPath, string reason, string location, float x, float y)
        {

            #region 变量初始化
            // Same scale reset as the JSON-returning overload; placement below uses it.
            sealScale = sealScale1;
            
            // Logs the seal path at Error level on every call.
            Globals.logger.Error("sealPath:"+ sealPath);
            // The signed document stays in this temp file, and the method's result is a reader
            // opened over it.
            string tempFile = System.IO.Path.GetTempFileName();
            
            System.IO.FileStream outStream = null;


            X509Certificate2 cert = null;
            #endregion

            //允许传入的是绝对路径
            try
            {
                // Receives sealPath for both arguments. Unlike the JSON overloads, this overload
                // lets every failure escape as an exception to the caller.
                DecryptSealInfoFile(sealPath, sealPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            try
            {
                // transportPic returns the path of the converted image, which replaces sealPath
                // for Image.GetInstance.
                sealPath = PRIDEVIOEnDe.transportPic(sealPath);
            }
            catch (Exception eex)
            {
                throw eex;
            }
            // A null path from transportPic is reported as a missing or malformed argument.
            if (sealPath == null)
            {
                throw new Exception("缺少参数或参数格式错误");
            }
            // 创建印章对象

            try
            {

                // This overload takes no DN and no PIN. It uses the signer certificate returned
                // without a DN and makes no login call, but the finally block still logs out of
                // the slot.
                cert = privedor.Service.GetSignerCert();

                Org.BouncyCastle.X509.X509CertificateParser cp = new Org.BouncyCastle.X509.X509CertificateParser();
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[1] { cp.ReadCertificate(cert.RawData) };

                // OpenOrCreate opens the same empty file that GetTempFileName created, just as
                // Create would.
                outStream = new System.IO.FileStream(tempFile, System.IO.FileMode.OpenOrCreate);

                IExternalSignature pks = new X509Certificate2Signature(cert, "SHA-256");//摘要算法:SHA-1还是A256

                // Same stamper arguments as the other overloads: version '\0', no temp file,
                // append mode.
                var stamper = PRIDEVIOPdfStamper.CreateSignature(pdfReader, outStream, '\0', null, true);
                PRIDEVIOPdfSignatureAppearance signatureAppearance = stamper.SignatureAppearance;

                signatureAppearance.Reason = reason;
                signatureAppearance.Location = location;

                signatureAppearance.SignatureRenderingMode = PRIDEVIOPdfSignatureAppearance.RenderingMode.DESCRIPTION;

                iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(sealPath);

                // Page 1's size drives placement, while the field is put on the last page below.
                iTextSharp.text.Rectangle rect = pdfReader.GetPageSize(1);

                float width = rect.Width;
                float height = rect.Height;

                // 判断用的是相对位置还是绝对位置

                if (x < 1 && x != -1)
                {
                    // 相对位置 底部坐标 （x , y ）转化

                    x = width * x;//相对位置  乘以 宽高
                    // Same relative-position math as above: fractions of the page, with y flipped
                    // from top-down to bottom-up.
                    y = height * y;
                    y = height - y - image.Height * sealScale;
                }
                else
                {

                    // 默认位置  （右小  与 作小）

                    // 绝对位置  底部 坐标  从左下角 开始

                    if (x == -1) x = width - 300;
                    // The -1 sentinels work as above: x becomes width - 300 and y becomes 100 from
                    // the bottom.
                    if (y == -1) y = 100;
                    else
                        y = height - y - image.Height * sealScale;//   从下打倒数   一半  图片整个都没有被遮住
                }

                // The half-size shifts center the seal on the given point, as in the first
                // overload.
                x -= image.Width * sealScale / 2;
                y += image.Height * sealScale / 2;//  添加一半 即为 完美的开始坐标！
                x += rect.Left;
                y += rect.Bottom;

                // 盖章真实坐标  底部为y 顶部为y+ 缩放面域长度

                signatureAppearance.SetVisibleSignature(new iTextSharp.text.Rectangle(x, y, x + image.Width * sealScale, y + image.Height * sealScale), pdfReader.NumberOfPages, signatureAppearance.GetNewSigName());

                signatureAppearance.SignatureGraphic = image;

                signatureAppearance.SignatureRenderingMode = PRIDEVIOPdfSignatureAppearance.RenderingMode.GRAPHIC;

                // No ChangeFile follows; the source file is left as it is and the signed bytes
                // remain only in tempFile.
                PRIDEVIOPdfSignatureAppearance.PRIDEVIOSignDetached(signatureAppearance, pks, chain, null, null, null, 0, iTextSharp.text.pdf.security.CryptoStandard.CMS, null, pdfReader, image, x, y);
            }
            catch (Exception ex)
            {
                try
                {
                    // The temp file is removed before the exception is rethrown, so the caller
                    // gets no partial output.
                    if (outStream != null)
                    {
                        outStream.Close();//关闭资源，不然删不掉
                        System.IO.File.Delete(tempFile);
                    }
                    else
                        System.IO.File.Delete(tempFile);
                }
                catch (Exception ex2)
                {
                    throw ex2;
                }


                throw ex;
            }
            finally
            {
                // Only the slot logout runs here; this overload creates no service instance, so
                // there is nothing to dispose.
                privedor.Service.LogOutFromSlot();
            }

            #region 清空内存
            try
            {
                // Same key cleanup as above; here a failure is logged and rethrown instead of
                // being returned as JSON.
                RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)cert.PrivateKey;

                if (rsa != null)
                {
                    rsa.Clear();
                }
            }
            catch (Exception ex)
            {

                Globals.logger.Error(ex.ToString());
                throw ex;
            }


            #endregion
            // Leaves the shared scale at 0.75f for whatever runs next; the keyword methods in this
            // file use sealScale without resetting it.
            sealScale = 0.75f;

            #region 归还PDFRead
            // The caller gets a fresh reader over the signed temp file and can keep processing the
            // signed document; the temp path itself is not returned.
            return new PdfReader(tempFile);
            #endregion
        }

        /// <summary>
        /// 创建签章用的PdfStamper和外观
        /// </summary>
        /// <returns></returns>
        internal PdfStamper CreateSignatureKW(PdfReader reader, Stream os, char pdfVersion, string tempFile, bool append, out PRIDEVIOPdfSignatureAppearance appearanceW)
        {
            // Builds the stamper and appearance for multi-widget keyword signing, stores the
            // appearance in utcappearance and also hands it back through the out parameter.
            PdfStamper stamper;
            // A null tempFile buffers the whole stamped output in memory as Sigout; both keyword
            // callers pass null, so they take this branch.
            if (tempFile == null)
            {
                ByteBuffer bout = new ByteBuffer();
                stamper = new PdfStamper(reader, bout, pdfVersion, append);
                utcappearance = new PRIDEVIOPdfSignatureAppearance(stamper.stamper);
                utcappearance.Sigout = bout;
            }
            else
            {
                // A directory passed as tempFile is replaced by a fresh temp file name, so the
                // FileStream below always targets a file.
                if (Directory.Exists(tempFile))
                    tempFile = Path.GetTempFileName();

                FileStream fout = new FileStream(tempFile, FileMode.Create, FileAccess.Write);
                stamper = new PdfStamper(reader, fout, pdfVersion, append);
                utcappearance = new PRIDEVIOPdfSignatureAppearance(stamper.stamper);
                utcappearance.SetTempFile(tempFile);
            }
            // The caller's stream is kept as Originalout, apart from the buffer or file the
            // stamper writes to.
            utcappearance.Originalout = os;
            utcappearance.SetStamper(stamper);
            // Marks the stamper as producing a signature before the form dictionary is adjusted.
            stamper.hasSignature = true;
            PdfDictionary catalog = reader.Catalog;
            // The AcroForm entry may be an indirect reference, so it is resolved through the
            // catalog first; a document without a form skips the adjustment.
            PdfDictionary acroForm = (PdfDictionary)PdfReader.GetPdfObject(catalog.Get(PdfName.ACROFORM), catalog);
            if (acroForm != null)
            {
                // Removing NeedAppearances stops viewers from regenerating field appearances after
                // signing. MarkUsed makes the changed dictionary part of the appended update.
                acroForm.Remove(PdfName.NEEDAPPEARANCES);
                stamper.stamper.MarkUsed(acroForm);
            }
            appearanceW = utcappearance;
            return stamper;
        }
        /// <summary>
        /// 关键字批量盖章
        /// </summary>
        /// <param name="sourcefile"></param>
        /// <param name="pinCode"></param>
        /// <param name="dn"></param>
        /// <param name="sealPath"></param>
        /// <param name="charString"></param>
        /// <returns></returns>
        public string DoPdfStdSealByKeyAtKw(string sourcefile, string pinCode, string dn, string sealPath, string charString)
        {
            // Logs the inputs, without the PIN, at Error level on every call.
            Globals.logger.Error("sourcefile:" + sourcefile + "||dn:" + dn+ "||sealPath："+ sealPath+ "||charString:" +charString);
            Return retObj = new Return();
            List<iTextSharp.text.Rectangle> rectangles = new List<iTextSharp.text.Rectangle>();
            List<int> pages = new List<int>();
            List<float[]> charInfoR = new List<float[]>();

            // All five inputs must be non-null and non-empty; any miss returns E0x05000001 before
            // a file is touched.
            if (sourcefile == null || pinCode == null ||dn==null|| sealPath == null || charString == null || sourcefile.Equals("") || pinCode.Equals("")||dn.Equals("") || sealPath.Equals("") || charString.Equals(""))
            {
                retObj = UTCENUM.codeStr(UTCENUM.DES<CODECLA>(CODECLA.E0x05000001));
                return JsonConvert.SerializeObject(retObj);
            }
            //盖章参数类型限制
            if (!sourcefile.EndsWith("pdf") && !sourcefile.EndsWith("PDF"))
            {
                // The suffix test is case-sensitive and needs no dot: "a.Pdf" is rejected, while
                // "filepdf" passes.
                retObj = UTCENUM.codeStr(UTCENUM.DES<CODECLA>(CODECLA.E0x05000007));
                Globals.logger.Error(retObj);
                return JsonConvert.SerializeObject(retObj);
            }

            try
            {
                // The FileInfo constructor can throw on a malformed path; that is turned into an
                // error result.
                if (!new FileInfo(sourcefile).Exists)
                {
                    retObj = UTCENUM.codeStr(UTCENUM.DES<CODECLA>(CODECLA.E0x05000010));
                    Globals.logger.Error(retObj);
                    return JsonConvert.SerializeObject(retObj);
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex.ToString());
                return HandleException(ex, retObj);
            }
            try
            {
                // A missing seal file returns E0x05000012. If FileInfo throws instead, a path
                // ending in "png" has ".png" changed to ".PNG" and processing goes on.
                if (!new FileInfo(sealPath).Exists)
                {
                    retObj = UTCENUM.codeStr(UTCENUM.DES<CODECLA>(CODECLA.E0x05000012));
                    Globals.logger.Error(retObj);
                    return JsonConvert.SerializeObject(retObj);
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex.ToString());
                if (sealPath.EndsWith("png"))
                {
                    sealPath = sealPath.Replace(".png", ".PNG");
                }
            }
            try
            {
                // The seal file is passed as both arguments, and it is decrypted before
                // transportPic converts it.
                DecryptSealInfoFile(sealPath, sealPath);
            }
            catch (Exception ex)
            {
                return HandleException(ex, retObj);
            }
            if (File.Exists(sealPath))
            {
                try
                {
                    sealPath = PRIDEVIOEnDe.transportPic(sealPath);
                }
                catch (Exception ex)
                {
                    return HandleException(ex, retObj);
                }
            }



            X509Certificate2 cert = null;

            // page stays at the -1 sentinel unless at least one keyword match is found; the check
            // further down turns that case into E0x05000009.
            int page = -1;
            float llx = 0;
            float lly = 0;

            ArrayList arrayList = null;

            #region 验证证书获取KEY  
            try
            {
                cert = privedor.Service.GetSignerCertByDN(dn);
                if (cert == null)
                {
                    retObj = UTCENUM.codeStr(UTCENUM.DES<CODECLA>(CODECLA.E0x05000003));
                    Globals.logger.Error(JsonConvert.SerializeObject(retObj));
                    return JsonConvert.SerializeObject(retObj);
                }

                Globals.logger.Info("证书获取成功：" + cert);
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                retObj.Code = "0x03000000";
                retObj.Result = null;
                retObj.Message = ex.Message;
                return JsonConvert.SerializeObject(retObj);

            }
            #endregion

            #region 获取关键字位置

            PdfReader pdf = null;

            try
            {
                arrayList = new ArrayList();
                pdf = new PdfReader(sourcefile);
                // Each match comes back as a float array of page, x and y. This reader is used
                // only for the search and is closed in finally; signing opens its own reader
                // later.
                arrayList = ZalneLio.findAllKeyStringPosition(pdf, charString);

                for (int i = 0; i < arrayList.Count; i++)
                {
                    float[] fs = (float[])arrayList[i];
                    Console.WriteLine(fs[0] + "," + fs[1] + "," + fs[2]);
                    if (fs != null)
                    {
                        // page ends up holding the last match's page; with matches on pages 2 and
                        // 5 it is 5. charInfoR keeps every match reordered as x, y, page.
                        page = Convert.ToInt32(fs[0]);
                        llx = fs[1];
                        lly = fs[2];
                        charInfoR.Add(new float[] { (float)llx, (float)lly, fs[0] });
                    }
                }
            }
            catch (Exception ex)
            {
                return HandleException(ex, retObj);
            }
            finally
            {
                // The search reader is closed only if the source file still exists.
                if (pdf != null && File.Exists(sourcefile))
                {
                    pdf.Close();
                    Globals.logger.Info(sourcefile + ":PDFReader关闭");
                }
            }


            #endregion
            #region 判断参数和最初判断而不同
            //判断是否有参数为空null的情况
            //在盖章前判断cert是否为空
            if (cert == null || sourcefile == null || sealPath == null)
            {
                retObj = UTCENUM.codeStr(UTCENUM.DES<CODECLA>(CODECLA.E0x05000001));
                return JsonConvert.SerializeObject(retObj);
            }
            // page is still -1, or not positive, when no keyword was found in the document.
            if (page <= 0)
            {
                retObj = UTCENUM.codeStr(UTCENUM.DES<CODECLA>(CODECLA.E0x05000009));
                return JsonConvert.SerializeObject(retObj);
            }
            #endregion

            string filePath = sourcefile;
            // The signed output is written here, then handed to ChangeFile with the source path.
            string tempFile = System.IO.Path.GetTempFileName();
            PdfReader pdfReader = null;
            FileStream outStream = null;
            PdfStamper stamper = null;
            #region 开始盖章
            // 创建印章对象
            privedor.Service service = new privedor.Service();
            try
            {
                // 增加登录代码

                string retcode = service.loginAndRemeberPin(pinCode);
                // As in the first overload, a failed login returns the bare code string, and the
                // finally block still logs out.
                if (!retcode.Equals("0"))
                {
                    try
                    {
                        retObj.Code = "0x03000000";
                        retObj.Message = "登录失败" + retcode;
                        retObj.Result = null;
                        Globals.logger.Error(JsonConvert.SerializeObject(retObj));

                    }
                    catch
                    {
                    }
                    return retcode;
                }



                Org.BouncyCastle.X509.X509CertificateParser cp = new Org.BouncyCastle.X509.X509CertificateParser();
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[1] { cp.ReadCertificate(cert.RawData) };

                outStream = new System.IO.FileStream(tempFile, System.IO.FileMode.Create);

                IExternalSignature pks = new X509Certificate2Signature(cert, "SHA-256");//摘要算法:SHA-1还是A256

                // A new reader on the source file, separate from the already closed search reader,
                // feeds the stamper.
                pdfReader = new PdfReader(filePath);
                PRIDEVIOPdfSignatureAppearance appearanceW = null;
                // With a null tempFile the stamper buffers in memory; appearanceW is the same
                // object now held in utcappearance.
                stamper = CreateSignatureKW(pdfReader, outStream, '\0', null, true, out appearanceW);

                //勿动勿动
                appearanceW.Reason = "";
                // Reason and location are set empty rather than taken from any argument.
                appearanceW.Location = "";
                appearanceW.SignatureRenderingMode = PRIDEVIOPdfSignatureAppearance.RenderingMode.DESCRIPTION;

                iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(sealPath);

                // One page size, taken from the last matched page with rotation applied, is used
                // for every match; on a rotated page, width and height are swapped.
                iTextSharp.text.Rectangle rect = pdfReader.GetPageSizeWithRotation(page);

                float width = rect.Width;
                float height = rect.Height;

                foreach (var item in charInfoR)
                {
                    // Keyword coordinates go through the same rules as x/y above. A typical value
                    // of 1 or more takes the absolute branch and is flipped as a top-down offset:
                    // (120, 700) on an 842-high page with a 200×200 image at scale 0.5 gives llx
                    // 70 and lly 92.
                    llx = item[0];
                    lly = item[1];
                    // 判断用的是相对位置还是绝对位置

                    if (llx < 1 && llx != -1)
                    {
                        // 相对位置 底部坐标 （x , y ）转化

                        llx = width * llx;//相对位置  乘以 宽高
                        lly = height * lly;
                        lly = height - lly - image.Height * sealScale;
                    }
                    else
                    {

                        // 默认位置  （右小  与 作小）

                        // 绝对位置  底部 坐标  从左下角 开始

                        if (llx == -1) llx = width - 300;
                        if (lly == -1) lly = 100;
                        else
                            lly = height - lly - image.Height * sealScale;//   从下打倒数   一半  图片整个都没有被遮住
                    }

                    llx -= image.Width * sealScale / 2;
                    lly += image.Height * sealScale / 2;//  添加一半 即为 完美的
                    llx += rect.Left;
                    lly += rect.Bottom;
                    // Each rectangle keeps the page of its own match, so one seal can appear on
                    // several pages.
                    int pwI = Convert.ToInt32(item[2]);
                    rectangles.Add(
                   new iTextSharp.text.Rectangle(llx, lly, llx + image.Width * sealScale, lly + image.Height * sealScale)
                        );
                    pages.Add(pwI);
                }
                // All rectangles share one new signature name, giving one signature with a widget
                // per keyword match.
                appearanceW.SetVisibleSignatureKW(rectangles, pages, appearanceW.GetNewSigName());
                appearanceW.SignatureGraphic = image;

                appearanceW.SignatureRenderingMode = PRIDEVIOPdfSignatureAppearance.RenderingMode.GRAPHIC;

                // Signs with no CRL, OCSP, timestamp or policy; the estimated size is 0 and the
                // standard is CMS.
                PRIDEVIOPdfSignatureAppearance.PRIDEVIOSignDetachedKW(appearanceW, pks, chain,
                    (ICollection<iTextSharp.text.pdf.security.ICrlClient>)null, (iTextSharp.text.pdf.security.IOcspClient)null,
                    (iTextSharp.text.pdf.security.ITSAClient)null, 0,
                    iTextSharp.text.pdf.security.CryptoStandard.CMS, (Org.BouncyCastle.Asn1.Esf.SignaturePolicyIdentifier)null);
                try
                {
                    // The stamper, the reader on the source file and the temp stream are all
                    // closed before ChangeFile works on those paths.
                    stamper.Close();
                    pdfReader.Close();
                    outStream.Close();
                }
                catch (Exception ex)
                {
                    Globals.logger.Error(ex.ToString());
                    return HandleException(ex, retObj);
                }

                PRIDEVIOEnDe.ChangeFile(tempFile, filePath);

                // Success is recorded only after ChangeFile returns without an exception.
                retObj.Code = "0";
                retObj.Message = null;
                retObj.Result = "success";
                Globals.logger.Info(JsonConvert.SerializeObject(retObj));
            }
            catch (Exception ex)
            {
                try
                {
                    // If the output stream was never opened, the temp file from GetTempFileName is
                    // deleted directly.
                    if (outStream != null)
                    {
                        outStream.Close();//关闭资源，不然删不掉
                        System.IO.File.Delete(tempFile);
                    }
                    else
                        System.IO.File.Delete(tempFile);
                }
                catch (Exception ex2)
                {
                    return HandleException(ex2, retObj);
                }

                return HandleException(ex, retObj);
            }
            finally
            {
                // Logs out and disposes on every exit from the try, and clears the shared
                // appearance field set by CreateSignatureKW.
                privedor.Service.LogOutFromSlot();
                service.DisposeLibrary();
                utcappearance = null;

            }
            #endregion
            #region 清空环境


            try
            {
                // Same key cleanup as the other methods; it runs only after a successful signing.
                RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)cert.PrivateKey;

                if (rsa != null)
                {
                    rsa.Clear();
                }
            }
            catch (Exception ex)
            {

                return HandleException(ex, retObj);
            }
            #endregion

            return JsonConvert.SerializeObject(retObj);
        }

        /// <summary>
        /// 关键字文档盖章 输入文件和证书DN 盖章流
        /// </summary>
        /// <param name="sourcefile">文件</param>
        /// <param name="pinCode">密钥</param>
        /// <param name="dn">DN</param>
        /// <param name="sealBase64">Base64图片流 </param>
        /// <param name="charString">关键字</param>
        /// <returns></returns>

        public string DoPdfStdSealByKeyAtKwBase(string sourcefile, string pinCode, string dn, string sealBase64, string charString)
        {
            // Logs at Error level on every call.
            Globals.logger.Error("进来盖章" + sourcefile);


            Return retObj = new Return();
            List<iTextSharp.text.Rectangle> rectangles = new List<iTextSharp.text.Rectangle>();
            List<int> pages = new List<int>();
            List<float[]> charInfoR = new List<float[]>();

            // With no DN, the default signer certificate supplies one, namely its subject name.
            // The certificate is then looked up again by that DN below.
            if (String.IsNullOrEmpty(dn))
            {
                X509Certificate2 cert1 = privedor.Service.GetSignerCert();

                Globals.logger.Error("我就看看是不是DN没获取到"+ cert1);

                // A missing default certificate returns E0x05000003 before any file work.
                if (cert1 == null)
                {
                    retObj = UTCENUM.codeStr(UTCENUM.DES<CODECLA>(CODECLA.E0x05000003));
                    Globals.logger.Error(JsonConvert.SerializeObject(retObj));
                    return JsonConvert.SerializeObject(retObj);
                }

                // The subject's distinguished name string is used as the DN for the lookup below.
                dn = cert1.SubjectName.Name;
            }

            X509Certificate2 cert = null;

            #region 验证证书获取KEY  
            try
            {
                // A DN that matches no certificate returns E0x05000003; an exception returns code
                // 0x03000000 with the short message.
                cert = privedor.Service.GetSignerCertByDN(dn);
                if (cert == null)
                {
                    retObj = UTCENUM.codeStr(UTCENUM.DES<CODECLA>(CODECLA.E0x05000003));
                    Globals.logger.Error(JsonConvert.SerializeObject(retObj));
                    return JsonConvert.SerializeObject(retObj);
                }

                Globals.logger.Info("证书获取成功：" + cert);
            }
            catch (Exception ex)
            {
                retObj.Code = "0x03000000";
                retObj.Message = ex.ToString();
                retObj.Result = null;
                Globals.logger.Error(JsonConvert.SerializeObject(retObj));
                retObj.Message = ex.Message;
                return JsonConvert.SerializeObject(retObj);

            }

            #endregion

            // Input checks, seal decoding, login and signing all happen in the certificate
            // overload.
            return DoPdfStdSealByKeyAtKwBase(sourcefile, pinCode, cert, sealBase64, charString);

        }

        /// <summary>
        /// 关键字文档盖章 输入文件和用户证书 盖章流
        /// </summary>
        /// <param name="sourcefile"></param>
        /// <param name="pinCode"></param>
        /// <param name="cert"></param>
        /// <param name="sealBase64"></param>
        /// <param name="charString"></param>
        /// <returns></returns>
        public string DoPdfStdSealByKeyAtKwBase(string sourcefile, string pinCode, X509Certificate2 cert, string sealBase64, string charString)
        {
            Globals.logger.Error("进来盖章" + sourcefile);


            Return retObj = new Return();
            List<iTextSharp.text.Rectangle> rectangles = new List<iTextSharp.text.Rectangle>();
            List<int> pages = new List<int>();
            List<float[]> charInfoR = new List<float[]>();

            // Same required-argument rule as the path-based overload, with a certificate in place
            // of a DN string.
            if (sourcefile == null || pinCode == null || cert == null || sealBase64 == null || charString == null || sourcefile.Equals("") || pinCode.Equals("") || sealBase64.Equals("") || charString.Equals(""))
            {
                retObj = UTCENUM.codeStr(UTCENUM.DES<CODECLA>(CODECLA.E0x05000001));
                return JsonConvert.SerializeObject(retObj);
            }
            //盖章参数类型限制
            if (!sourcefile.EndsWith("pdf")&& !sourcefile.EndsWith("PDF"))
            {
                retObj = UTCENUM.codeStr(UTCENUM.DES<CODECLA>(CODECLA.E0x05000007));
                Globals.logger.Error(retObj);
                return JsonConvert.SerializeObject(retObj);
            }

     
            // GetTempFileName creates the file at once. It first receives the decoded image, then
            // is replaced by the path transportPic returns.
            string tempFile = System.IO.Path.GetTempFileName();//创建临时图片

            #region 转换图片
            try
            {
                // The base64 text is decrypted first, then written out as an image file, then
                // converted. Any failure in these three steps returns an error result.
                sealBase64 = DecryptBase64(sealBase64);
                PRIDEVIOEnDe.Base64StringToImage(sealBase64, tempFile);

                tempFile = PRIDEVIOEnDe.transportPic(tempFile);

                Globals.logger.Info("base64转Image完成，图片透明处理完成");
            }
            catch (Exception ex)
            {

                return HandleException(ex, retObj);
            }
            #endregion

            // page starts at -1 and is set only by a keyword match, as in the path-based overload.
            int page = -1;
            float llx = 0;
            float lly = 0;

            ArrayList arrayList = null;

            #region 获取关键字位置

            PdfReader pdf = null;

            try
            {
                arrayList = new ArrayList();
                pdf = new PdfReader(sourcefile);
                // Results arrive as page, x and y; they are stored as x, y, page, and page keeps
                // the last match's page.
                arrayList = ZalneLio.findAllKeyStringPosition(pdf, charString);

                for (int i = 0; i < arrayList.Count; i++)
                {
                    float[] fs = (float[])arrayList[i];
                    Console.WriteLine(fs[0] + "," + fs[1] + "," + fs[2]);
                    if (fs != null)
                    {
                        page = Convert.ToInt32(fs[0]);
                        llx = fs[1];
                        lly = fs[2];
                        charInfoR.Add(new float[] { (float)llx, (float)lly, fs[0] });
                    }
                }
            }
            catch (Exception ex)
            {
                return HandleException(ex, retObj);
            }
            finally
            {
                // The search reader is closed before signing opens a second reader on the same
                // file.
                if (pdf != null && File.Exists(sourcefile))
                {
                    pdf.Close();
                    Globals.logger.Info(sourcefile + ":PDFReader关闭");
                }
            }


            #endregion
            #region 判断参数和最初判断而不同
            //判断是否有参数为空null的情况
            //在盖章前判断cert是否为空
            if (cert == null || sourcefile == null || tempFile == null)
            {
                retObj = UTCENUM.codeStr(UTCENUM.DES<CODECLA>(CODECLA.E0x05000001));
                return JsonConvert.SerializeObject(retObj);
            }
            // A non-positive page means no keyword match was found.
            if (page <= 0)
            {
                retObj = UTCENUM.codeStr(UTCENUM.DES<CODECLA>(CODECLA.E0x05000009));
                return JsonConvert.SerializeObject(retObj);
            }
            #endregion

            string filePath = sourcefile;
            // A second temp file receives the signed PDF, kept apart from the image temp file.
            string tempFileS = System.IO.Path.GetTempFileName();//临时文件2
            PdfReader pdfReader = null;
            FileStream outStream = null;
            #region 开始盖章
            // 创建印章对象
            privedor.Service service = new privedor.Service();
            // Here service is used only by DisposeLibrary in the finally block; the static slot
            // logout there also runs after the PRIDEVIOKey login.
            try
            {
                // 增加登录代码

                TorbeRio.Return result = Pridevio.Cores.PRIDEVIOKey.LoginKey(pinCode);
                // This overload logs in through PRIDEVIOKey. On failure it returns that call's own
                // serialized result rather than a bare code.
                if (result.Code != "0")
                {
                    return Pridevio.Utils.JsonUtil.Serialize(result);
                }

                Org.BouncyCastle.X509.X509CertificateParser cp = new Org.BouncyCastle.X509.X509CertificateParser();
                // A single-certificate chain, parsed from the certificate's DER bytes.
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[1] { cp.ReadCertificate(cert.RawData) };

                outStream = new System.IO.FileStream(tempFileS, System.IO.FileMode.Create);

                IExternalSignature pks = new X509Certificate2Signature(cert, "SHA-256");//摘要算法:SHA-1还是A256

                pdfReader = new PdfReader(filePath);
                PRIDEVIOPdfSignatureAppearance appearanceW = null;
                // The returned stamper is not kept; the appearance from the out parameter carries
                // the signing.
                CreateSignatureKW(pdfReader, outStream, '\0', null, true, out appearanceW);

                //勿动勿动
                appearanceW.Reason = "";
                appearanceW.Location = "";
                appearanceW.SignatureRenderingMode = PRIDEVIOPdfSignatureAppearance.RenderingMode.DESCRIPTION;

                // The seal image is loaded from the converted temp file, not from the base64 text.
                iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(tempFile);
                // As above, the last matched page's rotated size is used for every match.
                iTextSharp.text.Rectangle rect = pdfReader.GetPageSizeWithRotation(page);

                float width = rect.Width;
                float height = rect.Height;

                foreach (var item in charInfoR)
                {
                    llx = item[0];
                    lly = item[1];
                    // 判断用的是相对位置还是绝对位置

                    if (llx < 1 && llx != -1)
                    {
                        // 相对位置 底部坐标 （x , y ）转化

                        llx = width * llx;//相对位置  乘以 宽高
                        // Relative placement: fractions of the page, flipped from top-down.
                        lly = height * lly;
                        lly = height - lly - image.Height * sealScale;
                    }
                    else
                    {

                        // 默认位置  （右小  与 作小）

                        // 绝对位置  底部 坐标  从左下角 开始

                        if (llx == -1) llx = width - 300;
                        // The -1 sentinels give defaults: x = width - 300 and y = 100 from the
                        // bottom.
                        if (lly == -1) lly = 100;
                        else
                            lly = height - lly - image.Height * sealScale;//   从下打倒数   一半  图片整个都没有被遮住
                    }

                    // The half-size shifts center the seal on the keyword point, as traced in the
                    // path-based overload.
                    llx -= image.Width * sealScale / 2;
                    lly += image.Height * sealScale / 2;//  添加一半 即为 完美的
                    llx += rect.Left;
                    lly += rect.Bottom;
                    // The match's own page number, stored as a float, is turned back into an int.
                    int pwI = Convert.ToInt32(item[2]);
                    rectangles.Add(
                   new iTextSharp.text.Rectangle(llx, lly, llx + image.Width * sealScale, lly + image.Height * sealScale)
                        );
                    pages.Add(pwI);
                }
                // One signature name covers every rectangle, so all keyword positions belong to a
                // single signature.
                appearanceW.SetVisibleSignatureKW(rectangles, pages, appearanceW.GetNewSigName());
                appearanceW.SignatureGraphic = image;
                appearanceW.SignatureRenderingMode = PRIDEVIOPdfSignatureAppearance.RenderingMode.GRAPHIC;

                PRIDEVIOPdfSignatureAppearance.PRIDEVIOSignDetachedKW(appearanceW, pks, chain,
                    (ICollection<iTextSharp.text.pdf.security.ICrlClient>)null, (iTextSharp.text.pdf.security.IOcspClient)null,
                    (iTextSharp.text.pdf.security.ITSAClient)null, 0,
                    iTextSharp.text.pdf.security.CryptoStandard.CMS, (Org.BouncyCastle.Asn1.Esf.SignaturePolicyIdentifier)null);

                // Closes the reader on the source file before ChangeFile uses that path.
                pdfReader.Close();
                PRIDEVIOEnDe.ChangeFile(tempFileS, filePath);


                retObj.Code = "0";
                retObj.Message = null;
                retObj.Result = "success";
                Globals.logger.Info(JsonConvert.SerializeObject(retObj));
            }
            catch (Exception ex)
            {
                // On failure only the output temp file is deleted here.
                try
                {
                    if (outStream != null)
                    {
                        outStream.Close();//关闭资源，不然删不掉
                        System.IO.File.Delete(tempFileS);
                    }
                    else
                        System.IO.File.Delete(tempFileS);
                }
                catch (Exception ex2)
                {
                    return HandleException(ex2, retObj);
                }

                return HandleException(ex, retObj);
            }
            finally
            {
                // Logs out, disposes the library and clears the shared appearance on every exit
                // from the try.
                privedor.Service.LogOutFromSlot();
                service.DisposeLibrary();
                utcappearance = null;

            }


            #endregion


            #region 清空环境
            try
            {


                // Releases the RSA key resources only after a successful signing; a failed cast or
                // clear becomes an error result.
                RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)cert.PrivateKey;

                if (rsa != null)
                {
                    rsa.Clear();
                }
            }
            catch (Exception ex)
            {

                return HandleException(ex, retObj);
            }
            #endregion


            // On the success path this carries Code "0" and Result "success".
            return JsonConvert.SerializeObject(retObj);
        }
    }
}
