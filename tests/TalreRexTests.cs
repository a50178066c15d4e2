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
    public class TalreRexTests
    {
        readonly StandInKey key = new StandInKey();

        static Control Page(Control root, string name) => root.Controls.Find(name, true).FirstOrDefault();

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
                Assert.Equal(TalreRex.Properties.Settings.Default.PRODNAME, form.Text);
                Assert.True(form.Visible);
                // The stand-in key is plugged and its driver is in the INI: the PIN page.
                Assert.NotNull(Page(form, "UC_Hkey"));
                Assert.Null(Page(form, "UC_Nokey"));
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
    }
}
