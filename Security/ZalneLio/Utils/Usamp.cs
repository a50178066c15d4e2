/*
 * Reads and writes one custom entry in a PDF's document information dictionary using iTextSharp.
 * Gettxt opens the file with PdfReader, looks up the key, and can decrypt the stored text back to
 * UTF-8. Addtxt stamps a key/value pair in append mode, gathers the output in memory, then
 * overwrites the source file. Exceptions raised during PDF work are caught and returned as Return
 * objects.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.X509;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Pridevio.Utils;
using TorbeRio;
using iTextSharp.text.pdf;
using Pridevio.Entities;
using System.Security.Cryptography.X509Certificates;

namespace ZalneLio.Utils
{
    class Usamp
    {
        public Return Gettxt(string sourcefile
            , string key
            , bool needdec)
        {
            Return back = new Return();
            // A missing file is reported with its own error code before any PDF parsing is
            // attempted.
            if (!new FileInfo(sourcefile).Exists)
            {
                back = (UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000010)));
                return back;
            }
            try
            {
                using (PdfReader read = new PdfReader(sourcefile))
                {
                    IDictionary<string, string> info = read.Info;
                    // An absent key gets a different error code from a missing file, so callers
                    // can tell the two apart.
                    if (!info.ContainsKey(key)) 
                    {
                        back = (UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000016)));
                        return back;
                    }
                    string v = "";
                    info.TryGetValue(key, out v);
                    // A decryption failure returns a new exception Return instead of this object,
                    // so Code "0" reaches the caller only together with a result.
                    back.Code = "0";
                    if (needdec)
                    {
                        try
                        {
                            // The stored value is treated as encrypted text; the decrypted bytes
                            // are decoded as UTF-8.
                            byte[] dec_bt = PRIDEVIOEnDe.PRIDEVIODecryptToBytes(v);
                            v = Encoding.UTF8.GetString(dec_bt);
                        }
                        catch (Exception err)
                        {
                            return UReturn.RtException(err, "解密失败");
                        }
                    }
                    back.Result = v;
                    return back;
                }
            }
            catch (Exception sp)
            {
                return UReturn.RtException(sp);
            }
        }

        public Return Addtxt(string sourcefile
            , string key, string value)
        {
            Return back = new Return();
            byte[] buff = null;
            if (!new FileInfo(sourcefile).Exists)
            {
                return UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x05000010));
            }
            try
            {
                using (MemoryStream outs = new MemoryStream())
                {
                    using (PdfReader read = new PdfReader(sourcefile))
                    {
                        // The '\0' version argument keeps the file's PDF version, and append mode
                        // adds an incremental update after the original bytes.
                        using (PdfStamper stamp = new PdfStamper(read, outs, '\0', true))
                        {
                            System.util.NullValueDictionary<string, string> dic = new System.util.NullValueDictionary<string, string>();
                            // A null or empty key falls back to a fixed default key name.
                            if (string.IsNullOrEmpty(key))
                            {
                                key = "pridevio";
                            }
                            dic.Add(key, value);
                            stamp.MoreInfo = dic;
                        }
                    }
                    // The stamper and reader are disposed first, so the output is complete and the
                    // source file is released before it is overwritten.
                    buff = outs.ToArray();
                }
                UTCFn.WriteFile(buff, sourcefile);
                return UReturn.RtOK();
            }
            catch (Exception sp)
            {
                return UReturn.RtException(sp);
            }
        }
    }
}
