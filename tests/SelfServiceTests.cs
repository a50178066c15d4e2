/*
 * Drives MainUI's private handlers by reflection, on a new form for each test: GetKeyInfo fills
 * the key id box, and UpdateKey reads the PIN box and reports in the tip box. Before a test, the
 * pending-update JSON named after the key id is copied from a sample or deleted. Afterward it is
 * read again to see whether the update was used up. The last test bypasses the form and posts a
 * hand-built envelope straight to the server.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Pridevio.Utils;
using UtcSelfVarious;
using UtcSelfVarious.Utils;
using Xunit;

namespace Security.Tests
{
    // UtcSelfVarious (key self-service) through MainUI's own code, on the stand-in key and the
    // stand-in server (its pending updates: stubs/StandInServer/data/selfvarious/<keyId>.json).
    public class SelfServiceTests
    {
        readonly StandInKey key = new StandInKey();
        readonly MainUI ui = new MainUI();

        public SelfServiceTests()
        {
            // The program's setting (its App.config): the tests run its code in this process.
            var config = new System.Xml.XmlDocument();
            config.Load(Path.Combine(StandInKey.RepoRoot, "UtcSelfVarious", "App.config"));
            // The URL comes from the url setting in App.config, so the code under test posts to
            // the same server the program uses.
            UtcSelfVarious.Properties.Settings.Default.url = config.SelectSingleNode("//setting[@name='url']/value").InnerText;
            // NordaRio's update check, run earlier in this process, leaves its responses from the
            // same server open; the self-service calls must not wait for those connections.
            System.Net.ServicePointManager.FindServicePoint(new System.Uri(UtcSelfVarious.Properties.Settings.Default.url)).ConnectionLimit = 64;
        }

        /// <summary>
        /// Reads the text of a private TextBox field of the form by its field name.
        /// </summary>
        string Text(string box) => ((TextBox)typeof(MainUI).GetField(box, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ui)).Text;

        /// <summary>
        /// Puts the PIN into the PIN box, runs UpdateKey and returns what the tip box shows once
        /// the call returns.
        /// </summary>
        string Update(string pin)
        {
            ((TextBox)typeof(MainUI).GetField("pwd_textBox", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(ui)).Text = pin;
            typeof(MainUI).GetMethod("UpdateKey", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ui, null);
            return Text("tip_textBox");
        }

        string Pending(string sample)
        {
            // GetKeyInfo runs first because the file name needs the key id it writes; a null
            // sample deletes any pending file, otherwise the sample overwrites it.
            typeof(MainUI).GetMethod("GetKeyInfo", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ui, null);
            string file = Path.Combine(StandInKey.RepoRoot, "stubs", "StandInServer", "data", "selfvarious", Text("keyid_textBox") + ".json");
            if (sample == null) File.Delete(file);
            else File.Copy(Path.Combine(Path.GetDirectoryName(file), sample), file, true);
            return file;
        }

        [Fact]
        public void ReadsTheKeyAndWritesPendingSeals()
        {
            Pending(null);
            Assert.Equal((string)key.Call("GetKeyID", "{}")["Result"], Text("keyid_textBox"));
            Assert.Equal("您的UKEY暂时没有需要更新的信息", Update(StandInKey.Pin));
            Assert.StartsWith("钥匙密码错误", Update("11112222"));

            string file = Pending("sample-seals.json");
            // A successful update writes seals 11 and 12 to the key and leaves the pending file as
            // an empty JSON array.
            Assert.Equal("更新印章成功 ", Update(StandInKey.Pin));
            var seals = ((JArray)key.Call("GetSealImage", new { pin = StandInKey.Pin })["Result"]).Select(s => (string)s["id"]).ToList();
            Assert.Contains("11", seals);
            Assert.Contains("12", seals);
            Assert.Equal("[]", File.ReadAllText(file));

            // The close handler disposes the form.
            typeof(MainUI).GetMethod("close_pictureBox_Click", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(ui, new object[] { null, null });
            Assert.True(ui.IsDisposed);
        }

        [Fact]
        public void RenewedCertificateStopsAtTheAdapterLicence()
        {
            string file = Pending("sample-renewcert.json");
            // RC5201, a request made on the key and the RA's certificate all pass; the adapter's
            // licence check refuses, so the update fails and stays pending.
            Assert.Equal(";;" + Errs.FAIL, Update(StandInKey.Pin));
            // The renewcert entry is still in the pending file, so the failed update can be tried
            // again.
            Assert.Contains("renewcert", File.ReadAllText(file));
        }

        [Fact]
        public void ServerChecksTheEnvelope()
        {
            int tsp;
            // GetKeyUpdateInfo hands back the server's tsp through out; sig is then the MD5 of
            // ver, tsp and the key id, and body is encrypted under the MD5 of UConsts.myStr plus
            // tsp.
            Assert.NotNull(CHttpUtil.GetKeyUpdateInfo("0000", out tsp).Code);
            var args = new Dictionary<string, object> { { "ver", "20" }, { "tsp", tsp }, { "sig", EnDeUtil.GetMD5("20" + tsp + "0000") },
                { "body", EnDeUtil.Rc4Encrypt("{\"keyId\":\"0001\"}", EnDeUtil.GetMD5(UConsts.myStr + tsp)) } };
            string url = UtcSelfVarious.Properties.Settings.Default.url + "daemon/ukey.selfvarious";
            Assert.Equal("1", (string)JObject.Parse(HttpUtil.HttpPost(url, JsonUtil.Serialize(args), true, 0))["Code"]);
            // The same envelope with its body encrypted under another secret gets Code "10"
            // instead of "1", which shows that the server decrypts and checks the body.
            args["body"] = EnDeUtil.Rc4Encrypt("{\"keyId\":\"0000\"}", EnDeUtil.GetMD5("another secret" + tsp));
            Assert.Equal("10", (string)JObject.Parse(HttpUtil.HttpPost(url, JsonUtil.Serialize(args), true, 0))["Code"]);
        }
    }
}
