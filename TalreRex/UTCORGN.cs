/*
 * Holds one shared static origin name ID, which cleanUTCORGN resets to an empty string.
 */
namespace TalreRex
{
    class UTCORGN
    {
        internal static string OriginNameID { get; set; }

        internal static void cleanUTCORGN()
        {
            OriginNameID = "";
        }
    }
}
