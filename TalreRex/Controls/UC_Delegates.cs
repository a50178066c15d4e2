using System;

namespace TalreRex.Controls
{
    /// <summary>
    /// 登录成功 (UC_Hkey → UC_LogInter)
    /// </summary>
    public delegate void Delegate_Logined(object sender, EventArgs e);

    /// <summary>
    /// 退出登录 (UC_LogInter → UC_Hkey)
    /// </summary>
    public delegate void Delegate_ExitInter(object sender, EventArgs e);
}
