using Pridevio.Utils.NLog;

namespace PDFView.Commons
{
    /// <summary>The part's shared logger.</summary>
    internal class Global
    {
        internal static NLogger logger = NLogger.GetInstance();
    }
}
