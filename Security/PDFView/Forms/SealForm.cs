/*
 * A dialog that lists the seals with a non-empty image, from the key by default or from a given
 * list, previews the selected one and lets the user set a size. On OK, Choose writes the static
 * picVal, optionally with a date stamped on it, and SealPer, then sets closePic so the caller
 * knows a choice was made. Because these fields are static, the next dialog starts from the last
 * choice.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Pridevio.Entities;
using Pridevio.Utils;
using PDFView.Commons;

namespace PDFView.Forms
{
    /// <summary>Picks the seal image (from the key, or a given list) and its size; can add the date.</summary>
    public class SealForm : Form
    {
        /// <summary>The seal's size factor (1 = the image at 0.75 pt per pixel).</summary>
        public static float SealPer = 1.0f;
        /// <summary>Date formats of the timestamp written on the seal (labels 1 and 2).</summary>
        public static string format1 = "yyyy-MM-dd";
        public static string format2 = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Keeps the last chosen image; closing the dialog without OK leaves it unchanged.
        /// </summary>
        public static string picVal = string.Empty;
        public bool closePic;

        private readonly ListBox list = new ListBox { Name = "list", Location = new Point(10, 10), Size = new Size(150, 160) };
        private readonly PictureBox pic = new PictureBox { Location = new Point(170, 10), Size = new Size(160, 160), SizeMode = PictureBoxSizeMode.Zoom, BorderStyle = BorderStyle.FixedSingle };
        private readonly NumericUpDown size = new NumericUpDown { Name = "size", Location = new Point(90, 180), Minimum = 10, Maximum = 300 };
        /// <summary>
        /// 1 stamps format1, 2 stamps format2, and any other value stamps nothing.
        /// </summary>
        private readonly int timeStampLabel;

        /// <summary>
        /// These constructors read the key's seals with CFn.GetSealFromSealForm at the moment the
        /// form is built.
        /// </summary>
        public SealForm() : this(CFn.GetSealFromSealForm(), 0) { }
        public SealForm(int timeStampLabel) : this(CFn.GetSealFromSealForm(), timeStampLabel) { }
        public SealForm(List<UtcESeal> seals) : this(seals, 0) { }

        private SealForm(List<UtcESeal> seals, int timeStampLabel)
        {
            this.timeStampLabel = timeStampLabel;
            Text = "选择印章";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(340, 220);
            list.DisplayMember = "Id";
            foreach (UtcESeal s in seals)
                if (!string.IsNullOrEmpty(s.Value)) list.Items.Add(s);
            // An image that cannot be decoded leaves the preview empty instead of throwing.
            list.SelectedIndexChanged += (s, e) => { try { pic.Image = CFn.Base64StringToImg(((UtcESeal)list.SelectedItem).Value); } catch { pic.Image = null; } };
            // Clamped to the control's 10..300 range, because NumericUpDown throws on a value
            // outside it; for example, SealPer 4 gives 400, which is shown as 300.
            size.Value = (decimal)Math.Max(10, Math.Min(300, SealPer * 100));
            Button ok = new Button { Name = "ok", Text = "确定", Location = new Point(250, 180) };
            ok.Click += (s, e) => Choose();
            Controls.Add(list); Controls.Add(pic); Controls.Add(new Label { Text = "大小(%)", Location = new Point(10, 183), AutoSize = true }); Controls.Add(size); Controls.Add(ok);
            AcceptButton = ok;
            // Runs after the handler is attached, so the first seal's preview appears at once.
            if (list.Items.Count > 0) list.SelectedIndex = 0;
        }

        private void Choose()
        {
            UtcESeal seal = list.SelectedItem as UtcESeal;
            // With nothing selected, OK does nothing and the dialog stays open.
            if (seal == null) return;
            picVal = timeStampLabel == 1 ? UTConvert.AddStrToPic(seal.Value, format1, 2)
                : timeStampLabel == 2 ? UTConvert.AddStrToPic(seal.Value, format2, 2) : seal.Value;
            // For example, 150 in the box gives SealPer 1.5.
            SealPer = (float)size.Value / 100f;
            closePic = true;
            Close();
        }
    }
}
