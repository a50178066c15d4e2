using System;
using System.Linq;
using System.Windows.Forms;
using Pridevio.Entities;
using TalreRex;
using TalreRex.Controls;
using TalreRex.Utils;
using Xunit;

namespace Security.Tests
{
    // The tray client TalreRex.exe: its main window and the "my key" pages, driven through the program's
    // own classes with the stand-in key plugged (the stand-in usbdevices list).
    public partial class TalreRexTests : IDisposable
    {
        // The key page marks the key plugged in and keeps its ware (as the program does until the key is
        // pulled); the other tests find the key afresh, so each test ends as an unplugging does.
        public void Dispose()
        {
            UtcEUkey.Clear();
            UC_CHKeyInfos.UC_KeyInfo.CleanAll();
        }

        readonly StandInKey key = new StandInKey();

        static Control Page(Control root, string name) => root.Controls.Find(name, true).FirstOrDefault();

        // The key page's USB watcher outlives the page (nothing stops it); left running it would take the
        // other tests' unplugging for its own and log the key out, so each test stops it.
        static void StopWatching(Control root)
        {
            foreach (UC_CHKeyInfos keys in root.Controls.Find("UC_CHKeyInfos", true).Cast<UC_CHKeyInfos>().Concat(root is UC_CHKeyInfos k ? new[] { k } : new UC_CHKeyInfos[0]))
                foreach (string name in new[] { "insertWatcher", "removeWatcher" })
                    ((System.Management.ManagementEventWatcher)typeof(USBEvent).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(keys.mydetector))?.Stop();
        }

        static void LogOut()
        {
            UtcEUkey.KeyPin = null;
            UtcEUkey.OnLoged = false;
            // A new key page finds the key again only once the earlier page's plug record is cleared
            // (as unplugging does).
            UC_CHKeyInfos.UC_KeyInfo.CleanAll();
        }

        [Fact]
        public void MainWindowShowsTheProductNameAndTheKeyPageForThePluggedKey()
        {
            LogOut();
            using (var form = new UTC_MainForm())
            {
                Assert.Equal(UTC_MainForm.UTCName, form.Text);   // PRODNAME empty: the program's own name
                Assert.True(form.Visible);
                // The stand-in key is plugged and its driver is in the INI: the PIN page.
                Assert.NotNull(Page(form, "UC_Hkey"));
                Assert.Null(Page(form, "UC_Nokey"));
                StopWatching(form);
            }
        }

        [Fact]
        public void TheRightPinLogsInAndExitReturnsToThePinPage()
        {
            LogOut();
            using (var host = new Form())
            {
                var keys = new UC_CHKeyInfos();
                host.Controls.Add(keys);
                host.Show();
                var hkey = (UC_Hkey)Page(keys, "UC_Hkey");
                Assert.NotNull(hkey);
                hkey.pin_textBox.Text = StandInKey.Pin;
                hkey.login_button.PerformClick();
                var inter = (UC_LogInter)Page(keys, "UC_LogInter");
                Assert.NotNull(inter);
                Assert.Contains(UtcEUkey.KeyId, inter.info_label.Text);
                inter.exit_button.PerformClick();
                Assert.NotNull(Page(keys, "UC_Hkey"));
                Assert.False(UtcEUkey.OnLoged);
                StopWatching(keys);
            }
        }

        static string DriverLink;

        // The page a new key page shows, for the stand-in key's devices and INI as they are now.
        static string FirstPage()
        {
            LogOut();
            UtcEUkey.Clear();
            using (var host = new Form())
            {
                var keys = new UC_CHKeyInfos();
                host.Controls.Add(keys);
                host.Show();
                StopWatching(keys);
                DriverLink = (Page(keys, "UC_DLDriver") as UC_DLDriver)?.dl_linkLabel.Text;
                return new[] { "UC_Nokey", "UC_DLDriver", "UC_Hkey", "UC_LogInter" }.Last(name => Page(keys, name) != null);
            }
        }

        [Fact]
        public void NoKeyAndKeyPagesFollowTheDevices()
        {
            string dir = Environment.GetEnvironmentVariable("UTCEKACI_DIR") ?? "/tmp/security-standin";
            string devices = System.IO.Path.Combine(dir, "usbdevices"), ini = System.IO.Path.Combine(dir, "UTCEKACI");
            string devicesText = System.IO.File.ReadAllText(devices), iniText = System.IO.File.ReadAllText(ini);
            try
            {
                Assert.Equal("UC_Hkey", FirstPage());
                // The INI names the key's model but not its driver DLL: the driver page, with the server's installer.
                System.IO.File.WriteAllText(ini, System.Text.RegularExpressions.Regex.Replace(iniText, @"(?m)^DLL_0401=.*\n", ""));
                Pridevio.Utils.CacheUtil.Remove("096E0401install"); // the driver found above, kept 8 h (a new process has none)
                Assert.Equal("UC_DLDriver", FirstPage());
                Assert.Equal("http://127.0.0.1:18080/driver/FT3000_Setup.exe", DriverLink);
                System.IO.File.WriteAllText(devices, "");
                Assert.Equal("UC_Nokey", FirstPage());
            }
            finally
            {
                System.IO.File.WriteAllText(devices, devicesText);
                System.IO.File.WriteAllText(ini, iniText);
            }
        }

        static bool Shows(Control root, string page) => UkeyDetectorTests.Waits(() => Page(root, page) != null);

        [Fact]
        public void UnpluggingTheKeyLogsItOutAndPluggingItBackShowsThePinPage()
        {
            LogOut();
            string devices = System.IO.Path.Combine(Environment.GetEnvironmentVariable("UTCEKACI_DIR") ?? "/tmp/security-standin", "usbdevices");
            string devicesText = System.IO.File.ReadAllText(devices);
            using (var host = new Form())
            {
                var keys = new UC_CHKeyInfos();
                host.Controls.Add(keys);
                host.Show();
                try
                {
                    var hkey = (UC_Hkey)Page(keys, "UC_Hkey");
                    hkey.pin_textBox.Text = StandInKey.Pin;
                    hkey.login_button.PerformClick();
                    Assert.True(UtcEUkey.OnLoged);
                    System.IO.File.WriteAllText(devices, "");
                    Assert.True(Shows(keys, "UC_Nokey"));
                    Assert.False(UtcEUkey.OnLoged);
                    System.IO.File.WriteAllText(devices, devicesText);
                    Assert.True(Shows(keys, "UC_Hkey"));
                }
                finally
                {
                    System.IO.File.WriteAllText(devices, devicesText);
                    StopWatching(keys);
                }
            }
        }

        [Fact]
        public void AWrongPinShowsTheKeyServicesMessage()
        {
            LogOut();
            var hkey = new UC_Hkey();
            bool loggedIn = false;
            hkey.Delegate_Login += (s, e) => loggedIn = true;
            Assert.False(hkey.Login("1111"));
            Assert.False(loggedIn);
            Assert.Contains("密码错误", hkey.tip_label.Text);
        }

        [Fact]
        public void NoLicenceMeansNoAuthorisationMark()
        {
            // No authorisation code is made: the check refuses, so 关于 shows no "®".
            Assert.False(MainForm_Utils.CheckAuthCode());
        }

        [Fact]
        public void AboutShowsNameVersionCompanyAndSite()
        {
            using (var about = new TalreRex.Forms.UK_About("产品", "2.1.0.0"))
            {
                about.Show();
                var settings = TalreRex.Properties.Settings.Default;
                Assert.StartsWith("产品", Page(about, "lblProduct").Text);
                Assert.DoesNotContain("®", Page(about, "lblProduct").Text);
                Assert.Contains("2.1.0.0", Page(about, "lblVer").Text);
                Assert.Contains(settings.PRODCOMP, Page(about, "lblCoypright").Text);
                Assert.Contains(settings.PRODSITE, Page(about, "lblSite").Text);
            }
        }

        [Fact]
        public void SettingsAreSavedAndReset()
        {
            var settings = TalreRex.Properties.Settings.Default;
            settings.CHK_KENV = "1";
            settings.Save();
            settings.Reload();
            Assert.Equal("1", settings.CHK_KENV);
            settings.Reset();
            settings.Reload();
            Assert.Equal("0", settings.CHK_KENV);
        }

        [Fact]
        public void UpdateIsOfferedOnlyForANewerServerVersion()
        {
            // 检测更新: the server's install.xml (2.1.0.0) against the installed version in the registry.
            var update = new PriveDor.Utils.UTChkUpdate();
            string xml = update.GetXmlContents();
            using (var daemon = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Braderex\ESealDaemon"))
            {
                object before = daemon.GetValue("Version");
                try
                {
                    foreach (var (installed, offered) in new[] { ("2.0.0.0", true), ("2.1.0.0", false) })
                    {
                        daemon.SetValue("Version", installed);
                        Pridevio.Utils.CacheUtil.Remove("GetAuxCtlVer");
                        Assert.Equal(offered, update.CanUpdate(xml, "TalreRex_PDF", out string old, out string latest));
                        Assert.Equal(("2.1.0.0", installed), (latest, old));
                    }
                }
                finally
                {
                    if (before == null) daemon.DeleteValue("Version", false); else daemon.SetValue("Version", before);
                    Pridevio.Utils.CacheUtil.Remove("GetAuxCtlVer");
                }
            }
        }
    }
}
