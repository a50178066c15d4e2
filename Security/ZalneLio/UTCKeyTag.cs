/*
 * Exposes one shared string through a static field, usable without any struct instance.
 */
namespace ZalneLio
{
    struct UTCKEYTAG
    {
        /// <summary>
        /// Not readonly or const, so any code in the assembly can reassign it.
        /// </summary>
        public static string utckey = "PLACEHOLDER_KEY_24CHARS_";
    }
}
