using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using TalreRex.Controls;
using TalreRex.Utils;
using Xunit;

namespace Security.Tests
{
    // TalreRex's download centre: its tiles (UC_Inter_DL) against the stand-in server's UESSV.INF and placeholder setup
    // programs, which install into the program folder (Application.StartupPath: here the test host's folder) and the
    // system folder ($UTCEKACI_DIR). Each test removes what they install, before and after.
    public partial class TalreRexTests
    {
        static readonly string Program = Application.StartupPath;
        static readonly string SystemFolder = Environment.GetEnvironmentVariable("UTCEKACI_DIR") ?? "/tmp/security-standin";
        static readonly string[] Installed =
        {
            Path.Combine(Program, "tools", PriveDor.PriveDor.Default.Device_PDF), Path.Combine(Program, "UTCPDF.exe"), Path.Combine(Program, "UTC PDF"),
            Path.Combine(Program, "UTC Office"), Path.Combine(SystemFolder, "PDFView.dll"), Path.Combine(SystemFolder, "pdfium.dll")
        };

        static void Uninstall()
        {
            foreach (string p in Installed)
                if (Directory.Exists(p)) Directory.Delete(p, true); else File.Delete(p);
        }

        static void Put(params string[] parts)
        {
            string file = Path.Combine(new[] { Program }.Concat(parts).ToArray());
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllBytes(file, new byte[0]);
        }

        // A tile as the download centre shows it; act runs on it while it is shown. Gives its action label's text.
        static string Tile(string name, Action<UC_Inter_DL, Label> act = null)
        {
            using (var host = new Form())
            {
                var tile = new UC_Inter_DL(name, name, "");
                host.Controls.Add(tile);
                host.Show();
                var label = (Label)Page(tile, "DLPdf_label");
                act?.Invoke(tile, label);
                return label.Text;
            }
        }

        [Fact]
        public void InstallDownloadsTheSetupFromTheServerAndRunsIt()
        {
            Uninstall();
            try
            {
                string text = Tile(PriveDor.PriveDor.Default.Device_PDF, (tile, label) =>
                {
                    Assert.Equal("安装", label.Text);
                    typeof(UC_Inter_DL).GetMethod("DLPdf_label_Click", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                        .Invoke(tile, new object[] { label, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) });
                    for (int i = 0; i < 300 && label.Text != "打开"; i++) { Application.DoEvents(); Thread.Sleep(100); }
                });
                Assert.Equal("打开", text);
                Assert.True(File.Exists(Path.Combine(Program, "tools", PriveDor.PriveDor.Default.Device_PDF)));
                Assert.True(UC_CHKey_Utils.PDF_IsInstalledPack());
            }
            finally
            {
                Uninstall();
            }
        }

        [Fact]
        public void TileStateFollowsTheInstallChecks()
        {
            Uninstall();
            try
            {
                // The Office add-in and the batch program are there; of the PDF program's three files only UTCPDF.exe.
                Put("UTC Office", "UTC ESign AddIn 2016", "braderex_addin.pfx");
                Put("UTC PDF", "UTCBatchSign.exe");
                Put("UTCPDF.exe");
                Assert.Equal("已经安装", Tile(PriveDor.PriveDor.Default.Device_Office));
                Assert.Equal("打开", Tile(PriveDor.PriveDor.Default.Device_Batch));
                Assert.Equal("安装", Tile(PriveDor.PriveDor.Default.Device_PDF));
            }
            finally
            {
                Uninstall();
            }
        }
    }
}
