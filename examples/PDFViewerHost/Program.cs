using System;
using System.Windows.Forms;
using PDFView;

namespace PDFViewerHost
{
    /// <summary>A window hosting the viewer control: PDFViewerHost.exe [--batch] [file.pdf]</summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            SKF_.NET.WindowsOids.Register();   // the SM2 names Windows knows (stubs/SKF), for an SM2 key
            // --batch: the batch signer's "position only" mode (PDFViewer.OnlyShowPDF): the placement is
            // not signed, its position comes back through Alarm (UDPResult), then the host closes the file.
            if (args.Length > 0 && args[0] == "--batch")
            {
                PDFViewer.OnlyShowPDF = true;
                args = args.Length > 1 ? new[] { args[1] } : new string[0];
            }
            Form form = new Form { Text = "PDFViewerHost", Width = 1000, Height = 760 };
            PDFViewer viewer = new PDFViewer { Dock = DockStyle.Fill };
            viewer.OnAddSeal += () =>
            {
                Console.WriteLine("OnAddSeal");
                if (PDFViewer.OnlyShowPDF)
                    viewer.UDPResult();
            };
            viewer.OnDelSeal += () => Console.WriteLine("OnDelSeal");
            viewer.Alarm += p => Console.WriteLine("Alarm {0} {1}; CloseFile {2}", p[0], p[1], viewer.CloseFile());
            // The host API, one menu item a call; each prints its result.
            MenuStrip menu = new MenuStrip();
            menu.Items.Add("TotalPage", null, (s, e) => { int n = 0; Console.WriteLine("TotalPage {0} {1}", viewer.TotalPage(ref n), n); });
            menu.Items.Add("CurrentPage", null, (s, e) => { int n = 0; Console.WriteLine("CurrentPage {0} {1}", viewer.CurrentPage(ref n), n); });
            menu.Items.Add("GetSealNum", null, (s, e) => { string n = null; Console.WriteLine("GetSealNum {0} {1}", viewer.GetSealNum(ref n), n); });
            menu.Items.Add("CloseFile", null, (s, e) => Console.WriteLine("CloseFile {0}", viewer.CloseFile()));
            form.Controls.Add(viewer);
            form.Controls.Add(menu);
            if (args.Length > 0)
                form.Shown += (s, e) => viewer.FileName = args[0];
            Application.Run(form);
        }
    }
}
