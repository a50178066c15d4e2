using System.Windows.Forms;

namespace TalreRex.Forms
{
    /// <summary>
    /// 微信登录窗口：打开扫码登录（QR_Brow），登录成功后由 QR_Brow 关闭
    /// </summary>
    public class Login_APP : Form
    {
    }
}
