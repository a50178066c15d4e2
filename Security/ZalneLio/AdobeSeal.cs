using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using PriveDor;
using Newtonsoft.Json;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Org.BouncyCastle.X509;
using System.Collections;
using ZalneLio.Utils;
using System.Text;
using ZalneLio.Cert;
using Pridevio.Utils;
using Pridevio.Cores;
using Globals = Pridevio.Entities.Globals;
namespace ZalneLio
{
    public partial class AdobeSeal
    {
        private const int FILEIDLEN = 10;

        private const int FILEHASHL = 28;
        public static float sealScale = 0.75f;

        private static float sealScale1 = 0.75f;

        private static float sealScaleInit = 0.75f;

        /// <summary>Whether a seal image passes through UTCEnDe.transportPic before it is stamped.</summary>
        public bool bTransportPic = true;

        private privedor.Service uas = null;

        public static UTCPdfSignatureAppearance utcappearance = null;

        public const string PINCODE = "января.мая";

        private static object xLockkeykw = new object();

        private static object xLockkeypos = new object();

        static AdobeSeal()
        {
            try
            {
                BaseFont.AddToResourceSearch(
                    System.Reflection.Assembly.Load(ZalneLio.Properties.Resources.iTextAsian));
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }



        private System.Security.SecureString GetSecurePin(string PinCode)
        {
            System.Security.SecureString securePin = new System.Security.SecureString();
            foreach (char c in PinCode.ToCharArray())
            {
                securePin.AppendChar(c);
            }
            return securePin;
        }

        /// <summary>
        /// 获取时间戳选项
        /// </summary>
        public ITsaClient GetTimeStampDetails()
        {
            try
            {
                return new TsaClientBouncyCastle(PriveDor.PriveDor.Default.CFCA_TimeStamp);
            }
            catch (System.Exception ex)
            {
                Globals.logger.Error(ex.ToString());
                return null;
            }
        }

        //解密base64串
        private string DecryptBase64(string seanInfo)
        {
            return seanInfo;
        }


        internal static string HandleException(Exception ex)
        {
            return HandleException(ex, new Return());
        }

        internal static string HandleException(Exception ex, Return ret)
        {
            Globals.logger.Error(ex.ToString());
            string msg = ex.Message;
            if (msg.Contains("UID") || msg.Contains("出现了内部错误"))
            {
                ret = UTCENUM.codeStr(CODECLA.E0x05000013.DES());
            }
            else
            {
                ret = UTCENUM.codeStr(CODECLA.E0x05000000.DES(), ex);
            }
            return JsonConvert.SerializeObject(ret);
        }

        /// <summary>
        /// 解密印章信息文件
        /// </summary>
        /// <param name="SealInfoPath">印章信息文件路径</param>
        public bool DecryptSealInfoFile(String SealInfoPath, String outPath)
        {
            return true;
        }



        public static bool WriteByteToFile(byte[] pReadByte, string fileName)
        {
            FileStream pFileStream = null;
            try
            {
                pFileStream = new FileStream(fileName, FileMode.Create);
                pFileStream.Write(pReadByte, 0, pReadByte.Length);
            }
            catch
            {
                return false;
            }
            finally
            {
                if (pFileStream != null)
                    pFileStream.Close();
            }
            return true;
        }

        private static byte[] ReadFileToByte(string fileName)
        {
            FileStream pFileStream = null;
            byte[] pReadByte = new byte[0];
            try
            {
                pFileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                BinaryReader r = new BinaryReader(pFileStream);
                r.BaseStream.Seek(0, SeekOrigin.Begin);    //将文件指针设置到文件开
                pReadByte = r.ReadBytes((int)r.BaseStream.Length);
                return pReadByte;
            }
            catch
            {
                return pReadByte;
            }
            finally
            {
                if (pFileStream != null)
                    pFileStream.Close();
            }
        }

        public System.Security.Cryptography.X509Certificates.X509Certificate2 GetKeyCert
            (string PinCode, string dnname)
        {
            System.Security.Cryptography.X509Certificates.X509Store store = null;
            System.Security.Cryptography.RSACryptoServiceProvider rsaCSP = null;
            System.Security.SecureString securePin = null;
            System.Security.Cryptography.X509Certificates.X509Certificate2 x509 = null;
            try
            {
                store = new System.Security.Cryptography.X509Certificates.X509Store(
                    System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser);
                store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadOnly);
                foreach (System.Security.Cryptography.X509Certificates.X509Certificate2 cert
                    in store.Certificates)
                {
                    if (cert.HasPrivateKey)
                    {
                        rsaCSP = (System.Security.Cryptography.RSACryptoServiceProvider)cert.PrivateKey;
                        if (rsaCSP != null && rsaCSP.CspKeyContainerInfo.HardwareDevice)
                        {
                            try
                            {
                                x509 = cert;
                                securePin = GetSecurePin(PinCode);
                                IntPtr handle = store.StoreHandle;

                                using (System.Security.Cryptography.RSACryptoServiceProvider P11RSA =
                                    new System.Security.Cryptography.RSACryptoServiceProvider(
                                   new System.Security.Cryptography.CspParameters
                               (1, rsaCSP.CspKeyContainerInfo.ProviderName,
                               rsaCSP.CspKeyContainerInfo.KeyContainerName,
                               new System.Security.AccessControl.CryptoKeySecurity(), securePin)))
                                {
                                    if (P11RSA != null)
                                    {
                                        P11RSA.Clear();
                                    }
                                }
                                break;
                            }
                            catch (System.Exception ex)
                            {
                                System.Console.WriteLine(ex.Message + "||" + ex.Source + "||" + ex.StackTrace);
                                return null;
                            }
                        }
                    }
                    else
                        continue;
                }
                store.Close();
                store = null;
            }
            catch (System.Exception ex)
            {

                System.Console.WriteLine(ex.Message + "||" + ex.Source + "||" + ex.StackTrace);
                return null;
            }

            return x509;
        }

        public byte[] GetExtSignatureByCert
            (System.Security.Cryptography.X509Certificates.X509Certificate2 cert, byte[] hash)
        {
            byte[] result = null;
            Org.BouncyCastle.X509.X509CertificateParser cp = null;
            Org.BouncyCastle.X509.X509Certificate[] chain = null;
            iTextSharp.text.pdf.security.IExternalSignature externalSignature = null;
            System.Collections.Generic.ICollection<byte[]> crlBytes = null;
            string hashAlgorithm = null;
            byte[] s1 = null;
            byte[] authenticatedAttributeBytes = null;
            byte[] ext = null;
            try
            {
                cp = new Org.BouncyCastle.X509.X509CertificateParser();
                chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(cert.RawData) };
                externalSignature = new iTextSharp.text.pdf.security.X509Certificate2Signature(cert, "SHA-1");
                hashAlgorithm = externalSignature.GetHashAlgorithm();
                PdfPkcs7 sgn = new PdfPkcs7(null, chain, null, hashAlgorithm, false);
                Org.BouncyCastle.Security.DigestUtilities.GetDigest(hashAlgorithm);

                authenticatedAttributeBytes = sgn.GetAuthenticatedAttributeBytes(
                    hash, s1, crlBytes, iTextSharp.text.pdf.security.CryptoStandard.Cms);

                ext = externalSignature.Sign(authenticatedAttributeBytes);
                sgn.SetExternalDigest(ext, null, externalSignature.GetEncryptionAlgorithm());
                result = sgn.GetEncodedPkcs7(hash, null, s1, crlBytes, iTextSharp.text.pdf.security.CryptoStandard.Cms);
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
            return result;

        }

        /// <summary>
        /// 增加对国密算法USBKEY盖章的支持 20191012
        /// </summary>        
        public string GetPdfStdSealDataBySM2Key(string fileAbs, string pwd, string keyDn)
        {
            Globals.logger.Error("签章数据：" + fileAbs + "||dn:" + keyDn);
            fileAbs = fileAbs.Replace("@", "+");
            fileAbs = fileAbs.Replace(" ", "+");
            Return ret = new Return();
            if (fileAbs == null || fileAbs.Equals("") || pwd == null ||
                pwd.Equals("") || fileAbs.Length <= FILEIDLEN)
            {
                ret = UTCENUM.codeStr(CODECLA.E0x05000001.DES());
                Globals.logger.Error(JsonConvert.SerializeObject(ret));
                return JsonConvert.SerializeObject(ret);
            }
            string result = "";
            System.Security.Cryptography.X509Certificates.X509Certificate2 cert = null;
            string FileIDStr = "";
            byte[] secondSInfo = null;

            Org.BouncyCastle.X509.X509CertificateParser cp = null;
            Org.BouncyCastle.X509.X509Certificate[] chain = null;
            System.Collections.Generic.ICollection<byte[]> crlBytes = null;
            string hashAlgorithm = null;
            PdfPkcs7 sgn = null;
            byte[] s1 = null;
            byte[] authenticatedAttributeBytes = null;
            byte[] hash = null;
            privedor.Service sv = null;
            string base64str = string.Empty;
            try
            {
                try
                {
                    if (fileAbs.Contains("||"))
                    {
                        string[] array = fileAbs.Replace("||", "&").Split('&');
                        FileIDStr = array[0];
                        hash = System.Convert.FromBase64String(array[1]);
                    }
                    else
                    {
                        FileIDStr = fileAbs.Substring(0, FILEIDLEN);
                        hash = System.Convert.FromBase64String(fileAbs.Substring(FILEIDLEN));
                    }

                }
                catch (Exception ex)
                {
                    Globals.logger.Error(ex.ToString());
                    Globals.logger.Error("fileAbs:" + fileAbs);
                    ret = UTCENUM.codeStr(CODECLA.E0x05000005.DES());
                    return JsonConvert.SerializeObject(ret);
                }

                sv = new privedor.Service();
                cert = sv.GetCertificateByP11(false);
                if (cert == null)
                {
                    ret = UTCENUM.codeStr(CODECLA.E0x05000003.DES());
                    return JsonConvert.SerializeObject(ret);
                }

                cp = new X509CertificateParser();

                chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(cert.RawData) };

                hashAlgorithm = "SHA1";
                sgn = new PdfPkcs7(null, chain, null, hashAlgorithm, false);

                authenticatedAttributeBytes = sgn.GetAuthenticatedAttributeBytes
                    (hash, s1, crlBytes,
                    iTextSharp.text.pdf.security.CryptoStandard.Cms);
                var sign = Cert.CertUtils.SignMsgBySm2(authenticatedAttributeBytes, pwd);
                UTCCrypt.UTCCrypt crypt = new UTCCrypt.UTCCrypt();

                if (string.IsNullOrEmpty(keyDn))
                {
                    keyDn = cert.SubjectName.Name;
                }
                var iret = UTCKey.LoginKey(pwd);
                if (iret.Code != "0")
                {
                    return JsonUtil.Serialize(iret);
                }

                var keyret = crypt.SignMsg(keyDn, keyDn, UTCCrypt.UTCCrypt.SHA1);
                var retresult = JsonUtil.Deserialize<Return>(keyret);
                if (retresult.Code != "0")
                {
                    return keyret;
                }

                base64str = retresult.Result.ToString();
                var hashAlgorithm1 = "RSA";
                sgn.SetExternalDigest(sign, null, hashAlgorithm1);
                secondSInfo = sgn.GetEncodedPkcs7(hash, null,
                    System.Convert.FromBase64String(base64str), crlBytes,
                    iTextSharp.text.pdf.security.CryptoStandard.Cms);

                if (fileAbs.Contains("||"))
                {
                    result = FileIDStr + "||" + System.Convert.ToBase64String(secondSInfo) + "||" + base64str;
                }
                else
                {
                    result = FileIDStr + System.Convert.ToBase64String(secondSInfo);
                }

                ret.Code = "0";
                ret.Message = null;
                ret.Result = result;
                Globals.logger.Info(result);
                return JsonUtil.Serialize(ret);

            }
            catch (System.Security.Cryptography.CryptographicException cex)
            {
                return HandleException(cex, ret);
            }
            catch (Exception ex)
            {
                return HandleException(ex, ret);
            }
            finally
            {
                try
                {
                    privedor.Service.LogOutFromSlot();
                    sv.DisposeLibrary();
                }
                catch (Exception ex)
                {
                    Globals.logger.Error(ex.ToString());
                }
                try
                {
                    RSACryptoServiceProvider P11RSA = (RSACryptoServiceProvider)cert.PrivateKey;
                    if (P11RSA != null)
                    {
                        P11RSA.Clear();
                    }
                }
                catch (Exception) { }
            }
        }

        /// <summary>Hash-only signing with the key: SM2 keys through GetPdfStdSealDataBySM2Key, others as GetPdfStdSealDataByKey_Obsolete.</summary>
        public string GetPdfStdSealDataByKey(string fileAbs, string pwd, string keyDn, bool isSM2)
        {
            return isSM2 ? GetPdfStdSealDataBySM2Key(fileAbs, pwd, keyDn) : GetPdfStdSealDataByKey_Obsolete(fileAbs, pwd, keyDn);
        }

        /// <summary>Hash-only signing of several file hashes: Result lists each one's Result, in order; the first failure is returned as it is.</summary>
        public string GetPdfStdSealDataByKey(string[] filesAbs, string pwd, string keyDn, bool isSM2)
        {
            List<object> results = new List<object>();
            foreach (string fileAbs in filesAbs)
            {
                string one = GetPdfStdSealDataByKey(fileAbs, pwd, keyDn, isSM2);
                Return ret = JsonConvert.DeserializeObject<Return>(one);
                if (ret.Code != "0")
                {
                    return one;
                }
                results.Add(ret.Result);
            }
            return JsonConvert.SerializeObject(new Return() { Code = "0", Result = results });
        }

#if AdobeSeal_HashSigning_HOLDS_THESE // copy A of the members that AdobeSeal.HashSigning.cs holds
        public string GetPdfStdSealDataByKey(string fileAbs, string pwd, string keyDn)
        {
            Globals.logger.Error("签章数据：" + fileAbs + "||dn:" + keyDn);
            fileAbs = fileAbs.Replace("@", "+");
            fileAbs = fileAbs.Replace(" ", "+");
            Return ret = new Return();
            if (fileAbs == null || fileAbs.Equals("") || pwd == null || pwd.Equals("") ||
                keyDn == null || keyDn.Equals("") || fileAbs.Length <= FILEIDLEN)
            {
                ret = UTCENUM.codeStr(CODECLA.E0x05000001.DES());
                Globals.logger.Error(JsonConvert.SerializeObject(ret));
                return JsonConvert.SerializeObject(ret);
            }
            string result = "";
            System.Security.Cryptography.X509Certificates.X509Certificate2 cert = null;
            string FileIDStr = "";
            byte[] secondSInfo = null;
            Org.BouncyCastle.X509.X509CertificateParser cp = null;
            Org.BouncyCastle.X509.X509Certificate[] chain = null;
            iTextSharp.text.pdf.security.IExternalSignature externalSignature = null;
            System.Collections.Generic.ICollection<byte[]> crlBytes = null;
            string hashAlgorithm = null;
            iTextSharp.text.pdf.security.PdfPKCS7 sgn = null;
            byte[] s1 = null;
            byte[] authenticatedAttributeBytes = null;
            byte[] hash = null;
            privedor.Service sv = null;
            string base64str = string.Empty;
            string[] array = null;
            try
            {
                try
                {
                    if (fileAbs.Contains("||"))
                    {
                        array = fileAbs.Replace("||", "&").Split('&');
                        FileIDStr = array[0];
                        hash = System.Convert.FromBase64String(array[1]);
                    }
                    else
                    {
                        FileIDStr = fileAbs.Substring(0, FILEIDLEN);
                        hash = System.Convert.FromBase64String(fileAbs.Substring(FILEIDLEN));
                    }

                }
                catch (Exception ex)
                {
                    Globals.logger.Error(ex.ToString());
                    Globals.logger.Error("fileAbs:" + fileAbs);
                    ret = UTCENUM.codeStr(CODECLA.E0x05000005.DES());
                    return JsonConvert.SerializeObject(ret);
                }

                sv = new privedor.Service();
                cert = (X509Certificate2)CacheUtil.Get(keyDn);
                if (cert == null)
                {
                    cert = sv.GetCertificateByP11(true);
                }
                if (cert == null)
                {
                    ret = UTCENUM.codeStr(CODECLA.E0x05000003.DES());
                    return JsonConvert.SerializeObject(ret);
                }
                if (cert.SubjectName.Name != keyDn)
                {
                    ret = UTCENUM.codeStr(CODECLA.E0x05000003.DES());
                    return JsonConvert.SerializeObject(ret);
                }

                var PublicKeyAlg = cert.PublicKey.Oid.FriendlyName;

                switch (PublicKeyAlg)
                {
                    case "ECC":
                        CacheUtil.Set(keyDn, cert, 8);
                        cp = new Org.BouncyCastle.X509.X509CertificateParser();
                        chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(cert.RawData) };
                        hashAlgorithm = "SHA1";
                        sgn = new PdfPKCS7(null, chain, hashAlgorithm, false);
                        authenticatedAttributeBytes = sgn.getAuthenticatedAttributeBytes
                            (hash, s1, crlBytes,
                            iTextSharp.text.pdf.security.CryptoStandard.CMS);
                        var sign = CertUtils.SignMsgBySm2(authenticatedAttributeBytes, pwd);
                        if (array == null || array.Length == 0)
                        {
                            ret = UTCENUM.codeStr(CODECLA.E0x05000001.DES());
                            return JsonConvert.SerializeObject(ret);
                        }
                        base64str = CertUtils.SignMsgBySm2_2021(
                            Encoding.UTF8.GetBytes(array[2]), pwd);
                        var hashAlgorithm1 = "RSA";
                        sgn.SetExternalDigest(sign, null, hashAlgorithm1);
                        secondSInfo = sgn.GetEncodedPKCS7(hash, null,
                            System.Convert.FromBase64String(base64str), crlBytes,
                            iTextSharp.text.pdf.security.CryptoStandard.CMS);

                        if (fileAbs.Contains("||"))
                        {
                            result = FileIDStr + "||" + System.Convert.ToBase64String(secondSInfo) + "||" + base64str;
                        }
                        else
                        {
                            result = FileIDStr + System.Convert.ToBase64String(secondSInfo);
                        }

                        ret.Code = "0";
                        ret.Message = null;
                        ret.Result = result;
                        Globals.logger.Info(result);
                        return JsonUtil.Serialize(ret);
                    default:
                        break;
                }

                cert = privedor.Service.GetSignerCertByDN(keyDn);
                if (cert == null)
                {
                    ret = UTCENUM.codeStr(CODECLA.E0x05000003.DES());
                    return JsonConvert.SerializeObject(ret);
                }
                CacheUtil.Set(keyDn, cert, 8);
                cp = new Org.BouncyCastle.X509.X509CertificateParser();
                chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(cert.RawData) };

                externalSignature = new iTextSharp.text.pdf.security.X509Certificate2Signature(cert, "SHA-1");

                hashAlgorithm = externalSignature.GetHashAlgorithm();
                sgn = new PdfPKCS7(null, chain, hashAlgorithm, false);

                authenticatedAttributeBytes = sgn.getAuthenticatedAttributeBytes
                    (hash, s1, crlBytes,
                    iTextSharp.text.pdf.security.CryptoStandard.CMS);

                TorbeRio.Return retlogin = PRIDEVIOKey.LoginKey(pwd);
                if (retlogin.Code != "0")
                {
                    return JsonUtil.Serialize(retlogin);
                }

                secondSInfo = externalSignature.Sign(authenticatedAttributeBytes);
                var encryptionAlgorithm = externalSignature.GetEncryptionAlgorithm();
                sgn.SetExternalDigest(secondSInfo, null, encryptionAlgorithm);
                secondSInfo = sgn.GetEncodedPKCS7(hash, null,
                    s1, crlBytes,
                    iTextSharp.text.pdf.security.CryptoStandard.CMS);

                if (fileAbs.Contains("||"))
                {
                    result = FileIDStr + "||" + System.Convert.ToBase64String(secondSInfo);
                }
                else
                {
                    result = FileIDStr + System.Convert.ToBase64String(secondSInfo);
                }

                ret.Code = "0";
                ret.Message = null;
                ret.Result = result;
                Globals.logger.Info(result);
                return JsonConvert.SerializeObject(ret);
            }
            catch (System.Security.Cryptography.CryptographicException cex)
            {
                return HandleException(cex, ret);
            }
            catch (Exception ex)
            {
                return HandleException(ex, ret);
            }
            finally
            {
                try
                {
                    privedor.Service.LogOutFromSlot();
                    sv.DisposeLibrary();
                }
                catch(Exception ex)
                {
                    Globals.logger.Error(ex.ToString());
                }
                try
                {
                    RSACryptoServiceProvider P11RSA = (RSACryptoServiceProvider)cert.PrivateKey;
                    if (P11RSA != null)
                    {
                        P11RSA.Clear();
                    }
                }
                catch (Exception) { }
            }

        }

        /// <summary>
        /// 池化+缓存后，为了签章json前端判断
        /// </summary>
        public string GetPdfStdSealDataByKey(string fileAbs, string pwd, string keyDn,string proID)
        {
            Globals.logger.Error("fileAbs:" + fileAbs);
            fileAbs = fileAbs.Replace("@", "+");
            fileAbs = fileAbs.Replace(" ", "+");
            Globals.logger.Error("fileAbs2:" + fileAbs);
            Return ret = new Return();
            if (fileAbs == null || fileAbs.Equals("") || pwd == null || pwd.Equals("") ||
                keyDn == null || keyDn.Equals("") || fileAbs.Length <= FILEIDLEN)
            {
                ret = UTCENUM.codeStr(CODECLA.E0x05000001.DES());
                Globals.logger.Error(JsonConvert.SerializeObject(ret));
                return JsonConvert.SerializeObject(ret);
            }

            privedor.Service sv = null;
            string result = "";
            System.Security.Cryptography.X509Certificates.X509Certificate2 cert = null;
            string FileIDStr = "";
            byte[] secondSInfo = null;

            Org.BouncyCastle.X509.X509CertificateParser cp = null;
            Org.BouncyCastle.X509.X509Certificate[] chain = null;
            iTextSharp.text.pdf.security.IExternalSignature externalSignature = null;
            System.Collections.Generic.ICollection<byte[]> crlBytes = null;
            string hashAlgorithm = null;
            iTextSharp.text.pdf.security.PdfPKCS7 sgn = null;
            byte[] s1 = null;
            byte[] authenticatedAttributeBytes = null;
            byte[] hash = null;
            try
            {
                try
                {
                    if (fileAbs.Contains("||"))
                    {
                        string[] array = fileAbs.Replace("||", "&").Split('&');
                        FileIDStr = array[0];
                        hash = System.Convert.FromBase64String(array[1]);
                    }
                    else
                    {
                        FileIDStr = fileAbs.Substring(0, FILEIDLEN);
                        hash = System.Convert.FromBase64String(fileAbs.Substring(FILEIDLEN));
                    }

                }
                catch (Exception ex)
                {
                    Globals.logger.Error(ex.ToString());
                    Globals.logger.Error("fileAbs:" + fileAbs);
                    ret = UTCENUM.codeStr(CODECLA.E0x05000005.DES());
                    return JsonConvert.SerializeObject(ret);
                }

                cert = privedor.Service.GetSignerCertByDN(keyDn);
                if (cert == null)
                {
                    ret = UTCENUM.codeStr(CODECLA.E0x05000003.DES());
                    return JsonConvert.SerializeObject(ret);
                }
                cp = new Org.BouncyCastle.X509.X509CertificateParser();
                chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(cert.RawData) };

                externalSignature = new iTextSharp.text.pdf.security.X509Certificate2Signature(cert, "SHA-1");

                hashAlgorithm = externalSignature.GetHashAlgorithm();
                sgn = new PdfPKCS7(null, chain, hashAlgorithm, false);
                DigestUtilities.GetDigest(hashAlgorithm);

                authenticatedAttributeBytes = sgn.getAuthenticatedAttributeBytes
                    (hash, s1, crlBytes,
                    iTextSharp.text.pdf.security.CryptoStandard.CMS);

                sv = new privedor.Service();
                try
                {
                    string licenseret = sv.GetLisenceAndProWithLogout(pwd, proID);
                    var ret_obj = Newtonsoft.Json.JsonConvert.DeserializeObject(licenseret);
                    if (!((Newtonsoft.Json.Linq.JObject)ret_obj)["Result"].ToString().Equals("true"))
                    {
                        Globals.logger.Info(licenseret);
                        return licenseret;
                    }
                }
                catch (Exception ex)
                {
                    return HandleException(ex, ret);
                }
                secondSInfo = externalSignature.Sign(authenticatedAttributeBytes);
                sgn.SetExternalDigest(secondSInfo, null, externalSignature.GetEncryptionAlgorithm());
                secondSInfo = sgn.GetEncodedPKCS7(hash, null,
                    s1, crlBytes,
                    iTextSharp.text.pdf.security.CryptoStandard.CMS);

                if (fileAbs.Contains("||"))
                {
                    result = FileIDStr + "||" + System.Convert.ToBase64String(secondSInfo);
                }
                else
                {
                    result = FileIDStr + System.Convert.ToBase64String(secondSInfo);
                }
                ret.Code = "0";
                ret.Message = null;
                ret.Result = result;
                Globals.logger.Info(JsonConvert.SerializeObject(ret));
            }
            catch (Exception ex)
            {
                return HandleException(ex, ret);
            }
            finally
            {
                try
                {
                    privedor.Service.LogOutFromSlot();
                    sv.DisposeLibrary();
                }
                catch (Exception ex)
                {
                    Globals.logger.Error(ex.ToString());
                }
            }

            try
            {
                RSACryptoServiceProvider P11RSA = (RSACryptoServiceProvider)cert.PrivateKey;
                if (P11RSA != null)
                {
                    P11RSA.Clear();
                }
            }
            catch (Exception ex)
            {
                return HandleException(ex, ret);
            }
            return JsonConvert.SerializeObject(ret);
        }

        /// <summary>
        /// 签章
        /// </summary>
        public string GetPdfStdSealDataByPfx(string fileAbs, string pfxPath, string pfxpwd)
        {
            fileAbs = fileAbs.Replace("@", "+");
            fileAbs = fileAbs.Replace(" ", "+");
            Return ret = new Return();
            if (fileAbs == null || fileAbs.Equals("") || 
                pfxPath == null || pfxPath.Equals("") || 
                pfxpwd == null || pfxpwd.Equals("") || fileAbs.Length <= FILEIDLEN)
            {
                ret = UTCENUM.codeStr(CODECLA.E0x05000001.DES());
                Globals.logger.Error(JsonConvert.SerializeObject(ret));
                return JsonConvert.SerializeObject(ret);
            }
            string result = "";
            System.Security.Cryptography.X509Certificates.X509Certificate2 cert = null;
            string FileIDStr = "";
            byte[] secondSInfo = null;
            Org.BouncyCastle.X509.X509CertificateParser cp = null;
            Org.BouncyCastle.X509.X509Certificate[] chain = null;
            iTextSharp.text.pdf.security.IExternalSignature externalSignature = null;
            System.Collections.Generic.ICollection<byte[]> crlBytes = null;
            string hashAlgorithm = null;
            byte[] s1 = null;
            byte[] authenticatedAttributeBytes = null;
            byte[] hash = null;
            byte[] ext = null;
            try
            {
                try
                {
                    if (fileAbs.Contains("||"))
                    {
                        string[] array = fileAbs.Replace("||", "&").Split('&');
                        FileIDStr = array[0];
                        hash = System.Convert.FromBase64String(array[1]);
                    }
                    else
                    {
                        FileIDStr = fileAbs.Substring(0, FILEIDLEN);
                        hash = System.Convert.FromBase64String(fileAbs.Substring(FILEIDLEN));
                    }

                }
                catch (Exception ex)
                {
                    Globals.logger.Error(ex.ToString());
                    Globals.logger.Error("fileAbs:" + fileAbs);
                    ret = UTCENUM.codeStr(CODECLA.E0x05000005.DES());
                    return JsonConvert.SerializeObject(ret);
                }


                cert = new System.Security.Cryptography.X509Certificates.X509Certificate2
                    (pfxPath, pfxpwd);
                if (cert == null)
                {
                    ret = UTCENUM.codeStr(CODECLA.E0x05000003.DES());
                    return JsonConvert.SerializeObject(ret);
                }
                cp = new Org.BouncyCastle.X509.X509CertificateParser();
                chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(cert.RawData) };

                externalSignature = new iTextSharp.text.pdf.security.X509Certificate2Signature(cert, "SHA-1");

                hashAlgorithm = externalSignature.GetHashAlgorithm();
                PdfPKCS7 sgn = new iTextSharp.text.pdf.security.PdfPKCS7(null, chain, hashAlgorithm, false);
                DigestUtilities.GetDigest(hashAlgorithm);

                authenticatedAttributeBytes = sgn.getAuthenticatedAttributeBytes
                    (hash, s1, crlBytes,
                    iTextSharp.text.pdf.security.CryptoStandard.CMS);
             
                ext = externalSignature.Sign(authenticatedAttributeBytes);

                sgn.SetExternalDigest(ext, null, externalSignature.GetEncryptionAlgorithm());
                secondSInfo = sgn.GetEncodedPKCS7(hash, null,
                    s1, crlBytes,
                    iTextSharp.text.pdf.security.CryptoStandard.CMS);

                if (fileAbs.Contains("||"))
                {
                    result = FileIDStr + "||" + System.Convert.ToBase64String(secondSInfo);
                }
                else
                {
                    result = FileIDStr + System.Convert.ToBase64String(secondSInfo);
                }

                ret.Code = "0";
                ret.Message = null;
                ret.Result = result;
                Globals.logger.Info(JsonConvert.SerializeObject(ret));
            }
            catch (System.Security.Cryptography.CryptographicException cex)
            {
                return HandleException(cex, ret);
            }
            catch (Exception ex)
            {
                return HandleException(ex, ret);
            }
            try
            {
                RSACryptoServiceProvider P11RSA = (RSACryptoServiceProvider)cert.PrivateKey;
                if (P11RSA != null)
                {
                    P11RSA.Clear();
                }
            }
            catch (Exception ex)
            {
                return HandleException(ex, ret);
            }
            return JsonConvert.SerializeObject(ret);
        }
#endif
    }

}
