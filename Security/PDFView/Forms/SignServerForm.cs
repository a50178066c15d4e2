/*
 * Logs a user in to the sign server at the configured SignServerUrl and keeps the results in
 * static fields: the certificate with its key in SignCert, the seal image in SealData64, the
 * password in ServerUserPwd and success in isOK. GetCertFromServer does the fetch and can also be
 * called without the dialog; instead of throwing, it reports failure as a Return with Code "-1"
 * and the exception's message. The constructor resets isOK, so the flag reflects only the latest
 * dialog.
 */
using System;
using System.Drawing;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using PDFView.Commons;
using ZalneLio;
using ZalneLio.Utils;

namespace PDFView.Forms
{
    /// <summary>Logs in to the sign server (the "111" certificate server) and takes its certificate and seal.</summary>
    public class SignServerForm : Form
    {
        public static string ServerUserPwd = string.Empty;
        public static string SealData64 = string.Empty;
        /// <summary>
        /// Static, so the caller reads it after the dialog is gone.
        /// </summary>
        public static bool isOK;
        public static X509Certificate2 SignCert;

        private readonly TextBox user = new TextBox { Name = "user", Location = new Point(80, 10), Width = 160 };
        private readonly TextBox pwd = new TextBox { Name = "pwd", Location = new Point(80, 40), Width = 160, UseSystemPasswordChar = true };
        private readonly Label msg = new Label { Name = "msg", Location = new Point(10, 70), Size = new Size(240, 20), ForeColor = Color.Red };

        /// <param name="candel">whether the dialog may be cancelled</param>
        public SignServerForm(bool candel)
        {
            isOK = false;
            Text = "签章服务器";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            // When candel is false the title bar has no close box, and the dialog is meant to
            // close through a successful login.
            ControlBox = candel;
            ClientSize = new Size(260, 130);
            // The saved user name is shown first; logging in does not write it back.
            user.Text = Properties.Settings.Default.SignServerUserName;
            Button ok = new Button { Name = "ok", Text = "登录", Location = new Point(90, 95) };
            ok.Click += (s, e) =>
            {
                Return r = GetCertFromServer(Properties.Settings.Default.SignServerUrl, user.Text, pwd.Text);
                // Adding "" turns a null Message into an empty text.
                if (r.Code != "0") { msg.Text = r.Message + ""; return; }
                // The password is kept only after the server accepted it.
                ServerUserPwd = pwd.Text;
                isOK = true;
                Close();
            };
            Controls.Add(new Label { Text = "用户名", Location = new Point(10, 13), AutoSize = true });
            Controls.Add(new Label { Text = "密码", Location = new Point(10, 43), AutoSize = true });
            Controls.Add(user); Controls.Add(pwd); Controls.Add(msg); Controls.Add(ok);
            AcceptButton = ok;
        }

        /// <summary>The server's certificate (with its key) and seal for the user; Code "0" = got them.</summary>
        public static Return GetCertFromServer(string url, string username, string userpwd)
        {
            try
            {
                string certinfo, certpwd, sealinfo, signinfo;
                UTCFn.GetInfoFrom111Server(url, username, userpwd, out certinfo, out certpwd, out sealinfo, out signinfo);
                // certinfo is a Base64, password-protected certificate opened with certpwd;
                // Exportable lets its private key be exported later.
                SignCert = new X509Certificate2(Convert.FromBase64String(certinfo), certpwd, X509KeyStorageFlags.Exportable);
                // When the server sends no seal image, signinfo is used in its place.
                SealData64 = string.IsNullOrEmpty(sealinfo) ? signinfo : sealinfo;
                return new Return { Code = "0" };
            }
            catch (Exception ex)
            {
                // A failure leaves SignCert and SealData64 holding whatever an earlier call set.
                Global.logger.Error(ex);
                return new Return { Code = "-1", Message = ex.Message };
            }
        }
    }
}
