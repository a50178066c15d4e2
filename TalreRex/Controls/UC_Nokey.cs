/*
 * Shows a page whose only content is a prompt asking for the key; the label fills the control, so
 * the text stays centred on resize.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TalreRex.Controls
{
    /// <summary>
    /// 我的钥匙：未插入电子钥匙
    /// </summary>
    public partial class UC_Nokey : UserControl
    {
        public UC_Nokey()
        {
            Name = "UC_Nokey";
            Dock = DockStyle.Fill;
            BackColor = Color.White;
            Label tip = new Label();
            tip.Name = "tip_label";
            tip.Text = "请插入您的电子钥匙";
            tip.Font = new Font("微软雅黑", 14F);
            tip.TextAlign = ContentAlignment.MiddleCenter;
            tip.Dock = DockStyle.Fill;
            Controls.Add(tip);
        }
    }
}
