/*
 * Names the eight checked items: three drivers, the OS, .NET, Chrome, Office and WPS.
 */
namespace TalreRex.Entities
{
    /// <summary>
    /// 环境检测项 (UF_Solvepr 按此显示详情并修复)
    /// </summary>
    public enum CheckType
    {
        Driver_Key,
        Driver_Client,
        Driver_Sign,
        Win_OS,
        Win_NET,
        BS_Chrome,
        Off_Office,
        Off_WPS
    }
}
