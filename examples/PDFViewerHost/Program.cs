using System;
using System.Windows.Forms;
using PDFView;

namespace PDFViewerHost
{
    /// <summary>A window hosting the viewer control: PDFViewerHost.exe [file.pdf]</summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Form form = new Form { Text = "PDFViewerHost", Width = 1000, Height = 760 };
            PDFViewer viewer = new PDFViewer { Dock = DockStyle.Fill };
            viewer.OnAddSeal += () => Console.WriteLine("OnAddSeal");
            viewer.OnDelSeal += () => Console.WriteLine("OnDelSeal");
            form.Controls.Add(viewer);
            if (args.Length > 0)
                form.Shown += (s, e) => viewer.FileName = args[0];
            Application.Run(form);
        }
    }
}
