using System;
using System.Drawing;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using PDFView.Commons;

namespace PDFView.Forms
{
    /// <summary>The key's PIN: logs in to the key and keeps the PIN and the signer's certificate in PDFEntity.</summary>
    public class PinForm : Form
    {
        public bool iOK;
        private readonly TextBox pin = new TextBox { Name = "pin", UseSystemPasswordChar = true, Location = new Point(80, 10), Width = 150 };
        private readonly Label msg = new Label { Name = "msg", Location = new Point(10, 40), Size = new Size(240, 30), ForeColor = Color.Red };

        public PinForm()
        {
            Text = "请输入PIN码";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(250, 110);
            Button ok = new Button { Name = "ok", Text = "确定", Location = new Point(80, 75) };
            ok.Click += (s, e) => Login();
            Controls.Add(new Label { Text = "PIN码", Location = new Point(10, 13), AutoSize = true });
            Controls.Add(pin); Controls.Add(msg); Controls.Add(ok);
            AcceptButton = ok;
        }

        private void Login()
        {
            try
            {
                JObject r = JObject.Parse(new privedor.Service().GetAllSealWithOutLouOut(pin.Text));
                if ((string)r["Code"] != "0")
                {
                    msg.Text = (string)r["Message"];
                    return;
                }
                PDFEntity.UKeyPin = pin.Text;
                // The signing certificate, SM2 first (an SM2 key's own certificate, else the store's RSA one);
                // its algorithm is what sends DoSealSign down its SM2 route.
                PDFEntity.cert = Pridevio.Cores.UTCert.GetSignerCertRSM(null, null);
                PDFEntity.CertAlg = PDFEntity.cert?.SignatureAlgorithm.Value;
                iOK = true;
                Close();
            }
            catch (Exception ex)
            {
                Global.logger.Error(ex);
                msg.Text = ex.Message;
            }
        }
    }
}
