/*
 * Shows the page for a key that is plugged in while its driver is missing. The page holds a
 * message and a link whose text is the driver address, fetched from the server while the control
 * is built. Clicking opens the link only when that text starts with "http", so the fallback
 * message never launches anything. Errors from fetching or launching are logged, not raised.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using Pridevio.Entities;

namespace TalreRex.Controls
{
    /// <summary>
    /// 我的钥匙：电子钥匙已插入，驱动未安装；下载地址来自服务器
    /// </summary>
    public partial class UC_DLDriver : UserControl
    {
        /// <summary>
        /// 驱动下载地址
        /// </summary>
        internal LinkLabel dl_linkLabel = new LinkLabel();

        public UC_DLDriver()
        {
            Name = "UC_DLDriver";
            Dock = DockStyle.Fill;
            BackColor = Color.White;
            Label tip = new Label();
            tip.Text = "电子钥匙已经插入，但检测到设备驱动未安装，请先安装电子钥匙驱动";
            tip.Font = new Font("微软雅黑", 12F);
            tip.TextAlign = ContentAlignment.MiddleCenter;
            tip.Dock = DockStyle.Top;
            tip.Height = 120;
            dl_linkLabel.Dock = DockStyle.Top;
            // Left-aligned: Mono draws the link of a centred LinkLabel out of place.
            dl_linkLabel.Height = 40;
            dl_linkLabel.LinkClicked += dl_linkLabel_LinkClicked;
            // Both controls dock to the top; the one added last is docked first and takes the top
            // edge, so the tip sits above the link.
            Controls.Add(dl_linkLabel);
            Controls.Add(tip);
            try
            {
                // The fetch runs synchronously in the constructor, so a slow server holds up
                // creating the page.
                string url = new UTCDriver().GetDriverDownLoadUrl();
                dl_linkLabel.Text = string.IsNullOrEmpty(url) ? "未获取到驱动下载地址" : url;
            }
            catch (Exception ex)
            {
                Globals.logger.Error("驱动下载地址：" + ex);
                dl_linkLabel.Text = "未获取到驱动下载地址";
            }
        }

        private void dl_linkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // Process.Start on a URL opens it with the shell's default handler, normally the
                // browser.
                if (dl_linkLabel.Text.StartsWith("http"))
                    Process.Start(dl_linkLabel.Text);
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
        }
    }
}
