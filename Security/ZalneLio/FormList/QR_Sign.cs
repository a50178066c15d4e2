using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZalneLio.NetWorks.WebSocket.CallUtil;
using ZalneLio.Utils;

namespace ZalneLio.FormList
{
    /// <summary>
    /// "码上签": the QR code of Settings.qrurl?cid=&lt;channel&gt;&amp;type=seal|cert for the phone app, which joins the
    /// relay channel cid; CallResponse plays the PC's side on that channel. Shows the progress.
    /// </summary>
    public class QR_Sign : UserControl
    {
        private readonly PictureBox qr_pictureBox = new PictureBox { Size = new Size(200, 200), SizeMode = PictureBoxSizeMode.Zoom };
        private readonly Label tip_label = new Label { Text = "请使用手机扫描二维码签署", AutoSize = false, TextAlign = ContentAlignment.MiddleCenter };
        private static QR_Sign current;

        /// <summary>The channel id the QR code carries.</summary>
        internal string Cid { get; private set; }

        private QR_Sign(string type)
        {
            current = this;
            Dock = DockStyle.Fill;
            BackColor = Color.White;
            Cid = Pridevio.Utils.PRIDEVIOFn.NewUuidString();
            qr_pictureBox.Image = UTCFn.GetQRCodeBase64("200", "704214", "1", Properties.Settings.Default.qrurl + "?cid=" + Cid + "&type=" + type);
            Controls.Add(qr_pictureBox);
            Controls.Add(tip_label);
            Resize += (s, e) => Place();
            Place();
        }

        /// <summary>PDF/Office files to seal with the phone's seal.</summary>
        public QR_Sign(WS_Login wc, List<SortedList<string, string>> files, string model) : this("seal")
        {
            new CallResponse().PrintMsg(wc, Cid, files);
        }

        /// <summary>Office files to seal at one page and position.</summary>
        public QR_Sign(WS_Login wc, List<string> offices, string model, int pageNo, int x, int y) : this("seal")
        {
            new CallResponse().PrintMsg(wc, Cid, offices, pageNo, x, y);
        }

        /// <summary>Files to sign with the phone's certificate and envelope (file + endname).</summary>
        public QR_Sign(WS_Login wc, List<string> pdfs, string model, string endname, string certbase64) : this("cert")
        {
            new CallResponse().PrintMsg(wc, Cid, pdfs, endname, certbase64);
        }

        private void Place()
        {
            qr_pictureBox.Location = new Point(Math.Max(0, (Width - qr_pictureBox.Width) / 2), 10);
            tip_label.SetBounds(0, qr_pictureBox.Bottom + 5, Width, 30);
        }

        private static void Show(string message)
        {
            QR_Sign panel = current;
            if (panel == null || panel.IsDisposed)
                return;
            if (panel.InvokeRequired)
                panel.BeginInvoke(new Action(() => panel.tip_label.Text = message));
            else
                panel.tip_label.Text = message;
        }

        /// <summary>Shows a message of the phone signing (SignDet.Delegate_Display).</summary>
        public static void wc_LoadDisplay(string message)
        {
            Show(message);
        }

        /// <summary>Shows that file i of total is written (SignDet.Delegate_General).</summary>
        public static void wc_DownloadProgressChanged(int i, int total)
        {
            Show("正在签署 " + i + "/" + total);
        }
    }
}
