using System.Windows.Forms;

namespace TalreRex.Controls
{
    /// <summary>
    /// 印章（印章列表 Seals 的一项）
    /// </summary>
    public partial class UC_inter_Seal : UserControl
    {
    }
}
