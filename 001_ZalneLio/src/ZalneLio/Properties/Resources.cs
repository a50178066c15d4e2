using System.IO;
using iTextSharp.text.pdf;

namespace ZalneLio.Properties
{
    /// <summary>The part's resources.</summary>
    internal class Resources
    {
        /// <summary>
        /// The assembly of iText's CJK fonts (cmaps) that AdobeSeal adds to iText's resource search:
        /// iTextSharp.LGPLv2.Core carries them itself, so it is that assembly.
        /// </summary>
        internal static byte[] iTextAsian
        {
            get { return File.ReadAllBytes(typeof(BaseFont).Assembly.Location); }
        }
    }
}
