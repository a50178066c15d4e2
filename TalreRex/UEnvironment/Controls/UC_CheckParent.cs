/*
 * Builds the start page of the environment check: an image, a title and a start button at fixed
 * coordinates. The constructor stores the caller's handler in the static Delegate_chk. The button
 * only forwards its click to that handler, so the host decides what replaces this page. Because
 * the field is static, building another instance replaces the handler for every instance.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace TalreRex.UEnvironment.Controls
{
    /// <summary>
    /// 信息检测：开始页，“开始检测”经 Delegate_chk 换成检测页 UC_CheckIng
    /// </summary>
    public partial class UC_CheckParent : UserControl
    {
        /// <summary>
        /// 开始检测 (UC_CheckIng 的“重新检测”也经它重新开始)
        /// </summary>
        internal static EventHandler Delegate_chk;

        internal Button start_button = new Button();

        public UC_CheckParent(EventHandler chk)
        {
            Delegate_chk = chk;
            Name = "UC_CheckParent";
            Dock = DockStyle.Fill;
            BackColor = Color.White;
            PictureBox pic = new PictureBox();
            pic.Image = Properties.Resources.testing_data_2;
            pic.SizeMode = PictureBoxSizeMode.CenterImage;
            pic.SetBounds(350, 60, 190, 150);
            Label title = new Label();
            title.Text = "检测电子钥匙、签章客户端、系统、浏览器及OFFICE环境";
            title.Font = new Font("微软雅黑", 12F);
            title.TextAlign = ContentAlignment.MiddleCenter;
            title.SetBounds(200, 230, 490, 30);
            start_button.Name = "start_button";
            start_button.Text = "开始检测";
            start_button.Font = new Font("微软雅黑", 11F);
            start_button.SetBounds(385, 290, 120, 36);
            start_button.Click += start_button_Click;
            Controls.AddRange(new Control[] { pic, title, start_button });
        }

        private void start_button_Click(object sender, EventArgs e)
        {
            // With no handler stored, a click does nothing.
            Delegate_chk?.Invoke(sender, e);
        }
    }
}
