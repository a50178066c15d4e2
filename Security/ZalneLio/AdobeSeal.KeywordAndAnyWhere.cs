/*
 * Seals PDFs with a visible, detached digital signature placed at keyword positions. The keyword
 * entry points open the PDF and ask ZalneLio.findAllKeyStringPosition for every hit as page, x and
 * y. They then either build one seal rectangle per hit themselves or pass the hit list to the
 * reader-based DoPdfStdSealByKeyAnyWhere overload. Signing needs a certificate, found by DN, by
 * key and algorithm, or passed in, plus a PIN login to the key service; the methods that log in
 * here log out and dispose the key library in a finally block. Single-file variants replace the
 * source with the signed output after success, batch variants name a ".sig.pdf" destination per
 * file, and results return as JSON built from a Return object, with the shared utcappearance field
 * reset to null after each signing run.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Ocsp;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Pkix;
using Org.BouncyCastle.Tsp;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using TorbeRio;
using Pridevio.Cores;
using Pridevio.Entities;
using Pridevio.Utils;
using ZalneLio;
using Newtonsoft.Json.Converters;
using UTCEnDe = TorbeRio.PRIDEVIOEnDe;
using UTCFn = Pridevio.Utils.PRIDEVIOFn;

namespace ZalneLio
{
    using ZalneLio = Pridevio.Cores.ZalneLio;
    /// <summary>
    /// Adobe认可的行业规范的盖章
    /// </summary>
    public partial class AdobeSeal
    {
        #region 指定PDF文件中指定关键字的盖章方法
        /// <summary>
        /// 指定PDF文件中指定印章位置的盖章方法
        /// 文件内容
        /// </summary>
        /// <param name="sourcefile">原文件存储路径</param>
        /// <param name="pinCode">证书密码</param>
        /// <param name="dn">用于盖章的证书DN</param>
        /// <param name="sealPath">印章存储路径</param>
        /// <returns>返回盖章结果的JSON字符串</returns>
        /// <param name="charString">关键字符串:文件雷的关键字符串用空格隔开:例如:XXX XXX XXX</param>
        public string DoPdfStdSealByKeyAtKw(string sourcefile, string pinCode, string dn, string sealPath, string charString)
        {
            Return ret = new Return();
            
            Globals.logger.Error("sourcefile:" + sourcefile + "||dn:" + dn + "||sealPath：" + sealPath + "||charString:" + charString);
            //文件路径为空 
            if ((null == sourcefile) || (null == pinCode) || (null == dn) || (null == sealPath) || (null == charString) || sourcefile.Equals("") || pinCode.Equals("") || dn.Equals("") || sealPath.Equals("") || charString.Equals(""))
            {
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                return JsonConvert.SerializeObject(ret);
            }
            #region 文件检测
            //待盖章文件后缀为.pdf或.PDF时，二者区分大小写
            if (!sourcefile.EndsWith("pdf") && !sourcefile.EndsWith("PDF"))
            {
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000007));
                Globals.logger.Error(ret);
                return JsonConvert.SerializeObject(ret);
            }
            //待盖章文件是否存在
            try
            {
                // A missing source file returns E0x05000010. An exception from FileInfo, such as
                // one for a malformed path, goes to HandleException instead.
                FileInfo file = new FileInfo(sourcefile);
                if (!file.Exists)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000010));
                    Globals.logger.Error(ret);
                    return JsonConvert.SerializeObject(ret);
                }
            }
            catch (Exception e)
            {
                Globals.logger.Error(e.ToString());
                return HandleException(e, ret);
            }
            //印章图片是否存在，需要处理（例如：.png变为.PNG）
            try
            {
                FileInfo file = new FileInfo(sealPath);
                if (!file.Exists)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000012));
                    Globals.logger.Error(ret);
                    return JsonConvert.SerializeObject(ret);
                }
            }
            catch (Exception e)
            {
                // When FileInfo throws for the seal path, the call goes on instead of returning. A
                // path ending in "png" has every ".png" in it replaced with ".PNG", and the
                // decrypt and transparency steps below run on that path.
                Globals.logger.Error(e.ToString());
                if (sealPath.EndsWith("png"))
                {
                    sealPath = sealPath.Replace(".png", ".PNG");
                }
            }
            try
            {
                //解密印章图片数据
                DecryptSealInfoFile(sealPath, sealPath);
            }
            catch (Exception e)
            {
                return HandleException(e, ret);
            }

            if (File.Exists(sealPath))
            {
                //印章图片透明处理
                try
                {
                    // transportPic returns a path and sealPath switches to it, so the image loaded
                    // later for the seal is the processed one. The step is skipped when the file
                    // is not there.
                    sealPath = UTCEnDe.transportPic(sealPath);
                }
                catch (Exception e)
                {
                    return HandleException(e, ret);
                }
            }
            #endregion
            #region 签名证书读取
            X509Certificate2 cert = null;
            // The value -1 means no keyword was found. After the scan it holds the page of the
            // last hit, and the pageNum check below decides from it whether sealing goes ahead.
            int pageNum = -1;
            float x = 0;
            float y = 0;
            ArrayList arr = null;
            // Holds one {x, y, page} triple per keyword hit, an order that differs from the {page,
            // x, y} that findAllKeyStringPosition returns.
            List<float[]> allRectList = new List<float[]>();

            try
            {
                cert = privedor.Service.GetSignerCertByDN(dn, false);
                if (cert == null)
                {
                    ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000003));
                    Globals.logger.Error(JsonConvert.SerializeObject(ret));
                    return JsonConvert.SerializeObject(ret);
                }
                else
                {
                    Globals.logger.Info("证书获取成功：" + cert.ToString());
                }

            }
            catch (Exception e)
            {
                // A failure while looking up the certificate is reported as code 0x03000000 with
                // the exception message, not through HandleException.
                Globals.logger.Error(e);
                ret.Code = "0x03000000";
                ret.Result = null;
                ret.Message = e.Message;
                return JsonConvert.SerializeObject(ret);
            }
            #endregion
            #region 查找出指定关键字的PDF页面数
            PdfReader reader = null;
            try
            {
                arr = new ArrayList();
                reader = new PdfReader(sourcefile);
                // Each element is a float[] whose first value is the page number and whose next
                // two are the keyword's x and y. The ArrayList created just above is replaced by
                // this result.
                arr = ZalneLio.findAllKeyStringPosition(reader, charString);
                for (int i = 0; i < arr.Count; ++i)
                {
                    float[] point = (float[])(arr[i]);
                    Console.WriteLine(point[0].ToString() + "," + point[1].ToString() + "," + point[2].ToString());
                    if (point != null)
                    {
                        pageNum = Convert.ToInt32(point[0]);
                        x = point[1];
                        y = point[2];
                        // Reorders the values to {x, y, page}, so the placement loop reads x and y
                        // from indices 0 and 1 and the page from index 2.
                        allRectList.Add(new float[] { x, y, point[0] });
                    }
                }
            }
            catch (Exception e)
            {
                return HandleException(e, ret);
            }
            finally
            {

                // The scan reader is closed here, and a second PdfReader is opened on the same
                // path for stamping.
                if (File.Exists(sourcefile) && reader != null)
                {
                    reader.Close();
                    Globals.logger.Info(sourcefile + ":PDFReader关闭");
                }
            }



            #endregion
            // Re-checks the three values the signing step needs; a null returns E0x05000001.
            if ((null == cert) || (null == sourcefile) || (null == sealPath))
            {
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                return JsonConvert.SerializeObject(ret);
            }
            
            // With no keyword hit, pageNum stays at -1 and the call returns E0x05000009 without
            // logging in to the key.
            if (pageNum <= 0)
            {
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000009));
                return JsonConvert.SerializeObject(ret);
            }
            // The signed output goes to tmpPath first and is moved over the source only after the
            // stamper is closed, so a failure before ChangeFile leaves the original PDF as it was.
            string dest_file = sourcefile;
            // GetTempFileName creates an empty file at once, and the catch block below deletes it
            // when signing fails.
            string tmpPath = Path.GetTempFileName();
            PdfReader pdfreader = null;
            FileStream os = null;
            PdfStamper stamper = null;
            // The service is created before the try, so the finally block can log out and dispose
            // its library on every exit from the try.
            privedor.Service privedorService = new privedor.Service();
            try
            {

                
                // The PIN login must succeed before the certificate's key can sign, and any result
                // other than "0" aborts.
                string loginrslt = privedorService.loginAndRemeberPin(pinCode);
                if (!loginrslt.Equals("0"))
                {
                    try
                    {
                        ret.Code = "0x03000000";
                        ret.Message = "登录失败"+ loginrslt;
                        ret.Result = null;
                        Globals.logger.Error(JsonConvert.SerializeObject(ret));
                    }
                    catch { }
                    // On failure the raw login result string is returned, not a serialized Return,
                    // so callers get a different response shape here. The finally block still logs
                    // out and disposes the library.
                    return loginrslt;
                }

                Org.BouncyCastle.X509.X509CertificateParser cp = new Org.BouncyCastle.X509.X509CertificateParser();
                // The chain given to the signer holds only the signing certificate, parsed into a
                // BouncyCastle certificate from its DER bytes.
                Org.BouncyCastle.X509.X509Certificate[] chain = { cp.ReadCertificate(cert.RawData) };
                os = new FileStream(tmpPath, FileMode.Create);
                // Signatures are made with the certificate's private key over a SHA-256 digest.
                IExternalSignature externalSignature = new X509Certificate2Signature(cert, DigestAlgorithms.Sha256);
                pdfreader = new PdfReader(dest_file);
                UTCPdfSignatureAppearance appearance = null;
                // Creates the stamper that writes into the temporary stream. The lines that follow
                // configure the utcappearance field.
                stamper = CreateSignatureKW(pdfreader, os, '\0', null, true, out appearance);
                
                utcappearance.Reason = "";
                utcappearance.Location = "";

                utcappearance.SignatureRenderingMode = iTextSharp.text.pdf.UTCPdfSignatureAppearance.RenderingMode.DESCRIPTION;

                List<Rectangle> listRect = new List<Rectangle>();
                List<int> pageList = new List<int>();

                // The seal image's Width and Height, multiplied by sealScale, set the size of
                // every seal rectangle.
                iTextSharp.text.Image img = iTextSharp.text.Image.GetInstance(sealPath);

                // Turns each hit into a PDF rectangle in page units with a bottom-left origin,
                // centred on the keyword point.
                for (int i = 0; i < allRectList.Count; i++)
                {
                    x = allRectList[i][0];
                    y = allRectList[i][1];
                    int page = Convert.ToInt32(allRectList[i][2]);
                    Rectangle rect = pdfreader.GetPageSizeWithRotation(page);
                    float width = rect.Width;
                    float height = rect.Height;
                    // An x below 1, other than -1, is read as a fraction of the page size measured
                    // from the top-left. On a page box at 0,0 of 600×800, with a 200×100 image and
                    // a sealScale of 0.5, x=0.5 and y=0.25 give x=300 and y=800−200−50=550. The
                    // centering steps then turn that into the rectangle (250, 575, 350, 625),
                    // centred on the point (300, 600).
                    if (x < 1.0f && x != -1.0f)
                    {
                        x = width * x;
                        y = height * y;
                        y = height - y - img.Height * sealScale;
                    }
                    else
                    {
                        // Otherwise x and y are absolute points from the top-left, with -1 as a
                        // sentinel. Before centering, x=-1 puts the seal 300 points left of the
                        // right edge, and y=-1 puts it 100 points above the bottom with no flip.
                        if (x == -1.0f)
                        {
                            x = width - 300;
                        }
                        if (y == -1.0f)
                        {
                            y = 100;
                        }
                        else
                        {
                            // Flips y from a top-origin value to PDF's bottom-origin value and
                            // lowers it by one seal height, so the seal's top edge sits on the
                            // keyword line before centering.
                            y = height - y - img.Height * sealScale;
                        }
                    }

                    // Moves the seal left by half its width and up by half its height, so it is
                    // centred on the keyword point.
                    x -= img.Width * sealScale / 2;
                    y += img.Height * sealScale / 2;

                    // Adds the page box's lower-left corner, so pages whose box does not start at
                    // 0,0 are placed within that box.
                    x += rect.Left;
                    y += rect.Bottom;

                    // listRect and pageList stay index-aligned: rectangle i belongs to page i.
                    listRect.Add(new iTextSharp.text.Rectangle(x, y, x + img.Width * sealScale, y + img.Height * sealScale));
                    pageList.Add(page);
                }

                // All rectangles are registered under one new field name, and the single signing
                // call below covers all of them.
                utcappearance.SetVisibleSignatureKW(listRect, pageList, utcappearance.GetNewSigName());

                utcappearance.SignatureGraphic = img;

                // The rendering mode is switched to GRAPHIC only after SignatureGraphic has been
                // assigned; it was DESCRIPTION up to this point.
                utcappearance.SignatureRenderingMode = iTextSharp.text.pdf.UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;

                // Signs once with the SHA-256 external signature and the one-certificate chain,
                // passing null or 0 for the remaining arguments.
                UTCPdfSignatureAppearance.UTCSignDetachedKW(utcappearance, externalSignature, chain, null, null, null, 0, null, 0, null);
                try
                {
                    // The stamper closes first so the signed content is written into os before the
                    // streams close and the temporary file is used. A close error is returned
                    // through HandleException.
                    stamper.Close();
                    pdfreader.Close();
                    os.Close();
                }
                catch (Exception closeEx)
                {
                    Globals.logger.Error(closeEx.ToString());
                    return HandleException(closeEx, ret);
                }


                // Replaces the source PDF with the signed temporary file, since dest_file is the
                // source path.
                UTCEnDe.ChangeFile(tmpPath, dest_file);
                ret.Code = "0";
                ret.Message = null;
                ret.Result = "success";
                Globals.logger.Info(JsonConvert.SerializeObject(ret));
                
            }
            catch (Exception e)
            {
                //关闭文件指针
                try
                {
                    // The output stream is closed before the temporary file is deleted, because an
                    // open FileStream blocks deletion. If this cleanup throws, its exception is
                    // reported in place of the original one.
                    if (os != null)
                    {
                        os.Close();
                        File.Delete(tmpPath);
                    }
                    else
                    {
                        File.Delete(tmpPath);
                    }
                }
                catch (Exception e2)
                {
                    return HandleException(e2, ret);
                }
                return HandleException(e, ret);
            }
            finally
            {
                // Runs on every exit from the try, including the early login-failure return, so
                // the key session ends and utcappearance is reset even when signing fails.
                privedor.Service.LogOutFromSlot();
                privedorService.DisposeLibrary();
                utcappearance = null;
            }
                

               
            try
            {
                 // Clears the RSA key object after signing. A certificate whose key is not an
                 // RSACryptoServiceProvider makes the cast throw; that is only logged and does not
                 // change the returned result.
                 RSACryptoServiceProvider privateKey = (RSACryptoServiceProvider)cert.PrivateKey;
                 if (privateKey != null)
                     privateKey.Clear();
            }
            catch (Exception e)
            {
                Globals.logger.Error(e.ToString());
            }
            
            return JsonConvert.SerializeObject(ret);
        }
        /// <summary>
        /// 指定PDF文件中指定印章位置的盖章方法
        /// 文件内容为base64编码内容（pdf和印章都是）
        /// </summary>
        /// <param name="charString">关键字字符串 使用空格定位关键字的位置</param>
        /// <returns>返回盖章结果的JSON字符串</returns>
        public String DoPdfStdSealByKeyAtKwBase(String sourcefile, String pinCode, String keyDn, String sealBase64,  String charString)
        {
            // An empty sigAlg leaves the choice of algorithm to CertUtils.GetSignerCertUKey.
            return DoPdfStdSealByKeyAtKwBase(sourcefile,pinCode,keyDn,sealBase64,charString,"");
        }

        /// <summary>
        /// 指定PDF文件中指定印章位置的盖章方法
        /// 文件内容为base64编码内容（pdf和印章都是）
        /// </summary>
        /// <param name="charString">关键字字符串 使用空格定位关键字的位置</param>
        /// <param name="sigAlg">非固定值，非接入时可传值，指定签名算法 不传则优先以RSA方式签名</param>
        /// <returns>返回盖章结果的JSON字符串</returns>
        public String DoPdfStdSealByKeyAtKwBase(String sourcefile, String pinCode, String keyDn, String sealBase64,  String charString,string sigAlg)
        {
            Globals.logger.Error("进来盖章:DoPdfStdSealByKeyAtKwBase:"+sourcefile);

            X509Certificate2 cert = null;
            // "OK" means cert was filled in. Any other string is that method's own response and is
            // returned unchanged.
            string certtmp = CertUtils.GetSignerCertUKey(sigAlg, keyDn, out cert);
            if ("OK" != certtmp)
            {
                return certtmp;
            }
            // Hands the resolved certificate and the PIN to the certificate overload below.
            return DoPdfStdSealByKeyAtKwBase(sourcefile, pinCode, cert, sealBase64, charString);
        }
        public String DoPdfStdSealByKeyAtKwBase(String sourcefile, String pinCode, X509Certificate2 cert, String sealBase64,  String keywords)
        {
            //公共的方法
            Globals.logger.Error("进来盖章DoPdfStdSealByKeyAtKwBase"+sourcefile);
            Return ret = new Return();

            //文件路径为空 
            if ((null == sourcefile) || (null == pinCode) || (null == cert) || (null == sealBase64) || (null == keywords)
                || sourcefile.Equals("") || pinCode.Equals("") || sealBase64.Equals("") || keywords.Equals(""))
            {
                // The certificate here is already resolved, so it is only null-checked and no DN
                // is involved.
                return UReturn.ErrJsonResult(CODECLA.E0x05000001, null);
            }
            //待盖章文件后缀为.pdf或.PDF时，二者区分大小写
            if (!sourcefile.ToLower().EndsWith("pdf"))
            {
                return UReturn.ErrJsonResult(CODECLA.E0x05000007, null);
            }
            try
            {
                // The using block disposes the reader when the call returns or throws, after the
                // reader-based overload has finished with it.
                using (PdfReader reader = new PdfReader(sourcefile))
                {
                    ArrayList positionList = ZalneLio.findAllKeyStringPosition(reader, keywords);
                    // Passes a null destination and true for the login flag, and forwards the
                    // keyword positions unchanged.
                    ret = DoPdfStdSealByKeyAnyWhere(reader, null, true, pinCode, cert, sealBase64, positionList);
                    if (ret.Code == "0")
                    {
                        // On success the file named by DestFileName replaces the source. Any other
                        // code leaves the source untouched.
                        UTCEnDe.ChangeFile(DestFileName, sourcefile);
                    }
                }
            }
            catch (Exception e)
            {
                return HandleException(e);
            }
            return JsonUtil.Serialize(ret);
        }

        /// <summary>
        /// Runs the same flow as the DN-based method, but for a base64 seal. It decodes the seal
        /// into a temporary image, scans for keywords, places one centred rectangle per hit with
        /// the same rules, logs in through UTCKey and signs.
        /// </summary>
        [Obsolete]
        private String DoPdfStdSealByKeyAtKwBase_Obsolete(String sourcefile,String pinCode,X509Certificate2 cert,String sealBase64,  String charString)
        {
            Globals.logger.Error("进来盖章" + sourcefile);
            Return ret = new Return();
            List<Rectangle> listRect = new List<Rectangle>();
            List<int> pageList = new List<int>();
            List<float[]> allRectList = new List<float[]>();

            //文件路径为空 
            if ((null == sourcefile) || (null == pinCode) || (null == cert) || (null == sealBase64) || (null == charString)
                || sourcefile.Equals("") || pinCode.Equals("") || sealBase64.Equals("") || charString.Equals(""))
            {
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                return JsonConvert.SerializeObject(ret);
            }
            //待盖章文件后缀为.pdf或.PDF时，二者区分大小写
            if (!sourcefile.EndsWith("pdf") && !sourcefile.EndsWith("PDF"))
            {
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000007));
                Globals.logger.Error(ret);
                return JsonConvert.SerializeObject(ret);
            }
            //印章图片写入临时文件
            string tmpSealPath = Path.GetTempFileName();
            //base64解码转换为图片，并写入到sealPath
            try
            {
                // Spaces and '@' characters are turned into '+' before decoding, so the decoder
                // sees '+' wherever either of them stood.
                sealBase64 = sealBase64.Replace(" ", "+").Replace("@", "+");
                sealBase64 = DecryptBase64(sealBase64);
                UTCEnDe.Base64StringToImage(sealBase64, tmpSealPath);
                // The decrypted base64 is written as an image into the temporary file. The
                // transparency step returns the path the seal image is later loaded from.
                tmpSealPath = UTCEnDe.transportPic(tmpSealPath);
                Globals.logger.Info("base64转Image完成，图片透明处理完成");
            }
            catch (Exception e)
            {
                return HandleException(e, ret);
            }
            
            int pageNum = -1;
            float x = 0;
            float y = 0;
            ArrayList arr = null;
            PdfReader reader = null;
            try
            {
                arr = new ArrayList();
                reader = new PdfReader(sourcefile);
                arr = ZalneLio.findAllKeyStringPosition(reader, charString);
                for (int i = 0; i < arr.Count; ++i)
                {
                    float[] point = (float[])(arr[i]);
                    Console.WriteLine(point[0].ToString() + "," + point[1].ToString() + "," + point[2].ToString());
                    if (point != null)
                    {
                        // As in the DN-based method, pageNum ends as the page of the last hit and
                        // allRectList stores {x, y, page}.
                        pageNum = Convert.ToInt32(point[0]);
                        x = point[1];
                        y = point[2];
                        allRectList.Add(new float[] { x, y, point[0] });
                    }
                }
            }
            catch (Exception e)
            {
                return HandleException(e, ret);
            }
            finally
            {

                if (File.Exists(sourcefile) && reader != null)
                {
                    reader.Close();
                    Globals.logger.Info(sourcefile + ":PDFReader关闭");
                }
            }

            if ((null == cert) || (null == sourcefile) || (null == tmpSealPath))
            {
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                return JsonConvert.SerializeObject(ret);
            }

            if (pageNum <= 0)
            {
                ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000009));
                return JsonConvert.SerializeObject(ret);
            }
            string dest_file = sourcefile;
            string tmpPath = Path.GetTempFileName();
            PdfReader pdfreader = null;
            FileStream os = null;
            privedor.Service privedorService = new privedor.Service();
            try
            {
                // Logs in through UTCKey. A non-"0" code returns that Return as JSON, and the
                // finally block still logs out.
                TorbeRio.Return rrr = UTCKey.LoginKey(pinCode);
                if (rrr.Code != "0")
                {
                    return JsonUtil.Serialize(rrr);
                }
                Org.BouncyCastle.X509.X509CertificateParser cp = new Org.BouncyCastle.X509.X509CertificateParser();
                Org.BouncyCastle.X509.X509Certificate[] chain = { cp.ReadCertificate(cert.RawData) };
                os = new FileStream(tmpPath, FileMode.Create);
                IExternalSignature externalSignature = new X509Certificate2Signature(cert, DigestAlgorithms.Sha256);
                pdfreader = new PdfReader(dest_file);

                UTCPdfSignatureAppearance appearance = null;
                CreateSignatureKW(pdfreader, os, '\0', null, true, out appearance);
                utcappearance.Reason = "";
                utcappearance.Location = "";

                utcappearance.SignatureRenderingMode = iTextSharp.text.pdf.UTCPdfSignatureAppearance.RenderingMode.DESCRIPTION;

                iTextSharp.text.Image img = iTextSharp.text.Image.GetInstance(tmpSealPath);

                foreach (float[] item in allRectList)
                {
                    // Uses the same placement rules as the DN-based method: x below 1 is a
                    // fraction of the page, -1 is a sentinel, and the seal is then centred on the
                    // keyword point.
                    x = item[0];
                    y = item[1];
                    int page = Convert.ToInt32(item[2]);
                    Rectangle rect = pdfreader.GetPageSizeWithRotation(page);
                    float width = rect.Width;
                    float height = rect.Height;
                    if (x < 1.0f && x != -1.0f)
                    {
                        x = width * x;
                        y = height * y;
                        y = height - y - img.Height * sealScale;
                    }
                    else
                    {
                        if (x == -1.0f)
                        {
                            x = width - 300;
                        }
                        if (y == -1.0f)
                        {
                            y = 100;
                        }
                        else
                        {
                            y = height - y - img.Height * sealScale;
                        }
                    }

                    x -= img.Width * sealScale / 2;
                    y += img.Height * sealScale / 2;

                    x += rect.Left;
                    y += rect.Bottom;

                    listRect.Add(new iTextSharp.text.Rectangle(x, y, x + img.Width * sealScale, y + img.Height * sealScale));
                    pageList.Add(page);
                }

                utcappearance.SetVisibleSignatureKW(listRect, pageList, utcappearance.GetNewSigName());

                utcappearance.SignatureGraphic = img;

                utcappearance.SignatureRenderingMode = iTextSharp.text.pdf.UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;

                UTCPdfSignatureAppearance.UTCSignDetachedKW(utcappearance, externalSignature, chain, null, null, null, 0, null, 0, null);

                pdfreader.Close();
                UTCEnDe.ChangeFile(tmpPath, dest_file);
                ret.Code = "0";
                ret.Message = null;
                ret.Result = "success";
                Globals.logger.Info(JsonConvert.SerializeObject(ret));

            }
            catch (Exception e)
            {
                //关闭文件指针
                try
                {
                    if (os != null)
                    {
                        os.Close();
                        File.Delete(tmpPath);
                    }
                    else
                    {
                        File.Delete(tmpPath);
                    }
                }
                catch (Exception e2)
                {
                    return HandleException(e2, ret);
                }
                return HandleException(e, ret);
            }
            finally
            {
                privedor.Service.LogOutFromSlot();
                privedorService.DisposeLibrary();
                utcappearance = null;
            }

            try
            {
                RSACryptoServiceProvider privateKey = (RSACryptoServiceProvider)cert.PrivateKey;
                if (privateKey != null)
                    privateKey.Clear();
            }
            catch (Exception e)
            {
                Globals.logger.Error(e.ToString());
            }

            return JsonConvert.SerializeObject(ret);
        }

        #region 多文件盖章
        /// <summary>
        /// 多文件基于关键字的盖章
        /// </summary>
        public string DoFilesPdfStdSealByKeyAnyWhere(List<string> files, string pinCode, X509Certificate2 certPdf, string sealBase64, ArrayList arrlists)
        {
            // Maps each input file to its output path on success, or to its error code on failure.
            Dictionary<String, String> ds = new Dictionary<string, string>();
            Return ret = new Return();
            privedor.Service privedorService = new privedor.Service();
            // One PIN login covers the whole batch. Each file is then sealed with login and
            // changeFile both false, so the key is not logged in again and the source files stay
            // as they are.
            string loginrslt = privedorService.loginAndRemeberPin(pinCode);
            if (!loginrslt.Equals("0"))
            {
                // The login happens before the try, so a failed login returns here without the
                // finally block's logout.
                return loginrslt;
            }
            try
            {
                foreach (string fileStr in files)
                {
                    string dest = "";
                    try
                    {
                        // Both branches append ".sig.pdf", so "a.pdf" becomes "a.pdf.sig.pdf".
                        if (fileStr.Contains(".pdf"))
                        {
                            dest = fileStr + ".sig.pdf";
                        }
                        else
                        {
                            dest = fileStr + ".sig.pdf";
                        }
                    }
                    catch { }
                    Return ret1 = new Return();
                    try
                    {
                        ret1 = DoPdfStdSealByKeyAnyWhere(fileStr, dest, false, false, pinCode, certPdf, sealBase64, arrlists);
                    }
                    catch (Exception e)
                    {
                        // A thrown exception is recorded as code 0x03000000 for that file, and the
                        // batch goes on to the next file.
                        ret1.Code = "0x03000000";
                        Globals.logger.Error("批量盖章中的文件的盖章，文件为：" + fileStr + ";" + e);
                    }
                    if ("0".Equals(ret1.Code))
                    {
                        // A file name listed twice makes Dictionary.Add throw, which ends the
                        // batch in the outer catch.
                        ds.Add(fileStr, dest);
                    }
                    else
                    {
                        ds.Add(fileStr, ret1.Code);
                    }
                }
                // The batch reports code "0" even when some files failed. The per-file outcomes
                // are in Message.
                ret.Code = "0";
                ret.Message = ds;
                return UTCFn.SerializeToJson(ret);
            }
            catch (Exception e)
            {
                Globals.logger.Error("批签：" + e);
                return HandleException(e, ret);
            }
            finally
            {
                Pridevio.Utils.PRIDEVIOServices.LogoutSlot();
                Pridevio.Utils.PRIDEVIOServices.DisposeLibrary();
            }
        }

        /// <summary>
        /// 多文件基于关键字的盖章 采用 PdfReader 读取
        /// </summary>
        public string DoFilesPdfStdSealByKeyAnyWhere(List<string> files, List<PdfReader> readers, string pinCode, X509Certificate2 certPdf, string sealBase64, List<ArrayList> arrlists)
        {
            Dictionary<String, String> ds = new Dictionary<string, string>();
            Return ret = new Return();
            privedor.Service privedorService = new privedor.Service();
            // readers and arrlists are read by the same index as files, so the three lists must
            // line up. A shorter list makes the index access throw inside the per-file try, which
            // records 0x03000000 for that file.
            string loginrslt = privedorService.loginAndRemeberPin(pinCode);
            if (!loginrslt.Equals("0"))
            {
                return loginrslt;
            }
            try
            {
                for (int i = 0; i < files.Count; i++)
                {
                    string item = files[i];
                    // "x.pdf" becomes "x.sig.pdf" here. Names without a lowercase ".pdf" get
                    // ".sig.pdf" appended.
                    string dest = item.Contains(".pdf") ? item.Replace(".pdf", ".sig.pdf") : item + ".sig.pdf";
                    Return ret1 = new Return();
                    try
                    {
                        PdfReader reader = readers[i];
                        ArrayList list = arrlists[i];
                        // Passes false for login, relying on the batch login above. The caller
                        // supplies each reader already open.
                        ret1 = DoPdfStdSealByKeyAnyWhere(reader, dest, false, pinCode, certPdf, sealBase64, list);
                    }
                    catch (Exception e)
                    {
                        ret1.Code = "0x03000000";
                        Globals.logger.Error("批量盖章中的文件的盖章，文件为：" + item + ";" + e);
                    }
                    if ("0".Equals(ret1.Code))
                    {
                        ds.Add(item, dest);
                    }
                    else
                    {
                        ds.Add(item, ret1.Code);
                    }
                }
                ret.Code = "0";
                // This batch puts the per-file map in Result, whereas the path-based batch puts it
                // in Message.
                ret.Result = ds;
                return UTCFn.SerializeToJson(ret);
            }
            catch (Exception e)
            {
                Globals.logger.Error("批签：" + e);
                return HandleException(e, ret);
            }
            finally
            {
                Pridevio.Utils.PRIDEVIOServices.LogoutSlot();
                Pridevio.Utils.PRIDEVIOServices.DisposeLibrary();
            }
        }

        #endregion
        /// <summary>
        /// 指定PDF文件中指定印章位置的盖章方法
        /// 文件内容为base64编码内容（pdf和印章都是）
        /// </summary>
        /// <param name="arrlists">关键字位置列表</param>
        /// <param name="sealpercent">印章的缩放比例</param>
        /// <returns>返回盖章结果的JSON字符串</returns>
        public string DoPdfStdSealByKeyAnyWhere(string sourcefile,string pinCode,X509Certificate2 certPdf,string sealBase64,ArrayList arrlists,float sealpercent=0.75f,bool leftop=true)
        {
            Return ret = new Return();
            // Both flags are true: the key is logged in during the call and the source is replaced
            // on success.
            bool login = true;
            bool changeFile = true;
            string destFile = null;
            try
            {
                // Exceptions rethrown by the Return overload become a HandleException response,
                // and a successful Return is serialized below.
                ret = DoPdfStdSealByKeyAnyWhere(sourcefile, destFile, changeFile, login, pinCode, certPdf, sealBase64, arrlists, sealpercent, leftop);
            }
            catch (Exception e)
            {
                return HandleException(e, ret);
            }
            finally
            {
                try { File.Delete(destFile); } catch { }
            }
            return UTCFn.SerializeToJson(ret);
        }
        /// <summary>
        /// A call with exactly these five arguments binds to this overload rather than the ones
        /// with optional parameters, because C# prefers a candidate that needs no default values.
        /// </summary>
        public string DoPdfStdSealByKeyAnyWhere(string sourcefile, string pinCode, X509Certificate2 certPdf, string sealBase64,ArrayList arrlists)
        {
            Return ret = new Return();
            bool login = true;
            bool changeFile = true;
            float sealpercent = 0.75f;
            bool leftop = true;
            string destFile = null;
            try
            {
                ret = DoPdfStdSealByKeyAnyWhere(sourcefile, destFile,changeFile,login,pinCode, certPdf, sealBase64, arrlists, sealpercent, leftop);
            }
            catch (Exception e)
            {
                return HandleException(e, ret);
            }
            return UTCFn.SerializeToJson(ret);
        }
        /// <summary>
        /// 指定PDF文件中指定印章位置的盖章方法
        /// 文件内容为base64编码内容（pdf和印章都是）
        /// </summary>
        /// <param name="arrlists">关键字位置列表</param>
        /// <param name="percent">印章的百分百大小 默认为盖章占满宽度  50% 盖章宽度为页面宽度的一半</param>
        /// <returns>返回盖章结果的JSON字符串</returns>
        public string DoPdfStdSealByKeyAnyWhere(string sourcefile, string pinCode,X509Certificate2 certPdf, string sealBase64,ArrayList arrlists,float percent=1)
        {
            Return ret = new Return();
            bool login = true;
            bool changeFile = true;//默认会修改给定原始待盖章文件
            bool leftOp = true;
            float sealpercent = 0.75f;
            //盖章百分比必须大于10%
            if (percent <= 0.1)
            {
                return UReturn.ErrJsonResult(CODECLA.E0x05000001, null);
            }
            string destFile = null;
            try
            {
                // The fixed 0.75 scale is multiplied by percent: a percent of 1 keeps 0.75, and a
                // percent of 0.5 gives 0.375.
                sealpercent = sealpercent * percent;
                ret = DoPdfStdSealByKeyAnyWhere(sourcefile, destFile, changeFile, login, pinCode, certPdf, sealBase64, arrlists, sealpercent, leftOp);
            }
            catch (Exception e)
            {
                return HandleException(e, ret);
            }
            finally
            {
                try { File.Delete(destFile); } catch { }
            }
            return UTCFn.SerializeToJson(ret);
        }
        /// <summary>
        /// 这里原始文件已经使用 PdfReader 进行读取 调用其他几个进行复制 调用此方法时一定主要关闭 PdfReader
        /// </summary>
        public Return DoPdfStdSealByKeyAnyWhere(string sourcefile,string desfile, bool login,bool changeFile ,string pinCode, X509Certificate2 certPdf, string sealBase64, ArrayList arrlists, float sealpercent = 0.75f, bool leftop = true)
        {
            Return ret = new Return();

            // Only the source path is checked here; the other inputs are passed on as they are.
            if (null == sourcefile || sourcefile.Equals(""))
            {
                return UReturn.ErrResult(CODECLA.E0x05000001, null);
            }

            // The reader is created outside the try, so a missing or unreadable file throws
            // straight to the caller.
            PdfReader reader = new PdfReader(sourcefile);
            try
            {
                // Forwards every setting except changeFile, which only this method acts on.
                Return rret = DoPdfStdSealByKeyAnyWhere(reader, desfile, login, pinCode, certPdf, sealBase64, arrlists, sealpercent, leftop);
                if ("0".Equals(rret.Code))
                {
                    // With changeFile false, as in the path-based batch, the source stays
                    // unchanged. Otherwise, on success, the file named by DestFileName replaces
                    // it.
                    if (changeFile)
                    {
                        UTCEnDe.ChangeFile(DestFileName, sourcefile);
                    }
                }
                return rret;
            }
            catch (Exception e)
            {

                // Every exception goes back to the caller, which is how the string-returning
                // overloads turn it into a HandleException response.
                throw e;
            }
        }
        #endregion


    }
}
