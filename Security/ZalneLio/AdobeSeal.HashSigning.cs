/*
 * Builds detached CMS (PKCS#7) signature data for a PDF digest that a caller sends in, and also
 * signs whole PDF files on disk with a visible seal image. The digest methods share one pipeline.
 * They restore '+' characters in the Base64 input and split it into a key ID and a digest. They
 * then obtain an X509Certificate2 from a cache, a PKCS#11 key, a DN lookup, a PFX file or a Base64
 * PFX, wrap it in an iTextSharp PdfPkcs7, and sign the authenticated-attribute bytes. Finally they
 * return the encoded CMS behind the same key ID as a JSON-serialized Return. Input and certificate
 * failures return CODECLA error codes, and other exceptions go through HandleException. The
 * key-based methods call Service.LogOutFromSlot and DisposeLibrary in finally blocks, and the file
 * methods write to a separate output file, which they hand to UTCEnDe.ChangeFile only after
 * signing succeeds.
 */
using iTextSharp.text.pdf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using UTCCrypt;
using TorbeRio;
using privedor;
using Pridevio.Entities;
using Pridevio.Utils;
using UES.API;
using Pridevio.Cores;
using System.Net.NetworkInformation;
using System.Management;
using UTCEnDe = TorbeRio.PRIDEVIOEnDe;

namespace ZalneLio
{
    //对pdf文档签章
    public partial class AdobeSeal
    {
        /// <summary>
        /// 根据密钥DN获取pdf文档的印章数据（主要用于B/S 应用）
        /// </summary>
        /// <param name="fileAbs">印章数字摘要。格式：文档唯一编号（@ts@10位定长，内含文档上传时间戳）+文档摘要</param>
        /// <param name="pwd">pin码</param>
        /// <param name="keyDn">密钥dn</param>
        /// <returns>API封装值，Pdf文档签章值</returns>
        /// <api>AdobeSeal_GetPdfStdSealDataByKey_Obsolete</api>
        [Obsolete]
        public string GetPdfStdSealDataByKey_Obsolete(string fileAbs, string pwd, string keyDn)
        {
            // The raw input and DN are logged at Error level before any validation, so rejected
            // calls also leave a trace.
            Globals.logger.Error("签章数据：" + fileAbs + "||dn:" + keyDn);
            // Spaces and '@' are both turned back into '+', which Base64 uses and form-URL
            // decoding turns into a space. The replacement covers the whole string, so any '@' in
            // the key-ID prefix also becomes '+' and comes back that way in the result.
            fileAbs = fileAbs.Replace("@", "+");
            fileAbs = fileAbs.Replace(" ", "+");
            var _return = new Return();
            // Every argument must be non-empty, and fileAbs must be longer than FILEIDLEN so that
            // at least one character follows a fixed-length ID. Otherwise the method stops with
            // E0x05000001.
            if (null == fileAbs || fileAbs.Equals("") || null == pwd || pwd.Equals("")
                || null == keyDn || keyDn.Equals("") || fileAbs.Length <= FILEIDLEN)
            {
                _return = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(_return));
                return Newtonsoft.Json.JsonConvert.SerializeObject(_return);
            }
            
            // All working values are declared before the try so that the finally block can still
            // reach cert and local, whichever return path is taken.
            string fileAbsAdobe = "";
            X509Certificate2 cert = null;
            string keyID = "";
            byte[] Iresult = null;
            Org.BouncyCastle.X509.X509CertificateParser cp = null;
            Org.BouncyCastle.X509.X509Certificate[] chain = null;
           
            iTextSharp.text.pdf.security.IExternalSignature external = null;
           
            // Stays null throughout, so no CRL data is handed to PdfPkcs7 when the attributes or
            // the CMS are built.
            ICollection<byte[]> crlList = null;
            string hashAlgorithm = null;
            PdfPkcs7 pks = null;

            byte[] sh = null;
            byte[] bsig = null;

            byte[] fileAbsDigest = null;

            string sm2sign = string.Empty;
            string[] array3 = null;

            // Stays null if parsing fails. In that case the exception raised by DisposeLibrary in
            // the finally block is caught and logged there rather than escaping.
            Service local = null;
            try
            {
                try
                {                

                    // Two layouts are accepted. The first is 'id||base64Digest' with an optional
                    // third '||' segment: '||' is swapped for '&' and the text split, so any '&'
                    // already present also acts as a separator. The second is a
                    // FILEIDLEN-character ID followed directly by the Base64 digest. Example:
                    // 'A||QUJD' gives keyID 'A' and digest bytes 41 42 43.
                    if (fileAbs.Contains("||"))
                    {
                        array3 = fileAbs.Replace("||", "&").Split('&');
                        keyID = array3[0];
                        // A third segment, if present, stays in array3 and is signed separately on
                        // the ECC path.
                        fileAbsDigest = Convert.FromBase64String(array3[1]);                   
                    }
                    else 
                    {
                        keyID = fileAbs.Substring(0, FILEIDLEN);
                        string base64str= fileAbs.Substring(FILEIDLEN);
                        // array3 is rebuilt with exactly two entries, so the ECC branch treats
                        // this layout like a two-segment '||' input and takes its key-login path.
                        array3 = new string[] { keyID,base64str};
                        fileAbsDigest = Convert.FromBase64String(base64str);
                    }

                }
                catch (Exception ex)
                {                
                    // A missing second segment or bad Base64 is reported as E0x05000005 and never
                    // reaches the signing code.
                    Globals.logger.Error(ex.ToString());
                    Globals.logger.Error("fileAbs:" + fileAbs);
                    _return = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000005));
                    return Newtonsoft.Json.JsonConvert.SerializeObject(_return);
                }

                local = new Service();
                // A certificate cached under this DN by an earlier call is reused. Without one,
                // local.GetCertificateByP11 is asked for it.
                cert = (X509Certificate2)CacheUtil.Get(keyDn);
                if (null==cert)
                {
                   
                    cert = local.GetCertificateByP11(true);
                }

                //处理兼容状态签名
                if (null==cert)
                {                    
                    _return = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000003));
                    return Newtonsoft.Json.JsonConvert.SerializeObject(_return);
                }
                //处理兼容状态签名
                if (!(cert.SubjectName.Name == keyDn))
                {                  
                    _return = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000003));
                    return Newtonsoft.Json.JsonConvert.SerializeObject(_return);
                }
               
                // An ECC public key goes down the SM2 path. Any other key type is looked up again
                // by DN and signed through iTextSharp's X509Certificate2Signature.
                if (cert.PublicKey.Oid.FriendlyName == "ECC")
                {
                    // Only certificates that passed the DN check are cached, keyed by that DN.
                    CacheUtil.Set(keyDn, cert, 8);
                    cp = new Org.BouncyCastle.X509.X509CertificateParser();
                    // The chain holds only the signer certificate, converted from its DER bytes
                    // into a BouncyCastle object.
                    chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(cert.RawData) };
                    // The CMS will declare SHA-1, so the caller's digest has to be a SHA-1 value
                    // for a verifier to match it.
                    hashAlgorithm = "SHA1";

                    pks = new PdfPkcs7(null, chain, null, hashAlgorithm, false);
                    // Builds the DER of the signed attributes, with the caller's digest as
                    // messageDigest. sh is still null here, so no OCSP response goes in. These
                    // attribute bytes, not the digest itself, are what the key signs.
                    sh = pks.GetAuthenticatedAttributeBytes(fileAbsDigest, sh, crlList, iTextSharp.text.pdf.security.CryptoStandard.Cms);

                    // The attribute bytes are signed with SM2 using the PIN, and the raw signature
                    // value is kept in bsig.
                    bsig = CertUtils.SignHashBySM2(sh, pwd);

                    if (array3==null || array3.Length==0)
                    {
                        _return = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                        return Newtonsoft.Json.JsonConvert.SerializeObject(_return);
                    }
                    else if (array3.Length == 3)
                    {
                        // With a third segment, that text is signed as UTF-8 with the PIN. The
                        // result must be Base64, because it is decoded into the CMS below and also
                        // appended to the returned string.
                        sm2sign = CertUtils.SignMsgBySm2_2021(Encoding.UTF8.GetBytes(array3[2]),pwd);
                    }
                    else
                    {
                        // With only two segments there is no separate message. The key is logged
                        // into with the PIN, and SignMsg is then called with the DN as both of its
                        // first two arguments.
                        UTCCrypt.UTCCrypt _crypt = new UTCCrypt.UTCCrypt();
                        
                        if (string.IsNullOrEmpty(keyDn))
                        {
                            keyDn = cert.SubjectName.Name;
                        }
                        TorbeRio.Return _ukeyreturn = UTCKey.LoginKey(pwd);
                        // A failed PIN login returns the key's own Return as JSON and skips the
                        // rest.
                        if (_ukeyreturn.Code != "0")
                        {
                            return Pridevio.Utils.JsonUtil.Serialize(_ukeyreturn);
                        }

                        string signmsgJson = _crypt.SignMsg(keyDn,keyDn, UTCCrypt.UTCCrypt.SHA1);

                        // SignMsg replies with JSON. A non-zero Code is passed back unchanged, and
                        // otherwise Result holds the Base64 signature.
                        Return _signmsgJson = Pridevio.Utils.JsonUtil.Deserialize<Return>(signmsgJson);
                        //签名数据
                        if (_signmsgJson.Code != "0")
                        {
                            return signmsgJson;
                        }
                        else
                        {
                            sm2sign = _signmsgJson.Result.ToString();
                        }


                    }
                    string hashEncryptionAlgorithm = "RSA";
                    // Records bsig as the signer's value, together with the encryption algorithm
                    // name given just above.
                    pks.SetExternalDigest(bsig, null, hashEncryptionAlgorithm);
                    // Encodes the detached CMS around bsig, using the same caller digest and no
                    // timestamp client. The decoded sm2sign bytes go in as the third argument.
                    Iresult = pks.GetEncodedPkcs7(fileAbsDigest, null, Convert.FromBase64String(sm2sign), crlList, iTextSharp.text.pdf.security.CryptoStandard.Cms);
                    // The reply keeps the input layout. With '||' it is 'id||cms||sm2sign';
                    // otherwise it is the fixed-length ID followed directly by the Base64 CMS.
                    if (fileAbs.Contains("||"))
                    {
                        fileAbsAdobe = keyID + "||" + Convert.ToBase64String(Iresult) + "||"+sm2sign;
                    }
                    else
                    {
                        fileAbsAdobe = keyID + Convert.ToBase64String(Iresult);
                    }
                    _return.Code = "0";
                    _return.Message = null;
                    _return.Result = (object)fileAbsAdobe;
                    Globals.logger.Info(fileAbsAdobe);
                    

                    return JsonUtil.Serialize(_return);
                }
                else
                {
                    //跟LoginKey一致
                    cert = Service.GetSignerCertByDN(keyDn, false);
                    // The DN lookup here replaces the certificate found above, and a miss returns
                    // E0x05000003 before anything is cached.
                    if (null == cert)
                    {
                        _return = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000003));
                        return Newtonsoft.Json.JsonConvert.SerializeObject(_return);
                    }

                    CacheUtil.Set(keyDn, cert, 8);

                    cp = new Org.BouncyCastle.X509.X509CertificateParser();
                    chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(cert.RawData) };



                    // Signs with the certificate's private key using SHA-1. GetHashAlgorithm
                    // returns iTextSharp's name for that hash, so PdfPkcs7 declares the same
                    // algorithm.
                    external = new iTextSharp.text.pdf.security.X509Certificate2Signature(cert, "SHA-1");
                    hashAlgorithm = external.GetHashAlgorithm();

                    pks = new PdfPkcs7(null, chain, null, hashAlgorithm, false);

                    //得到签名属性集字节集合
                    sh = pks.GetAuthenticatedAttributeBytes(fileAbsDigest, sh, crlList, iTextSharp.text.pdf.security.CryptoStandard.Cms);

                    //数字签名，避免反复插拔UKEY
                    TorbeRio.Return r = Pridevio.Cores.UTCKey.LoginKey(pwd);
                    // A failed PIN login returns the key's Return as JSON before any signing is
                    // tried.
                    if (r.Code != "0")
                    {
                        return Pridevio.Utils.JsonUtil.Serialize(r);
                    }
                    // Signing happens only after a successful login, and it covers the attribute
                    // bytes rather than the raw digest.
                    bsig = external.Sign(sh);
                    // The encryption algorithm is read from the certificate's key, such as RSA,
                    // and stored with the signature value.
                    string hashEncryptionAlgorithm = external.GetEncryptionAlgorithm();
                    pks.SetExternalDigest(bsig, null, hashEncryptionAlgorithm);
                    // The digest, missing OCSP and missing CRLs match the earlier
                    // GetAuthenticatedAttributeBytes call. This matters because the attributes are
                    // rebuilt here, and bsig only verifies over identical bytes.
                    Iresult = pks.GetEncodedPkcs7(fileAbsDigest, null, null, crlList, iTextSharp.text.pdf.security.CryptoStandard.Cms);

                    if (fileAbs.Contains("||"))
                    {
                        fileAbsAdobe = keyID + "||" + Convert.ToBase64String(Iresult);
                    }
                    else
                    {
                        fileAbsAdobe = keyID + Convert.ToBase64String(Iresult);
                    }

                    _return.Code = "0";
                    _return.Message = null;
                    _return.Result = (object)fileAbsAdobe;
                    Globals.logger.Info(fileAbsAdobe);
                    return Newtonsoft.Json.JsonConvert.SerializeObject(_return);
                }
            }
            catch (CryptographicException ex)
            {                
                // Both catch clauses pass the exception and the current Return to HandleException
                // and return its string.
                return HandleException(ex, _return);
            }
            catch (Exception ex)
            {                
                return HandleException(ex, _return);
            }
            finally
            {
                // Runs on every exit, early returns included, so each call ends by logging out of
                // the slot and disposing the library. Failures here are only logged, so they
                // cannot replace the method's return value.
                try
                {
                    Service.LogOutFromSlot();
                    local.DisposeLibrary();
                }
                catch (Exception ex)
                {
                    Globals.logger.Error(ex.ToString());
                }

                try
                {
                    // If cert is null, or its private key is not an RSACryptoServiceProvider, an
                    // exception is thrown and swallowed. Clearing the key handle therefore happens
                    // only where the cast succeeds.
                    RSACryptoServiceProvider rsaProvider = (RSACryptoServiceProvider)cert.PrivateKey;
                    if (rsaProvider != null)
                        rsaProvider.Clear();
                }
                catch (Exception)
                {
                }
            }
            
        }
        
        /// <param name="fileAbs">印章数字摘要。格式：文档唯一编号（@ts@10位定长，内含文档上传时间戳）+文档摘要</param>
        /// <param name="pwd">无</param>
        /// <param name="keyDn">无</param>
        /// <returns>API封装值，Pdf文档签章值</returns>
        public string GetPdfStdSealDataByKey(string fileAbs, string pwd, string keyDn,string proID)
        {
            // The input is logged both before and after '+' restoration, so the effect of the
            // character mapping can be compared in the log.
            Globals.logger.Error("fileAbs:" + fileAbs);
            fileAbs = fileAbs.Replace("@", "+");
            fileAbs = fileAbs.Replace(" ", "+");
            Globals.logger.Error("fileAbs2:" + fileAbs);
            var _return = new Return();
            // Same preconditions as the other digest methods: no empty argument, and fileAbs
            // longer than FILEIDLEN. proID is not checked.
            if (null == fileAbs || fileAbs.Equals("") || null == pwd || pwd.Equals("")
                || null == keyDn || keyDn.Equals("") || fileAbs.Length <= FILEIDLEN)
            {
                _return = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(_return));
                return Newtonsoft.Json.JsonConvert.SerializeObject(_return);
            }
            Service local = null;
            string fileAbsAdobe = "";
            string keyID = "";
            byte[] Iresult = null;
            Org.BouncyCastle.X509.X509CertificateParser cp = null;
            Org.BouncyCastle.X509.X509Certificate[] chain = null;

            iTextSharp.text.pdf.security.IExternalSignature external = null;
            
            ICollection<byte[]> crlList = null;
            string hashAlgorithm = null;
            PdfPkcs7 pks = null;

            X509Certificate2 cert1 = null;
            byte[] sh = null;
            byte[] bsig = null;
            byte[] fileAbsDigest = null;

            try
            {
                try
                {
                    // Parses the same two layouts as the other digest methods. A third '||'
                    // segment is ignored here.
                    if (fileAbs.Contains("||"))
                    {
                        string[] array3 = fileAbs.Replace("||", "&").Split('&');
                        keyID = array3[0];
                        fileAbsDigest = Convert.FromBase64String(array3[1]);

                    }
                    else
                    {
                        keyID = fileAbs.Substring(0, FILEIDLEN);
                        fileAbsDigest = Convert.FromBase64String(fileAbs.Substring(FILEIDLEN));
                        
                    }

                }
                catch (Exception ex)
                {
                    
                    Globals.logger.Error(ex.ToString());
                    Globals.logger.Error("fileAbs:" + fileAbs);
                    _return = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000005));
                    return Newtonsoft.Json.JsonConvert.SerializeObject(_return);
                }
                
                // The certificate is looked up by DN on every call, with no cache and no ECC
                // branch.
                cert1 = Service.GetSignerCertByDN(keyDn, false);
                if (null == cert1)
                {
                    _return = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000003));
                    return Newtonsoft.Json.JsonConvert.SerializeObject(_return);
                }
                

                cp = new Org.BouncyCastle.X509.X509CertificateParser();
                chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(cert1.RawData) };

                

                external = new iTextSharp.text.pdf.security.X509Certificate2Signature(cert1, "SHA-1");
                hashAlgorithm = external.GetHashAlgorithm();

                pks = new PdfPkcs7(null, chain, null, hashAlgorithm, false);
                Org.BouncyCastle.Crypto.IDigest msgDigest = Org.BouncyCastle.Security.DigestUtilities.GetDigest(hashAlgorithm);

                //得到签名属性集字节集合
                sh = pks.GetAuthenticatedAttributeBytes(fileAbsDigest, sh, crlList, iTextSharp.text.pdf.security.CryptoStandard.Cms);

                //数字签名，避免反复插拔UKEY
                local = new Service();
                string resultLogin = null;
                try
                {
                    // The PIN and proID go to GetLisenceAndProWithLogout, which replies with JSON.
                    // Signing continues only if the text of Result is exactly "true"; any other
                    // reply is returned to the caller unchanged.
                    resultLogin = local.GetLisenceAndProWithLogout(pwd, proID);
                    Newtonsoft.Json.Linq.JObject resultObj = (Newtonsoft.Json.Linq.JObject)Newtonsoft.Json.JsonConvert.DeserializeObject(resultLogin);
                    // If the reply has no Result key, the indexer gives null and ToString throws,
                    // which the inner catch turns into a HandleException reply.
                    if (!resultObj["Result"].ToString().Equals("true"))
                    {
                        Globals.logger.Info(resultLogin);
                        return resultLogin;
                    }
                }
                catch (Exception ex)
                {
                    return HandleException(ex, _return);
                }
                // Signs the attribute bytes with the certificate's key only after the check above
                // has passed.
                bsig = external.Sign(sh);

                string hashEncryptionAlgorithm = external.GetEncryptionAlgorithm();
                pks.SetExternalDigest(bsig, null, hashEncryptionAlgorithm);
                // Encodes with the same digest, no OCSP and no CRLs as the attribute step, so the
                // signature matches the rebuilt attributes.
                Iresult = pks.GetEncodedPkcs7(fileAbsDigest, null, null, crlList, iTextSharp.text.pdf.security.CryptoStandard.Cms);

                // With '||' the reply is 'id||cms'; otherwise the ID comes directly before the
                // Base64 CMS.
                if (fileAbs.Contains("||"))
                {
                    fileAbsAdobe = keyID + "||" + Convert.ToBase64String(Iresult);
                }
                else
                {
                    fileAbsAdobe = keyID + Convert.ToBase64String(Iresult);
                }
                
                _return.Code = "0";
                _return.Message = null;
                _return.Result = (object)fileAbsAdobe;
                Globals.logger.Info(Newtonsoft.Json.JsonConvert.SerializeObject(_return));
            }
            catch (Exception ex)
            {                
                return HandleException(ex, _return);
            }
            finally
            {
                try
                {
                    // Runs on every exit. Errors from logging out or disposing are only logged, so
                    // a successful result still reaches the return statement below.
                    Service.LogOutFromSlot();
                    local.DisposeLibrary();
                    
                }
                catch (Exception ex)
                {
                    Globals.logger.Error(ex.ToString());
                }
            }
            
            // Reached only after the try completes without returning, so _return carries Code "0"
            // and the CMS string.
            return Newtonsoft.Json.JsonConvert.SerializeObject(_return);
        }
        
        /// <summary>
        /// 根据密钥PFX获取pdf文档的印章数据（主要用于B/S 应用）
        /// </summary>
        /// <param name="fileAbs">印章数字摘要。格式：文档唯一编号（@ts@10位定长，内含文档上传时间戳）+文档摘要</param>
        /// <param name="pfxPath">pfx路径</param>
        /// <param name="pfxpwd">pwd密码</param>
        /// <returns>印章数据json结果.eg:{"Code":0,"Message":null,"Result":印章数据}</returns>
        public string GetPdfStdSealDataByPfx(string fileAbs, string pfxPath, string pfxpwd)
        {
            // Only fileAbs gets the '+' restoration. pfxPath is used as given.
            fileAbs = fileAbs.Replace("@", "+");
            fileAbs = fileAbs.Replace(" ", "+");
            var _return = new Return();
            // Both PFX arguments must be non-empty, and fileAbs must be longer than FILEIDLEN.
            if (null == fileAbs || fileAbs.Equals("") || null == pfxPath || pfxPath.Equals("") || null == pfxpwd
                || pfxpwd.Equals("") || fileAbs.Length <= FILEIDLEN)
            {
                _return = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(_return));
                return Newtonsoft.Json.JsonConvert.SerializeObject(_return);
            }

            string fileAbsAdobe = "";
            X509Certificate2 cert = null;
            string keyID = "";
            byte[] Iresult = null;

            Org.BouncyCastle.X509.X509CertificateParser cp = null;
            Org.BouncyCastle.X509.X509Certificate[] chain = null;

            iTextSharp.text.pdf.security.IExternalSignature external = null;

            ICollection<byte[]> crlList = null;
            string hashAlgorithm = null;
            PdfPkcs7 pks = null;

            byte[] sh = null;
            byte[] bsig = null;

            byte[] fileAbsDigest = null;

            try
            {
                // Parsing has its own try, so a malformed digest returns E0x05000005 before the
                // PFX file is opened.
                if (fileAbs.Contains("||"))
                {

                    string[] array3 = fileAbs.Replace("||", "&").Split('&');
                    keyID = array3[0];
                    fileAbsDigest = Convert.FromBase64String(array3[1]);
                    
                }
                else
                {
                    keyID = fileAbs.Substring(0, FILEIDLEN);
                    fileAbsDigest = Convert.FromBase64String(fileAbs.Substring(FILEIDLEN));
                    
                }
            }
            catch (Exception ex)
            {

                Globals.logger.Error(ex.ToString());
                Globals.logger.Error("fileAbs:" + fileAbs);
                _return = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000005));
                return Newtonsoft.Json.JsonConvert.SerializeObject(_return);
            }

            try
            {
                // Loads the certificate and private key from the PFX file. A wrong password or an
                // unreadable file throws, and the error goes to HandleException.
                cert = new X509Certificate2(pfxPath, pfxpwd);
                if (null == cert)
                {
                    _return = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000003));
                    return Newtonsoft.Json.JsonConvert.SerializeObject(_return);
                }

                cp = new Org.BouncyCastle.X509.X509CertificateParser();
                chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(cert.RawData) };



                // The PFX key signs with SHA-1, so the caller's digest has to be SHA-1 as well.
                external = new iTextSharp.text.pdf.security.X509Certificate2Signature(cert, "SHA-1");
                hashAlgorithm = external.GetHashAlgorithm();

                pks = new PdfPkcs7(null, chain, null, hashAlgorithm, false);
                Org.BouncyCastle.Crypto.IDigest msgDigest = Org.BouncyCastle.Security.DigestUtilities.GetDigest(hashAlgorithm);

                //得到签名属性集字节集合
                sh = pks.GetAuthenticatedAttributeBytes(fileAbsDigest, sh, crlList, iTextSharp.text.pdf.security.CryptoStandard.Cms);
                // Signs straight away with the key loaded from the PFX; no PIN login or slot
                // handling is involved.
                bsig = external.Sign(sh);
                string hashEncryptionAlgorithm = external.GetEncryptionAlgorithm();
                pks.SetExternalDigest(bsig, null, hashEncryptionAlgorithm);
                Iresult = pks.GetEncodedPkcs7(fileAbsDigest, null, null, crlList, iTextSharp.text.pdf.security.CryptoStandard.Cms);

                // The reply keeps the input layout: 'id||cms' or the ID followed directly by the
                // CMS.
                if (fileAbs.Contains("||"))
                {
                    fileAbsAdobe = keyID + "||" + Convert.ToBase64String(Iresult);

                }
                else
                {
                    fileAbsAdobe = keyID + Convert.ToBase64String(Iresult);
                }
                _return.Code = "0";
                _return.Message = null;
                _return.Result = (object)fileAbsAdobe;
                Globals.logger.Info(Newtonsoft.Json.JsonConvert.SerializeObject(_return));
            }
            catch (CryptographicException ex)
            {
                return HandleException(ex, _return);
            }
            catch (Exception ex)
            {
                return HandleException(ex, _return);
            }
            // Reached only on success, because both catch blocks return. cert is therefore loaded
            // here, and a failed cast or clear is only logged.
            try
            {
                RSACryptoServiceProvider rsaProvider = (RSACryptoServiceProvider)cert.PrivateKey;
                if (rsaProvider != null)
                    rsaProvider.Clear();
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex.ToString());
            }

            return Newtonsoft.Json.JsonConvert.SerializeObject(_return);
        }

        /// <summary>
        /// 根据密钥PFX（BASE64编码后）获取pdf文档的印章数据（主要用于B/S 应用）
        /// </summary>
        /// <param name="fileAbs">印章数字摘要。格式：文档唯一编号（@ts@10位定长，内含文档上传时间戳）+文档摘要</param>
        /// <param name="pfxBase64">pfxBase64编码</param>
        /// <param name="pfxpwd">pwd密码</param>
        /// <returns>印章数据json结果.eg:{"Code":0,"Message":null,"Result":印章数据}</returns>
        public string GetPdfStdSealDataByPfxBase64(string fileAbs, string pfxBase64, string pfxpwd)
        {
            fileAbs = fileAbs.Replace("@", "+");
            fileAbs = fileAbs.Replace(" ", "+");
            // The PFX text gets the same '+' restoration as the digest, so its Base64 survives URL
            // decoding.
            pfxBase64 = pfxBase64.Replace("@", "+");
            pfxBase64 = pfxBase64.Replace(" ", "+");
            var _return = new Return();
            if (null == fileAbs || fileAbs.Equals("") || null == pfxBase64 || pfxBase64.Equals("") || null == pfxpwd
                || pfxpwd.Equals("") || fileAbs.Length <= FILEIDLEN)
            {
                _return = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000001));
                Globals.logger.Error(Newtonsoft.Json.JsonConvert.SerializeObject(_return));
                return Newtonsoft.Json.JsonConvert.SerializeObject(_return);
            }

            string fileAbsAdobe = "";
            X509Certificate2 cert = null;
            string keyID = "";
            byte[] Iresult = null;

            Org.BouncyCastle.X509.X509CertificateParser cp = null;
            Org.BouncyCastle.X509.X509Certificate[] chain = null;

            iTextSharp.text.pdf.security.IExternalSignature external = null;

            ICollection<byte[]> crlList = null;
            string hashAlgorithm = null;
            PdfPkcs7 pks = null;

            byte[] sh = null;
            byte[] bsig = null;

            byte[] fileAbsDigest = null;

            try
            {
                // Same two layouts as GetPdfStdSealDataByPfx. A failure returns E0x05000005 before
                // the PFX is decoded.
                if (fileAbs.Contains("||"))
                {

                    string[] array3 = fileAbs.Replace("||", "&").Split('&');
                    keyID = array3[0];
                    fileAbsDigest = Convert.FromBase64String(array3[1]);
                    
                }
                else
                {
                    keyID = fileAbs.Substring(0, FILEIDLEN);                   
                    fileAbsDigest = Convert.FromBase64String(fileAbs.Substring(FILEIDLEN));
                    
                }
            }
            catch (Exception ex)
            {

                Globals.logger.Error(ex.ToString());
                Globals.logger.Error("fileAbs:" + fileAbs);
                _return = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000005));
                return Newtonsoft.Json.JsonConvert.SerializeObject(_return);
            }

            try
            {
                // Decodes the PFX bytes and loads the certificate and key from memory. Bad Base64
                // or a wrong password throws, and the error goes to HandleException.
                cert = new X509Certificate2(Convert.FromBase64String(pfxBase64), pfxpwd);
                if (null == cert)
                {
                    _return = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000003));
                    return Newtonsoft.Json.JsonConvert.SerializeObject(_return);
                }

                cp = new Org.BouncyCastle.X509.X509CertificateParser();
                chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(cert.RawData) };



                // Same SHA-1 signing as the file-based PFX variant; only the source of the PFX
                // bytes differs.
                external = new iTextSharp.text.pdf.security.X509Certificate2Signature(cert, "SHA-1");
                hashAlgorithm = external.GetHashAlgorithm();

                pks = new PdfPkcs7(null, chain, null, hashAlgorithm, false);
                Org.BouncyCastle.Crypto.IDigest msgDigest = Org.BouncyCastle.Security.DigestUtilities.GetDigest(hashAlgorithm);

                //得到签名属性集字节集合
                sh = pks.GetAuthenticatedAttributeBytes(fileAbsDigest, sh, crlList, iTextSharp.text.pdf.security.CryptoStandard.Cms);
                bsig = external.Sign(sh);
                string hashEncryptionAlgorithm = external.GetEncryptionAlgorithm();
                pks.SetExternalDigest(bsig, null, hashEncryptionAlgorithm);
                Iresult = pks.GetEncodedPkcs7(fileAbsDigest, null, null, crlList, iTextSharp.text.pdf.security.CryptoStandard.Cms);

                // The reply is 'id||cms' with '||', or the ID followed directly by the CMS
                // otherwise.
                if (fileAbs.Contains("||"))
                {
                    fileAbsAdobe = keyID + "||" + Convert.ToBase64String(Iresult);

                }
                else
                {
                    fileAbsAdobe = keyID + Convert.ToBase64String(Iresult);
                }
                _return.Code = "0";
                _return.Message = null;
                _return.Result = (object)fileAbsAdobe;
                Globals.logger.Info(Newtonsoft.Json.JsonConvert.SerializeObject(_return));
            }
            catch (CryptographicException ex)
            {
                return HandleException(ex, _return);
            }
            catch (Exception ex)
            {
                return HandleException(ex, _return);
            }
            // Reached only on success, so cert is loaded. Errors from the cast or from Clear are
            // logged and do not change the result.
            try
            {
                RSACryptoServiceProvider rsaProvider = (RSACryptoServiceProvider)cert.PrivateKey;
                if (rsaProvider != null)
                    rsaProvider.Clear();
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex.ToString());
            }

            return Newtonsoft.Json.JsonConvert.SerializeObject(_return);
        }

        /// <summary>
        /// 签署PDF文档（Base64编码模式）
        /// </summary>
        /// <param name="sourcefile">待签署的PDF文件 物理路径</param>
        /// <param name="PfxFileName">个人数字证书 名称（路径）</param>
        /// <param name="PfxPassword">证书access password</param>
        /// <param name="imgpath">印章</param>
        /// <param name="page">印章位置的页码</param>
        /// <param name="x">横坐标</param>
        /// <param name="y">纵坐标</param>
        /// <returns>成功返回200，失败返回异常信息</returns>
        public string SignWithPFXCert(string sourcefile, string PfxFileName, string PfxPassword, string imgpath, int page, float x, float y)
        {
            // The value returned by UTCEnDe.transportPic, not the original argument, is what
            // Image.GetInstance later loads.
            imgpath = UTCEnDe.transportPic(imgpath);
            string result = "200";
            X509Certificate2 cert = null;
            string inputPath = sourcefile;
            // Output goes to a sibling file: 'a.pdf' is signed into 'a.pdf-Signed.pdf'. That file
            // is then passed to ChangeFile together with the source path.
            string outPath = sourcefile + "-Signed.pdf";
            FileStream output = null;
            try
            {
                
                cert = new X509Certificate2(PfxFileName, PfxPassword);
                Org.BouncyCastle.X509.X509CertificateParser cp = new Org.BouncyCastle.X509.X509CertificateParser();
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(cert.RawData) };
                output = new FileStream(outPath, FileMode.Create);

                // Whole-file signing uses SHA-256, unlike the SHA-1 digest methods.
                iTextSharp.text.pdf.security.IExternalSignature external = new iTextSharp.text.pdf.security.X509Certificate2Signature(cert, "SHA-256");
                iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(inputPath);

                // '\0' keeps the PDF version, null keeps the temporary data in memory, and true
                // appends the signature as an incremental update, so earlier revisions stay
                // intact.
                iTextSharp.text.pdf.PdfSignatureAppearance p7signatureAppearance = iTextSharp.text.pdf.PdfStamper.CreateSignature(reader, output, '\0', null, true).SignatureAppearance;
                p7signatureAppearance.Reason = "";
                p7signatureAppearance.Location = "";
                p7signatureAppearance.SignatureRenderingMode = iTextSharp.text.pdf.UTCPdfSignatureAppearance.RenderingMode.DESCRIPTION;
                iTextSharp.text.Image img = iTextSharp.text.Image.GetInstance(imgpath);

                // Uses the rotated page size, so the coordinates refer to the page as it is
                // displayed.
                iTextSharp.text.Rectangle pageSize = reader.GetPageSizeWithRotation(page);
                float pageWidth = pageSize.Width;
                float pageHeight = pageSize.Height;

                // An x below 1 (other than -1) means fractional coordinates. Both values are
                // scaled by the page size, and y is turned from a top-down offset into PDF's
                // bottom-up space, less the scaled image height. Example: on a 600×800 page with
                // x=0.5, y=0.25, an image height of 100 and sealScale 1, x becomes 300 and y
                // becomes 800-200-100=500.
                if (x < 1 && x != -1)
                {
                    x = pageWidth * x;
                    y = pageHeight * y;
                    y = pageHeight - y - img.Height * sealScale;
                }
                else
                {
                    // In absolute mode -1 selects a default. x becomes 300 points left of the
                    // right edge, and y becomes 100 from the bottom with no flip. Any other y is a
                    // top-down offset flipped as in the fractional case.
                    if (x == -1)
                    {
                        x = pageWidth - 300;
                    }
                    if (y == -1)
                    {
                        y = 100;
                    }
                    else
                    {
                        y = pageHeight - y - img.Height * sealScale;
                    }
                }

                // Moves the rectangle left by half the scaled width and up by half the scaled
                // height. Example: x=300, y=500, an 80×100 image and sealScale 1 give a rectangle
                // from (260,550) to (340,650).
                x = x - ((img.Width * sealScale) / 2);
                y = y + ((img.Height * sealScale) / 2);

                // Adds the page box origin, so a page whose box does not start at 0,0 still gets
                // the seal inside its visible area.
                x = x + pageSize.Left;
                y = y + pageSize.Bottom;

                // The field rectangle is the scaled image size. GetNewSigName supplies a signature
                // field name not yet used in the document.
                p7signatureAppearance.SetVisibleSignature(new iTextSharp.text.Rectangle(x, y, x + img.Width * sealScale, y + img.Height * sealScale), page, p7signatureAppearance.GetNewSigName());
                p7signatureAppearance.SignatureGraphic = img;
                // This is the last mode assigned before signing, so it replaces the DESCRIPTION
                // mode set above.
                p7signatureAppearance.SignatureRenderingMode = iTextSharp.text.pdf.UTCPdfSignatureAppearance.RenderingMode.GRAPHIC;

                // Signs a detached CMS with the PFX key and writes the result to the output
                // stream. No CRL, OCSP or timestamp source is given.
                iTextSharp.text.pdf.security.MakeSignature.SignDetached(p7signatureAppearance, external, chain, null, null, null, 1,
                    iTextSharp.text.pdf.security.CryptoStandard.Cms);
                // ChangeFile receives the signed file and the source path only when signing did
                // not throw.
                UTCEnDe.ChangeFile(outPath, inputPath);
            }
            catch (Exception e)
            {
                // The output stream is closed before the partial file is deleted, because an open
                // FileStream would block File.Delete.
                if (output != null)
                    output.Close();
                File.Delete(outPath);
                // Errors are returned, not thrown, as message, source and stack trace joined by
                // '||'. "200" is returned only on success.
                result = e.Message + "||" + e.Source + "||" + e.StackTrace;
            }
            // Runs after both success and failure. cert is null only when the PFX failed to load.
            if (cert != null)
            {
                RSACryptoServiceProvider rsaProvider = (RSACryptoServiceProvider)cert.PrivateKey;
                if (rsaProvider != null)
                    rsaProvider.Clear();
            }
            return result;
        }
        
        /// <summary>
        /// 签署PDF文档（Base64编码模式）
        /// </summary>
        /// <param name="sourcefile">待签署的PDF文件 物理路径</param>
        /// <param name="cert">个人数字证书</param>
        /// <param name="imgpath">印章</param>
        /// <param name="page">印章位置的页码</param>
        /// <param name="x">横坐标</param>
        /// <param name="y">纵坐标</param>
        /// <returns>成功返回200，失败返回异常信息</returns>
        public string SignWithCertWithoutRestore1(string sourcefile, X509Certificate2 cert, string imgpath, int page, float x, float y)
        {
            imgpath = UTCEnDe.transportPic(imgpath);
            string result = "200";
            // GetTempFileName creates an empty file, which FileMode.Create below overwrites with
            // the signed output.
            string temppath = System.IO.Path.GetTempFileName();//生成临时文件全名

            string inputPath = sourcefile;
            string outPath = temppath;

            iTextSharp.text.pdf.PdfReader reader=null;
            FileStream output = null;
            iTextSharp.text.pdf.PdfStamper stamper = null;
            try
            {
                
                Org.BouncyCastle.X509.X509CertificateParser cp = new Org.BouncyCastle.X509.X509CertificateParser();
                Org.BouncyCastle.X509.X509Certificate[] chain = new Org.BouncyCastle.X509.X509Certificate[] { cp.ReadCertificate(cert.RawData) };
                output = new FileStream(temppath, FileMode.Create);

                iTextSharp.text.pdf.security.IExternalSignature external = new iTextSharp.text.pdf.security.X509Certificate2Signature(cert, "SHA-256");
                reader = new iTextSharp.text.pdf.PdfReader(inputPath);


                // The stamper is kept in a variable so that the catch block can close it along
                // with the stream and the reader.
                stamper = iTextSharp.text.pdf.PdfStamper.CreateSignature(reader, output, '\0', null, true);
                iTextSharp.text.pdf.PdfSignatureAppearance p7signatureAppearance = stamper.SignatureAppearance;
                iTextSharp.text.Image img = iTextSharp.text.Image.GetInstance(imgpath);
                iTextSharp.text.Rectangle pageSize = reader.GetPageSizeWithRotation(page);
                float pageWidth = pageSize.Width;
                float pageHeight = pageSize.Height;

                // Uses the same placement rules as SignWithPFXCert: fractions when x is below 1
                // and not -1, -1 for the defaults, and top-down offsets otherwise.
                if (x < 1 && x != -1)
                {
                    x = pageWidth * x;
                    y = pageHeight * y;
                    y = pageHeight - y - img.Height * sealScale;
                }
                else
                {
                    if (x == -1)
                    {
                        x = pageWidth - 300;
                    }
                    if (y == -1)
                    {
                        y = 100;
                    }
                    else
                    {
                        y = pageHeight - y - img.Height * sealScale;
                    }
                }
                x = x - ((img.Width * sealScale) / 2);
                y = y + ((img.Height * sealScale) / 2);

                x = x + pageSize.Left;
                y = y + pageSize.Bottom;

                // The computed position, seal image, appearance, signer and chain are all handed
                // to AllPagesSignatureContainer. As the external container, it produces the
                // signature bytes itself.
                AllPagesSignatureContainer p = new AllPagesSignatureContainer(x, y,img, p7signatureAppearance, external, chain);
                

               

                //自定义签名容器
                iTextSharp.text.pdf.security.MakeSignature.SignExternalContainer(p7signatureAppearance, p, 8192);

                

                // The temporary file is passed to ChangeFile together with the source path only
                // after the container has signed without error.
                UTCEnDe.ChangeFile(outPath, inputPath);
            }
            catch (Exception e)
            {
                // Closes the stamper, the stream and the reader in that order, so that the
                // temporary file can be deleted.
                if (stamper != null)
                    stamper.Close();
                if (output != null)
                    output.Close();
                if (reader != null)
                    reader.Close();

                File.Delete(outPath);
                // The error is returned as message, source and stack trace joined by '||'.
                result = e.Message + "||" + e.Source + "||" + e.StackTrace;
            }
            return result;
        }

        /// <summary>
        /// Public entry point that forwards to UESealAPI's method of the same name with an empty
        /// final argument and returns its reply unchanged.
        /// </summary>
        public string DoPdfStdSealByKeyAllPage(string sourcefile, string sealPath, string keyPin, string keyDn, string reason, string location,float x,float y)
        {
            UESealAPI ureal = new UESealAPI("");
            return ureal.DoPdfStdSealByKeyAllPage(sourcefile, sealPath, keyPin, keyDn, reason, location, x, y, "");
        }

        /// <summary>
        /// 页面签章（ukey密码）
        /// </summary>
        /// <param name="sourcefile"></param>
        /// <param name="sealPath"></param>
        /// <param name="keyPin"></param>
        /// <param name="keyDn"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        internal string DoPdfStdSealByKeyAllPage(string sourcefile, string sealPath, string keyPin, string keyDn, string reason, string location, float x, float y,string sigAlg)
        {
            /** 判读请求参数 */
            if (UVars.CheckParmEmpty(sourcefile, sealPath, keyPin, keyDn))
            {
                // Any empty required argument ends the call with E0x05000001 before the key is
                // touched.
                return UReturn.ErrJsonResult(CODECLA.E0x05000001);
            }

            // The extension check is case-insensitive and only looks at the last three characters:
            // 'a.pdf' and 'A.PDF' pass, 'a.doc' gets E0x05000007.
            if (!sourcefile.ToUpper().EndsWith("PDF"))
            {
                return UReturn.ErrJsonResult(CODECLA.E0x05000007);
            }
            Globals.logger.Error("进来盖章:DoPdfStdSealByKeyAllPage:"+keyDn);

            X509Certificate2 cert = null;
            // GetSignerCertUKey returns "OK" and the certificate through cert on success. Any
            // other string is an error reply, which is passed back as it is.
            string signerCertJson = CertUtils.GetSignerCertUKey(sigAlg, keyDn, out cert);
            if (signerCertJson != "OK")
            {
                return signerCertJson;
            }

            //图片转换为base64文本
            string sealData = Convert.ToBase64String(File.ReadAllBytes(sealPath));

            // The actual stamping continues in DoPdfStdSealByKeyAllPageBase64 with the certificate
            // found above and the PIN.
            return DoPdfStdSealByKeyAllPageBase64(sourcefile, sealData, keyPin, cert, reason, location, x, y);
        }
    }
}
