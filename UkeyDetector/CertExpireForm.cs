/*
 * A fixed, top-most dialog telling the user that the signing certificate has expired, or in how
 * many days it will expire, closed by its single OK button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ukeydetector
{
    /// <summary>
    /// 证书到期提醒：TimeSpan.Zero 为已过期，否则为剩余时间
    /// </summary>
    public class CertExpireForm : Form
    {
        /// <summary>
        /// 还未显示过；显示前由调用者置为 false
        /// </summary>
        public bool ifminized = true;

        /// <summary>
        /// Only a span exactly equal to TimeSpan.Zero selects the expired text; any other value,
        /// negative ones included, goes through the day-count text.
        /// </summary>
        public CertExpireForm(TimeSpan lefttime)
        {
            this.Text = "证书到期提醒";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.BackColor = Color.White;
            this.ClientSize = new Size(360, 150);
            this.Font = new Font("黑体", 10.5F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);

            Label msg = new Label();
            msg.Name = "msg";
            if (lefttime == TimeSpan.Zero)
            {
                msg.Text = "您的电子签章证书已过期，请及时更新证书";
            }
            else
            {
                // Days are rounded up, so a span of 1.2 days shows 2 and a span of 0.5 days shows
                // 1.
                msg.Text = string.Format("您的电子签章证书将在{0}天后过期，请及时更新证书", (int)Math.Ceiling(lefttime.TotalDays));
            }
            msg.Location = new Point(20, 20);
            msg.Size = new Size(320, 60);
            msg.TextAlign = ContentAlignment.MiddleCenter;
            this.Controls.Add(msg);

            Button okbtn = new Button();
            okbtn.Text = "确定";
            okbtn.FlatStyle = FlatStyle.Flat;
            okbtn.FlatAppearance.BorderSize = 0;
            okbtn.ForeColor = Color.White;
            okbtn.BackColor = Color.FromArgb(0, 200, 83);
            okbtn.Location = new Point(130, 95);
            okbtn.Size = new Size(100, 32);
            okbtn.Click += delegate { this.Close(); };
            this.Controls.Add(okbtn);
            // With AcceptButton set, pressing Enter runs the same Close as a click.
            this.AcceptButton = okbtn;
        }
    }
}
