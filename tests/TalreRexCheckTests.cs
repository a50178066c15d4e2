using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TalreRex.Controls;
using TalreRex.Forms;
using TalreRex.UEnvironment.Controls;
using TalreRex.UEnvironment.Forms;
using TalreRex.Utils;
using Xunit;

namespace Security.Tests
{
    // TalreRex's 信息检测 tab (the environment check), in the TalreRex tests' collection: it logs the key in as they do.
    public partial class TalreRexTests
    {
        // The check on the stand-in key, its four panels as UC_CheckIng adds them to the check tab: the key and the
        // Office trial signature with its seal 11 pass, the signature is tried with the PIN dialog answered as a user
        // does; UF_End sums up the problems the panels counted.
        [Fact]
        public void TheCheckRunsTheFourPanelsAndSumsUpTheProblems()
        {
            LogOut();
            string sealPng = Path.Combine(StandInKey.RepoRoot, "stubs", "StandInServer", "data", "111", "seal.png");
            key.Call("SetSealInfo", new { pin = StandInKey.Pin, num = "11", data = Convert.ToBase64String(File.ReadAllBytes(sealPng)), sealName = "seal", sealType = "seal" });
            UC_CheckIng.PrNO = 0;
            using (var host = new Form())
            using (var pin = new System.Windows.Forms.Timer { Interval = 200 })
            {
                // The key page finds the plugged key (its id names the Office check's cached seal).
                var keys = new UC_CHKeyInfos();
                StopWatching(keys);
                pin.Tick += (s, e) =>
                {
                    foreach (Device_Login login in Application.OpenForms.OfType<Device_Login>().ToList())
                    {
                        login.hkey.pin_textBox.Text = StandInKey.Pin;
                        login.hkey.login_button.PerformClick();
                    }
                };
                pin.Start();
                host.Show();
                foreach (Control panel in new Control[] { new UC_CheckIng_Drivers(), new UC_CheckIng_Win(), new UC_CheckIng_Browser(), new UC_CheckIng_Office() })
                    host.Controls.Add(panel);
                Assert.Equal(UF_Solvepr.TOK, Page(host, "key3_textBox").Text);
                // The PIN let the signature be tried (a missing PIN leaves "未检测签名"); it signs with the CSP store's
                // certificate of the token certificate's DN, which the key services' renewals (other tests, run
                // alongside) may leave without its private key, so the row's result is not asserted here.
                Assert.NotEqual("未检测签名", Page(host, "crypt1_textBox").Text);
                Assert.Equal("预签署成功", Page(host, "off1_textBox").Text);
                using (var summary = new UF_End(UC_CheckIng.PrNO))
                {
                    summary.Show();
                    Assert.Equal("检测完成，发现" + UC_CheckIng.PrNO + "个问题", Page(summary, "bool_label").Text);
                }
            }
        }

        // Each panel's pass/fail rule. With no key: the key row fails as the code says and the signature is not tried
        // (two problems); the client passes only as version 10 (the stand-in UES API answers 1.0.0.0); the system
        // from Windows 7 (this machine is no Windows) with .NET 4 recorded in the registry; Chrome from 71 (none
        // here); the Office trial signature needs the key's PIN.
        [Fact]
        public void EachCheckPanelPassesOrFailsByItsRule()
        {
            LogOut();
            string devices = Path.Combine(Environment.GetEnvironmentVariable("UTCEKACI_DIR") ?? "/tmp/security-standin", "usbdevices");
            string devicesText = File.ReadAllText(devices);
            try
            {
                File.WriteAllText(devices, "");
                UC_CheckIng.PrNO = 0;
                using (var host = new Form())
                {
                    host.Controls.AddRange(new Control[] { new UC_CheckIng_Drivers(), new UC_CheckIng_Win(), new UC_CheckIng_Browser(), new UC_CheckIng_Office() });
                    host.Show();
                    Assert.Equal("未读取到电子钥匙，请检查电子钥匙是否插好", Page(host, "key2_textBox").Text);
                    Assert.Equal(UF_Solvepr.TINFO, Page(host, "client3_textBox").Text);
                    Assert.Equal(UF_Solvepr.TINFO, Page(host, "os3_textBox").Text);
                    Assert.Equal("版本：缺少.NET4环境", Page(host, "net1_textBox").Text);
                    Assert.Equal(UF_Solvepr.TINFO, Page(host, "chrome3_textBox").Text);
                    Assert.Equal("尚未检测", Page(host, "off3_textBox").Text);
                    Assert.Equal(2 + 1 + 2 + 1 + 1, UC_CheckIng.PrNO);
                }
            }
            finally
            {
                File.WriteAllText(devices, devicesText);
            }
            Assert.True(UC_CHKey_Utils.IsECP20Client("10.0.2.1"));
            Assert.True(MainForm_Utils.ChkOSversionIsValid("Windows7"));
            Assert.False(MainForm_Utils.ChkOSversionIsValid("WindowsXP"));
            Assert.False(UC_CHKey_Utils.IsLowerChrome("71.0.3578.98"));
            Assert.True(UC_CHKey_Utils.IsLowerChrome("70.0.3538.110"));
        }
    }
}
