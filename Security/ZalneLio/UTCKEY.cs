/*
 * Holds a single static string field, utckey, in an internal struct.
 */
using Pridevio.Utils;
using ZalneLio.Utils;

namespace ZalneLio
{
    internal struct UTCKEY
    {
        public static string utckey = "<KEY_PLACEHOLDER>";
    }
}
