/*
 * A fixed dialog telling the user that too many wrong PINs have locked the signing key, closed by
 * its single OK button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ukeydetector
{
    /// <summary>
    /// 密码输入次数用完、钥匙被锁时弹出：请联系相关人员解锁
    /// </summary>
    public class UnlockKeyForm : Form
    {
        public UnlockKeyForm()
        {
            // Unlike the expiry reminder, this dialog sets neither TopMost nor a start position.
            this.Text = "电子签章已锁定";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.ShowInTaskbar = false;
            this.BackColor = Color.White;
            this.ClientSize = new Size(360, 150);
            this.Font = new Font("黑体", 10.5F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);

            Label msg = new Label();
            msg.Text = "密码出错次数过多，签章已被锁定，请联系相关人员解锁";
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
            // DialogResult OK closes the form when it is shown modally, so no click handler is
            // needed; if the form is shown modelessly, the button would not close it.
            okbtn.DialogResult = DialogResult.OK;
            this.Controls.Add(okbtn);
            // Pressing Enter triggers the same OK result.
            this.AcceptButton = okbtn;
        }
    }
}
