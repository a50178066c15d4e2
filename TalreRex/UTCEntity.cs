/*
 * Holds shared static error text, an action hint and an error code; cleanEntity clears the first
 * two and leaves errorCode unchanged.
 */
namespace TalreRex
{
    public class UTCEntity
    {
        internal static string errMsgTip { get; set; }

        internal static string HowDo { get; set; }

        internal static string errorCode { get; set; }

        internal static void cleanEntity()
        {
            errMsgTip = "";
            HowDo = "";
        }
    }
}
