using System;
using System.Windows.Forms;

namespace TalreRex.UEnvironment.Controls
{
    /// <summary>
    /// 检测页返回 (UC_CheckIng → UC_CheckParent)
    /// </summary>
    public delegate void Delegate_CheckBack(object sender, EventArgs e);

    /// <summary>
    /// 添加检测面板
    /// </summary>
    public delegate void Delegate_CheckAdd(Control ctl);
}
