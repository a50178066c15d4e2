/*
 * Shows a verification result JSON as a table. It accepts an array of objects, a single object, an
 * object whose Result holds them either as JSON or as a JSON string, or text that is not JSON at
 * all; Escape closes the window.
 */
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace PDFView.Forms
{
    /// <summary>Lists every signature of the file, one row each, from PDFSeal.VerifyESeal's JSON.</summary>
    public class SigsForm : Form
    {
        public SigsForm(string json)
        {
            Text = "验证结果";
            StartPosition = FormStartPosition.CenterParent;
            KeyPreview = true;
            KeyDown += (s, e) => { if (e.KeyCode == Keys.Escape) Close(); };
            ClientSize = new Size(760, 300);
            ListView view = new ListView { Name = "sigs", Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, GridLines = true };
            Controls.Add(view);
            JToken token;
            // Text that cannot be parsed becomes a one-item array holding the string, so it is
            // shown as a single row.
            try { token = JToken.Parse(json); } catch { token = new JArray(json); }
            // For example, {"Result":"[{...}]"} is parsed a second time to reach the array.
            if (token is JObject && token["Result"] != null) token = token["Result"].Type == JTokenType.String ? JToken.Parse((string)token["Result"]) : token["Result"];
            // A single row is wrapped in an array so the loop below handles every shape the same
            // way.
            if (!(token is JArray)) token = new JArray(token);
            foreach (JToken row in token)
            {
                if (row is JObject)
                {
                    // The columns come from the first object only: cert and dn are 200 wide and
                    // the rest 90.
                    if (view.Columns.Count == 0)
                        foreach (JProperty p in ((JObject)row).Properties()) view.Columns.Add(p.Name, p.Name == "cert" || p.Name == "dn" ? 200 : 90);
                    // row.First is the first property and .First is its value, which becomes the
                    // row's first cell.
                    ListViewItem item = new ListViewItem(row.First.First.ToString());
                    // Skips the first property because its value already fills the first cell.
                    foreach (JProperty p in ((JObject)row).Properties()) if (p != row.First) item.SubItems.Add(p.Value.ToString());
                    view.Items.Add(item);
                }
                else
                {
                    // Rows that are not objects go into one wide, untitled column.
                    if (view.Columns.Count == 0) view.Columns.Add("", 700);
                    view.Items.Add(row.ToString());
                }
            }
        }
    }
}
