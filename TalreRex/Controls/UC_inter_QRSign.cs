using System;
using System.Windows.Forms;

namespace TalreRex.Controls
{
    /// <summary>
    /// 扫码签章
    /// </summary>
    public partial class UC_inter_QRSign : UserControl
    {
        /// <summary>
        /// 点击扫码登录的图片
        /// </summary>
        public static event EventHandler myClickImgDis;
    }
}
