/*
 * Verifies digital signatures in a PDF with iTextSharp. One overload checks a single named
 * signature and returns a status code or, on request, a JSON detail record. The other walks every
 * signature field and returns a JSON list of detail records, each tagged with its field name. Both
 * build their details through VerifyMoreData, which adds the verify flag, signing time, digest
 * algorithm and certificate data.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

using Pridevio.Utils;

using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.security;

namespace UES.PDF
{
    class PDFSeal
    {
        /// <summary>
        /// Returns "-2" when there are no form fields and "-3" when the named signature cannot be
        /// read. Otherwise it returns "0" for valid or "-1" for invalid, unless bMoreField asks for
        /// the JSON details instead.
        /// </summary>
        public string VerifyESeal(string pdfPath, string signatureName, bool bMoreField=false)
        {
            if (string.IsNullOrEmpty(pdfPath))
            {
                throw new Exception("PDF FilePath Param is Empty");
            }
            using (var reader = new PdfReader(pdfPath))
            {
                try
                {
                    var acroFields = reader.AcroFields;
                    if (acroFields == null)
                    {
                        return "-2";
                    }
                    PdfPkcs7 pkcs7 = acroFields.VerifySignature(signatureName);
                    if (pkcs7 == null)
                    {
                        return "-3";
                    }
                    var verify = pkcs7.Verify();
                    if (bMoreField)
                    {
                        return JsonUtil.Serialize(VerifyMoreData(pkcs7, verify));
                    }
                    return verify ? "0" : "-1" ;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    if (reader!= null)
                    {
                        reader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Returns "-2" when there are no form fields; otherwise it returns a JSON array, which is
        /// empty when no signature could be read. Fields whose signature yields no PKCS#7 object
        /// are skipped.
        /// </summary>
        public string VerifyESeal(string pdfPath)
        {
            if (string.IsNullOrEmpty(pdfPath))
            {
                throw new Exception("PDF FilePath Param is Empty");
            }
            using (var reader = new PdfReader(pdfPath))
            {
                try
                {
                    var acroFields = reader.AcroFields;
                    if (acroFields == null)
                    {
                        return "-2";
                    }
                    var sigs = new List<Dictionary<string, string>>();
                    List<string> names = new List<string>(acroFields.GetSignatureNames());
                    if (names != null || names.Count >  0)
                    {
                        foreach (var name in names)
                        {
                            PdfPkcs7 pkcs7 = acroFields.VerifySignature(name);
                            if (pkcs7 != null)
                            {
                                var verify = pkcs7.Verify();
                                // Each record carries its field name under sigFlag, so results can
                                // be matched back to their signature.
                                var sigVal = VerifyMoreData(pkcs7, verify);
                                sigVal.Add("sigFlag", name);
                                sigs.Add(sigVal);
                            }
                        }
                    }
                    return JsonUtil.Serialize(sigs);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }
        }

        //验证印章数据
        private Dictionary<string, string> VerifyMoreData(PdfPkcs7 pvs, bool verifyVal)
        {
            var result = new Dictionary<string, string>();
            result.Add("verify", verifyVal ? "T" : "F");
            // SignDate is formatted with the current culture, so this text varies with machine
            // settings.
            result.Add("sigTime", pvs.SignDate.ToString());
            result.Add("sigAlg", pvs.GetDigestAlgorithm());
            // The signing certificate is rebuilt as an X509Certificate2 to read its subject,
            // validity period and raw bytes.
            var cert = new X509Certificate2(pvs.SigningCertificate.GetEncoded());
            if (cert != null)
            {
                result.Add("dn", cert.Subject);
                // Stores the validity period as NotBefore and NotAfter joined by "--", both in the
                // current culture's date format.
                result.Add("aftertime", cert.NotBefore.ToString() + "--" + cert.NotAfter.ToString());
                result.Add("cert", Convert.ToBase64String(cert.RawData));
            }
            return result;
        }
    }
}
