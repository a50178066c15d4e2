/*
 * Stamps a visible seal image onto a PDF page and signs it with a detached CMS signature through
 * iTextSharp, using a certificate from a hardware token (by DN, or over PKCS#11 for SM2) or from a
 * PFX given as a path, as Base64 or fetched from a server; two further methods build and read back
 * signed web seal data. Each PDF path validates arguments, checks files, prepares the image, gets
 * the certificate, converts x and y to a page rectangle, signs into a temp file and passes it with
 * the source path to UTCEnDe.ChangeFile. Results are mostly serialized Return objects with Code
 * "0" on success. Seal size comes from the instance field sealScale.
 */
using System;
using System.IO;
using System.Collections;
using System.Security.Cryptography.X509Certificates;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using iTextSharp.text.pdf.security;
using privedor;
using UTCCrypt;
using ZalneLio.Utils;
using Gif.Components;
using Pridevio.Entities;

using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;
using Org.BouncyCastle.Asn1;
using System.Text;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Utilities.Collections;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.Utilities.IO;
using Org.BouncyCastle.X509.Store;
using Org.BouncyCastle.Security.Certificates;
using IX = System.Drawing.Imaging;
using UTCEnDe = TorbeRio.PRIDEVIOEnDe;

namespace ZalneLio
{
    public partial class AdobeSeal
    {
        /// <summary>
        /// Seals a PDF with a token certificate selected by DN, logging in with pinCode before
        /// signing and logging out in the finally block. An x below 1, other than -1, makes both x
        /// and y fractions of the page measured from the top-left. Otherwise both are points from
        /// the top-left, and -1 picks a default. This method does not assign sealScale, so it uses
        /// whatever value the instance currently holds.
        /// </summary>
        public string DoPdfStdSealByKeyAtPos(String sourcefile, String pinCode,String dnName, String sealPath,
                            int page, float x, float y)
        {
            
            // The PIN is masked in the log line; the other arguments are written as given.
            Globals.logger.Error("sourcefile:" + sourcefile + "||pinCode:***" + "||dnName:" + dnName + "||sealPath：" + sealPath +
                            "||page:" + page.ToString()+"x:"+x.ToString()+"y:"+y.ToString());
            //返回结果

            Return returnValue = new Return();

           

            //检查传入参数
            if (sourcefile == null || pinCode == null || dnName == null || sealPath == null || 
                page <= 0 || sourcefile.Equals("") || pinCode.Equals("") ||dnName.Equals("") ||sealPath.Equals("")) 
            {
                // A null or empty string argument, or a page below 1, fails at once with the
                // parameter error code before any file is touched.
                returnValue = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                return JsonConvert.SerializeObject(returnValue);
            }

            //检查pdf
            if (!sourcefile.EndsWith("pdf") && !sourcefile.EndsWith("PDF"))
            {
                // The extension test is case-sensitive and accepts only two spellings, so "a.pdf"
                // and "a.PDF" pass but "a.Pdf" gets this code.
                returnValue = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000007));
                Globals.logger.Error(returnValue);
                return JsonConvert.SerializeObject(returnValue);
            }

            try
            {
                // FileInfo throws for a malformed path, which goes to HandleException; a
                // well-formed path that is simply absent gets the file-not-found code instead.
                var fileInfo = new FileInfo(sourcefile);
                if (!fileInfo.Exists)
                {
                    returnValue = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000010));  
                    Globals.logger.Error(returnValue);
                    return JsonConvert.SerializeObject(returnValue);

                }
            }
            catch (Exception e)
            {
                Globals.logger.Error(e.ToString());
                return HandleException(e, returnValue);
            }
            try
            {

                FileInfo fileInfo1 = new FileInfo(sealPath);
                if (!fileInfo1.Exists)
                {
                    returnValue = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000012));  
                    Globals.logger.Error(returnValue);
                    return JsonConvert.SerializeObject(returnValue);

                }


            }
            catch (Exception e)
            {

                Globals.logger.Error(e.ToString());
                // If building FileInfo for the seal path throws, the error is only logged and
                // processing continues; a path ending in "png" has ".png" rewritten to ".PNG",
                // e.g. "seal.png" becomes "seal.PNG".
                if (sealPath.EndsWith("png"))
                {
                    sealPath = sealPath.Replace(".png", ".PNG");
                }
            }

            //判断是不是签章信息文件
            try
            {
                // Called with the same path as both arguments; any exception from it ends the call
                // through HandleException.
                DecryptSealInfoFile(sealPath, sealPath);
            }
            catch (Exception e)   
            {
                return HandleException(e, returnValue);
            }

            //判断图片真实性，转换真实native图片
            if (File.Exists(sealPath))
            {
                try
                {
                    // transportPic returns a path that replaces sealPath, so every later read of
                    // the seal image uses the returned file.
                    sealPath = UTCEnDe.transportPic(sealPath);
                }
                catch (Exception e)
                {
                    return HandleException(e, returnValue);
                }
            }




            //获取证书
            X509Certificate2 certificate2 = null;

            try
            {
                
                // GetSignerCertByDN is called statically, before any PIN login; a null result maps
                // to the certificate-missing code.
                certificate2 = Service.GetSignerCertByDN(dnName, false);
                
                if (certificate2 == null)
                {
                    returnValue = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000003)); 
                    Globals.logger.Error(JsonConvert.SerializeObject(returnValue));
                    return JsonConvert.SerializeObject(returnValue);
                }
                Globals.logger.Info("证书获取成功：" + certificate2.ToString());

            }
            catch (Exception e)
            {
                // The full exception text is logged first, then Message is cut down to e.Message
                // so the caller gets only the short text.
                returnValue.Code = "0x03000000";
                returnValue.Message = e.ToString();
                returnValue.Result = null;
                Globals.logger.Error(JsonConvert.SerializeObject(returnValue));
                returnValue.Message = e.Message;
                return JsonConvert.SerializeObject(returnValue);
            }

            //获得路径
            String src = sourcefile;
            // GetTempFileName creates an empty file in the user's temp folder; FileMode.Create
            // below overwrites it with the signed output.
            String dest = Path.GetTempFileName();
            //!!!!!此处和流式签名不一样，不能写工程根目录的临时文件


            FileStream os = null;
            Service u = new Service();
            try
            {
                //前置：登陆pin
                String loginReturn = u.loginAndRemeberPin(pinCode);
                // A login result other than "0" goes back to the caller as that raw string, not
                // wrapped in Return; the Return built here is only logged, and the finally block
                // still logs out and disposes the library.
                if (!loginReturn.Equals("0"))
                {
                    try
                    {
                        returnValue.Code = "0x03000000";
                        returnValue.Message = "登录失败"+loginReturn;
                        returnValue.Result = null;
                        Globals.logger.Error(JsonConvert.SerializeObject(returnValue));
                       
                    }
                    catch
                    {

                    }
                    return loginReturn;
                }

                //证书转换成证书链
                X509CertificateParser p = new X509CertificateParser();
                // The chain holds only the signer certificate, parsed from its DER bytes into a
                // BouncyCastle certificate; no intermediates are added.
                Org.BouncyCastle.X509.X509Certificate[] chain = { p.ReadCertificate(certificate2.RawData) };

                //生成签名文件
                os = new FileStream(dest, FileMode.Create);

                //PdfStamper
                IExternalSignature externalSignature = new X509Certificate2Signature(certificate2, "SHA-256");
                PdfReader reader = new PdfReader(src);
                // Append mode, the last argument true, adds the signature as an incremental
                // update, so earlier revisions and signatures in the PDF are kept; '\0' keeps the
                // source PDF version.
                PdfSignatureAppearance appearance =
                    PdfStamper.CreateSignature(reader, os, '\0', null, true).SignatureAppearance;

                //签章属性-基础设置
                appearance.Reason = "";
                appearance.Location = "";
                // DESCRIPTION is set first and then replaced by GRAPHIC once SignatureGraphic is
                // assigned below, so the final appearance shows only the seal image.
                appearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.DESCRIPTION;

                Image signature_tupian = Image.GetInstance(sealPath);

                // The page size honours rotation, so for a page rotated 90 degrees the width and
                // height are swapped relative to the unrotated box.
                Rectangle rectangle = reader.GetPageSizeWithRotation(page);
                float pageWidth = rectangle.Width, pageHeight = rectangle.Height;

                //*************此处修改原点坐标占百分比***********************

                //百分比，原点左上角--------0为0坐标，1为最大可能边界
                if (x < 1 && x != -1)
                {
                    // Percent mode, top-left origin. Example on a 595 x 842 page with a 100 x 100
                    // image and sealScale 1: x=0.5 and y=0.2 give x=297.5 and y=168.4, then
                    // y=842-168.4-100=573.6 in PDF's bottom-left system. The branch is chosen by x
                    // alone, so y is read as a fraction whenever x is.
                    x = pageWidth * x;  //*sealscale
                    y = pageHeight * y;
                    y = pageHeight - y - signature_tupian.Height * sealScale;

                }
                else//绝对距离
                {
                    //x为-1则盖章放置右边逼格
                    if (x == -1)
                    {
                        // An x of -1 puts the seal reference 300 points left of the right edge,
                        // e.g. 295 on a 595-wide page.
                        x = pageWidth - 300;
                    }
                    //Y为-1则放置Y下方100
                    if (y == -1)
                    {
                        // A y of -1 is used as is, 100 points up from the bottom, without the
                        // top-to-bottom flip applied to other absolute y values.
                        y = 100;
                    }
                    else//1-428
                    {
                        // An absolute y is measured down from the top; e.g. y=100 on an 842-high
                        // page with a 100-high image gives 842-100-100=642.
                        y = pageHeight - y - signature_tupian.Height * sealScale;
                    }


                }

                //调整位点，位点应该为中心点
                x = x - signature_tupian.Width * sealScale / 2;  //*sealscale
                // Shifts left by half the scaled width and up by half the scaled height.
                // Continuing the percent example, x=297.5-50=247.5 and y=573.6+50=623.6, which
                // become the lower-left corner of the seal rectangle.
                y = y + signature_tupian.Height * sealScale / 2; //*sealscale

                //旋转需要的偏移量，此处因为还原无法还原本文档偏移值，分离出来，在前一个方法中偏移
                x = x + rectangle.Left;
                // Adding the page box origin keeps the rectangle right for pages whose box does
                // not start at 0,0; with a zero origin the example rectangle runs from 247.5,623.6
                // to 347.5,723.6.
                y = y + rectangle.Bottom;

                //设置图片显示位置 和 可见性的坐标位置 需要统一
                appearance.SetVisibleSignature(
                    new Rectangle(x, y, x + signature_tupian.Width * sealScale, y + signature_tupian.Height * sealScale), 
                    page,  
                    appearance.GetNewSigName());

                appearance.SignatureGraphic = signature_tupian;
                appearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;

                //Do动作即签名 PdfSigner.Sign()
                MakeSignature.SignDetached(appearance, externalSignature, chain, null,
                    null, null, 0, CryptoStandard.Cms);


                //文件替换
                UTCEnDe.ChangeFile(dest, src);


                // Success is reported only after ChangeFile returns; any failure in signing or in
                // ChangeFile goes to the catch below instead.
                returnValue.Code = "0";
                returnValue.Message = null;
                returnValue.Result = "success";
                Globals.logger.Info(JsonConvert.SerializeObject(returnValue));
            }
            catch (Exception e)
            {
                // Cleanup closes the output stream before deleting dest, because on Windows an
                // open FileStream blocks deletion. If the cleanup itself throws, that exception is
                // reported instead of the signing error.
                try
                {
                    if (os != null)
                    {
                        os.Close();
                        File.Delete(dest);
                    }
                    else
                    {
                        File.Delete(dest);
                    }
                }
                catch (Exception ee)
                {
                    return HandleException(ee, returnValue);
                }
                return HandleException(e, returnValue);
                 
            }
            finally
            {
                //登出pin
                Service.LogOutFromSlot();
                // Logout and library disposal run on every exit from the try, including the
                // login-failure return and the error returns from the catch.
                u.DisposeLibrary();
            }


            return JsonConvert.SerializeObject(returnValue);
        }

        /// <summary>
        /// Follows the same flow as DoPdfStdSealByKeyAtPos but needs no DN. The certificate is read
        /// through PKCS#11, and signing goes through UTCMakeSignature.SignDetachedSM2, which
        /// receives the PIN. Placement is left to SetPageRectangle.
        /// </summary>
        public string DoPdfStdSealByKeyAtPosSM2(String sourcefile, String pinCode,  String sealPath,
           int page, float x, float y)
        {

            Globals.logger.Error("sourcefile:" + sourcefile + "||pinCode:***" + "||||sealPath：" + sealPath +
                            "||page:" + page.ToString() + "x:" + x.ToString() + "y:" + y.ToString());
            //返回结果

            Return returnValue = new Return();


            //检查传入参数
            if (sourcefile == null || pinCode == null  || sealPath == null ||
                page <= 0 || sourcefile.Equals("") || pinCode.Equals("")  || sealPath.Equals(""))
            {
                // Unlike the DN variant, no dnName is required, because the certificate comes from
                // the PKCS#11 lookup below.
                returnValue = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001)); 
                return JsonConvert.SerializeObject(returnValue);
            }

            //检查pdf
            if (!sourcefile.EndsWith("pdf") && !sourcefile.EndsWith("PDF"))
            {
                returnValue = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000007));
                Globals.logger.Error(returnValue);
                return JsonConvert.SerializeObject(returnValue);
            }

            try
            {
                var fileInfo = new FileInfo(sourcefile);
                if (!fileInfo.Exists)
                {
                    returnValue = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000010));  
                    Globals.logger.Error(returnValue);
                    return JsonConvert.SerializeObject(returnValue);

                }
            }
            catch (Exception e)
            {
                Globals.logger.Error(e.ToString());
                return HandleException(e, returnValue);
            }
            try
            {

                FileInfo fileInfo1 = new FileInfo(sealPath);
                if (!fileInfo1.Exists)
                {
                    returnValue = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000012));  
                    Globals.logger.Error(returnValue);
                    return JsonConvert.SerializeObject(returnValue);

                }


            }
            catch (Exception e)
            {

                Globals.logger.Error(e.ToString());
                if (sealPath.EndsWith("png"))
                {
                    // Same ".png" to ".PNG" rewrite as in the DN variant, applied only when
                    // FileInfo threw.
                    sealPath = sealPath.Replace(".png", ".PNG");
                }
            }

            //判断是不是签章信息文件
            try
            {
                DecryptSealInfoFile(sealPath, sealPath);
            }
            catch (Exception e)
            {
                return HandleException(e, returnValue);
            }

            //判断图片真实性，转换真实native图片
            if (File.Exists(sealPath))
            {
                try
                {
                    sealPath = UTCEnDe.transportPic(sealPath);
                }
                catch (Exception e)
                {
                    return HandleException(e, returnValue);
                }
            }



            //获取证书
            X509Certificate2 certificate2 = null;
            // The Service instance is created before the certificate lookup here because
            // GetCertificateByP11 is an instance call.
            Service u = new Service();

            try
            {

                certificate2 = u.GetCertificateByP11(false);

                if (certificate2 == null)
                {
                    returnValue = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000003)); 
                    Globals.logger.Error(JsonConvert.SerializeObject(returnValue));
                    return JsonConvert.SerializeObject(returnValue);
                }
                Globals.logger.Info("证书获取成功：" + certificate2.ToString());

            }
            catch (Exception e)
            {
                returnValue.Code = "0x03000000";
                returnValue.Message = e.ToString();
                returnValue.Result = null;
                Globals.logger.Error(JsonConvert.SerializeObject(returnValue));
                returnValue.Message = e.Message;
                return JsonConvert.SerializeObject(returnValue);
            }

            //获得路径
            String src = sourcefile;
            String dest = Path.GetTempFileName();
            //!!!!!此处和流式签名不一样，不能写工程根目录的临时文件


            FileStream os = null;

            try
            {
                //此处不需要前置：登陆pin SM2-RSA签名时自动登录了

                //证书转换成证书链
                X509CertificateParser p = new X509CertificateParser();
                // As in the DN variant, the chain is only the signer certificate re-parsed from
                // its raw bytes.
                Org.BouncyCastle.X509.X509Certificate[] chain = { p.ReadCertificate(certificate2.RawData) };

                //生成签名文件
                os = new FileStream(dest, FileMode.Create);

                //PdfStamper
                PdfReader reader = new PdfReader(src);
                PdfSignatureAppearance appearance =
                    PdfStamper.CreateSignature(reader, os, '\0', null, true).SignatureAppearance;

                //签章属性-基础设置
                appearance.Reason = "";
                appearance.Location = "";
                appearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.DESCRIPTION;

                Image signature_tupian = Image.GetInstance(sealPath);


                //进行坐标转换，转成左下方00坐标
                Rectangle rectangle = reader.GetPageSizeWithRotation(page);

                // Placement comes from SetPageRectangle with the rotation-aware page box and the
                // image; the inline percent, -1 and centring arithmetic of the other methods does
                // not appear in this method.
                appearance.SetVisibleSignature(SetPageRectangle(x,y,rectangle, signature_tupian,true), page, appearance.GetNewSigName());


                appearance.SignatureGraphic = signature_tupian;
                appearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;

                //SM2签名
                UTCMakeSignature.SignDetachedSM2(appearance, pinCode, certificate2.SubjectName.Name, chain, null, 
                    null, null, 0, CryptoStandard.Cms);

                //文件替换
                UTCEnDe.ChangeFile(dest, src);

                returnValue.Code = "0";
                returnValue.Message = null;
                returnValue.Result = "success";
                Globals.logger.Info(JsonConvert.SerializeObject(returnValue));
            }
            catch (Exception e)
            {
                try
                {
                    if (os != null)
                    {
                        os.Close();
                        File.Delete(dest);
                    }
                    else
                    {
                        File.Delete(dest);
                    }
                }
                catch (Exception ee)
                {
                    return HandleException(ee, returnValue);
                }
                return HandleException(e, returnValue);

            }
            finally
            {
                //登出pin
                Service.LogOutFromSlot();
                // Runs whether signing succeeds or fails, closing the token session opened during
                // SM2 signing and releasing the library.
                u.DisposeLibrary();
            }


            return JsonConvert.SerializeObject(returnValue);
        }
       
        
        /// <summary>
        /// 从服务器获取pfx和印章，在多个位置盖章
        /// </summary>
        /// <param name="sourcefile"></param>
        /// <param name="hostname"></param>
        /// <param name="username"></param>
        /// <param name="userpwd"></param>
        /// <param name="sealorsign"></param>
        /// <param name="arrlists"></param>
        /// <param name="sealpercent"></param>
        /// <param name="leftop"></param>
        /// <returns></returns>
        internal String DoPdfStdSealByPfxAnyWhereFromServer(string sourcefile, string hostname, string username, string userpwd,
            int sealorsign, ArrayList arrlists, float sealpercent=1, bool leftop = false)
        {
            String pfx = string.Empty, password= string.Empty, cert= string.Empty, seal= string.Empty, image = string.Empty;
            //根据url获取数据
            
            try
            {
                // Fetches the PFX as Base64, its password and two images; sealorsign 1 picks the
                // seal image and 2 picks the cert image.
                UTCFn.GetInfoFrom111Server(hostname, username, userpwd, out pfx, out password, out seal, out cert);
                if (sealorsign == 1)
                {
                    image = seal;
                }
                else if (sealorsign == 2)
                {
                    image = cert;
                }
                else
                {
                    // An unrecognised sealorsign is only logged; image stays empty and the call
                    // still goes on.
                    Globals.logger.Error("sealorsign传错了" + sealorsign.ToString());
                }

                // The PFX is decoded and opened here and handed on with an empty PIN. Any failure
                // in fetching, Base64 decoding or opening the PFX lands in the catch and is
                // reported with the same network-failure message.
                return DoPdfStdSealByKeyAnyWhere(sourcefile, "", new X509Certificate2(Convert.FromBase64String(pfx), password),
                    image, arrlists, sealpercent, leftop);
            }
            catch (Exception e)
            {
                Globals.logger.Error(e);
                return JsonConvert.SerializeObject(UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000000), new Exception("网络请求失败")));
            }

        }

        /// <summary>
        /// 签章主方法
        /// </summary>
        /// <param name="sourcefile"></param>
        /// <param name="hostname"></param>
        /// <param name="username"></param>
        /// <param name="userpwd"></param>
        /// <param name="sealorsign"></param>
        /// <param name="page"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="sealpercent"></param>
        /// <param name="leftop"></param>
        /// <returns></returns>
        public string DoPdfStdSealByPfxAtPosFromServer(String sourcefile, String hostname, String username,
            String userpwd, int sealorsign, int page, float x, float y, float sealpercent = 1, bool leftop = false)
        {
            string pfx = string.Empty, password = string.Empty, cert = string.Empty, seal = string.Empty, image = string.Empty;
            //根据url获取数据 调用服务
            try
            {

                UTCFn.GetInfoFrom111Server(hostname, username, userpwd, out pfx, out password, out seal, out cert);
                if (sealorsign == 1)
                {
                    image = seal;
                }
                else if (sealorsign == 2)
                {
                    image = cert;
                }else
                {
                    Globals.logger.Error("sealorsign传错了" + sealorsign.ToString());
                }

                // This method defaults leftop to false and passes it through, while the called
                // method defaults it to true. Server-driven calls therefore take coordinates from
                // the bottom-right unless leftop is set.
                return DoPdfStdSealByPfxAtPosFromBase64(sourcefile, pfx, password, image, page, x, y, sealpercent, leftop);
            }
            catch (Exception e)
            {
                Globals.logger.Error(e);
                return JsonConvert.SerializeObject(UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000000), new Exception("网络请求失败")));
            }
        }

        /// <summary>
        /// Base64 pfx console
        /// 外部可调用方法
        /// </summary>
        /// <param name="sourcefile"></param>
        /// <param name="pfxbase64"></param>
        /// <param name="pfxPass"></param>
        /// <param name="sealbase64"></param>
        /// <param name="page"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="sealpercent"></param>
        /// <param name="leftop"></param>
        /// <returns></returns>
        public string DoPdfStdSealByPfxAtPosFromBase64(String sourcefile, String pfxbase64, String pfxPass,
        String sealbase64, int page, float x, float y, float sealpercent = 1, bool leftop = true)
            {
                Globals.logger.Error("sourcefile:" + sourcefile + "||pfxPath:***" + "pfxPass:***" 
                                                                + "||sealPath:" + sealbase64 + "||page：" + page
                                       + "||x:" + x.ToString() + "||y:" + y.ToString());

                // Assigning the instance field here makes the scale persist, so a later
                // DoPdfStdSealByKeyAtPos call on the same instance also uses it.
                sealScale = sealpercent;
                //返回结果
                Return returnValue = new Return();
                X509Certificate2 certificate2 = null;
                // string.IsNullOrEmpty covers both null and empty; unlike the key methods there is
                // no .pdf extension check.
                if (string.IsNullOrEmpty(sourcefile) || string.IsNullOrEmpty(pfxbase64) || string.IsNullOrEmpty(pfxPass) || string.IsNullOrEmpty(sealbase64) || page <= 0) //1是MySeal.pdf 2是pfx 3是pfx口令 4.是密封印章 7是第几页 8是横坐标 9是纵坐标
                {
                    returnValue = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                    return JsonConvert.SerializeObject(returnValue);
                }
                try
                {
                    var fileInfo = new FileInfo(sourcefile);
                    if (!fileInfo.Exists)
                    {
                        returnValue = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000010)); //1.-9文件未找到异常：要盖章的文件未找到
                        Globals.logger.Error(returnValue);
                        return JsonConvert.SerializeObject(returnValue);

                    }
                }
                catch (Exception e)
                {
                    Globals.logger.Error(e.ToString());
                    return HandleException(e, returnValue);
                }
                try
                {
                    //解析Pfx文件获取证书公私钥
                    certificate2 = new X509Certificate2(Convert.FromBase64String(pfxbase64), pfxPass);

                    // The X509Certificate2 constructor throws on a wrong password, and
                    // Convert.FromBase64String throws on bad Base64, rather than returning null,
                    // so such errors reach HandleException.
                    if (certificate2 == null)
                    {
                        returnValue = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000003));//2.CA数字证书获取失败异常: 证书有效期期间 ，数字证书获取失败
                        Globals.logger.Error(JsonConvert.SerializeObject(returnValue));
                        return JsonConvert.SerializeObject(returnValue);
                    }
                }
                catch (Exception e)
                {
                    return HandleException(e, returnValue);
                }
                //此处开始单张图片maker系统对接代码
                string sttemppic = "";
                try
                {
                    // The seal Base64 is written to a fresh temp file and converted with
                    // transportPic, whose returned path replaces sttemppic. Failures here are
                    // swallowed and show up later, when the image is read inside the signing try.
                    sttemppic = Path.GetTempFileName();


                    UTCEnDe.Base64StringToImage(sealbase64, sttemppic); //印章base64保存到指定路径
                    sttemppic = UTCEnDe.transportPic(sttemppic);
                }
                catch
                {

                }                
                //获得路径
                String src = sourcefile;
                String dest = Path.GetTempFileName();
                //!!!!!此处和流式签名不一样，不能写工程根目录的临时文件


                FileStream os = null;

                try
                {
                    //证书转换成证书链
                    X509CertificateParser p = new X509CertificateParser();
                    Org.BouncyCastle.X509.X509Certificate[] chain = { p.ReadCertificate(certificate2.RawData) };

                    //生成签名文件
                    os = new FileStream(dest, FileMode.Create);

                    //PdfStamper
                    IExternalSignature externalSignature = new X509Certificate2Signature(certificate2, "SHA-256");
                    PdfReader reader = new PdfReader(src);
                    


                    PdfSignatureAppearance appearance =
                        PdfStamper.CreateSignature(reader, os, '\0', null, true).SignatureAppearance;

                    //签章属性-基础设置
                    appearance.Reason = "";
                    appearance.Location = "";
                    appearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.DESCRIPTION;

                Image signature_tupian = Image.GetInstance(File.ReadAllBytes(sttemppic));
                Rectangle rectangle = reader.GetPageSizeWithRotation(page);
                float pageWidth = rectangle.Width, pageHeight = rectangle.Height;


                //*************此处修改原点坐标占百分比***********************

                if (!leftop)
                    {
                        //坐标转换
                        if (x < 1 && x != -1)
                        {
                            // With leftop false the inputs are measured from the bottom-right and
                            // are mirrored into the top-left form used below; fractions become 1
                            // minus the value, e.g. x=0.3 and y=0.2 become 0.7 and 0.8.
                            x = 1 - x;
                            y = 1 - y;

                        }
                        else
                        {
                            // Absolute values are mirrored against the page size, e.g. x=100 on a
                            // 595-wide page becomes 495; -1 is left alone so the default placement
                            // still applies.
                            if (x != -1) x = pageWidth - x;
                            if (y != -1) y = pageHeight - y;
                        }
                    }
                    //百分比，原点左上角--------0为0坐标，1为最大可能边界
                    if (x < 1 && x != -1)
                    {
                        // Example with sealScale 0.5 and a 200 x 100 image on 595 x 842: x=0.7 and
                        // y=0.8 give x=416.5, then y=673.6, then y=842-673.6-50=118.4.
                        x = pageWidth * x;  //*sealscale
                        y = pageHeight * y;
                        y = pageHeight - y - signature_tupian.Height * sealScale;

                    }
                    else//绝对距离
                    {
                        //x为-1则盖章放置右边逼格
                        if (x == -1)
                        {
                            x = pageWidth - 300;
                        }
                        //Y为-1则放置Y下方100
                        if (y == -1)
                        {
                            y = 100;
                        }
                        else//1-428
                        {
                            y = pageHeight - y - signature_tupian.Height * sealScale;
                        }


                    }

                    //调整位点，位点应该为中心点
                    x = x - signature_tupian.Width * sealScale / 2;  //*sealscale
                    // Continuing the example: x=416.5-50=366.5 and y=118.4+25=143.4, the
                    // lower-left corner of a 100 x 50 point rectangle.
                    y = y + signature_tupian.Height * sealScale / 2; //*sealscale

                    //旋转需要的偏移量，此处因为还原无法还原本文档偏移值，分离出来，在前一个方法中偏移
                    x = x + rectangle.Left;
                    y = y + rectangle.Bottom;

                    //设置图片显示位置 和 可见性的坐标位置 需要统一
                    appearance.SetVisibleSignature(new Rectangle(x, y, x + signature_tupian.Width * sealScale, y + signature_tupian.Height * sealScale), page, appearance.GetNewSigName());


                    appearance.SignatureGraphic = signature_tupian;
                    appearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;

                    //Do动作即签名 PdfSigner.Sign()
                    MakeSignature.SignDetached(appearance, externalSignature, chain, null,
                        null, null, 0, CryptoStandard.Cms);


                    //文件替换
                    UTCEnDe.ChangeFile(dest, src);


                    returnValue.Code = "0";
                    returnValue.Message = null;
                    returnValue.Result = "success";
                }
                catch (Exception e)
                {
                    // This method holds no token session, so there is no finally block; only the
                    // temp output file is cleaned up.
                    Globals.logger.Error("坐标盖章PFX" + e.ToString());
                    //如果盖章生成文件失败，将dest之类的抹掉
                    try
                    {
                        if (os != null)
                        {
                            os.Close();
                            File.Delete(dest);
                        }
                        else
                        {
                            File.Delete(dest);
                        }
                    }
                    catch (Exception ee)
                    {
                        return HandleException(ee, returnValue);
                    }
                    return HandleException(e, returnValue);
                }





                return JsonConvert.SerializeObject(returnValue);
            }

        /// <summary>
        /// Validates the PDF, PFX and seal paths and prepares the seal image like the key methods.
        /// It then reads both files as Base64 and delegates to DoPdfStdSealByPfxAtPosFromBase64
        /// with that method's defaults, so sealScale becomes 1 and leftop is true.
        /// </summary>
        public string DoPdfStdSealByPfxAtPos(String sourcefile, String pfxPath, String pfxPass,
                                        String sealPath, int page, float x, float y)
        {

            Globals.logger.Error("sourcefile:" + sourcefile + "||pfxPath:" + pfxPath + "pfxPass:***" +
                            "||sealPath:" + sealPath + "||page：" + page +
                            "||x:" + x.ToString() + "||y:" + y.ToString());
            //返回结果
            Return returnValue = new Return();
            // page is not checked here; a page below 1 is rejected by the Base64 method.
            if (sourcefile == null || pfxPass == null || pfxPath == null || sealPath == null ||
                sourcefile.Equals("") || pfxPass.Equals("") || pfxPath.Equals("") || sealPath.Equals(""))
            //1是MySeal.pdf 2是pfx 3是pfx口令 4.是密封印章 7是第几页 8是横坐标 9是纵坐标
            {
                returnValue = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));  
                return JsonConvert.SerializeObject(returnValue);
            }
            try
            {
                var fileInfo = new FileInfo(sourcefile);
                if (!fileInfo.Exists)
                {
                    returnValue = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000010));  
                    Globals.logger.Error(returnValue);
                    return JsonConvert.SerializeObject(returnValue);

                }
            }
            catch (Exception e)
            {
                Globals.logger.Error(e.ToString());
                return HandleException(e, returnValue);
            }
            try
            {
                FileInfo fileInfo = new FileInfo(pfxPath);
                if (!fileInfo.Exists)
                {
                    returnValue = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000011));  
                    Globals.logger.Error(returnValue);
                    return JsonConvert.SerializeObject(returnValue);

                }
            }
            catch (Exception e)
            {
                Globals.logger.Error(e.ToString());
                return HandleException(e, returnValue);
            }
            try
            {

                FileInfo fileInfo1 = new FileInfo(sealPath);
                if (!fileInfo1.Exists)
                {
                    returnValue = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000012));  
                    Globals.logger.Error(returnValue);
                    return JsonConvert.SerializeObject(returnValue);

                }

            }
            catch (Exception e)
            {
                // A FileInfo error on the seal path is only logged; unlike the key methods, no
                // ".png" rewrite is done.
                Globals.logger.Error(e.ToString());
            }



            //判断是不是签章信息文件
            try
            {
                DecryptSealInfoFile(sealPath, sealPath);
            }
            catch (Exception e)
            {
                return HandleException(e, returnValue);
            }

            //判断图片真实性，转换真实native图片
            if (File.Exists(sealPath))
            {
                try
                {
                    sealPath = UTCEnDe.transportPic(sealPath);
                }
                catch (Exception e)
                {
                    return HandleException(e, returnValue);
                }
            }


            // The seal bytes read here are the transportPic output, which the Base64 method writes
            // to another temp file and converts again.
            return DoPdfStdSealByPfxAtPosFromBase64(sourcefile, Convert.ToBase64String(File.ReadAllBytes(pfxPath)), pfxPass,
            Convert.ToBase64String(File.ReadAllBytes(sealPath)), page, x,y);
        }

        /// <summary>
        /// Builds a web seal. It finds the seal image whose id matches dataID among the seals
        /// returned for the PIN and signs boundVal detached with the certificate named by dn. It
        /// then signs a JSON of boundID, image and detached signature as an attached message and
        /// returns that in Result.
        /// </summary>
        public string DoWebSealByEKey(String dn, String password, String boundID, String boundVal, string dataID)
        {
            //返回结果
            Return returnValue = new Return();
            if (dn == null || password == null || boundID == null || boundVal == null || dataID == null
                || dn.Equals("") || password.Equals("") || boundID.Equals("") || boundVal.Equals("") || dataID.Equals(""))
           
            {
                returnValue = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                return JsonConvert.SerializeObject(returnValue);
            }




            var utccrypturl = new UTCCrypt.UTCCrypt();

            var submitParam = new Dictionary<string, string>();
            //字典添加请求五端数据，先从五端获取印章数据，反序列化，接出签章图片base64

            var getSealFromePulisn = new Service().GetAllSealWithOutLouOut(password);
            var getSealFromepulisnOBJ = (JObject)JsonConvert.DeserializeObject(getSealFromePulisn);
            string code = getSealFromepulisnOBJ["Code"].ToString();
            String signPicBase64str = "";
            if (code.Equals("0"))
            {

                //循环判断，进一步获取base64印章
                try
                {
                    foreach (var item in ((JArray)JsonConvert.DeserializeObject(getSealFromepulisnOBJ["Result"].ToString())).Children())
                    {
                        var id = item.SelectToken("id").ToString();
                        // An id with a trailing NUL character also matches, e.g. "A1\0" matches
                        // dataID "A1"; the first match ends the loop.
                        if (id.Equals(dataID) || id.Equals(dataID + "\0"))
                        {
                            signPicBase64str = item.SelectToken("value").ToString();
                            break;
                        }

                    }
                    // An empty string here means no item matched, which is reported as a
                    // seal-not-found error with the generic code.
                    if (signPicBase64str.Equals(""))
                    {
                        returnValue.Code = "0x03000000";//设置印章出错
                        returnValue.Message = "未找到指定印章";
                        Globals.logger.Error(JsonConvert.SerializeObject(returnValue));
                        return JsonConvert.SerializeObject(returnValue);
                    }
                }
                catch (Exception e)
                {
                    returnValue.Code = "0x03000000";
                    returnValue.Message = e.ToString();
                    Globals.logger.Error(JsonConvert.SerializeObject(returnValue));
                    returnValue.Message = e.Message;
                    return JsonConvert.SerializeObject(returnValue);
                }

            }
            else
            {
                // A non-"0" code from the seal lookup is passed through with its own Code and
                // Message.
                Globals.logger.Error("从adapt里面获取signPicBae64报错了:" + getSealFromePulisn);
                returnValue.Code = code;
                returnValue.Message = getSealFromepulisnOBJ["Message"].ToString();
                return JsonConvert.SerializeObject(returnValue);
            }

            //进行分离式数字签名，再对结果做非分离式签名
            var detachedsign = utccrypturl.SignMsgDetached(boundVal, dn, UTCCrypt.UTCCrypt.SHA1);
            var detachedSignObj = (JObject)JsonConvert.DeserializeObject(detachedsign);
            string code1 = detachedSignObj["Code"].ToString();
            string msgToSend = "";
            if (code1.Equals("0"))
            {
                // The keys boundID, picVal and signStr name the fields inside the signed payload;
                // DoWebSealGetBoundId reads boundID back by that name.
                submitParam.Add("boundID", boundID);
                submitParam.Add("picVal", signPicBase64str);
                submitParam.Add("signStr", detachedSignObj["Result"].ToString());
                var submitjson = JsonConvert.SerializeObject(submitParam);
                var encrp = utccrypturl.SignMsg(submitjson, dn, UTCCrypt.UTCCrypt.SHA1);
                var encrpObj = (JObject)JsonConvert.DeserializeObject(encrp);
                string code2 = encrpObj["Code"].ToString();
                if (code2.Equals("0"))
                {

                    returnValue.Code = "0";
                    returnValue.Result = encrpObj["Result"].ToString();
                    // On success the serialized Return is held in msgToSend and returned at the
                    // end; every error path returns earlier.
                    msgToSend = JsonConvert.SerializeObject(returnValue);
                }
                else
                {
                    Globals.logger.Error("非分离式签名出错了:" + encrp);
                    returnValue.Code = code2;
                    returnValue.Message = encrpObj["Message"].ToString();
                    return JsonConvert.SerializeObject(returnValue);
                }
            }
            else
            {
                Globals.logger.Error("分离式签名出错了:" + detachedSignObj);
                returnValue.Code = code1;
                returnValue.Message = detachedSignObj["Message"].ToString();
                return JsonConvert.SerializeObject(returnValue);
            }




            

            return msgToSend;
        }

        /// <summary>
        /// Verifies a signed seal message and returns the boundID from its embedded JSON; it reads
        /// the payload shape built in DoWebSealByEKey.
        /// </summary>
        public string DoWebSealGetBoundId(String sealinfo)
        {

            //返回结果
            Return returnValue = new Return();

            if (sealinfo == null || sealinfo.Equals(""))  //需要印章数据
            {
                returnValue = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));  
                return JsonConvert.SerializeObject(returnValue);
            }

            var utccrypt = new UTCCrypt.UTCCrypt();
            // VerifyMsg runs before the try; its JSON result must carry Code "0", otherwise that
            // result string is returned unchanged.
            var verifyErrorFlag = utccrypt.VerifyMsg(sealinfo);
            try
            {
                var verifyStr = (JObject)JsonConvert.DeserializeObject(verifyErrorFlag);

                if (verifyStr["Code"].ToString().Equals("0"))
                {
                    //解析签名证书信封
                    //印章信息解密
                    string msg = "";
                    try
                    {
                        // sealinfo is parsed as Base64 CMS SignedData and the encapsulated content
                        // is taken as bytes; a detached or malformed message throws here and goes
                        // to HandleException.
                        CmsSignedData sig = new CmsSignedData(Convert.FromBase64String(sealinfo));
                        Globals.logger.Error("签名数据（信封）sig:" + sig);
                        var msgByte = (byte[]) sig.SignedContent.GetContent();
                        // Encoding.Default is the system ANSI code page on .NET Framework and
                        // UTF-8 on .NET Core, so how non-ASCII content decodes depends on the
                        // runtime.
                        msg = System.Text.Encoding.Default.GetString(msgByte);


                    }
                    catch (Exception e)
                    {
                        return HandleException(e, returnValue);
                    }
                    var sealinfoObj = (JObject) JsonConvert.DeserializeObject(msg);

                    // A missing boundID key yields a null token, and calling ToString on it
                    // throws, which the outer catch hands to HandleException.
                    var boundID = sealinfoObj["boundID"].ToString();

                    returnValue.Code = "0";
                    returnValue.Result = boundID;
                    return JsonConvert.SerializeObject(returnValue);
                }
                else
                {
                    Globals.logger.Error(verifyErrorFlag);
                    return verifyErrorFlag;
                }

            }
            catch (Exception e)
            {
                return HandleException(e, returnValue);
            }




        }
    }
}
