/*
 * Exposes one shared NLogger instance as Globals.logger for logging.
 */
using Pridevio.Utils.NLog;

namespace ZalneLio.Utils
{
    class Globals
    {
        static internal NLogger logger = NLogger.GetInstance();
    }
}
