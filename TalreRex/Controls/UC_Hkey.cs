/*
 * Provides the PIN login page for a plugged-in key. Login checks the PIN and asks PRIDEVIOServices
 * for a slot opened with it. On success it stores the PIN and slot in UtcEUkey and in
 * UC_CHKeyInfos.UC_KeyInfo, then raises Delegate_Login. Every failure becomes red text in
 * tip_label and a false return. Login is internal, so code other than the button can call it too.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Net.Pkcs11Interop.Common;
using Pridevio.Entities;
using Pridevio.Utils;

namespace TalreRex.Controls
{
    /// <summary>
    /// 我的钥匙：电子钥匙已插入，输入PIN码登录
    /// </summary>
    public partial class UC_Hkey : UserControl
    {
        /// <summary>
        /// 登录成功
        /// </summary>
        public event Delegate_Logined Delegate_Login;

        internal TextBox pin_textBox = new TextBox();
        internal Button login_button = new Button();
        internal Label tip_label = new Label();

        public UC_Hkey()
        {
            Name = "UC_Hkey";
            Dock = DockStyle.Fill;
            BackColor = Color.White;
            Label title = new Label();
            title.Text = "电子钥匙已经插入，请输入钥匙密码";
            title.Font = new Font("微软雅黑", 12F);
            // Controls are placed at fixed pixel bounds, with the text box, the button and the tip
            // sharing a left edge of 200.
            title.SetBounds(200, 80, 420, 30);
            pin_textBox.Name = "pin_textBox";
            pin_textBox.PasswordChar = '*';
            pin_textBox.SetBounds(200, 130, 260, 28);
            login_button.Name = "login_button";
            login_button.Text = "登录";
            login_button.SetBounds(470, 128, 80, 30);
            login_button.Click += login_button_Click;
            tip_label.Name = "tip_label";
            tip_label.ForeColor = Color.Red;
            tip_label.SetBounds(200, 170, 420, 30);
            Controls.AddRange(new Control[] { title, pin_textBox, login_button, tip_label });
        }

        private void login_button_Click(object sender, EventArgs e)
        {
            Login(pin_textBox.Text);
        }

        /// <summary>
        /// PIN码登录；成功后通知 UC_CHKeyInfos 显示 UC_LogInter
        /// </summary>
        internal bool Login(string pin)
        {
            // Clears an earlier error first, so a later success does not leave stale text behind.
            tip_label.Text = "";
            if (string.IsNullOrEmpty(pin))
            {
                tip_label.Text = "请输入钥匙密码";
                return false;
            }
            try
            {
                PRIDEVIOServices uts = new PRIDEVIOServices();
                CKR enResult;
                List<string> listLibrarys = new List<string>();
                // A null slot means login failed; enResult then gives the PKCS#11 reason.
                Net.Pkcs11Admin.Pkcs11Slot ks = uts.GetSelectedSlot(pin, out enResult, out listLibrarys);
                if (ks == null)
                {
                    // Only a wrong PIN gets its own text; any other code is shown by its enum
                    // name, e.g. "登录失败：CKR_PIN_LOCKED".
                    tip_label.Text = enResult == CKR.CKR_PIN_INCORRECT ? "密码错误，请重新输入" : "登录失败：" + enResult;
                    return false;
                }
                // The shared state is stored before the event fires, so handlers already see the
                // PIN and slot.
                UtcEUkey.KeyPin = pin;
                UtcEUkey.p11slot = ks;
                UtcEUkey.OnLoged = true;
                UC_CHKeyInfos.UC_KeyInfo.KeyPin = pin;
                UC_CHKeyInfos.UC_KeyInfo.slot = ks;
                // With no subscriber nothing is raised, but the login still counts and true is
                // returned.
                Delegate_Login?.Invoke(this, EventArgs.Empty);
                return true;
            }
            catch (Exception ex)
            {
                Globals.logger.Error("PIN登录：" + ex);
                // The key service throws "<code>PRIDEVIOError<text>" (wrong PIN, locked key...):
                // its text is shown.
                int i = ex.Message.IndexOf("PRIDEVIOError");
                // For a message "0x6PRIDEVIOErrorKey locked\r\n" the label shows "Key locked "
                // with the line break turned into a space; a message without the marker shows the
                // generic text.
                tip_label.Text = i >= 0 ? ex.Message.Substring(i + "PRIDEVIOError".Length).Replace("\r\n", " ").Replace("\n", " ") : "登录失败";
                return false;
            }
        }
    }
}
