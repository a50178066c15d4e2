using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json.Linq;
using Xunit;
using ZalneLio;

namespace Security.Tests
{
    // SM2 on the SKF stand-in (stubs/SKF): the key's SM2 certificate and key in $UTCEKACI_DIR/sm2.
    public class SM2Tests
    {
        const string Pin = StandInKey.Pin;
        readonly StandInKey key = new StandInKey();
        readonly AdobeSeal seal = new AdobeSeal();
        readonly string sealPng = Path.Combine(StandInKey.RepoRoot, "stubs", "StandInServer", "data", "111", "seal.png");

        static X509Certificate2 SM2Cert => new X509Certificate2(Path.Combine(Environment.GetEnvironmentVariable("UTCEKACI_DIR"), "sm2", "sm2.cer"));

        static JObject Json(string s) => JObject.Parse(s);

        [Fact]
        public void AnSM2PdfSealVerifiesItsEnvelopeSigningTheByteRanges()
        {
            string pdf = PdfSealTests.NewPdf();
            string b64 = Convert.ToBase64String(File.ReadAllBytes(sealPng));
            string sealed_ = seal.DoPdfStdSealByKeyAtPosBase(pdf, Pin, SM2Cert, b64, 1, 300, 300);
            Assert.True("0" == (string)Json(sealed_)["Code"], sealed_);
            string verifyJson = seal.VerifySM2Seal(pdf);
            JObject verified = Json(verifyJson);
            Assert.True(verified["valid"] != null, verifyJson);
            Assert.Equal(1, (int)verified["valid"]);
            Assert.Equal(0, (int)verified["invalid"]);
            Assert.Equal("0", seal.SM2RSASealDetailsAndVerify(pdf, "Signature1"));

            // The envelope signs the SM3 digest of the signed byte ranges.
            using (var reader = new iTextSharp.text.pdf.PdfReader(pdf))
            {
                var dict = reader.AcroFields.GetSignatureDictionary("Signature1");
                string[] parts = dict.GetAsString(iTextSharp.text.pdf.PdfName.Contents).ToString().Split(new[] { "UTCSIG" }, StringSplitOptions.None);
                int[] range = dict.GetAsArray(iTextSharp.text.pdf.PdfName.Byterange).ArrayList.Select(n => ((iTextSharp.text.pdf.PdfNumber)n).IntValue).ToArray();
                byte[] file = File.ReadAllBytes(pdf);
                byte[] signedBytes = file.Skip(range[0]).Take(range[1]).Concat(file.Skip(range[2]).Take(range[3])).ToArray();
                JObject envelope = Json(new UTCCrypt.UTCCrypt().VerifyMsg(parts[1]));
                Assert.Equal("0", (string)envelope["Code"]);
                Assert.Equal(Org.BouncyCastle.Utilities.Encoders.Hex.ToHexString(Org.BouncyCastle.Security.DigestUtilities.CalculateDigest("SM3", signedBytes)), (string)envelope["Result"]);
                Assert.Equal(SM2Cert.RawData, new X509Certificate2(dict.GetAsString(iTextSharp.text.pdf.PdfName.Contents).GetOriginalBytes()).RawData);
            }
        }
    }
}
