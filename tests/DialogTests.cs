/*
 * Drives the signing dialogs and their static entry points end to end against a StandInKey, then
 * checks the results by verifying the sealed PDFs, the Office file and the CMS envelopes written
 * to disk. xUnit builds a new instance for each Fact, so the constructor stores seal 11 on the key
 * before every test and each signing path has a seal to stamp. The dialog handlers and fields are
 * non-public, so Panel and the WS_SIG step reach them by reflection and invoke click handlers
 * directly with a null sender. Recipient and AssertEnveloped work as a pair: the first makes the
 * RSA key and certificate to envelope to, and the second decrypts with that key and checks the
 * inner signature.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Xunit;
using ZalneLio;
using ZalneLio.FormList;
using ZalneLio.SignDet;

namespace Security.Tests
{
    // The signing dialogs' jobs with the stand-in key: Key_Sign's signing (remembering the PIN), DetchAPI's terminal
    // entry points, the phone's message rounds, and the panel WS_Login shows for the key it finds.
    public class DialogTests
    {
        const string Pin = StandInKey.Pin;
        readonly StandInKey key = new StandInKey();
        /// <summary>
        /// The seal image from the repository's test data; the constructor stores these bytes on
        /// the key, and the phone round sends them again as the setsealinfo body.
        /// </summary>
        readonly string sealPng = Path.Combine(StandInKey.RepoRoot, "stubs", "StandInServer", "data", "111", "seal.png");

        public DialogTests()
        {
            // Runs before every Fact, because xUnit makes a fresh instance per test, so slot 11
            // always holds this image whatever an earlier test left there.
            key.Call("SetSealInfo", new { pin = Pin, num = "11", data = Convert.ToBase64String(File.ReadAllBytes(sealPng)), sealName = "seal", sealType = "seal" });
        }

        static string Pdf() => PdfSealTests.NewPdf();

        static List<SortedList<string, string>> Files(params SortedList<string, string>[] files) => files.ToList();

        /// <summary>
        /// True only if every entry of the Result array has isValid equal to the string True; an
        /// empty Result array also gives true, because All holds when there are no entries.
        /// </summary>
        static bool Verifies(string pdf) => ((JArray)JObject.Parse(new AdobeSeal().VerifySeal(pdf))["Result"]).All(s => (string)s["isValid"] == "True");

        // A recipient key and certificate to envelope to.
        static AsymmetricCipherKeyPair Recipient(out string certB64)
        {
            var generator = new RsaKeyPairGenerator();
            // 2048-bit RSA; the certificate below is self-signed with this same key, so issuer and
            // subject match, and its validity runs from a day ago to 30 days ahead.
            generator.Init(new Org.BouncyCastle.Crypto.KeyGenerationParameters(new SecureRandom(), 2048));
            AsymmetricCipherKeyPair pair = generator.GenerateKeyPair();
            var cert = new X509V3CertificateGenerator();
            cert.SetSerialNumber(BigInteger.One);
            cert.SetIssuerDN(new X509Name("CN=Envelope Receiver"));
            cert.SetSubjectDN(new X509Name("CN=Envelope Receiver"));
            cert.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            cert.SetNotAfter(DateTime.UtcNow.AddDays(30));
            cert.SetPublicKey(pair.Public);
            // The DER certificate is returned as base64, the form in which DetchAPI and
            // GetOnMsg_SignFile take the envelope certificate.
            certB64 = Convert.ToBase64String(cert.Generate(new Asn1SignatureFactory("SHA256WITHRSA", pair.Private)).GetEncoded());
            return pair;
        }

        // Opens file + endname (AES-128) with the recipient's key: its signed content must be the file and verify.
        static CmsSignedData AssertEnveloped(string file, string endname, AsymmetricCipherKeyPair recipient)
        {
            var enveloped = new CmsEnvelopedData(File.ReadAllBytes(file + endname));
            // The content cipher must be AES-128 in CBC mode; any other algorithm fails the test
            // here.
            Assert.Equal(CmsEnvelopedGenerator.Aes128Cbc, enveloped.EncryptionAlgOid);
            // Single requires exactly one recipient; GetContent decrypts with the private key, and
            // the plaintext must parse as CMS SignedData or the constructor throws.
            var signed = new CmsSignedData(enveloped.GetRecipientInfos().GetRecipients().Cast<RecipientInformation>().Single().GetContent(recipient.Private));
            var content = new MemoryStream();
            // The signature carries its content, so the encapsulated bytes are written out and
            // must equal the original file byte for byte.
            signed.SignedContent.Write(content);
            Assert.Equal(File.ReadAllBytes(file), content.ToArray());
            // Each signer is verified against the first embedded certificate that matches its
            // SignerID; First throws if the envelope carries no such certificate.
            foreach (SignerInformation signer in signed.GetSignerInfos().GetSigners())
                Assert.True(signer.Verify(signed.GetCertificates().EnumerateMatches(signer.SignerID).First()));
            return signed;
        }

        [Fact]
        public void KeySigningRemembersThePinForTheTerminalEntryPoints()
        {
            // Two fresh PDFs: one is sealed by keyword lookup now, the other at a fixed page and
            // position later through the terminal entry point.
            string byKeyword = Pdf(), byPosition = Pdf();
            string docx = OfficeTests.NewDocx("Contract of supply", "Party A agrees.");
            // Each dictionary describes one file: PdfOrOffpath plus either KeyWord, or PageNo with
            // XPos and YPos; the second entry is a DOCX, so one call covers both PDF and Office
            // sealing.
            var files = Files(new SortedList<string, string> { { "PdfOrOffpath", byKeyword }, { "KeyWord", "SEALHERE" } },
                new SortedList<string, string> { { "PdfOrOffpath", docx }, { "PageNo", "1" }, { "XPos", "100" }, { "YPos", "100" } });
            // WS_Login's UKey签 finds the key (and records its id), then Key_Sign's handler signs with 记住密码 checked.
            using (var form = new WS_Login(files, "seal"))
                Assert.StartsWith("Key_Sign:", Panel(form));
            // Signs both files with the PIN; the terminal calls further down pass no PIN and rely
            // on this call having remembered it, so this step must come first.
            Assert.True(ZalneLio.Utils.KeyUtils.SealByKey(new BackgroundWorker { WorkerReportsProgress = true }, Pin, files, true));
            Assert.True(Verifies(byKeyword));
            Assert.Equal("0", new UTCOffice("").VerifySeal(docx).Code);

            // With the PIN remembered the terminal entry points sign without showing WS_Login.
            string sealed2 = DetchAPI.DoStdSealByTerminal(Files(new SortedList<string, string> { { "PdfOrOffpath", byPosition }, { "PageNo", "1" }, { "XPos", "300" }, { "YPos", "300" } }), "seal");
            // DetchAPI returns a JSON string whose Code is 0 on success; no PIN is passed in this
            // call.
            Assert.Equal("0", (string)JObject.Parse(sealed2)["Code"]);
            Assert.True(Verifies(byPosition));

            // WS_SIG's OK with the PIN seals its files at the page and position it was made with.
            string bySigDialog = Pdf();
            // The dialog is created but never shown: its PIN box is filled and its OK handler
            // invoked through reflection, so no message loop is needed.
            using (var dialog = new WS_SIG(new List<string> { bySigDialog }, 1, 300, 300, "r", "l"))
            {
                ((TextBox)typeof(WS_SIG).GetField("pwd_textBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog)).Text = Pin;
                typeof(WS_SIG).GetMethod("ok_button_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(dialog, new object[] { null, EventArgs.Empty });
            }
            Assert.True(Verifies(bySigDialog));

            AsymmetricCipherKeyPair recipient = Recipient(out string envCert);
            string toEnvelope = Pdf();
            // SigEncSigFileByTerminal signs the file and writes it, enveloped to envCert, as the
            // file name plus .p7e; its single inner signer must use SHA-256 as the digest.
            Assert.Equal("0", (string)JObject.Parse(DetchAPI.SigEncSigFileByTerminal(new List<string> { toEnvelope }, "cert", ".p7e", envCert))["Code"]);
            Assert.Equal(CmsSignedGenerator.DigestSha256, AssertEnveloped(toEnvelope, ".p7e", recipient).GetSignerInfos().GetSigners().Cast<SignerInformation>().Single().DigestAlgOid);
        }

        // One round of the phone protocol: the PC's reply to a message of the given type and body.
        static JObject Round(Func<string, string> pc, string type, string body)
        {
            // Builds the message fields ver, tsp, body, msgTo, msgFrom and msgType with msgFrom
            // set to phone; the PC's reply is parsed as JSON, so a reply that is not a JSON object
            // throws.
            string reply = pc(Newtonsoft.Json.JsonConvert.SerializeObject(new { ver = "10", tsp = "0", body, msgTo = "", msgFrom = "phone", msgType = type }));
            return JObject.Parse(reply);
        }

        // The key's hash-only signature of each digest, as the phone would return it (names kept before "||").
        string SignDigests(JObject digests)
        {
            var signed = new JObject();
            foreach (var entry in digests)
            {
                string value = (string)entry.Value;
                // A value is either a bare digest or name||digest; LastIndexOf finds the last
                // separator, so for a.pdf||XYZ cut is 5, XYZ is signed and the entry becomes
                // a.pdf||signature.
                int cut = value.LastIndexOf("||", StringComparison.Ordinal);
                // The digest is passed as file000001||digest with the PIN and Dn, and the second
                // ||-separated field of the returned Result is taken as the signature.
                string p7 = ((string)JObject.Parse(new AdobeSeal().GetPdfStdSealDataByKey_Obsolete("file000001||" + (cut < 0 ? value : value.Substring(cut + 2)), Pin, Dn))["Result"]).Split(new[] { "||" }, StringSplitOptions.None)[1];
                // The test is cut > 0 rather than cut >= 0, so a value that begins with || gets
                // back only the bare signature.
                signed[entry.Key] = cut > 0 ? value.Substring(0, cut) + "||" + p7 : p7;
            }
            return signed.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>
        /// Subject name of the first certificate GetCertDn lists; SignDigests passes it with every
        /// digest it signs.
        /// </summary>
        string Dn => (string)key.Call("GetCertDn", "{}")["Result"][0]["SubjectName"];

        [Fact]
        public void PhoneSealRoundsWriteTheSignedFiles()
        {
            string pdf = Pdf();
            var files = Files(new SortedList<string, string> { { "PdfOrOffpath", pdf }, { "KeyWord", "SEALHERE" } });
            // The message callback ignores every message it receives.
            var utils = new SignPdfUtils(message => { });
            // Each call of pc feeds one phone message to GetOnMsg_SigFile with the same file list,
            // so the rounds share that one list.
            Func<string, string> pc = body => utils.GetOnMsg_SigFile(null, body, files);

            // A start message is answered with getsealinfo addressed back to the phone.
            Assert.Equal("getsealinfo", (string)Round(pc, "start", "")["msgType"]);
            Assert.Equal("phone", (string)Round(pc, "start", "")["msgTo"]);
            // Sending the seal image makes the PC compute the digests of the files and ask for
            // their signatures with getsealdata.
            JObject digests = Round(pc, "setsealinfo", Convert.ToBase64String(File.ReadAllBytes(sealPng)));
            Assert.Equal("getsealdata", (string)digests["msgType"]);
            JObject dig = (JObject)JObject.Parse((string)digests["body"])["dig"];
            // One file in the list gives exactly one digest entry.
            Assert.Single(dig);
            // A message with an empty msgType and a connect success body gets an empty reply
            // rather than a JSON message.
            Assert.Equal("", pc("{\"msgType\":\"\",\"body\":\"connect success\"}"));
            // Returning the signed digests finishes sealing; the PDF on disk must then verify.
            Assert.Equal("getsealdatasuccess", (string)Round(pc, "setsealdata", SignDigests(dig))["msgType"]);
            Assert.True(Verifies(pdf));
        }

        [Fact]
        public void PhoneCertificateRoundsSignAndEnvelope()
        {
            string pdf = Pdf();
            AsymmetricCipherKeyPair recipient = Recipient(out string envCert);
            // GetOnMsg_SignFile is static and also takes the envelope suffix and recipient
            // certificate, so the final round writes the PDF name plus .p7e.
            Func<string, string> pc = body => SignPdfUtils.GetOnMsg_SignFile(null, body, new List<string> { pdf }, ".p7e", envCert);

            Assert.Equal("getdn", (string)Round(pc, "start", "")["msgType"]);
            // The phone answers getdn with the DER bytes of PdfSealTests.StoreCert in base64.
            string cert = Convert.ToBase64String(PdfSealTests.StoreCert.RawData);
            JObject hashes = Round(pc, "setdn", cert);
            Assert.Equal("getdigest", (string)hashes["msgType"]);
            JObject hash = (JObject)JObject.Parse((string)hashes["body"])["hash"];
            // An invalid signature under the first hash's name is answered with fail, and the next
            // round with real signatures still succeeds, so one failed setdigest does not end the
            // exchange.
            Assert.Equal("fail", (string)Round(pc, "setdigest", new JObject { [hash.Properties().First().Name] = "bm90IGEgc2lnbmF0dXJl" }.ToString())["msgType"]);
            Assert.Equal("success", (string)Round(pc, "setdigest", SignDigests(hash))["msgType"]);
            AssertEnveloped(pdf, ".p7e", recipient);
        }

        // The panel WS_Login's UKey签 shows: no key, a key whose driver the INI lacks, the key.
        [Fact]
        public void UKeyPanelFollowsTheKeyAndItsDriver()
        {
            // usbdevices holds the device list and UTCEKACI the INI with the driver entry; the
            // directory falls back to a fixed temporary path when the variable is unset.
            string dir = Environment.GetEnvironmentVariable("UTCEKACI_DIR") ?? "/tmp/security-standin";
            string devices = Path.Combine(dir, "usbdevices"), ini = Path.Combine(dir, "UTCEKACI");
            // The original texts are kept so the finally block can restore both files even when an
            // assertion fails, leaving the key and driver in place for later tests.
            string devicesText = File.ReadAllText(devices), iniText = File.ReadAllText(ini);
            var form = new WS_Login(Files(new SortedList<string, string> { { "PdfOrOffpath", Pdf() }, { "KeyWord", "SEALHERE" } }), "seal");
            Func<string> panel = () => Panel(form);
            try
            {
                Assert.StartsWith("Key_Sign:", panel());
                // Renaming the DLL_0401 key hides the driver entry while the device stays listed,
                // so the panel changes to the no-driver form.
                File.WriteAllText(ini, iniText.Replace("DLL_0401=", "NODLL_0401="));
                Assert.StartsWith("NKey_Sign(no driver):", panel());   // its Load writes 您还没有安装电子钥匙驱动
                File.WriteAllText(ini, iniText);
                // The INI is restored before the device list is emptied, so the last panel differs
                // from the first only by the missing key.
                File.WriteAllText(devices, "");
                System.Threading.Thread.Sleep(3000);   // the watcher's removal event comes first
                Assert.StartsWith("NKey_Sign", panel());
            }
            finally
            {
                File.WriteAllText(devices, devicesText);
                File.WriteAllText(ini, iniText);
                form.Dispose();
            }
        }

        // Another USB device pulled while the key stays: the key is still marked inserted, so pulling it later warns.
        [Fact]
        public void AnotherDevicesRemovalKeepsTheKeyMarkedInserted()
        {
            WS_Login.kcou.KeyNum = new ZalneLio.Utils.UTCDriver().GetUsbDevices().Count;
            WS_Login.UC_KeyInfo.IsInsertKey = true;
            var removal = Activator.CreateInstance(typeof(System.Management.EventArrivedEventArgs), BindingFlags.Instance | BindingFlags.NonPublic, null, new[] {
                Activator.CreateInstance(typeof(System.Management.ManagementBaseObject), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { "__InstanceDeletionEvent", new Dictionary<string, object>() }, null) }, null);
            var usb = new ZalneLio.Utils.USBEvent();
            usb.UkeyPlugEvent += () => { };
            typeof(ZalneLio.Utils.USBEvent).GetMethod("USBEventHandler", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(usb, new[] { null, removal });
            Assert.True(WS_Login.UC_KeyInfo.IsInsertKey);
        }

        // 码上签 then UKey签, as a user clicks them: the type and texts of the panel shown.
        static string Panel(WS_Login form)
        {
            // The other tab is clicked first, so the UKey click that follows switches back and
            // builds its panel for the key and INI as they are at that moment.
            form.GetType().GetMethod("tkx_button_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });
            form.GetType().GetMethod("keysig_button_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });
            // Single requires the work area to hold exactly one control, the panel just shown.
            Control shown = ((Control)form.GetType().GetField("work_tableLayoutPanel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).Controls.Cast<Control>().Single();
            // NoKeyDriver is looked up as a non-public static field; a panel type without that
            // field never gets the (no driver) tag.
            FieldInfo noDriver = shown.GetType().GetField("NoKeyDriver", BindingFlags.Static | BindingFlags.NonPublic);
            // The result is the type name, an optional (no driver) tag, a colon, then the Text of
            // every descendant joined by |; the tests match only the prefix.
            return shown.GetType().Name + (noDriver != null && (bool)noDriver.GetValue(shown) ? "(no driver)" : "") + ":" + string.Join("|", All(shown).Select(c => c.Text));
        }

        /// <summary>
        /// Depth-first: each child comes before its own descendants, and the root control itself is
        /// left out.
        /// </summary>
        static IEnumerable<Control> All(Control control) => control.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
    }
}
