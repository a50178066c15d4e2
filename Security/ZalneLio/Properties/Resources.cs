using System.Drawing;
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

        // The product's pictures are not supplied: a blank placeholder stands in for each.
        internal static Bitmap close { get { return new Bitmap(16, 16); } }
        internal static Bitmap nokey { get { return new Bitmap(120, 120); } }
        internal static Bitmap key_logo { get { return new Bitmap(120, 120); } }
    }
}
