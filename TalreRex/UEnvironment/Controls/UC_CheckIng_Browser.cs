/*
 * Checks on load whether Chrome is installed through UC_CHKey_Utils and shows the result in the
 * designer's icons and read-only text boxes; a failed check also raises the shared counter
 * UC_CheckIng.PrNO. The version text it gets is kept in a field, so clicking the label, the big
 * icon or the status box opens a modal UF_Solvepr dialog with it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TalreRex.Entities;
using TalreRex.UEnvironment.Forms;
using TalreRex.Utils;

namespace TalreRex.UEnvironment.Controls
{
    public partial class UC_CheckIng_Browser : UserControl
    {
        /// <summary>
        /// Version text written by CheckChrome during Load and handed to the UF_Solvepr dialog on
        /// each click.
        /// </summary>
        private string Check_Msg_Chrome;

        public UC_CheckIng_Browser()
        {
            CheckForIllegalCrossThreadCalls = false;
            InitializeComponent();
        }


        private void chrome_label_Click(object sender, EventArgs e)
        {
            UF_Solvepr form = new UF_Solvepr(CheckType.BS_Chrome, Check_Msg_Chrome, 0, 0);
            form.ShowDialog();
        }

        private void UC_CheckIng_Browser_Load(object sender, EventArgs e)
        {
            //初始化Panel的Scroll
            PanelScrollHelper.InitializePanelScroll(all_tableLayoutPanel);
            //初始化Panel的Scroll
            PanelScrollHelper.InitializePanelScroll(browser_tableLayoutPanel);
            // The returned bool is discarded here; the field and the controls carry the outcome.
            CheckChrome(out Check_Msg_Chrome);

        }
        /// <summary>
        /// 检查谷歌浏览器
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        private bool CheckChrome(out String version)
        {
            // Both branches show the version text: after "Google Chrome V " on success and after
            // "版本：" otherwise.
            bool bl_chrome = UC_CHKey_Utils.IsChromeInstall(out version);

            if (bl_chrome)
            {
                //成功 修改图标
                chrome_pictureBox.Image = global::TalreRex.Properties.Resources.testing_ie_1;
                ok_chrome_pictureBox.Image = Properties.Resources.ok;
                chrome_label.ForeColor = MainForm_Utils.GetOKColor();
                chrome1_textBox.Text = "Google Chrome V " + version;
                chrome3_textBox.Text = UF_Solvepr.TOK;
                return bl_chrome;
            }
            else
            {
                // On failure the icons keep their designer defaults, the ask image and the orange
                // label colour.
                UC_CheckIng.PrNO++;
                chrome1_textBox.Text = "版本：" + version;
                chrome3_textBox.Text = UF_Solvepr.TINFO;
            }
            return bl_chrome;
        }
        #region 控件方法
        /// <summary>
        /// 检查细分项内容 浏览器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chrome1_textBox_MouseHover(object sender, EventArgs e)
        {
            // Shows the whole text as a tip, since the box is only 140 pixels wide and may cut it
            // off.
            MainForm_Utils.TipShow(chrome1_textBox, chrome1_textBox.Text);
        }
        /// <summary>
        /// 检查错误的内容 谷歌浏览器
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void chrome3_textBox_MouseHover(object sender, EventArgs e)
        {
            MainForm_Utils.TipShow(chrome3_textBox, chrome3_textBox.Text);
        }
        #endregion
    }
}
