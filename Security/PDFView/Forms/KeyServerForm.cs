/*
 * A PIN dialog that, on OK, stores the PIN in PDFEntity, loads the seal list into the static
 * SealList and then checks the PIN with the key service. isOK tells the caller whether that check
 * passed; any failure keeps the dialog open and shows the reason in red.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Pridevio.Entities;
using PDFView.Commons;

namespace PDFView.Forms
{
    /// <summary>Fetches the inserted key's seal list (privedor.Service.GetAllSealWithOutLouOut) for SealForm.</summary>
    public class KeyServerForm : Form
    {
        /// <summary>
        /// Static, so the list outlives the dialog; every OK click replaces it.
        /// </summary>
        public static List<UtcESeal> SealList = new List<UtcESeal>();
        public bool isOK;
        private readonly TextBox pin = new TextBox { Name = "pin", UseSystemPasswordChar = true, Location = new Point(80, 10), Width = 150 };
        private readonly Label msg = new Label { Name = "msg", Location = new Point(10, 40), Size = new Size(240, 30), ForeColor = Color.Red };

        public KeyServerForm()
        {
            Text = "获取印章";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(250, 110);
            Button ok = new Button { Name = "ok", Text = "确定", Location = new Point(80, 75) };
            ok.Click += (s, e) =>
            {
                try
                {
                    // The PIN and the seal list are stored before the check, so a rejected PIN
                    // still leaves both set.
                    PDFEntity.UKeyPin = pin.Text;
                    SealList = CFn.GetSealFromSealForm();
                    JObject r = JObject.Parse(new privedor.Service().GetAllSealWithOutLouOut(pin.Text));
                    // Any Code other than "0" shows the service's message and keeps the dialog
                    // open, with isOK still false.
                    if ((string)r["Code"] != "0") { msg.Text = (string)r["Message"]; return; }
                    isOK = true;
                    Close();
                }
                catch (Exception ex) { msg.Text = ex.Message; }
            };
            Controls.Add(new Label { Text = "PIN码", Location = new Point(10, 13), AutoSize = true });
            Controls.Add(pin); Controls.Add(msg); Controls.Add(ok);
            AcceptButton = ok;
        }
    }
}
