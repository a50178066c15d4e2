/*
 * Checks SM2 signing on the key in several ways: a raw message signed through UTCSM2's CF route,
 * SM2 PDF seals at one position, across pages and at a list of positions, a Longmai key's
 * certificate read by VID, and a separately made SM2 key driven through the KeyService example in
 * a child bash process. Signatures are checked on their own with BouncyCastle's SM3withSM2, after
 * the key's raw r‖s output is turned into the DER sequence that verifier takes. SM2KeyTests keeps
 * its key in a folder of its own with its own HOME and makes it once per run; the other classes
 * read the certificate under UTCEKACI_DIR/sm2.
 */
using System;
using System.Diagnostics;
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
        /// <summary>
        /// xUnit builds a new instance for every test, so this field runs the StandInKey
        /// constructor each time, while its Lazy makes the key only once.
        /// </summary>
        readonly StandInKey key = new StandInKey();
        readonly AdobeSeal seal = new AdobeSeal();
        readonly string sealPng = Path.Combine(StandInKey.RepoRoot, "stubs", "StandInServer", "data", "111", "seal.png");

        /// <summary>
        /// Read from disk again on each access, from the sm2 folder under UTCEKACI_DIR.
        /// </summary>
        static X509Certificate2 SM2Cert => new X509Certificate2(Path.Combine(Environment.GetEnvironmentVariable("UTCEKACI_DIR"), "sm2", "sm2.cer"));

        static JObject Json(string s) => JObject.Parse(s);

        // The CF driver's route (CFCA keys): a message shorter than a digest signs, is left as given, and verifies
        // with the standard SM2 user ID.
        [Fact]
        public void TheCFDriverSignsAShortMessageWithTheStandardUserID()
        {
            // given is a copy taken before signing, which proves that SignMsgBySM2KeyCF leaves the
            // caller's array as it was.
            byte[] message = System.Text.Encoding.UTF8.GetBytes("short message"), given = (byte[])message.Clone();
            byte[] rs = new UTCSM2().SignMsgBySM2KeyCF(message, Pin);
            Assert.Equal(given, message);
            var sm2 = Org.BouncyCastle.Security.SignerUtilities.GetSigner("SM3withSM2");
            sm2.Init(false, Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(SM2Cert).GetPublicKey());
            sm2.BlockUpdate(message, 0, message.Length);
            // The 64-byte result is read as r from bytes 0 to 31 and s from bytes 32 to 63, each
            // an unsigned big integer, and wrapped in a DER SEQUENCE of two INTEGERs, the encoding
            // BouncyCastle's SM2 verifier takes.
            Assert.True(sm2.VerifySignature(new Org.BouncyCastle.Asn1.DerSequence(new Org.BouncyCastle.Asn1.DerInteger(new Org.BouncyCastle.Math.BigInteger(1, rs, 0, 64)),
                new Org.BouncyCastle.Asn1.DerInteger(new Org.BouncyCastle.Math.BigInteger(1, rs, 64, 64))).GetEncoded()));
        }

        [Fact]
        public void AnSM2PdfSealVerifiesItsEnvelopeSigningTheByteRanges()
        {
            string pdf = PdfSealTests.NewPdf();
            string b64 = Convert.ToBase64String(File.ReadAllBytes(sealPng));
            // Seals page 1 at (300, 300); the JSON result also serves as the assertion message, so
            // a failure shows the returned error.
            string sealed_ = seal.DoPdfStdSealByKeyAtPosBase(pdf, Pin, SM2Cert, b64, 1, 300, 300);
            Assert.True("0" == (string)Json(sealed_)["Code"], sealed_);
            // VerifySM2Seal counts valid and invalid signatures: the one seal must be valid, and
            // the detail check of field Signature1 must return "0".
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
                // The /Contents string holds pieces joined by the separator UTCSIG; the piece at
                // index 1 is the envelope that VerifyMsg checks.
                string[] parts = dict.GetAsString(iTextSharp.text.pdf.PdfName.Contents).ToString().Split(new[] { "UTCSIG" }, StringSplitOptions.None);
                // /ByteRange holds four numbers: the offset and length of the bytes before the
                // signature hole, then the offset and length of the bytes after it.
                int[] range = dict.GetAsArray(iTextSharp.text.pdf.PdfName.Byterange).ArrayList.Select(n => ((iTextSharp.text.pdf.PdfNumber)n).IntValue).ToArray();
                byte[] file = File.ReadAllBytes(pdf);
                // Example: a range [0, 1000, 9000, 500] gives bytes 0 to 999 followed by bytes
                // 9000 to 9499, which are exactly the bytes the signature covers.
                byte[] signedBytes = file.Skip(range[0]).Take(range[1]).Concat(file.Skip(range[2]).Take(range[3])).ToArray();
                JObject envelope = Json(new UTCCrypt.UTCCrypt().VerifyMsg(parts[1]));
                Assert.Equal("0", (string)envelope["Code"]);
                // The envelope's Result must be the lowercase hex SM3 digest of those bytes.
                Assert.Equal(Org.BouncyCastle.Utilities.Encoders.Hex.ToHexString(Org.BouncyCastle.Security.DigestUtilities.CalculateDigest("SM3", signedBytes)), (string)envelope["Result"]);
                // An X509Certificate2 built from the raw /Contents bytes must have the same DER as
                // the SM2 certificate.
                Assert.Equal(SM2Cert.RawData, new X509Certificate2(dict.GetAsString(iTextSharp.text.pdf.PdfName.Contents).GetOriginalBytes()).RawData);
            }

            // The straddle seal signs SM2 too, and a seal without a reason or location verifies.
            string straddle = PdfSealTests.NewPdf();
            // The straddle call takes the image before the PIN, unlike the position call, and is
            // given null for both the reason and the location.
            Assert.Equal("0", (string)Json(seal.DoPdfStdSealByKeyQifengBase64(straddle, b64, Pin, SM2Cert, null, null, 300))["Code"]);
            Assert.Equal(1, (int)Json(seal.VerifySM2Seal(straddle))["valid"]);
        }
    }

    /// <summary>
    /// A class of its own, so xUnit puts it in a collection of its own; its name begins with
    /// Security.Tests.SM2, which places it in KeyCertificateLast's SM2 group.
    /// </summary>
    public class SM2PositionsTests
    {
        [Fact]
        public void AnSM2SealAtAListOfPositionsVerifies()
        {
            new StandInKey();
            string pdf = PdfSealTests.NewPdf();
            string b64 = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(StandInKey.RepoRoot, "stubs", "StandInServer", "data", "111", "seal.png")));
            var cert = new X509Certificate2(Path.Combine(Environment.GetEnvironmentVariable("UTCEKACI_DIR"), "sm2", "sm2.cer"));
            // Each float[] is {page (1-based), X, Y from the page top}: one seal on page 1 at
            // (100, 150) and one on page 2 at (400, 300), and verification then counts one valid
            // signature.
            string sealed_ = new AdobeSeal().DoPdfStdSealByKeyAnyWhere(pdf, StandInKey.Pin, cert, b64, new System.Collections.ArrayList { new float[] { 1, 100, 150 }, new float[] { 2, 400, 300 } }, 1);
            Assert.True("0" == (string)JObject.Parse(sealed_)["Code"], sealed_);
            Assert.Equal(1, (int)JObject.Parse(new AdobeSeal().VerifySM2Seal(pdf))["valid"]);
        }
    }

    // KeyUtils.GetUkeyX509Cert reads a Longmai key's (VID 055C) certificate through SKFLM, on the SKF stand-in.
    public class SM2CertificateTests
    {
        [Fact]
        public void ALongmaiKeysCertificateIsReadThroughSKF()
        {
            new StandInKey();
            // Ware is static state shared by the process; its VID is saved here and restored in
            // finally so later tests see the detected key again.
            Pridevio.Entities.UtcEWare ware = Pridevio.Entities.UtcEUkey.Ware;
            string vid = ware.VID;
            try
            {
                ware.VID = "055C";   // the key as KEY=SM2 make-key.sh lists it
                X509Certificate2 cert = ZalneLio.Utils.KeyUtils.GetUkeyX509Cert(StandInKey.Pin);
                Assert.Equal(File.ReadAllBytes(Path.Combine(Environment.GetEnvironmentVariable("UTCEKACI_DIR"), "sm2", "sm2.cer")), cert.RawData);
                // A wrong PIN yields null, not an exception.
                Assert.Null(ZalneLio.Utils.KeyUtils.GetUkeyX509Cert("00000000"));
            }
            finally
            {
                ware.VID = vid;
            }
        }
    }

    // The stand-in key made as an SM2 key (KEY=SM2 make-key.sh) in a folder and home of its own, so that the RSA
    // key of the other tests stays; the jobs run through the library's example in that environment.
    public class SM2KeyTests
    {
        /// <summary>
        /// Sits beside the main key's folder, so make-key.sh writes the SM2 key there and leaves
        /// the RSA key of the other tests untouched.
        /// </summary>
        static readonly string Dir = Environment.GetEnvironmentVariable("UTCEKACI_DIR") + "-sm2";
        /// <summary>
        /// The key is made once per run, on the first construction of the class; Run asserts a zero
        /// exit code, so a failed make fails the test that triggered it.
        /// </summary>
        static readonly Lazy<bool> Made = new Lazy<bool>(() => Run("bash stubs/key/make-key.sh") != null);
        readonly string sealB64 = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(StandInKey.RepoRoot, "stubs", "StandInServer", "data", "111", "seal.png")));

        public SM2KeyTests()
        {
            new StandInKey();
            bool made = Made.Value;
        }

        // The last line the command writes, run in the SM2 key's environment.
        static string Run(string command)
        {
            Directory.CreateDirectory(Path.Combine(Dir, "home"));
            // The command runs after sourcing stubs/env.sh inside the double quotes of bash -c, so
            // its own double quotes are escaped; the single quotes from Example pass through
            // unchanged.
            var start = new ProcessStartInfo("bash", "-c \". stubs/env.sh && " + command.Replace("\"", "\\\"") + "\"")
            {
                WorkingDirectory = StandInKey.RepoRoot, UseShellExecute = false, RedirectStandardOutput = true
            };
            // HOME is redirected just below, so the NuGet package folder is pinned to the real
            // home's folder first.
            start.EnvironmentVariables["NUGET_PACKAGES"] = Path.Combine(Environment.GetEnvironmentVariable("HOME"), ".nuget", "packages");
            start.EnvironmentVariables["UTCEKACI_DIR"] = Dir;
            start.EnvironmentVariables["HOME"] = Path.Combine(Dir, "home");
            start.EnvironmentVariables["KEY"] = "SM2";
            var process = Process.Start(start);
            // Output is read to the end before WaitForExit, so a full pipe cannot stall the child;
            // empty lines are dropped and the last line left is returned.
            string[] lines = process.StandardOutput.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            process.WaitForExit();
            Assert.True(process.ExitCode == 0, command);
            return lines.Length > 0 ? lines[lines.Length - 1] : "";
        }

        /// <summary>
        /// Runs the KeyService example under mono with the class, the method and then string
        /// arguments, each wrapped in single quotes so that spaces and JSON survive the shell.
        /// </summary>
        static string Example(params string[] args) =>
            Run("mono examples/KeyService/bin/Debug/net48/KeyService.exe " + string.Join(" ", args.Select(a => "'" + a + "'")));

        static X509Certificate2 SM2Cert => new X509Certificate2(Path.Combine(Dir, "sm2", "sm2.cer"));

        [Fact]
        public void TheSM2KeysPdfSealVerifies()
        {
            // The PDF is copied under Dir, the SM2 environment's folder, under a unique name.
            string pdf = Path.Combine(Dir, Guid.NewGuid().ToString("N") + ".pdf");
            File.Copy(PdfSealTests.NewPdf(), pdf);
            // sigAlg: the SM2 certificate's signature algorithm, as CertUtils.AreSM2Cert knows it
            Assert.Equal("0", (string)JObject.Parse(Example("ZalneLio.AdobeSeal", "DoPdfStdSealByKeyAtPosBase", pdf, Pin, "", sealB64, "1", "300", "300", "1.2.156.10197.1.501"))["Code"]);
            // After sealing, verification must report one valid signature whose dn equals the
            // subject of the SM2 key's certificate.
            JObject verified = JObject.Parse(Example("ZalneLio.AdobeSeal", "VerifySM2Seal", pdf));
            Assert.Equal(1, (int)verified["valid"]);
            Assert.Equal(SM2Cert.Subject, (string)verified["body"]["Signature1"]["dn"]);
        }

        const string Pin = StandInKey.Pin;

        [Fact]
        public void SM2HashSigningVerifiesWithTheKeysSM2PublicKey()
        {
            // Only a SHA-256 digest of sample bytes is sent; fileAbs is an id, two bars, then the
            // base64 hash, and the id comes back first in Result.
            byte[] hash = System.Security.Cryptography.SHA256.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes("document bytes"));
            string rsaDn = new X509Certificate2(File.ReadAllBytes(Path.Combine(Dir, "cert.der"))).SubjectName.Name;   // the CSP's certificate signs the DN
            JObject signed = JObject.Parse(Example("ZalneLio.BLL.PRIDEVIO_InterFace", "GetPdfStdSealDataBySM2Key",
                new JObject { ["fileAbs"] = "file000001||" + Convert.ToBase64String(hash), ["pwd"] = Pin, ["keyDn"] = rsaDn }.ToString(Newtonsoft.Json.Formatting.None)));
            Assert.Equal("0", (string)signed["Code"]);
            string[] parts = ((string)signed["Result"]).Split(new[] { "||" }, StringSplitOptions.None);
            Assert.Equal("file000001", parts[0]);
            // The second part of Result is base64 CMS SignedData with exactly one signer, which
            // Single enforces.
            var cms = new Org.BouncyCastle.Cms.CmsSignedData(Convert.FromBase64String(parts[1]));
            var signer = cms.GetSignerInfos().GetSigners().Cast<Org.BouncyCastle.Cms.SignerInformation>().Single();
            // GetSignature returns the raw r‖s, so halving its length splits r from s.
            byte[] rs = signer.GetSignature();
            var sm2 = Org.BouncyCastle.Security.SignerUtilities.GetSigner("SM3withSM2");
            sm2.Init(false, Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(SM2Cert).GetPublicKey());
            // The key signed the authenticated attributes of the hash alone (PdfPkcs7.GetAuthenticatedAttributeBytes);
            // the code then encodes the PKCS#7 with the DN's RSA CMS in the OCSP slot, an attribute of its own.
            var signedAttributes = signer.SignedAttributes.ToAsn1EncodableVector();
            // Re-encoded as a DER SET, the attributes without the one carrying the RSA CMS are the
            // bytes the key signed; keeping that attribute would change the bytes and fail
            // verification.
            var kept = new Org.BouncyCastle.Asn1.Asn1EncodableVector();
            foreach (Org.BouncyCastle.Asn1.Cms.Attribute attribute in signedAttributes)
                if (attribute.AttrType.Id != "1.2.840.113583.1.1.8") kept.Add(attribute);
            byte[] attributes = new Org.BouncyCastle.Asn1.DerSet(kept).GetEncoded();
            sm2.BlockUpdate(attributes, 0, attributes.Length);
            byte[] der = new Org.BouncyCastle.Asn1.DerSequence(new Org.BouncyCastle.Asn1.DerInteger(new Org.BouncyCastle.Math.BigInteger(1, rs, 0, rs.Length / 2)),
                new Org.BouncyCastle.Asn1.DerInteger(new Org.BouncyCastle.Math.BigInteger(1, rs, rs.Length / 2, rs.Length / 2))).GetEncoded();
            Assert.True(sm2.VerifySignature(der));
            // The messageDigest attribute holds the SHA-256 hash exactly as it was sent, not a
            // digest of that hash.
            Assert.Equal(hash, ((Org.BouncyCastle.Asn1.Asn1OctetString)signer.SignedAttributes[Org.BouncyCastle.Asn1.Cms.CmsAttributes.MessageDigest].AttrValues[0]).GetOctets());
        }
    }
}
