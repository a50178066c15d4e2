using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Net.Pkcs11Interop.Common;
using Pridevio.Entities;
using Xunit;
using static Security.Tests.StandInKey;

namespace Security.Tests
{
    // The key window UkeyDetector.exe (ukeydetector.CheckUkeyForm and its engine UkeyDetector.UkeyDetector)
    // on the stand-in key. It logs the key in and out as TalreRexTests' pages do, so it runs after them.
    public class UkeyDetectorTests : IDisposable
    {
        readonly StandInKey key = new StandInKey();

        public UkeyDetectorTests()
        {
            // The window is a program of its own: the key service's login in this process ends first.
            Pridevio.Utils.PRIDEVIOServices.LogoutSlot();
            Pridevio.Utils.PRIDEVIOServices.DisposeLibrary();
        }

        public void Dispose()
        {
            UtcEUkey.Clear();
        }

        // The window's USB watchers outlive it (nothing stops them): each test stops them.
        static void StopWatching(UkeyDetector.UkeyDetector detector)
        {
            foreach (string name in new[] { "insertWatcher", "removeWatcher" })
                ((System.Management.ManagementEventWatcher)typeof(UkeyDetector.UkeyDetector).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(detector))?.Stop();
        }

        static string KeyDll()
        {
            var detector = new UkeyDetector.UkeyDetector();
            var keys = detector.checkstatus();
            Assert.Single(keys);
            Assert.True(keys[0].Key); // the driver is in the INI
            return keys[0].Value[3];
        }

        [Fact]
        public void TheWindowShowsOneTileForThePluggedKeyAndItsPinPage()
        {
            using (var form = new ukeydetector.CheckUkeyForm(new string[0]))
            {
                StopWatching(form.mydetector);
                Assert.Single(form.mydetector.returnkeyinfo);
                Assert.Equal(0, form.indexkey);
                Button button = FindAll(form).OfType<Button>().Single(b => b.Name.StartsWith("chkbtn_"));
                Assert.Equal("确定", button.Text);
                Assert.Contains(FindAll(form), c => c.Text == "输入密码访问电子签章");
            }
        }

        // A key's lines leaving the device list take its tile away; putting them back brings it back.
        [Fact]
        public void TheTileFollowsTheKeysDeviceLines()
        {
            string devices = Path.Combine(Environment.GetEnvironmentVariable("UTCEKACI_DIR") ?? "/tmp/security-standin", "usbdevices");
            string devicesText = File.ReadAllText(devices);
            using (var form = new ukeydetector.CheckUkeyForm(new string[0]))
            {
                form.Show();
                Control tiles = FindAll(form).Single(c => c.Name == "flowLayoutPanel1");
                try
                {
                    Assert.Single(tiles.Controls);
                    File.WriteAllText(devices, "");
                    Assert.True(Waits(() => tiles.Controls.Count == 0));
                    File.WriteAllText(devices, devicesText);
                    Assert.True(Waits(() => tiles.Controls.Count == 1));
                }
                finally
                {
                    File.WriteAllText(devices, devicesText);
                    StopWatching(form.mydetector);
                }
            }
        }

        // Pumps the window's messages until the condition holds (the USB watcher polls the list each second).
        internal static bool Waits(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(100);
            }
            return condition();
        }

        static System.Collections.Generic.IEnumerable<Control> FindAll(Control root)
        {
            foreach (Control c in root.Controls)
            {
                yield return c;
                foreach (Control d in FindAll(c))
                    yield return d;
            }
        }

        [Fact]
        public void ThePinReadsTheKeysSealPictureAndCertificate()
        {
            string sealPng = Path.Combine(RepoRoot, "stubs/StandInServer/data/111/seal.png");
            key.Call("SetSealInfo", new { pin = Pin, num = "11", data = Convert.ToBase64String(File.ReadAllBytes(sealPng)), sealName = "seal", sealType = "seal" });
            // The key service keeps its login in this process; the window runs on its own (as a program).
            Pridevio.Utils.PRIDEVIOServices.LogoutSlot();
            Pridevio.Utils.PRIDEVIOServices.DisposeLibrary();
            string dll = KeyDll();
            var detector = new UkeyDetector.UkeyDetector();
            // The window asks the certificate's time left first; the login after it opens the library again.
            Assert.True(detector.lefttimeforcert(dll) > TimeSpan.FromDays(90));
            var token = detector.GetCertInfoFromUkeyLib(dll, Pin).Single();
            Assert.Equal(CKR.CKR_OK, token.LoginCKR);
            // The seal picture, read back with the key the library writes it with.
            var seal = token.ListTokenDataInfo.Single(d => d.CkaLabel == "11");
            using (var image = Image.FromStream(new MemoryStream(seal.Data)))
                Assert.True(image.Width > 0);
            Assert.Contains(token.ListCertInfo, c => !c.Expired && c.SubjectName.Length > 0);

            var wrong = detector.GetCertInfoFromUkeyLib(dll, "11111111").Single();
            Assert.NotEqual(CKR.CKR_OK, wrong.LoginCKR);
        }

        // A wrong PIN shows the tries left that the vendor's PIN-info call reads from the token's PIN flags, which
        // the stand-in key sets from its retry counter (count low 2, final try 1, locked 0); the SO's reset unlocks.
        [Fact]
        public void TheTriesLeftFollowTheTokensPinFlags()
        {
            string dll = KeyDll();
            var detector = new UkeyDetector.UkeyDetector();
            Assert.Equal(CKR.CKR_OK, detector.GetCertInfoFromUkeyLib(dll, Pin).Single().LoginCKR);
            Assert.Equal(10, detector.PinCnt(dll));
            try
            {
                var left = Enumerable.Range(0, 10).Select(i => { detector.GetCertInfoFromUkeyLib(dll, "11111111"); return detector.PinCnt(dll); });
                Assert.Equal(new[] { 2, 2, 2, 2, 2, 2, 2, 2, 1, 0 }, left.ToArray());
                Assert.Equal(CKR.CKR_PIN_LOCKED, detector.GetCertInfoFromUkeyLib(dll, Pin).Single().LoginCKR);
            }
            finally
            {
                Assert.Equal("0", (string)key.Call("ResetPwd", new { pin = Pin })["Code"]);
            }
            Assert.Equal(10, detector.PinCnt(dll));
        }

        [Fact]
        public void ChangePwdChangesThePin()
        {
            var detector = new UkeyDetector.UkeyDetector();
            detector.checkstatus();
            Assert.False(detector.ChangePwd("00000000", "87654321", 0));
            Assert.True(detector.ChangePwd(Pin, "87654321", 0));
            try
            {
                // Checked through the key service (in this process other tests' sessions keep a login alive).
                Assert.Equal("0", (string)key.Call("ChkKeyPin", new { pin = "87654321" })["Code"]);
                Assert.NotEqual("0", (string)key.Call("ChkKeyPin", new { pin = Pin })["Code"]);
            }
            finally
            {
                key.Call("ChangePin", new { oPin = "87654321", nPin = Pin });
            }
        }

        [Fact]
        public void TheExpiryNoticeGivesTheDaysLeft()
        {
            using (var soon = new ukeydetector.CertExpireForm(TimeSpan.FromDays(29.5)))
            using (var gone = new ukeydetector.CertExpireForm(TimeSpan.Zero))
            {
                Assert.True(soon.ifminized); // not shown yet: the window shows it once
                Assert.Contains("30天后过期", FindAll(soon).Single(c => c.Name == "msg").Text);
                Assert.Contains("已过期", FindAll(gone).Single(c => c.Name == "msg").Text);
            }
        }
    }
}
