/*
 * Signs a PDF in two passes around a PKCS#7 signature produced elsewhere. A digest method loads
 * the PDF and reserves a detached signature field with a seal image, placed by coordinates or by
 * keyword hits. It hashes the signed byte range with SHA-1 and saves four temp files: a line-based
 * parameter file, the source PDF, the range-stream bytes and the buffered output. It returns their
 * names joined by '|', then '||' and the Base64 digest, or a negative code string.
 * SignStdSignature receives the same names with the Base64 signature after '||', reads the
 * parameter file to choose the position or keyword Seal method, and that method rebuilds the
 * field, restores the saved range and buffer, and writes the signature to destPath. Seal scale and
 * the image-decrypt flag are static and shared by every call.
 */
using Org.BouncyCastle.Math;
using System;
using System.Collections.Generic;
using System.IO;
using ZalneLio.SignVer;
using ZalneLio.Utils;
using Utc; 
using Utc.Crypto;
using Pridevio.Entities;
using Utc.Utility;
using Pridevio.Utils;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using iTextSharp.text.pdf.parser;
using Pridevio.Utils.NLog;
using Utc.Helper.FilePrintHelper;

namespace ZalneLio.SignDet
{
    class SignPDFDetach
    {
        #region 分离式签章
        /// <summary>
        /// Read by both digest methods. At 1 the seal image is replaced by the Base64-decoded
        /// result of RSADecrypt before any use; at 0, its value here, the image bytes are used
        /// exactly as passed.
        /// </summary>
        static int IFIMAGEDECRYPT = 0;//是否解密印章v6.5.,1解签 0不解签
        /// <summary>
        /// Static, so every constructor call that takes an argument overwrites the single value
        /// that all instances share.
        /// </summary>
        public static GetDigestFromDoc Getdigest;//待签名数据提取入口
        /// <summary>
        /// Every placement calculation in both passes multiplies the image size by this factor; for
        /// example, a 200×200 image occupies a 150×150 rectangle on the page.
        /// </summary>
        private static float sealScale = 0.75f; //印章缩放比例

        public SignPDFDetach(GetDigestFromDoc doc)
        {
            Getdigest = doc;
        }

        public SignPDFDetach()
        {
        }

        /// <summary>
        /// 将签名数据合成到PDF标准文件中
        /// </summary>
        /// <param name="signatureString">临时文件名与签名数据：文件名|文件名|文件名|文件名||签名</param>
        /// <param name="destPath">合成后的目标文件名</param>
        /// <returns>返回成功对象或者失败对象 字典的键：0为成功，负数为失败</returns>
        public static Dictionary<int, object> SignStdSignature(String signatureString,string destPath) {
            // Each return path adds exactly one entry: key 0 with the written output path on
            // success, or a negative code with a message on failure.
            Dictionary<int, object> map = new Dictionary<int, object>();
            FileStream fs = null;
            StreamReader sr = null;
            // Declared outside the try so the finally block can delete whichever names were
            // resolved; names that were never resolved stay empty.
            string file1name=string.Empty;string file2name = string.Empty; string file3name = string.Empty; string file4name = string.Empty;
            try {
                //----------传入参数验证，最外层验证----------
                //v6.5.1传入参数验证
                if (string.IsNullOrEmpty(signatureString)||!signatureString.Contains("||")) {
                    Pridevio.Entities.Globals.logger.Error("signatureString："+ signatureString);
                    map.Add(-1, "参数不正确");
                    return map;
                }
                string[] paramstring = UTCEnDe.split(signatureString, "||", false);//待签名后合成
                // Index 0 holds the name list and index 1 the signature; a split that yields fewer
                // than two parts is reported as code -2.
                if (paramstring.Length <= 1) {
                    Pridevio.Entities.Globals.logger.Error("signatureString：" + signatureString);
                    map.Add(-2, "参数不完整");
                    return map;
                }
                string file1param= paramstring[0];//文件名参数
                string signatureStr = paramstring[1];//签名数据
                string tmpFilePath = System.IO.Path.GetTempPath(); //临时文件目录
                // If there are fewer than four '|'-separated names, tmpsp[i] throws inside the
                // loop and the outer catch reports -8; names beyond the fourth are ignored.
                string[] tmpsp = file1param.Split(new char[]{'|'});
                string[] tmpnames = new string[4];
                for (int i = 0; i < tmpnames.Length; i++)
                {
                    // Any empty name, or any name that resolves outside the temp directory, yields
                    // null here and the whole call returns -1.
                    tmpnames[i] = ResolveTempFile(tmpFilePath, tmpsp[i]);
                    if (tmpnames[i] == null)
                    {
                        Pridevio.Entities.Globals.logger.Error("signatureString：" + signatureString);
                        map.Add(-1, "参数不正确");
                        return map;
                    }
                }
                // This order is fixed by the string that the digest methods return: parameter
                // file, source PDF, range-stream bytes, buffered output.
                file1name = tmpnames[0]; //参数文件
                file2name = tmpnames[1];//源文件
                file3name = tmpnames[2];//range文件
                file4name = tmpnames[3];//bout文件
                fs = new FileStream(file1name, FileMode.Open);// 读取文件
                sr = new StreamReader(fs);
                string line = "";
                int lineNum = 0;
                string signType = string.Empty;
                float devX = 0f, devY = 0f;  int pageNo = 1;
                byte[] imagestream = null;
                string strReason = string.Empty, strLocation = string.Empty;
                float posXByKw = -1f, posYByKw = -1f;
                string strListPosByKw = string.Empty;
                // Lines are matched only by their number. Lines beyond the layout are ignored, and
                // a missing line leaves its default from above; for example, a missing image line
                // leaves imagestream null, which is later reported as -5.
                while ((line = sr.ReadLine()) != null)
                {
                    lineNum++;
                    if (lineNum == 1)
                        signType = line;
                    if (signType == "GetPdfStdDigest")
                    {
                        if (lineNum == 2)
                            devX = Convert.ToSingle(line);
                        if (lineNum == 3)
                            devY = Convert.ToSingle(line);
                        if (lineNum == 4)
                            imagestream = Convert.FromBase64String(line);
                        if (lineNum == 5)
                            pageNo = Convert.ToInt32(line);
                        if (lineNum == 6)
                            strReason = line;
                        if (lineNum == 7)
                            strLocation = line;
                    }
                    else if (signType == "GetPdfStdDigestByKw")
                    {
                        if (lineNum == 3)
                            posXByKw = Convert.ToSingle(line);
                        if (lineNum == 4)
                            posYByKw = Convert.ToSingle(line);
                        if (lineNum == 5)
                            imagestream = Convert.FromBase64String(line);
                        if (lineNum == 6)
                            strReason = line;
                        if (lineNum == 7)
                            strLocation = line;
                        if (lineNum == 8)
                            strListPosByKw = line;
                    }
                }
                // The parameter file is closed here, before the other files are read, so the
                // finally block can delete it.
                sr.Close();
                fs.Close();

                byte[] srcPdf = UTCEnDe.readfile(file2name);// 源pdf文件
                byte[] outBytes = UTCEnDe.readfile(file4name);
                System.IO.Stream outstream = new MemoryStream(UTCEnDe.readfile(file3name));
                // The checks run in this order, so the first one that fails decides the code: -3
                // source, -4 buffered output, -5 image, -6 and -7 coordinates, -9 page.
                if (srcPdf == null)
                {
                    map.Add(-3, "源文件转换后发现是空，无法继续操作");
                    return map;
                }
                if (outBytes == null)
                {
                    map.Add(-4, "bout文件转换后发现是空，无法继续操作");
                    return map;
                }
                if (imagestream == null)
                {
                    map.Add(-5, "图片为空，无法继续操作");
                    return map;
                }
                // -1 is the only negative value allowed because the placement math reads it as
                // "use the default corner". For the keyword type, devX and devY keep their 0
                // defaults and always pass these checks.
                if (devX < 0 && devX != -1)
                {
                    map.Add(-6, "X坐标不允许小于0");
                    return map;
                }
                if (devY < 0 && devY != -1)
                {
                    map.Add(-7, "Y坐标不允许小于0");
                    return map;
                }
                // Only negative page numbers are rejected here; the keyword type keeps the default
                // of 1.
                if (pageNo < 0)
                {
                    map.Add(-9, "页码不允许小于0");
                    return map;
                }
                //进入签名方法
                string sbreturn = string.Empty;
                try
                {
                    // An unrecognized type never reaches this point: the image is read only for
                    // the two known types, so such input already failed with -5.
                    if (signType == "GetPdfStdDigest")
                    {
                        sbreturn = SealStdPdfReturnByteByPosition(destPath, srcPdf, outBytes, outstream, signatureStr, imagestream, pageNo, devX, devY, strReason, strLocation);//拿到合并后的文件
                    }
                    else if (signType == "GetPdfStdDigestByKw")
                    {
                        List<float[]> list_pos = SignPdfUtils.ConvertToListFloat(strListPosByKw);
                        sbreturn = SealStdPdfReturnByteKW(destPath, srcPdf, outBytes, outstream, signatureStr, "", imagestream, strReason, strLocation, posXByKw, posYByKw, list_pos);
                    }
                    map.Add(0, sbreturn);
                    return map;
                }
                catch (Exception ex)
                {
                    // Failures while assembling the file are reported as -10, which keeps them
                    // separate from parsing and reading failures, reported as -8.
                    Pridevio.Entities.Globals.logger.Error("合成文件失败：" + ex);
                    map.Add(-10, ex.Message);
                    return map;
                }
            } catch (Exception ex) {
                Pridevio.Entities.Globals.logger.Error(ex);
                // The reader and the file stream can still be open only if reading the parameter
                // file failed. A Close on null throws, and that exception is swallowed here.
                try { sr.Close(); } catch { }
                try { fs.Close(); } catch { }
                map.Add(-8, ex.Message);    return map;
            }
            finally {
                // Each delete sits in its own try, so one failing delete does not stop the others;
                // all four run whatever the outcome.
                try{
                    SignPdfUtils.DeleteFile(file1name);
                } catch { }
                try{
                    SignPdfUtils.DeleteFile(file2name);
                } catch {}
                try{
                    SignPdfUtils.DeleteFile(file3name);
                } catch{}
                try{
                    SignPdfUtils.DeleteFile(file4name);
                } catch{}
            }
        }
        /// <summary>
        /// Combines the name with the temp directory and returns the full path only if it lies
        /// strictly inside that directory, compared case-insensitively. With base C:\Temp, "a.x"
        /// gives C:\Temp\a.x. "..\x" resolves to C:\x and returns null. "." resolves to the
        /// directory itself and also returns null. An absolute name is kept as is by Combine, so it
        /// passes only if it already lies inside the temp directory.
        /// </summary>
        private static string ResolveTempFile(string baseDir, string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            string root = System.IO.Path.GetFullPath(baseDir);
            // The trailing separator stops a sibling directory such as C:\Temp2 from passing the
            // prefix test against C:\Temp.
            if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
                root += System.IO.Path.DirectorySeparatorChar;
            string full = System.IO.Path.GetFullPath(System.IO.Path.Combine(root, name));
            // A full path equal in length to the root means the name resolved to the directory
            // itself, not to a file inside it.
            if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase) || full.Length == root.Length)
                return null;
            return full;
        }
        /// <summary>
        /// Second pass for keyword signing. It rebuilds one signature field with a rectangle for
        /// each entry of listPos, puts back the range stream and buffered output saved by
        /// GetPdfStdDigestByKw, and fills the reserved Contents with the signature. It returns
        /// destPath, or throws after logging.
        /// </summary>
        internal static string SealStdPdfReturnByteKW(string destPath, byte[] srcPdf, byte[] boutBytes, System.IO.Stream outStream, string signatureStr, string sigva, byte[] imagestream, string strReason, string strLocation, float devX, float devY,List<float[]> listPos)
        {
            Stream os = null;
            PdfReader reader = null; PdfStamper stamper = null; iTextSharp.text.Image image = null;
            float posX = 0f; float posY = 0f;
            List<Rectangle> lstRec = new List<Rectangle>();
            List<int> lstPageNo = new List<int>();
            try
            {
                //decode base64
                byte[] PKCSData = Convert.FromBase64String(signatureStr);

                reader = new PdfReader(srcPdf);
                // FileMode.Create truncates any existing file at destPath.
                os = new FileStream(destPath, FileMode.Create);

                UTCPdfSignatureAppearance appearance = null;
                // The rest of this method works through the static AdobeSeal.utcappearance rather
                // than the out value, so any other code using that static shares the same
                // appearance.
                stamper = new AdobeSeal().CreateSignatureKW(reader, os, '\0', null, true, out appearance);

                AdobeSeal.utcappearance.Location = strLocation;
                AdobeSeal.utcappearance.Reason = strReason;
                AdobeSeal.utcappearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;
                #region 展示签名图片

                try
                {
                    image = iTextSharp.text.Image.GetInstance(imagestream);
                }
                catch (Exception e)
                {
                    Pridevio.Entities.Globals.logger.Error(e);
                    throw e;
                }

                Rectangle pagesize = null;
                try
                {
                    // Page 1's size and origin are used for every rectangle, whatever page each
                    // item names in item[2].
                    pagesize = reader.GetPageSizeWithRotation(1);
                }
                catch (Exception e)
                {
                    Pridevio.Entities.Globals.logger.Error(e);
                    throw e;
                }

                var pagew = pagesize.Width;
                var pageh = pagesize.Height;

                foreach (float[] item in listPos)
                {
                    posX = item[0];
                    posY = item[1];
                    // The branch is chosen by x alone. For x in [0,1), both x and y are fractions
                    // measured from the top-left. On an A4 page of 595×842 with a 150×150 seal,
                    // x=0.5 and y=0.5 give x=297.5 and y=842−421−150=271.
                    if (posX < 1 && posX != -1)
                    {
                        posX = pagew * posX;
                        posY = pageh * posY;

                        posY = pageh - posY - (image.Height * sealScale);
                    }
                    else
                    {
                        // Any other x is read as points. x=-1 means 300 points left of the right
                        // edge, and y=-1 means 100 points up from the bottom, with no flip.
                        // Otherwise y is flipped from the top in the same way as a fraction.
                        if (posX == -1) posX = pagew - 300;
                        if (posY == -1) posY = 100;
                        else
                            posY = pageh - posY - (image.Height * sealScale);
                    }


                    // These shifts make the requested point the centre of the seal. Continuing the
                    // A4 example, x=222.5 and y=346 give the rectangle (222.5,346)–(372.5,496),
                    // centred at 297.5 and 842−421.
                    posX -= (image.Width * sealScale / 2);
                    posY += (image.Height * sealScale / 2);

                    // This shift adds the page box origin, so pages whose box does not start at
                    // 0,0 still get the seal in the intended place.
                    posX += pagesize.Left;
                    posY += pagesize.Bottom;
                    // The page number is stored as a float; Convert.ToInt32 rounds it to the
                    // nearest integer, so 2.0 becomes page 2.
                    int pageNo = Convert.ToInt32(item[2]);
                    lstRec.Add(new Rectangle(posX, posY, posX + (image.Width * sealScale), posY + image.Height * sealScale));
                    lstPageNo.Add(pageNo);
                }

                // All the rectangles, possibly on several pages, belong to one signature under a
                // single new field name.
                AdobeSeal.utcappearance.SetVisibleSignatureKW(lstRec, lstPageNo, AdobeSeal.utcappearance.GetNewSigName());
                #endregion
                AdobeSeal.utcappearance.SignatureGraphic = image;
                // The signature dictionary declares a detached PKCS#7 signature and copies the
                // reason, location, contact and sign date from the appearance.
                PdfSignature dic = new PdfSignature(PdfName.ADOBE_PPKLITE, PdfName.ADBE_PKCS7_DETACHED);
                DateTime signDate = AdobeSeal.utcappearance.SignDate;
                string contact = AdobeSeal.utcappearance.Contact;
                dic.Reason = AdobeSeal.utcappearance.Reason;
                dic.Location = AdobeSeal.utcappearance.Location;
                dic.Contact = AdobeSeal.utcappearance.Contact;
                dic.Date = new PdfDate(signDate);
                AdobeSeal.utcappearance.CryptoDictionary = dic;
                // 8192 bytes are reserved for the signature. Contents is written in hex, so its
                // placeholder takes 8192×2 digits plus 2 delimiters, which is 16386.
                int contentEstimated = 8192; //PKCS的长度是固定的
                Dictionary<PdfName, int> exc = new Dictionary<PdfName, int>();
                exc[PdfName.CONTENTS] = contentEstimated * 2 + 2;
                AdobeSeal.utcappearance.PreCloseKW(exc, null, 0);


                // The range stream and buffered output saved by the digest pass replace the ones
                // PreCloseKW just built, so the closing step works on the bytes that were hashed
                // in that pass.
                AdobeSeal.utcappearance.SetRangeStream(outStream);
                AdobeSeal.utcappearance.bout = boutBytes;

                // The signature is copied into a zero-filled buffer of the reserved size. A
                // signature longer than 8192 bytes makes Array.Copy throw.
                byte[] PKCSDatazero = new byte[contentEstimated];
                Array.Copy(PKCSData, 0, PKCSDatazero, 0, PKCSData.Length);
                PdfDictionary dicParames = new PdfDictionary();
                dicParames.Put(
                    PdfName.CONTENTS,
                    new PdfString(PKCSDatazero).SetHexWriting(true));
                AdobeSeal.utcappearance.Close(dicParames);

                // Only an existing, non-empty output counts as success; anything else is raised as
                // an exception.
                FileInfo fi = new FileInfo(destPath);
                if (fi.Exists && fi.Length > 0)
                {
                    return destPath;
                }
                throw new Exception("目标文件不存在或者文件为空，请检查");
            }
            catch (Exception e)
            {
                // The catch closes the objects, logs and rethrows, and the finally then closes
                // them again. Each close is guarded because an object may be null or already
                // closed.
                try
                {
                    stamper.Close();
                }
                catch
                {
                    Pridevio.Entities.Globals.logger.Error("stamper关闭失败");
                }
                try
                {
                    os.Close();
                }
                catch
                {
                    Pridevio.Entities.Globals.logger.Error("os关闭失败");
                }
                try
                {
                    reader.Close();
                }
                catch
                {
                    Pridevio.Entities.Globals.logger.Error("reader关闭失败");
                }
                Pridevio.Entities.Globals.logger.Error(e);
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
                    Pridevio.Entities.Globals.logger.Error("stamper关闭失败");
                }
                try
                {
                    os.Close();
                }
                catch
                {
                    Pridevio.Entities.Globals.logger.Error("os关闭失败");
                }
                try
                {
                    reader.Close();
                }
                catch
                {
                    Pridevio.Entities.Globals.logger.Error("reader关闭失败");
                }
            }
        }
        /// <summary>
        /// 公共方法 合成数据返回路径
        /// </summary>
        /// <param name="destPath"></param>
        /// <param name="srcPdf"></param>
        /// <param name="boutBytes"></param>
        /// <param name="outStream"></param>
        /// <param name="signatureStr"></param>
        /// <param name="imagestream"></param>
        /// <param name="pageNo"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="strReason"></param>
        /// <param name="strLocation"></param>
        /// <returns></returns>
        internal static string SealStdPdfReturnByteByPosition(string destPath, byte[] srcPdf, byte[] boutBytes, System.IO.Stream outStream, string signatureStr, byte[] imagestream, int pageNo, float x, float y, string strReason, string strLocation)
        {
            // Second pass for position signing. It uses stock iText objects, places one rectangle
            // on pageNo and completes the file in the same way as the keyword variant.
            PdfReader BPReader = null;
            PdfStamper stamper = null;
            Stream os = null;

            iTextSharp.text.Image MyImg = null;

            try
            {
                //decode base64
                byte[] PKCSData = Convert.FromBase64String(signatureStr);

                string strOutFilePath = destPath;

                BPReader = new PdfReader(srcPdf);
                os = new FileStream(strOutFilePath, FileMode.Create);

                // '\0' keeps the source PDF version, and true appends the signature as an
                // incremental update after the original bytes. The digest pass uses the same
                // arguments.
                stamper = PdfStamper.CreateSignature(BPReader, os, '\0', null, true);

                var appearance = stamper.SignatureAppearance;
                appearance.Location = strLocation;
                appearance.Reason = strReason;
                appearance.CertificationLevel = PdfSignatureAppearance.NOT_CERTIFIED;
                appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.GRAPHIC;
                #region 展示签名图片

                try
                {
                    MyImg = iTextSharp.text.Image.GetInstance(imagestream);
                }
                catch (Exception e)
                {
                    Pridevio.Entities.Globals.logger.Error(e);
                    throw e;
                }

                Rectangle pagesize = null;
                try
                {
                    // The page number from the parameter file must name an existing page for this
                    // size lookup.
                    pagesize = BPReader.GetPageSizeWithRotation(pageNo);
                }
                catch (Exception e)
                {
                    Pridevio.Entities.Globals.logger.Error(e);
                    throw e;
                }

                var pagew = pagesize.Width;
                var pageh = pagesize.Height;

                // This is the same placement rule as the keyword path, but it uses pageNo's size.
                // x=-1 with y=0.5 takes the point branch, so y becomes 842−0.5−150 on A4 rather
                // than half the page.
                if (x < 1 && x != -1)
                {
                    x = pagew * x;
                    y = pageh * y;

                    y = pageh - y - (MyImg.Height * sealScale);
                }
                else
                {
                    if (x == -1) x = pagew - 300;
                    if (y == -1) y = 100;
                    else
                        y = pageh - y - (MyImg.Height * sealScale);
                }


                x -= (MyImg.Width * sealScale / 2);
                y += (MyImg.Height * sealScale / 2);

                x += pagesize.Left;
                y += pagesize.Bottom;

                // One rectangle on one page, under a fresh field name.
                appearance.SetVisibleSignature(new Rectangle(x, y, x + (MyImg.Width * sealScale), y + MyImg.Height * sealScale), pageNo, appearance.GetNewSigName());
                #endregion
                appearance.SignatureGraphic = MyImg;

                PdfSignature dic = new PdfSignature(PdfName.ADOBE_PPKLITE, PdfName.ADBE_PKCS7_DETACHED);
                DateTime signDate = appearance.SignDate;
                string contact = appearance.Contact;
                dic.Reason = appearance.Reason;
                dic.Location = appearance.Location;
                dic.Contact = appearance.Contact;
                dic.Date = new PdfDate(signDate);
                appearance.CryptoDictionary = dic;
                int contentEstimated = 8192; //PKCS的长度是固定的
                Dictionary<PdfName, int> exc = new Dictionary<PdfName, int>();
                exc[PdfName.CONTENTS] = contentEstimated * 2 + 2;

                appearance.PreClose(exc);
                // The bytes saved by GetPdfStdDigestByPosition replace the range stream and
                // buffered output from PreClose before Close writes Contents.
                appearance.SetRangeStream(outStream);
                appearance.bout = boutBytes;
                byte[] PKCSDatazero = new byte[contentEstimated];
                Array.Copy(PKCSData, 0, PKCSDatazero, 0, PKCSData.Length);
                PdfDictionary dicParames = new PdfDictionary();
                dicParames.Put(
                    PdfName.CONTENTS,
                    new PdfString(PKCSDatazero).SetHexWriting(true));
                appearance.Close(dicParames);

                FileInfo fi = new FileInfo(strOutFilePath);
                if (fi.Exists && fi.Length > 0)
                {
                    return strOutFilePath;
                }
                throw new Exception("目标文件不存在或者文件为空，请检查");
            }
            catch (Exception e)
            {
                try
                {
                    stamper.Close();
                }
                catch
                {
                    Pridevio.Entities.Globals.logger.Error("stamper关闭失败");
                }
                try
                {
                    os.Close();
                }
                catch
                {
                    Pridevio.Entities.Globals.logger.Error("os关闭失败");
                }
                try
                {
                    BPReader.Close();
                }
                catch
                {
                    Pridevio.Entities.Globals.logger.Error("reader关闭失败");
                }
                Pridevio.Entities.Globals.logger.Error(e);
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
                    Pridevio.Entities.Globals.logger.Error("stamper关闭失败");
                }
                try
                {
                    os.Close();
                }
                catch
                {
                    Pridevio.Entities.Globals.logger.Error("os关闭失败");
                }
                try
                {
                    BPReader.Close();
                }
                catch
                {
                    Pridevio.Entities.Globals.logger.Error("reader关闭失败");
                }
            }
        }
        /// <summary>
        /// 按关键字提取待签名数据
        /// </summary>
        /// <returns>
        /// 成功：文件名|文件名|文件名|文件名||摘要
        /// -1:生成临时文件出错
        /// -2:生成rangPath文件出错 
        /// -3:生成boutPath文件出错
        /// -4：获取文件名出错
        /// -5：发生异常
        /// </returns>
        public static string GetPdfStdDigestByKw(byte[] pdfstream, byte[] imagestream, string keyword, float devX = 0f, float devY = 0f, string strReason = "", string strLocation = "")
        {
            // These suffixes tag the four returned temp files; the pieces must stay in this order
            // for SignStdSignature to read them.
            string utclingPath = ".utcling";
            string utcsrcPath = ".utcsrc";
            string rangePath = ".utcrang";
            string outPath = ".utcout";

            string utclingPathString = string.Empty;
            string utcsrcPathString = string.Empty;
            string rangePathString = string.Empty;
            string outPathString = string.Empty;
            // Holds the algorithm name until the hash is computed, then is overwritten with the
            // Base64 hash.
            string digest = "SHA1";

            string encodig2 = string.Empty;
            string srcTmpPath = string.Empty;

            List<float[]> list_pos = new List<float[]>();
            int pagenum = -1; float x = 0; float y = 0;
            List<Rectangle> lstRec = new List<Rectangle>();
            List<int> lstPageNo = new List<int>();



            #region 印章图片解密
            // With the flag at its current 0, this block is skipped and the image is used as
            // passed.
            if (IFIMAGEDECRYPT == 1)
            {
                UTCCrypt.UTCCrypt utc = new UTCCrypt.UTCCrypt();
                imagestream = Convert.FromBase64String(UTCCrypt.UTCCrypt.RSADecrypt(Convert.ToBase64String(imagestream), PriveDor.Properties.Resources.test, "YOUR_KEY_PASSWORD", false));
            }
            #endregion

            try
            {
                // Finds where the keyword appears. A failure returns "-5" before any temp file is
                // created.
                SignPdfUtils.GetPDFPositions(pdfstream, keyword, devX, devY, out x, out y, out pagenum, out list_pos);
            }
            catch (Exception e)
            {
                Pridevio.Entities.Globals.logger.Error(e);
                return "-5";
            }
            try
            {
                utclingPathString = UTCFn.GetTempFileName("", utclingPath);
                utcsrcPathString = UTCFn.GetTempFileName("", utcsrcPath);
                rangePathString = UTCFn.GetTempFileName("", rangePath);
                outPathString = UTCFn.GetTempFileName("", outPath);
                // Scratch target for the stamper's output. Only the range stream and buffered
                // output it produces are kept, and this file is deleted in the finally block.
                srcTmpPath = UTCFn.GetTempFileName("", utcsrcPath + "tmp");
                #region 提取参数数据写入临时文件
                SignPdfUtils.WriteUTCInfo(utclingPathString, "GetPdfStdDigestByKw" + "\r\n" + keyword + "\r\n" + devX.ToString() + "\r\n" + devY.ToString());

                SignPdfUtils.WriteStreamTofile(pdfstream, utcsrcPathString);
                #endregion
            }
            catch (Exception e)
            {
                Pridevio.Entities.Globals.logger.Error(e);
                return "-1";
            }
            PdfReader reader = null;
            System.IO.FileStream fout = null;
            PdfStamper stamper = null;
            try
            {
                AdobeSeal ad = new AdobeSeal();

                reader = new PdfReader(pdfstream);
                fout = new FileStream(srcTmpPath, FileMode.Create);
                UTCPdfSignatureAppearance appearance = null;
                // Built with the same arguments as in SealStdPdfReturnByteKW, so both passes set
                // up the signature in the same way.
                stamper = new AdobeSeal().CreateSignatureKW(reader, fout, '\0', null, true, out appearance);
                //设置地理位置，原因
                AdobeSeal.utcappearance.Location = strLocation;
                AdobeSeal.utcappearance.Reason = strReason;

                #region 展示签名图片
                iTextSharp.text.Image MyImg = iTextSharp.text.Image.GetInstance(imagestream);
                AdobeSeal.utcappearance.SignatureRenderingMode = UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;

                // As in the signing pass, page 1 supplies the size and origin for every hit.
                Rectangle pagesize = reader.GetPageSizeWithRotation(1);
                float pagew = pagesize.Width;
                float pageh = pagesize.Height;

                // Each item is only read, never changed, so the list serialized later still holds
                // the raw positions that the signing pass converts again. This math must stay
                // identical to SealStdPdfReturnByteKW.
                foreach (float[] item in list_pos)
                {
                    x = item[0];
                    y = item[1];
                    if (x < 1 && x != -1)
                    {
                        x = pagew * x;
                        y = pageh * y;

                        y = pageh - y - (MyImg.Height * sealScale);
                    }
                    else
                    {
                        if (x == -1) x = pagew - 300;
                        if (y == -1) y = 100;
                        else
                            y = pageh - y - (MyImg.Height * sealScale);
                    }

                    x -= (MyImg.Width * sealScale / 2);
                    y += (MyImg.Height * sealScale / 2);

                    x += pagesize.Left;
                    y += pagesize.Bottom;
                    int pageNo = Convert.ToInt32(item[2]);
                    lstRec.Add(new Rectangle(x, y, x + (MyImg.Width * sealScale), y + MyImg.Height * sealScale));
                    lstPageNo.Add(pageNo);
                }
                #endregion
                AdobeSeal.utcappearance.SetVisibleSignatureKW(lstRec, lstPageNo, AdobeSeal.utcappearance.GetNewSigName());
                AdobeSeal.utcappearance.SignatureGraphic = MyImg;


                PdfSignature dic = new PdfSignature(PdfName.ADOBE_PPKLITE, PdfName.ADBE_PKCS7_DETACHED);
                DateTime signDate = AdobeSeal.utcappearance.SignDate;
                string contact = AdobeSeal.utcappearance.Contact;
                dic.Reason = AdobeSeal.utcappearance.Reason;
                dic.Location = AdobeSeal.utcappearance.Location;
                dic.Contact = AdobeSeal.utcappearance.Contact;
                dic.Date = new PdfDate(signDate);
                AdobeSeal.utcappearance.CryptoDictionary = dic;
                int contentEstimated = 8192; //PKCS的长度是固定的
                Dictionary<PdfName, int> exc = new Dictionary<PdfName, int>();
                exc[PdfName.CONTENTS] = contentEstimated * 2 + 2;
                // Reserves the 16386-character Contents placeholder, so the range stream then
                // covers every byte except it.
                AdobeSeal.utcappearance.PreCloseKW(exc, null, 0);

                IDigest dig = DigestUtilities.GetDigest(digest);
                Stream s = AdobeSeal.utcappearance.GetRangeStream();


                try
                {
                    // The range bytes are saved before hashing so the signing pass can restore
                    // them; a failed write returns "-2".
                    SignPdfUtils.WriteStreamTofile(SignPdfUtils.StreamToBytes(s), rangePathString);
                }
                catch (Exception e)
                {
                    Pridevio.Entities.Globals.logger.Error("保存rangesPath：" + e);
                    return "-2";
                }
                // SHA-1 of the range stream, Base64-encoded; this is the value that must be signed
                // outside this class.
                digest = Convert.ToBase64String(DigestAlgorithms.Digest(s, digest));
                try
                {
                    // The buffered output is saved for SealStdPdfReturnByteKW; a failed write
                    // returns "-3".
                    SignPdfUtils.WriteStreamTofile(AdobeSeal.utcappearance.bout, outPathString);
                }
                catch (Exception e)
                {
                    Pridevio.Entities.Globals.logger.Error("保存BOUT：" + e);
                    return "-3";
                }

                encodig2 = Convert.ToBase64String(imagestream);
                string pagenumstr = Pridevio.Utils.JsonUtil.Serialize(SignPdfUtils.ConvertToListStr(list_pos));
                SignPdfUtils.WriteUTCInfo(utclingPathString, "\r\n" + encodig2 + "\r\n" + strReason + "\r\n" + strLocation + "\r\n" + pagenumstr);
                string encoding11 = string.Empty;
                string encoding22 = string.Empty;
                string encoding33 = string.Empty;
                string encoding44 = string.Empty;
                #region 返回String 文件名
                try
                {
                    // Only the names are returned, and SignStdSignature looks them up under the
                    // system temp directory; a failure here returns "-4".
                    encoding11 = SignPdfUtils.FileNameis(utclingPathString);
                    encoding22 = SignPdfUtils.FileNameis(utcsrcPathString);
                    encoding33 = SignPdfUtils.FileNameis(rangePathString);
                    encoding44 = SignPdfUtils.FileNameis(outPathString);
                }
                catch (Exception e)
                {
                    Pridevio.Entities.Globals.logger.Error(e);
                    return "-4";
                }
                #endregion

                // The format is name1|name2|name3|name4||digest. The caller swaps the digest for
                // the Base64 signature and passes the string to SignStdSignature.
                string sreturn = encoding11 + "|" + encoding22 + "|" + encoding33 + "|" + encoding44 + "||" + digest;
                return sreturn;
            }
            catch (Exception e)
            {
                // Any other failure also yields "-5", the same code as a failed keyword lookup.
                Pridevio.Entities.Globals.logger.Error("ep1:" + e);
                return "-5";
            }
            finally
            {
                // Closing the stamper finishes the scratch file, which is then deleted. Each step
                // is guarded because any object may still be null.
                try { stamper.Close(); } catch { }
                try { fout.Close(); } catch { }
                try { reader.Close(); } catch { }
                try { SignPdfUtils.DeleteFile(srcTmpPath); } catch { }
            }
        }
        /// <summary>
        /// 通过位置提取待签名数据
        /// </summary>
        /// <param name="pdfstream"></param>
        /// <param name="imagestream"></param>
        /// <param name="pageNo"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="strReason"></param>
        /// <param name="strLocation"></param>
        /// <returns></returns>
        public static string GetPdfStdDigestByPosition(byte[] pdfstream, byte[] imagestream, int pageNo = 1, float x = 0f, float y = 0f, string strReason = "", string strLocation = "")
        {
            string utclingPath = ".utcling";
            string utcsrcPath = ".utcsrc";
            string rangePath = ".utcrang";
            string outPath = ".utcout";

            string utclingPathString = string.Empty;
            string utcsrcPathString = string.Empty;
            string rangePathString = string.Empty;
            string outPathString = string.Empty;
            string digest = "SHA1";

            string encodig2 = string.Empty;
            string srcTmpPath = string.Empty;


            #region 印章图片解密
            if (IFIMAGEDECRYPT == 1)
            {
                UTCCrypt.UTCCrypt utc = new UTCCrypt.UTCCrypt();
                imagestream = Convert.FromBase64String(UTCCrypt.UTCCrypt.RSADecrypt(Convert.ToBase64String(imagestream), PriveDor.Properties.Resources.test, "YOUR_KEY_PASSWORD", false));
            }
            #endregion

            try
            {
                utclingPathString = UTCFn.GetTempFileName("", utclingPath);
                utcsrcPathString = UTCFn.GetTempFileName("", utcsrcPath);
                rangePathString = UTCFn.GetTempFileName("", rangePath);
                outPathString = UTCFn.GetTempFileName("", outPath);
                srcTmpPath = UTCFn.GetTempFileName("", utcsrcPath + "tmp");
                #region 提取参数数据写入临时文件
                SignPdfUtils.WriteUTCInfo(utclingPathString, "GetPdfStdDigest" + "\r\n" + x.ToString() + "\r\n" + y.ToString());

                SignPdfUtils.WriteStreamTofile(pdfstream, utcsrcPathString);
                #endregion
            }
            catch (Exception e)
            {
                Pridevio.Entities.Globals.logger.Error(e);
                return "-1";
            }
            PdfReader reader = null;
            System.IO.FileStream fout = null;
            PdfStamper stamper = null;
            try
            {
                reader = new PdfReader(pdfstream);
                fout = new FileStream(srcTmpPath, FileMode.Create);
                // These are the same CreateSignature arguments that SealStdPdfReturnByteByPosition
                // uses.
                stamper = PdfStamper.CreateSignature(reader, fout, '\0', null, true);

                PdfSignatureAppearance appearance = stamper.SignatureAppearance;
                //设置地理位置，原因
                appearance.Location = strLocation;
                appearance.Reason = strReason;

                #region 展示签名图片
                iTextSharp.text.Image MyImg = iTextSharp.text.Image.GetInstance(imagestream);
                appearance.CertificationLevel = PdfSignatureAppearance.NOT_CERTIFIED;
                appearance.SignatureRenderingMode = PdfSignatureAppearance.RenderingMode.GRAPHIC;

                #region 获取页面尺寸与印章width height
                Rectangle pagesize = reader.GetPageSizeWithRotation(pageNo);
                float pagew = pagesize.Width;
                float pageh = pagesize.Height;
                #endregion

                // This placement rule is duplicated in SealStdPdfReturnByteByPosition; the two
                // must stay in step so both passes produce the same rectangle.
                if (x < 1 && x != -1)
                {
                    x = pagew * x;
                    y = pageh * y;

                    y = pageh - y - (MyImg.Height * sealScale);
                }
                else {
                    if (x == -1) x = pagew - 300;
                    if (y == -1) y = 100;
                    else
                        y = pageh - y - (MyImg.Height * sealScale);
                }


                x -= (MyImg.Width * sealScale / 2);
                y += (MyImg.Height * sealScale / 2);

                x += pagesize.Left;
                y += pagesize.Bottom;

                appearance.SetVisibleSignature(new Rectangle(x, y, x + (MyImg.Width * sealScale), y + MyImg.Height * sealScale), pageNo, appearance.GetNewSigName());
                #endregion
                appearance.SignatureGraphic = MyImg;

                PdfSignature dic = new PdfSignature(PdfName.ADOBE_PPKLITE, PdfName.ADBE_PKCS7_DETACHED);
                DateTime signDate = appearance.SignDate;
                string contact = appearance.Contact;
                dic.Reason = appearance.Reason;
                dic.Location = appearance.Location;
                dic.Contact = appearance.Contact;
                dic.Date = new PdfDate(signDate);
                appearance.CryptoDictionary = dic;
                int contentEstimated = 8192; //PKCS的长度是固定的
                Dictionary<PdfName, int> exc = new Dictionary<PdfName, int>();
                exc[PdfName.CONTENTS] = contentEstimated * 2 + 2;
                // Reserves the Contents placeholder, 8192 bytes written as 16386 hex characters.
                appearance.PreClose(exc);

                IDigest dig = DigestUtilities.GetDigest(digest);
                // The range stream covers the whole document except the reserved Contents; it is
                // saved for the signing pass and then hashed.
                Stream s = appearance.GetRangeStream();


                try
                {
                    SignPdfUtils.WriteStreamTofile(SignPdfUtils.StreamToBytes(s), rangePathString);
                }
                catch (Exception e)
                {
                    Pridevio.Entities.Globals.logger.Error("保存rangesPath：" + e);
                    return "-2";
                }
                // SHA-1 of the range stream in Base64, the value to be signed elsewhere.
                digest = Convert.ToBase64String(DigestAlgorithms.Digest(s, digest));

                try
                {
                    SignPdfUtils.WriteStreamTofile(appearance.bout, outPathString);
                }
                catch (Exception e)
                {
                    Pridevio.Entities.Globals.logger.Error("保存BOUT：" + e);
                    return "-3";
                }
                encodig2 =Convert.ToBase64String(imagestream);
                SignPdfUtils.WriteUTCInfo(utclingPathString, "\r\n" + encodig2 + "\r\n" + pageNo.ToString() + "\r\n" + strReason + "\r\n" + strLocation);
                string encoding11 = string.Empty;
                string encoding22 = string.Empty;
                string encoding33 = string.Empty;
                string encoding44 = string.Empty;
                #region 返回String 文件名
                try
                {
                    encoding11= SignPdfUtils.FileNameis(utclingPathString);
                    encoding22= SignPdfUtils.FileNameis(utcsrcPathString);
                    encoding33= SignPdfUtils.FileNameis(rangePathString);
                    encoding44= SignPdfUtils.FileNameis(outPathString);
                }
                catch (Exception e)
                {
                    Pridevio.Entities.Globals.logger.Error(e);
                    return "-4";
                }
                #endregion

                // The result has the same name1|name2|name3|name4||digest shape as the keyword
                // variant; negative strings "-1" to "-5" mark failures.
                string sreturn = encoding11 + "|" + encoding22 + "|" + encoding33 + "|" + encoding44 + "||" + digest;
                return sreturn;
            }
            catch (Exception e)
            {
                Pridevio.Entities.Globals.logger.Error("ep1:" + e);
                return "-5";
            }
            finally
            {
                try { stamper.Close(); } catch { }
                try { fout.Close(); } catch { }
                try { reader.Close(); } catch { }
                try { SignPdfUtils.DeleteFile(srcTmpPath); } catch { }
            }
        }
        #endregion
    }
}
