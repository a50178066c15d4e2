using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;
using ZalneLio;

namespace Security.Tests
{
    // Word and Excel documents (the Office stand-in) sealed with the stand-in key, converted to PDF, and signed in two
    // phases, as PRIDEVIO_InterFace, UTCOffice and SignOfficeDetach do it.
    public class OfficeTests
    {
        const string Pin = StandInKey.Pin;
        readonly StandInKey key = new StandInKey();
        readonly string seal = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(StandInKey.RepoRoot, "stubs", "StandInServer", "data", "111", "seal.png")));
        /// <summary>
        /// PRIDEVIO_InterFace is not public. It is found in AdobeSeal's assembly and made through
        /// its non-public constructor.
        /// </summary>
        readonly object iface = Activator.CreateInstance(typeof(AdobeSeal).Assembly.GetType("ZalneLio.BLL.PRIDEVIO_InterFace"), true);

        /// <summary>
        /// Each interface method takes one JSON string and returns one JSON string.
        /// </summary>
        JObject Call(string method, object request) =>
            JObject.Parse((string)iface.GetType().GetMethod(method).Invoke(iface, new object[] { Newtonsoft.Json.JsonConvert.SerializeObject(request) }));

        internal static string NewDocx(params string[] paragraphs)
        {
            // A new file in the temp folder on every call; nothing removes it.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".docx");
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // The smallest package Word opens: content types, the root relationship, and the
                // document part.
                Write(zip, "[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/></Types>");
                Write(zip, "_rels/.rels", "<Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\"><Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>");
                // Paragraph text goes in unescaped, so it must not hold <, > or &.
                Write(zip, "word/document.xml", "<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>"
                    + string.Concat(paragraphs.Select(p => "<w:p><w:r><w:t>" + p + "</w:t></w:r></w:p>")) + "</w:body></w:document>");
            }
            return path;
        }

        static void Write(ZipArchive zip, string name, string xml)
        {
            // UTF-8 without a byte-order mark.
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open(), new UTF8Encoding(false))) writer.Write(xml);
        }

        // Changes a word of the document's text, keeping what else it holds.
        static void Tamper(string docx)
        {
            using (var zip = ZipFile.Open(docx, ZipArchiveMode.Update))
            {
                ZipArchiveEntry entry = zip.GetEntry("word/document.xml");
                string xml;
                using (var reader = new StreamReader(entry.Open())) xml = reader.ReadToEnd();
                // The entry is read in full, then deleted and written anew. Writing into it in
                // place would leave old bytes behind a shorter text.
                entry.Delete();
                // The text must contain "Party A" for the document to change at all.
                Write(zip, "word/document.xml", xml.Replace("Party A", "Party B"));
            }
        }

        [Fact]
        public void WordToPdfHasItsText()
        {
            string docx = NewDocx("Contract of supply", "Party A agrees.");
            // Result is the path of the PDF.
            JObject converted = Call("ConvertToPDF", new { srcFileName = docx });
            Assert.Equal("0", (string)converted["Code"]);
            using (var pdf = UglyToad.PdfPig.PdfDocument.Open((string)converted["Result"]))
                Assert.Contains("Party A agrees.", pdf.GetPage(1).Text);
            // A request without srcFileName gives E0x05000001.
            Assert.Equal("E0x05000001", (string)Call("ConvertToPDF", new { other = docx })["Code"]);
        }

        [Fact]
        public void WordSealedWithTheKeyVerifiesUntilItsTextChanges()
        {
            string docx = NewDocx("Contract of supply", "Party A agrees.");
            var office = new UTCOffice("");
            Assert.Equal("0", office.SignSeal(docx, 1, seal, 100, 200, 150, 150, Pin, true).Code);
            Assert.Equal("0", office.VerifySeal(docx).Code);
            Tamper(docx);
            Assert.NotEqual("0", office.VerifySeal(docx).Code);
        }

        [Fact]
        public void TwoPhaseWordSigningEmbedsTheSignatureOfTheDigest()
        {
            string docx = NewDocx("Contract of supply", "Party A agrees.");
            // Phase one gives the digest. The key signs it in the "file000001||digest" form, and
            // the second part of the result is the CMS.
            string digest = ZalneLio.SignDet.SignOfficeDetach.GetOfficeDigest(docx);
            string dn = (string)key.Call("GetCertDn", "{}")["Result"][0]["SubjectName"];
            string p7 = ((string)JObject.Parse(new AdobeSeal().GetPdfStdSealDataByKey_Obsolete("file000001||" + digest, Pin, dn))["Result"]).Split(new[] { "||" }, StringSplitOptions.None)[1];
            // The one key, 0, means the signature was embedded.
            Assert.Equal(new[] { 0 }, ZalneLio.SignDet.SignOfficeDetach.SignOffice(docx, 1, seal, 100, 100, 150, 150, p7).Keys);
            Assert.Equal("0", new UTCOffice("").VerifySeal(docx).Code);
            Tamper(docx);
            Assert.NotEqual("0", new UTCOffice("").VerifySeal(docx).Code);
        }
    }
}
