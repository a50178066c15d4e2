/*
 * A dialog that edits the seal size as a percentage and the remember-PIN flag. Only OK writes them
 * to SealForm.SealPer and PDFEntity.RemeKeyPin; closing the dialog any other way leaves both
 * unchanged.
 */
using System.Drawing;
using System.Windows.Forms;
using PDFView.Commons;

namespace PDFView.Forms
{
    /// <summary>The viewer's settings: the seal size and whether the key's PIN is remembered.</summary>
    public class SettingForm : Form
    {
        public SettingForm()
        {
            Text = "设置";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(260, 110);
            Controls.Add(new Label { Text = "印章大小(%)", Location = new Point(10, 12), AutoSize = true });
            // For example, SealPer 1.2 shows as 120.
            NumericUpDown size = new NumericUpDown { Name = "size", Location = new Point(120, 10), Minimum = 10, Maximum = 300, Value = (decimal)(SealForm.SealPer * 100) };
            CheckBox reme = new CheckBox { Name = "reme", Text = "记住PIN", Location = new Point(10, 40), AutoSize = true, Checked = PDFEntity.RemeKeyPin };
            // The button's DialogResult closes the modal dialog once the Click handler has saved
            // the values.
            Button ok = new Button { Text = "确定", Location = new Point(90, 75), DialogResult = DialogResult.OK };
            // For example, 80 is saved as SealPer 0.8.
            ok.Click += (s, e) => { SealForm.SealPer = (float)size.Value / 100f; PDFEntity.RemeKeyPin = reme.Checked; };
            Controls.Add(size); Controls.Add(reme); Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}
