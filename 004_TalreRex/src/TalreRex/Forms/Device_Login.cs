using System;
using System.Windows.Forms;
using Pridevio.Cores;
using TalreRex.Controls;

namespace TalreRex.Forms
{
    /// <summary>
    /// 输入电子钥匙密码登录 (环境检测的数字签名项)；登录成功后记入 UC_KeyInfo.KeyPin，钥匙被锁时 Locked 为 true
    /// </summary>
    public class Device_Login : Form
    {
        internal TextBox pin_textBox = new TextBox();
        internal Label tip_label = new Label();
        internal Button ok_button = new Button();
        private readonly bool blnLocked;

        // 上次登录时电子钥匙已经被锁
        public static bool Locked;

        /// <param name="blnLocked">钥匙被锁时关闭窗口并记入 Locked (否则只提示)</param>
        public Device_Login(bool blnLocked)
        {
            this.blnLocked = blnLocked;
            Locked = false;
            Text = "电子钥匙登录";
            ClientSize = new System.Drawing.Size(300, 120);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            Label title = new Label { Text = "请输入电子钥匙密码", Left = 20, Top = 12, Width = 260 };
            pin_textBox.Name = "pin_textBox";
            pin_textBox.PasswordChar = '*';
            pin_textBox.SetBounds(20, 38, 260, 24);
            tip_label.Name = "tip_label";
            tip_label.ForeColor = System.Drawing.Color.Red;
            tip_label.SetBounds(20, 64, 260, 18);
            ok_button.Name = "ok_button";
            ok_button.Text = "确定";
            ok_button.SetBounds(120, 86, 75, 26);
            ok_button.Click += ok_button_Click;
            Button cancel_button = new Button { Text = "取消", DialogResult = DialogResult.Cancel };
            cancel_button.SetBounds(205, 86, 75, 26);
            AcceptButton = ok_button;
            CancelButton = cancel_button;
            Controls.AddRange(new Control[] { title, pin_textBox, tip_label, ok_button, cancel_button });
        }

        private void ok_button_Click(object sender, EventArgs e)
        {
            string pin = pin_textBox.Text;
            if (string.IsNullOrEmpty(pin))
            {
                tip_label.Text = "请输入钥匙密码";
                return;
            }
            TorbeRio.Return ret = UTCKey.LoginKey(pin);
            if (ret.Code == "0")
            {
                UC_CHKeyInfos.UC_KeyInfo.KeyPin = pin;
                DialogResult = DialogResult.OK;
                return;
            }
            tip_label.Text = Convert.ToString(ret.Message);
            // The key service's text for a locked key is "电子钥匙已经被锁".
            Locked = blnLocked && tip_label.Text.Contains("锁");
            if (Locked) DialogResult = DialogResult.Abort;
        }
    }
}
