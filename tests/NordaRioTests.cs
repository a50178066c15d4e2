using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using NordaRio;
using Xunit;

namespace Security.Tests
{
    // NordaRio's update check against the stand-in server (its install.xml offers TalreRex_PDF 2.1.0.0).
    public class NordaRioTests
    {
        const string Question = "电子钥匙辅助控件有新版本";

        // Starts the updater as Main does, with the given installed version; true when it asks to update.
        static bool Offered(string installedVersion)
        {
            Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\" + ConfigXML.ConfigStr(ConfigXML.RegistryName), "Version", installedVersion);
            var updater = new Thread(() => new NordaRioForm().Dispose());
            updater.SetApartmentState(ApartmentState.STA);
            updater.Start();
            for (int i = 0; i < 100 && updater.IsAlive; i++)
            {
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == Question);
                if (box != null)
                {
                    box.Invoke((Action)(() => box.DialogResult = DialogResult.No));
                    updater.Join(10000);
                    return true;
                }
                Thread.Sleep(100);
            }
            updater.Join(10000);
            return false;
        }

        [Fact]
        public void NewerServerVersionIsOfferedSameIsNot()
        {
            Assert.True(Offered("2.0.0.0"));
            Assert.False(Offered("2.1.0.0"));
        }
    }
}
