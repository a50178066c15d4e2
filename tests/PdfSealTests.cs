using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using iTextSharp.text.pdf;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Cms;
using Xunit;
using ZalneLio;

namespace Security.Tests
{
    // PDF sealing with the stand-in key through ZalneLio.AdobeSeal, as the library's example calls it:
    // the seal image is picture 11 on the key; each job leaves a file that verifies.
    public class PdfSealTests
    {
        const string Pin = StandInKey.Pin;
        readonly StandInKey key = new StandInKey();
        readonly AdobeSeal seal = new AdobeSeal();
        readonly string sealPng = Path.Combine(StandInKey.RepoRoot, "stubs", "StandInServer", "data", "111", "seal.png");

        public PdfSealTests()
        {
            // NordaRio's update check, run earlier in this process, leaves connections to the stand-in server open.
            System.Net.ServicePointManager.FindServicePoint(new Uri("http://127.0.0.1:18080")).ConnectionLimit = 64;
            // Rewrites picture 11 for every test, since DoPdfStdSealByKeyAtPos seals with it; the
            // result is not checked.
            key.Call("SetSealInfo", new { pin = Pin, num = "11", data = Convert.ToBase64String(File.ReadAllBytes(sealPng)), sealName = "seal", sealType = "seal" });
        }

        /// <summary>
        /// Read on each use, so it reflects the key's current certificates.
        /// </summary>
        string Dn => (string)key.Call("GetCertDn", "{}")["Result"][0]["SubjectName"];

        // The key's certificate as its CSP (CurrentUser\My) holds it.
        internal static X509Certificate2 StoreCert
        {
            get
            {
                // The first certificate with a private key. First throws if the store holds none,
                // and the store is never closed.
                X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
                store.Open(OpenFlags.ReadOnly);
                return store.Certificates.Cast<X509Certificate2>().First(c => c.HasPrivateKey);
            }
        }

        // Two A4 pages with the text "SEALHERE" at (72,400) on page 1 and (300,200) on page 2.
        internal static string NewPdf()
        {
            // Tm places each text run; "SEALHERE" follows its prefix on the same line.
            string[] pages = { "1 0 0 1 72 760 Tm (Contract) Tj 1 0 0 1 72 400 Tm (Party A: SEALHERE) Tj", "1 0 0 1 300 200 Tm (Party B: SEALHERE) Tj" };
            // Objects 1 and 2 are the catalog and page tree. Pages are 3 and 5, each followed by
            // its content stream (4 and 6), and the font is 7.
            var objs = new System.Collections.Generic.List<string> { "<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R 5 0 R] /Count 2 >>" };
            foreach (string text in pages)
            {
                string stream = "BT /F1 14 Tf " + text + " ET";
                // The page gets number Count + 1, so its stream is Count + 2: the first page is 3
                // and its stream 4.
                objs.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Contents " + (objs.Count + 2) + " 0 R /Resources << /Font << /F1 7 0 R >> >> >>");
                // A character count serves as the byte length because the stream is ASCII.
                objs.Add("<< /Length " + stream.Length + " >>\nstream\n" + stream + "\nendstream");
            }
            objs.Add("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>");
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new System.Collections.Generic.List<int>();
            // Character positions work as byte offsets: the text is ASCII, and File.WriteAllText
            // writes UTF-8 without a byte-order mark.
            for (int i = 0; i < objs.Count; i++) { offsets.Add(pdf.Length); pdf.Append(i + 1).Append(" 0 obj\n").Append(objs[i]).Append("\nendobj\n"); }
            int xref = pdf.Length;
            // Entry 0 heads the free list, so Size is 7 objects + 1 = 8.
            pdf.Append("xref\n0 ").Append(objs.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (int offset in offsets) pdf.Append(offset.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objs.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".pdf");
            File.WriteAllText(path, pdf.ToString());
            return path;
        }

        static JObject Json(string s) => JObject.Parse(s);

        static float[] Widgets(string pdf, string name)
        {
            // Five floats per widget: page, then lower-left x and y, then upper-right x and y.
            using (PdfReader reader = new PdfReader(pdf)) return reader.AcroFields.GetFieldPositions(name);
        }

        static string[] Valid(string verifyJson) => Json(verifyJson)["Result"].Select(s => (string)s["isValid"]).ToArray();

        [Fact]
        public void KeywordPositionsAreTheKeywordCentresFromThePageTop()
        {
            using (PdfReader reader = new PdfReader(NewPdf()))
            {
                // Each hit is {page, x, y from the top}.
                float[][] found = Pridevio.Cores.ZalneLio.findAllKeyStringPosition(reader, "SEALHERE").Cast<float[]>().ToArray();
                Assert.Equal(2, found.Length);
                Assert.Equal(new float[] { 1, 2 }, found.Select(f => f[0]));
                Assert.InRange(found[1][1], 300 + 60, 300 + 160);           // right of "Party B: "
                // 842 − 200 = 642 from the top, and up to 12 less for the glyph height.
                Assert.InRange(found[1][2], 842 - 200 - 12, 842 - 200);     // baseline 200 from the bottom
                Assert.Empty(Pridevio.Cores.ZalneLio.findAllKeyStringPosition(new PdfReader(NewPdf()), "ABSENT"));
            }
        }

        [Fact]
        public void SealAtPositionAndKeywordVerifyAndOnlyTheNewestIsRemoved()
        {
            string pdf = NewPdf();
            Assert.Equal("0", (string)Json(seal.DoPdfStdSealByKeyAtPos(pdf, Pin, 1, 300, 300))["Code"]);
            System.Threading.Thread.Sleep(1100);   // the newest seal is told by its signing time, in seconds
            Assert.Equal("0", (string)Json(seal.DoPdfStdSealByKeyAtKw(pdf, Pin, Dn, sealPng, "SEALHERE"))["Code"]);
            Assert.Equal(new[] { "Signature1", "Signature2" }, seal.GetAllSealNames(pdf));
            // 5 floats × 2 widgets: the keyword is on both pages.
            Assert.Equal(5 * 2, Widgets(pdf, "Signature2").Length);   // one signature, a widget on each page
            Assert.Equal(new[] { "True", "True" }, Valid(seal.VerifySeal(pdf)));
            // A missing keyword returns E0x05000009 instead of throwing.
            Assert.Equal("E0x05000009", (string)Json(seal.DoPdfStdSealByKeyAtKw(pdf, Pin, Dn, sealPng, "ABSENT"))["Code"]);

            string tampered = NewPdf();
            // ISO-8859-1 maps each byte to one character and back, so the signed bytes survive.
            // The edit keeps the length, so only the content changes.
            string text = Encoding.GetEncoding("ISO-8859-1").GetString(File.ReadAllBytes(pdf)).Replace("(Contract)", "(Contrbct)");
            File.WriteAllBytes(tampered, Encoding.GetEncoding("ISO-8859-1").GetBytes(text));
            Assert.Equal("E0x05000006", (string)Json(seal.VerifySeal(tampered))["Code"]);

            string rolledBack = NewPdf();
            File.Copy(pdf, rolledBack, true);
            // Done on a copy: removing the newest revision leaves Signature1 verifying.
            Assert.Equal("0", (string)Json(seal.DeleteSigBySealID(rolledBack, "Signature2"))["Code"]);
            Assert.Equal(new[] { "True" }, Valid(seal.VerifySeal(rolledBack)));

            Assert.False(seal.CheckSealNameIsLast(pdf, "Signature1"));
            // After both calls one valid signature remains, because the older seal is kept.
            Assert.Equal("300", seal.RemoveSealDetails(pdf, "Signature1"));
            Assert.Equal("200", seal.RemoveSealDetails(pdf, "Signature2"));
            Assert.Equal(new[] { "True" }, Valid(seal.VerifySeal(pdf)));
        }

        [Fact]
        public void SealAtAListOfPositionsOnEveryPageAndAcrossPages()
        {
            string b64 = Convert.ToBase64String(File.ReadAllBytes(sealPng));
            string any = NewPdf(), all = NewPdf(), straddle = NewPdf();
            // Both placements, on two pages, go into one signature.
            Assert.Equal("0", (string)Json(seal.DoPdfStdSealByKeyAnyWhere(any, Pin, StoreCert, b64, new ArrayList { new float[] { 1, 100, 150 }, new float[] { 2, 400, 300 } }, 1))["Code"]);
            Assert.Equal("0", (string)Json(seal.DoPdfStdSealByKeyAllPageBase64(all, b64, Pin, StoreCert, "r", "l", 400, 100, 1))["Code"]);
            Assert.Equal("0", (string)Json(seal.DoPdfStdSealByKeyQifengBase64(straddle, b64, Pin, StoreCert, "r", "l", 300))["Code"]);
            foreach (string pdf in new[] { any, all, straddle })
            {
                Assert.Equal(new[] { "True" }, Valid(seal.VerifySeal(pdf)));
                // Every fifth value is a widget's page number.
                Assert.Equal(new float[] { 1, 2 }, Widgets(pdf, "Signature1").Where((v, i) => i % 5 == 0).OrderBy(p => p));
            }
            float[] slices = Widgets(straddle, "Signature1");
            // Index 3 is the first slice's right x; the last argument compares widths to one
            // decimal place.
            Assert.Equal(595, slices[3]);                                     // each slice ends at the right edge
            Assert.Equal(slices[3] - slices[1], (slices[8] - slices[6]), 1); // of equal width
        }

        [Fact]
        public void HashOnlySigningGivesACmsOverTheSentHash()
        {
            byte[] data = Encoding.UTF8.GetBytes("document bytes to sign");
            // The SHA-1 of the data goes after the file id; the id comes back as the first part.
            string hash = Convert.ToBase64String(SHA1.Create().ComputeHash(data));
            JObject signed = Json(seal.GetPdfStdSealDataByKey_Obsolete("file000001||" + hash, Pin, Dn));
            string[] parts = ((string)signed["Result"]).Split(new[] { "||" }, StringSplitOptions.None);
            Assert.Equal("file000001", parts[0]);
            // A detached CMS checked against the original bytes, so it signs their digest.
            var cms = new CmsSignedData(new CmsProcessableByteArray(data), Convert.FromBase64String(parts[1]));
            foreach (SignerInformation signer in cms.GetSignerInfos().GetSigners())
                Assert.True(signer.Verify(cms.GetCertificates().EnumerateMatches(signer.SignerID).First()));

            // Text that is not base64 gives E0x05000005.
            Assert.Equal("E0x05000005", (string)Json(seal.GetPdfStdSealDataByKey_Obsolete("file000001||not base64!", Pin, Dn))["Code"]);

            // Through PRIDEVIO_InterFace: the PFX of the certificate server (its user and password), and its parameter check.
            object iface = Activator.CreateInstance(typeof(AdobeSeal).Assembly.GetType("ZalneLio.BLL.PRIDEVIO_InterFace"), true);
            Func<string, object, JObject> call = (method, request) => Json((string)iface.GetType().GetMethod(method).Invoke(iface, new object[] { Newtonsoft.Json.JsonConvert.SerializeObject(request) }));
            string userSigned = ((string)call("GetUserCert", new { base64Hash = "file000001||" + hash, userName = "test", id = "123456" })["Result"]).Split(new[] { "||" }, StringSplitOptions.None)[1];
            var userCms = new CmsSignedData(new CmsProcessableByteArray(data), Convert.FromBase64String(userSigned));
            Assert.Contains("111 Stand-in User", userCms.GetCertificates().EnumerateMatches(null).First().SubjectDN.ToString());
            // A wrong id gives "1", with no E prefix.
            Assert.Equal("1", (string)call("GetUserCert", new { base64Hash = "file000001||" + hash, userName = "test", id = "wrong" })["Code"]);
            Assert.Equal("E0x05000001", (string)call("GetUserCert", new { userName = "test" })["Code"]);
            // The project-id call needs a licence record, and KeyServiceTests leaves none.
            Assert.Equal("E0x03000024", (string)Json(seal.GetPdfStdSealDataByKey("file000001||" + hash, Pin, Dn, "proid"))["Code"]);
        }

        [Fact]
        public void TwoPhaseSigningWritesTheSignatureOfTheStagedDigest()
        {
            string pdf = NewPdf(), dest = NewPdf();
            string phase1 = ZalneLio.SignDet.SignPDFDetach.GetPdfStdDigestByKw(File.ReadAllBytes(pdf), File.ReadAllBytes(sealPng), "SEALHERE", 0, 0, "reason", "location");
            string[] parts = phase1.Split(new[] { "||" }, StringSplitOptions.None);
            string[] names = parts[0].Split('|');
            // Phase one names four staging files joined by "|"; phase two needs all four.
            Assert.Equal(new[] { ".utcling", ".utcsrc", ".utcrang", ".utcout" }, names.Select(Path.GetExtension));
            Assert.Equal(20, Convert.FromBase64String(parts[1]).Length);   // SHA-1 of the byte ranges
            string p7 = ((string)Json(seal.GetPdfStdSealDataByKey_Obsolete("file000001||" + parts[1], Pin, Dn))["Result"]).Split(new[] { "||" }, StringSplitOptions.None)[1];

            // With only three names the status is negative, and with no "||" at all it is −1.
            var wrongNames = ZalneLio.SignDet.SignPDFDetach.SignStdSignature(string.Join("|", names.Take(3)) + "||" + p7, dest);
            Assert.True(wrongNames.Keys.Single() < 0);
            Assert.Equal(-1, ZalneLio.SignDet.SignPDFDetach.SignStdSignature("no separator", dest).Keys.Single());
            Assert.Equal(0, ZalneLio.SignDet.SignPDFDetach.SignStdSignature(parts[0] + "||" + p7, dest).Keys.Single());
            Assert.Equal(new[] { "True" }, Valid(seal.VerifySeal(dest)));
            // A widget on each of the two keyword pages.
            Assert.Equal(5 * 2, Widgets(dest, "Signature1").Length);
        }

        [Fact]
        public void WebSealCarriesTheBoundIdAndVerifiesOnlyItsValue()
        {
            // "11" is the picture slot set in the constructor.
            JObject web = Json(seal.DoWebSealByEKey(Dn, Pin, "bound-42", "value of record", "11"));
            string envelope = (string)web["Result"];
            Assert.Equal("bound-42", (string)Json(seal.DoWebSealGetBoundId(envelope))["Result"]);
            Assert.Equal("0", (string)Json(seal.DoWebSealVerify("value of record", envelope))["Code"]);
            // Any other value must fail against the envelope.
            Assert.NotEqual("0", (string)Json(seal.DoWebSealVerify("value changed", envelope))["Code"]);
        }

        [Fact]
        public void PfxFromTheCertificateServerSealsAndTheLicensedAllPagePathRefuses()
        {
            string pdf = NewPdf();
            Assert.Equal("0", (string)Json(seal.DoPdfStdSealByPfxAtPosFromServer(pdf, "http://127.0.0.1:18080", "test", "123456", 1, 1, 300, 300))["Code"]);
            // A wrong password gives E0x05000000.
            Assert.Equal("E0x05000000", (string)Json(seal.DoPdfStdSealByPfxAtPosFromServer(pdf, "http://127.0.0.1:18080", "test", "wrong", 1, 1, 300, 300))["Code"]);
            Assert.Equal(new[] { "True" }, Valid(seal.VerifySeal(pdf)));
            string byDefault = NewPdf();   // -1, -1: the default place, 300 from the right and 100 up
            Assert.Equal("0", (string)Json(seal.DoPdfStdSealByPfxAtPosFromServer(byDefault, "http://127.0.0.1:18080", "test", "123456", 1, 1, -1, -1))["Code"]);
            // Index 1 and 2 are the widget's lower-left x and y; both must fall on the page.
            Assert.InRange(Widgets(byDefault, "Signature1")[1], 0, 595);
            Assert.InRange(Widgets(byDefault, "Signature1")[2], 0, 842);
            // The licensed all-page path is refused with this message.
            Assert.Equal("Liceness is Invalid or Expired", (string)Json(seal.DoPdfStdSealByKeyAllPage(pdf, sealPng, Pin, Dn, "r", "l", 300, 300))["Message"]);
        }
    }
}
