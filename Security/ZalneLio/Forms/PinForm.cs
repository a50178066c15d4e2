/*
 * Asks for the electronic key's PIN and checks it with UTCKey.LoginKey. On code "0" it stores the
 * PIN in UtcEUkey.VerifyedPin and closes with OK; otherwise it shows the returned message and
 * stays open for another try.
 */
using System;
using System.Windows.Forms;
using Pridevio.Cores;
using Pridevio.Entities;

namespace ZalneLio.Forms
{
    /// <summary>
    /// 输入电子钥匙PIN码；钥匙校验通过后记入 UtcEUkey.VerifyedPin
    /// </summary>
    class PinForm : Form
    {
        private readonly TextBox pin_textBox = new TextBox { PasswordChar = '*', Left = 20, Top = 40, Width = 220 };
        private readonly Label tip_label = new Label { Text = "请输入PIN码", Left = 20, Top = 15, Width = 220 };

        public PinForm()
        {
            Text = "电子钥匙PIN码";
            ClientSize = new System.Drawing.Size(260, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            Button ok_button = new Button { Text = "确定", Left = 80, Top = 75 };
            Button cancel_button = new Button { Text = "取消", Left = 165, Top = 75, DialogResult = DialogResult.Cancel };
            ok_button.Click += ok_button_Click;
            // Enter runs ok_button_Click. The OK button has no DialogResult of its own, so the
            // form closes only when the handler sets one after a successful check.
            AcceptButton = ok_button;
            CancelButton = cancel_button;
            Controls.AddRange(new Control[] { tip_label, pin_textBox, ok_button, cancel_button });
        }

        private void ok_button_Click(object sender, EventArgs e)
        {
            TorbeRio.Return ret = UTCKey.LoginKey(pin_textBox.Text);
            if (ret.Code == "0")
            {
                // The PIN is stored only after the key has accepted it, so a rejected PIN never
                // reaches VerifyedPin.
                UtcEUkey.VerifyedPin = pin_textBox.Text;
                DialogResult = DialogResult.OK;
                return;
            }
            tip_label.Text = Convert.ToString(ret.Message);
        }
    }
}
