/*
 * Stamps a seal image onto PDF pages and embeds a detached digital signature, placing the seal by
 * explicit coordinates, page-relative fractions, a list of positions, or every hit of a keyword
 * found in the text. The entry points gather a certificate (from a key device, a PFX or the
 * caller) and a base64 or file-based seal picture, write the signed output to a temp file, and
 * hand that file to ChangeFile toward its target path. Seal size is the image size times the
 * shared sealScale field, which DoPdfStdSealByKeyAnyWhere overrides for one call and restores
 * afterwards. The sigCertAlg, uas and utcappearance fields are also instance state carried between
 * calls. Non-SM2 certificates sign with SHA-256 through X509Certificate2Signature, while SM2
 * certificates go through separate routines that take the PIN.
 */
using Gif.Components;
using iTextSharp;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.X509;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Pridevio.Entities;
using Pridevio.Utils;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
using UTCEnDe = TorbeRio.PRIDEVIOEnDe;
using Pridevio.Extensions;

namespace ZalneLio
{
    using ZalneLio = Pridevio.Cores.ZalneLio;
    /**
      * Description: PDF文件盖章，支持指定位置、骑缝章和关键字定位等多种方式
      */
    public partial class AdobeSeal
    {
        /// <summary>
        /// 关键字位置盖章的方法
        /// </summary>
        /// <param name="sourcefilereader">原文件</param>
        /// <param name="desfile">目标文件</param>
        /// <param name="login">是否需要登录</param>
        /// <param name="pinCode">PIN码</param>
        /// <param name="cert">数字证书</param>
        /// <param name="sealBase64">签章的图片的base64字符串</param>
        /// <param name="sealPosList">签章的矩阵集合列表</param>
        /// <param name="sealPercent">签章的整体比例</param>
        /// <param name="leftop">左上角还是左下角定位</param>
        public Return DoPdfStdSealByKeyAnyWhere(PdfReader sourcefilereader, string desfile, bool login, string pinCode, X509Certificate2 cert, string sealBase64, ArrayList sealPosList, float sealPercent = 0.75F, bool leftop = true)
        {
            // Overrides the shared seal scale for this call only; the finally block puts
            // sealScaleInit back, so later calls are sized with the default again. With the
            // default 0.75, an image 200 wide becomes a seal 150 wide.
            sealScale = sealPercent;
            UTCPdfSignatureAppearance appearance = null;
            Return rt = new Return();
            // SetPageRectangle fills this list with one rectangle per requested position, and
            // fills pagearray with the matching page numbers at the same index. Both lists then go
            // together into SetVisibleSignatureKW.
            List<Rectangle> pointarray = new List<Rectangle>();
            List<int> pagearray = new List<int>();

            #region 参数检查
            // An empty picture or position list is rejected before any temp file or key session is
            // created.
            if (string.IsNullOrEmpty(sealBase64) || sealPosList == null || sealPosList.Count <= 0)
            {
                return UReturn.ErrResult(CODECLA.E0x05000001);
            }
            if (cert == null)
            {
                return UReturn.ErrResult(CODECLA.E0x05000003);
            }
            #endregion

            #region base64转图片
            // The decoded seal picture is written to a temp file because Image.GetInstance below
            // loads it by path; the finally block deletes it.
            string tempfile = Path.GetTempFileName();
            try
            {
                UTCEnDe.Base64StringToImage(sealBase64, tempfile);
                // When bTransportPic is set, the picture is passed through transportPic, and
                // tempfile then holds the path that call returns, which is what gets loaded and
                // later deleted.
                if (bTransportPic)
                    tempfile = UTCEnDe.transportPic(tempfile);
            }
            catch (Exception ex) { throw ex; }
            #endregion

            bool sm2 = false;
            // GetLastPage takes the page from the position list, and that page's size is what
            // SetPageRectangle receives. Zero or negative means no usable page, and the call fails
            // with E0x05000009.
            int gAISPageCount = GetLastPage(sealPosList); // 获取骑缝章的页码
            if (gAISPageCount <= 0)
            {
                return UReturn.ErrResult(CODECLA.E0x05000009);
            }


            // The signed output goes to a fresh temp path kept in the DestFileName field; when
            // desfile is empty it stays there, where a caller can read it afterwards.
            DestFileName = Path.GetTempFileName();
            // The caller's reader is used directly and closed in the finally block, so the caller
            // cannot reuse it after this call.
            PdfReader reader = sourcefilereader;
            FileStream fout = null;
            privedor.Service service = null;
            try
            {
                // SM2 detection also uses the sigCertAlg field, which the eight-parameter
                // DoPdfStdSealByKeyAtPosBase sets, so its value can carry over from an earlier
                // call.
                sm2 = CertUtils.AreSM2Cert(cert, sigCertAlg);
                // Only the non-SM2 path logs in here, because SM2 signing receives the PIN later
                // through UTCSignDetachedKW. Login is also skipped when the PIN equals the PINCODE
                // field.
                if (login && !string.IsNullOrEmpty(pinCode) && !sm2)
                {
                    if (!pinCode.Equals(PINCODE))
                    {
                        service = new privedor.Service();
                        string strtmp = service.loginAndRemeberPin(pinCode);
                        // The login call returns "0" on success; any other string is a serialized
                        // Return that becomes the result, and the finally block still runs its
                        // logout.
                        if (!strtmp.Equals("0"))
                            return Pridevio.Utils.PRIDEVIOFn.DeserializeJson<Return>(strtmp);
                    }
                }
                var parser = new X509CertificateParser();
                // The chain holds only the signer certificate, converted from the .NET form to a
                // BouncyCastle one by reparsing its DER bytes.
                var chainPie = new X509Certificate[] { parser.ReadCertificate(cert.RawData) } ;
                fout = new FileStream(DestFileName, FileMode.Create);
                string sigName;

                // The appearance object comes back through the out parameter. The '\0' and true
                // arguments are the same ones given to PdfStamper.CreateSignature in SignWithCert.
                CreateSignatureKW(reader, fout, '\0', null, true, out appearance);

                appearance.Reason = "";
                appearance.Location = "";
                // DESCRIPTION is set first and replaced by GRAPHIC once the seal image is
                // assigned, so the final appearance shows only the picture.
                appearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.DESCRIPTION;
                iTextSharp.text.Image sealImage = iTextSharp.text.Image.GetInstance(tempfile);
                Rectangle pagesize = reader.GetPageSizeWithRotation(gAISPageCount); // 获取盖章页的页面大小
                // Converts each submitted position into a page rectangle sized from the seal image
                // and sealScale; leftop selects whether positions are measured from the top-left
                // or the bottom-left corner.
                SetPageRectangle(sealPosList, pagesize, sealImage, leftop, ref pointarray, ref pagearray); // 根据提交的位置信息，计算在原序列上的位置信息
                // The same name is passed with the whole rectangle and page lists, and again to
                // UTCSignDetachedKW below along with the position count.
                sigName = appearance.GetNewSigName(); // 骑缝章key的名称全局递增
                appearance.SetVisibleSignatureKW(pointarray, pagearray, sigName);
                appearance.SignatureGraphic = sealImage;
                appearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;


                // 开始骑缝章
                if (sm2)
                {
                    // On the SM2 path the certificate's usage is checked, SM3 is the digest and
                    // the PIN is forwarded to the signing routine; no IExternalSignature is built.
                    CertUtils.CheckCertUsage(cert);
                    appearance.SignAlg = sigCertAlg;
                    appearance.HashAlg = "SM3";
                    UTCPdfSignatureAppearance.UTCSignDetachedKW(appearance, null, chainPie, null, null, null, 0, sigName, sealPosList.Count, pinCode);
                }
                else
                {
                    // The non-SM2 path signs with SHA-256 through the certificate's private key.
                    // The PIN is not passed because login already happened above.
                    IExternalSignature pks = new X509Certificate2Signature(cert, "SHA-256");
                    UTCPdfSignatureAppearance.UTCSignDetachedKW(appearance, pks, chainPie, null, null, null, 0, sigName, sealPosList.Count, null);    // 不加pinCode参数
                }
  
                // 将骑缝章的pdf文件overwrite原文件
                if (!string.IsNullOrEmpty(desfile))
                {
                    UTCEnDe.ChangeFile(DestFileName, desfile);
                }

                return UReturn.RtOK("success");
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // 还原签章比例
                sealScale = sealScaleInit;
                // Each cleanup step has its own try, so a failed close cannot stop the temp image
                // from being deleted or the key session from being closed. Close errors are logged
                // and delete errors are ignored.
                try
                {
                    reader.Close();
                }
                catch (Exception exca)
                {
                    Globals.logger.Error(exca);
                }

                try
                {
                    if (fout != null)
                        fout.Close();
                }
                catch (Exception ex)
                {
                    Globals.logger.Error(ex);
                }
                try
                {
                    File.Delete(tempfile);
                }
                catch { }
                // Logout runs whenever login was requested for a non-SM2 certificate;
                // DisposeLibrary runs only when a Service was created above.
                if (login && !sm2)
                {
                    privedor.Service.LogOutFromSlot();

                    if (service != null)
                        service.DisposeLibrary();

                    appearance = null;
                }
            }
        }


        /// <summary>
        /// Forwards to the file-path overload with devX and devY of zero. That overload loads the
        /// PFX and the seal picture and signs at every keyword hit.
        /// </summary>
        public string DoPdfStdSealByPfxAtKw(string sourcefile, string pfxPath, string passWord, string sealPath,
            string charString)
        {
            float devX = 0f;
            float devY = 0f;
            return DoPdfStdSealByPfxAtKw(sourcefile, pfxPath, passWord, sealPath, charString, devX, devY);
        }
        /// <summary>
        /// Signs the PDF in place at every occurrence of charString. The keyword search yields a
        /// page, x and y per hit, devX and devY shift each hit, and all hits become rectangles of
        /// one visible signature made with the PFX certificate. Returns a serialized Return with
        /// Code "0" and Result "success", or an error code.
        /// </summary>
        public string DoPdfStdSealByPfxAtKwFromBae64(string sourcefile, string pfxbase64, string passWord, 
            string sealbase64, string charString, float devX = 0, float devY = 0)
        {
            Return rt = new Return();

            #region 参数检查
            Globals.logger.Error(string.Format("sourcefile:{0}||||charString：{1}", sourcefile, charString));

            // The seal picture is not checked here; an empty sealbase64 fails later in
            // Image.GetInstance, inside the signing try, and is reported through HandleException.
            if (string.IsNullOrEmpty(sourcefile) || string.IsNullOrEmpty(pfxbase64)
              || string.IsNullOrEmpty(passWord) || string.IsNullOrEmpty(charString))
            {
                rt = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                return JsonConvert.SerializeObject(rt);
            }
            #endregion
            #region 获取PFX证书
            X509Certificate2 cert = null;
            // 获取签名的数字证书
            List<iTextSharp.text.Rectangle> pointarray = new List<Rectangle>();
            List<int> pagearray = new List<int>();
            List<float[]> posfloats = new List<float[]>();
            int page = -1;
            float x = 0F;
            float y = 0F;

            try
            {
                // A missing source file returns E0x05000010 before the PFX is decoded.
                if (!new FileInfo(sourcefile).Exists)
                {
                    rt = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000010));
                    Globals.logger.Error(rt);
                    return JsonConvert.SerializeObject(rt);
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex.ToString());
                return HandleException(ex, rt);
            }

            try
            {
                // The password decrypts the PFX, and the private key it yields is what
                // X509Certificate2Signature signs with. A wrong password throws, and
                // HandleException turns it into an error string.
                cert = new X509Certificate2(Convert.FromBase64String(pfxbase64), passWord);

                Globals.logger.Error(cert.ToString());
                if (cert == null)
                {
                    rt = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000003));
                    Globals.logger.Error(JsonConvert.SerializeObject(rt));
                    return JsonConvert.SerializeObject(rt);
                }
            }
            catch (Exception ex)
            {
                return HandleException(ex, rt);
            }
            #endregion

            #region 通过文件名获得原文中所有骑缝章关键字的位置信息
            PdfReader reader = null;
            ArrayList foundStringList = null;
            try
            {
                foundStringList = new ArrayList();
                reader = new PdfReader(sourcefile);
                // Each element is a float[] whose first three values are the page, x and y of a
                // hit; null elements are skipped.
                foundStringList = ZalneLio.findAllKeyStringPosition(reader, charString);
                Globals.logger.Error("foundStringList:" + foundStringList.Count);

                for (int i = 0; i < foundStringList.Count; i++)
                {
                    float[] arrInt = (float[])foundStringList[i];
                    if (arrInt != null)
                    {
                        // page keeps the value of the last non-null hit, so after the loop it only
                        // signals whether anything matched; it stays -1 when nothing did.
                        page = Convert.ToInt32(arrInt[0]);
                        x = arrInt[1] + devX;
                        y = arrInt[2] + devY;

                        // The stored order changes to x, y, page. Example: a hit {3, 120, 400}
                        // with devX 10 and devY -5 becomes {130, 395, 3}.
                        posfloats.Add(new float[] { x, y, arrInt[0] });
                    }
                }
            }
            catch (Exception ex)
            {
                return HandleException(ex, rt);
            }
            finally
            {
                // The search reader is closed before signing, and a second reader is opened on the
                // same file below.
                if (File.Exists(sourcefile) && reader != null)
                {
                    reader.Close();
                    Globals.logger.Info(sourcefile + ":PDFReader关闭");
                }
            }

            // No keyword hit means there is nothing to sign, and the call returns E0x05000009.
            if (page <= 0)
            {
                rt = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000009));
                return JsonConvert.SerializeObject(rt);
            }
            #endregion


            #region 进行骑缝章的方法
            string reSourceFile = sourcefile;  // source file全路径
            // The signed output is written to a temp file and later handed to ChangeFile with the
            // source path as target, so the input PDF is what ends up updated.
            string destFile = Path.GetTempFileName();
            PdfReader doReader = null;
            FileStream doFileStream = null;

            try
            {
                var parser = new X509CertificateParser();
                var chainPie = new X509Certificate[] { parser.ReadCertificate(cert.RawData) };
                doFileStream = new FileStream(destFile, FileMode.Create);

                IExternalSignature pks = new X509Certificate2Signature(cert, "SHA-256");
                doReader = new PdfReader(reSourceFile); // 目标文件是pdf的时候就执行pdf的盖章文件

                UTCPdfSignatureAppearance appearance = null;
                CreateSignatureKW(doReader, doFileStream, '\0', null, true, out appearance);
                utcappearance.Reason = "";
                utcappearance.Location = "";
                utcappearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.DESCRIPTION;

                // The seal picture is decoded from base64 in memory here, whereas the key-based
                // paths go through a temp file.
                iTextSharp.text.Image sealImage = iTextSharp.text.Image.GetInstance(Convert.FromBase64String(sealbase64));  // 公章的图片

                foreach (float[] floa in posfloats)
                {
                    x = floa[0];
                    y = floa[1];
                    int pageNum = Convert.ToInt32(floa[2]);
                    Rectangle pagesize = doReader.GetPageSizeWithRotation(pageNum);
                    float width = pagesize.Width;
                    float height = pagesize.Height;
                    // Values below 1 other than -1, including 0, are fractions of the page size.
                    // Example: on a 600×800 page with a seal 200 tall at scale 0.75 (150 tall), x
                    // = 0.5 and y = 0.25 give x = 300 and y = 800 − 200 − 150 = 450. Values of 1
                    // or more are offsets from the top, flipped to PDF's bottom-up y axis in the
                    // same way.
                    if (x < 1 && x != -1)
                    {
                        x = width * x;
                        y = height * y;
                        y = height - y - sealImage.Height * sealScale;
                    }
                    else
                    {
                        // -1 selects a default spot: x is 300 in from the right edge, and y is 100
                        // above the bottom with no flip.
                        if (x == -1)
                        {
                            x = width - 300F;
                        }
                        if (y == -1)
                        {
                            y = 100F;
                        }
                        else
                        {
                            y = height - y - sealImage.Height * sealScale;
                        }
                    }
                    // Moves left by half a seal width and up by half a seal height. Continuing the
                    // example, x 300 becomes 225 and y 450 becomes 525, so the rectangle spans
                    // (225, 525) to (375, 675). Adding the page's Left and Bottom covers pages
                    // whose box does not start at the origin.
                    x = x - sealImage.Width * sealScale / 2;
                    y = y + sealImage.Height * sealScale / 2;
                    x = x + pagesize.Left;
                    y = y + pagesize.Bottom;

                    pointarray.Add(new Rectangle(x, y, x + sealImage.Width * sealScale, y + sealImage.Height * sealScale));
                    pagearray.Add(pageNum);
                };

                // All hit rectangles share one new signature name, so a single signing pass covers
                // every occurrence.
                string newSigName = utcappearance.GetNewSigName(); // 骑缝章key的名称全局递增
                utcappearance.SetVisibleSignatureKW(pointarray, pagearray, newSigName);
                utcappearance.SignatureGraphic = sealImage;
                utcappearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;
                // Called with a null name and a zero count, unlike DoPdfStdSealByKeyAnyWhere,
                // which passes its name and its position count.
                UTCPdfSignatureAppearance.UTCSignDetachedKW(utcappearance, pks, chainPie, null, null, null, 0, null, 0, null);
                Globals.logger.Error("开始重新写文件");
                UTCEnDe.ChangeFile(destFile, reSourceFile);
                rt.Code = "0";
                rt.Message = null;
                rt.Result = "success";
                Globals.logger.Error(JsonConvert.SerializeObject(rt));
                return JsonConvert.SerializeObject(rt);
            }
            catch (Exception ex)
            {
                // On failure the half-written temp file is closed and deleted. If that cleanup
                // throws, its error is returned instead of the signing error.
                Globals.logger.Error("关键字盖章PFX"+ex);
                //释放流并删除临时文件
                try
                {
                    if (doFileStream != null)
                    {
                        doFileStream.Close();
                        File.Delete(destFile);
                    }
                    else
                    {
                        File.Delete(destFile);
                    }
                }
                catch (Exception delEx)
                {
                    return HandleException(delEx, rt);
                }
                return HandleException(ex,rt);
            }
            finally
            {
                // Clears the shared utcappearance field on every exit, so no appearance from this
                // call stays on the instance.
                utcappearance = null;
            }
            #endregion
        }
        /// <summary>
        /// Reads the PFX and seal picture files into base64 and reuses the base64 overload, so both
        /// paths share one signing flow. A missing pfxPath or sealPath throws here rather than
        /// returning an error string.
        /// </summary>
        public string DoPdfStdSealByPfxAtKw(string sourcefile, string pfxPath, string passWord, string sealPath, string charString, float devX = 0f, float devY = 0f)
        {
            string pfxbase64 = Convert.ToBase64String(File.ReadAllBytes(pfxPath));
            string sealbase64 = Convert.ToBase64String(File.ReadAllBytes(sealPath));
            return DoPdfStdSealByPfxAtKwFromBae64(sourcefile, pfxbase64, passWord, sealbase64, charString, devX, devY);
        }


        /**
         * Title: 在指定页盖章方法
         * Description: 在指定的页面上根据坐标点盖章.
         * @param sourcefile 原文件名 
         * @param cert 数字证书
         * @param imgpath  印章图片全路径
         * @param page   盖章的页码
         * @param x 标记基于PDF页面x坐标值
         * @param y 标记基于PDF页面y坐标值
         */
        public string SignWithCert(string sourcefile, X509Certificate2 cert, string imgpath, int page, float x, float y)
        {
            // The picture goes through transportPic before the argument check, so imgpath refers
            // to the returned path from here on.
            imgpath = UTCEnDe.transportPic(imgpath);
            // A missing argument returns null rather than an error string. Only page 0 is rejected
            // here; any other page number goes on to GetPageSizeWithRotation.
            if (cert == null || sourcefile == null || imgpath == null || page == 0)
            {
                return null;
            }
            // 记录错误信息
            string errorMsg = "200";
            // 原始文件（需要盖章的文件）
            string reSourceFile = sourcefile;
            // 临时生成的文件
            string destFile = Path.GetTempFileName();
            // 流对象
            FileStream fout = null;
            try
            {
                var parser = new X509CertificateParser();
                var chainPie = new X509Certificate[] { parser.ReadCertificate(cert.RawData) };

                fout = new FileStream(destFile, FileMode.Create);

                IExternalSignature pks = new X509Certificate2Signature(cert, "SHA-256");
                PdfReader reader = new PdfReader(reSourceFile);
                // '\0' keeps the source PDF version, and true opens the stamper in append mode, so
                // the signature is added as an incremental update and earlier signatures in the
                // file stay valid.
                PdfStamper stamper = PdfStamper.CreateSignature(reader, fout, '\0', null, true);
                PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                appearance.Reason = "";
                appearance.Location = "";
                appearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.DESCRIPTION;
                // 构造印章对象
                iTextSharp.text.Image sealImage = iTextSharp.text.Image.GetInstance(imgpath);
                Rectangle pagesize = reader.GetPageSizeWithRotation(page);
                float width = pagesize.Width;
                float height = pagesize.Height;

                // The placement rules match the keyword method. As an absolute example, x = 100
                // and y = 100 on an 800-high page with a seal 150 high give y = 550, and the
                // centring below then yields a lower-left corner of (25, 625).
                if (x < 1 && x != -1)
                {
                    x = width * x;
                    y = height * y;
                    y = height - y - sealImage.Height * sealScale;
                }
                else
                {
                    if (x == -1)
                    {
                        x = width - 300F;
                    }
                    if (y == -1)
                    {
                        y = 100F;
                    }
                    else
                    {
                        y = height - y - sealImage.Height * sealScale;
                    }
                }
                x = x - sealImage.Width * sealScale / 2;
                y = y + sealImage.Height * sealScale / 2;
                x = x + pagesize.Left;
                y = y + pagesize.Bottom;
                // The rectangle has the scaled seal size from that corner, sits on the requested
                // page, and uses a freshly generated field name.
                appearance.SetVisibleSignature(new Rectangle(x, y, x + sealImage.Width * sealScale, y + sealImage.Height * sealScale), page, appearance.GetNewSigName());
                appearance.SignatureGraphic = sealImage;
                appearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;
                // Creates an iText detached CMS signature with no CRL, OCSP or timestamp; 0 lets
                // iText estimate the size reserved for the signature.
                MakeSignature.SignDetached(appearance, pks, chainPie, null, null, null, 0, CryptoStandard.Cms);
                // Reached only when signing succeeded. On failure the temp file is deleted
                // instead, and ChangeFile is never called for the source.
                UTCEnDe.ChangeFile(destFile, reSourceFile);
            }
            catch (Exception e)
            {
                fout.Close();
                try
                {
                    File.Delete(destFile);
                }
                catch (Exception e1)
                {
                    // If deleting the temp file fails, that error is returned, and the key
                    // clearing below is skipped.
                    return e1.Message + "||" + e1.Source + "||" + e1.StackTrace;
                }
                // A signing error becomes the return value in the form message||source||stack
                // trace; on success the call returns "200".
                errorMsg = e.Message + "||" + e.Source + "||" + e.StackTrace;
            }
            // Runs after both success and a handled failure, clearing the key material held by the
            // certificate's RSA provider.
            RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)cert.PrivateKey;
            if (rsa != null)
            {
                Globals.logger.Error("rsa:" + rsa.ToString());
                rsa.Clear();
            }
            // 返回错误信息
            return errorMsg;
        }

        [Obsolete("应该没有使用场景，后续确认无用后可删除")]
        public string DoPdfStdSealByKeyAtPosBase_ECP20New(string sourcefile, string pinCode, string dnName,
          string sealBase64, int page, float x, float y)
        {
            Return rt = new Return();
            List<string> fileList = new List<string>();
            fileList.Add(sourcefile);
            string outputFile = string.Empty;

            try
            {
                if (!string.IsNullOrEmpty(outputFile))
                {
                    rt = new Return()
                    {
                        Code = "0",
                        Result = "Success"
                    };
                }
                else
                {
                    rt = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000015));
                }
            }
            catch (Exception e)
            {
                rt = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000000), e);
            }

            return JsonUtil.Serialize(rt);
        }

        /// <summary>
        /// The seven-parameter form forwards with an empty algorithm name.
        /// </summary>
        public string DoPdfStdSealByKeyAtPosBase(string sourcefile, string pinCode, string keyDn,
          string sealBase64, int page, float x, float y)
        {
            return DoPdfStdSealByKeyAtPosBase(sourcefile, pinCode, keyDn, sealBase64, page, x, y, "");
        }
        public string DoPdfStdSealByKeyAtPosBase(string sourcefile, string pinCode, string keyDn,
            string sealBase64, int page, float x, float y, string sigAlg)
        {
            Globals.logger.Error("进来盖章:DoPdfStdSealByKeyAtPosBase" + sourcefile);
            Return rt = new Return();

            // *****************通过keyDn获取数字证书
            X509Certificate2 cert = null;
            // Looks up the signing certificate on the key by algorithm and DN. Any result other
            // than "OK" is already an error string and is returned unchanged.
            string res = CertUtils.GetSignerCertUKey(sigAlg, keyDn, out cert);
            if ("OK" != res)
            {
                return res;
            }
            // Stored in a field, so later SM2 detection in DoPdfStdSealByKeyAnyWhere uses the
            // algorithm chosen here.
            sigCertAlg = sigAlg;

            return DoPdfStdSealByKeyAtPosBase(sourcefile, pinCode, cert, sealBase64, page, x, y);
        }
        public string DoPdfStdSealByKeyAtPosBase(string sourcefile, string pinCode, X509Certificate2 cert,
         string sealBase64, int page, float x, float y)
        {
            try
            {
                // Maps Code "0" to Result "success" before serializing. Exceptions from the
                // signing step, including those rethrown by DoPdfStdSealByKeyAtPosUni, become an
                // error string through HandleException.
                Return rt = DoPdfStdSealByKeyAtPosUni(sourcefile, pinCode, cert, sealBase64, page, x, y);
                if (rt.Code.Equals("0"))
                    rt.Result = "success";
                return JsonUtil.Serialize(rt);
            }
            catch (Exception e)
            {
                return HandleException(e);
            }
        }

        public string DoPdfStdSealByKeyAtPos(string sourcefile, string pinCode, int page, float x, float y)
        {
            // Id "11" picks the official seal picture from the key's seal store, while
            // DoPdfStdSignByKeyAtPos passes "12" for the personal signature picture.
            return DoPdfStdSealByKeyAtPosByPicID(sourcefile, pinCode, page, x, y, "11");
        }

        public string DoPdfStdSignByKeyAtPos(string sourcefile, string pinCode, int page, float x, float y)
        {
            return DoPdfStdSealByKeyAtPosByPicID(sourcefile, pinCode, page, x, y, "12");
        }

        #region 通过adapt服务进行盖章
        internal string DoPdfStdSealByKeyAtPosByPicID(string sourcefile, string pinCode, int page, float x, float y, string picID)
        {
            Return rt = new Return();

            #region 盖章时从印章库里取图片
            // 获取公章/或者个人章图片
            uas = new privedor.Service();
            // Reads the seal list from the key through the uas field. A Code other than "0" is
            // returned along with the service's Message.
            string getSealListReturn = uas.GetAllSealWithOutLouOut(pinCode);
            var returnList = JsonUtil.DeserializeDict<string>(getSealListReturn);
            string s = returnList.GetString("Code");
            string strSealBase64 = "";
            if (s.Equals("0"))
            {
                try
                {
                    foreach (var item in JsonUtil.Deserialize<List<Dictionary<string, string>>>(returnList["Result"].ToString()))
                    {
                        string strDID = item.GetString("id");

                        // Ids may come back with a trailing NUL character, so both forms match. If
                        // no id matches, strSealBase64 stays empty, and DoPdfStdSealByKeyAtPosUni
                        // rejects it with E0x05000001.
                        if (strDID.Equals(picID) || strDID.Equals(picID + "\0"))
                        {
                            strSealBase64 = item.GetString("value");
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    Globals.logger.Error(JsonConvert.SerializeObject(rt));
                    rt.Code = "0x03000000";
                    rt.Message = e.ToString();
                    rt.Message = e.Message;
                    return JsonUtil.Serialize(rt);
                }
            }
            else
            {
                Globals.logger.Error("从adapt里面获取signPicBae64报错了:" + getSealListReturn);
                rt.Code = s;
                rt.Message = returnList["Message"].ToString();
                return JsonUtil.Serialize(rt);
            }
            #endregion

            #region 获取数字证书
            X509Certificate2 cert = null;
            // An empty algorithm and DN leave the choice of certificate to GetSignerCertUKey.
            string res = CertUtils.GetSignerCertUKey("", "", out cert);
            if ("OK" != res)
            {
                return res;
            }
            #endregion

            // 进行盖章
            rt = DoPdfStdSealByKeyAtPosUni(sourcefile, pinCode, cert, strSealBase64, page, x, y);
            return JsonUtil.Serialize(rt);
        }
        /// <summary>
        /// This variant takes a caller-supplied certificate, always looks for picture id "11", and
        /// parses the seal list with JObject instead of the dictionary helper. An unmatched id is
        /// handled the same way as in DoPdfStdSealByKeyAtPosByPicID.
        /// </summary>
        public string DoPdfStdSealByKeyAtPos(string sourcefile, X509Certificate2 cert, string pinCode, int page, float x, float y)
        {
            Return rt = new Return();
            uas = new privedor.Service();

            #region 检查数字证书
            try
            {
                if (cert == null)
                {
                    rt = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000003));
                    Globals.logger.Error(JsonConvert.SerializeObject(rt));
                    return JsonConvert.SerializeObject(rt);
                }
                Globals.logger.Info("证书获取成功：" + cert.ToString());
            }
            catch (Exception e)
            {
                rt.Code = "0x03000000";
                rt.Message = e.ToString();
                rt.Result = null;
                Globals.logger.Error(JsonConvert.SerializeObject(rt));
                rt.Message = e.Message;
                return JsonUtil.Serialize(rt);
            }
            #endregion

            #region 盖章时从印章库里取公章图片
            string getSealListReturn = uas.GetAllSealWithOutLouOut(pinCode);
            JObject returnObj = (JObject)JsonConvert.DeserializeObject(getSealListReturn);
            string s = returnObj["Code"].ToString();
            string strSealBase64 = "";
            if (s.Equals("0"))
            {
                try
                {
                    JArray sealArray = (JArray)JsonConvert.DeserializeObject(returnObj["Result"].ToString());
                    foreach (JToken item in sealArray.Children())
                    {
                        string strDID = item.SelectToken("id").ToString();
                        if (strDID.Equals("11") || strDID.Equals("11\0"))
                        {
                            strSealBase64 = item.SelectToken("value").ToString();
                            break;
                        }
                    }
                }
                catch (Exception e)
                {
                    rt.Code = "0x03000000";
                    rt.Message = e.ToString();
                    Globals.logger.Error(JsonConvert.SerializeObject(rt));
                    return JsonUtil.Serialize(rt);
                }
            }
            else
            {
                Globals.logger.Error("从adapt里面获取signPicBae64报错了:" + getSealListReturn);
                rt.Code = s;
                rt.Message = returnObj["Message"].ToString();
                return JsonUtil.Serialize(rt);
            }
            #endregion

            // 进行盖章
            rt = DoPdfStdSealByKeyAtPosUni(sourcefile, pinCode, cert, strSealBase64, page, x, y);
            return JsonUtil.Serialize(rt);
        }
        /// <summary>
        /// Shared signing core for the key-based entry points. It validates input, writes the seal
        /// picture to a temp file, logs in to the key if no session is open, signs into a temp
        /// file, hands it to ChangeFile over the source and returns RtOK with the path. Errors
        /// during signing are rethrown after the finally block runs.
        /// </summary>
        internal Return DoPdfStdSealByKeyAtPosUni(string sourcefile, string pinCode, X509Certificate2 cert, string sealBase64, int page, float x, float y)
        {
            Return rt = new Return();
            try
            {
                // Logging has its own try because cert.Subject would throw on a null cert before
                // the argument check below.
                string strlog = string.Format("文件路径:{0}:sealBase64:{1},坐标:{2},{3},{4},Dn:{5},是否有私钥:{6}",
                    sourcefile, sealBase64, page, x, y, cert.Subject, cert.HasPrivateKey);
                Globals.logger.Info(strlog);
            }
            catch { }
            #region 参数检查

            // Null and empty strings are both rejected. The PIN is required even when a key
            // session is already open.
            if (sourcefile == null || pinCode == null || cert == null || sealBase64 == null || page <= 0 ||
                sourcefile.Equals("") || pinCode.Equals("") || sealBase64.Equals(""))
            {
                return UReturn.ErrResult(CODECLA.E0x05000001);
            }
            // The extension test is case-insensitive and only checks that the name ends in "pdf",
            // so a dot is not required.
            if (!sourcefile.ToLower().EndsWith("pdf"))
            {
                return UReturn.ErrResult(CODECLA.E0x05000007);
            }
            #endregion

            #region 印章文件文件处理
            string tempfile = Path.GetTempFileName();
            try
            {
                // URL form decoding turns '+' into spaces, so spaces and '@' are mapped back to
                // '+' before decoding. Conversion errors are swallowed here, leaving tempfile for
                // Image.GetInstance to read below.
                sealBase64 = sealBase64.Replace(" ", "+").Replace("@", "+");
                UTCEnDe.Base64StringToImage(sealBase64, tempfile);
                if (bTransportPic)
                    tempfile = UTCEnDe.transportPic(tempfile);
            }
            catch (Exception) { }
            #endregion
            #region 认证登录
            // Logs in only when UtcEUkey reports no open session. A failed login returns its
            // Return converted by UReturn.ErrResult.
            if (!UtcEUkey.OnLoged)
            {
                var ret = Pridevio.Cores.UTCKey.LoginKey(pinCode);
                if (ret.Code != "0")
                {
                    return UReturn.ErrResult(ret);
                }
            }
            #endregion
            #region 具体签章
            string sourceFile = sourcefile;
            string destFile = Path.GetTempFileName();
            PdfReader reader = null;
            FileStream fout = null;
            PdfStamper stamper = null;
            try
            {
                // SM2 detection here passes null for the algorithm rather than the sigCertAlg
                // field.
                bool isSM2 = CertUtils.AreSM2Cert(cert, null);
                var parser = new X509CertificateParser();
                var chainPie = new X509Certificate[] { parser.ReadCertificate(cert.RawData) };

                fout = new FileStream(destFile, FileMode.Create);
                reader = new PdfReader(sourceFile);
                // Uses the same append-mode stamper setup as SignWithCert, so the signature is
                // added as an incremental update.
                stamper = PdfStamper.CreateSignature(reader, fout, '\0', null, true);
                PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                appearance.Reason = "";
                appearance.Location = "";
                appearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.DESCRIPTION;
                // 构造印章对象
                iTextSharp.text.Image sealImage = iTextSharp.text.Image.GetInstance(tempfile);
                Rectangle pagesize = reader.GetPageSizeWithRotation(page);
                // The position goes through SetPageRectangle with true for top-left measurement,
                // the same flag DoPdfStdSealByKeyAnyWhere receives as leftop.
                appearance.SetVisibleSignature(SetPageRectangle(x, y, pagesize, sealImage, true), page, appearance.GetNewSigName());
                appearance.SignatureGraphic = sealImage;
                appearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;
                if (isSM2)
                {
                    // The SM2 routine receives the PIN and the subject name instead of an
                    // IExternalSignature. The other branch signs through the certificate's private
                    // key with SHA-256.
                    UTCMakeSignature.SignDetachedSM2(appearance, pinCode,
                        cert.SubjectName.Name, chainPie, null, null, null,
                               0, CryptoStandard.Cms);
                }
                else
                {
                    IExternalSignature pks = new X509Certificate2Signature(cert, DigestAlgorithms.Sha256);
                    MakeSignature.SignDetached(appearance, pks, chainPie, null, null, null, 0, CryptoStandard.Cms);
                }

                // ChangeFile runs before the finally block deletes destFile, so the temp output is
                // removed on every path once the stream was opened.
                UTCEnDe.ChangeFile(destFile, sourceFile);
                return UReturn.RtOK(sourcefile);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Logs out of the key slot and releases the uas library on every exit, whether
                // signing succeeded or failed.
                privedor.Service.LogOutFromSlot();
                if (uas != null)
                    uas.DisposeLibrary();
                if (stamper != null)
                    stamper.Dispose();
                if (fout != null)
                {
                    fout.Dispose();
                    File.Delete(destFile);
                }
                if (reader != null)
                    reader.Dispose();
            }
            #endregion
        }
        #endregion
    }
}
