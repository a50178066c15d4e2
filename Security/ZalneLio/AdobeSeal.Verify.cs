/*
 * Checks the signatures in a signed PDF and reports the results as JSON. It also provides helpers
 * that turn keyword hits into seal rectangles on a page. VerifySM2Seal checks only SM2
 * certificates, through UTCCrypt. VerifySeal runs the iText PKCS#7 check on every signature field.
 * VerifyFSeal checks only the first name after sorting with USort. Each verify method opens its
 * own PdfReader, fills one dictionary per signature and closes the reader in a finally block.
 * GetPositionsKW produces [page, left, top] entries of the kind that SetPageRectangle and
 * GetLastPage read.
 */
using iTextSharp.text.pdf;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using iTextSharp.text.pdf.security;
using Org.BouncyCastle.X509;
using System.Security.Cryptography.X509Certificates;
using ZalneLio.Utils;
using Pridevio.Cores;
using TorbeRio;
using Pridevio.Entities;
using Pridevio.Utils;
using System.Security.Cryptography;

namespace ZalneLio
{
    using ZalneLio = Pridevio.Cores.ZalneLio;
    /// <summary>
    /// Adobe方式的证书印章接口定义
    /// </summary>
    public partial class AdobeSeal
    {
        private string deleteseal = "0";//默认未删除签章
        public string sigCertAlg = "";
        public string sigHashAlg = "SHA-1";

        public AdobeSeal()
        {
        }

        /// <summary>
        /// 验证文档中的签章有效性，验证PDF中所有证书印章
        /// </summary>
        /// <param name="pdfFile">已经签章的pdf文档路径</param>
        /// <returns>签名列表的json</returns>
        public string VerifySM2Seal(string pdfFile)
        {
            // Used only on the null-path error and by HandleException; a successful run serializes
            // resTemp instead.
            Return re = new Return();
            string json = string.Empty;
            // Only null is rejected here; an empty or bad path reaches the PdfReader constructor,
            // whose exception is routed to HandleException.
            if (pdfFile != null)
            {
                PdfReader pdfReader = null;
                AcroFields acroFields = null;

                Dictionary<string, string> dictionary = null;

                // Keyed by signature field name, with one inner dictionary per SM2 signature; it
                // becomes the "body" entry of the reply.
                Dictionary<string, Dictionary<string, string>> dicDictionary = new Dictionary<string, Dictionary<string, string>>();

                Dictionary<string, object> resTemp = new Dictionary<string, object>();

                try
                {
                    pdfReader = new PdfReader(pdfFile);
                    var stamper = pdfReader.AcroFields;
                    acroFields = pdfReader.AcroFields;

                    List<String> names = new List<String>(acroFields.GetSignatureNames());
                    // Counts the signatures skipped because they are not SM2, so that "all" can be
                    // names.Count minus n.
                    int n = 0;
                    int invalidnum = 0;
                    int validnum = 0;
                    foreach (String name in names)
                    {
                        if (acroFields != null)
                        {
                            PdfDictionary sigDict = acroFields.GetSignatureDictionary(name);
                            PdfString contents = sigDict.GetAsString(PdfName.Contents);
                            // The raw Contents bytes are loaded directly as a certificate; if they
                            // do not parse, the constructor throws and the whole call ends in
                            // HandleException.
                            X509Certificate2 cert = new X509Certificate2(contents.GetOriginalBytes());
                            string dn = cert.SubjectName.Name;
                            string certType = CertUtils.GetCertType(cert);
                            bool valid = false;
                            // Only signatures whose certificate type string from
                            // CertUtils.GetCertType contains "SM2" are checked and reported; any
                            // other type is skipped.
                            if (certType.Contains("SM2"))
                            {
                                // The Contents text is split at the "UTCSIG" marker, and element 1
                                // goes to VerifyMsg; if the split gives fewer than two parts, the
                                // index access throws into HandleException.
                                string[] sss = PRIDEVIOEnDe.split(contents.ToString(), "UTCSIG", true);
                                string verifyResult = new UTCCrypt.UTCCrypt().VerifyMsg(sss[1]);
                                // VerifyMsg answers with JSON whose "Code" field is "0" on
                                // success; any other code marks the signature invalid and logs the
                                // raw reply.
                                if (((Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(verifyResult))["Code"].ToString().Equals("0"))
                                {
                                    valid = true;
                                }
                                else
                                {
                                    valid = false;
                                    Globals.logger.Error(verifyResult);
                                }
                            }
                            else
                            {
                                // Skipped signatures are counted but get no entry in the body, and
                                // they do not add to valid or invalid.
                                n++;
                                continue;
                            }
                            // The null-conditional reads leave a missing entry as a null value in
                            // the dictionary rather than throwing.
                            string location = sigDict.GetAsString(PdfName.Location)?.ToString();
                            string reason = sigDict.GetAsString(PdfName.Reason)?.ToString();
                            string signDate = sigDict.GetAsString(PdfName.M)?.ToString();
                            dictionary = new Dictionary<string, string>();
                            // Stored as "True" or "False", the strings that bool.ToString gives.
                            dictionary.Add("result", valid.ToString());
                            dictionary.Add("location", location);
                            dictionary.Add("signDate", signDate);
                            dictionary.Add("dn", dn);

                            if (valid)
                            {
                                validnum++;
                            }
                            else
                            {
                                invalidnum++;
                            }
                            dicDictionary.Add(name, dictionary);
                        }

                    }
                    // Example: with three signature fields, one of them not SM2, the reply holds
                    // all = 2, and valid plus invalid also add up to 2.
                    resTemp.Add("all", names.Count - n);
                    resTemp.Add("valid", validnum);
                    resTemp.Add("invalid", invalidnum);
                    resTemp.Add("body", dicDictionary);
                    // Returning inside try still runs the finally block, so the reader is closed
                    // before the JSON goes back.
                    return Newtonsoft.Json.JsonConvert.SerializeObject(resTemp);
                }
                catch (Exception e)
                {
                    return HandleException(e, re);
                }
                finally
                {
                    try
                    {
                        // If the PdfReader constructor threw, pdfReader is still null and Close
                        // throws; the empty catch swallows this, so the HandleException result
                        // still reaches the caller.
                        pdfReader.Close();
                    }
                    catch { }
                }

            }
            else
            {
                // A null path returns the error JSON without touching the file system.
                re = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                return Newtonsoft.Json.JsonConvert.SerializeObject(re);
            }
        }


        /// <summary>
        /// 验证文档中的签章有效性，验证PDF中所有证书印章
        /// </summary>
        /// <param name="pdfFile">已经签章的pdf文档路径</param>
        /// <returns>签名列表的json</returns>
        public string VerifySeal(string pdfFile)
        {
            // Filled with an error code on each failure branch; on success it gets Code "0" and
            // the list of signature details.
            Return re = new Return();
            if (pdfFile != null)
            {
                PdfReader pdfReader = null;
                AcroFields acroFields = null;

                try
                {
                    pdfReader = new PdfReader(pdfFile);
                    acroFields = pdfReader.AcroFields;

                    List<String> names = new List<String>(acroFields.GetSignatureNames());
                    // A document with no signature fields fails at once, before any verification.
                    if (names.Count <= 0)
                    {
                        return UReturn.ErrJsonResult(CODECLA.E0x05000004);
                    }

                    ArrayList result = new ArrayList();
                    int allsignum = 0;
                    bool allvalid = true;
                    foreach (String name in names)
                    {
                        if (acroFields != null)
                        {
                            // VerifySignature gives null for a field it cannot read as PKCS#7;
                            // such fields are skipped and not counted in allsignum.
                            PdfPkcs7 pkcs7 = acroFields.VerifySignature(name);
                            if (pkcs7 != null)
                            {
                                allsignum++;
                                Dictionary<string, string> infoDic = new Dictionary<string, string>();
                                // Verify checks the signed bytes against the signature. A false
                                // result clears allvalid, but the loop goes on, so every signature
                                // still appears in the result.
                                bool flag = pkcs7.Verify();
                                if (!flag)
                                {
                                    allvalid = false;
                                }
                                infoDic.Add("sigName", name);
                                infoDic.Add("isValid", flag.ToString());
                                infoDic.Add("location", pkcs7.Location);
                                // The signing time is converted to local time and formatted with
                                // the current culture, so the text depends on the machine
                                // settings.
                                infoDic.Add("signDate", (pkcs7.SignDate.ToLocalTime()).ToString());

                                // The BouncyCastle certificate is re-encoded into an
                                // X509Certificate2 so that Subject gives the .NET form of the
                                // distinguished name.
                                X509Certificate2 cert = new X509Certificate2(pkcs7.SigningCertificate.GetEncoded());
                                infoDic.Add("dn", cert.Subject);
                                result.Add(infoDic);
                            }
                        }
                        else
                        {
                            re = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000002));
                            Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(re));
                            return Newtonsoft.Json.JsonConvert.SerializeObject(re);
                        }

                    }

                    // An allsignum of zero means no field yielded a PKCS#7 object, such as when
                    // the signature boxes are empty, which the log message reports.
                    if (allsignum == 0)
                    {
                        re = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000004));
                        Globals.logger.Error("有空的印章框："+Newtonsoft.Json.JsonConvert.SerializeObject(re));
                        return Newtonsoft.Json.JsonConvert.SerializeObject(re);
                    }
                    if (result.Count <= 0)
                    {
                        re = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000004));
                        Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(re));
                        return Newtonsoft.Json.JsonConvert.SerializeObject(re);
                    }
                    else
                    {
                        // If any signature is invalid, the reply carries the invalid-signature
                        // error code together with the full result list, so the caller can see
                        // which entry failed.
                        if (!allvalid)
                        {
                            re = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000006));
                            re.Result = result;
                            Globals.logger.Error("文档中存在签署无效：" + Newtonsoft.Json.JsonConvert.SerializeObject(re));
                            return Newtonsoft.Json.JsonConvert.SerializeObject(re);
                        }
                        else
                        {
                            // Success falls out of the try block, so the finally block closes the
                            // reader before the logging and serializing below.
                            re.Code = "0";
                            re.Message = null;
                            re.Result = result;
                        }
                    }
                }
                catch (Exception e)
                {
                    return HandleException(e, re);
                }
                finally
                {
                    try
                    {
                        pdfReader.Close();
                    }
                    catch { }
                }
            }
            else
            {

                re = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                return Newtonsoft.Json.JsonConvert.SerializeObject(re);
            }
            // Only the all-valid path reaches this point; every other outcome returns earlier.
            Globals.logger.Info(Newtonsoft.Json.JsonConvert.SerializeObject(re));
            return Newtonsoft.Json.JsonConvert.SerializeObject(re);
        }


        /// <summary>
        /// 验证所有签章，只验证文档中的第一个证书印章
        /// </summary>
        /// <param name="pdfFile">已经签章的pdf文档路径</param>
        /// <returns>验签结果</returns>
        public string VerifyFSeal(string pdfFile)
        {
            // Goes through the same result steps as VerifySeal, but only for one signature field.
            Return re = new Return();

            // Unlike the two methods above, an empty string is rejected here as well as null.
            if (!string.IsNullOrEmpty(pdfFile))
            {
                PdfReader pdfReader = null;
                AcroFields acroFields = null;

                try
                {

                    pdfReader = new PdfReader(pdfFile);
                    acroFields = pdfReader.AcroFields;
                    IDictionary<string, AcroFields.Item> fielddic = acroFields.Fields;
                    AcroFields.Item ite = null;
                    fielddic.TryGetValue("Signature2", out ite);
                    List<String> names = new List<String>(acroFields.GetSignatureNames());
                    if (names.Count <= 0)
                    {
                        re = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000004));
                        Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(re));
                        return Newtonsoft.Json.JsonConvert.SerializeObject(re);
                    }
                    else
                    {
                        try
                        {
                            // A failing USort comparison is swallowed, which leaves names in the
                            // order GetSignatureNames returned them.
                            names.Sort(new USort());
                        }
                        catch { }
                    }
                    // Only this first name is verified; the remaining signatures have no effect on
                    // the result.
                    string cur = names[0];

                    ArrayList result = new ArrayList();
                    int allsignum = 0;
                    bool allvalid = true;
                    if (acroFields != null)
                    {
                        PdfPkcs7 pkcs7 = acroFields.VerifySignature(cur);
                        if (pkcs7 != null)
                        {
                            allsignum++;
                            Dictionary<string, string> infoDic = new Dictionary<string, string>();
                            bool flag = pkcs7.Verify();
                            if (!flag)
                            {
                                allvalid = false;
                            }
                            infoDic.Add("sigName", cur);
                            infoDic.Add("isValid", flag.ToString());
                            infoDic.Add("location", pkcs7.Location);
                            infoDic.Add("signDate", (pkcs7.SignDate.ToLocalTime()).ToString());
                            // The BouncyCastle subject string is split on commas and its parts are
                            // reversed. For example, "C=CN,O=Org,CN=Name" becomes "CN=Name, O=Org,
                            // C=CN".
                            string[] sp = pkcs7.SigningCertificate.SubjectDN.ToString().Split(',');
                            string[] strArr = new string[sp.Length];
                            //反转
                            for (int i = (sp.Length - 1); i >= 0; i--)
                            {
                                string str = sp[i];
                                // Position i is copied to length-1-i; with three parts, sp[2]
                                // lands in strArr[0] and sp[0] in strArr[2].
                                strArr[strArr.Length - 1 - i] = str;
                            }
                            string dn = string.Join(", ", strArr);
                            infoDic.Add("dn", dn);
                            result.Add(infoDic);
                        }
                    }
                    else
                    {
                        re = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000002));
                        Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(re));
                        return Newtonsoft.Json.JsonConvert.SerializeObject(re);
                    }

                    if (allsignum == 0)
                    {
                        re = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000004));
                        Globals.logger.Error("有空的印章框：" + Newtonsoft.Json.JsonConvert.SerializeObject(re));
                        return Newtonsoft.Json.JsonConvert.SerializeObject(re);
                    }
                    if (result.Count <= 0)
                    {
                        re = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000004));
                        Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(re));
                        return Newtonsoft.Json.JsonConvert.SerializeObject(re);
                    }
                    else
                    {
                        if (!allvalid)
                        {
                            re = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000006));
                            re.Result = result;
                            Globals.logger.Error("文档中存在签署无效：" + Newtonsoft.Json.JsonConvert.SerializeObject(re));
                            return Newtonsoft.Json.JsonConvert.SerializeObject(re);
                        }
                        else
                        {
                            re.Code = "0";
                            re.Message = null;
                            re.Result = result;
                        }
                    }
                }
                catch (Exception e)
                {
                    return HandleException(e, re);
                }
                finally
                {
                    try
                    {
                        pdfReader.Close();
                    }
                    catch { }
                }
            }
            else
            {

                re = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                return Newtonsoft.Json.JsonConvert.SerializeObject(re);
            }

            // Reached only when the single signature is valid, after the finally block has closed
            // the reader.
            return Newtonsoft.Json.JsonConvert.SerializeObject(re);
        }


        /// <summary>
        /// 获取文档中指定证书印章的证书DN
        /// </summary>
        /// <param name="filepath">已经签章的pdf文档路径</param>        
        /// <param name="sealname">文档中证书印章的名字</param>
        /// <returns>指定印章的证书DN</returns>
        public string getSealDetailsByName(string filepath, string sealname)
        {
            // A null path gives null, the same value that any failure inside the try block gives.
            if (filepath != null)
            {
                PdfReader pdfReader = null;

                try
                {
                    pdfReader = new PdfReader(filepath);
                    AcroFields stamper = pdfReader.AcroFields;
                    if (stamper != null)
                    {

                        // Any failure from here on, including a name with no signature dictionary,
                        // is caught below and gives null.
                        PdfDictionary sigDict = stamper.GetSignatureDictionary(sealname);
                        PdfString contents = sigDict.GetAsString(PdfName.Contents);
                        byte[] buffer = contents.GetOriginalBytes();

                        X509Certificate2 cert;

                        // The BouncyCastle parser reads every certificate held in the Contents
                        // bytes; the loop returns the Subject of the first one and ignores the
                        // rest.
                        var stream = new X509CertificateParser();
                        var cer = stream.ReadCertificates(buffer);
                        foreach (Org.BouncyCastle.X509.X509Certificate certificate in cer)
                        {
                            cert = new X509Certificate2(certificate.GetEncoded());
                            return cert.Subject;
                        }
                    }
                    // Reached when AcroFields is null or the Contents bytes hold no certificate.
                    return null;
                }
                catch
                {
                    return null;
                }
                finally
                {
                    // The reader is closed only if it was created and the file still exists at
                    // that path.
                    if (pdfReader != null && File.Exists(filepath))
                    {
                        pdfReader.Close();
                    }
                }

            }
            return null;
        }

        #region 签章部分-private
        /// <summary>
        /// 获取最后一页的页号
        /// </summary>
        /// <param name="foundPosList">关键字的信息点集合</param>
        /// <returns>最后一页的页号</returns>
        private int GetLastPage(ArrayList foundPosList)
        {
            // Stays -1 when the last entry is null or empty; an empty list throws at the index
            // access instead.
            int lastpagenum = -1;
            float[] pointf = (float[])foundPosList[foundPosList.Count - 1];
            if (pointf != null && pointf.Length != 0)
            {
                // Element 0 of a [page, left, top] entry is the page number, stored as a float.
                lastpagenum = Convert.ToInt32(pointf[0]);
            }
            return lastpagenum;
        }

        /// <summary>
        /// 设置印章在所有页面的位置，并生成印章矩形集合及所在页编号集合
        /// </summary>
        /// <param name="foundPosList">找到印章所在页及位置信息的集合</param>
        /// <param name="psize">页大小</param>
        /// <param name="sealImg">印章图片</param>
        /// <param name="leftop">原点是否在页面左上角，默认true，即从左上角</param>
        /// <param name="rectangles">印章矩形集合</param>
        /// <param name="pagess">印章所在页编号集合</param>
        private void SetPageRectangle(
            ArrayList foundPosList,//搜索关键字的结果列表对象集合
            iTextSharp.text.Rectangle psize,//PDF页面大小
            iTextSharp.text.Image sealImg,//印章Image对象
            bool leftop,//是否左上角  
            ref List<iTextSharp.text.Rectangle> rectangles,//存放多个印章Rectangle对象的集合
            ref List<int> pagess)//存放多个印章所在页码的集合
        {
            // Each hit adds one rectangle and one page number at the same index, so rectangles[i]
            // belongs to pagess[i].
            foreach (float[] pointf in foundPosList)
            {
                int curpagenum = Convert.ToInt32(pointf[0]);//印章所在的页码
                float left = pointf[1];//印章左边距
                float top = pointf[2];//印章顶边距
                iTextSharp.text.Rectangle rect_lb;
                rect_lb = SetPageRectangle(left, top, psize, sealImg, leftop);
                rectangles.Add(rect_lb);
                pagess.Add(curpagenum);
            }
        }

        /// <summary>
        /// 根据左边距和上边距，设置印章的矩形框位置
        /// </summary>
        /// <param name="x">印章左下角的x坐标-相对于原点即左边距</param>
        /// <param name="y">印章左下角的y坐标-相对于原点即顶边距</param>
        /// <param name="psize">PDF页面大小</param>
        /// <param name="sealImg">印章Image对象</param>
        /// <param name="leftop">原点是否在页面左上角，默认true，即从左上角</param>
        /// <returns>指定尺寸的印章矩形</returns>
        private iTextSharp.text.Rectangle SetPageRectangle(//生成并设置印章矩形对象
            float x,//左边距
            float y,//上边距
            iTextSharp.text.Rectangle psize,//PDF页面大小
            iTextSharp.text.Image sealImg,//印章Image对象
            bool leftop = true)//是否左上角，false是左下角
        {
            // The seal size is the image size scaled by sealScale. The result is a rectangle
            // centred horizontally on x and raised by half the seal height.
            float pgwidth = psize.Width;//得到PDF页面的宽
            float pgheight = psize.Height;//得到PDF页的高
            float sealwidth = sealImg.Width * sealScale;//章的宽
            float sealheight = sealImg.Height * sealScale;//印章的高

            //adobe x默认是区域左上角，y默认是区域右下角
            if (!leftop)
            {
                //若x-1在0到1之间，表示比例值
                if (x < 1 && x != -1)
                {
                    x = 1 - x;
                    y = 1 - y;
                }
                else
                {
                    if (x != -1) x = pgwidth - x;
                    if (y != -1) y = pgheight - y;
                }
            }


            //若x-1在0到1之间，表示比例值
            if (x < 1 && x != -1)
            {
                // Example on a 600x800 page with a 100x100 scaled seal: x=0.5, y=0.25 gives x=300
                // and y=800-200-100=500, and after centring the rectangle is (250,550,350,650).
                x = pgwidth * x;
                y = pgheight * y;
                y = pgheight - y - sealheight;
            }
            else
            {
                if (x == -1)//若x取-1，表示印章的左下角与页面左下角对齐
                {
                    // An x of -1 places the seal 300 points in from the right edge, before the
                    // half-width shift below.
                    x = pgwidth - 300;
                }
                if (y == -1)//若y取-1，表示印章的左下角与页面左下角对齐
                {
                    // A y of -1 is a fixed height of 100 above the bottom, and the seal height is
                    // not subtracted from it.
                    y = 100;
                }
                else
                {
                    // Example: top=300 on an 800-high page with a 100-high seal gives y=400. With
                    // x=200, the centring gives the rectangle (150,450,250,550).
                    y = pgheight - y - sealheight;//参数y是指印章左下角到页面底部的距离
                }
            }
            x = x - sealwidth / 2;
            y = y + sealheight / 2;

            // Adds the origin of the page box so the rectangle also lands correctly on pages whose
            // box does not start at 0,0.
            x = x + psize.Left;
            y = y + psize.Bottom;
            return new iTextSharp.text.Rectangle(x, y, x + sealwidth, y + sealheight);
        }

        /// <summary>
        /// 获取制定文档里面的关键字定位盖章的List数组
        /// </summary>
        /// <param name="sourcefile">源文件</param>
        /// <param name="keyWords">关键字</param>
        /// <returns>关键字的页号列表参数数组：[页号，左边距，顶边距]</returns>
        private List<float[]> GetPositionsKW(string sourcefile, string keyWords)
        {
            List<float[]> foundPosList = new List<float[]>();
            // The using block disposes the reader even if the keyword search throws.
            using (PdfReader pdfR = new PdfReader(sourcefile))//u可自动关闭
            {
                ArrayList findResult = ZalneLio.findAllKeyStringPosition(pdfR, keyWords);//关键字结果
                for (int j = 0; j < findResult.Count; j++)
                {
                    float[] pointf = (float[])findResult[j];
                    if (pointf != null)
                    {
                        // Elements 1, 2 and 0 of each hit become elements 0, 1 and 2, giving the
                        // [page, left, top] order described in the summary; null hits are dropped.
                        foundPosList.Add(new float[] { pointf[1], pointf[2], pointf[0] });//坐标转换 把结果放入坐标
                    }
                }
            }
            return foundPosList;
        }

        #endregion
        #region 结束销毁-private

        ///<summary> 结束数字证书卡 </summary>
        private void LogoutSlot()
        {
            // Logs out of the slot first, while the library it uses is still loaded, and only then
            // disposes the library.
            PRIDEVIOServices.LogoutSlot();
            PRIDEVIOServices.DisposeLibrary();
        }

        #endregion
        private string DestFileName = string.Empty;//新文件名称
        /// <summary>
        /// 文件的绝对路径
        /// </summary>
        private string FileAbsWay = "";
    }
}
