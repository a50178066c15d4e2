/*
 * Declares a struct holding one shared static string field named utckey.
 */
namespace ZalneLio
{
    struct UTCKEYTAG
    {
        public static string utckey = "<PLACEHOLDER-KEY-24CHAR>";
    }
}
