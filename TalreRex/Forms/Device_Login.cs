using System;
using System.Drawing;
using System.Windows.Forms;
using TalreRex.Controls;

namespace TalreRex.Forms
{
    /// <summary>
    /// 输入电子钥匙密码登录 (环境检测的数字签名项)：我的钥匙的密码页 UC_Hkey，登录后记入 UC_KeyInfo.KeyPin；钥匙被锁时 Locked 为 true
    /// </summary>
    public class Device_Login : Form
    {
        internal UC_Hkey hkey = new UC_Hkey();
        private readonly bool blnLocked;

        // 上次登录时电子钥匙已经被锁
        public static bool Locked;

        /// <param name="blnLocked">钥匙被锁时关闭窗口并记入 Locked (否则只提示)</param>
        public Device_Login(bool blnLocked)
        {
            this.blnLocked = blnLocked;
            Locked = false;
            Text = "电子钥匙登录";
            ClientSize = new Size(640, 230);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            hkey.Delegate_Login += (s, e) => DialogResult = DialogResult.OK;
            // After UC_Hkey's own handler, which logs in and shows the key service's message.
            hkey.login_button.Click += login_button_Click;
            AcceptButton = hkey.login_button;
            Controls.Add(hkey);
        }

        private void login_button_Click(object sender, EventArgs e)
        {
            // The key service's text for a locked key is "电子钥匙已经被锁".
            Locked = blnLocked && hkey.tip_label.Text.Contains("被锁");
            if (Locked) DialogResult = DialogResult.Abort;
        }
    }
}
