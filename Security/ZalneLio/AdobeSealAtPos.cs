/*
 * Stamps a seal image onto one page of a PDF and adds a detached CMS signature made with a signer
 * certificate, writing the signed output to a temporary file first. Each route shares one
 * pipeline: validate the arguments, decrypt the Base64 seal and write it to a temporary image
 * file, resolve the certificate, open a PdfReader and an append-mode stamper, turn the caller's
 * x/y into a page rectangle, sign, then pass the temporary output and the source path to
 * ChangeFile. The picture-ID wrappers first read the key's seal list through
 * GetAllSealWithOutLouOut with the PIN, pick an entry by id, and then call the base overload that
 * takes the service instance. Results come back as a Return object serialized to JSON. The finally
 * blocks log out of the slot and dispose the library after each signing attempt.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.X509;
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using UTCENUM;
using UTCFORMAT;
using ZalneLio.Utils;
using TorbeRio;

namespace ZalneLio
{
    /// <summary>
    ///  PDF电子签章
    /// </summary>
    public partial class AdobeSeal
    {
        /// <summary>
        /// Signs with a certificate found by subject DN. Only the X509Certificate2Signature path
        /// with SHA-256 is used here. The PIN is checked through PRIDEVIOKey.LoginKey after the
        /// reader is already open. On success Result is "success".
        /// </summary>
        public string DoPdfStdSealByKeyAtPosBase(string sourcefile, string pinCode, string dnName, string sealBase64, int page, float x, float y)
        {
            Globals.logger.Error("进来盖章1");
            Return ret = new Return();


            // An empty DN means the default signer's subject is used. If no default signer exists,
            // the call ends with E0x05000003, the same code returned later when the DN lookup
            // finds nothing.
            if (string.IsNullOrEmpty(dnName))
            {
                var cert = privedor.Service.GetSignerCert();
                if (cert == null)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000003));
                    Globals.logger.Error(JsonConvert.SerializeObject(ret));
                    return JsonConvert.SerializeObject(ret);
                }
                dnName = cert.SubjectName.Name;
                Globals.logger.Error("我再看看dn获取到吗："+cert);

            }
            Globals.logger.Error("sourcefile:" + sourcefile + "||pinCode:******" + "||dnName:" + dnName + "||sealBase64:" + sealBase64+"||page:"+page+"||x:"+x+"||y:"+y);
            // All string inputs must be non-null and non-empty, and page must be at least 1. Any
            // failure returns E0x05000001 before any file is touched. No upper bound on page is
            // checked here.
            if (sourcefile == null || pinCode == null || dnName == null || sealBase64 == null || page <= 0 || sourcefile.Equals("") || pinCode.Equals("") || dnName.Equals("") || sealBase64.Equals(""))
            {
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                return JsonConvert.SerializeObject(ret);
            }

            //判读文件是否为pdf格式文件
            if (!sourcefile.EndsWith("pdf") && !sourcefile.EndsWith("PDF"))
            {
                // The extension test is case-sensitive and needs no dot. "a.pdf" and "a.PDF" pass,
                // "a.Pdf" is rejected, and a name that merely ends in the letters "pdf" passes.
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000007));
                Globals.logger.Error(ret);
                return JsonConvert.SerializeObject(ret);
            }

            //生成印章图片
            string sealImgFilePath = Path.GetTempFileName();
            // GetTempFileName has just created an empty file. The seal text goes through
            // DecryptBase64 and is written into that file as an image. transportPic may return a
            // different path, and that path is the one later loaded by Image.GetInstance. Failures
            // here leave through HandleException before any certificate or PDF work starts.
            try
            {
                sealBase64 = DecryptBase64(sealBase64);
            
                PRIDEVIOEnDe.Base64StringToImage(sealBase64, sealImgFilePath);
                sealImgFilePath = PRIDEVIOEnDe.transportPic(sealImgFilePath);
            }
            catch (Exception ex)
            {
                return HandleException(ex, ret);
            }
            //获取证书

            X509Certificate2 signerCert = null;

            try
            {
                signerCert = privedor.Service.GetSignerCertByDN(dnName);
                if (signerCert == null)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000003));
                    Globals.logger.Error(JsonConvert.SerializeObject(ret));
                    return JsonConvert.SerializeObject(ret);
                }
                else
                {
                    Globals.logger.Info("证书获取成功：" + signerCert.ToString());
                }
            }
            catch (Exception ex)
            {
                // Lookup failures use code 0x03000000. The full ex.ToString() text is logged, then
                // Message is replaced by ex.Message, so the returned JSON carries only the short
                // text.
                ret.Code = "0x03000000";
                ret.Message = ex.ToString();
                ret.Result = null;

                Globals.logger.Error(JsonConvert.SerializeObject(ret));
                ret.Message = ex.Message;
                return JsonConvert.SerializeObject(ret);
            }

            string src = sourcefile;
            // Signing writes to a fresh temporary file rather than to src, because PdfReader is
            // still reading src while the stamper writes. The source path is only handed to
            // ChangeFile after signing completes.
            string dest = System.IO.Path.GetTempFileName();

            PdfReader reader = null;
            FileStream os = null;
            // This instance is used only for DisposeLibrary in the finally block.
            privedor.Service adapt = new privedor.Service();

            try
            {
                Org.BouncyCastle.X509.X509CertificateParser certParser = new Org.BouncyCastle.X509.X509CertificateParser();
                // The chain holds just the signer certificate, converted from its raw DER bytes
                // into BouncyCastle form for MakeSignature. No issuer certificates are added.
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { certParser.ReadCertificate(signerCert.RawData) };
                os = new FileStream(dest, FileMode.Create);
                IExternalSignature pks = new X509Certificate2Signature(signerCert, "SHA-256");
                reader = new PdfReader(src);

                // The PIN login happens after the output stream and reader are open. A non-"0"
                // code therefore closes both and deletes dest before returning the login result as
                // JSON. The finally block still logs out and disposes the library.
                TorbeRio.Return pinret = Pridevio.Cores.PRIDEVIOKey.LoginKey(pinCode);
                if (pinret.Code != "0")
                {
                    os.Close();
                    reader.Close();
                    System.IO.File.Delete(dest);
                    return Pridevio.Utils.JsonUtil.Serialize(pinret);
                }

               
                // Setting append to true makes iText write an incremental update, so existing
                // content and earlier signatures are kept. '\0' keeps the PDF version, and the
                // null temp path keeps the work in memory before it goes to os.
                PdfSignatureAppearance signatureApp = PdfStamper.CreateSignature(reader, os, '\0', null, true).SignatureAppearance;
                signatureApp.Reason = "braderexsafeseal";
                signatureApp.Location = "braderex";
                // DESCRIPTION is overwritten by GRAPHIC before signing, so only the image is drawn
                // in the field.
                signatureApp.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.DESCRIPTION;
                Image img = Image.GetInstance(sealImgFilePath);
                // GetPageSizeWithRotation swaps width and height for pages rotated by 90 or 270
                // degrees, so pw and ph follow the page as displayed.
                Rectangle pageSize = reader.GetPageSizeWithRotation(page);
                float pw = pageSize.Width;
                float ph = pageSize.Height;
                //如果x在0-1之间，则认为x,y是因为小数化之后的结果，则可以将x,y还原成真实
                if (x < 1 && x != -1)
                {

                    // An x below 1 other than -1 makes both x and y fractions of the page,
                    // measured from the top-left. Example on a 595x842 page with a scaled seal of
                    // 100x100, x=0.5 and y=0.25: x becomes 297.5, y becomes 210.5, then
                    // 842-210.5-100=531.5. Zero and negative x values other than -1 also take this
                    // branch, and y=-1 is scaled here like any other fraction.
                    x = pw * x;
                    y = ph * y;
                    y = ph - y - img.Height * sealScale;
                }
                else
                {
                    // An x of 1 or more is an absolute point count from the left. -1 picks a
                    // default 300 points in from the right edge, for example 595-300=295.
                    if (x == -1)
                    {
                        x = pw - 300;
                    }
                    if (y == -1)
                    {
                        // The default y of 100 already counts from the bottom, so it skips the
                        // flip. After the half-height shift below, the box's bottom edge sits at
                        // 100 plus half the scaled seal height.
                        y = 100;
                    }
                    else
                    {
                        // An absolute y counts down from the top. For y=200 and a 100-point seal
                        // the flip gives 842-200-100=542.
                        y = ph - y - img.Height * sealScale;
                    }
                }

                // Shifting left by half the width and up by half the height makes the caller's
                // point the seal's center, because the flipped box spans ph-y-h/2 to ph-y+h/2. In
                // the fraction example x=297.5-50=247.5 and y=531.5+50=581.5. The center is
                // therefore (297.5, 631.5), which is 210.5 points below the top.
                x = x - img.Width * sealScale / 2;
                y = y + img.Height * sealScale / 2;

                //以下操作解决偏移量的问题
                x = x + pageSize.Left;
                // Pages whose box does not start at the origin have a non-zero Left or Bottom.
                // Adding them moves the rectangle from page-relative values into the page's own
                // coordinate space.
                y = y + pageSize.Bottom;

                // The field rectangle is exactly the scaled image size on the requested page. It
                // gets a fresh name from GetNewSigName, so existing signature fields are not
                // reused.
                signatureApp.SetVisibleSignature(new iTextSharp.text.Rectangle(x, y, x + img.Width * sealScale, y + img.Height * sealScale), page, signatureApp.GetNewSigName());
                //信在签名中的位置
                signatureApp.SignatureGraphic = img;
                signatureApp.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.GRAPHIC;
                // This is a detached CMS signature with no CRL, OCSP or timestamp client. An
                // estimated size of 0 lets iText reserve its own default space for the signature
                // contents.
                MakeSignature.SignDetached(signatureApp, pks, chain, null, null, null, 0, CryptoStandard.CMS);
                // Reached only after SignDetached returns. ChangeFile receives the signed
                // temporary file and the original path.
                PRIDEVIOEnDe.ChangeFile(dest, src);
                ret.Code = "0";
                ret.Message = null;
                ret.Result = "success";
                Globals.logger.Info(JsonConvert.SerializeObject(ret));

            }
            catch (Exception ex)
            {

                // On failure the stream is closed before deleting dest, since an open handle
                // blocks deletion on Windows. If this cleanup throws, that exception is reported
                // and the original one is dropped.
                try
                {
                    if (os != null)
                    {
                        os.Close();
                        System.IO.File.Delete(dest);
                    }
                    else
                    {
                        System.IO.File.Delete(dest);
                    }
                }
                catch (Exception ex1)
                {
                    return HandleException(ex1, ret);
                }
                return HandleException(ex, ret);
            }
            finally
            {
                // Runs on every exit from the try, including the early login-failure return, so
                // the slot is logged out and the library released after each attempt.
                privedor.Service.LogOutFromSlot();
                adapt.DisposeLibrary();
            }
            try
            {
                // Reached only when the try block finished without returning. The cast expects an
                // RSACryptoServiceProvider. Any other key type, or a key that cannot be read,
                // throws here; that is only logged and ret stays as set.
                var key = (RSACryptoServiceProvider)signerCert.PrivateKey;
                if (key != null)
                {
                    key.Clear();
                }
            }
            catch (Exception ex)
            {

                Globals.logger.Error(ex.ToString());
            }

            Globals.logger.Error("结果：" + JsonConvert.SerializeObject(ret));
            return JsonConvert.SerializeObject(ret); ;
        }

        /// <summary>
        /// Same pipeline as the DN overload, but the certificate is used exactly as given, with no
        /// lookup. pinCode is validated for presence only, since this overload makes no login call
        /// of its own. PdfReader is local to the try block.
        /// </summary>
        public string DoPdfStdSealByKeyAtPosBase(string sourcefile, string pinCode, System.Security.Cryptography.X509Certificates.X509Certificate2 cert, string sealBase64, int page, float x, float y)
        {
            Globals.logger.Error("进来盖章1");
            Return ret = new Return();
            
            Globals.logger.Error("sourcefile:" + sourcefile + "||pinCode:******"  + "||sealBase64:" + sealBase64 + "||page:" + page + "||x:" + x + "||y:" + y);
            // Same argument rules as the DN overload, minus the DN.
            if (sourcefile == null || pinCode == null  || sealBase64 == null || page <= 0 || sourcefile.Equals("") || pinCode.Equals("")  || sealBase64.Equals(""))
            {
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                return JsonConvert.SerializeObject(ret);
            }

            //判读文件是否为pdf格式文件
            if (!sourcefile.EndsWith("pdf") && !sourcefile.EndsWith("PDF"))
            {
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000007));
                Globals.logger.Error(ret);
                return JsonConvert.SerializeObject(ret);
            }

            //生成印章图片
            string sealImgFilePath = Path.GetTempFileName();
            // Same seal decoding as above. Any failure leaves through HandleException.
            try
            {
                sealBase64 = DecryptBase64(sealBase64);

                PRIDEVIOEnDe.Base64StringToImage(sealBase64, sealImgFilePath);
                sealImgFilePath = PRIDEVIOEnDe.transportPic(sealImgFilePath);
            }
            catch (Exception ex)
            {
                return HandleException(ex, ret);
            }

            string src = sourcefile;
            string dest = System.IO.Path.GetTempFileName();


            FileStream os = null;
            privedor.Service adapt = new privedor.Service();

            try
            {
                Org.BouncyCastle.X509.X509CertificateParser certParser = new Org.BouncyCastle.X509.X509CertificateParser();
                // The supplied certificate feeds both the single-entry BouncyCastle chain and the
                // SHA-256 signer.
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { certParser.ReadCertificate(cert.RawData) };
                os = new FileStream(dest, FileMode.Create);
                IExternalSignature pks = new X509Certificate2Signature(cert, "SHA-256");
                PdfReader reader = new PdfReader(src);

          

                PdfSignatureAppearance signatureApp = PdfStamper.CreateSignature(reader, os, '\0', null, true).SignatureAppearance;
                signatureApp.Reason = "braderexsafeseal";
                signatureApp.Location = "braderex";
                signatureApp.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.DESCRIPTION;
                Image img = Image.GetInstance(sealImgFilePath);
               
                Rectangle pageSize = reader.GetPageSizeWithRotation(page);
                float pw = pageSize.Width;
                float ph = pageSize.Height;
                //如果x在0-1之间，则认为x,y是因为小数化之后的结果，则可以将x,y还原成真实
                if (x < 1 && x != -1)
                {

                    // Placement follows the rules traced in the DN overload. x below 1 (except -1)
                    // means fractions; -1 gives the defaults; otherwise y counts from the top. The
                    // result is then centered on the point and offset by the page's Left and
                    // Bottom.
                    x = pw * x;
                    y = ph * y;
                    y = ph - y - img.Height * sealScale;
                }
                else
                {
                    if (x == -1)
                    {
                        x = pw - 300;
                    }
                    if (y == -1)
                    {
                        y = 100;
                    }
                    else
                    {
                        y = ph - y - img.Height * sealScale;
                    }
                }

                x = x - img.Width * sealScale / 2;
                y = y + img.Height * sealScale / 2;

                //以下操作解决偏移量的问题
                x = x + pageSize.Left;
                y = y + pageSize.Bottom;

                signatureApp.SetVisibleSignature(new iTextSharp.text.Rectangle(x, y, x + img.Width * sealScale, y + img.Height * sealScale), page, signatureApp.GetNewSigName());
                //信在签名中的位置
                signatureApp.SignatureGraphic = img;
                signatureApp.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.GRAPHIC;
                // There is no SM2 branch in this overload; signing always goes through
                // X509Certificate2Signature.
                MakeSignature.SignDetached(signatureApp, pks, chain, null, null, null, 0, CryptoStandard.CMS);
                PRIDEVIOEnDe.ChangeFile(dest, src);
                ret.Code = "0";
                ret.Message = null;
                ret.Result = "success";
               

            }
            catch (Exception ex)
            {

                try
                {
                    if (os != null)
                    {
                        os.Close();
                        System.IO.File.Delete(dest);
                    }
                    else
                    {
                        System.IO.File.Delete(dest);
                    }
                }
                catch (Exception ex1)
                {
                    return HandleException(ex1, ret);
                }
                return HandleException(ex, ret);
            }
            finally
            {
                // Logout and library disposal run here even though this overload performs no login
                // itself.
                privedor.Service.LogOutFromSlot();
                adapt.DisposeLibrary();
            }
          
            Globals.logger.Error("结果：" + JsonConvert.SerializeObject(ret));
            return JsonConvert.SerializeObject(ret); ;
        }

        /// <summary>
        /// Picture ID "11" selects the seal image from the key's seal list; the companion method
        /// below uses "12".
        /// </summary>
        public string DoPdfStdSealByKeyAtPos(string sourcefile, string pinCode, int page, float x, float y)
        {
            return DoPdfStdSealByKeyAtPosByPicID(sourcefile, pinCode, page, x, y,"11");
        }

        /// <summary>
        /// Same as the seal call, but selects picture ID "12".
        /// </summary>
        public string DoPdfStdSignByKeyAtPos(string sourcefile, string pinCode, int page, float x, float y)
        {
            return DoPdfStdSealByKeyAtPosByPicID(sourcefile, pinCode, page, x, y, "12");
        }

        /// <summary>
        /// Gets the default signer certificate, asks the service for every seal entry using the
        /// PIN, and passes the entry whose id matches picID to the base overload. That overload is
        /// given the same service instance.
        /// </summary>
        internal string  DoPdfStdSealByKeyAtPosByPicID(string sourcefile, string pinCode, int page, float x, float y,string picID)
        {
            Return ret = new Return();


            //获取证书

            X509Certificate2 cert = null;
            privedor.Service adapt = new privedor.Service();

            try
            {
                cert = privedor.Service.GetSignerCert();
                if (cert == null)
                {
                    // A missing default certificate ends the call with E0x05000003 before the PIN
                    // is used.
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000003));
                    Globals.logger.Error(JsonConvert.SerializeObject(ret));
                    return JsonConvert.SerializeObject(ret);
                }
                else
                {
                    Globals.logger.Info("证书获取成功：" + cert.ToString());
                }
            }
            catch (Exception ex)
            {
                ret.Code = "0x03000000";
                ret.Message = ex.ToString();
                ret.Result = null;

                Globals.logger.Error(JsonConvert.SerializeObject(ret));
                ret.Message = ex.Message;
                return JsonConvert.SerializeObject(ret);
            }
            //首先获取印章信息
            string alljson = adapt.GetAllSealWithOutLouOut(pinCode);



            // The service reply is JSON with Code, Message and Result. This parsing sits outside
            // any try, so malformed JSON or a missing Code (ToString on a null token) throws to
            // the caller rather than producing a Return.
            JObject responsej = (JObject)JsonConvert.DeserializeObject(alljson);
            string res = responsej["Code"].ToString();
            String sealImgBase64 = "";
            if (res.Equals("0"))
            {

                try
                {

                    // Result is parsed a second time. A string token yields its raw JSON text
                    // through ToString, and an embedded array yields its serialized form, so both
                    // become the JArray of id/value objects.
                    JArray ja1 = (JArray)JsonConvert.DeserializeObject(responsej["Result"].ToString());

                    foreach (JToken o in ja1.Children())
                    {
                        string id = o.SelectToken("id").ToString();
                        // An id with one trailing NUL character also matches, and the first match
                        // wins. If nothing matches, sealImgBase64 stays empty and the base
                        // overload rejects it with E0x05000001.
                        if (id.Equals(picID) || id.Equals(picID+"\0"))
                        {

                            sealImgBase64 = o.SelectToken("value").ToString();
                            break;

                        }


                    }
                }
                catch (Exception ex)
                {
                    // A parse failure returns 0x03000000 with the short message. Result keeps its
                    // default value.
                    ret.Code = "0x03000000";
                    ret.Message = ex.ToString();

                    Globals.logger.Error(JsonConvert.SerializeObject(ret));
                    ret.Message = ex.Message;
                    return JsonConvert.SerializeObject(ret);
                }






            }
            else
            {
                // A non-"0" service code is passed straight through as the returned Code, together
                // with the service's Message.
                Globals.logger.Error("从adapt里面获取signPicBae64报错了:" + alljson);
                ret.Code = res;
                ret.Message = responsej["Message"].ToString();
                return JsonConvert.SerializeObject(ret);
            }

            // The service instance is shared, so the base overload's loginAndRemeberPin and
            // DisposeLibrary act on it.
            return DoPdfStdSealByKeyAtPosBase(adapt, sourcefile, pinCode, cert, sealImgBase64, page, x, y);
        }

        /// <summary>
        /// Variant that takes an explicit certificate ahead of the PIN. It always picks seal id
        /// "11" and otherwise repeats the picture-ID lookup.
        /// </summary>
        public string DoPdfStdSealByKeyAtPos(string sourcefile, X509Certificate2 cert,string pinCode, int page , float x, float y)
        {

            Return ret = new Return();
            privedor.Service adapt = new privedor.Service();

            //获取证书
            try
            {
                if (cert == null)
                {
                    // A null certificate returns E0x05000003 before the service is asked for
                    // seals.
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000003));
                    Globals.logger.Error(JsonConvert.SerializeObject(ret));
                    return JsonConvert.SerializeObject(ret);
                }
                else
                {
                    Globals.logger.Info("证书获取成功：" + cert.ToString());
                }
            }
            catch (Exception ex)
            {
                ret.Code = "0x03000000";
                ret.Message = ex.ToString();
                ret.Result = null;

                Globals.logger.Error(JsonConvert.SerializeObject(ret));
                ret.Message = ex.Message;
                return JsonConvert.SerializeObject(ret);
            }

            //首先获取印章信息
            string alljson = adapt.GetAllSealWithOutLouOut(pinCode);



            // Same reply handling as the picture-ID method. Errors outside the try propagate to
            // the caller.
            JObject responsej = (JObject)JsonConvert.DeserializeObject(alljson);
            string res = responsej["Code"].ToString();
            String sealImgBase64 = "";
            if (res.Equals("0"))
            {

                try
                {

                    JArray ja1 = (JArray)JsonConvert.DeserializeObject(responsej["Result"].ToString());

                    foreach (JToken o in ja1.Children())
                    {
                        string id = o.SelectToken("id").ToString();
                        if (id.Equals("11") || id.Equals("11" + "\0"))
                        {

                            sealImgBase64 = o.SelectToken("value").ToString();
                            break;

                        }


                    }
                }
                catch (Exception ex)
                {
                    ret.Code = "0x03000000";
                    ret.Message = ex.ToString();

                    Globals.logger.Error(JsonConvert.SerializeObject(ret));
                    ret.Message = ex.Message;
                    return JsonConvert.SerializeObject(ret);
                }


            }
            else
            {
                Globals.logger.Error("从adapt里面获取signPicBae64报错了:" + alljson);
                ret.Code = res;
                ret.Message = responsej["Message"].ToString();
                return JsonConvert.SerializeObject(ret);
            }

            // Hands over the shared service so login and disposal happen on the same instance.
            return DoPdfStdSealByKeyAtPosBase(adapt, sourcefile, pinCode, cert, sealImgBase64, page, x, y);
        }

        /// <summary>
        /// Handles both RSA and SM2 certificates. RSA goes through iText's
        /// X509Certificate2Signature; SM2 goes through PRIDEVIOMakeSignature with the PIN and the
        /// subject name.
        /// </summary>
        public string DoPdfStdSealByKeyAtPosBase(privedor.Service adapt,string sourcefile, string pinCode, System.Security.Cryptography.X509Certificates.X509Certificate2 cert, string sealBase64, int page, float x, float y)
        {


            // DisposeLibrary is called on adapt in finally, and adapt is also what performs the
            // PIN login. On success Result is the source path rather than "success".
            Return ret = new Return();
            // isSm2 is decided once, from CertUtils.GetCertType. It controls both whether an
            // X509Certificate2Signature is built and which SignDetached is called.
            bool isSm2 = Cert.CertUtils.GetCertType(cert).Equals("SM2");
            // Building the log text sits inside an empty catch. An exception there, such as
            // cert.ToString() on a null cert, does not stop the method.
            try
            {
                string tolog = "文件路径：" + sourcefile + "pinCode:******" + "sealBase64:" + sealBase64 + "page:" + page + "坐标：" + Convert.ToString(x) + "," + Convert.ToString(y) + "cert:" + cert.ToString();

                Globals.logger.Error(tolog);
            }
            catch
            {

            }
            Globals.logger.Error("是否有私钥：" + (cert != null && cert.HasPrivateKey));

            // Unlike the DN overload, a null cert fails validation here with E0x05000001. page
            // must still be at least 1.
            if (sourcefile == null || pinCode == null || cert == null || sealBase64 == null || page <= 0 || sourcefile.Equals("") || pinCode.Equals("") || sealBase64.Equals(""))
            {
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                return JsonConvert.SerializeObject(ret);
            }

            //判读文件是否为pdf格式文件
            if (!sourcefile.EndsWith("pdf") && !sourcefile.EndsWith("PDF"))
            {
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000007));
                Globals.logger.Error(ret);
                return JsonConvert.SerializeObject(ret);
            }

            //生成印章图片
            string sealImgFilePath = Path.GetTempFileName();
            try
            {
                sealBase64 = DecryptBase64(sealBase64);

                PRIDEVIOEnDe.Base64StringToImage(sealBase64, sealImgFilePath);
                sealImgFilePath = PRIDEVIOEnDe.transportPic(sealImgFilePath);
            }
            catch (Exception ex)
            {
                return HandleException(ex, ret);
            }

            string src = sourcefile;
            string dest = System.IO.Path.GetTempFileName();

            PdfReader reader = null;
            FileStream os = null;
            // The stamper is kept in a variable so finally can dispose it along with os and
            // reader.
            PdfStamper stamper = null;

            try
            {
                Org.BouncyCastle.X509.X509CertificateParser certParser = new Org.BouncyCastle.X509.X509CertificateParser();
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { certParser.ReadCertificate(cert.RawData) };
                os = new FileStream(dest, FileMode.Create);


                Globals.logger.Error("流生成");
                // For SM2, pks stays null and is never used; the SM2 signer takes the PIN and
                // subject name instead.
                IExternalSignature pks = null;
                if (!isSm2)
                {
                     pks = new X509Certificate2Signature(cert, "SHA-256");
                }
               
                Globals.logger.Error("设置算法");
                reader = new PdfReader(src);


                // Login through the shared service must return "0". Any other value is appended to
                // the failure message under code 0x03000000. The early return still passes through
                // finally, which logs out and disposes os and reader.
                string pinret = adapt.loginAndRemeberPin(pinCode);
                if (!pinret.Equals("0"))
                {
                    ret.Code = "0x03000000";
                    ret.Message = "登录失败" + pinret;
                    ret.Result = null;

                    Globals.logger.Error(JsonConvert.SerializeObject(ret));
                   
                    return JsonConvert.SerializeObject(ret);
                }





                stamper=PdfStamper.CreateSignature(reader, os, '\0', null, true);
                PdfSignatureAppearance signatureApp = stamper.SignatureAppearance;
                signatureApp.Reason = "braderexsafeseal";
                signatureApp.Location = "braderex";
                signatureApp.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.DESCRIPTION;
                Image img = Image.GetInstance(sealImgFilePath);
                Rectangle pageSize = reader.GetPageSizeWithRotation(page);
                float pw = pageSize.Width;
                float ph = pageSize.Height;
                //如果x在0-1之间，则认为x,y是因为小数化之后的结果，则可以将x,y还原成真实
                if (x < 1 && x != -1)
                {

                    // Same placement math as the first overload; the worked numbers there apply
                    // unchanged.
                    x = pw * x;
                    y = ph * y;
                    y = ph - y - img.Height* sealScale;
                }
                else
                {
                    if (x == -1)
                    {
                        x = pw - 300;
                    }
                    if (y == -1)
                    {
                        y = 100;
                    }
                    else
                    {
                        y = ph - y - img.Height * sealScale;
                    }
                }

                x = x - img.Width * sealScale / 2;
                y = y + img.Height * sealScale / 2;

                //以下操作解决偏移量的问题
                x = x + pageSize.Left;
                y = y + pageSize.Bottom;

                signatureApp.SetVisibleSignature(new iTextSharp.text.Rectangle(x, y, x + img.Width * sealScale, y + img.Height * sealScale), page, signatureApp.GetNewSigName());
                //信在签名中的位置
                signatureApp.SignatureGraphic = img;
                signatureApp.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.GRAPHIC;
                // Both signing calls receive the same single-certificate chain, no CRL, OCSP or
                // timestamp client, an estimated size of 0 and CMS format.
                if (!isSm2)
                {
                    MakeSignature.SignDetached(signatureApp, pks, chain, null, null, null, 0, CryptoStandard.CMS);
                }
                else
                {
                    PRIDEVIOMakeSignature.SignDetached(signatureApp, pinCode,cert.SubjectName.Name, chain, null, null, null, 0, CryptoStandard.CMS);
                }
      
                // Reached only after either signing call returns.
                PRIDEVIOEnDe.ChangeFile(dest, src);
                ret.Code = "0";
                ret.Message = null;
                ret.Result = sourcefile;
                Globals.logger.Info(JsonConvert.SerializeObject(ret));

            }
            catch (Exception ex)
            {

                try
                {
                    if (os != null)
                    {
                        os.Close();
                        System.IO.File.Delete(dest);
                    }
                    else
                    {
                        System.IO.File.Delete(dest);
                    }
                }
                catch (Exception ex1)
                {
                    return HandleException(ex1, ret);
                }
                return HandleException(ex, ret);
            }
            finally
            {
                privedor.Service.LogOutFromSlot();
                adapt.DisposeLibrary();
                // Disposing the stamper is guarded because an exception thrown inside finally
                // would replace the method's return value or pending exception. Failures here are
                // only logged.
                if(stamper!=null)
                {
                    try
                    {
                        stamper.Dispose();
                    }
                    catch (Exception ex2)
                    {
                        Globals.logger.Error(ex2.ToString());
                    }
                }
                // os and reader are released after the stamper on every path through the try.
                if (os != null)
                {
                    os.Dispose();
                }
                if (reader != null)
                {
                    reader.Dispose();
                }
            }
            try
            {
                // Same key cleanup as the DN overload. For SM2 certificates the key access or the
                // cast may throw, and that is only logged.
                var key = (RSACryptoServiceProvider)cert.PrivateKey;
                if (key!=null)
                {
                    key.Clear();
                }
            }
            catch (Exception ex)
            {

                Globals.logger.Error(ex.ToString());
            }
            Globals.logger.Error("结果：" + JsonConvert.SerializeObject(ret));
            return JsonConvert.SerializeObject(ret); ;
        }
    }
}
