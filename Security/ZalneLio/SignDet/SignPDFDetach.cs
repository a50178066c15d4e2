/*
 * Signs a PDF in two phases around a signer that works elsewhere. GetPdfStdDigestByPosition and
 * GetPdfStdDigestByKw place a seal image, reserve an 8192-byte hole for a detached PKCS#7
 * signature, and save four temp files: the setup lines, the source PDF, the range data and the
 * appearance's bout bytes. They return the four file names joined by '|', then '||', then a Base64
 * SHA-1 digest taken from the range stream. The caller signs that digest and passes the same
 * names, '||' and the Base64 signature to SignStdSignature. SignStdSignature uses the stored mode
 * to call SealStdPdfReturnByteByPosition or SealStdPdfReturnByteKW, which write the signed PDF,
 * and it then deletes the four temp files. Seal placement in all four builders uses the static
 * sealScale, so both phases compute the same rectangles.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;

using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;

using ZalneLio.Utils;
using Pridevio.Utils;
using UTCEnDe = TorbeRio.PRIDEVIOEnDe;
using Globals = Pridevio.Entities.Globals;

namespace ZalneLio.SignDet
{
    /// <summary>
    /// Exposes only static members plus a static digest callback; the one-argument constructor
    /// writes that shared field and the parameterless one touches nothing.
    /// </summary>
    public class SignPDFDetach
    {
        /// <summary>
        /// 会把图片转化为BASE64，用于保存信息，如果图片特别大的时候，处理会比较慢。
        /// </summary>
        public static Dictionary<int, Object> SignStdSignature(String signatureString, String destPath)
        {
            // Second phase of signing, returning a dictionary with exactly one entry whose key is
            // the status. Key 0 carries the written destination path. Negative keys carry a
            // message: -1 bad or unresolvable names, -2 no signature part, -3/-4 empty source or
            // bout bytes, -5 no image, -6/-7 negative coordinates, -9 negative page, -10 failure
            // while building the PDF, -8 any other exception.
            Dictionary<int, Object> dict = new Dictionary<int, Object>();
            FileStream fs = null;
            StreamReader reader = null;
            // These stay empty until all four names resolve, so the finally block only ever hands
            // DeleteFile empty strings or paths resolved inside the temp directory.
            String tempinfo = string.Empty;
            String srcpaht = string.Empty;
            String bouthPath = string.Empty;
            String rangespath = string.Empty;
            try
            {
                // The payload must hold the '||' separator between the file-name list and the
                // Base64 signature; null, empty or separator-less input yields -1 before any file
                // is opened.
                if (string.IsNullOrEmpty(signatureString) || !signatureString.Contains("||"))
                {
                    Globals.logger.Error("signatureString：" + signatureString);
                    dict.Add(-1, "参数不正确");
                    return dict;
                }

                // Part 0 is the '|'-joined file list from the digest phase and part 1 is the
                // Base64 signature; a split that leaves a single part yields -2.
                String[] arrySplic = UTCEnDe.split(signatureString, "||", false);
                if (arrySplic.Length <= 1)
                {
                    Globals.logger.Error("signatureString：" + signatureString);
                    dict.Add(-2, "参数不完整");
                    return dict;
                }
                String signpath = arrySplic[0];
                String signsealStr = arrySplic[1];
                string tmppath = Path.GetTempPath();
                // Expects four names in the order info, source PDF, range data, bout; fewer parts
                // make the indexing below throw, which the outer catch reports as -8.
                String[] finame = signpath.Split('|');

                // Each name is resolved inside the system temp directory; an empty name, or one
                // that climbs out of it such as "..\x", yields -1 and no file is read or deleted.
                String infoFile = ResolveTempFile(tmppath, finame[0]);
                String srcFile = ResolveTempFile(tmppath, finame[1]);
                String rangesFile = ResolveTempFile(tmppath, finame[2]);
                String boutFile = ResolveTempFile(tmppath, finame[3]);
                if (infoFile == null || srcFile == null || rangesFile == null || boutFile == null)
                {
                    Globals.logger.Error("signatureString：" + signatureString);
                    dict.Add(-1, "参数不正确");
                    return dict;
                }

                tempinfo = infoFile;
                srcpaht = srcFile;
                rangespath = rangesFile;
                bouthPath = boutFile;

                #region 文件读入

                fs = new FileStream(tempinfo, FileMode.Open);
                reader = new StreamReader(fs);
                String ln = "";
                int temps = 0;
                String mode = string.Empty;
                float devX = 0;
                float devY = 0;
                byte[] signimage = null;
                int pageNo = 1;
                String reasons = string.Empty;
                string locations = string.Empty;
                string sigvas = string.Empty;//原文
                float kwX = -1;
                float kwY = -1;
                string listpositions = string.Empty;

                while ((ln = reader.ReadLine()) != null)
                {
                    temps = temps + 1;
                    if (temps == 1)
                    {
                        mode = ln;
                    }

                    // In keyword mode devX, devY and pageNo keep their defaults of 0, 0 and 1, so
                    // the range checks below only constrain position mode.
                    if (mode == "GetPdfStdDigest")
                    {
                        if (temps == 2)
                        {
                            devX = Convert.ToSingle(ln);
                        }
                        if (temps == 3)
                        {
                            devY = Convert.ToSingle(ln);
                        }
                        if (temps == 4)
                        {
                            signimage = Convert.FromBase64String(ln);
                        }
                        if (temps == 5)
                        {
                            pageNo = Convert.ToInt32(ln);
                        }
                        if (temps == 6)
                        {
                            reasons = ln;
                        }
                        if (temps == 7)
                        {
                            locations = ln;
                        }
                    }
                    else if (mode == "GetPdfStdDigestByKw")
                    {
                        if (temps == 3)
                        {
                            kwX = Convert.ToSingle(ln);
                        }
                        if (temps == 4)
                        {
                            kwY = Convert.ToSingle(ln);
                        }
                        if (temps == 5)
                        {
                            signimage = Convert.FromBase64String(ln);
                        }
                        if (temps == 6)
                        {
                            reasons = ln;
                        }
                        if (temps == 7)
                        {
                            locations = ln;
                        }
                        if (temps == 8)
                        {
                            listpositions = ln;
                        }
                    }
                }
                // Closed here on success; on an exception the outer catch closes them, because the
                // finally block only deletes files.
                reader.Close();
                fs.Close();
                // The three data files are read whole into memory; the range bytes become a
                // MemoryStream that the builder hands to SetRangeStream, and a null result there
                // makes the MemoryStream constructor throw, reported as -8.
                byte[] srcpdf = UTCEnDe.readfile(srcpaht);
                byte[] boutbytes = UTCEnDe.readfile(bouthPath);
                Stream rangestream = new MemoryStream(UTCEnDe.readfile(rangespath));

                // An empty read of the source or bout file stops with -3 or -4 before any output
                // file is created.
                if (srcpdf == null)
                {
                    dict.Add(-3, "源文件转换后发现是空，无法继续操作");
                    return dict;
                }
                if (boutbytes == null)
                {
                    dict.Add(-4, "bout文件转换后发现是空，无法继续操作");
                    return dict;
                }
                if (signimage == null)
                {
                    dict.Add(-5, "图片为空，无法继续操作");
                    return dict;
                }
                // -1 is let through because the builders read it as the default position (x =
                // width - 300, y = 100); any other negative is rejected, so -1 passes while -0.5
                // yields -6.
                if (devX < 0 && devX != -1)
                {
                    dict.Add(-6, "X坐标不允许小于0");
                    return dict;
                }
                if (devY < 0 && devY != -1)
                {
                    dict.Add(-7, "Y坐标不允许小于0");
                    return dict;
                }
                // Page 0 passes this check; whether the page exists is decided by the page lookup
                // in the builder, and a failure there surfaces as -10.
                if (pageNo < 0)
                {
                    dict.Add(-9, "页码不允许小于0");
                    return dict;
                }
                #endregion

                #region 合成流程
                String destfilename = string.Empty;
                try
                {
                    // Both builders rebuild the seal layout from the original PDF with the image,
                    // reason and location stored in the info file, and then inject the signature
                    // into the reserved hole.
                    if (mode == "GetPdfStdDigest")
                    {
                        destfilename = SealStdPdfReturnByteByPosition(destPath, srcpdf, boutbytes, rangestream, signsealStr, signimage, pageNo, devX, devY, reasons, locations);
                    }
                    else if (mode == "GetPdfStdDigestByKw")
                    {
                        // Rebuilds the per-occurrence [x, y, page] triples that
                        // GetPdfStdDigestByKw serialized into the info file.
                        List<float[]> positions = SignPdfUtils.ConvertToListFloat(listpositions);
                        destfilename = SealStdPdfReturnByteKW(destPath, srcpdf, boutbytes, rangestream, signsealStr, "", signimage, reasons, locations, kwX, kwY, positions);
                    }
                    dict.Add(0, destfilename);
                    return dict;
                }
                catch (Exception e)
                {
                    // Composition failures are kept apart from parse failures: they are logged and
                    // returned as -10 with the exception message.
                    Globals.logger.Error("合成文件失败：" + e);
                    dict.Add(-10, e.Message);
                    return dict;
                }
                #endregion
            }
            catch (Exception e)
            {
                // Any earlier exception, such as a bad number, a missing file or too few names,
                // lands here; reader and fs may still be null, so each close is guarded on its
                // own.
                Globals.logger.Error(e);
                try
                {
                    reader.Close();
                }
                catch { }
                try
                {
                    fs.Close();
                }
                catch { }
                dict.Add(-8, e.Message);
                return dict;
            }
            finally
            {
                // Runs on every exit, success included, and asks DeleteFile to remove all four
                // temp files; each call is guarded so one failure does not skip the others.
                try
                {
                    SignPdfUtils.DeleteFile(tempinfo);
                }
                catch { }
                try
                {
                    SignPdfUtils.DeleteFile(srcpaht);
                }
                catch { }
                try
                {
                    SignPdfUtils.DeleteFile(rangespath);
                }
                catch { }
                try
                {
                    SignPdfUtils.DeleteFile(bouthPath);
                }
                catch { }
            }
        }

        /// <summary>
        /// Writes the signed PDF to destPath with one visible seal per listPos entry, each entry
        /// being [x, y, page], and with every entry scaled against page 1's size. The Base64 PKCS#7
        /// signature goes into the reserved Contents hole, and the range stream and bout bytes come
        /// from the digest phase's files. Returns destPath when the output exists and is non-empty,
        /// otherwise throws; every exception is logged and rethrown.
        /// </summary>
        internal static String SealStdPdfReturnByteKW(String destPath, byte[] srcPdf, byte[] boutBytes, Stream outStream, string signatureStr, string sigva, byte[] imagestream, string strReason, string strLocation, float devX, float devY, List<float[]> listPos)
        {
            Stream os = null;
            PdfReader reader = null;
            PdfStamper stamper = null;
            Image image = null;
            float x = 0;
            float y = 0;
            List<Rectangle> listRects = new List<Rectangle>();
            List<int> listPages = new List<int>();
            try
            {

                // Decoded first, so a malformed Base64 signature fails before the destination file
                // is created.
                byte[] signature = Convert.FromBase64String(signatureStr);
                reader = new PdfReader(srcPdf);
                // FileMode.Create truncates any existing file at destPath.
                os = new FileStream(destPath, FileMode.Create);
                UTCPdfSignatureAppearance outappearance = null;
                // Settings below go through the static AdobeSeal.utcappearance; the position
                // builder uses the out parameter instead.
                stamper = new AdobeSeal().CreateSignatureKW(reader, os, '\0', null, true,out outappearance);
                AdobeSeal.utcappearance.Location = strLocation;
                AdobeSeal.utcappearance.Reason = strReason;
                AdobeSeal.utcappearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;
                try
                {
                    // Image.GetInstance detects the format from the bytes; a failure is logged and
                    // rethrown so the outer catch can close what was opened.
                    image = Image.GetInstance(imagestream);
                }
                catch (Exception e)
                {
                    Globals.logger.Error(e);
                    throw e;
                }

                Rectangle rect = null;
                try
                {
                    rect = reader.GetPageSizeWithRotation(1);
                }
                catch (Exception e)
                {
                    Globals.logger.Error(e);
                    throw e;
                }
                float width = rect.Width;
                float height = rect.Height;
                foreach (var pos in listPos)
                {
                    x = pos[0];
                    y = pos[1];
                    // An x below 1, other than the -1 sentinel, means page fractions measured from
                    // the top-left. For a 600x800 page, a 200x100 image and sealScale 0.75, x =
                    // 0.5 and y = 0.2 give x = 300 and y = 800 - 160 - 75 = 565. Any other
                    // negative x also takes this branch.
                    if (x < 1f && x != -1f)//按比例
                    {
                        x = width * x;
                        y = height * y;
                        y = height - y - image.Height * sealScale;
                    }
                    else
                    {
                        // Otherwise x and y are points from the top-left. -1 picks x = width - 300
                        // or y = 100 from the bottom, and any other y is flipped into bottom-up
                        // PDF space by subtracting it and the scaled image height from the page
                        // height.
                        if (x == -1f)
                        {
                            x = width - 300f;
                        }
                        if (y == -1f)
                        {
                            y = 100f;
                        }
                        else
                        {
                            y = height - y - image.Height * sealScale;
                        }
                    }
                    // Moves left by half the scaled width and up by half the scaled height, then
                    // adds the page box origin; the example gives x = 225 and y = 602.5, so the
                    // seal spans 225,602.5 to 375,677.5.
                    x -= image.Width * sealScale / 2f;
                    y += image.Height * sealScale / 2f;
                    x += rect.Left;
                    y += rect.Bottom;
                    // The page travels as a float in the triple and is converted for each seal;
                    // listRects and listPages stay index-aligned for SetVisibleSignatureKW.
                    int pageNo = Convert.ToInt32(pos[2]);
                    listRects.Add(new Rectangle(x, y, x + image.Width * sealScale, y + image.Height * sealScale));
                    listPages.Add(pageNo);
                }
                AdobeSeal.utcappearance.SetVisibleSignatureKW(listRects, listPages, AdobeSeal.utcappearance.GetNewSigName());

                AdobeSeal.utcappearance.SignatureGraphic = image;
                // Declares an adbe.pkcs7.detached signature, so Contents will hold a CMS blob
                // computed over the byte ranges.
                PdfSignature dic = new PdfSignature(PdfName.AdobePpklite, PdfName.AdbePkcs7Detached);
                DateTime signtime = AdobeSeal.utcappearance.SignDate;
                string signName = AdobeSeal.utcappearance.Contact;
                dic.Reason = AdobeSeal.utcappearance.Reason;
                dic.Location = AdobeSeal.utcappearance.Location;
                dic.Contact = AdobeSeal.utcappearance.Contact;
                dic.Date = new PdfDate(signtime);
                AdobeSeal.utcappearance.CryptoDictionary = dic;

                // Reserves 8192 bytes for the signature, which as hex take 16384 characters plus
                // two angle brackets, so Contents gets 8192 * 2 + 2 = 16386. This must equal the
                // value in the digest methods, because the stored range and bout data were
                // produced with that reservation.
                int contentEstimated = 8192;
                Dictionary<PdfName, int> exc = new Dictionary<PdfName, int>();
                exc[PdfName.Contents] = contentEstimated * 2 + 2;
                AdobeSeal.utcappearance.PreCloseKW(exc);
                // Feeds back the range data and bout bytes that the digest phase saved to temp
                // files.
                AdobeSeal.utcappearance.SetRangeStream(outStream);
                AdobeSeal.utcappearance.bout = boutBytes;
                // The signature is copied into a zero-filled 8192-byte buffer so the hex string
                // exactly fills the hole; a signature longer than 8192 bytes makes Array.Copy
                // throw an ArgumentException.
                byte[] paddedSig = new byte[contentEstimated];
                System.Array.Copy(signature, 0, paddedSig, 0, signature.Length);
                PdfDictionary dic2 = new PdfDictionary();
                dic2.Put(PdfName.Contents, new PdfString(paddedSig).SetHexWriting(true));
                AdobeSeal.utcappearance.Close(dic2);
                // A missing or zero-length output becomes an exception, so a returned path always
                // pointed at a non-empty file when it was checked.
                FileInfo fi = new FileInfo(destPath);
                if (fi.Exists && fi.Length > 0)
                {
                    return destPath;
                }
                else
                {
                    throw new Exception("目标文件不存在或者文件为空，请检查");
                }
            }
            catch (Exception e)
            {
                // stamper, os and reader may still be null depending on where the failure
                // happened, so each close is attempted separately; the finally block then repeats
                // the same closes, and their failures are only logged.
                try
                {
                    stamper.Close();
                }
                catch
                {
                    Globals.logger.Error("stamper关闭失败");
                }
                try
                {
                    os.Close();
                }
                catch
                {
                    Globals.logger.Error("os关闭失败");
                }
                try
                {
                    reader.Close();
                }
                catch
                {
                    Globals.logger.Error("reader关闭失败");
                }
                Globals.logger.Error(e);
                throw e;
            }
            finally
            {
                try
                {
                    stamper.Close();
                }
                catch
                {
                    Globals.logger.Error("stamper关闭失败");
                }
                try
                {
                    os.Close();
                }
                catch
                {
                    Globals.logger.Error("os关闭失败");
                }
                try
                {
                    reader.Close();
                }
                catch
                {
                    Globals.logger.Error("reader关闭失败");
                }
            }
        }

        /// <summary>
        /// Writes the signed PDF with one visible seal on pageNo at (x, y), read the same way as in
        /// GetPdfStdDigestByPosition, with CertificationLevel 0 as that method sets. Otherwise it
        /// follows the keyword builder's reservation, range-stream and bout replay, and returns
        /// filePath when the output exists and is non-empty.
        /// </summary>
        internal static String SealStdPdfReturnByteByPosition(String destPath, byte[] srcPdf, byte[] boutBytes, Stream outStream, string signatureStr, byte[] imagestream, int pageNo, float x, float y, string strReason, string strLocation)
        {
            PdfReader reader = null;
            PdfStamper stamper = null;
            Stream os = null;
            Image image = null;
            try
            {
                byte[] signature = Convert.FromBase64String(signatureStr);
                string filePath = destPath;
                reader = new PdfReader(srcPdf);
                os = new FileStream(filePath, FileMode.Create);
                stamper = new AdobeSeal().CreateSignatureKW(reader, os, '\0', null, true, out UTCPdfSignatureAppearance appearance);
                appearance.Location = strLocation;
                appearance.Reason = strReason;
                appearance.CertificationLevel = 0;
                appearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;
                try
                {
                    image = Image.GetInstance(imagestream);
                }
                catch (Exception e)
                {
                    Globals.logger.Error(e);
                    throw e;
                }

                Rectangle rect = null;
                try
                {
                    // The page size is taken with rotation applied, so on a rotated page width and
                    // height are swapped before the placement maths.
                    rect = reader.GetPageSizeWithRotation(pageNo);
                }
                catch (Exception e)
                {
                    Globals.logger.Error(e);
                    throw e;
                }
                float width = rect.Width;
                float height = rect.Height;
                // Uses the same placement rules as the keyword builder. For example, x = 50 and y
                // = 100 on a 600x800 page with a 200x100 image give y = 800 - 100 - 75 = 625, then
                // x = -25 and y = 662.5 before the page origin is added.
                if (x < 1f && x != -1f)//按比例
                {
                    x = width * x;
                    y = height * y;
                    y = height - y - image.Height * sealScale;
                }
                else
                {
                    if (x == -1f)
                    {
                        x = width - 300f;
                    }
                    if (y == -1f)
                    {
                        y = 100f;
                    }
                    else
                    {
                        y = height - y - image.Height * sealScale;
                    }
                }
                x -= image.Width * sealScale / 2f;
                y += image.Height * sealScale / 2f;
                x += rect.Left;
                y += rect.Bottom;

                /**设置图章位置**/
                appearance.SetVisibleSignature(new Rectangle(x, y, x + image.Width * sealScale, y + image.Height * sealScale), pageNo, appearance.GetNewSigName());

                appearance.SignatureGraphic = image;
                PdfSignature dic = new PdfSignature(PdfName.AdobePpklite, PdfName.AdbePkcs7Detached);
                DateTime signtime = appearance.SignDate;
                string signName = appearance.Contact;
                dic.Reason = appearance.Reason;
                dic.Location = appearance.Location;
                dic.Contact = appearance.Contact;
                dic.Date = new PdfDate(signtime);
                appearance.CryptoDictionary = dic;

                // Must equal the 8192 in GetPdfStdDigestByPosition; the 16386 reservation is
                // derived as in the keyword builder.
                int contentEstimated = 8192;
                Dictionary<PdfName, int> exc = new Dictionary<PdfName, int>();
                exc[PdfName.Contents] = contentEstimated * 2 + 2;
                appearance.PreCloseKW(exc);
                appearance.SetRangeStream(outStream);
                appearance.bout = boutBytes;
                // Zero padding fills the hole exactly; a longer signature throws from Array.Copy
                // and reaches SignStdSignature as -10.
                byte[] paddedSig = new byte[contentEstimated];
                System.Array.Copy(signature, 0, paddedSig, 0, signature.Length);
                PdfDictionary dic2 = new PdfDictionary();
                dic2.Put(PdfName.Contents, new PdfString(paddedSig).SetHexWriting(true));
                appearance.Close(dic2);
                FileInfo fi = new FileInfo(filePath);
                if (fi.Exists && fi.Length > 0)
                {
                    return filePath;
                }
                else
                {
                    throw new Exception("目标文件不存在或者文件为空，请检查");
                }
            }
            catch (Exception e)
            {
                try
                {
                    stamper.Close();
                }
                catch
                {
                    Globals.logger.Error("stamper关闭失败");
                }
                try
                {
                    os.Close();
                }
                catch
                {
                    Globals.logger.Error("os关闭失败");
                }
                try
                {
                    reader.Close();
                }
                catch
                {
                    Globals.logger.Error("reader关闭失败");
                }
                Globals.logger.Error(e);
                throw e;
            }
            finally
            {
                try
                {
                    stamper.Close();
                }
                catch
                {
                    Globals.logger.Error("stamper关闭失败");
                }
                try
                {
                    os.Close();
                }
                catch
                {
                    Globals.logger.Error("os关闭失败");
                }
                try
                {
                    reader.Close();
                }
                catch
                {
                    Globals.logger.Error("reader关闭失败");
                }
            }
        }

        /// <summary>
        /// 关键字定位获取摘要信息
        /// </summary>
        /// <param name="pdfstream">pdf文件</param>
        /// <param name="imagestream">印章图片</param>
        /// <param name="keyword">关键字</param>
        /// <param name="devX">x偏移量</param>
        /// <param name="devY">y偏移量</param>
        /// <param name="strReason">签署原因</param>
        /// <param name="strLocation">签署地点</param>
        /// <returns>全部string内容</returns>
        public static String GetPdfStdDigestByKw(byte[] pdfstream, byte[] imagestream, string keyword, float devX = 0, float devY = 0, string strReason = "", string strLocation = "")
        {
            // First phase for keyword placement: puts a seal at each position GetPDFPositions
            // returns for keyword. Returns "info|src|range|bout||digest" on success, or a code
            // string: -1 temp files not written, -2 range data not saved, -3 bout not saved, -4
            // file names not obtained, -5 position lookup or any other failure.
            string tempfile = string.Empty;
            string srcfile = string.Empty;
            string rangefile = string.Empty;
            string boutfile = string.Empty;
            string tempsrcfile = string.Empty;

            string returnpath = string.Empty;
            string imagebase64 = string.Empty;
            string AlGName = "SHA1";
            string sigdigest = string.Empty;

            List<float[]> listPostion = new List<float[]>();
            List<Rectangle> listRects = new List<Rectangle>();
            List<int> listPages = new List<int>();

            // The image is decrypted from its Base64 form only when IFIMAGEDECRYPT equals 1, and
            // the static field is declared as 0.
            if (IFIMAGEDECRYPT == 1)
            {
                new UTCEnDe();
                imagestream = Convert.FromBase64String(UTCEnDe.RSADecrypt(Convert.ToBase64String(imagestream), PriveDor.Properties.Resources.test, "<password>", false));
            }
            #region 获取PDF页码和坐标

            int pageNo = -1;
            float llx = 0;
            float lly = 0;
            try
            {
                // Only listPostion is used afterwards; llx and lly are overwritten per entry
                // inside the placement loop.
                SignPdfUtils.GetPDFPositions(pdfstream, keyword, devX, devY, out llx, out lly, out pageNo, out listPostion);
            }
            catch (Exception e)
            {
                Globals.logger.Error(e);
                return "-5";
            }
            #endregion
            #region 文件写入

            try
            {
                // Five temp files are created: four are left for SignStdSignature, while
                // tempsrcfile only receives this run's prepared PDF and is deleted in the finally
                // block.
                tempfile = UTCFn.GetTempFileName("", ".utcling");
                srcfile = UTCFn.GetTempFileName("", ".utcsrc");
                rangefile = UTCFn.GetTempFileName("", ".utcrang");
                boutfile = UTCFn.GetTempFileName("", ".utcout");
                tempsrcfile = UTCFn.GetTempFileName("", ".utcsrctmp");
                // 印章（处于安全考虑，请及时删除此文件）
                SignPdfUtils.WriteUTCInfo(tempfile, "GetPdfStdDigestByKw\r\n" + keyword + "\r\n" + devX + "\r\n" + devY);
                // PDF文件（处于安全考虑，请及时删除此文件）
                SignPdfUtils.WriteStreamTofile(pdfstream, srcfile);
            }
            catch (Exception e)
            {
                Globals.logger.Error(e);
                return "-1";
            }
            #endregion
            AdobeSeal zalnelio = null;
            PdfReader reader = null;
            FileStream os = null;
            UTCPdfSignatureAppearance outappearance = null;
            try
            {
                zalnelio = new AdobeSeal();
                reader = new PdfReader(pdfstream);
                // The prepared PDF goes to the throwaway file; the second phase needs only the
                // range data and bout bytes captured below.
                os = new FileStream(tempsrcfile, FileMode.Create);
                zalnelio.CreateSignatureKW(reader, os, '\0', null, true,out outappearance);
                AdobeSeal.utcappearance.Location = strLocation;
                AdobeSeal.utcappearance.Reason = strReason;
                var appearance = AdobeSeal.utcappearance;

                /**创建图片域**/
                Image image = Image.GetInstance(imagestream);

                appearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;

                /**创建坐标**/
                Rectangle rect = reader.GetPageSizeWithRotation(1);
                // Every position is scaled against page 1's size, exactly as
                // SealStdPdfReturnByteKW does, so both phases compute identical rectangles from
                // the same triples.
                float width = rect.Width;
                float height = rect.Height;
                foreach (var pos in listPostion)
                {
                    llx = pos[0];
                    lly = pos[1];
                    if (llx < 1f && llx != -1f)//按比例
                    {
                        llx = width * llx;
                        lly = height * lly;
                        lly = height - lly - image.Height * sealScale;
                    }
                    else
                    {
                        if (llx == -1f)
                        {
                            llx = width - 300f;
                        }
                        if (lly == -1f)
                        {
                            lly = 100f;
                        }
                        else
                        {
                            lly = height - lly - image.Height * sealScale;
                        }
                    }
                    llx -= image.Width * sealScale / 2f;
                    lly += image.Height * sealScale / 2f;
                    llx += rect.Left;
                    lly += rect.Bottom;
                    int pageNo2 = Convert.ToInt32(pos[2]);
                    listRects.Add(new Rectangle(llx, lly, llx + image.Width * sealScale, lly + image.Height * sealScale));
                    listPages.Add(pageNo2);
                }

                appearance.SetVisibleSignatureKW(listRects, listPages, appearance.GetNewSigName());
                appearance.SignatureGraphic = image;
                PdfSignature dic = new PdfSignature(PdfName.AdobePpklite, PdfName.AdbePkcs7Detached);
                DateTime signtime = appearance.SignDate;
                string signName = appearance.Contact;
                dic.Reason = appearance.Reason;
                dic.Location = appearance.Location;
                dic.Contact = appearance.Contact;
                dic.Date = new PdfDate(signtime);
                appearance.CryptoDictionary = dic;
                // Reserves the same 8192-byte Contents hole that SealStdPdfReturnByteKW fills; the
                // two values must change together.
                int contentEstimated = 8192;
                Dictionary<PdfName, int> exc = new Dictionary<PdfName, int>();
                exc[PdfName.Contents] = contentEstimated * 2 + 2;
                appearance.PreCloseKW(exc);
                /**获取原文**/
                IDigest messageDigest = DigestUtilities.GetDigest(AlGName);
                // The range stream covers the document bytes outside the Contents hole. It is
                // saved to rangefile and digested with SHA-1, and the external signer must sign
                // that Base64 digest.
                Stream data = appearance.GetRangeStream();
                try
                {
                    SignPdfUtils.WriteStreamTofile(SignPdfUtils.StreamToBytes(data), rangefile);
                }
                catch (Exception e)
                {
                    Globals.logger.Error("保存rangesPath：" + e);
                    return "-2";
                }
                sigdigest = Convert.ToBase64String(DigestAlgorithms.Digest(data, AlGName));

                try
                {
                    // bout is saved for SignStdSignature, which reads it back and assigns it to
                    // the appearance before closing.
                    SignPdfUtils.WriteStreamTofile(AdobeSeal.utcappearance.bout, boutfile);
                }
                catch (Exception e)
                {
                    Globals.logger.Error("保存BOUT：" + e);
                    return "-3";
                }
                imagebase64 = Convert.ToBase64String(imagestream);
                string postions = Pridevio.Utils.JsonUtil.Serialize(SignPdfUtils.ConvertToListStr(listPostion));
                SignPdfUtils.WriteUTCInfo(tempfile, "\r\n" + imagebase64 + "\r\n" + strReason + "\r\n" + strLocation + "\r\n" + postions);

                string jstemp = string.Empty;
                string jssrc = string.Empty;
                string jsrangs = string.Empty;
                string jsbout = string.Empty;
                try
                {
                    // Each temp path is reduced through FileNameis; SignStdSignature resolves the
                    // results against the system temp directory, so these files must live there.
                    jstemp = SignPdfUtils.FileNameis(tempfile);
                    jssrc = SignPdfUtils.FileNameis(srcfile);
                    jsrangs = SignPdfUtils.FileNameis(rangefile);
                    jsbout = SignPdfUtils.FileNameis(boutfile);
                }
                catch (Exception e)
                {
                    Globals.logger.Error(e);
                    return "-4";
                }

                // This is the format SignStdSignature consumes: the '|' list in info, source,
                // range, bout order, then '||' and this Base64 digest, which the caller replaces
                // with the Base64 signature.
                returnpath = jstemp + "|" + jssrc + "|" + jsrangs + "|" + jsbout;
                return returnpath + "||" + sigdigest;
            }
            catch (Exception e)
            {
                Globals.logger.Error("ep1:" + e);
                return "-5";
            }
            finally
            {
                // Runs on every return, including the early -2/-3/-4 ones; it closes the stream
                // and reader and deletes only the throwaway PDF, leaving the four kept files in
                // place.
                try
                {
                    os.Close();
                }
                catch { }
                try
                {
                    reader.Close();
                }
                catch { }
                try
                {
                    SignPdfUtils.DeleteFile(tempsrcfile);
                }
                catch { }
            }
        }

        /// <summary>
        /// First phase for a fixed position: places one seal on pageNo at (x, y). An x below 1 is
        /// read as page fractions and -1 as the default position. Returns the same
        /// "info|src|range|bout||digest" string, or the codes -1 to -5, as GetPdfStdDigestByKw. Its
        /// info file starts with GetPdfStdDigest, so SignStdSignature passes it to
        /// SealStdPdfReturnByteByPosition.
        /// </summary>
        public static String GetPdfStdDigestByPosition(byte[] pdfstream, byte[] imagestream, int pageNo = 1, float x = 0, float y = 0, string strReason = "", string strLocation = "")
        {
            string tempfile = string.Empty;
            string srcfile = string.Empty;
            string rangefile = string.Empty;
            string boutfile = string.Empty;
            string tempsrcfile = string.Empty;

            string returnpath = string.Empty;
            string imagebase64 = string.Empty;
            string AlGName = "SHA1";
            string sigdigest = string.Empty;
            if (IFIMAGEDECRYPT == 1)
            {
                new UTCEnDe();
                imagestream = Convert.FromBase64String(UTCEnDe.RSADecrypt(Convert.ToBase64String(imagestream), PriveDor.Properties.Resources.test, "<password>", false));
            }
            FileStream os = null;
            PdfReader reader = null;
            try
            {
                // As in the keyword method, four files are left for the second phase and
                // tempsrcfile is deleted in the finally block; the raw x and y are stored before
                // any conversion.
                tempfile = UTCFn.GetTempFileName("", ".utcling");
                srcfile = UTCFn.GetTempFileName("", ".utcsrc");
                rangefile = UTCFn.GetTempFileName("", ".utcrang");
                boutfile = UTCFn.GetTempFileName("", ".utcout");
                tempsrcfile = UTCFn.GetTempFileName("", ".utcsrctmp");
                // 印章（处于安全考虑，请及时删除此文件）
                SignPdfUtils.WriteUTCInfo(tempfile, "GetPdfStdDigest\r\n" + x + "\r\n" + y);
                // PDF文件（处于安全考虑，请及时删除此文件）
                SignPdfUtils.WriteStreamTofile(pdfstream, srcfile);
            }
            catch (Exception e)
            {
                Globals.logger.Error(e);
                return "-1";
            }
            try
            {
                /**读取PDF**/
                reader = new PdfReader(pdfstream);
                os = new FileStream(tempsrcfile, FileMode.Create);
                PdfStamper stamper = new AdobeSeal().CreateSignatureKW(reader, os, '\0', null, true, out UTCPdfSignatureAppearance appearance);

                /**获取域**/
                appearance.Location = strLocation;
                appearance.Reason = strReason;

                /**创建图片域**/
                Image image = Image.GetInstance(imagestream);
                appearance.CertificationLevel = 0;

                appearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;

                /**创建坐标**/
                Rectangle rect = reader.GetPageSizeWithRotation(pageNo);
                float width = rect.Width;
                float height = rect.Height;
                // Must stay identical to SealStdPdfReturnByteByPosition, which recomputes the
                // rectangle from the raw x and y stored in the info file.
                if (x < 1f && x != -1f)//按比例
                {
                    x = width * x;
                    y = height * y;
                    y = height - y - image.Height * sealScale;
                }
                else
                {
                    if (x == -1f)
                    {
                        x = width - 300f;
                    }
                    if (y == -1f)
                    {
                        y = 100f;
                    }
                    else
                    {
                        y = height - y - image.Height * sealScale;
                    }
                }
                x -= image.Width * sealScale / 2f;
                y += image.Height * sealScale / 2f;
                x += rect.Left;
                y += rect.Bottom;



                /**设置图章位置**/
                appearance.SetVisibleSignature(new Rectangle(x, y, x + image.Width * sealScale, y + image.Height * sealScale), pageNo, appearance.GetNewSigName());

                appearance.SignatureGraphic = image;
                PdfSignature dic = new PdfSignature(PdfName.AdobePpklite, PdfName.AdbePkcs7Detached);
                DateTime signtime = appearance.SignDate;
                string signName = appearance.Contact;
                dic.Reason = appearance.Reason;
                dic.Location = appearance.Location;
                dic.Contact = appearance.Contact;
                dic.Date = new PdfDate(signtime);
                appearance.CryptoDictionary = dic;

                // Must equal the 8192 that SealStdPdfReturnByteByPosition pads the signature to.
                int contentEstimated = 8192;
                Dictionary<PdfName, int> exc = new Dictionary<PdfName, int>();
                exc[PdfName.Contents] = contentEstimated * 2 + 2;
                appearance.PreCloseKW(exc);

                /**获取原文**/
                IDigest messageDigest = DigestUtilities.GetDigest(AlGName);
                // Saved to rangefile and digested with SHA-1; the Base64 digest is what the caller
                // signs.
                Stream data = appearance.GetRangeStream();
                try
                {
                    SignPdfUtils.WriteStreamTofile(SignPdfUtils.StreamToBytes(data), rangefile);
                }
                catch (Exception e)
                {
                    Globals.logger.Error("保存rangesPath：" + e);
                    return "-2";
                }
                sigdigest = Convert.ToBase64String(DigestAlgorithms.Digest(data, AlGName));

                try
                {
                    SignPdfUtils.WriteStreamTofile(appearance.bout, boutfile);
                }
                catch (Exception e)
                {
                    Globals.logger.Error("保存BOUT：" + e);
                    return "-3";
                }
                imagebase64 = Convert.ToBase64String(imagestream);
                SignPdfUtils.WriteUTCInfo(tempfile, "\r\n" + imagebase64 + "\r\n" + pageNo + "\r\n" + strReason + "\r\n" + strLocation);

                string jstemp = string.Empty;
                string jssrc = string.Empty;
                string jsrangs = string.Empty;
                string jsbout = string.Empty;
                try
                {
                    jstemp = SignPdfUtils.FileNameis(tempfile);
                    jssrc = SignPdfUtils.FileNameis(srcfile);
                    jsrangs = SignPdfUtils.FileNameis(rangefile);
                    jsbout = SignPdfUtils.FileNameis(boutfile);
                }
                catch (Exception e)
                {
                    Globals.logger.Error(e);
                    return "-4";
                }
                // Same '|' list and '||' digest layout as the keyword method, in info, source,
                // range, bout order.
                returnpath = jstemp + "|" + jssrc + "|" + jsrangs + "|" + jsbout;
                return returnpath + "||" + sigdigest;
            }
            catch (Exception e)
            {
                Globals.logger.Error("ep1:" + e);
                return "-5";
            }
            finally
            {
                try
                {
                    os.Close();
                }
                catch { }
                try
                {
                    reader.Close();
                }
                catch { }
                try
                {
                    SignPdfUtils.DeleteFile(tempsrcfile);
                }
                catch { }
            }
        }
        /// <summary>
        /// Stores doc in the static Getdigest field, so each such construction replaces the value
        /// seen by all instances and static callers.
        /// </summary>
        public SignPDFDetach(GetDigestFromDoc doc)
        {
            Getdigest = doc;
        }

        /// <summary>
        /// Leaves Getdigest unchanged.
        /// </summary>
        public SignPDFDetach()
        {
        }
        /// <summary>
        /// Static and public, so it is shared by every instance and any caller in the process.
        /// </summary>
        public static GetDigestFromDoc Getdigest;

        /// <summary>
        /// Switches image decryption in both digest methods; only the value 1 enables it.
        /// </summary>
        private static int IFIMAGEDECRYPT = 0;
        /// <summary>
        /// Multiplies the image's width and height in every placement, so a 200x100 image gives a
        /// 150x75 seal box; both phases must use the same value or their rectangles differ.
        /// </summary>
        private static float sealScale = 0.75f;

        /// <summary>
        /// Returns the full path of name inside baseDir, or null for an empty name, a path
        /// resolving outside baseDir, or one no longer than baseDir itself. The root gets a
        /// trailing separator first, so a sibling such as "/tmpx/a" cannot pass the prefix test for
        /// "/tmp". A rooted name replaces the root in Path.Combine and fails the check, and the
        /// comparison ignores case.
        /// </summary>
        private static String ResolveTempFile(String baseDir, String name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }
            String root = Path.GetFullPath(baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            String full = Path.GetFullPath(Path.Combine(root, name));
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase) || full.Length <= root.Length)
            {
                return null;
            }
            return full;
        }
    }
}
