// Stand-in for the vendor's setup programs of TalreRex's download centre (not the product). stubs/start.sh builds it
// into the stand-in server's data/utcres as UTC_PDF.exe (the PDF seal package) and, with OFFICE defined, UTC_OFFICE.exe
// (the Office add-in), the downloads that UESSV.INF names. Run with arguments (the client runs a download
// "/wait /S /VERYSILENT /NORESTART" from <program folder>\tools), it "installs" the files the client's install checks
// look for: PDF: UTCPDF.exe in the program folder, UTCBatchSign.exe and UTC_PDFs_Sign.exe in its "UTC PDF" folder (copies
// of itself), empty PDFView.dll and pdfium.dll in the system folder ($UTCEKACI_DIR here); Office: an empty
// "UTC Office\UTC ESign AddIn 2016\braderex_addin.pfx" in the program folder. Run without arguments (a copy that 打开
// starts) it is the installed program: a message box names it.
using System;
using System.IO;
using System.Windows.Forms;

static class Setup
{
    static void Main(string[] args)
    {
        string self = typeof(Setup).Assembly.Location, name = Path.GetFileName(self);
        if (args.Length == 0)
        {
            MessageBox.Show(name + ": stand-in of the installed program", name);
            return;
        }
        string program = Path.GetDirectoryName(Path.GetDirectoryName(self));
#if OFFICE
        string addin = Path.Combine(program, "UTC Office", "UTC ESign AddIn 2016");
        Directory.CreateDirectory(addin);
        File.WriteAllBytes(Path.Combine(addin, "braderex_addin.pfx"), new byte[0]);
#else
        string system = Environment.GetEnvironmentVariable("UTCEKACI_DIR") ?? Environment.SystemDirectory;
        File.WriteAllBytes(Path.Combine(system, "PDFView.dll"), new byte[0]);
        File.WriteAllBytes(Path.Combine(system, "pdfium.dll"), new byte[0]);
        File.Copy(self, Path.Combine(program, "UTCPDF.exe"), true);
        string pdf = Path.Combine(program, "UTC PDF");
        Directory.CreateDirectory(pdf);
        File.Copy(self, Path.Combine(pdf, "UTCBatchSign.exe"), true);
        File.Copy(self, Path.Combine(pdf, "UTC_PDFs_Sign.exe"), true);
#endif
    }
}
