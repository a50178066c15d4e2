/*
 * A borderless 200x40 window centred on the screen that only shows a please-wait label; it has no
 * button, so the code that shows it must close it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PDFView.Forms
{
    /// <summary>The "busy" cover window.</summary>
    public class NotVisible : Form
    {
        public NotVisible()
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(200, 40);
            Controls.Add(new Label { Text = "正在处理，请稍候...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
        }
    }
}
