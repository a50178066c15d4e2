/*
 * Calls each key-service job through StandInKey.Call and checks the Code and Result fields of the
 * JSON it returns, with a new StandInKey in every test. The assembly attribute turns off parallel
 * runs for the whole assembly, so these tests and DialogTests, which also drives the key and
 * rewrites its device files, run one at a time. Each test that changes state undoes it before it
 * ends. Png and Issue supply inputs: a base64 PNG of a given size, and a certificate from a
 * throwaway CA for the key's PKCS#10 request.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    // The key service's jobs through UTC_InterFace, on a fresh stand-in key; each group leaves the
    // PIN and the licence record as it found them.
    public class KeyServiceTests
    {
        const string Pin = StandInKey.Pin;

        [Fact]
        public void KeyIdentity()
        {
            var key = new StandInKey();
            JObject hw = key.Call("GetKeyHWInfos", "{}");
            Assert.Equal("0", (string)hw["Code"]);
            Assert.Equal("FT3000 CSP", (string)hw["Result"]["cspname"]);
            // GetKeyID must return the same serial number that GetKeyHWInfos reports, and exactly
            // one key must be counted.
            Assert.Equal((string)hw["Result"]["serialnumber"], (string)key.Call("GetKeyID", "{}")["Result"]);
            Assert.Equal(1, (int)key.Call("GetKeyCount", "{}")["Result"]);
        }

        [Fact]
        public void PinCheckChangeAndReset()
        {
            var key = new StandInKey();
            Assert.Equal("0", (string)key.Call("ChkKeyPin", new { pin = Pin })["Code"]);
            JObject wrong = key.Call("ChkKeyPin", new { pin = "11112222" });
            // A wrong PIN gets E0x03000008 with the retry text in its message; a request without a
            // pin field gets 0x03000001, which has no E prefix.
            Assert.Equal("E0x03000008", (string)wrong["Code"]);
            Assert.Contains("剩余次数", (string)wrong["Message"]);
            Assert.Equal("0x03000001", (string)key.Call("ChkKeyPin", "{}")["Code"]);

            Assert.Equal("0", (string)key.Call("ChangePin", new { oPin = Pin, nPin = "87654321" })["Code"]);
            // After the change the old PIN is refused and the new one accepted.
            Assert.Equal("E0x03000008", (string)key.Call("ChkKeyPin", new { pin = Pin })["Code"]);
            Assert.Equal("0", (string)key.Call("ChkKeyPin", new { pin = "87654321" })["Code"]);

            // ResetPwd is given the original PIN value and restores it, so later tests can still
            // use Pin.
            Assert.Equal("0", (string)key.Call("ResetPwd", new { pin = Pin })["Code"]);
            Assert.Equal("0", (string)key.Call("ChkKeyPin", new { pin = Pin })["Code"]);
        }

        [Fact]
        public void SealImagesWrittenReadAndDeleted()
        {
            var key = new StandInKey();
            // Two seals in slots 11 and 12, one of each type; only slot 12 is deleted at the end.
            Assert.Equal("0", (string)key.Call("SetSealInfo", new { pin = Pin, num = "11", data = Png(120, 120, Color.Red), sealName = "测试章", sealType = "seal" })["Code"]);
            Assert.Equal("0", (string)key.Call("SetSealInfo", new { pin = Pin, num = "12", data = Png(160, 60, Color.Blue), sealName = "张三", sealType = "sign" })["Code"]);

            JArray seals = (JArray)key.Call("GetSealImage", new { pin = Pin })["Result"];
            JToken seal = seals.Single(s => (string)s["id"] == "11");
            Assert.Equal("测试章", (string)seal["name"]);
            // The stored value is a base64 PNG, and decoding it must give back the 120 by 120 size
            // it was written with.
            using (var image = Image.FromStream(new MemoryStream(Convert.FromBase64String((string)seal["value"]))))
                Assert.Equal(new Size(120, 120), image.Size);

            // Scaling to 50 percent on both axes must still return at least one image.
            JObject zoom = key.Call("GetZoomSealImage", new { pin = Pin, xPercent = "50", yPercent = "50" });
            Assert.Equal("0", (string)zoom["Code"]);
            Assert.NotEmpty((JArray)zoom["Result"]);

            Assert.Equal("0", (string)key.Call("DelSealInfo", new { pin = Pin, num = "12" })["Code"]);
            Assert.DoesNotContain(((JArray)key.Call("GetSealImage", new { pin = Pin })["Result"]), s => (string)s["id"] == "12");
        }

        [Fact]
        public void CertificatesRequestedImportedAndDeleted()
        {
            var key = new StandInKey();
            // The DN of the key's first certificate, which is deleted at the end of the test.
            string testDn = (string)key.Call("GetCertDn", "{}")["Result"][0]["SubjectName"];
            Assert.Contains("示例公司测试章", testDn);
            Assert.StartsWith(testDn, (string)key.Call("GetLocalCertDn", "{}")["Result"]);
            Assert.Contains("&", (string)key.Call("GetCertValidDate", "{}")["Result"]);
            Assert.StartsWith("{", (string)key.Call("GetCertCon", new { length = "2048", csp = "FT3000 CSP", alg = "RSA" })["Result"]);

            // Result joins the base64 DER request and the container name with ||; the request's
            // own signature must verify.
            JObject p10 = key.Call("GetPKCS10", new { certType = "1", dn = "CN=示例公司新章,O=示例公司,C=CN", cspName = "FT3000 CSP", keyLength = "2048", keyAlgorithm = "RSA", hashAlg = "SHA1", keyPin = Pin });
            string[] parts = ((string)p10["Result"]).Split(new[] { "||" }, StringSplitOptions.None);
            var request = new Pkcs10CertificationRequest(Convert.FromBase64String(parts[0]));
            Assert.True(request.Verify());

            string cert = Convert.ToBase64String(Issue(request).GetEncoded());
            // The issued certificate goes back into the container named by the request, with an
            // empty JSON record.
            JObject set = key.Call("SetCertInfo", new { certInfo = cert, cspName = "FT3000 CSP", keyAlgorithm = "RSA", keyLength = "2048", containerName = parts[1], certType = "1", recordData = "{}" });
            Assert.Equal("0", (string)set["Code"]);
            // With two certificates on the key, GetAllCertDNs lists each once.
            var all = ((JArray)JObject.Parse(new privedor.Service().GetAllCertDNs())["Result"]).Select(c => (string)c["SerialNumber"]).ToList();
            Assert.True(all.Count > 1);
            Assert.Equal(all.Count, all.Distinct().Count());

            // Deleting the original certificate must leave the newly issued one on the key.
            Assert.Equal("0", (string)key.Call("DelCertInfo", new { dn = testDn, pin = Pin })["Code"]);
            var left = ((JArray)key.Call("GetCertDn", "{}")["Result"]).Select(c => (string)c["SubjectName"]).ToList();
            Assert.DoesNotContain(testDn, left);
            Assert.Contains(left, dn => dn.Contains("示例公司新章"));
        }

        [Fact]
        public void LicenceRecordWrittenButProjectIdsRefused()
        {
            var key = new StandInKey();
            // Without a licence record GetKeyAuthorization fails with E0x03000024; after
            // SetLisenceTime it returns the start and end joined by | in authTime.
            Assert.Equal("E0x03000024", (string)key.Call("GetKeyAuthorization", new { pin = Pin })["Code"]);
            Assert.Equal("0", (string)key.Call("SetLisenceTime", new { pin = Pin, startTime = "2026-01-01", endTime = "2027-01-01" })["Code"]);
            Assert.Equal("2026-01-01|2027-01-01", (string)key.Call("GetKeyAuthorization", new { pin = Pin })["Result"]["authTime"]);
            // A project ID is RSA ciphertext of the vendor's key, which is not supplied: refused.
            Assert.Equal("E0x03000023", (string)key.Call("SetProInfo", new { pin = Pin, proID = "abc" })["Code"]);
            // DelAuthInfo removes the record, so the same failure code comes back.
            Assert.Equal("0", (string)key.Call("DelAuthInfo", new { pin = Pin })["Code"]);
            Assert.Equal("E0x03000024", (string)key.Call("GetKeyAuthorization", new { pin = Pin })["Code"]);
        }

        static string Png(int width, int height, Color color)
        {
            using (var bmp = new Bitmap(width, height))
            using (var g = Graphics.FromImage(bmp))
            using (var ms = new MemoryStream())
            {
                // A white background with an ellipse drawn 4 pixels in by a 4-pixel pen, so the
                // image is not blank; it is returned as base64 PNG.
                g.Clear(Color.White);
                g.DrawEllipse(new Pen(color, 4), 4, 4, width - 8, height - 8);
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        // A test CA issues the certificate for the request.
        static Org.BouncyCastle.X509.X509Certificate Issue(Pkcs10CertificationRequest request)
        {
            var keys = new RsaKeyPairGenerator();
            // A new 2048-bit CA key on every call; the serial number is the current tick count.
            keys.Init(new Org.BouncyCastle.Crypto.KeyGenerationParameters(new SecureRandom(), 2048));
            var ca = keys.GenerateKeyPair();
            var gen = new X509V3CertificateGenerator();
            gen.SetSerialNumber(BigInteger.ValueOf(DateTime.Now.Ticks));
            gen.SetIssuerDN(new X509Name("CN=Test CA"));
            // Subject and public key come from the request, so the certificate matches the key
            // pair the key generated for that container.
            gen.SetSubjectDN(request.GetCertificationRequestInfo().Subject);
            gen.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            gen.SetNotAfter(DateTime.UtcNow.AddYears(1));
            gen.SetPublicKey(request.GetPublicKey());
            // A critical key-usage extension limited to digital signature and non-repudiation.
            gen.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.NonRepudiation));
            return gen.Generate(new Asn1SignatureFactory("SHA256WITHRSA", ca.Private));
        }
    }
}
