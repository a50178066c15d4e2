using System.Collections;
using iTextSharp.text.pdf;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;

namespace Pridevio.Cores
{
    partial class ZalneLio
    {
        /// <summary>
        /// Every occurrence of keyWord in the document, one float[]{page, x, y} each: the centre of
        /// the keyword's text, x from the page's left edge and y from its top, in points. The text
        /// is read with PdfPig (letters in content order; a keyword split over lines is not found).
        /// </summary>
        internal static ArrayList findAllKeyStringPosition(PdfReader reader, string keyWord)
        {
            ArrayList found = new ArrayList();
            // The reader's own file, read without touching the reader (callers go on using it).
            RandomAccessFileOrArray file = reader.SafeFile;
            file.ReOpen();
            byte[] pdf = new byte[file.Length];
            file.Seek(0);
            file.ReadFully(pdf);
            file.Close();
            using (UglyToad.PdfPig.PdfDocument document = UglyToad.PdfPig.PdfDocument.Open(pdf))
            {
                foreach (Page page in document.GetPages())
                {
                    var letters = page.Letters;
                    string text = string.Concat(System.Linq.Enumerable.Select(letters, l => l.Value));
                    for (int at = text.IndexOf(keyWord); at >= 0 && keyWord.Length > 0; at = text.IndexOf(keyWord, at + keyWord.Length))
                    {
                        var first = letters[at].GlyphRectangle;
                        var last = letters[at + keyWord.Length - 1].GlyphRectangle;
                        float x = (float)((first.Left + last.Right) / 2 - page.CropBox.Bounds.Left);
                        float y = (float)(page.CropBox.Bounds.Top - (first.Bottom + first.Top) / 2);
                        found.Add(new float[] { page.Number, x, y });
                    }
                }
            }
            return found;
        }
    }
}
