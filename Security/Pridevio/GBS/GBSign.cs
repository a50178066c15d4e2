/*
 * Produces and checks document-level signatures for the stored electronic seals. OES_Digest hashes
 * Base64 document data with SM3, optionally with key-based pretreatment, or otherwise with SHA-1.
 * OES_Sign looks up the seal built by GBESe, wraps it with the digest into the to-be-signed
 * structure, and signs that either on the SM2 key or with a certificate from the store. OES_Verify
 * decodes a finished signature and checks it with the matching algorithm. Results go back through
 * ZalneLio.UReturn as Base64 payloads or error codes.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Pridevio.Entities;
using Pridevio.GBS.Ses.V4;
using Pridevio.Security;
using PridevioEUkey = Pridevio.Entities.UtcEUkey;
using Pridevio.Utils;
using Org.BouncyCastle.Asn1;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Crypto.Parameters;
using Pridevio.Utils.NLog;

namespace Pridevio.GBS
{
    internal class GBSign
    {
        public ZalneLio.Return SignHashBySM2Key(byte[] hashData, string keyPin)
        {
            ZalneLio.SKF.SKFLM skf = new ZalneLio.SKF.SKFLM();
            byte[] x509cert = null;
            // Signs the given hash with the key opened by keyPin and fills x509cert with the key's
            // certificate; a null result is reported as a signing error.
            var signetval = skf.Asn1SignByKey(keyPin, hashData, ref x509cert, false,true);
            if (signetval == null)
            {
                return ZalneLio.UReturn.ErrResult(ZalneLio.CODECLA.E0x05100003, null);
            }
            // On success both values are returned Base64-encoded under the keys SigVal and
            // SigCert, and a null certificate becomes an empty string.
            return ZalneLio.UReturn.RtOK(new Dictionary<string, string>() { { "SigVal", GBUtil.ByteToBase64(signetval) }, { "SigCert", GBUtil.ByteToBase64(x509cert) } });
        }

        internal ZalneLio.Return OES_Digest(string puchData, string puchDigestMethod,bool bPretreatment=false,string keyPin="")
        {
            byte[] r = null;

            byte[] data = GBUtil.Base64ToByte(puchData);
            // The method-name check ignores case, and any value other than SM3 falls through to
            // SHA-1.
            if (puchDigestMethod.ToUpper() == "SM3")
            {
                if (bPretreatment)
                {
                    // ecclen starts at 32 and is passed by reference into Digest.
                    uint  ecclen=32;
                    byte[] publickkey=null;
                     ZalneLio.SKF.SKFLM skf = new ZalneLio.SKF.SKFLM();
                     string strcontname = "";
                     // If the container does not open, publickkey stays null and Digest is still
                     // called with it.
                     if (skf.SKF_OpenContainer(keyPin) == true)
                     {
                         publickkey = skf.SKF_ExportPublicKey(ref strcontname);
                         if (publickkey == null)
                             return ZalneLio.UReturn.ErrResult(ZalneLio.CODECLA.E0x05100002, null); 
                     }
                       r = skf.Digest(data,publickkey,1,ref ecclen,bPretreatment);  
                }  
                   else  
                       r = new SM().SM3Digest(data); 
            }
            else
                r = SHA1.Create().ComputeHash(GBUtil.Base64ToByte(puchData));//计算出文档摘要值
            // A null digest from any branch is reported as a digest error rather than an empty
            // success.
            if (r == null)
            {
                return ZalneLio.UReturn.ErrResult(ZalneLio.CODECLA.E0x05100004, null);
            }
            return ZalneLio.UReturn.RtOK(GBUtil.ByteToBase64(r));
        }

        /// <summary>
        /// 签署印章主入口
        /// </summary>
        /// <param name="puchSealId"></param>
        /// <param name="puchDocProperty"></param>
        /// <param name="puchDigestData"></param>
        /// <param name="puchSignMethod"></param>
        /// <param name="puchSignDateTime"></param>
        /// <param name="keyPin"></param>
        /// <returns></returns>
        internal ZalneLio.Return OES_Sign(string puchSealId, string puchDocProperty, string puchDigestData, string puchSignMethod, string puchSignDateTime, string keyPin)
        {
            // Seals come from GBESe's cache, which may be built from the key on first use; an
            // unknown seal ID stops here.
            var keys = GBESe.GetESealKey(keyPin);
            string msg;
            if (keys == null || !keys.ContainsKey(puchSealId))
            {
                return ZalneLio.UReturn.ErrResult(ZalneLio.CODECLA.E0x05100001, null);
            }
            //Get eSealKey

            byte[] seal = GBUtil.Base64ToByte(keys[puchSealId]);
            byte[] hash = GBUtil.Base64ToByte(puchDigestData);
            // puchSignDateTime goes straight into a GeneralizedTime, and the whole encoded seal is
            // embedded in the data to be signed.
            DerSequence tbsSign = GBESe.GetTbsSign(seal, hash, puchDocProperty, puchSignDateTime);
            byte[] signerData = null;
            byte[] signerCert = null;
            string certOid = null;
             // The method name is mapped through ToCertAlgorithm. An SM2-family OID selects the
             // key path; anything else, including RSA OIDs and unrecognized strings, uses the
             // certificate-store path.
             var algo=GBUtil.ToCertAlgorithm( puchSignMethod);
             if (algo == "SM2")
            { 
                var skf = new ZalneLio.SKF.SKFLM();
                // Here the key signs the encoded to-be-signed data itself and returns its
                // certificate in signerCert.
                signerData = skf.Asn1SignByKey(keyPin, tbsSign.GetEncoded(),ref signerCert,true,true);
                if (signerData == null || signerData.Length == 0)
                {
                    return ZalneLio.UReturn.ErrResult(ZalneLio.CODECLA.E0x05100003, null);
                }
                //先验证证书
                 X509Certificate2 signx =new X509Certificate2(signerCert ); 
                certOid = signx.SignatureAlgorithm.Value;
                if (!CertUtil.ValidX509Cert(signx, out msg))
                {
                    return ZalneLio.UReturn.ErrResult(ZalneLio.CODECLA.E0x05100020, null);
                }
          
            }
            else
            {
                // Looks up a store certificate matching the key's certificate DN, passing the
                // first argument through as given.
                var cert = CertUtil.GetAvailableSingleCert(128, PridevioEUkey.CertDn);
                if (cert == null)
                {
                    return ZalneLio.UReturn.ErrResult(ZalneLio.CODECLA.E0x05100002, null);
                }
                //先验证证书
                if (!CertUtil.ValidX509Cert(cert, out msg))
                {
                    return ZalneLio.UReturn.ErrResult(ZalneLio.CODECLA.E0x05100020, null);
                }
                //Get the signer

                signerData = new Sig().SignMsgPkcs1(tbsSign.GetEncoded(), cert);
                signerCert = cert.GetRawCertData();
                certOid = cert.SignatureAlgorithm.Value;
                if (signerData == null || signerData.Length == 0)
                {
                    return ZalneLio.UReturn.ErrResult(ZalneLio.CODECLA.E0x05100003, null);
                }
            }
            // No timestamp is added; the result is the Base64 DER of the full signature structure.
            return ZalneLio.UReturn.RtOK(GBUtil.ByteToBase64(GBESe.GetSeSign(tbsSign, signerCert, certOid, signerData, null).GetEncoded()));
        }

       /// <summary>
        /// 验证签章结果
       /// </summary>
       /// <param name="signedValue"></param>
       /// <returns></returns>
        internal bool OES_Verify(byte[] signedValue)
        {

            try
            {
                // Any parse or crypto failure below, including a non-EC key in an SM2 certificate,
                // lands in the catch and yields false.
                var seSign = SeSign.GetInstance(signedValue);
                var signCert = seSign.Cert.GetOctets();
                var signData = seSign.Signature.GetOctets();
                var signDataBytes = seSign.ToSign.GetEncoded();
                // The algorithm is chosen from the OID stored in the signature, not from the
                // certificate.
                if (GBUtil.ToCertAlgorithm( seSign.SignatureAlgId.Id) == "SM2")
                { return SMUtil.VerifySigner(signCert, signData, signDataBytes); }
                else
                {
                    var sig = new Sig();
                    var cert = new X509Certificate2(signCert);
                    // Non-SM2 signatures are verified as PKCS#1 over the encoded to-be-signed data
                    // with a fixed digest OID.
                    return sig.VerifyMsgPkcs1(signDataBytes, signData, cert, "1.3.14.3.2.26");
                }
             }
            catch (Exception ex)
            {
                Globals.logger.Error("OES_Verify,sigCert"+ex);
                return false;}
        }

    }
}
