/*
 * Stamps a visible seal image onto one PDF page and applies a CMS detached signature to it,
 * returning a JSON-serialised Return object, or raw login output when a token login fails. The
 * certificate comes from a token looked up by DN, from a PKCS#11 token, from a PFX file, from
 * base64 PFX text, or from a server. Each PDF path runs the same steps in order: validate the
 * arguments, check the files, prepare the seal image, obtain the certificate, log in where a token
 * is used, sign into a temporary file, hand it to ChangeFile, then clear the private key. The file
 * and server variants funnel into DoPdfStdSealByPfxAtPosFromBase64, the only shown code that sets
 * the shared sealScale field, which every placement calculation reads. DoWebSealByEKey instead
 * signs a value for web sealing and returns a signed JSON bundle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using iTextSharp.text;
using iTextSharp.text.pdf;
// BouncyCastle
using Org.BouncyCastle.X509;
// iTextSharp
using iTextSharp.text.pdf.security;
using System.IO;
using Newtonsoft.Json;
using privedor;
using ZalneLio.Utils;
using Newtonsoft.Json.Linq;
using PRIDEVIOCrypt;

namespace ZalneLio
{
    public partial class AdobeSeal
    {
        /// <summary>
        /// Signs with a certificate found by DN on a hardware key. It reads sealScale as left by
        /// earlier calls, because it never sets that field itself.
        /// </summary>
        public string DoPdfStdSealByKeyAtPos(string sourcefile, string pinCode, string dnName, string sealPath, int page, float x, float y)
        {
            Globals.logger.Error("sourcefile:" + sourcefile + "||dnName:" + dnName + "||sealPath：" + sealPath + "||page:" + page + "x:" + x + "y:" + y);
            Return res = new Return();
            // A page number of zero or less is rejected here, before any file is touched.
            if (sourcefile == null || pinCode == null || dnName == null || sealPath == null || page <= 0 || sourcefile.Equals("") || pinCode.Equals("") || dnName.Equals("") || sealPath.Equals(""))
            {
                res = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));//输入为空
                return JsonConvert.SerializeObject(res);
            }
            // The extension test is case-sensitive and has no dot, so "a.pdf" and "a.PDF" pass,
            // "a.Pdf" is rejected, and any name ending in those three letters is accepted.
            if ((!sourcefile.EndsWith("pdf")) && (!sourcefile.EndsWith("PDF")))
            {
                res = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000007));
                Globals.logger.Error(res);
                return JsonConvert.SerializeObject(res);
            }
            try
            {
                // FileInfo itself can throw on a malformed path, which is why the existence test
                // sits inside a try.
                FileInfo sourcefi = new FileInfo(sourcefile);
                if (!sourcefi.Exists)
                {
                    res = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000010));
                    Globals.logger.Error(res);
                    return JsonConvert.SerializeObject(res);
                }
            }
            catch (Exception e)
            {
                Globals.logger.Error(e.ToString());
                return HandleException(e, res);
            }
            try
            {
                FileInfo sealPathfi = new FileInfo(sealPath);
                if (!sealPathfi.Exists)
                {
                    res = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000012));
                    Globals.logger.Error(res);
                    return JsonConvert.SerializeObject(res);
                }
            }
            catch (Exception e)
            {
                Globals.logger.Error(e.ToString());
                // A path error on the seal file does not stop the call. The ".png" suffix is
                // rewritten to ".PNG" and processing continues with that name.
                if (sealPath.EndsWith("png"))
                {
                    sealPath = sealPath.Replace(".png", ".PNG");
                }
            }
           
            //解密印章数据
            try
            {
                // The seal path is passed as both arguments, so whatever DecryptSealInfoFile
                // writes lands at the same path that is read next.
                DecryptSealInfoFile(sealPath, sealPath);
            }
            catch (Exception e)
            {
                return HandleException(e, res);
            }
            // transportPic runs only when the seal file now exists. Its return value replaces
            // sealPath, and every later step loads the image from that path.
            if (File.Exists(sealPath)) {
                try
                {
                    sealPath = PRIDEVIOEnDe.transportPic(sealPath);
                }
                catch (Exception e)
                {
                    return HandleException(e, res);
                }
            }
            X509Certificate2 signCert = null;
            try
            {
                // The certificate is looked up before any PIN login. A null result ends the call
                // with E0x05000003 and leaves the token untouched.
                signCert = Service.GetSignerCertByDN(dnName);

                if (signCert == null)
                {
                    res = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000003));//获取证书失败
                    Globals.logger.Error(JsonConvert.SerializeObject(res));
                    return JsonConvert.SerializeObject(res);
                }
                else
                {
                    Globals.logger.Info("证书获取成功：" + signCert.ToString());
                }
            }
            catch (Exception e)
            {
                // The full exception text is logged first, then Message is swapped for e.Message,
                // so the caller sees only the short form.
                res.Code = "0x03000000";//获取证书出错
                res.Message = e.ToString();
                res.Result = null;
                Globals.logger.Error(JsonConvert.SerializeObject(res));
                res.Message = e.Message;
                return JsonConvert.SerializeObject(res);
            }

            //定义对临时文件还是原始文件进行操作
            String src = sourcefile;
            // GetTempFileName creates an empty file on disk. The signed PDF is written there
            // first, so the source stays untouched until signing finishes.
            String dest = System.IO.Path.GetTempFileName();
            FileStream os = null;
            // This instance is used for the login, and its library is disposed in the finally
            // below.
            Service service = new Service();
            try
            {
                //用pin码登录key
                String retStr = service.loginAndRemeberPin(pinCode);
                // A login result other than "0" counts as failure.
                if (!retStr.Equals("0"))
                {
                    try
                    {
                        res.Code = "0x03000000";//设置印章出错
                        res.Message = "登录失败" + retStr;
                        res.Result = null;
                        Globals.logger.Error(JsonConvert.SerializeObject(res));
                    }
                    catch
                    {
                    }
                    // This returns the raw login string rather than the serialised res. The
                    // finally block still logs out and disposes the library.
                    return retStr;
                }
                X509CertificateParser cp = new X509CertificateParser();
                // The chain holds only the signer certificate, converted to BouncyCastle form from
                // its raw DER bytes for iText.
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(signCert.RawData) };

                // FileMode.Create truncates the empty temp file that GetTempFileName already made.
                os = new FileStream(dest, FileMode.Create);

                // The private key stays behind X509Certificate2Signature, which signs the SHA-256
                // digest.
                IExternalSignature pks = new X509Certificate2Signature(signCert, "SHA-256");
                PdfReader reader = new PdfReader(src);
                // The last argument, true, makes iText append an incremental update, so existing
                // content and earlier signatures in the source are preserved.
                PdfSignatureAppearance appearance = PdfStamper.CreateSignature(reader, os, '\0', null, true).SignatureAppearance;
                appearance.Reason = "";
                appearance.Location = "";
                // This mode is overwritten with GRAPHIC after the image is attached, and the later
                // value is the one used when signing.
                appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.DESCRIPTION;
                Image img = Image.GetInstance(sealPath);

                // The page size accounts for rotation, so width and height match the page as
                // displayed.
                Rectangle mediabox = reader.GetPageSizeWithRotation(page);
                float pageWidth = mediabox.Width;
                float pageHeight = mediabox.Height;
                //转换逻辑坐标为物理坐标
                if (x < 1f && x != -1)
                {
                    // x values below 1 (other than -1) are fractions of the page size. y is
                    // measured downward from the top edge, and both are converted to points here.
                    x = pageWidth * x;
                    y = pageHeight * y;
                    // Flips to PDF's bottom-up axis and subtracts the scaled image height. After
                    // the half-height shift below, the requested point becomes the seal's vertical
                    // centre.
                    y = pageHeight - y - img.Height * sealScale;
                }
                else
                {
                    // -1 is a sentinel value. For x it places the seal 300 points in from the
                    // right edge. Other x values of 1 or more are used as absolute points from the
                    // left.
                    if (x == -1)
                    {
                        x = pageWidth - 300;//盖骑缝章，右缘 
                    }
                    if (y == -1)
                    {
                        y = 100;//最低端盖章
                    }
                    else
                    {
                        // An absolute y is taken as points from the top and flipped exactly like
                        // the fractional case.
                        y = pageHeight - y - img.Height * sealScale;
                    }
                }
                //调整盖章位置偏移
                x -= img.Width * sealScale / 2;
                // Together with the x shift above, this centres the seal on the requested point.
                // For example, on a 595×842 page with x=0.5, y=0.1, a 100×100 image and sealScale
                // 1: x becomes 297.5-50=247.5, and y becomes 842-84.2-100+50=707.8. The resulting
                // box spans (247.5,707.8) to (347.5,807.8).
                y += img.Height * sealScale / 2;

                //调整盖章位置偏移，左下角为基准
                x += mediabox.Left;
                // Offsetting by the box origin keeps placement correct on pages whose media box
                // does not start at (0,0).
                y += mediabox.Bottom;

                // The box is the scaled image size anchored at the computed lower-left corner.
                // GetNewSigName supplies a field name that is not already in the document.
                appearance.SetVisibleSignature(new Rectangle(x, y, x + (img.Width * sealScale), y + (img.Height * sealScale)), page, appearance.GetNewSigName());

                appearance.SignatureGraphic = img;
                // GRAPHIC draws only the seal image in the signature box, with no text
                // description.
                appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.GRAPHIC;
                // Writes a CMS detached signature with no CRL, OCSP or timestamp clients. This
                // completes the output in dest.
                MakeSignature.SignDetached(appearance, pks, chain, null, null, null, 0, CryptoStandard.CMS);

                // The signed temp file and the source path go to ChangeFile. Success is recorded
                // only if ChangeFile returns without throwing.
                PRIDEVIOEnDe.ChangeFile(dest, src);

                res.Code = "0";
                res.Message = null;
                res.Result = "success";
                Globals.logger.Info(JsonConvert.SerializeObject(res));
            }
            catch (Exception e)
            {
                // On any signing failure, the stream is closed first, then the temp file is
                // deleted. If the cleanup itself throws, that error is the one reported.
                try
                {
                    if (os != null)
                    {
                        os.Close();//关闭文件流
                        File.Delete(dest);//删除文件
                    }
                    else
                    {
                        File.Delete(dest);
                    }
                }
                catch (Exception e1)
                {
                    return HandleException(e1, res);
                }
                return HandleException(e, res);
            }
            finally
            {
                // These run on success, on failure, and on the early login-failure return, so the
                // token session never stays open.
                Service.LogOutFromSlot();
                service.DisposeLibrary();
            }


            // 释放内存中私钥信息
            try
            {
                // A certificate without a private key yields null, which the check skips. A key of
                // another type makes the cast throw, and the catch then returns HandleException's
                // JSON in place of the success result.
                System.Security.Cryptography.RSACryptoServiceProvider prikey = (System.Security.Cryptography.RSACryptoServiceProvider)signCert.PrivateKey;
                if (null != prikey) {
                    prikey.Clear();
                }
            }
            catch (Exception e)
            {
                return HandleException(e, res);
            }


            // This is reached only after signing and key clearing, so res here always holds the
            // success values.
            return JsonConvert.SerializeObject(res);
        }
        /// <summary>
        /// Follows the same flow as DoPdfStdSealByKeyAtPos, except that the certificate comes from
        /// the PKCS#11 token with no DN. Signing goes through PRIDEVIOMakeSignature with the PIN
        /// and the subject name instead of an IExternalSignature.
        /// </summary>
        public string DoPdfStdSealByKeyAtPosSM2(string sourcefile, string pinCode, string sealPath, int page, float x, float y)
        {
            Globals.logger.Error("sourcefile:" + sourcefile + "||||sealPath：" + sealPath + "||page:" + page + "x:" + x + "y:" + y);
            Return res = new Return();
            // No DN argument is taken here, so it is not validated.
            if (sourcefile == null || pinCode == null || sealPath == null || page <= 0 || sourcefile.Equals("") || pinCode.Equals("") || sealPath.Equals(""))
            {
                res = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));//输入为空
                return JsonConvert.SerializeObject(res);
            }
            if ((!sourcefile.EndsWith("pdf")) && (!sourcefile.EndsWith("PDF")))
            {
                res = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000007));
                Globals.logger.Error(res);
                return JsonConvert.SerializeObject(res);
            }
            try
            {
                FileInfo sourcefi = new FileInfo(sourcefile);
                if (!sourcefi.Exists)
                {
                    res = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000010));
                    Globals.logger.Error(res);
                    return JsonConvert.SerializeObject(res);
                }
            }
            catch (Exception e)
            {
                Globals.logger.Error(e.ToString());
                return HandleException(e, res);
            }
            try
            {
                FileInfo sealPathfi = new FileInfo(sealPath);
                if (!sealPathfi.Exists)
                {
                    res = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000012));
                    Globals.logger.Error(res);
                    return JsonConvert.SerializeObject(res);
                }
            }
            catch (Exception e)
            {
                Globals.logger.Error(e.ToString());
                // As in the DN variant, a path error only rewrites ".png" to ".PNG" and continues.
                if (sealPath.EndsWith("png"))
                {
                    sealPath = sealPath.Replace(".png", ".PNG");
                }
            }
            //解密印章数据
            try
            {
                // The same in-place call on the seal file as the DN variant, with the same
                // transportPic step after it.
                DecryptSealInfoFile(sealPath, sealPath);
            }
            catch (Exception e)
            {
                return HandleException(e, res);
            }
            if (File.Exists(sealPath))
            {
                try
                {
                    sealPath = PRIDEVIOEnDe.transportPic(sealPath);
                }
                catch (Exception e)
                {
                    return HandleException(e, res);
                }
            }
            X509Certificate2 signCert = null;
            // The service is created before certificate retrieval, because that retrieval and the
            // later PIN login use the same instance.
            Service service = new Service();
            try
            {
                // The certificate is read before the login, with the argument false. A null result
                // returns E0x05000003.
                signCert = service.GetCertificateByP11(false);//通过PKCS11得到证书
                if (signCert == null)
                {
                    res = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000003));//获取证书失败
                    Globals.logger.Error(JsonConvert.SerializeObject(res));
                    return JsonConvert.SerializeObject(res);
                }
                else
                {
                    Globals.logger.Info("证书获取成功：" + signCert.ToString());
                }
            }
            catch (Exception e)
            {
                res.Code = "0x03000000";//获取证书出错
                res.Message = e.ToString();
                res.Result = null;
                Globals.logger.Error(JsonConvert.SerializeObject(res));
                res.Message = e.Message;
                return JsonConvert.SerializeObject(res);
            }

            //定义对临时文件还是原始文件进行操作
            String src = sourcefile;
            String dest = System.IO.Path.GetTempFileName();
            FileStream os = null;
            
            try
            {
                //用pin码登录key
                String retStr = service.loginAndRemeberPin(pinCode);
                // A login result other than "0" returns the raw string, as in the DN variant.
                if (!retStr.Equals("0"))
                {
                    try
                    {
                        res.Code = "0x03000000";//设置印章出错
                        res.Message = "登录失败" + retStr;
                        res.Result = null;
                        Globals.logger.Error(JsonConvert.SerializeObject(res));
                    }
                    catch
                    {
                    }
                    return retStr;
                }
                X509CertificateParser cp = new   X509CertificateParser();
                // As before, the chain is just the signer certificate in BouncyCastle form.
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(signCert.RawData) };

                os = new FileStream(dest, FileMode.Create);

                PdfReader reader = new PdfReader(src);
                // Append mode again, so earlier revisions of the source survive.
                PdfSignatureAppearance appearance = PdfStamper.CreateSignature(reader, os, '\0', null, true).SignatureAppearance;
               
                appearance.Reason = "";
                appearance.Location = "";
                appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.DESCRIPTION;
                
                Image img = Image.GetInstance(sealPath);

                Rectangle mediabox = reader.GetPageSizeWithRotation(page);
                float pageWidth = mediabox.Width;
                float pageHeight = mediabox.Height;
                //转换逻辑坐标为物理坐标
                if (x < 1f && x != -1)
                {
                    x = pageWidth * x;
                    y = pageHeight * y;
                    y = pageHeight - y - img.Height * sealScale;
                }
                else
                {
                    if (x == -1)
                    {
                        x = pageWidth - 300;//盖骑缝章，右缘 
                    }
                    if (y == -1)
                    {
                        y = 100;//最低端盖章
                    }
                    else
                    {
                        y = pageHeight - y - img.Height * sealScale;
                    }

                }
                //调整盖章位置偏移
                x -= img.Width * sealScale / 2;
                y += img.Height * sealScale / 2;

                //调整盖章位置偏移，左下角为基准
                x += mediabox.Left;
                y += mediabox.Bottom;

                appearance.SetVisibleSignature(new Rectangle(x, y, x + (img.Width * sealScale), y + (img.Height * sealScale)), page, appearance.GetNewSigName());

                appearance.SignatureGraphic = img;
                appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.GRAPHIC;

                // The PIN and subject name are handed to the signing call, while the appearance,
                // chain and CMS settings are the same as in the other variants.
                PRIDEVIOMakeSignature.SignDetached(appearance, pinCode, signCert.SubjectName.Name, chain, null, null, null, 0, CryptoStandard.CMS);// 带向量机密机接口的私有化修改接口

                PRIDEVIOEnDe.ChangeFile(dest, src);

                res.Code = "0";
                res.Message = null;
                res.Result = "success";
                Globals.logger.Info(JsonConvert.SerializeObject(res));
            }
            catch (Exception e)
            {
                try
                {
                    if (os != null)
                    {
                        os.Close();//关闭文件流
                        File.Delete(dest);//删除文件
                    }
                    else
                    {
                        File.Delete(dest);
                    }
                }
                catch (Exception e1)
                {
                    return HandleException(e1, res);
                }
                return HandleException(e, res);
            }
            finally
            {
                // Logout and library disposal run on every exit from the try, including the early
                // return after a failed login.
                Service.LogOutFromSlot();
                service.DisposeLibrary();
            }
            // 释放内存中私钥信息
            try
            {
                // The same key-clearing step as the DN variant. Its cast can likewise turn a
                // completed signing into an error result.
                System.Security.Cryptography.RSACryptoServiceProvider prikey = (System.Security.Cryptography.RSACryptoServiceProvider)signCert.PrivateKey;
                if (null != prikey)
                {
                    prikey.Clear();
                }
            }
            catch (Exception e)
            {
                return HandleException(e, res);
            }


            return JsonConvert.SerializeObject(res);
        }


        /// <summary>
        /// 服务器获取图片和证书/部分检测结果反馈/任意位置盖章 20160222 
        /// </summary>
        /// <param name="sourcefile">pdf待盖章文件</param>
        /// <param name="hostname"> 111服务端IP</param>
        /// <param name="username">111服务端拥有者</param>
        /// <param name="userpwd"> 111服务端登录密码</param>
        /// <param name="sealorsign">1章2签</param>
        /// <param name="arrlists"> 盖章位置列表</param>
        /// <param name="sealpercent">盖章缩放比例</param>
        /// <param name="leftop">上下左右，节省坐标转换计算资源，常用右下</param>
        /// <returns></returns>
        internal string DoPdfStdSealByPfxAnyWhereFromServer(string sourcefile, string hostname, string username, string userpwd, int sealorsign, ArrayList arrlists, float sealpercent = 1.0f, bool leftop = false)
        {
            // These locals receive the server's out values. Only one of the two images is passed
            // on.
            string signcertbase64 = string.Empty;
            string signcertPwd = string.Empty;
            string sealbase64 = string.Empty;
            string signbase64 = string.Empty;
            string sealorsignbase64 = string.Empty;
            try
            {
                // The server supplies the PFX as base64, its password, and both images as base64.
                Utils.PRIDEVIOFn.GetInfoFrom111Server(hostname, username, userpwd, out signcertbase64, out signcertPwd, out sealbase64, out signbase64);
                // 1 selects the seal image and 2 the signature image. Any other value is only
                // logged and leaves an empty image string for the next call.
                if (sealorsign == 1)
                {
                    sealorsignbase64 = sealbase64;
                }
                else if (sealorsign == 2)
                {
                    sealorsignbase64 = signbase64;
                }
                else
                {
                    Globals.logger.Error("sealorsign传错了" + sealorsign);
                }
                // The PFX bytes become a certificate here, and an empty PIN is passed. A bad
                // base64 string or a wrong password throws into the catch below.
                return DoPdfStdSealByKeyAnyWhere(sourcefile, "", new X509Certificate2(Convert.FromBase64String(signcertbase64), signcertPwd), sealorsignbase64, arrlists, sealpercent, leftop);
            }
            catch (Exception e2)
            {
                // Every exception in this method, including certificate decoding, is reported to
                // the caller with code E0x05000000 and the fixed network-failure message.
                Globals.logger.Error(e2);
                return JsonConvert.SerializeObject(UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000000), new Exception("网络请求失败")));
            }
        }

        /// <summary>
        /// 服务器获取图片和证书/部分检测结果反馈 20160222 
        /// </summary>
        /// <param name="sourcefile">pdf待盖章文件</param>
        /// <param name="hostname">111服务端IP</param>
        /// <param name="username">111服务端拥有者</param>
        /// <param name="userpwd">111服务端登录密码</param>
        /// <param name="sealorsign">1章2签</param>
        /// <param name="page">页码</param>
        /// <param name="x">横坐标</param>
        /// <param name="y">纵坐标</param>
        /// <param name="sealpercent">盖章缩放比例</param>
        /// <param name="leftop">上下左右，节省坐标转换计算资源，常用右下</param>
        /// <returns></returns>
        public string DoPdfStdSealByPfxAtPosFromServer(string sourcefile, string hostname, string username, string userpwd, int sealorsign, int page, float x, float y, float sealpercent = 1.0f, bool leftop = false)
        {
            string signcertbase64 = string.Empty;
            string signcertPwd = string.Empty;
            string sealbase64 = string.Empty;
            string signbase64 = string.Empty;
            string sealorsignbase64 = string.Empty;
            try
            {
                // Fetches the same four server values as the any-position variant.
                Utils.PRIDEVIOFn.GetInfoFrom111Server(hostname, username, userpwd, out signcertbase64, out signcertPwd, out sealbase64, out signbase64);
                if (sealorsign == 1)
                {
                    sealorsignbase64 = sealbase64;
                }
                else if (sealorsign == 2)
                {
                    sealorsignbase64 = signbase64;
                }
                else
                {
                    // With an unknown sealorsign, sealorsignbase64 stays empty, so the base64 call
                    // below rejects the input with E0x05000001.
                    Globals.logger.Error("sealorsign传错了" + sealorsign);
                }
                // leftop is forwarded with this method's default of false, so coordinates are
                // mirrored from the right and bottom edges. Calling
                // DoPdfStdSealByPfxAtPosFromBase64 directly defaults to true.
                return DoPdfStdSealByPfxAtPosFromBase64(sourcefile, signcertbase64, signcertPwd, sealorsignbase64, page, x, y,sealpercent,leftop);
            }
            catch (Exception e2)
            {
                Globals.logger.Error(e2);
                return JsonConvert.SerializeObject(UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000000), new Exception("网络请求失败")));
            }
        }



        /// <summary>
        /// Signs with a PFX and a seal image both given as base64. This is the shared end point for
        /// the file and server variants. Unlike the token paths, it needs no login or logout.
        /// </summary>
        public string DoPdfStdSealByPfxAtPosFromBase64(string sourcefile, string pfxbase64, string pfxPass, string sealbase64, int page, float x, float y,float sealpercent = 1.0f,bool leftop = true)
        {
            Globals.logger.Error("sourcefile:" + sourcefile + "||sealPath:" + sealbase64 + "||page：" + page + "||x:" + x + "||y:" + y);//输入日志
            // The field is set before validation, so even a rejected call changes the scale that
            // later calls from any method in the class will use.
            sealScale = sealpercent;//盖章比例
            Return res = new Return();
            X509Certificate2 signCert = null;
            // An empty PFX password is rejected along with the other empty inputs. This path has
            // no .pdf extension check.
            if (string.IsNullOrEmpty(sourcefile) || string.IsNullOrEmpty(pfxbase64) || string.IsNullOrEmpty(pfxPass) || string.IsNullOrEmpty(sealbase64) || page <= 0)
            {
                res = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));//输入为空
                return JsonConvert.SerializeObject(res);
            }
            //检查文件存在
            try
            {
                FileInfo sourcefi = new FileInfo(sourcefile);
                if (!sourcefi.Exists)
                {
                    res = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000010));
                    Globals.logger.Error(res);
                    return JsonConvert.SerializeObject(res);
                }
            }
            catch (Exception e)
            {
                Globals.logger.Error(e.ToString());
                return HandleException(e, res);
            }
            //加载证书
            try
            {
                // The constructor throws on bad base64 or a wrong password, which goes to
                // HandleException.
                signCert = new X509Certificate2(Convert.FromBase64String(pfxbase64), pfxPass);
                if (signCert == null)
                {
                    res = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000003));//获取证书失败
                    Globals.logger.Error(JsonConvert.SerializeObject(res));
                    return JsonConvert.SerializeObject(res);
                }
            }
            catch (Exception e)
            {
                return HandleException(e, res);
            }
            string sealPath = string.Empty;
            try
            {
                // The image is decoded into a fresh temp file and then passed through
                // transportPic. Any failure here is ignored, and a bad image surfaces later when
                // Image.GetInstance reads sealPath inside the signing try.
                sealPath = Path.GetTempFileName();
                PRIDEVIOEnDe.Base64StringToImage(sealbase64, sealPath);
                sealPath = PRIDEVIOEnDe.transportPic(sealPath);
            }
            catch { }
            //定义对临时文件还是原始文件进行操作
            String src = sourcefile;
            String dest = System.IO.Path.GetTempFileName();
            FileStream os = null;
            try
            {
                //下面开始生成pdf盖章文件
                X509CertificateParser cp = new X509CertificateParser();
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(signCert.RawData) };

                os = new FileStream(dest, FileMode.Create);

                IExternalSignature pks = new X509Certificate2Signature(signCert, "SHA-256");//以证书为关键信息
                PdfReader reader = new PdfReader(src);
                PdfSignatureAppearance appearance = PdfStamper.CreateSignature(reader, os, '\0', null, true).SignatureAppearance;
                // Unlike the token variants, this path writes fixed reason and location strings
                // into the signature.
                appearance.Reason = "examplesafeseal";
                appearance.Location = "example";
                appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.DESCRIPTION;
                // The image is loaded from bytes rather than a path, so whatever path transportPic
                // returned must be readable as a whole file.
                Image img = Image.GetInstance(System.IO.File.ReadAllBytes(sealPath));
                Rectangle mediabox = reader.GetPageSizeWithRotation(page);
                float pageWidth = mediabox.Width;
                float pageHeight = mediabox.Height;
                // When leftop is false, coordinates are mirrored so the caller measures from the
                // right and bottom. For example, fractions x=0.2, y=0.1 become 0.8, 0.9, and
                // absolute x=100 on a 595-wide page becomes 495. -1 sentinels are left as they
                // are.
                if (!leftop)
                {
                    // The branch depends only on x, so y is treated as a fraction or as absolute
                    // according to x.
                    if (x < 1f && x != -1)
                    {
                        x = 1f - x;
                        y = 1f - y;
                    }
                    else
                    {
                        if (x != -1)
                        {
                            x = pageWidth - x;
                        }
                        if (y != -1)
                        {
                            y = pageHeight - y;
                        }
                    }
                }
                //转换逻辑坐标
                if (x < 1f && x != -1)
                {
                    x = pageWidth * x;
                    y = pageHeight * y;
                    // From here on, the same fractional, absolute and -1 rules and centring as the
                    // token variants apply, using the sealScale set at the top of this method.
                    y = pageHeight - y - img.Height * sealScale;//右上
                }
                else
                {
                    if (x == -1)
                    {
                        x = pageWidth - 300;//盖骑缝章，右缘 
                    }
                    if (y == -1)
                    {
                        y = 100;//最低端盖章
                    }
                    else
                    {
                        y = pageHeight - y - img.Height * sealScale;
                    }
                }
                //调整盖章位置偏移
                x -= img.Width * sealScale / 2;
                // Centres the seal on the converted point, as traced in DoPdfStdSealByKeyAtPos.
                y += img.Height * sealScale / 2;

                //调整盖章位置偏移，左下角为基准
                x += mediabox.Left;
                // Shifts by the media-box origin so placement also works on pages not anchored at
                // (0,0).
                y += mediabox.Bottom;

                appearance.SetVisibleSignature(new Rectangle(x, y, x + (img.Width * sealScale), y + (img.Height * sealScale)), page, appearance.GetNewSigName());

                appearance.SignatureGraphic = img;
                appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.GRAPHIC;
                // An ordinary detached CMS signature, where the PFX key inside
                // X509Certificate2Signature does the signing.
                MakeSignature.SignDetached(appearance, pks, chain, null, null, null, 0, CryptoStandard.CMS);

                // The result is set to success only after ChangeFile returns. Nothing else is
                // logged on success.
                PRIDEVIOEnDe.ChangeFile(dest, src);
                res.Code = "0";
                res.Message = null;
                res.Result = "success";
            }
            catch (Exception e)
            {
                // The prefix tags PFX position-sealing failures in the log.
                Globals.logger.Error("坐标盖章PFX" + e);
                try
                {
                    // The temp output is removed on failure. A failure during cleanup replaces the
                    // original error in the result.
                    if (os != null)
                    {
                        os.Close();//关闭文件流
                        File.Delete(dest);//删除文件
                    }
                    else
                    {
                        File.Delete(dest);
                    }
                }
                catch (Exception e1)
                {
                    return HandleException(e1, res);
                }
                return HandleException(e, res);
            }

            // 释放内存中私钥信息
            try
            {
                // A PFX loaded without an exportable RSA CSP key may not cast, and in that case
                // the catch returns an error after the PDF has already been signed.
                System.Security.Cryptography.RSACryptoServiceProvider prikey = (System.Security.Cryptography.RSACryptoServiceProvider)signCert.PrivateKey;
                if (null != prikey)
                {
                    prikey.Clear();
                }
            }
            catch (Exception e)
            {
                return HandleException(e, res);
            }
            return JsonConvert.SerializeObject(res);
        }

        /// <summary>
        /// Validates the file paths, prepares the seal image, then converts the PFX and image files
        /// to base64 for DoPdfStdSealByPfxAtPosFromBase64. Page is not checked here; that method
        /// rejects values below 1.
        /// </summary>
        public string DoPdfStdSealByPfxAtPos(string sourcefile, string pfxPath, string pfxPass, string sealPath, int page, float x, float y)
        {
            Globals.logger.Error("sourcefile:" + sourcefile + "||pfxPath:" + pfxPath + "||sealPath:" + sealPath + "||page：" + page + "||x:" + x + "||y:" + y);//输入日志
            Return res = new Return();
            if (sourcefile == null || pfxPass == null || pfxPath == null || sealPath == null || sourcefile.Equals("") || pfxPass.Equals("") || pfxPath.Equals("") || sealPath.Equals(""))
            {
                res = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));//输入为空
                return JsonConvert.SerializeObject(res);
            }
            //检查文件存在
            try
            {
                FileInfo sourcefi = new FileInfo(sourcefile);
                if (!sourcefi.Exists)
                {
                    res = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000010));
                    Globals.logger.Error(res);
                    return JsonConvert.SerializeObject(res);
                }
            }
            catch (Exception e)
            {
                Globals.logger.Error(e.ToString());
                return HandleException(e, res);
            }
            try
            {
                // A missing PFX file returns E0x05000011, which is distinct from the seal-file
                // code E0x05000012.
                FileInfo pfxPathfi = new FileInfo(pfxPath);
                if (!pfxPathfi.Exists)
                {
                    res = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000011));
                    Globals.logger.Error(res);
                    return JsonConvert.SerializeObject(res);
                }
            }
            catch (Exception e)
            {
                Globals.logger.Error(e.ToString());
                return HandleException(e, res);
            }
            try
            {
                FileInfo sealPathfi = new FileInfo(sealPath);
                if (!sealPathfi.Exists)
                {
                    res = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000012));
                    Globals.logger.Error(res);
                    return JsonConvert.SerializeObject(res);
                }
            }
            catch (Exception e)
            {
                // A path error on the seal file is only logged here, with no ".png" rewrite, and
                // processing continues.
                Globals.logger.Error(e.ToString());
            }
            //解密印章数据
            try
            {
                // The same in-place call on the seal file as the token variants, followed by
                // transportPic when the file exists.
                DecryptSealInfoFile(sealPath, sealPath);
            }
            catch (Exception e)
            {
                return HandleException(e, res);
            }
            if (File.Exists(sealPath)) {
                try
                {
                    sealPath = PRIDEVIOEnDe.transportPic(sealPath);
                }
                catch (Exception e)
                {
                    return HandleException(e, res);
                }
            }
            // The defaults apply here: sealScale is reset to 1 and leftop is true, so coordinates
            // are not mirrored. File read errors here are not caught and propagate to the caller.
            return DoPdfStdSealByPfxAtPosFromBase64(sourcefile, Convert.ToBase64String(File.ReadAllBytes(pfxPath)), pfxPass, Convert.ToBase64String(File.ReadAllBytes(sealPath)), page, x, y);
        }

        /// <summary>
        /// 盖章函数2016
        /// </summary>
        /// <param name="dn"></param>
        /// <param name="password"></param>
        /// <param name="boundID"></param>
        /// <param name="boundVal"></param>
        /// <param name="dataID"></param>
        /// <returns></returns>
        public string DoWebSealByEKey(string dn, string password, string boundID, string boundVal, string dataID)//基准id,基准值，印章id
        {
            // Picks a seal image from the key by ID, signs boundVal, and then signs a JSON bundle
            // of boundID, the image and that first signature. The second signature is returned in
            // Result.
            Return res = new Return();
            if (dn == null || password == null || boundID == null || boundVal == null || dataID == null || dn.Equals("") || password.Equals("") || boundID.Equals("") || boundVal.Equals("") || dataID.Equals(""))
            {
                res = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));//输入为空
                return JsonConvert.SerializeObject(res);
            }
            PRIDEVIOCrypt.PRIDEVIOCrypt prideVioCrypt = new PRIDEVIOCrypt.PRIDEVIOCrypt();
            Dictionary<string, string> dictionary2 = new Dictionary<string, string>();//盖章信息列表,此处只取第一个
            //sign印章列表
            Service service = new Service();
            // Returns JSON with Code, Message and a Result holding a JSON array of id/value seal
            // entries.
            string strSealList = service.GetAllSealWithOutLouOut(password);
            // This parsing is outside any try, so a reply that is not a JSON object with a Code
            // field throws to the caller.
            JObject jObject = (JObject)JsonConvert.DeserializeObject(strSealList);
            string sCode = jObject["Code"].ToString();
            string signPicBae64 = "";
            if (sCode.Equals("0") == true)
            {
                string listResult = jObject["Result"].ToString();
                try
                {
                    JArray jArray = (JArray)JsonConvert.DeserializeObject(listResult);
                    foreach (JToken jToken in jArray.Children())//List里面按照ID查找
                    {
                        string actSealID = jToken.SelectToken("id").ToString();
                        // An ID that matches dataID exactly, or dataID followed by a NUL
                        // character, counts as a match. The first match wins.
                        if (actSealID.Equals(dataID)||actSealID.Equals(dataID+'\0'))
                        {
                            signPicBae64 = jToken.SelectToken("value").ToString();
                            break;
                        }
                    }
                    // If no entry matches, or if the matched value is empty, the call stops with
                    // code 0x03000000.
                    if (signPicBae64.Equals(""))
                    {
                        res.Code = "0x03000000";//设置印章出错
                        res.Message = "未找到指定印章";
                        Globals.logger.Error(JsonConvert.SerializeObject(res));
                        return JsonConvert.SerializeObject(res);
                    }
                }
                catch (Exception e)
                {
                    res.Code = "0x03000000";//设置印章出错
                    res.Message = e.ToString();//设置印章出错
                    Globals.logger.Error(JsonConvert.SerializeObject(res));
                    res.Message = e.Message;
                    return JsonConvert.SerializeObject(res);
                }
            }
            else
            {
                Globals.logger.Error("从adapt里面获取signPicBae64报错了:" + strSealList);
                res.Code = sCode;
                // The key's own code and message are passed through unchanged.
                res.Message = jObject["Message"].ToString();//获取印章信息包错误，待盖章文件的基准值
                return JsonConvert.SerializeObject(res);
            }


            // The first signing call covers boundVal with the certificate for dn, using SHA1. Its
            // JSON reply carries Code, Result and Message.
            JObject jobj = (JObject)JsonConvert.DeserializeObject(prideVioCrypt.SignMsgDetached(boundVal, dn, PRIDEVIOCrypt.PRIDEVIOCrypt.SHA1));
            string sCodes = jobj["Code"].ToString();
            string resultStr = "";
            if (sCodes.Equals("0"))
            {
                // The bundle keys are boundID, picVal and signStr. Serialising the bundle gives
                // the content for the second signature.
                dictionary2.Add("boundID", boundID);
                dictionary2.Add("picVal", signPicBae64);
                dictionary2.Add("signStr", jobj["Result"].ToString());
                string content = JsonConvert.SerializeObject(dictionary2);
                // The second call signs the whole serialised bundle with the same DN and
                // algorithm.
                string externalData = prideVioCrypt.SignMsg(content, dn, PRIDEVIOCrypt.PRIDEVIOCrypt.SHA1);
                JObject jobj2 = (JObject)JsonConvert.DeserializeObject(externalData);
                string sCodes2 = jobj2["Code"].ToString();
                if (sCodes2.Equals("0"))
                {
                    res.Code = "0";
                    // Only the second signature's output is returned. The bundle itself is not
                    // included in res.
                    res.Result = jobj2["Result"].ToString();
                    resultStr = JsonConvert.SerializeObject(res);
                }
                else
                {
                    Globals.logger.Error("非分离式签名出错了:" + externalData);
                    // A failure in the second call passes its code and message through.
                    res.Code = sCodes2;
                    res.Message = jobj2["Message"].ToString();//分离式签名出错
                    return JsonConvert.SerializeObject(res);
                }
            }
            else
            {
                Globals.logger.Error("分离式签名出错了:" + jobj);
                // A failure in the first call stops here, before the bundle is built.
                res.Code = sCodes;
                res.Message = jobj["Message"].ToString();//分离式签名出错
                return JsonConvert.SerializeObject(res);
            }
            // Reached only when both signing calls returned code "0".
            return resultStr;
        }

    }
}
