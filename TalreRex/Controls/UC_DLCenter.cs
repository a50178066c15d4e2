/*
 * Builds the download centre page as a white, fill-docked flow panel with 30-pixel padding. The
 * panel holds three download tiles, each given a device entry from PriveDor.PriveDor.Default plus
 * a title and caption.
 */
using System.Drawing;
using System.Windows.Forms;

namespace TalreRex.Controls
{
    /// <summary>
    /// 下载中心：PDF签章、Office签章、批签工具各一个下载块（UC_Inter_DL）
    /// </summary>
    public partial class UC_DLCenter : UserControl
    {
        public UC_DLCenter()
        {
            Name = "UC_DLCenter";
            Dock = DockStyle.Fill;
            BackColor = Color.White;
            FlowLayoutPanel tiles = new FlowLayoutPanel();
            tiles.Dock = DockStyle.Fill;
            tiles.Padding = new Padding(30);
            // Tiles appear in the order added, PDF, Office, then batch, and the flow panel wraps
            // them when the width runs out.
            tiles.Controls.Add(new UC_Inter_DL(PriveDor.PriveDor.Default.Device_PDF, "PDF签章", "对PDF文件进行签章"));
            tiles.Controls.Add(new UC_Inter_DL(PriveDor.PriveDor.Default.Device_Office, "Office签章", "在Word、Excel中签章"));
            tiles.Controls.Add(new UC_Inter_DL(PriveDor.PriveDor.Default.Device_Batch, "批签工具", "批量对PDF文件进行签章"));
            Controls.Add(tiles);
        }
    }
}
