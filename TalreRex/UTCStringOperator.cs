/*
 * Turns the trial check into the text "true" or "false" for callers that need a string.
 */
using TalreRex.Utils;

namespace TalreRex
{
    /// <summary>
    /// 试用版标志："true" 为试用版
    /// </summary>
    static class UTCStringOperator
    {
        public static string CheckTrialVer()
        {
            return MainForm_Utils.CheckTrialVer(false) ? "true" : "false";
        }
    }
}
