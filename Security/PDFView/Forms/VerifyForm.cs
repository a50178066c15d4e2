/*
 * Shows one seal's verification JSON, pretty-printed, in a read-only text box titled with the seal
 * name; Escape closes it.
 */
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace PDFView.Forms
{
    /// <summary>The details of one seal, from PDFSeal.VerifyESeal(file, name, true)'s JSON.</summary>
    public class VerifyForm : Form
    {
        public VerifyForm(string sealName, string json)
        {
            Text = "验证印章 " + sealName;
            StartPosition = FormStartPosition.CenterParent;
            KeyPreview = true;
            KeyDown += (s, e) => { if (e.KeyCode == Keys.Escape) Close(); };
            ClientSize = new Size(560, 320);
            string text;
            // Text that is not JSON is shown exactly as it came.
            try { text = JToken.Parse(json).ToString(); } catch { text = json; }
            // Line breaks are turned into \r\n, the break that a multiline TextBox shows.
            Controls.Add(new TextBox { Name = "details", Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Text = text.Replace("\n", "\r\n") });
        }
    }
}
