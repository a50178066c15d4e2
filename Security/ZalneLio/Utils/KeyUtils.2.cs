/*
 * Drives the USB key and its token for signing. It reads the signer certificate and seal image,
 * checks and caches the PIN, stamps seals onto PDF and Office files, signs and encrypts files, and
 * lists the key's certificates in a reduced form. The three SealByKey overloads share one shape:
 * each entry is routed by file extension to a PDF or Office stamper, the key is logged in again
 * after each stamp, and the run succeeds only when successes plus skipped files equal the file
 * count. Seal images travel as base64 strings, and Office stamping decodes them to bytes first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using UTCCrypt.BLL;
using privedor;
using Pridevio.Entities;
using Pridevio.Cores;
using Pridevio.Utils;
using Pridevio.BLL;
using Net.Pkcs11Admin;
using PRIDEVIOOffice = ZalneLio.UTCOffice;
using ZalneLio.FormList;
using PRIDEVIOKey = Pridevio.Cores.UTCKey;
using PridevioResult = Pridevio.Entities.UtcResult;
using PridevioEUkey = Pridevio.Entities.UtcEUkey;
using PridevioEX509Cert = Pridevio.Entities.UtcEX509Cert;
using PridevioEnums = Pridevio.Entities.UtcEnums;

namespace ZalneLio.Utils
{
    class KeyUtils
    {

        /// <summary>
        /// 证书
        /// </summary>
        /// <returns></returns>
        internal static X509Certificate2 GetCertDn()
        {
            // SealByKey overloads that take this certificate clear its RSA private key object in
            // their finally blocks.
            return privedor.Service.GetSignerCert();
        }

        #region 印章信息
        /// <summary>
        /// Returns the seal image string. It returns an empty string when no slot can be selected
        /// for the PIN, when the seal call gives null, or when the result does not parse to a list.
        /// Among the parsed entries, the first one with id "11" is used, and if none has that id
        /// the result is empty.
        /// </summary>
        internal static string GetSeal(string keypin, bool pwd_checked = false)
        {
            PRIDEVIOServices services = new PRIDEVIOServices();
            Pkcs11Slot slot = null;
            PridevioResult result = null;
            try
            {
                // Any exception from slot selection leaves slot null, so a failure here gives an
                // empty seal string rather than an exception.
                slot = services.GetSelectedSlot(keypin);
            }
            catch
            {
                slot = null;
            }
            if (slot != null)
            {
                result = new Pridevio.Cores.ZalneLio(PridevioEnums.SealSignType.UKey).GetSealImageNoLogOut(keypin, slot, false);
            }
            if (result == null)
            {
                return string.Empty;
            }
            // The PIN is cached under StaticKey.S_KeyID with the argument 2 only when the seal
            // call returned Code "0" and the caller passed pwd_checked. Parsing below runs
            // whatever the code was.
            if (result.Code == "0")
            {
                if (pwd_checked)
                {
                    CacheUtil.Set(StaticKey.S_KeyID, keypin, 2);
                }
            }
            // Result.Result is serialized and parsed again, which turns the untyped result object
            // into typed SealValue entries.
            List<privedor.SealValue> sealValues = JsonUtil.Deserialize<List<privedor.SealValue>>(JsonUtil.Serialize(result.Result));
            if (sealValues == null)
            {
                return string.Empty;
            }
            string sealImage = string.Empty;
            foreach (privedor.SealValue sealValue in sealValues)
            {
                if (sealValue.id == "11")
                {
                    sealImage = sealValue.value.ToString();
                    break;
                }
            }
            return sealImage;
        }
        #endregion

        #region 常规PDF 签章
        /// <summary>
        /// Returns true only if every entry was either stamped with Code "0" or skipped for not
        /// being a PDF or Office path. For example, three entries with two successes and one ".txt"
        /// give 2 + 1 = 3 and true, while one failed stamp gives false. Cancellation, a failed
        /// re-login, an empty list or any exception all give false.
        /// </summary>
        internal static bool SealByKey(BackgroundWorker key_backgroundWorker, string pin, List<SortedList<string, string>> files, bool pwd_checked = false)
        {
            var apdf = new AdobeSeal();
            var certinfo = GetCertDn();
            // The seal image is fetched once and reused for every file. With pwd_checked, this is
            // where the PIN gets cached.
            var sealinfo = GetSeal(pin, pwd_checked);
            var uto= new PRIDEVIOOffice("");
            string str = string.Empty;
            try
            {
                if (files.Count > 0)
                {
                    int success = 0;
                    int skip = 0;
                    int i = 0;
                    Return backs = new Return();
                    foreach (SortedList<string, string> file in files)
                    {
                        EveryToSigEntity ets = UTCFn.ConvertToSig(file);
                        i++;
                        // Cancellation is checked before each file, so files already stamped stay
                        // stamped when false is returned.
                        if (key_backgroundWorker.CancellationPending)
                        {
                            return false;
                        }
                        // i is the 1-based position of the current file, skipped files included,
                        // and it is passed as the progress value.
                        key_backgroundWorker.ReportProgress(i, "Working");
                        if (PagUtils.IsPDF(ets.PdfOrOffpath))
                        {
                            // A non-empty keyword takes precedence, so page and coordinates are
                            // used only when no keyword is given.
                            if (!string.IsNullOrEmpty(ets.KeyWord))
                            {
                                str = apdf.DoPdfStdSealByKeyAtKwBase(ets.PdfOrOffpath, pin, certinfo, sealinfo, ets.KeyWord);
                            }
                            else
                            {
                                str = apdf.DoPdfStdSealByKeyAtPosBase(ets.PdfOrOffpath, pin, certinfo, sealinfo, ets.PageNo, ets.XPos, ets.YPos);
                            }
                        }
                        else if (PagUtils.IsOffice(ets.PdfOrOffpath))
                        {
                            // Invalid base64 throws here and ends the whole run through the catch
                            // with false. The stamp size is fixed at 150 by 150, and
                            // Convert.ToInt32 rounds the float coordinates half to even.
                            byte[] sealData = Convert.FromBase64String(sealinfo);
                            str = JsonUtil.Serialize(uto.SignSeal(ets.PdfOrOffpath, ets.PageNo, sealData, Convert.ToInt32(ets.XPos), Convert.ToInt32(ets.YPos), 150, 150, pin, true));
                        }
                        else
                        {
                            skip++;
                            continue;
                        }

                        // The key is logged in again after every stamped file, and one failed
                        // login stops the run with false. Skipped files never reach this point.
                        var r1 = PRIDEVIOKey.LoginKey(pin);
                        if (r1.Code != "0")
                        {
                            return false;
                        }
                        // Each stamper returns JSON, and only Code "0" counts as a success. A
                        // reply that cannot be parsed throws and leads to false.
                        if (JsonUtil.Deserialize<PridevioResult>(str).Code.ToString() == "0")
                            success++;
                    }
                    // An empty file list never enters this block and falls through to return
                    // false.
                    if (success + skip == files.Count)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {
                    // Any failure in the cast or in reading the key, such as a null certificate or
                    // a non-RSA key, is swallowed so the method still returns its value.
                    RSACryptoServiceProvider rsaPrivateKey2 = (RSACryptoServiceProvider)certinfo.PrivateKey;
                    if (rsaPrivateKey2 != null)
                        rsaPrivateKey2.Clear();
                }
                catch (Exception)
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Runs the same loop as the worker overload, but the caller supplies the seal image and
        /// certificate. There is no progress reporting or cancellation, and no GetSeal call, so no
        /// PIN is cached.
        /// </summary>
        internal static bool SealByKey(string pin, string sealinfo, X509Certificate2 certinfo, List<SortedList<string, string>> files)
        {
            var uto = new PRIDEVIOOffice("");
            var apdf = new AdobeSeal();
            try
            {
                if (files.Count > 0)
                {
                    int success = 0;
                    int skip = 0;
                    Return backs = new Return();
                    foreach (SortedList<string, string> file in files)
                    {
                        EveryToSigEntity ets = UTCFn.ConvertToSig(file);
                        string str = string.Empty;
                        if (PagUtils.IsPDF(ets.PdfOrOffpath))
                        {
                            if (!string.IsNullOrEmpty(ets.KeyWord))
                            {
                                str = apdf.DoPdfStdSealByKeyAtKwBase(ets.PdfOrOffpath, pin, certinfo, sealinfo, ets.KeyWord);
                            }
                            else
                            {
                                str = apdf.DoPdfStdSealByKeyAtPosBase(ets.PdfOrOffpath, pin, certinfo, sealinfo, ets.PageNo, ets.XPos, ets.YPos);
                            }
                        }
                        else if (PagUtils.IsOffice(ets.PdfOrOffpath))
                        {
                            byte[] sealData = Convert.FromBase64String(sealinfo);
                            str = JsonUtil.Serialize(uto.SignSeal(ets.PdfOrOffpath, ets.PageNo, sealData, Convert.ToInt32(ets.XPos), Convert.ToInt32(ets.YPos), 150, 150, pin, true));
                        }
                        else
                        {
                            skip++;
                            continue;
                        }
                        // A failed re-login after any stamped file returns false and leaves the
                        // remaining files unstamped.
                        var r1 = PRIDEVIOKey.LoginKey(pin);
                        if (r1.Code != "0")
                        {
                            return false;
                        }
                        if (JsonUtil.Deserialize<PridevioResult>(str).Code.ToString() == "0")
                            success++;
                    }
                    if (success + skip == files.Count)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {
                    RSACryptoServiceProvider rsaPrivateKey2 = (RSACryptoServiceProvider)certinfo.PrivateKey;
                    if (rsaPrivateKey2 != null)
                        rsaPrivateKey2.Clear();
                }
                catch (Exception)
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Stamps every PDF at one shared page and position. Other paths are skipped but still
        /// count toward the total, so a list with no PDFs returns true.
        /// </summary>
        private static bool SealByKey(BackgroundWorker key_backgroundWorker, string pin, List<string> files, int page, float x, float y)
        {
            var apdf = new AdobeSeal();
            var certinfo = GetCertDn();
            // pwd_checked is left false here, so this overload never caches the PIN.
            var sealinfo = GetSeal(pin);
            try
            {
                if (files.Count > 0)
                {
                    int success = 0;
                    int skip = 0;
                    int i = 0;
                    foreach (string file in files)
                    {
                        i++;
                        if (key_backgroundWorker.CancellationPending)
                        {
                            return false;
                        }
                        key_backgroundWorker.ReportProgress(i, "Working");
                        if (!PagUtils.IsPDF(file))
                        {
                            skip++; continue;
                        }
                        // Only the position-based stamper is used here, with no keyword lookup.
                        string str = apdf.DoPdfStdSealByKeyAtPosBase(file, pin, certinfo, sealinfo, page, x, y);

                        var r1 = PRIDEVIOKey.LoginKey(pin);
                        if (r1.Code != "0")
                        {
                            return false;
                        }
                        if (JsonUtil.Deserialize<PridevioResult>(str).Code.ToString() == "0")
                            success++;
                    }
                    if (success + skip == files.Count)
                    {
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                try
                {
                    RSACryptoServiceProvider rsaPrivateKey2 = (RSACryptoServiceProvider)certinfo.PrivateKey;
                    if (rsaPrivateKey2 != null)
                        rsaPrivateKey2.Clear();
                }
                catch (Exception)
                {
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// 签名并加密文件
        /// </summary>
        /// <param name="pin"></param>
        /// <param name="files"></param>
        /// <param name="endex"></param>
        /// <param name="base64"></param>
        /// <param name="pwd_checked"></param>
        /// <returns></returns>
        internal static bool SignEncSignByKey(string pin, List<string> files, string endex, string base64, bool pwd_checked = false)
        {
            // The signer name is read from the certificate's subject before any login happens.
            string signer = new Service().GetCertificateByP11().SubjectName.Name;
            if (files.Count > 0)
            {
                int success = 0;
                int skip = 0;
                try
                {
                    // The login result is not checked, and an exception from it is swallowed, so
                    // the signing loop runs either way. The PIN is cached only if the login did
                    // not throw and pwd_checked is set.
                    PRIDEVIOKey.LoginKey(pin);
                    if (pwd_checked)
                    {
                        CacheUtil.Set(StaticKey.S_KeyID, pin, 2);
                    }
                }
                catch { }
                foreach (string file in files)
                {
                    // Each output is written next to its input with endex appended, so "a.pdf"
                    // with ".enc" gives "a.pdf.enc". skip is never incremented, so every file must
                    // return Code "0" for true.
                    if (AtachAPI.GeneralFiles(file, file + endex, signer, base64, "2.16.840.1.101.3.4.2.1", "2.16.840.1.101.3.4.1.2").Code == "0")
                        success++;
                }
                if (success + skip == files.Count)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the key id from the service, then looks up the cached PIN stored under that id.
        /// Errors while getting the key id are logged. A missing cache entry or any lookup error
        /// gives an empty string.
        /// </summary>
        internal static string GetKeyPin()
        {
            string keyid = string.Empty;
            string NKeyId = string.Empty;
            string pin = string.Empty;
            var service = new privedor.Service();
            try
            {
                keyid = service.GetKeyID();
                if (!string.IsNullOrEmpty(keyid))
                {
                    // Only a reply with Code "0" yields a key id. Otherwise NKeyId stays empty and
                    // the cache is queried with an empty key.
                    Return res = JsonUtil.Deserialize<Return>(keyid);
                    if (res.Code == "0")
                    {
                        NKeyId = res.Result.ToString();
                    }
                }
            }
            catch (Exception e)
            {
                Globals.logger.Error(e);
            }
            try
            {
                pin = CacheUtil.Get(NKeyId).ToString();
            }
            catch
            {
                pin = string.Empty;
            }
            return pin;
        }

        /// <summary>
        /// 校验KEY的PIN码
        /// </summary>
        /// <returns>是否通过</returns>
        internal static bool CheckKeyPin(string keyPin, out string msg)
        {
            // Once a PIN has been verified, keyPin is not examined at all and the check passes
            // even when it is empty.
            if (string.IsNullOrEmpty(PridevioEUkey.VerifyedPin))
            {
                if (string.IsNullOrEmpty(keyPin))
                {
                    msg = UReturn.ErrJsonResult(CODECLA.E0x05100000, "PIN码为空");
                    return false;
                }
                var result = new PRIDEVIOKey().ChecKeyPin(keyPin);
                if (result.Code != "0")
                {
                    msg = JsonUtil.Serialize(result);
                    return false;
                }
            }
            msg = "Check KeyPIN OK";
            return true;
        }

        /// <summary>
        /// 获取正式证书hash值
        /// </summary>
        public static string GetKeyEncDn(string keyPin, string way, string corpName = null, string corpCode = null)
        {
            // "CKDN" filters the certificates by company name and code and skips the PIN check.
            // "FSDN" returns only the first reduced certificate. Any other value returns the whole
            // reduced list after the PIN check.
            bool with_FSDN = "FSDN".Equals(way);
            bool with_CKDN = "CKDN".Equals(way);
            if (with_CKDN)   //含加密证书
            {
                if (UVars.CheckParmEmpty(corpName, corpCode))  //传入企业名 + 代码
                    return UReturn.ErrJsonResult(CODECLA.E0x05000001, "企业名称和证件号不能为空");
            }
            else
            {
                if (string.IsNullOrEmpty(keyPin))
                {
                    UReturn.ErrJsonResult(CODECLA.E0x05100000, "PIN码为空");
                }
                // The key check runs only when ValidationUtil does not report this PIN as already
                // verified. A failing check returns its own result as JSON.
                if (!Pridevio.Ins.Utils.ValidationUtil.CheckVerifyedPin(keyPin))
                {
                    var ckp = new PRIDEVIOKey().ChecKeyPin(keyPin);
                    if (ValidateUtil.IsResultFail(ckp.Code))
                        return JsonUtil.Serialize(ckp);
                }
            }
            List<PridevioEX509Cert> outCertInfoList = null;
            var result = new PRIDEVIOUnion().GetPkcs11CertList();
            if (result != null && ValidateUtil.IsResultOk(result.Code))
            {
                outCertInfoList = result.Result as List<PridevioEX509Cert>;
                if (outCertInfoList != null && outCertInfoList.Count > 0)
                {
                    for (int i = 0; i < outCertInfoList.Count; i++)
                    {
                        PridevioEX509Cert p11 = outCertInfoList[i];
                        if (with_CKDN)  //为加密证书
                        {
                            bool were_Match = false;  //初始不匹配
                            // Contains is a quick filter, and AreCnMatch makes the final decision.
                            // A subject that lacks either value is removed without calling
                            // AreCnMatch.
                            if (p11.SubjectName.Contains(corpName) && p11.SubjectName.Contains(corpCode))
                            {
                                were_Match = CertUtil.AreCnMatch(p11.SubjectName, corpName, corpCode);
                            }
                            if (!were_Match)  //不匹配删除
                            {
                                // Removing an item shifts the next certificate into index i, so
                                // i-- stops the loop from skipping it. The list returned by
                                // GetPkcs11CertList is changed in place.
                                outCertInfoList.RemoveAt(i);
                                i--;
                                continue;
                            }
                        }
                        // The subject becomes the uppercased output of SM3DigestHMac, and the
                        // other identifying fields are nulled, so they do not appear in the JSON
                        // reply.
                        p11.SubjectName = CipherUtil.SM3DigestHMac(p11.SubjectName).ToUpper();   //主体
                        p11.IssuerName = null;      //颁发者
                        p11.NotAfter = null;        //有效期
                        p11.NotBefore = null;       //生效期
                        p11.SerialNumber = null;    //序列号
                        p11.TbsPublicKey = null;    //公钥
                        if (with_FSDN)   //返回精简
                        {
                            // FSDN returns inside the loop after the first certificate, so later
                            // certificates are neither reduced nor returned.
                            return UReturn.JsonResult<PridevioEX509Cert>(p11);
                        }
                    }
                }
                // In CKDN mode the list is returned here even if filtering removed every
                // certificate.
                return UReturn.JsonResult<List<PridevioEX509Cert>>(outCertInfoList);
            }
            // Reached when the certificate list call returns null or a failing code.
            return UReturn.ErrJsonResult(CODECLA.E0x05600000);
        }




        /// <summary>
        /// 判断是否LM KEY
        /// </summary>
        /// <param name="keyId">序列号，空自取</param>
        /// <returns></returns>
        internal static bool AreLMUKey(string keyId = "")
        {
            // An empty keyId falls back to the key id stored in PridevioEUkey.KeyId.
            if (string.IsNullOrEmpty(keyId))
            {
                keyId = PridevioEUkey.KeyId;
            }
            // A key id with this prefix counts as a match at once. Otherwise the USB device info
            // is fetched once, cached in PridevioEUkey.Ware, and its VID decides.
            if (keyId != null && keyId.StartsWith("PRIDEVIO7"))
            {  //设备ID以UTC7开头
                return true;
            }
            if (PridevioEUkey.Ware == null)
            {
                PridevioEUkey.Ware = PRIDEVIOKey.GetUsbEWare(null);
            }
            return PridevioEUkey.Ware != null && PridevioEUkey.Ware.VID == "055C";
        }

        /// <summary> 获取签名证书（UKEY内部）
        /// </summary>
        /// <param name="keyPin"></param>
        /// <returns></returns>
        internal static X509Certificate2 GetUkeyX509Cert(string keyPin)
        {
            // Any exception is logged by message only and gives null, as does an empty export.
            X509Certificate2 cert = null;
            try
            {
                if (AreLMUKey())
                {
                    byte[] byCert = null;
                    SKF.SKFLM skflm = new SKF.SKFLM();
                    // Both opening the container and exporting must succeed, and the exported
                    // bytes must not be null; otherwise cert stays null.
                    if (skflm.SKF_OpenContainer(keyPin)  //应用内需设置容器名
                        && skflm.SKF_ExportCertificate(ref byCert) && byCert != null)
                    {
                        cert = new X509Certificate2(byCert);
                    }
                }
                else
                { //非签名证书，硬件内获取不到私钥
                    // This path does not use keyPin and depends only on what GetX509CertByPkcs
                    // finds.
                    cert = UTCert.GetX509CertByPkcs();
                }
            }
            catch (Exception e)
            {
                Globals.logger.Error(e.Message);
            }
            return cert;
        }

    }
}
