/*
 * Adds visible digital signatures (image seals) to PDF files with iTextSharp and BouncyCastle,
 * removes the most recent one, and checks a detached seal signature against a PDF digest. Most
 * signing methods validate their inputs and load the seal picture. All of them turn the caller's x
 * and y into a rectangle around that point, sign a new revision in append mode into a temporary
 * file, and then pass that file and the source path to UTCEnDe.ChangeFile. The variants differ in
 * how the key is reached (a token opened with a PIN, PFX bytes with a password, or a ready
 * certificate), in the rectangle's proportions, and in whether the picture is first combined with
 * the certificate's common name and a date. The shared sealScale field sizes most seals, and the
 * PIN overload resets it on every call. Results are strings: "200" on success, a serialized Return
 * or a message joined with "||" on failure, and "300" or "301" for removal outcomes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using iTextSharp.text;
using System.IO;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Drawing.Imaging;
using ZalneLio.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pridevio.Entities;
using UTCEnDe = TorbeRio.PRIDEVIOEnDe;
namespace ZalneLio
{
    public partial class AdobeSeal
    {

        ///////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// 任意PDF验签
        /// </summary>
        /// <param name="val">PDF文件的SHA-1 base64</param>
        /// <param name="sealinfo">印章信息属性以base64字符串的形式展现</param>
        /// <returns></returns>
        /// 

        public string DoWebSealVerify(string val, string sealinfo)
        {
            // Holds the CMS content decoded further down; it stays empty unless the first check
            // succeeds.
            String sPlain = "";
            Return r = new Return();

            // A null or empty digest or seal blob returns the serialized Return built from
            // E0x05000001 without calling UTCCrypt at all.
            if (sealinfo == null || sealinfo.Equals("") || val == null || val.Equals(""))
            {
                r = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                return JsonConvert.SerializeObject(r);  //参数输入为空；
            }
            String code = "";
           
           
            // UTCCrypt provides both checks: VerifyMsg on the whole seal blob, then
            // VerifyMsgDetached on the embedded signature against val.
            UTCCrypt.UTCCrypt utc = new UTCCrypt.UTCCrypt();
            String strSignedMsg = "";
            try
            {
                // VerifyMsg returns a JSON reply with a Code field. Only "0" continues; any other
                // reply is logged and handed back to the caller unchanged by the final else
                // branch.
                strSignedMsg = utc.VerifyMsg(sealinfo);

                // If the reply is not a JSON object or has no Code, the exception goes through
                // HandleException and the caller gets a serialized Return.
                code = ((JObject)JsonConvert.DeserializeObject(strSignedMsg))["Code"].ToString();


            }
            catch (Exception e)
            {
                return HandleException(e, r);
            }

            if (code.Equals("0"))
            {



                try
                {
                    // The same base64 blob is parsed again as CMS SignedData to reach the
                    // encapsulated content. BouncyCastle parsing checks no signature by itself, so
                    // this step relies on VerifyMsg having accepted the blob.
                    Org.BouncyCastle.Cms.CmsSignedData csd = new Org.BouncyCastle.Cms.CmsSignedData(
                   Convert.FromBase64String(sealinfo));
                   Globals.logger.Error("签名数据（信封）sig:" + csd);
                    byte[] message = (byte[])csd.SignedContent.GetContent();
                    // Encoding.Default follows the runtime's default encoding, so the content must
                    // have been written in a matching encoding for the JSON parse below to work.
                    sPlain = Encoding.Default.GetString(message);
                }
                catch (Exception e)
                {
                    return HandleException(e, r);
                }
                String tmpPicVal = "";

                JObject jsonobj = null;

                try
                {

                    // The content must be a JSON object: signStr is passed with val to
                    // VerifyMsgDetached, and picVal is what a successful check returns. A missing
                    // key makes ToString throw, which maps to a Return.
                    jsonobj = (JObject)JsonConvert.DeserializeObject(sPlain);
                    tmpPicVal = jsonobj["signStr"].ToString();



                }
                catch (Exception e)
                {
                    return HandleException(e, r);
                }

                // This call sits outside the try blocks, so an exception thrown inside it
                // propagates to the caller instead of becoming a Return.
                String str = utc.VerifyMsgDetached(tmpPicVal, val);


                try
                {
                    // Success needs Code "0" from both checks. The result is then a new Return
                    // with Code "0" and Result set to picVal; a failing detached check returns its
                    // raw JSON reply instead.
                    if (((JObject)JsonConvert.DeserializeObject(str))["Code"].ToString().Equals("0"))
                    {
                        r.Code = "0";
                        r.Result = jsonobj["picVal"].ToString();
                        return JsonConvert.SerializeObject(r);
                    }
                    else
                    {
                        Globals.logger.Error(str);
                        return str;
                    }



                }
                catch (Exception e)
                {
                    return HandleException(e, r);
                }

            }
            else
            {
                Globals.logger.Error(strSignedMsg);
                return strSignedMsg;
            }


       
            
           
        }





        /// <summary>
        /// 证书生成的盖章方法：在页面的指定页、指定位置添加电子印章
        /// </summary>
        /// <param name="pdfReader">未做操作的原pdf reader</param>
        /// <param name="sourcefile">未做操作的原pdf路径</param>
        /// <param name="cert">签章用证书</param>
        /// <param name="imgpath">图片印章路径（.jpg|.png）</param>
        /// <param name="page">印章在文档的位置页数</param>
        /// <param name="x">横坐标（x轴单位：磅)</param>
        /// <param name="y">纵坐标（Y轴，单位：磅）</param>
        /// <returns></returns>
        public string SignWithCert(PdfReader pdfReader, String sourcefile, X509Certificate2 cert, String imgpath, int page, float x, float y,String pinCode)
        {
            // Restores sealScale from sealScaleInit before any size math. The finally block sets
            // it to 0.75f, so later calls to other methods on this instance use 0.75f, while this
            // method always starts from sealScaleInit.
            sealScale = sealScaleInit;
            // Logs the reader, paths, certificate and coordinates at error level; the PIN is not
            // written.
            Globals.logger.Error("参数："+ pdfReader.ToString()+ "||:" + sourcefile + "||:" +cert.ToString()+ "||:" +imgpath+ "||:" +x+ "||:" +y);
            Return r = new Return();
            // A null reader or certificate, a null or empty path, or a page below 1 returns the
            // serialized E0x05000001 Return. page is not checked against the document's page count
            // here.
            if (pdfReader == null|| sourcefile == null || sourcefile.Equals("") || cert == null || imgpath == null||imgpath.Equals("") || page <= 0)
            {
                r = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                return JsonConvert.SerializeObject(r);  //参数输入为空；
            }
            try
            {
                // The path returned by transportPic replaces imgpath from here on. A failure is
                // logged and mapped through HandleException before any temp file exists.
                imgpath = UTCEnDe.transportPic(imgpath);
            }
            catch (Exception e)
            {
                Globals.logger.Error("透明处理:" + e.ToString());
                return HandleException(e, r);
            }
           
                    
  

            String tempFileName = "";

            Org.BouncyCastle.X509.X509CertificateParser cp = null;

            Org.BouncyCastle.X509.X509Certificate[] chain = null;

            IExternalSignature pks = null;

            FileStream stamp_paper = null;

            PdfStamper pdfStamper = null;

            PdfSignatureAppearance sap = null;

            iTextSharp.text.Image image = null;

            iTextSharp.text.Rectangle pageSize = null;

            float page_width = 0f, page_height = 0f;

        

            // GetTempFileName creates an empty file. The signed output goes there, and the source
            // path is only passed on to ChangeFile after the stamper and stream are closed.
            tempFileName = Path.GetTempFileName();
            
            //开始签名 加盖印章
            privedor.Service service = new privedor.Service();
            try
            {
                    // Logs in to the token with the PIN and returns any reply other than "0" as
                    // is. The login is inside the try, so the finally block still logs out,
                    // disposes the library and resets sealScale on that early return.
                    var slot = service.loginAndRemeberPin(pinCode);
                      if (!slot.Equals("0"))
                    {
                        try
                        {
                            // This Return is built only for the log; the caller receives the raw
                            // slot string.
                            r.Code = "0x03000000"; r.Message = "登录失败" + slot; r.Result = null;
                            Globals.logger.Error(JsonConvert.SerializeObject(r));
                        }
                        catch
                        {

                        }
                        return slot;   //Pin错误
                    }
                    
                        cp = new Org.BouncyCastle.X509.X509CertificateParser();

                    // The chain holds just the signer certificate converted to BouncyCastle form,
                    // so no intermediate or root certificates are embedded in the signature.
                    chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(cert.RawData) };

                    // FileShare.ReadWrite lets other handles open the temp file while the stamper
                    // writes to it.
                    stamp_paper = new FileStream(tempFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                    // Signs with the private key reached through cert, hashing with SHA-256.
                    pks = new X509Certificate2Signature(cert, "SHA-256");
                    // '\0' keeps the original PDF version, null means the stamper keeps its work
                    // in memory, and true selects append mode. The seal is therefore an
                    // incremental update, and earlier signatures keep covering their own byte
                    // ranges.
                    pdfStamper = PdfStamper.CreateSignature(pdfReader, stamp_paper, '\0', null, true);

                    sap = pdfStamper.SignatureAppearance;
                    sap.Reason = "";
                    sap.Location = "";
                    // DESCRIPTION is only an interim value; the mode becomes GRAPHIC once the
                    // picture is set, so the final appearance is the picture alone.
                    sap.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.DESCRIPTION;
                    image = iTextSharp.text.Image.GetInstance(imgpath);
                    // GetPageSizeWithRotation swaps width and height for pages rotated by 90 or
                    // 270 degrees, so the placement works in the page as it is viewed.
                    pageSize = pdfReader.GetPageSizeWithRotation(page);
                    page_width = pageSize.Width;
                    page_height = pageSize.Height;
                    // An x below 1 (other than -1) is read as a fraction of the page measured from
                    // the top-left corner, and y is flipped because PDF space grows upward.
                    // Example: a 595 x 842 page, x 0.5, y 0.2, a 200 x 200 picture and sealScale
                    // 0.75 give x 297.5 and y 842 - 168.4 - 150 = 523.6.
                    if (x < 1 && x != -1)
                    {
                        x = page_width * x;
                        y = page_height * y;
                        y = page_height - y - image.Height * sealScale;
                    }
                    else
                    {
                        // Otherwise x and y are points from the top-left. An x of -1 becomes 300
                        // points left of the right edge; a y of -1 sets the seal 100 points above
                        // the lower edge, with no flip.
                        if (x == -1)
                        {
                            x = page_width - 300;
                        }
                        if (y == -1)
                        {
                            y = 100;
                        }
                        else
                        {
                            y = page_height - y - image.Height * sealScale;
                        }
                    }
                    // Shifting by half the scaled size puts the requested point at the seal's
                    // centre. In the example x becomes 222.5 and y 598.6, so the seal spans 222.5
                    // to 372.5 across and 598.6 to 748.6 up, centred 168.4 points below the top.
                    x -= image.Width * sealScale / 2;
                    y += image.Height * sealScale / 2;
                   
                    // Adds the page box's lower-left corner, so a page whose box does not start at
                    // (0, 0) still gets the seal inside its visible area.
                    x += pageSize.Left;
                    y += pageSize.Bottom;
                    
                // The field is the picture scaled by sealScale. GetNewSigName returns a field name
                // not yet used in the document, so repeated seals on one file get separate fields.
                sap.SetVisibleSignature(new iTextSharp.text.Rectangle(x, y, x + image.Width * sealScale, y + image.Height * sealScale), page, sap.GetNewSigName());
               
                sap.SignatureGraphic = image;
                sap.SignatureRenderingMode = iTextSharp.text.pdf.UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;
                // Records the local clock time as the signing time in the signature dictionary.
                sap.SignDate = DateTime.Now;
                // The inner handler logs and rethrows. The finally block then closes the stamper
                // and the stream, each in its own try, so a failure closing one does not skip the
                // other.
                try
                {
                try
                {
                    // Failures from SignDetached are logged and rethrown, so the outer catch
                    // deletes the temporary file and returns the error.
                    MakeSignature.SignDetached(sap, pks, chain, null, null, null, 0, iTextSharp.text.pdf.security.CryptoStandard.Cms);
                    Globals.logger.Error("文件临时签署成功");

                }
                catch (Exception ex)
                {
                    Globals.logger.Error(ex.ToString());
                    throw;
                }
                }
                finally
                {
                    try
                {
                    pdfStamper.Close();
                }
                catch (Exception ex)
                {
                    Globals.logger.Error("关闭pdfStamper"+ ex.ToString());
                }
                    try
                    {
                        stamp_paper.Close();
                    }
                    catch (Exception ex)
                    {
                        Globals.logger.Error("关闭signedPdf"+ex.ToString());
                    }
                }

                // Reached only when signing succeeded and both closes were attempted; ChangeFile
                // receives the finished temp file and the source path.
                UTCEnDe.ChangeFile(tempFileName, sourcefile);
                    Globals.logger.Error("替换文件成功了");
            }
            catch (CryptographicException ce)
            {
                // Cryptographic failures, such as one raised while signing with the key, are
                // logged and mapped to a Return through HandleException.
                Globals.logger.Error("签名:"+ce.ToString());
                return HandleException(ce, r);
            }
            catch (Exception ex)
            {
               
                    // Any other failure closes the stream and deletes the temp file. If the delete
                    // throws, that exception's Return is returned instead of the original one.
                    Globals.logger.Error("其他异常:"+ex.ToString());
                    stamp_paper.Close();
                try
                {
                    File.Delete(tempFileName);
                }
                catch (Exception e)
                {
                    return HandleException(e, r);
                }

                return HandleException(ex, r);
            }
            finally
            {
                // Runs on every exit from the try: logs out of the slot, releases the library and
                // sets sealScale to 0.75f.
                privedor.Service.LogOutFromSlot();
                service.DisposeLibrary();
                    sealScale = 0.75f;
                }
            try
            {

                // The cast requires a CSP-backed RSA key. Any other key type throws here, and that
                // is only logged, as signing has already finished.
                RSACryptoServiceProvider cspParam = (RSACryptoServiceProvider)cert.PrivateKey;
                if (cspParam != null)
                {
                    cspParam.Clear();
                }
            }
            catch (Exception e)
            {
                Globals.logger.Error(e.ToString());
            }


            // The plain string "200" marks success; failures return a serialized Return or the
            // login reply.
            return "200";
        }




        /// <summary>
        /// 证书生成的盖章方法
        /// </summary>
        /// <param name="pdfReader">未操作的原fileobj</param>
        /// <param name="sourcefile">源pdf路径</param>
        /// <param name="certBytes">证书对象</param>
        /// <param name="imgpath">印章图片路径（.jpg|.png）</param>
        /// <param name="page">页码</param>
        /// <param name="x">横坐标（page）</param>
        /// <param name="y">纵坐标（page）</param>
        /// <param name="pfxPwd">pfx证书密码</param>
        /// <returns></returns>
        public string SignWithCert(PdfReader pdfReader, String sourcefile, Byte[] certBytes, String imgpath, int page, float x, float y,string pfxPwd)
        {
            // Follows the PIN overload's flow, but the key comes from PFX bytes. No token login,
            // logout or sealScale reset happens, so the seal size follows whatever sealScale holds
            // at the time.
            X509Certificate2 cert = null;
            Return r = new Return();
            // Same argument rules as the PIN overload, with certBytes in place of cert.
            if (pdfReader == null || sourcefile == null || sourcefile.Equals("") || certBytes == null||  imgpath == null || imgpath.Equals("")  || page <= 0)
            {
                r = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                return JsonConvert.SerializeObject(r);  //参数输入为空；
            }
            try
            {
                imgpath = UTCEnDe.transportPic(imgpath);
               
            }
            catch (Exception e)
            {
                return HandleException(e, r);
            }
            String tempFileName = "";

            Org.BouncyCastle.X509.X509CertificateParser cp = null;

            Org.BouncyCastle.X509.X509Certificate[] chain = null;

            IExternalSignature pks = null;

            FileStream stamp_paper = null;


            PdfSignatureAppearance sap = null;

            iTextSharp.text.Image image = null;

            iTextSharp.text.Rectangle pageSize = null;

            float page_width = 0f, page_height = 0f;

            tempFileName = Path.GetTempFileName();

            //开始签名 加盖印章
            new privedor.Service();
            // Loading PKCS#12 bytes with a wrong password or malformed data throws
            // CryptographicException, which the first catch maps through HandleException before
            // any signing starts.
            try
            {
                //证书加载pfx证书时的密码
                cert = new X509Certificate2(certBytes, pfxPwd);
                cp = new Org.BouncyCastle.X509.X509CertificateParser();

                // As in the PIN overload, the embedded chain is only the signer certificate.
                chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(cert.RawData) };

                stamp_paper = new FileStream(tempFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                pks = new X509Certificate2Signature(cert, "SHA-256");
                PdfStamper pdfStamper = PdfStamper.CreateSignature(pdfReader, stamp_paper, '\0', null, true);

                sap = pdfStamper.SignatureAppearance;
                sap.Reason = "";
                sap.Location = "";
                sap.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.DESCRIPTION;
                image = iTextSharp.text.Image.GetInstance(imgpath);
                pageSize = pdfReader.GetPageSizeWithRotation(page);
                page_width = pageSize.Width;
                page_height = pageSize.Height;
                // Placement uses the same rules as the PIN overload: fractions below 1 or points
                // from the top-left, -1 for defaults, then centred on the requested point.
                if (x < 1 && x != -1)
                {
                    x = page_width * x;
                    y = page_height * y;
                    y = page_height - y - image.Height * sealScale;
                }
                else
                {
                    if (x == -1)
                    {
                        x = page_width - 300;
                    }
                    if (y == -1)
                    {
                        y = 100;
                    }
                    else
                    {
                        y = page_height - y - image.Height * sealScale;
                    }
                }
                x -= image.Width * sealScale / 2;
                y += image.Height * sealScale / 2;

                x += pageSize.Left;
                y += pageSize.Bottom;
                sap.SetVisibleSignature(new iTextSharp.text.Rectangle(x, y, x + image.Width * sealScale, y + image.Height * sealScale), page, sap.GetNewSigName());
                sap.SignatureGraphic = image;
                sap.SignatureRenderingMode = iTextSharp.text.pdf.UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;
                sap.SignDate = DateTime.Now;
                // No CRL, OCSP or timestamp data are embedded, and an estimated size of 0 lets
                // iText choose the space reserved for the signature.
                MakeSignature.SignDetached(sap, pks, chain, null, null, null, 0, iTextSharp.text.pdf.security.CryptoStandard.Cms);

                UTCEnDe.ChangeFile(tempFileName, sourcefile);
                pdfStamper.Close();
            }
            catch (CryptographicException ce)
            {
                return HandleException(ce, r);
            }
            catch (Exception ex)
            {
                // A non-cryptographic failure closes the stream and deletes the temp file; a
                // failing delete replaces the original error in the result.
                stamp_paper.Close();
                try
                {
                    File.Delete(tempFileName);
                }
                catch (Exception e)
                {
                    return HandleException(e, r);
                }
                return HandleException(ex, r);
            }
            try
            {
                // Uses the same key release as the PIN overload; any failure here is only logged,
                // and the method still reports "200".
                RSACryptoServiceProvider cspParam = (RSACryptoServiceProvider)cert.PrivateKey;
                if (cspParam != null)
                {
                    cspParam.Clear();
                }
            }
            catch (Exception e)
            {
                Globals.logger.Error(e.ToString());
            }
            return "200";
        }



        /// <summary>
        /// 通过p7文件生成有边框印章
        /// </summary>
        /// <param name="pdfReader"></param>
        /// <param name="sourcefile"></param>
        /// <param name="cert"></param>
        /// <param name="imgpath"></param>
        /// <param name="page"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public string DoPdfStdSealByKeyLSizeSeal(PdfReader pdfReader, String sourcefile, X509Certificate2 cert, String imgpath, int page, float x, float y)
        {
          
            // Signs like the certificate overload of SignWithCert but without a PIN login, and
            // sizes the field from the unscaled picture rather than from sealScale.
            Return r = new Return();

            // A null reader or certificate, an empty path, or a page below 1 returns the
            // E0x05000001 Return.
            if (pdfReader == null|| sourcefile == null || sourcefile.Equals("") || cert == null || imgpath == null||imgpath.Equals("")  || page <= 0)
            {
                r = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                return JsonConvert.SerializeObject(r);  //参数输入为空；
            }

            try
            {
                imgpath = UTCEnDe.transportPic(imgpath);
            }
            catch (Exception e)
            {
                
                return HandleException(e, r);
            }
            String tempFileName = "";

            Org.BouncyCastle.X509.X509CertificateParser cp = null;

            Org.BouncyCastle.X509.X509Certificate[] chain = null;

            IExternalSignature pks = null;

            FileStream stamp_paper = null;


            PdfSignatureAppearance sap = null;

            iTextSharp.text.Image image = null;

            iTextSharp.text.Rectangle pageSize = null;

            float page_width = 0f, page_height = 0f;

            tempFileName = Path.GetTempFileName();

            try
            {



                cp = new Org.BouncyCastle.X509.X509CertificateParser();

                // The chain holds only the signer certificate.
                chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(cert.RawData) };

                stamp_paper = new FileStream(tempFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                pks = new X509Certificate2Signature(cert, "SHA-256");
                PdfStamper pdfStamper = PdfStamper.CreateSignature(pdfReader, stamp_paper, '\0', null, true);

                sap = pdfStamper.SignatureAppearance;
                sap.Reason = "";
                sap.Location = "";
                sap.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.DESCRIPTION;
                image = iTextSharp.text.Image.GetInstance(imgpath);
                pageSize = pdfReader.GetPageSizeWithRotation(page);
                page_width = pageSize.Width;
                page_height = pageSize.Height;
                // Same placement rules as SignWithCert. x and y end as the lower-left corner of a
                // sealScale-sized box centred on the requested point.
                if (x < 1 && x != -1)
                {
                    x = page_width * x;
                    y = page_height * y;
                    y = page_height - y - image.Height * sealScale;
                }
                else
                {
                    if (x == -1)
                    {
                        x = page_width - 300;
                    }
                    if (y == -1)
                    {
                        y = 100;
                    }
                    else
                    {
                        y = page_height - y - image.Height * sealScale;
                    }
                }
                x -= image.Width * sealScale / 2;
                y += image.Height * sealScale / 2;

                x += pageSize.Left;
                y += pageSize.Bottom;
                // The field starts a tenth of the picture's size inside that corner and spans 80
                // percent of it. Example: a 200 x 200 picture gives (x + 20, y + 20) to (x + 180,
                // y + 180), 160 points square whatever sealScale is; sealScale only moves the
                // corner.
                sap.SetVisibleSignature(new iTextSharp.text.Rectangle(x + image.Width * 1 / 10, y + image.Height * 1 / 10, x + image.Width * 1 / 10 + image.Width * 80 / 100, y + image.Height * 1 / 10 + image.Height * 80 / 100), page, sap.GetNewSigName());
                sap.SignatureGraphic = image;
                sap.SignatureRenderingMode = iTextSharp.text.pdf.UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;
                sap.SignDate = DateTime.Now;
                // Writes the detached CMS signature into the reserved space, with no revocation or
                // timestamp data.
                MakeSignature.SignDetached(sap, pks, chain, null, null, null, 0, iTextSharp.text.pdf.security.CryptoStandard.Cms);


                // The temp file is passed to ChangeFile as soon as SignDetached returns.
                UTCEnDe.ChangeFile(tempFileName, sourcefile);
                pdfStamper.Close();
            }
            catch (CryptographicException ce)
            {
                return HandleException(ce, r);
            }
            catch (Exception ex)
            {


                // something went wrong
                stamp_paper.Close();
                // A failing delete returns that error's Return in place of the original failure.
                try
                {
                    File.Delete(tempFileName);
                }
                catch (Exception e)
                {
                    return HandleException(e, r);
                }
                return HandleException(ex, r);
            }
            finally
            {
                // Resets the locals on every exit, including returns from the catch blocks; it
                // closes and releases nothing itself.
                tempFileName = "";

                cp = null;

                chain = null;

                pks = null;

                stamp_paper = null;


                sap = null;

                image = null;

                pageSize = null;

                page_width = 0f; page_height = 0f;

            }
            try
            {
                // Runs only after a successful signing. Errors while releasing the key are logged,
                // and "200" is still returned.
                RSACryptoServiceProvider cspParam = (RSACryptoServiceProvider)cert.PrivateKey;
                if (cspParam != null)
                {
                    cspParam.Clear();
                }
            }
            catch (Exception e)
            {
                Globals.logger.Error(e.ToString());
            }
            return "200";
        }

        /// <summary>
        /// 重写方法，画印章内容
        /// </summary>
        /// <param name="pdfReader"></param>
        /// <param name="sourcefile"></param>
        /// <param name="cert"></param>
        /// <param name="imgpath"></param>
        /// <param name="page"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public string DoPdfStdSealByKeyDrawCNAndTimeStr(PdfReader pdfReader, String sourcefile, X509Certificate2 cert, String imgpath, int page, float x, float y)
        {
            // This method checks no arguments, and this call sits outside the try, so a null
            // reader, path or certificate, or a failing transportPic, throws straight to the
            // caller.
            imgpath = UTCEnDe.transportPic(imgpath);        
            String tempFileName = "";

            Org.BouncyCastle.X509.X509CertificateParser cp = null;

            Org.BouncyCastle.X509.X509Certificate[] chain = null;

            IExternalSignature pks = null;

            FileStream stamp_paper = null;


            PdfSignatureAppearance sap = null;

            iTextSharp.text.Image image = null;

            iTextSharp.text.Rectangle pageSize = null;

            float page_width = 0f, page_height = 0f;

            // The method returns "200" on success. Failures are rethrown after cleanup; only a
            // failing temp-file delete returns a message string.
            String qqq = "200";

            RSACryptoServiceProvider pubkey=null;

            try
            {
                tempFileName = Path.GetTempFileName();

                cp = new Org.BouncyCastle.X509.X509CertificateParser();

                chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(cert.RawData) };

                stamp_paper = new FileStream(tempFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
                // A failure while building the signer reaches the outer catch, which closes the
                // stream and deletes the temp file before rethrowing.
                try
                {
                    try
                    { 
                        pks = new X509Certificate2Signature(cert, "SHA-256");

                    }
                    catch (CryptographicException cem)
                    {
                        throw cem;
                    }

                }
                catch (Exception em)
                {

                    throw em;

                }
                PdfStamper pdfStamper = PdfStamper.CreateSignature(pdfReader, stamp_paper, '\0', null, true);



                sap = pdfStamper.SignatureAppearance;
                sap.Reason = "";
                sap.Location = "";
                sap.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.DESCRIPTION;


                // imageOriginal is only passed to AndStrToPic. The picture placed in the field is
                // the one read back from tempFileNameStr.
                iTextSharp.text.Image imageOriginal = iTextSharp.text.Image.GetInstance(imgpath);

                String tempFileNameOut = Path.GetTempFileName();
                // Overwrite must be true because GetTempFileName has already created the
                // destination as an empty file.
                File.Copy(imgpath, tempFileNameOut, true);

                String tempFileNameStr = Path.GetTempFileName();


                // Opening with FileMode.Create and closing at once leaves tempFileNameStr as an
                // existing empty file for AndStrToPic to write.
                FileStream tempFileStream = new FileStream(tempFileNameStr, FileMode.Create);

                tempFileStream.Close();


                // Takes the certificate, the loaded picture, the copy and the output path, the
                // same parameter shape as mergenPicAndStr below. The file read back on the next
                // line is what it wrote.
                UTCEnDe.AndStrToPic(cert, imageOriginal, tempFileNameOut, tempFileNameStr);

                image = iTextSharp.text.Image.GetInstance(tempFileNameStr);
                pageSize = pdfReader.GetPageSizeWithRotation(page);
                page_width = pageSize.Width;
                page_height = pageSize.Height;

                // Same placement rules as the other signing methods, using the composed picture's
                // size with sealScale.
                if (x < 1 && x != -1)
                {
                    x = page_width * x;
                    y = page_height * y;

                    y = page_height - y - image.Height * sealScale;

                }
                else
                {
                    if (x == -1)
                    {
                        x = page_width - 300;
                    }
                    if (y == -1)
                    {
                        y = 100;
                    }
                    else
                    {
                        y = page_height - y - image.Height * sealScale; 
                    }

                }
                x -= image.Width * sealScale / 2;
                y += image.Height * sealScale / 2;

                x += pageSize.Left;
                y += pageSize.Bottom;

               
                // The field uses the composed picture's unscaled size, running from 1/40 to 95/100
                // of its width and height past the centred corner. Example: a 200 x 240 picture
                // gives (x + 5, y + 6) to (x + 190, y + 228).
                sap.SetVisibleSignature(new iTextSharp.text.Rectangle(x + image.Width * 1 / 40, y + image.Height * 1 / 40, x  + image.Width * 95 / 100, y + image.Height * 95 / 100), page, sap.GetNewSigName());
                sap.SignatureGraphic = image;
                sap.SignatureRenderingMode = iTextSharp.text.pdf.UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;
                sap.SignDate = DateTime.Now;
                MakeSignature.SignDetached(sap, pks, chain, null, null, null, 0, iTextSharp.text.pdf.security.CryptoStandard.Cms);

                UTCEnDe.ChangeFile(tempFileName, sourcefile);
                pdfStamper.Close();
                
            }
            catch (Exception ex)
            {               
                // Closes the stream and deletes the main temp file, then rethrows the original
                // exception.
                stamp_paper.Close();              
                try
                {
                    File.Delete(tempFileName);
                }
                catch (Exception e)
                {              
                    return e.Message + "||" + e.Source + "||" + e.StackTrace;
                }
             
                qqq = ex.Message + "||" + ex.Source + "||" + ex.StackTrace; 

                throw ex;
            }
            finally
            {
                tempFileName = "";

                cp = null;

                chain = null;

                pks = null;

                stamp_paper = null;


                sap = null;

                image = null;

                pageSize = null;

                page_width = 0f; page_height = 0f;

            }
            // Releases the key container when the certificate's key is a CSP-backed RSA key.
            pubkey = (RSACryptoServiceProvider)cert.PrivateKey;
            if (pubkey != null)
            {
                pubkey.Clear();
            }

            return qqq;
        }



        /// <summary>
        /// 生成带证书名称和日期的印章图片
        /// </summary> 
        /// <param name="cert"></param>
        /// <param name="imageOr"></param>
        /// <param name="CopySinPic"></param>
        /// <param name="sTempFileNameOut"></param>
        private void mergenPicAndStr(X509Certificate2 cert, iTextSharp.text.Image imageOr, String CopySinPic, String sTempFileNameOut)
        {
            //组合时间和人名字符串
            Bitmap bt = null;

            // strCN stays empty when the subject has no CN part, and the drawn text then begins
            // with just the line break.
            String strCN = "";
            try
            {

                // Splits the subject on commas and each part on '=', taking the first part whose
                // key is CN. Example: "CN=Alpha, O=Beta" gives "Alpha"; a CN value that itself
                // contains a comma keeps only the text before it.
                String[] parameters = cert.SubjectName.Name.Trim().Split(',');
                foreach (var item in parameters)
                {
                    String[] parameters22 = item.Split('=');
                    if (parameters22[0].Trim().Equals("CN"))
                    {
                        strCN = parameters22[1];
                        break;
                    }
                }


                // The empty temp file created here is later overwritten by the saved bitmap.
                String tempFileNameStr = Path.GetTempFileName();


                FileStream tempFileStream = new FileStream(tempFileNameStr, FileMode.Create);

                tempFileStream.Close();


                // The text strip is as wide as the seal picture and a quarter of its height, in
                // 32-bit ARGB so that unpainted pixels stay transparent. Example: a 200 x 240
                // picture gives a 200 x 60 strip.
                bt = new Bitmap(Convert.ToInt32(imageOr.Width), Convert.ToInt32(imageOr.Height / 4), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(bt))
                {
                    System.Drawing.Font font = new System.Drawing.Font("Calibri", 9f);

                    StringFormat format = new StringFormat();
                    format.LineAlignment = StringAlignment.Center;
                    format.Alignment = StringAlignment.Center;

                    // (W/2, H/8) is the centre of a strip H/4 high, so with both alignments set to
                    // centre the two lines sit in the middle; in the example the point is (100,
                    // 30).
                    PointF pt = new PointF(imageOr.Width / 2f, imageOr.Height / 8f);


                    // ToShortDateString follows the current culture, so the date format depends on
                    // the machine's settings.
                    String strTime = DateTime.Now.ToShortDateString().ToString();


                    // Draws the name and the date on two lines in black 9-point Calibri.
                    g.DrawString(strCN + "\n" + strTime, font, Brushes.Black, pt, format);

                    g.Flush();
                }
                // The bitmap is saved to the temp path and disposed before stitching, so the file
                // is complete when StitchImages reads it.
                bt.Save(tempFileNameStr);
                bt.Dispose();



                UTCEnDe utcedtemp = new UTCEnDe();

                List<String> files = new List<string>();

                files.Add(CopySinPic);
                files.Add(tempFileNameStr);


                // StitchImages gets the seal copy first and the text strip second, with
                // "Vertically", and writes the combined picture to sTempFileNameOut.
                utcedtemp.StitchImages(files, "Vertically", sTempFileNameOut);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        /// <summary>
        /// 无密码盖章
        /// </summary>
        /// <param name="sourcefile">待盖章文件pdf原路径</param>
        /// <param name="cert">证书</param>
        /// <param name="imgdata">图片印章（.jpg|.png）</param>
        /// <param name="page">盖章页数</param>
        /// <param name="x">横向位置</param>
        /// <param name="y">纵向坐标</param>
        /// <returns></returns>
        public string SignWithCert(String sourcefile, X509Certificate2 cert, Byte[] imgdata, int page, float x, float y)
        {         
            // Signs from picture bytes instead of a path and opens its own PdfReader on
            // sourcefile. There are no argument checks and no token login; failures come back as
            // message, source and stack trace joined by "||".
            String result = "200";
            String fileNameTemp = sourcefile;
            String tempFileName = Path.GetTempFileName();
            FileStream fs2 = null;
            try
            {
                Org.BouncyCastle.X509.X509CertificateParser cp = new Org.BouncyCastle.X509.X509CertificateParser();

                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(cert.RawData) };
                // FileMode.Create truncates the empty temp file; opened this way, other handles
                // may only read it while the stream is open.
                fs2 = new FileStream(tempFileName, FileMode.Create);

                IExternalSignature pks = new X509Certificate2Signature(cert, "SHA-256");

                // The reader is opened on sourcefile, the same path later passed to ChangeFile as
                // the target.
                PdfReader reader = new PdfReader(fileNameTemp);

                PdfSignatureAppearance sap = PdfStamper.CreateSignature(reader, fs2, '\0', null, true).SignatureAppearance;
                sap.Reason = "";
                sap.Location = "";
                sap.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.DESCRIPTION;
              

                // Image.GetInstance on a byte array detects the picture format from the bytes
                // themselves.
                iTextSharp.text.Image image = iTextSharp.text.Image.GetInstance(imgdata);
                iTextSharp.text.Rectangle pageSize = reader.GetPageSizeWithRotation(page);
                float page_width = pageSize.Width;
                float page_height = pageSize.Height;
                // Same placement rules as the other overloads, centring a sealScale-sized seal on
                // the requested point.
                if (x < 1 && x != -1)
                {
                    x = page_width * x;
                    y = page_height * y;
                    y = page_height - y - image.Height * sealScale;
                }
                else
                {
                    if (x == -1)
                    {
                        x = page_width - 300;
                    }
                    if (y == -1)
                    {
                        y = 100;
                    }
                    else
                    {
                        y = page_height - y - image.Height * sealScale;
                    }
                }
                x -= image.Width * sealScale / 2;
                y += image.Height * sealScale / 2;

                x += pageSize.Left;
                y += pageSize.Bottom;
                sap.SetVisibleSignature(new iTextSharp.text.Rectangle(x, y, x + image.Width * sealScale, y + image.Height * sealScale), page, sap.GetNewSigName());
                sap.SignatureGraphic = image;
                sap.SignatureRenderingMode = iTextSharp.text.pdf.UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;

                // The signing time is not set in this overload, so the appearance's own sign date
                // is used.
                MakeSignature.SignDetached(sap, pks, chain, null, null, null, 0, iTextSharp.text.pdf.security.CryptoStandard.Cms);


                UTCEnDe.ChangeFile(tempFileName, fileNameTemp);
                
            }
            catch (Exception ex)
            {
                // Closes the stream, deletes the temp file and records the error text. An
                // exception raised inside these steps is not caught and reaches the caller.
                fs2.Close();
                File.Delete(tempFileName);
                result = ex.Message + "||" + ex.Source + "||" + ex.StackTrace;
            }


            // This follows the catch without returning, so the key release runs after both
            // successful and failed signing.
            RSACryptoServiceProvider cspParam = (RSACryptoServiceProvider)cert.PrivateKey;
            if (cspParam != null)
            {
                cspParam.Clear();
            }
            
           
            return result;
        }




        /// <summary>
        /// 取消印章
        /// </summary>
        /// <param name="filepath">pdf文件路径</param>
        /// <param name="sealname">印章名称</param>
        /// <returns></returns>
        public string RemoveSealDetails(string filepath, string sealname)
        {
        

            // Clears a signature field only when its signing time (/M) equals the newest in the
            // file, so only the latest seal can be removed. Returns "200" when cleared, "301" when
            // ClearSignatureField reports failure, "300" when the seal is not the latest, or a
            // "||"-joined message on error.
            String result = "";
 

            String tempFileName = Path.GetTempFileName();
            PdfReader reader = null;
            FileStream fs2 = null;

            try
            {

                // Opens the file by path; the reader, stamper and stream here belong to this
                // method and are closed by it.
                reader = new PdfReader(filepath);

                fs2 = new FileStream(tempFileName, FileMode.Create);


                // Append mode writes the cleared field as an incremental update on top of the
                // existing revisions.
                PdfStamper pdfSigner = new PdfStamper(reader, fs2, '\0', true);


                AcroFields fields = pdfSigner.AcroFields;
                List<string> names = new List<string>(fields.GetSignatureNames());


                DateTime dtDoc;
                dtDoc = new System.DateTime();
                // iCount only marks whether the first signature has been seen; it never goes above
                // 1.
                int iCount = 0;
                DateTime item;
                foreach (var name in names)
                {
                    // /M holds a PDF date string: "D:", the digits of the date and time, then a
                    // time-zone part.
                    var strDate = fields.GetSignatureDictionary(name).GetAsString(PdfName.M).ToString();
                    // Takes the text between ':' and '+' and inserts '-', '-', ' ', ':' and ':' at
                    // positions 4, 7, FILEIDLEN, 13 and 16 for Convert.ToDateTime. The time-zone
                    // offset is dropped, so times are compared as written.
                    DateTime dtItem = Convert.ToDateTime(UTConvert.MidStrEx(strDate, ":", "+").Insert(4, "-").Insert(7, "-").Insert(FILEIDLEN, " ").Insert(13, ":").Insert(16, ":"));

                    if (iCount == 0)
                    {
                        dtDoc = dtItem;
                        iCount++;
                    }
                    else
                    {
                        // Keeps the latest time; an equal time leaves dtDoc unchanged.
                        if (dtItem.CompareTo(dtDoc) > 0)
                            dtDoc = dtItem;
                    } 
                }

                // Applies the same parsing to the requested seal's signing time.
                var dtstr2 = fields.GetSignatureDictionary(sealname).GetAsString(PdfName.M).ToString();


                item = Convert.ToDateTime(UTConvert.MidStrEx(dtstr2, ":", "+").Insert(4, "-").Insert(7, "-").Insert(FILEIDLEN, " ").Insert(13, ":").Insert(16, ":"));
               


                // Exact equality with the newest time decides. If two seals share that time to the
                // second, either one passes this check.
                if (item.CompareTo(dtDoc) == 0)
                {
                    if (fields.ClearSignatureField(sealname))
                    {
                        // After a successful clear, removes the XFA form and passes the field's
                        // merged, widget and value dictionaries to ClearSignatureDictionary, then
                        // sets deleteseal to "1".
                        pdfSigner.AcroFields.RemoveXfa();
                        AcroFields.Item field = fields.GetFieldItem(sealname);

                        ClearSignatureDictionary(field.GetMerged(0));
                        ClearSignatureDictionary(field.GetWidget(0));
                        ClearSignatureDictionary(field.GetValue(0));

                        result = "200";
                        deleteseal = "1";
                    }
                    else
                    {
                        result = "301";
                    }
                    // CloseStream = true makes closing the stamper also close fs2. The stamper is
                    // closed before the reader, and the later fs2.Close has no further effect on
                    // an already closed stream.
                    pdfSigner.Writer.CloseStream = true;
                    pdfSigner.Close();
                    reader.Close();
                    fs2.Close();

                    // The temp file goes to ChangeFile whenever the seal was the latest, even when
                    // the clear reported "301".
                    UTCEnDe.ChangeFile(tempFileName, filepath);

                 
                }
                else
                {
                    pdfSigner.Close();
                    reader.Close();
                    fs2.Close();

                    // Not the latest: the output is discarded and the original file is left as it
                    // was.
                    result = "300";  //不是最后一个印章
                    File.Delete(tempFileName);

                }
            }
            catch (Exception ex)
            {
                // Errors, including an unparsable signing time, record the message, close the
                // stream and reader if they were opened, and delete the temp file.
                result = ex.Message + "||" + ex.Source + "||" + ex.StackTrace;
                if (fs2 != null) fs2.Close();
                if (reader != null) reader.Close();

                File.Delete(tempFileName);

            }


            return result;
        }



        /// <summary>
        /// 按照已打开文件删除印章
        /// </summary>
        /// <param name="pdfReader">打开的文件</param>
        /// <param name="filepath">印章</param>
        /// <param name="sealname">印章</param>
        /// <returns></returns>
        public string RemoveSealDetails(PdfReader pdfReader,string filepath, string sealname)
        {


            // Works on a reader the caller opened and closes it on every path, so the caller must
            // not use it afterwards. Whether the seal is the latest is decided by
            // CheckSealNameIsLast on filepath, not by the date scan of the path overload.
            String result = "";


            String tempFileName = Path.GetTempFileName();
            FileStream fs2 = null;
            try
            {
                 // FileShare.ReadWrite lets other handles open the temp file while the stamper
                 // writes to it.
                 fs2 = new FileStream(tempFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);


                // Append mode, as in the path overload, so the clear is written as an incremental
                // update.
                PdfStamper pdfSigner = new PdfStamper(pdfReader, fs2, '\0', true);


                AcroFields fields = pdfSigner.AcroFields;

                Boolean res = CheckSealNameIsLast( filepath,  sealname);

                // Writes the check result to the console rather than to Globals.logger.
                Console.WriteLine("是否是最新章---"+ res);

                if (res)
                {
                    // Unlike the path overload, only ClearSignatureField runs here; XFA and the
                    // field's dictionaries are left as the clear leaves them.
                    if (fields.ClearSignatureField(sealname))
                    {
                        // 因为我这种是证书类型的签章所以 下面另一个印章的取消也是这种 如果是文本印章类型那RemoveField而不是ClearSignatureField 
                        result = "200";
                        deleteseal = "1";
                    }
                    else
                    {
                        result = "301";
                    }
                    // Closes the stamper before the reader and the stream, and only then hands the
                    // temp file to ChangeFile.
                    pdfSigner.Close();
                    pdfReader.Close();
                    fs2.Close();

                    UTCEnDe.ChangeFile(tempFileName, filepath);


                }
                else
                {
                    pdfSigner.Close();
                    pdfReader.Close();
                    fs2.Close();

                    // Not the latest: the source file is not replaced.
                    result = "300";  //不是最后一个印章

                }

            }
            catch (Exception ex)
            {
                pdfReader.Close();
                fs2.Close();
                try
                {
                    // A failing delete returns that error's text in place of the original failure.
                    File.Delete(tempFileName);
                }
                catch (Exception e)
                {
                    return e.Message + "||" + e.Source + "||" + e.StackTrace;
                }
                result = ex.Message + "||" + ex.Source + "||" + ex.StackTrace;

              

            }

            // Returns "200", "301", "300" or the "||"-joined error text set above.
            return result;

        }
    }

}
