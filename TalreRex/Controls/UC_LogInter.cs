/*
 * Builds the logged-in key page, with a label of key details and an exit button. The label's
 * details are read from the shared UtcEUkey state. The exit handler logs the key out only when
 * UtcEUkey.OnLoged is set and clears both stored PINs. It then raises Delegate_Exit even if the
 * logout threw, so the host can swap pages either way.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Pridevio.Cores;
using Pridevio.Entities;

namespace TalreRex.Controls
{
    /// <summary>
    /// 我的钥匙：已登录，显示钥匙信息
    /// </summary>
    public partial class UC_LogInter : UserControl
    {
        /// <summary>
        /// 退出登录
        /// </summary>
        public event Delegate_ExitInter Delegate_Exit;

        /// <summary>
        /// 由本页打开的窗口；拔出钥匙时关闭
        /// </summary>
        public static Form dev;

        internal Label info_label = new Label();
        internal Button exit_button = new Button();

        public UC_LogInter()
        {
            Name = "UC_LogInter";
            Dock = DockStyle.Fill;
            BackColor = Color.White;
            info_label.Name = "info_label";
            info_label.Font = new Font("微软雅黑", 11F);
            info_label.SetBounds(120, 60, 600, 200);
            exit_button.Name = "exit_button";
            exit_button.Text = "退出";
            exit_button.SetBounds(120, 280, 80, 30);
            exit_button.Click += exit_button_Click;
            Controls.Add(info_label);
            Controls.Add(exit_button);
            // The text is read once here, so later key changes do not refresh the label.
            info_label.Text = KeyText();
        }

        /// <summary>
        /// 钥匙信息
        /// </summary>
        internal static string KeyText()
        {
            string text = "钥匙编号：" + UtcEUkey.KeyId;
            // A failing token read is only logged, so the text still holds the key number and,
            // when Ware is set, the driver details.
            try
            {
                if (UtcEUkey.p11slot != null)
                {
                    var token = UtcEUkey.p11slot.ReadTokenInfo();
                    text += "\r\n序列号：" + token.SerialNumber;
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
            if (UtcEUkey.Ware != null)
                text += "\r\n驱动：" + UtcEUkey.Ware.LibraryName + "\r\nVID/PID：" + UtcEUkey.Ware.VID + "/" + UtcEUkey.Ware.PID;
            return text;
        }

        private void exit_button_Click(object sender, EventArgs e)
        {
            try
            {
                if (UtcEUkey.OnLoged)
                    UTCKey.LogoutKey();
                UtcEUkey.KeyPin = null;
                UtcEUkey.OnLoged = false;
                UC_CHKeyInfos.UC_KeyInfo.KeyPin = null;
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
            Delegate_Exit?.Invoke(this, EventArgs.Empty);
        }
    }
}
