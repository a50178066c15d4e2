/*
 * Shows an OAuth authorization page in an embedded browser and turns the returned code into a
 * stored token and user. The Load handler sets browser emulation and navigates to the
 * authorization URL. wb_Navigating records each URL the browser heads to, and wb_DocumentCompleted
 * scans those URLs for a code, exchanges it through OAuth_Token and stores the results in OAuth.
 * When the user has a unionid, it also sets QRResult and UC_Daemon_Info and closes this form and
 * the optional Login_APP.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Pridevio.Entities;
using Pridevio.Utils.NLog;
using PriveDor;
using TalreRex.Entities;
using TalreRex.Utils.WxUtil;

namespace TalreRex.Forms
{
    /// <summary>
    /// Sign-in dialog. Every URL the browser navigates to is recorded, and after each page load the
    /// recorded URLs are searched for a "code=" parameter to complete the sign-in.
    /// </summary>
    public class QR_Brow : Form
    {
        /// <summary>
        /// Holds the navigated URLs in order. It is cleared after each load's scan, so each URL is
        /// scanned only once.
        /// </summary>
        List<string> addressList = new List<string>();
        /// <summary>
        /// The login window to close after a successful sign-in. It stays null with the
        /// parameterless constructor, so then only this dialog closes.
        /// </summary>
        private Login_APP app = null;
        private IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private WebBrowser webBrowser1;
        private Button alter;

        public QR_Brow()
        {
            InitializeComponent();
        }

        public QR_Brow(Login_APP ctl)
        {
            InitializeComponent();
            app = ctl;
        }
        private void QR_Brow_Load(object sender, EventArgs e)
        {
            try
            {
                // A failure here is only logged, and the QR page still loads.
                TalreRex.Utils.WxUtil.IEVersion.BrowserEmulationSet();
            }
            catch (Exception ex)
            {
                Pridevio.Entities.Globals.logger.Error("IE 内核版本设置：" + ex);
            }
            // "appid=" is appended straight after WXQR, so that setting is expected to end where
            // the query string begins. The response_type=code part asks for the redirect that
            // carries the code= parameter scanned later.
            string uri = PriveDor.PriveDor.Default.Rildirec_Url;
            string account = "YOUR_WX_APP_ID";
            webBrowser1.ScriptErrorsSuppressed = true;
            webBrowser1.Navigate(PriveDor.PriveDor.Default.WXQR + "appid=" + account + "&redirect_uri=" + uri + "&response_type=code&scope=snsapi_login&state=STATE");
        }


        /// <summary>
        /// Runs after every page load and scans the addresses recorded since the previous load.
        /// </summary>
        private void wb_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            string code = string.Empty;
            // With no recorded addresses nothing is scanned and code stays empty.
            if (addressList.Count >= 1)
            {
                for (int i = 0; i < addressList.Count; i++)
                {
                    string address = addressList[i];
                    string[] str = address.Split('&');
                    foreach (var str1 in str)
                    {
                        if (str1.Contains("code="))
                        {
                            code = str1.Split('=')[1];
                            OAuth_Token ouot = new OAuth_Token();
                            OAuth_Token token = ouot.Get_token(code);
                            OAuth_User user = ouot.Get_UserInfo(token.access_token, token.openid);
                            OAuth.L_AuthToken = token;
                            OAuth.L_AuthUser = user;
                            // With an empty unionid, both windows stay open, but the token and
                            // user are already stored in OAuth.
                            if (string.IsNullOrEmpty(user.unionid))
                            {
                                break;
                            }
                            else
                            {
                                QRResult.accessToken = token._access_token;
                                UC_Daemon_Info.UserLogined = "0";
                                // Closes this dialog first, then the owning login window if one
                                // was passed in.
                                Close();
                                if (app != null)
                                {
                                    app.Close();
                                }
                            }
                            // This break leaves only the foreach over the parts; the outer for
                            // keeps scanning any later addresses in the list.
                            break;
                        }
                    }
                }
                addressList.Clear();
            }
        }



        private void wb_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            string tmp = e.Url.ToString();
            // Every URL is recorded before its page loads, so wb_Navigating must stay wired for
            // wb_DocumentCompleted to find the code.
            addressList.Add(tmp);

        }

        /// <summary>
        /// Closes only this dialog; OAuth, QRResult and the login window are left as they are.
        /// </summary>
        private void alter_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a 450x530 borderless, centered form: the browser fills a 490-pixel row and the
        /// close button fills a 40-pixel row below it. It also wires Load, Navigating and
        /// DocumentCompleted, which the sign-in flow depends on.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.webBrowser1 = new WebBrowser();
            this.alter = new Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.alter, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.webBrowser1, 0, 0);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Margin = new Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 490F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));
            this.tableLayoutPanel1.Size = new Size(450, 530);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // webBrowser1
            // 
            this.webBrowser1.Dock = DockStyle.Fill;
            this.webBrowser1.Location = new Point(0, 0);
            this.webBrowser1.Margin = new Padding(0);
            this.webBrowser1.MinimumSize = new Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.Size = new Size(450, 490);
            this.webBrowser1.TabIndex = 0;
            this.webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.wb_DocumentCompleted);
            this.webBrowser1.Navigating += new WebBrowserNavigatingEventHandler(this.wb_Navigating);
            // 
            // alter
            // 
            this.alter.BackColor = Color.FromArgb(0, 201, 82);
            this.alter.Dock = DockStyle.Fill;
            this.alter.FlatAppearance.BorderColor = Color.FromArgb(0, 201, 82);
            this.alter.FlatAppearance.BorderSize = 0;
            this.alter.FlatStyle = FlatStyle.Flat;
            this.alter.Font = new Font("黑体", 10.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.alter.ForeColor = Color.White;
            this.alter.Location = new Point(0, 490);
            this.alter.Margin = new Padding(0);
            this.alter.Name = "alter";
            this.alter.Size = new Size(450, 40);
            this.alter.TabIndex = 12;
            this.alter.Text = "点击关闭";
            this.alter.UseVisualStyleBackColor = false;
            this.alter.Click += new EventHandler(this.alter_Click);
            // 
            // QR_Brow
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(450, 530);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Font = new Font("黑体", 13F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(134)));
            this.FormBorderStyle = FormBorderStyle.None;
            this.Margin = new Padding(2);
            this.Name = "QR_Brow";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "扫码登录";
            this.Load += new EventHandler(this.QR_Brow_Load);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
