/*
 * Puts a visible image seal and a detached digital signature into a PDF, in several variants: a
 * given certificate, a certificate found by DN plus a PIN login, the token's signer certificate
 * with a returned PdfReader, a Base64 seal image with optional scaling, and a per-page sliced
 * image through UTCSignDetachedQifeng. Each variant follows the same order: check inputs, prepare
 * the image file, get the certificate, log in with the PIN where needed, open a signature stamper
 * in append mode over a temp file or memory stream, place the visible field, sign, then hand the
 * output to ChangeFile or WriteFile. The methods share the instance field sealScale, which they
 * reset around each call, and the static Service slot session, which every finally block logs out.
 * Results are Return objects serialized to JSON, except for the PdfReader overload, which throws
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using iTextSharp.text.pdf;
using iTextSharp.text;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.X509;
using iTextSharp.text.pdf.security;
using System.IO;
using System.Security.Cryptography;
using Pridevio.Utils;
using privedor;
using Pridevio.Entities;
using System.Collections;
using ZalneLio.Utils;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
using UTCEnDe = TorbeRio.PRIDEVIOEnDe;

namespace ZalneLio
{
    /// <summary>PDF类</summary>
    public partial class AdobeSeal
    {
        /// <summary>
        /// 根据证书签章，签批数据为空，
        /// 适用于PDF+证书签章
        /// </summary> 
        /// <param name="pdfReader">PDF文件</param>
        /// <param name="sealPath">印章图片路径（需绝对路径，仅支持.jpg 和 .gif 图片格式）</param>
        /// <returns>0：成功；其他：失败</returns>
        public string DoPdfStdSealByKeyAllPage(PdfReader pdfReader, string sourcefile, X509Certificate2 certyu, string sealPath, string reason, string location, float x, float y)
        {
            // sealScale is instance state read elsewhere while the image is sized, so each call
            // starts it from sealScaleInit and the finally block puts it back.
            sealScale = sealScaleInit;
            Return re = new Return();
            // 源文件
            string sourceFile = sourcefile;
            // 临时文件,结束前需删除
            string tempFile = Path.GetTempFileName();
            // Declared before the try so the catch block can close the stream before deleting the
            // temp file.
            FileStream fout = null;

            X509Certificate2 _x509Certificate = null;
            #region 入参校验  
            // Only the source path and seal path are required here; a null or empty value for
            // either is logged and returned as error E0x05000001 without touching any file.
            if (null == sourcefile || null == sealPath || sourcefile.Equals("") || sealPath.Equals(""))
            {
                re = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(re));
                return Newtonsoft.Json.JsonConvert.SerializeObject(re);
            }
            // transportPic runs only when the seal path names an existing file; otherwise sealPath
            // reaches Image.GetInstance unchanged, and a bad path fails inside the signing block.
            if (File.Exists(sealPath))  //传输印章图片
            {
                try
                {
                    sealPath = UTCEnDe.transportPic(sealPath);
                }
                catch (Exception ex)
                {
                    return HandleException(ex, re);
                }
            }
            #endregion

            #region 获取证书
            Service utc;
            try
            {
                // The certificate comes from the caller, so this overload does no store lookup and
                // no PIN login.
                _x509Certificate = certyu;
                if (null == _x509Certificate)
                {
                    re = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000003));
                    Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(re));
                    return Newtonsoft.Json.JsonConvert.SerializeObject(re);
                }
                Globals.logger.Info("证书获取成功：" + _x509Certificate.ToString());
            }
            catch (Exception ex)
            {
                // The log entry gets the full ex.ToString() with its stack trace, then Message is
                // cut to ex.Message, so the JSON the caller receives holds only the short text.
                re.Code = "0x03000000";
                re.Message = ex.ToString();
                re.Result = null;
                Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(re));

                re.Message = ex.Message;
                return Newtonsoft.Json.JsonConvert.SerializeObject(re);
            }
            #endregion

            #region 盖印章主体
            // Created after the certificate checks, so the early returns above never reach the
            // finally block that disposes it.
            utc = new Service();
            try
            {
                // 用户证书
                X509CertificateParser paser = new X509CertificateParser();
                // 为当前用户生成证书链; 用于添加到pdr
                X509Certificate[] chain = new X509Certificate[] { paser.ReadCertificate(_x509Certificate.RawData) };

                // Path.GetTempFileName already created an empty file; FileMode.Create truncates it
                // and opens it for the signed output.
                fout = new FileStream(tempFile, FileMode.Create);
                // The signature object signs with the certificate's private key using SHA-256; the
                // chain below carries the same certificate in BouncyCastle form for embedding in
                // the signature.
                IExternalSignature signature = new X509Certificate2Signature(_x509Certificate, "SHA-256");
                // '\0' keeps the reader's PDF version, the null temp file keeps the pending
                // signature in memory, and true selects append mode, matching the parameters of
                // CreateSignatureKW below.
                UTCPdfSignatureAppearance utcPdfSignatureAppearance
                 = UTCPdfStamper.CreateSignature(pdfReader, fout, '\0', null, true).SignatureAppearance;
                utcPdfSignatureAppearance.Reason = reason;
                utcPdfSignatureAppearance.Location = location;
                // DESCRIPTION is replaced by GRAPHIC a few lines down; GRAPHIC is the mode in
                // force when UTCSignDetached runs, so the appearance draws the seal image.
                utcPdfSignatureAppearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.DESCRIPTION;
                Image png = Image.GetInstance(sealPath);
                // This overload sizes the rectangle from the last page's size; SetPageRectangle
                // turns x, y, this size and the image into the field rectangle.
                Rectangle pageSize = pdfReader.GetPageSize(pdfReader.NumberOfPages);
                // The field goes on page NumberOfPages, the last page, under a new unused field
                // name; for a 5-page file it lands on page 5.
                utcPdfSignatureAppearance.SetVisibleSignature(
                    SetPageRectangle(x, y, pageSize, png, true),
                    pdfReader.NumberOfPages, utcPdfSignatureAppearance.GetNewSigName());
                utcPdfSignatureAppearance.SignatureGraphic = png;
                utcPdfSignatureAppearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;

                // The empty final string is the PIN argument; this path signs through the external
                // signature object, so no PIN is passed.
                UTCPdfSignatureAppearance.UTCSignDetached(utcPdfSignatureAppearance, signature, chain, null, null, null, 0, pdfReader, png, x, y, "");

                // Success is reported only if ChangeFile returns without throwing; any exception
                // jumps to the catch and removes the temp file.
                UTCEnDe.ChangeFile(tempFile, sourceFile);

                re.Code = "0";
                re.Message = null;
                re.Result = "success";
                Globals.logger.Info(Newtonsoft.Json.JsonConvert.SerializeObject(re));
            }
            catch (Exception ex)
            {
                try
                {
                    // The open FileStream still holds the temp file, and File.Delete would fail
                    // while it does, so the stream is closed first.
                    if (fout != null)
                    {
                        fout.Close();
                        File.Delete(tempFile);
                    }
                    else
                    {
                        File.Delete(tempFile);
                    }
                }
                catch (Exception ex1)
                {
                    // If deleting the temp file itself fails, that error is the one returned and
                    // the original exception is not reported.
                    return HandleException(ex1, re);
                }
                return HandleException(ex, re);
            }
            finally
            {
                // Runs on success, on failure and on every return inside the try, ending the token
                // session and releasing the Service library.
                Service.LogOutFromSlot();
                utc.DisposeLibrary();
                sealScale = sealScaleInit;
            }
            #endregion

            try
            {
                // Clears the private key provider after signing; a failed cast or Clear is only
                // logged and does not change the success result built above.
                RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)_x509Certificate.PrivateKey;
                if (rsa != null)
                {
                    rsa.Clear();
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex.ToString());
            }

            return Newtonsoft.Json.JsonConvert.SerializeObject(re);
        }

        /// <summary>
        /// 根据证书、盖章，适用于doc==》pdf==》签章
        /// </summary>
        /// <param name="reason">签章理由</param>
        /// <param name="location">签章地点</param>
        /// <returns></returns>
        public string DoPdfStdSealByKeyAllPage(PdfReader pdfReader, string sourcefile, string cerDn, string sealPath, string keyPin, string reason, string location, float x, float y)
        {
            sealScale = sealScaleInit;
            Return re = new Return();
            // 源文件
            string sourceFile = sourcefile;
            // 临时文件,结束前需删除
            string tempFile = Path.GetTempFileName();
            FileStream fout = null;
            X509Certificate2 _x509Certificate = null;

            #region 入参校验  
            // Unlike the certificate overload, keyPin is required here as well; any of the three
            // missing or empty gives E0x05000001.
            if (null == sourcefile || null == sealPath || null == keyPin || sourcefile.Equals("") || sealPath.Equals("") || keyPin.Equals(""))
            {
                re = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(re));
                return Newtonsoft.Json.JsonConvert.SerializeObject(re);
            }
            if (File.Exists(sealPath))  //传输印章图片
            {
                try
                {
                    sealPath = UTCEnDe.transportPic(sealPath);
                }
                catch (Exception ex)
                {
                    return HandleException(ex, re);
                }
            }
            #endregion

            #region 获取证书
            Service utc;
            try
            {
                // The certificate is looked up by its DN; the false argument is passed through to
                // GetSignerCertByDN unchanged.
                _x509Certificate = Service.GetSignerCertByDN(cerDn, false);
                if (null == _x509Certificate)
                {
                    re = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000003));
                    Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(re));
                    return Newtonsoft.Json.JsonConvert.SerializeObject(re);
                }
                Globals.logger.Info("证书获取成功：" + _x509Certificate.ToString());
            }
            catch (Exception ex)
            {
                re.Code = "0x03000000";
                re.Message = ex.ToString();
                re.Result = null;
                Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(re));

                re.Message = ex.Message;
                return Newtonsoft.Json.JsonConvert.SerializeObject(re);
            }
            #endregion
            utc = new Service();
            try
            {
                #region 判断是否需要登陆
                // The PIN login has to succeed before the private key is used for signing; any
                // return other than "0" stops the method.
                string strReturn = utc.loginAndRemeberPin(keyPin);
                if (!strReturn.Equals("0"))
                {
                    try
                    {
                        re.Code = "0x03000000";
                        re.Message = "登录失败" + strReturn;
                        re.Result = null;
                        Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(re));
                    }
                    catch
                    {
                    }
                    // Returns the login result string itself rather than the serialized Return
                    // object; the finally block still logs out and disposes utc.
                    return strReturn;
                }
                #endregion
                // 用户证书;
                X509CertificateParser paser = new X509CertificateParser();
                // 为当前用户生成证书链; 用于添加到pdr
                X509Certificate[] chain = new X509Certificate[] { paser.ReadCertificate(_x509Certificate.RawData) };

                fout = new FileStream(tempFile, FileMode.Create);

                IExternalSignature signature = new X509Certificate2Signature(_x509Certificate, "SHA-256");
                UTCPdfSignatureAppearance utcPdfSignatureAppearance
                 = UTCPdfStamper.CreateSignature(pdfReader, fout, '\0', null, true).SignatureAppearance;
                utcPdfSignatureAppearance.Reason = reason;
                utcPdfSignatureAppearance.Location = location;
                utcPdfSignatureAppearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.DESCRIPTION;
                Image png = Image.GetInstance(sealPath);
                // This overload sizes the rectangle from page 1 while placing the field on the
                // last page, so the two sizes matter only when the pages differ.
                Rectangle pageSize = pdfReader.GetPageSize(1);
                utcPdfSignatureAppearance.SetVisibleSignature(
                    SetPageRectangle(x, y, pageSize, png, true),
                    pdfReader.NumberOfPages, utcPdfSignatureAppearance.GetNewSigName());
                utcPdfSignatureAppearance.SignatureGraphic = png;
                utcPdfSignatureAppearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;

                UTCPdfSignatureAppearance.UTCSignDetached(utcPdfSignatureAppearance, signature, chain, null, null, null, 0, pdfReader, png, x, y, "");

                // Reached only after UTCSignDetached returns, so ChangeFile never sees a partly
                // signed temp file.
                UTCEnDe.ChangeFile(tempFile, sourceFile);

                re.Code = "0";
                re.Message = null;
                re.Result = "success";
                Globals.logger.Info(Newtonsoft.Json.JsonConvert.SerializeObject(re));
            }
            catch (Exception ex)
            {
                try
                {
                    if (fout != null)
                    {
                        fout.Close();
                        File.Delete(tempFile);
                    }
                    else
                    {
                        File.Delete(tempFile);
                    }
                }
                catch (Exception ex1)
                {
                    return HandleException(ex1, re);
                }
                return HandleException(ex, re);
            }
            finally
            {
                Service.LogOutFromSlot();
                utc.DisposeLibrary();
                sealScale = sealScaleInit;
            }

            try
            {
                RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)_x509Certificate.PrivateKey;
                if (rsa != null)
                {
                    rsa.Clear();
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex.ToString());
            }

            return Newtonsoft.Json.JsonConvert.SerializeObject(re);
        }

          /// <summary>
          /// Signs with the token's current signer certificate, with no PIN and no JSON result:
          /// errors are thrown, and on success the caller receives a new PdfReader over the signed
          /// temp file.
          /// </summary>
          public PdfReader DoPdfStdSealByKeyAllPage(PdfReader pdfReader,  string sealPath, string reason, string location, float x, float y)
        {
            sealScale = sealScaleInit;
            Globals.logger.Error("sealPath:" + sealPath);
            // 临时文件,结束前需删除
            string tempFile = Path.GetTempFileName();
            FileStream fout = null;
            X509Certificate2 _x509Certificate = null;
            #region 入参校验
            try
            {
                // sealPath is passed as both arguments, so DecryptSealInfoFile reads from and
                // writes to the same path before transportPic uses it.
                DecryptSealInfoFile(sealPath, sealPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }

            try
            {
                // Here transportPic always runs, with no File.Exists check, and its result
                // replaces sealPath.
                sealPath = UTCEnDe.transportPic(sealPath);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Checks the value returned by transportPic; a null result is turned into an exception
            // before any PDF work starts.
            if (null == sealPath)
            {
                throw new Exception("缺少参数或参数格式错误");
            }
            #endregion

            #region 盖印章主体
            try
            {
                // GetSignerCert takes no DN, so the certificate is whatever the Service layer
                // returns as the current signer.
                _x509Certificate = Service.GetSignerCert();
                // 用户证书
                X509CertificateParser paser = new X509CertificateParser();
                // 为当前用户生成证书链; 用于添加到pdr
                X509Certificate[] chain = new X509Certificate[] { paser.ReadCertificate(_x509Certificate.RawData) };

                // OpenOrCreate opens the empty file that GetTempFileName made; nothing here
                // truncates it, which is harmless because it starts empty.
                fout = new FileStream(tempFile, FileMode.OpenOrCreate);

                IExternalSignature signature = new X509Certificate2Signature(_x509Certificate, "SHA-256");
                UTCPdfSignatureAppearance utcPdfSignatureAppearance
                 = UTCPdfStamper.CreateSignature(pdfReader, fout, '\0', null, true).SignatureAppearance;
                utcPdfSignatureAppearance.Reason = reason;
                utcPdfSignatureAppearance.Location = location;
                utcPdfSignatureAppearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.DESCRIPTION;
                Image png = Image.GetInstance(sealPath);
                Rectangle pageSize = pdfReader.GetPageSize(1);
                utcPdfSignatureAppearance.SetVisibleSignature(
                    SetPageRectangle(x, y, pageSize, png, true),
                    pdfReader.NumberOfPages, utcPdfSignatureAppearance.GetNewSigName());
                utcPdfSignatureAppearance.SignatureGraphic = png;
                utcPdfSignatureAppearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;
                UTCPdfSignatureAppearance.UTCSignDetached(utcPdfSignatureAppearance, signature, chain, null, null, null, 0, pdfReader, png, x, y, "");
            }
            catch (Exception ex)
            {
                try
                {
                    if (fout != null)
                    {
                        fout.Close();
                        File.Delete(tempFile);//删除文件
                    }
                    else
                    {
                        File.Delete(tempFile);
                    }
                }
                catch (Exception ex1)
                {
                    throw ex1;
                }
                throw ex;
            }
            finally
            {
                // Only the slot logout runs here; this overload creates no Service instance, so
                // there is no DisposeLibrary call.
                Service.LogOutFromSlot();
            }
            #endregion

            try
            {
                RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)_x509Certificate.PrivateKey;
                if (rsa != null)
                {
                    rsa.Clear();
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex.ToString());
                // Unlike the string overloads, a failure while clearing the key is rethrown, so
                // the caller gets an exception even though the PDF was signed.
                throw ex;
            }
            // Sets sealScale to the fixed value 0.75 rather than sealScaleInit before returning.
            sealScale = 0.75f;
            // The temp file is not deleted here because the returned reader reads from it.
            return new PdfReader(tempFile);//返回pdf对象
        }
        /// <summary>
        ///  pdf格式签章，重载带权百分例算法
        /// </summary>
        /// <param name="sourcefile"></param>
        /// <param name="sealBase64"></param>
        /// <param name="keyPin"></param>
        /// <param name="cert"></param>
        /// <param name="reason"></param>
        /// <param name="location"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="percent"></param>
        /// <returns></returns>
        public string DoPdfStdSealByKeyAllPageBase64(string sourcefile, string sealBase64, string keyPin, X509Certificate2 cert, string reason, string location, float x, float y,float percent=1.0f)
        {
            Return re = new Return();
            try
            {
                // Scales at or below 0.1 are rejected, so 0.1 gives E0x05000001 while 0.11 is
                // accepted.
                if(percent <= 0.1f)
                {
                    return UReturn.ErrJsonResult(CODECLA.E0x05000001, null);
                }
                // Multiplies the current scale for this one call; if sealScale holds 0.75 and
                // percent is 0.5, the signing call sees 0.375.
                sealScale *= percent;
                // With eight arguments C# picks the overload that has no optional parameter, so
                // this calls the plain Base64 overload below, not this method again.
                return DoPdfStdSealByKeyAllPageBase64(sourcefile, sealBase64, keyPin, cert, reason, location, x, y);
            }
            catch (Exception ex)
            {
                return HandleException(ex, re);
            }
            finally 
            {
                // Runs after the inner call returns or throws, setting the scale to the fixed 0.75
                // so the multiplied value never carries over to a later call.
                sealScale =0.75f;
            }
        }

        /// <summary>
        /// pdf格式签章
        /// </summary>
        /// <param name="sourcefile"></param>
        /// <param name="sealBase64"></param>
        /// <param name="keyPin"></param>
        /// <param name="cert"></param>
        /// <param name="reason"></param>
        /// <param name="location"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public string DoPdfStdSealByKeyAllPageBase64(string sourcefile, string sealBase64, string keyPin, X509Certificate2 cert, string reason, string location, float x, float y)
        {
            Return re = new Return();
            string ReVal = "";
            // 源文件
            string sourceFile = sourcefile;
            // 临时文件,结束前需删除
            string tempFile = Path.GetTempFileName();
            #region 入参校验  
            // sourcefile and sealBase64 must be non-empty; keyPin may be empty here, and then no
            // login is attempted.
            if (string.IsNullOrEmpty(sourcefile) || string.IsNullOrEmpty(sealBase64))
            {
                ReVal = UReturn.ErrJsonResult(CODECLA.E0x05000001,null);
                Globals.logger.Error(ReVal);
                return ReVal;
            }
            // A null certificate is rejected before any temp image is written.
            if (cert == null)
            {
                ReVal = UReturn.ErrJsonResult(CODECLA.E0x05000003, null);
                Globals.logger.Error(ReVal);
                return ReVal;
            }
            // The Base64 seal is decoded into its own temp file because Image.GetInstance and
            // transportPic both work from a path.
            string picFile = Path.GetTempFileName();
            try
            {
                UTCEnDe.Base64StringToImage(sealBase64, picFile);
                // bTransportPic is instance state; when set, picFile is replaced by the path
                // transportPic returns, and that path is the one deleted in the finally block.
                if (bTransportPic)
                {
                    picFile = UTCEnDe.transportPic(picFile);
                }
            }
            catch (Exception ex)
            {
                return HandleException(ex, re);
            }
            #endregion

            Service utc = null;
            bool isSmCert = false;
            try
            {
                // The SM2 test decides both whether the PIN is checked here and which signing
                // branch runs below.
                isSmCert = CertUtils.AreSM2Cert(cert, sigCertAlg);
                // The PIN is checked only when it is non-empty, the certificate is not SM2 and the
                // PIN differs from PINCODE; for SM2 the PIN goes to UTCSignDetached instead, and
                // utc stays null when no login happens.
                if (!string.IsNullOrEmpty(keyPin) && (!isSmCert) && (!keyPin.Equals(PINCODE)))
                {/*进行口令校验*/
                    utc = new Service();
                    string strReturn = utc.loginAndRemeberPin(keyPin);
                    if (!strReturn.Equals("0"))
                    {
                        Globals.logger.Error(strReturn);
                        return strReturn;
                    }
                }

                // 用户证书;
                X509CertificateParser paser = new X509CertificateParser();
                // 为当前用户生成证书链; 用于添加到pdr
                X509Certificate[] chain = new X509Certificate[] { paser.ReadCertificate(cert.RawData) };

                // The nested using blocks dispose the stamper first, then the reader, then the
                // stream, so the signed temp file is complete and closed before ChangeFile reads
                // it.
                using (FileStream fout = new FileStream(tempFile, FileMode.Create))
                {
                    using (PdfReader pdfReader = new PdfReader(sourceFile))
                    {
                        using (UTCPdfStamper UTCPdfStamper = UTCPdfStamper.CreateSignature(pdfReader, fout, '\0', null, true))
                        {
                            UTCPdfSignatureAppearance utcPdfSignatureAppearance = UTCPdfStamper.SignatureAppearance;
                            utcPdfSignatureAppearance.Reason = reason;
                            utcPdfSignatureAppearance.Location = location;
                            utcPdfSignatureAppearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.DESCRIPTION;
                            Image png = Image.GetInstance(picFile);
                            // Uses page 1's size with its rotation applied, so for a rotated first
                            // page the width and height are swapped before SetPageRectangle sees
                            // them.
                            Rectangle pageSize = pdfReader.GetPageSizeWithRotation(1);

                            utcPdfSignatureAppearance.SetVisibleSignature(
                                SetPageRectangle(x, y, pageSize, png, true),pdfReader.NumberOfPages, utcPdfSignatureAppearance.GetNewSigName());
                            utcPdfSignatureAppearance.SignatureGraphic = png;

                            utcPdfSignatureAppearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;

                            // SM2 certificates sign with sigCertAlg and SM3 and pass no external
                            // signature object; the PIN is handed to UTCSignDetached for that
                            // path.
                            if (isSmCert)
                            {
                                //sm
                                CertUtils.CheckCertUsage(cert);
                                utcPdfSignatureAppearance.SignAlg = sigCertAlg;
                                utcPdfSignatureAppearance.HashAlg = "SM3";
                                UTCPdfSignatureAppearance.UTCSignDetached(utcPdfSignatureAppearance, null, chain, null, null, null, 0, pdfReader, png, x, y, keyPin);
                            }
                            else
                            {
                                //sha256
                                IExternalSignature signature = new X509Certificate2Signature(cert, "SHA-256");
                                // The RSA branch signs with SHA-256 through the external signature
                                // object and passes an empty PIN.
                                UTCPdfSignatureAppearance.UTCSignDetached(utcPdfSignatureAppearance, signature, chain, null, null, null, 0, pdfReader, png, x, y, "");
                            }
                        }
                    }
                }
                // Runs after every using block has closed, so the source file is not held open by
                // the reader it was read with.
                UTCEnDe.ChangeFile(tempFile, sourceFile);

                re.Code = "0";
                re.Message = null;
                re.Result = "success";
            }
            catch (Exception ex)
            {
                Globals.logger.Error("A:" + ex.ToString());
                return  HandleException(ex,re);
            }
            finally
            {
                // utc is null unless the PIN login branch ran, hence the null check before
                // DisposeLibrary.
                Service.LogOutFromSlot();
                if (utc != null)
                    utc.DisposeLibrary();
                // Both temp files are removed on every exit, and a failed delete is ignored so it
                // cannot replace the method's result.
                try
                {
                    File.Delete(tempFile);
                }
                catch
                {
                }
                try
                {
                    File.Delete(picFile);
                }
                catch
                {
                }
            }
            return JsonUtil.Serialize(re);
        }
        /* 用自定义的六层模式实现在同一页上多次签章 */
        public string DoPdfStdSealByKeyQifengBase64(string sourcefile, string sealBase64, string keyPin, X509Certificate2 cert, string reason, string location, float y)
        {
            Return re = new Return();
            // 源文件
            string sourceFile = sourcefile;
            byte[] pdfBytes = null;
            // Decided by the type string from GetCertType; only the exact value "SM2" takes the SM
            // path.
            bool isSmCert = CertUtils.GetCertType(cert).Equals("SM2");
            #region 入参校验  
            // This variant requires the PIN even for SM2 certificates, and checks everything in
            // one test, always giving E0x05000001.
            if (string.IsNullOrEmpty(sourcefile) || string.IsNullOrEmpty(sealBase64) ||  string.IsNullOrEmpty(keyPin) || cert == null)
            {
                re = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(re));
                return Newtonsoft.Json.JsonConvert.SerializeObject(re);

            }
            #endregion
            //进行口令校验
            Service utc = new Service();
            try
            {
                // A PIN equal to PINCODE skips the login; any other PIN must log in with "0" as
                // the result or the method returns that result string.
                if (!keyPin.Equals(PINCODE))
                {
                    string strReturn = utc.loginAndRemeberPin(keyPin);
                    if (!strReturn.Equals("0"))
                    {
                        try
                        {
                            re.Code = "0x03000000";
                            re.Message = "登录失败" + strReturn;
                            re.Result = null;
                            Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(re));
                        }
                        catch
                        {
                        }
                        return strReturn;
                    }
                }
            

            // 用户证书;
            X509CertificateParser paser = new X509CertificateParser();
            // 为当前用户生成证书链; 用于添加到pdr
            X509Certificate[] chain = new X509Certificate[] { paser.ReadCertificate(cert.RawData) };

            // The signed PDF is built in memory and written only once signing has finished, so no
            // temp file is needed.
            using (var fout = new MemoryStream())
            {
                // Stays null for SM2 certificates, which sign inside UTCSignDetachedQifeng with
                // the PIN instead.
                IExternalSignature signature = null;
                if (!isSmCert)
                {
                    signature = new X509Certificate2Signature(cert, "SHA-256");
                }
                using (PdfReader pdfReader = new PdfReader(sourceFile))
                {
                    using (UTCPdfStamper UTCPdfStamper = UTCPdfStamper.CreateSignature(pdfReader, fout, '\0', null, true))
                    {
                        UTCPdfSignatureAppearance utcPdfSignatureAppearance = UTCPdfStamper.SignatureAppearance;
                        utcPdfSignatureAppearance.Reason = reason;
                        utcPdfSignatureAppearance.Location = location;

                        // PicSlice takes the decoded seal bytes and the page count and returns a
                        // list keyed by int that UTCSignDetachedQifeng uses together with y; no x
                        // position is given in this variant.
                        SortedList<int, string> sealsList = UTCFn.PicSlice(Convert.FromBase64String(sealBase64), pdfReader.NumberOfPages);

                        utcPdfSignatureAppearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;

                        // Both branches pass CryptoStandard.Cms; only the SM2 branch adds keyPin
                        // and omits the signature object.
                        if (!isSmCert)
                            UTCPdfSignatureAppearance.UTCSignDetachedQifeng(utcPdfSignatureAppearance, signature, chain, null, null, null, 0, CryptoStandard.Cms, null, pdfReader, sealsList, y);
                        else
                            UTCPdfSignatureAppearance.UTCSignDetachedQifeng(utcPdfSignatureAppearance, null, chain, null, null, null, 0, CryptoStandard.Cms, null, pdfReader, sealsList, y, keyPin);
                    }
                }
                // Read after the stamper and reader are disposed, so the bytes include everything
                // the stamper wrote on close.
                pdfBytes = fout.ToArray();
            }
            // The source file is overwritten only after signing has succeeded; an exception
            // earlier leaves it untouched.
            UTCFn.WriteFile(pdfBytes, sourceFile);

            re.Code = "0";
            re.Message = null;
            re.Result = "success";
            Globals.logger.Info(Newtonsoft.Json.JsonConvert.SerializeObject(re));
        }
            catch (Exception ex)
            {
                Globals.logger.Error("A:" + ex.ToString());
                return HandleException(ex, re);
            }
            finally
            {
                Service.LogOutFromSlot();
                // utc is created before the try in this variant, so it is disposed on every exit,
                // even when the login was skipped.
                utc.DisposeLibrary();
            }
            return Newtonsoft.Json.JsonConvert.SerializeObject(re);
           }

        #region BCK
        /// <summary>
        /// Builds a PdfStamper for signing and sets the instance field utcappearance, which is also
        /// handed back through appearanceW, so the field and the out value refer to the same
        /// appearance object.
        /// </summary>
        internal iTextSharp.text.pdf.PdfStamper CreateSignatureKW(PdfReader reader, Stream os, char pdfVersion, string tempFile, bool append,out UTCPdfSignatureAppearance appearanceW)
        {
            PdfStamper stamper;
            // With no temp file the incremental output is collected in a ByteBuffer kept as
            // Sigout; with a temp file it is written there instead.
            if (tempFile == null)
            {
                ByteBuffer baos = new ByteBuffer();
                stamper = new PdfStamper(reader, baos, pdfVersion, append);
                utcappearance = new UTCPdfSignatureAppearance(stamper);
                utcappearance.Sigout = baos;
            }
            else
            {
                // A directory path cannot hold the output, so a fresh temp file is made in that
                // case and used as the file path.
                if (Directory.Exists(tempFile) == true)
                {
                    tempFile = Path.GetTempFileName();
                }
                FileStream fout = new FileStream(tempFile, FileMode.Create, FileAccess.Write);
                stamper = new PdfStamper(reader, fout, pdfVersion, append);
                utcappearance = new UTCPdfSignatureAppearance(stamper);
                utcappearance.SetTempFile(tempFile);
            }
            // Originalout is the caller's stream, the final destination once the signature is
            // filled in, separate from the buffer or temp file written above.
            utcappearance.Originalout = os;
            utcappearance.SetStamper(stamper);
            PdfDictionary catalog = reader.Catalog;
            // The AcroForm entry may be an indirect reference, so it is resolved against the
            // catalog before use; a PDF with no form leaves acroForm null.
            PdfDictionary acroForm = (PdfDictionary)PdfReader.GetPdfObject(catalog.Get(PdfName.Acroform), catalog);
            if (acroForm != null)
            {
                // NeedAppearances asks a viewer to rebuild field appearances; removing it keeps
                // the signature appearance as the stamper writes it.
                acroForm.Remove(PdfName.Needappearances);
            }
            appearanceW = utcappearance;
            return stamper;
        }
        #endregion
    }
}
