/*
 * Produces PDF digital signatures in two ways: as a detached CMS (PKCS#7) blob computed over
 * caller-supplied bytes with a PFX certificate, and as visible signatures stamped into PDF files
 * with a seal image placed on a page. The stamping methods share one flow: get an
 * X509Certificate2, build a one-element BouncyCastle chain from its RawData, write the signed PDF
 * to a separate file, pass that file and the source path to UTCEnDe.ChangeFile, then clear the RSA
 * private key. The seal position is computed by the same arithmetic in each method and sized by
 * the shared instance field sealScale. Two overloads set and reset that field, so concurrent calls
 * on one instance affect each other's seal size. Most methods return a JSON-serialized Return
 * object, but the two SignWith methods return "200" or exception text, and the PIN-login failure
 * paths return the raw login string.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using iTextSharp.text;
using Org.BouncyCastle.X509;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using privedor;
using System.Collections.Generic;
using ZalneLio.Cert;
using ZalneLio.Utils;
using System.Security.Cryptography.Xml;
using iTextSharp.text.xml.xmp;
using iTextSharp.text.pdf.parser;
using Pridevio.Utils;

namespace ZalneLio
{
    public partial class AdobeSeal
    {
        /**
        * 获取Pdf标准的电子签章数据
        * @param String fileAbs 参数是PDF文件的ByteBase64字符串 与 存在服务器的pdf文件路径 按"||"拼接而成 
        * @param String pfxBase64 参数是pfx格式的证书ByteBase64字符串
        * @param String pfxpwd 加载pfx格式的证书时需要的密码
        * @return String 电子签章数据
        */
        public string GetPdfStdSealDataByPfxBase64(string fileAbs, string pfxBase64, string pfxpwd)
        {
            //电子签章数据
            string result = "";
            //证书对象
            X509Certificate2 signcert = null;
            //待电子签章PDF文件的fileId
            string fileId = "";
            //用于保存签名后的PDF文件
            byte[] signed;

            // Both strings are rewritten only when neither is null, so the empty-argument check
            // below never sees a NullReferenceException from Replace.
            if (fileAbs != null && pfxBase64 != null)
            {
                // The whole fileAbs is rewritten, including the id or path part, so Base64 '+'
                // characters that arrive as '@' or as a space decode correctly.
                fileAbs = fileAbs.Replace("@", "+");
                fileAbs = fileAbs.Replace(" ", "+");

                pfxBase64 = pfxBase64.Replace("@", "+");
                pfxBase64 = pfxBase64.Replace(" ", "+");
            }

            //返回值对象
            Return ret = new Return();
            //参数不能为空
            if (fileAbs == null || fileAbs.Equals("") || pfxBase64 == null || pfxBase64.Equals("") || pfxpwd == null || pfxpwd.Equals("") || fileAbs.Length <= FILEIDLEN)
            {
                // "参数不能为空"
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001    ));
                // The error is logged as the same JSON text that is returned to the caller.
                Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(ret));
                return Newtonsoft.Json.JsonConvert.SerializeObject(ret);
            }


            //签名
            byte[] bytes = null;
            //PDF专用解析签名，生成带附属证书链的签名
            X509CertificateParser cp = null;
            //签名证书链
            Org.BouncyCastle.X509.X509Certificate[] chain = null;
            //外部数字签名接口，从外部容器中签署hash
            IExternalSignature pks = null;
            //传递CRL信息（默认是空）
            ICollection<byte[]> crlBytes = null;
            //指定使用SHA1摘要算法
            string strhash = null;

            // Holds the authenticated-attribute bytes, which is the data actually signed by the
            // private key.
            byte[] attributes_first = null;
            // Never assigned, so it stays null; it fills the OCSP slot in both PKCS#7 calls, and
            // no OCSP response is embedded.
            byte[] signed_buffer = null;

            //获取PDF文件原始数据
            byte[] bytesPDF = null;

            try
            {
                // Splitting and Base64 decoding get their own try, so bad input returns this
                // method's split error code instead of the generic HandleException result.
                try
                {
                    //参数fileAbs是“服务器文件路径 + || + PDF的ByteBase64字符串”

                    //fileId是服务器临时文件的路径
                    if (fileAbs.Contains("||"))
                    {
                        // Turning "||" into '&' lets a single-character Split do the work; only
                        // the first two pieces are used, and any '&' already in the input also
                        // acts as a separator.
                        var parts = fileAbs.Replace("||", "&").Split('&');
                        fileId = parts[0];
                        bytesPDF = Convert.FromBase64String(parts[1]);
                    }
                    else
                    {
                        // Without "||", the first FILEIDLEN characters are the id and the rest is
                        // Base64; the earlier length check guarantees the Substring calls are in
                        // range.
                        fileId = fileAbs.Substring(0, FILEIDLEN);
                        bytesPDF = Convert.FromBase64String(fileAbs.Substring(FILEIDLEN));
                    }
                }
                catch (Exception e)
                {
                    Globals.logger.Error(e.ToString());
                    Globals.logger.Error("fileAbs:" + fileAbs);
                    // "拆分前后文件处理不一致"
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000005  ));
                    return Newtonsoft.Json.JsonConvert.SerializeObject(ret);
                }

                //获取证书
                signcert = new X509Certificate2(Convert.FromBase64String(pfxBase64), pfxpwd);

                if (signcert == null)
                {
                    //证书为空
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000003  ));
                    return Newtonsoft.Json.JsonConvert.SerializeObject(ret);
                }

                // The chain holds only the signer certificate, converted to BouncyCastle form; no
                // intermediates are added.
                cp = new X509CertificateParser();
                chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(signcert.RawData) };
                // The digest is fixed to "SHA-1" here, and strhash takes its name back from pks,
                // so PdfPKCS7 is built with the same algorithm the signer uses.
                pks = new X509Certificate2Signature(signcert, "SHA-1");
                strhash = pks.GetHashAlgorithm();

                // No private key is given to PdfPKCS7 because the signature value is produced
                // outside it by pks and attached later with SetExternalDigest.
                PdfPKCS7 sgn = new PdfPKCS7(null, chain, strhash, false);

                // The returned digest is not used; the call only throws if strhash names an
                // algorithm BouncyCastle does not know.
                Org.BouncyCastle.Security.DigestUtilities.GetDigest(strhash);

                // bytesPDF goes in the digest position, so the caller's bytes themselves become
                // the value covered by the authenticated attributes.
                attributes_first = sgn.getAuthenticatedAttributeBytes(bytesPDF, signed_buffer, crlBytes, CryptoStandard.CMS);

                // Signs the attribute bytes, not the PDF bytes, with the certificate's private
                // key.
                bytes = pks.Sign(attributes_first);

                // Attaches the raw signature and the key's encryption algorithm name so the
                // SignerInfo can be encoded.
                sgn.SetExternalDigest(bytes, null, pks.GetEncryptionAlgorithm());

                // Must receive the same bytesPDF, OCSP, CRL and CMS arguments as the attribute
                // call above; otherwise the encoded attributes differ from the bytes that were
                // signed and the signature does not verify.
                signed = sgn.GetEncodedPKCS7(bytesPDF, null, signed_buffer, crlBytes, CryptoStandard.CMS);

                //合并PDF文件和签名数据
                if (fileAbs.Contains("||"))
                {
                    // Output keeps the input format: with "||" input, for example "id||MIIG..."
                    // comes back as the id, "||" and the Base64 PKCS#7.
                    result = fileId + "||" + Convert.ToBase64String(signed);
                }
                else
                {
                    // Fixed-length-id form: the id prefix is concatenated directly with the Base64
                    // signature, with no separator.
                    result = fileId + Convert.ToBase64String(signed);
                }

                //无异常
                ret.Code = "0";
                ret.Message = null;
                // Result carries the id plus signature string built above; Message stays null on
                // success.
                ret.Result = result;
                Globals.logger.Info(Newtonsoft.Json.JsonConvert.SerializeObject(ret));
            }
            catch (CryptographicException e2)
            {
                // Certificate and key failures such as a wrong pfxpwd are caught here, but they
                // are handled the same way as any other exception.
                return HandleException(e2, ret);
            }
            catch (Exception e1)
            {
                return HandleException(e1, ret);
            }

            try
            {
                // Key clearing runs only after success, because every failure path above has
                // already returned.
                if (signcert != null)
                {
                    // A private key that is not an RSACryptoServiceProvider makes this cast throw,
                    // and the catch below then returns an error even though the signature was
                    // built.
                    RSACryptoServiceProvider RSAKey = (RSACryptoServiceProvider)signcert.PrivateKey;
                    if (RSAKey != null)
                    {
                        // Clear releases the key material held by the provider.
                        RSAKey.Clear();
                    }
                }
            }
            catch (Exception e3)
            {
                return HandleException(e3, ret);
            }
            // ret was filled with code "0" and the result in the signing block.
            return Newtonsoft.Json.JsonConvert.SerializeObject(ret);
        }

        /**
         * 根据pfx文件进行pdf电子签章嵌入
         *
         * @param sourcefile    待签章的pdf文件
         * @param PfxFileName   pfx文件路径
         * @param Password      pfx文件的密码
         * @param imgpath       签章图片文件
         * @param page          页码
         * @param x             横坐标
         * @param y             纵坐标
         * @return
         */
        public string SignWithPFXCert(string sourcefile, string PfxFileName, string PfxPassword, string imgpath, int page, float x, float y)
        {
            //运行服务器干扰处理
            imgpath = UTCEnDe.transportPic(imgpath);
            //签章结果
            string result = "200";

            //证书
            X509Certificate2 cert = null;

            //签名PDF文件
            string src = sourcefile;
            // Signed output is written next to the source with a "-Signed.pdf" suffix before it is
            // handed to ChangeFile.
            string dest = sourcefile + "-Signed.pdf";

            FileStream fs = null;

            // On success the method returns "200"; any exception returns message, source and stack
            // trace joined by "||" instead of JSON.
            try
            {
                // indFirstly, set the cert info
                cert = new X509Certificate2(PfxFileName, PfxPassword);

                // parser bouncy castle
                X509CertificateParser cp = new X509CertificateParser();
                // Single-certificate chain taken from the PFX, with no intermediate certificates.
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(cert.RawData) };

                //2. Sign the PDF
                fs = new FileStream(dest, FileMode.Create);

                //c#默认SHA256摘要算法，Java默认SHA1，此处指定摘要算法为SHA256
                IExternalSignature pks = new X509Certificate2Signature(cert, "SHA-256");

                PdfReader reader = new PdfReader(src);
                // '\0' keeps the source PDF version, null keeps the temporary data in memory, and
                // true appends an incremental update, so existing content and earlier signatures
                // remain intact.
                PdfStamper stamper = PdfStamper.CreateSignature(reader, fs, '\0', null, true);
                PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                // Fixed reason and location strings are written into the signature dictionary
                // regardless of caller.
                appearance.Reason = "braderexsafeseal";
                appearance.Location = "braderex";
                //只渲染文字描述
                appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.DESCRIPTION;

                //获取图片并设置图片或文字的显示位置
                Image jpg = Image.GetInstance(imgpath);
                // Uses the rotated page size, so width and height match the page as it is
                // displayed.
                Rectangle rect2 = reader.GetPageSizeWithRotation(page);

                float documentWidth = rect2.Width;
                float documentHeight = rect2.Height;

                //如果x坐标处于0-1之间
                if (x < 1 && x != -1)
                {
                    // Fractional case: both coordinates are fractions of the page measured from
                    // the top-left; for example, on a 595x842 page with x = y = 0.5, x becomes
                    // 297.5 and y becomes 421.
                    x = documentWidth * x;
                    y = documentHeight * y;

                    // Flips y to PDF bottom-up coordinates and subtracts the full seal height; for
                    // example, with a 200x200 image and sealScale 0.75, y = 842 - 421 - 150 = 271.
                    y = documentHeight - y - (jpg.Height * sealScale);
                }
                else
                {
                    //如果x坐标为-1，则放置在右上角
                    if (x == -1)
                    {
                        // Right-hand placement: 300 points from the page's right edge, before the
                        // half-width shift below.
                        x = documentWidth - 300;
                    }

                    //如果y坐标为-1，则放置在下面100
                    if (y == -1)
                    {
                        // Here y is used as a bottom-up value directly, without the flip, so the
                        // seal's lower edge ends at 100 + half the seal height.
                        y = 100;
                    }
                    else
                    {
                        // Absolute y is measured from the top; for example, y = 200 on an 842-high
                        // page with a 150-point seal gives 492.
                        y = documentHeight - y - (jpg.Height * sealScale);
                    }
                }

                //横坐标减去半张印章图片的宽度
                x = x - (jpg.Width * sealScale / 2);
                // Adding half the seal height after subtracting the full height centers the seal
                // on the requested point; for example, 271 + 75 = 346 puts the center at 421,
                // half-way down the page.
                y = y + (jpg.Height * sealScale / 2);

                // Shifts by the page box origin, so pages whose box does not start at (0,0) still
                // get the intended position.
                x = x + rect2.Left;
                y = y + rect2.Bottom;

                //根据位置显示盖章
                appearance.SetVisibleSignature(new Rectangle(x,
                    y,
                    x + (jpg.Width * sealScale),
                    y + (jpg.Height * sealScale)),
                    page, appearance.GetNewSigName());

                // The image is assigned only after SetVisibleSignature, and GRAPHIC then replaces
                // the DESCRIPTION mode set earlier, so only the seal image is drawn.
                appearance.SignatureGraphic = jpg;
                appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.GRAPHIC;

                // Creating the signature
                MakeSignature.SignDetached(appearance, pks, chain, null, null, null, 1, CryptoStandard.CMS);

                // Passes the signed file first and the source path second; every method here uses
                // this argument order.
                UTCEnDe.ChangeFile(dest, src);
            }
            catch (Exception e)
            {
                // The stream must be closed before File.Delete, or the open handle keeps the
                // partial output file in use.
                if (fs != null)
                {
                    fs.Close();
                }
                File.Delete(dest);
                // The reader and stamper are not closed on this path; only the output stream is.
                result = e.Message + "||" + e.Source + "||" + e.StackTrace;
            }

            //重要： 清空内存中的私钥
            if (cert != null)
            {
                // This block is outside the try, so it runs after success and after failure, and a
                // cast exception here escapes the method.
                RSACryptoServiceProvider RSAKey = (RSACryptoServiceProvider)cert.PrivateKey;
                if (RSAKey != null)
                {
                    RSAKey.Clear();
                }
            }

            return result;
        }

        /// <summary>
        /// Stamps a visible seal with a caller-supplied certificate through
        /// AllPagesSignatureContainer, writes to a temp file, and moves it over the source; returns
        /// "200" or exception text, and leaves the certificate's key untouched.
        /// </summary>
        public string SignWithCertWithoutRestore1(string sourcefile, X509Certificate2 cert, string imgpath, int page, float x, float y)
        {
            //运行服务器干扰处理
            imgpath = UTCEnDe.transportPic(imgpath);

            //签章结果
            string result = "200";

            //签名PDF文件
            string src = sourcefile;
            // GetTempFileName creates an empty file, which the FileMode.Create stream below
            // overwrites.
            string dest = Path.GetTempFileName();

            PdfReader reader = null;
            FileStream fs = null;
            PdfStamper stamper = null;

            try
            {
                // parser bouncy castle
                X509CertificateParser cp = new X509CertificateParser();
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(cert.RawData) };

                //2. Sign the PDF
                fs = new FileStream(dest, FileMode.Create);

                //c#默认SHA256摘要算法，Java默认SHA1，此处指定摘要算法为SHA256
                IExternalSignature pks = new X509Certificate2Signature(cert, "SHA-256");

                // The reader, stream and stamper are kept in outer variables so the catch can
                // close each one that was opened.
                reader = new PdfReader(src);
                stamper = PdfStamper.CreateSignature(reader, fs, '\0', null, true);
                PdfSignatureAppearance appearance = stamper.SignatureAppearance;

                //获取图片并设置图片或文字的显示位置
                Image jpg = Image.GetInstance(imgpath);
                // The page-size and placement arithmetic matches SignWithPFXCert; see the worked
                // numbers there.
                Rectangle rect2 = reader.GetPageSizeWithRotation(page);

                float documentWidth = rect2.Width;
                float documentHeight = rect2.Height;

                //如果x坐标处于0-1之间
                if (x < 1 && x != -1)
                {
                    x = documentWidth * x;
                    y = documentHeight * y;

                    y = documentHeight - y - (jpg.Height * sealScale);
                }
                else
                {
                    //如果x坐标为-1，则放置在右上角
                    if (x == -1)
                    {
                        x = documentWidth - 300;
                    }

                    //如果y坐标为-1，则放置在下面100
                    if (y == -1)
                    {
                        y = 100;
                    }
                    else
                    {
                        y = documentHeight - y - (jpg.Height * sealScale);
                    }
                }

                //横坐标减去半张印章图片的宽度
                x = x - (jpg.Width * sealScale / 2);
                y = y + (jpg.Height * sealScale / 2);

                x = x + rect2.Left;
                y = y + rect2.Bottom;

                //根据位置显示盖章
                AllPagesSignatureContainer externalSignature = new AllPagesSignatureContainer(x, y, jpg, appearance, pks, chain);

                // Reserves 8192 bytes for the container's output; a signature larger than that
                // does not fit in the reserved space.
                MakeSignature.SignExternalContainer(appearance, externalSignature, 8192);

                // Runs only after SignExternalContainer returns, when the signed data has been
                // written to the temp file.
                UTCEnDe.ChangeFile(dest, src);

            }
            catch (Exception e)
            {
                // Closes in the reverse order of opening, so the stamper flushes before the stream
                // and reader are closed and the temp file can be deleted.
                if (stamper != null)
                {
                    stamper.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
                if (reader != null)
                {
                    reader.Close();
                }
                File.Delete(dest);
                result = e.Message + "||" + e.Source + "||" + e.StackTrace;
            }

            return result;
        }

        /**
        * 把pdf数据和签章数据合并起来，形成带签章的pdf文件
        * @param String sourcefile 生成电子签章数据所使用的PDF文档，为临时文件
        * @param String sealPath 印章图片的服务器绝对路径
        * @param String keyPin 使用PKCS11接口的私钥PIN
        * @param String dnName 想要获取的证书的DN项信息
        * @param String reason 盖章的原因
        * @param String location  盖章的位置
        * @param float x 盖章的横坐标
        * @param float y 盖章的纵坐标
        * @return String 合并成功的临时文件路径+返回码
        */
        public string DoPdfStdSealByKeyAllPage(string sourcefile, string sealPath, string keyPin, string dnName, string reason, string location, float x, float y)
        {
            //返回值对象
            Return ret = new Return();

            //合并后的电子印章文件临时路径，与目标全路径替换
            string tempstamperFilePath = sourcefile;

            //用来存储电子印章临时文件的路径
            string tmpFilePath = Path.GetTempFileName();

            //pdf阅读器
            PdfReader pdfReader = null;

            // Declared outside the try blocks so that the catch and the key-clearing step after
            // signing can reach them.
            FileStream fs = null;
            X509Certificate2 signer = null;

            //参数不能为空
            if (sourcefile == null || sealPath == null || keyPin == null || dnName == null
                || sourcefile.Equals("") || sealPath.Equals("") || keyPin.Equals("") || dnName.Equals(""))
            {
                //"参数不能为空";
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001  ));
                // Null and empty checks cover every string except reason and location, which may
                // be null.
                Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(ret));
                return Newtonsoft.Json.JsonConvert.SerializeObject(ret);
            }

            //如果签章的pdf文件不为空且不是PDF，后缀名错误，返回
            if (!sourcefile.EndsWith("pdf") && !sourcefile.EndsWith("PDF"))
            {
                //"pdf文件后缀名错误";
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000007 ));
                // Only names ending exactly in "pdf" or "PDF" pass, so an ending such as ".Pdf" is
                // rejected here.
                Globals.logger.Error(ret);
                return Newtonsoft.Json.JsonConvert.SerializeObject(ret);
            }

            //运行图片处理
            if (File.Exists(sealPath))
            {
                // Image processing is attempted only for an existing file; a missing path is
                // passed on and fails later in Image.GetInstance.
                try
                {
                    sealPath = UTCEnDe.transportPic(sealPath);
                }
                catch (Exception e)
                {
                    return HandleException(e, ret);
                }
            }

            //签章库接口
            Service service = null;

            #region 登录和获取证书
            try
            {
                // Login happens before the finally-guarded signing section, so the early returns
                // in this block do not call LogOutFromSlot.
                service = new Service();

                //用用户PIN登录
                string login = service.loginAndRemeberPin(keyPin);

                //登录成功，返回0
                if (!login.Equals("0"))
                {
                    try
                    {
                        // This ret is only logged; the caller receives the raw login string
                        // returned below, not JSON.
                        ret.Code = "0x03000000";
                        ret.Message = "登录失败" + login;
                        ret.Result = null;

                        Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(ret));
                    }
                    catch
                    {
                    }

                    return login;
                }

                //通过制定的DN得到当前选中的证书
                signer = Service.GetSignerCertByDN(dnName);

                //没有找到证书
                if (signer == null)
                {
                    //"找不到证书";
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000003 ));
                    // The DN lookup found no certificate, so the method stops here, before any
                    // file is opened.
                    Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(ret));
                    return Newtonsoft.Json.JsonConvert.SerializeObject(ret);
                }

                Globals.logger.Info("证书获取成功：" + signer.ToString());
            }
            catch (Exception e1)
            {
                // The full exception text is logged, then Message is cut down to e1.Message for
                // the JSON returned to the caller.
                ret.Code = "0x03000000";
                ret.Message = e1.ToString();
                ret.Result = null;

                Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(ret));
                ret.Message = e1.Message;

                return Newtonsoft.Json.JsonConvert.SerializeObject(ret);
            }
            #endregion

            #region  通过PDF盖电子印章
            try
            {
                //获取证书链
                X509CertificateParser cp = new X509CertificateParser();
                // Chain built from the certificate found by DN on the token.
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(signer.RawData) };

                // Output goes to the temp file; the source is replaced only after signing
                // succeeds.
                fs = new FileStream(tmpFilePath, FileMode.Create);
                IExternalSignature pks = new X509Certificate2Signature(signer, "SHA-256");

                //打开签章的PDF文件
                pdfReader = new PdfReader(sourcefile);

                // Appends an incremental update, like PdfStamper.CreateSignature, through the UTC
                // stamper types.
                UTCPdfStamper stamper = UTCPdfStamper.CreateSignature(pdfReader, fs, '\0', null, true);
                UTCPdfSignatureAppearance appearance = stamper.SignatureAppearance;
                //签章理由
                appearance.Reason = reason;
                //盖章地点
                appearance.Location = location;

                //只渲染描述文字
                appearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.DESCRIPTION;

                Image jpg = Image.GetInstance(sealPath);

                // Width and height come from page 1 without rotation, while the seal is placed on
                // the last page, so placement assumes the last page has page 1's size.
                Rectangle rect2 = pdfReader.GetPageSize(1);

                float documentWidth = rect2.Width;
                float documentHeight = rect2.Height;

                //如果x坐标处于0-1之间
                if (x < 1 && x != -1)
                {
                    // Same placement rules and arithmetic as in SignWithPFXCert.
                    x = documentWidth * x;
                    y = documentHeight * y;

                    y = documentHeight - y - (jpg.Height * sealScale);
                }
                else
                {
                    //如果x坐标为-1，则放置在右上角
                    if (x == -1)
                    {
                        x = documentWidth - 300;
                    }

                    //如果y坐标为-1，则放置在下面100
                    if (y == -1)
                    {
                        y = 100;
                    }
                    else
                    {
                        y = documentHeight - y - (jpg.Height * sealScale);
                    }
                }

                //横坐标减去半张印章图片的宽度
                x = x - (jpg.Width * sealScale / 2);
                y = y + (jpg.Height * sealScale / 2);

                x = x + rect2.Left;
                y = y + rect2.Bottom;

                // The seal always goes on the last page, whatever the caller's coordinates.
                appearance.SetVisibleSignature(new Rectangle(x, y, x + (jpg.Width * sealScale), y + (jpg.Height * sealScale)), pdfReader.NumberOfPages, appearance.GetNewSigName());

                appearance.SignatureGraphic = jpg;
                appearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;

                // Receives the reader, the image and the already adjusted x and y; the Base64
                // overload's non-SM2 path passes the caller's original coordinates instead.
                UTCPdfSignatureAppearance.UTCSignDetached(
                    appearance, pks, chain, null, null, null,
                    0, CryptoStandard.CMS, null, pdfReader,
                    jpg, x, y);

                #region 电子印章文件转移

                //通过原始文件+临时印章文件→ 合并成新文件
                UTCEnDe.ChangeFile(tmpFilePath, tempstamperFilePath);

                //无异常返回；
                ret.Code = "0";
                // Success is reported only after ChangeFile has run without throwing.
                ret.Message = null;
                ret.Result = "success";
                Globals.logger.Info(Newtonsoft.Json.JsonConvert.SerializeObject(ret));
                #endregion
            }
            catch (Exception e)
            {
                try
                {
                    //如果打开了输出流，删除临时文件
                    if (fs != null)
                    {
                        // Closing first releases the handle so the delete can succeed; both
                        // branches delete the temp file.
                        fs.Close();
                        File.Delete(tmpFilePath);
                    }
                    else
                    {
                        File.Delete(tmpFilePath);
                    }
                }
                catch (Exception e1)
                {
                    // If cleanup itself fails, that exception is reported instead of the original
                    // signing error.
                    return HandleException(e1, ret);
                }

                return HandleException(e, ret);
            }
            finally
            {
                // Runs after success and after both catch returns; service is non-null here
                // because a failed construction already returned from the login block.
                Service.LogOutFromSlot();
                service.DisposeLibrary();
            }
            #endregion

            //重要： 清空内存中的私钥
            try
            {
                if (signer != null)
                {
                    // Reached only on success; the same cast rules as in the other methods apply.
                    RSACryptoServiceProvider RSAKey = (RSACryptoServiceProvider)signer.PrivateKey;
                    if (RSAKey != null)
                    {
                        RSAKey.Clear();
                    }
                }
            }
            catch (Exception e)
            {
                return HandleException(e, ret);
            }

            // Serializes the success object filled in the signing block.
            return Newtonsoft.Json.JsonConvert.SerializeObject(ret);
        }

        /**
        * 把pdf数据和签章数据合并起来，形成带签章的pdf文件（采用base64的模式的印章数据）
        * @param String sourcefile 生成电子签章数据所使用的PDF文档，为临时文件
        * @param String sealBase64 印章图片base64
        * @param String keyPin 使用PKCS11接口的私钥PIN
        * @param X509Certificate2 cert 签章使用的证书
        * @param String reason 盖章的原因
        * @param String location  盖章的位置
        * @param float x 盖章的横坐标
        * @param float y 盖章的纵坐标
        * @param float percent 印章图片的缩放比例
        * @return String 合并成功的临时文件路径+返回码
        */
        public string DoPdfStdSealByKeyAllPageBase64(string sourcefile, string sealBase64, string keyPin, X509Certificate2 cert, string reason, string location, float x, float y, float percent = 1)
        {
            // Used only if the percent check or the recursive call throws.
            Return ret = new Return();
            try
            {
                // A scale of 0.1 or less is rejected with the empty-parameter error code.
                if (percent <= 0.1f)
                {
                    //-比例不能过小
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                    return Pridevio.Utils.JsonUtil.Serialize(ret);
                }
                // Scales the shared field before delegating; for example, a field value of 0.75
                // with percent 0.5 gives 0.375.
                sealScale *= percent;
                // Calls the eight-argument overload, which reads sealScale for every size and
                // offset.
                return DoPdfStdSealByKeyAllPageBase64(sourcefile, sealBase64, keyPin, cert, reason, location, x, y);
            }
            catch (Exception ex)
            {
                return HandleException(ex, ret);
            }
            finally
            {
                // Sets the field to 0.75f after every call, whether it succeeded or not, instead
                // of restoring the value it had before.
                sealScale = 0.75f;
            }
        }

        /// <summary>
        /// Decodes a Base64 seal into a temp image, optionally logs in with the PIN, stamps the
        /// last page, and signs with either the RSA path or the SM2 path chosen from the
        /// certificate type.
        /// </summary>
        public string DoPdfStdSealByKeyAllPageBase64(string sourcefile, string sealBase64, string keyPin, X509Certificate2 cert, string reason, string location, float x, float y)
        {
            //返回值对象
            Return ret = new Return();

            //合并后的电子印章文件临时路径，与目标全路径替换
            string tempstamperFilePath = sourcefile;


            //用来存储电子印章临时文件的路径
            string tmpFilePath = Path.GetTempFileName();

            //pdf阅读器
            PdfReader pdfReader = null;

            FileStream fs = null;

            bool isGM;

            // cert is passed to GetCertType before the null check below.
            isGM = CertUtils.GetCertType(cert).Equals("SM2");

            //参数不能为空
            if (sourcefile == null || sealBase64 == null || keyPin == null || cert == null
                || sourcefile.Equals("") || sealBase64.Equals("") || keyPin.Equals(""))
            {
                //"参数不能为空";
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001  ));
                // cert is checked here but not the certificate type, so an SM2 certificate
                // continues down the SM2 branch.
                Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(ret));
                return Newtonsoft.Json.JsonConvert.SerializeObject(ret);
            }

            //转换文件存储印章
            string temporaryFileOfSeal = Path.GetTempFileName();

            // The decoded seal is written to a temp file, and transportPic returns the path that
            // Image.GetInstance uses later.
            try
            {
                //签章图片和DN项解码
                sealBase64 = DecryptBase64(sealBase64);

                //将盖章根据路径地址转换生成图片
                UTCEnDe.Base64StringToImage(sealBase64, temporaryFileOfSeal);

                //运行服务器图片干扰处理
                temporaryFileOfSeal = UTCEnDe.transportPic(temporaryFileOfSeal);

            }
            catch (Exception e)
            {
                // Decoding and image failures return before any Service is created.
                return HandleException(e, ret);
            }

            //签章库接口
            Service service = null;
            // Constructing Service sits in its own try so that a failure returns a login-style
            // error code.
            try
            {
                //业务操作对象
                service = new Service();
                #region 通过制定的DN得到当前选中的证书

                //没有找到证书
                if (cert == null)
                {
                    //"找不到证书";
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000003));
                    Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(ret));
                    return Newtonsoft.Json.JsonConvert.SerializeObject(ret);
                }

                // From here on cert is known to be non-null.
                Globals.logger.Info("证书获取成功：" + cert.ToString());
                #endregion
            }
            catch (Exception e1)
            {
                ret.Code = "0x03000000";
                ret.Message = e1.ToString();
                ret.Result = null;
                Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(ret));
                ret.Message = e1.Message;

                return Newtonsoft.Json.JsonConvert.SerializeObject(ret);
            }

            #region  通过PDF盖电子印章
            try
            {
                #region PIN码登录
                // Login is skipped when keyPin equals PINCODE; any other PIN must log in
                // successfully.
                if (!keyPin.Equals(PINCODE))
                {
                    string login = service.loginAndRemeberPin(keyPin);

                    // This failure return sits inside the guarded try, so the finally below still
                    // logs out and disposes the library.
                    if (!login.Equals("0"))
                    {
                        try
                        {
                            ret.Code = "0x03000000";
                            ret.Message = "登录失败" + login;
                            ret.Result = null;
                            Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(ret));
                        }
                        catch
                        {
                        }

                        return login;
                    }
                }
                #endregion
                X509CertificateParser cp = new X509CertificateParser();
                // The chain is built for both signing paths.
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(cert.RawData) };

                // The using blocks dispose the stamper, reader and stream before ChangeFile runs,
                // so the temp file is complete and closed when it is handed over.
                using (fs = new FileStream(tmpFilePath, FileMode.Create))
                {
                    IExternalSignature pks = null;
                    // pks is created only for non-SM2 certificates; the SM2 path signs with keyPin
                    // and the subject name instead.
                    if (!isGM)
                        pks = new X509Certificate2Signature(cert, "SHA-256");

                    using (pdfReader = new PdfReader(sourcefile))
                    {

                        using (UTCPdfStamper stamper = UTCPdfStamper.CreateSignature(pdfReader, fs, '\0', null, true))
                        {
                            UTCPdfSignatureAppearance appearance = stamper.SignatureAppearance;

                            //签章理由
                            appearance.Reason = reason;
                            //盖章地点
                            appearance.Location = location;

                            //只渲染描述文字
                            appearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.DESCRIPTION;

                            Image jpg = Image.GetInstance(temporaryFileOfSeal);

                            // Uses page 1 with rotation for the sizes, but the seal goes on the
                            // last page.
                            Rectangle rect2 = pdfReader.GetPageSizeWithRotation(1);

                            float documentWidth = rect2.Width;
                            float documentHeight = rect2.Height;

                            // Keeps the caller's coordinates because the non-SM2 call receives
                            // them unadjusted, while the SM2 call receives the computed x and y.
                            float orgX = x;
                            float orgY = y;

                            //如果x坐标处于0-1之间
                            if (x < 1 && x != -1)
                            {
                                x = documentWidth * x;
                                y = documentHeight * y;

                                // Same fraction, flip and centering arithmetic as in
                                // SignWithPFXCert.
                                y = documentHeight - y - (jpg.Height * sealScale);
                            }
                            else
                            {
                                //如果x坐标为-1，则放置在右上角
                                if (x == -1)
                                {
                                    x = documentWidth - 300;
                                }

                                //如果y坐标为-1，则放置在下面100
                                if (y == -1)
                                {
                                    y = 100;
                                }
                                else
                                {
                                    y = documentHeight - y - (jpg.Height * sealScale);
                                }
                            }

                            //横坐标减去半张印章图片的宽度
                            x = x - (jpg.Width * sealScale / 2);
                            y = y + (jpg.Height * sealScale / 2);

                            x = x + rect2.Left;
                            y = y + rect2.Bottom;

                            // The visible rectangle uses the adjusted coordinates in both signing
                            // paths.
                            appearance.SetVisibleSignature(new Rectangle(x, y, x + (jpg.Width * sealScale), y + (jpg.Height * sealScale)), pdfReader.NumberOfPages, appearance.GetNewSigName());
                            appearance.SignatureGraphic = jpg;

                            appearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;

                            // The branch depends only on isGM, computed from the certificate type
                            // at the start.
                            if (!isGM)
                            {
                                //非加密卡签名
                                UTCPdfSignatureAppearance.UTCSignDetached(
                                    appearance, pks, chain, null, null, null,
                                    0, CryptoStandard.CMS, null, pdfReader,
                                    jpg, orgX, orgY);
                            }
                            else
                            {
                                //加密卡签名
                                UTCPdfSignatureAppearance.UTCSignDetachedSM2(
                                    appearance, keyPin, cert.SubjectName.Name, chain,
                                    null, null, GetTimeStampDetails(),
                                    int.Parse("104000"), CryptoStandard.CMS, null, pdfReader,
                                    jpg, x, y);
                            }
                        }
                    }
                }
                //通过原始文件+临时印章文件→ 合并成新文件
                UTCEnDe.ChangeFile(tmpFilePath, tempstamperFilePath);

                //无异常返回；
                ret.Code = "0";
                ret.Message = null;
                ret.Result = "success";
                Globals.logger.Info(Newtonsoft.Json.JsonConvert.SerializeObject(ret));
            }
            catch (Exception e)
            {
                // Logged with an "A:" prefix before HandleException builds the returned error; the
                // temp file is not deleted on this path.
                Globals.logger.Error("A:" + e.ToString());

                return HandleException(e, ret);
            }
            finally
            {
                // Logout and disposal run even when login was skipped for PINCODE.
                Service.LogOutFromSlot();
                service.DisposeLibrary();
            }
            #endregion

            //重要： 清空内存中的私钥
            try
            {
                if (cert != null)
                {
                    // Runs after the source has already been replaced, so a cast failure here
                    // reports an error for a PDF that is already signed.
                    RSACryptoServiceProvider RSAKey = (RSACryptoServiceProvider)cert.PrivateKey;
                    if (RSAKey != null)
                    {
                        RSAKey.Clear();
                    }
                }
            }
            catch (Exception e)
            {
                return HandleException(e, ret);
            }

            // Serializes the success object filled in the signing block.
            return Newtonsoft.Json.JsonConvert.SerializeObject(ret);

        }

        /**
        * 把pdf数据和签章数据合并起来，形成带签章的pdf文件（服务器端图片印章）
        * @param PdfReader pdfReader 生成电子签章数据所使用的PDF文档，可编辑
        * @param String sourcefile 生成电子签章数据所使用的PDF文档，为临时文件
        * @param cert 证书对象
        * @param String sealPath 印章图片服务器绝对路径
        * @param String reason 盖章的原因
        * @param String location  盖章的位置
        * @param float x 盖章的横坐标
        * @param float y 盖章的纵坐标
        * @return String 合并成功的临时文件路径+返回码
        */
        public string DoPdfStdSealByKeyAllPage(PdfReader pdfReader, string sourcefile, X509Certificate2 certyu, string sealPath, string reason, string location, float x, float y)
        {
            // This overload sizes the seal with sealScale1, set here and again in finally.
            sealScale = sealScale1;

            //返回值对象
            Return ret = new Return();

            //合并后的电子印章文件临时路径，与目标全路径替换
            string tempstamperFilePath = sourcefile;

            //用来存储电子印章临时文件的路径
            string tmpFilePath = Path.GetTempFileName();

            FileStream fs = null;
            X509Certificate2 signer = null;

            //参数不能为空
            if (sourcefile == null || sealPath == null
                || sourcefile.Equals("") || sealPath.Equals(""))
            {
                //"参数不能为空";
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001   ));
                // Only sourcefile and sealPath are checked; a null certyu is caught below with the
                // certificate error code.
                Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(ret));
                return Newtonsoft.Json.JsonConvert.SerializeObject(ret);
            }

            //运行图片处理
            if (File.Exists(sealPath))
            {
                try
                {
                    // As in the PIN overload, a missing seal file is not processed here and fails
                    // later in Image.GetInstance.
                    sealPath = UTCEnDe.transportPic(sealPath);
                }
                catch (Exception e)
                {
                    return HandleException(e, ret);
                }
            }

            #region 通过制定的DN得到当前选中的证书
            try
            {
                // The caller's certificate is used directly, with no token login or DN lookup.
                signer = certyu;
                //没有找到证书
                if (signer == null)
                {
                    //"找不到证书";
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000003   ));
                    Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(ret));
                    return Newtonsoft.Json.JsonConvert.SerializeObject(ret);
                }

                Globals.logger.Info("证书获取成功：" + signer.ToString());
            }
            catch (Exception e1)
            {
                // The full exception text is logged, and the short message replaces it in the
                // returned JSON.
                ret.Code = "0x03000000";
                ret.Message = e1.ToString();
                ret.Result = null;

                Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(ret));
                ret.Message = e1.Message;

                return Newtonsoft.Json.JsonConvert.SerializeObject(ret);
            }
            #endregion
            //签章库接口
            Service service = new Service();
            #region  通过PDF盖电子印章
            try
            {
                //获取证书链
                X509CertificateParser cp = new X509CertificateParser();
                // Single-certificate chain from the supplied certificate.
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(signer.RawData) };

                fs = new FileStream(tmpFilePath, FileMode.Create);
                IExternalSignature pks = new X509Certificate2Signature(signer, "SHA-256");

                // Uses the caller's reader, which this method does not close.
                UTCPdfStamper stamper = UTCPdfStamper.CreateSignature(pdfReader, fs, '\0', null, true);
                UTCPdfSignatureAppearance appearance = stamper.SignatureAppearance;

                //签章理由
                appearance.Reason = reason;
                //盖章地点
                appearance.Location = location;

                //只渲染描述文字
                appearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.DESCRIPTION;

                Image jpg = Image.GetInstance(sealPath);

                // Sizes come from the last page without rotation, the same page that receives the
                // seal.
                Rectangle rect2 = pdfReader.GetPageSize(pdfReader.NumberOfPages);

                float documentWidth = rect2.Width;
                float documentHeight = rect2.Height;

                //如果x坐标处于0-1之间
                if (x < 1 && x != -1)
                {
                    // Same fraction, flip and centering arithmetic as in SignWithPFXCert.
                    x = documentWidth * x;
                    y = documentHeight * y;

                    y = documentHeight - y - (jpg.Height * sealScale);
                }
                else
                {
                    //如果x坐标为-1，则放置在右上角
                    if (x == -1)
                    {
                        x = documentWidth - 300;
                    }

                    //如果y坐标为-1，则放置在下面100
                    if (y == -1)
                    {
                        y = 100;
                    }
                    else
                    {
                        y = documentHeight - y - (jpg.Height * sealScale);
                    }
                }

                //横坐标减去半张印章图片的宽度
                x = x - (jpg.Width * sealScale / 2);
                y = y + (jpg.Height * sealScale / 2);

                x = x + rect2.Left;
                y = y + rect2.Bottom;

                // Places the seal on the last page.
                appearance.SetVisibleSignature(new Rectangle(x, y, x + (jpg.Width * sealScale), y + (jpg.Height * sealScale)), pdfReader.NumberOfPages, appearance.GetNewSigName());
                appearance.SignatureGraphic = jpg;
                appearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;
                // Receives the adjusted x and y, as the PIN overload does.
                UTCPdfSignatureAppearance.UTCSignDetached(
                    appearance, pks, chain, null, null, null,
                    0, CryptoStandard.CMS, null, pdfReader,
                    jpg, x, y);

                //通过原始文件+临时印章文件→ 合并成新文件
                UTCEnDe.ChangeFile(tmpFilePath, tempstamperFilePath);

                //无异常返回；
                ret.Code = "0";
                // Success is reported only after ChangeFile completes.
                ret.Message = null;
                ret.Result = "success";
                Globals.logger.Info(Newtonsoft.Json.JsonConvert.SerializeObject(ret));
            }
            catch (Exception e)
            {
                try
                {
                    //如果打开了输出流，删除临时文件
                    if (fs != null)
                    {
                        // The handle is released before the temp file is deleted.
                        fs.Close();
                        File.Delete(tmpFilePath);
                    }
                    else
                    {
                        File.Delete(tmpFilePath);
                    }
                }
                catch (Exception e1)
                {
                    // A cleanup failure replaces the original error in the result.
                    return HandleException(e1, ret);
                }

                return HandleException(e, ret);
            }
            finally
            {
                // LogOutFromSlot is called even though this overload never logs in.
                Service.LogOutFromSlot();
                service.DisposeLibrary();
                // Resets the scale so later calls on this instance start from sealScale1.
                sealScale = sealScale1;
            }
            #endregion

            //重要： 清空内存中的私钥
            try
            {
                if (signer != null)
                {
                    // Key clearing after success, with the same cast behavior as the other
                    // methods.
                    RSACryptoServiceProvider RSAKey = (RSACryptoServiceProvider)signer.PrivateKey;
                    if (RSAKey != null)
                    {
                        RSAKey.Clear();
                    }
                }
            }
            catch (Exception e)
            {
                return HandleException(e, ret);
            }

            // Serializes the success object.
            return Newtonsoft.Json.JsonConvert.SerializeObject(ret);
        }
    }
}
