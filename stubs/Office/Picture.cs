// Stand-in for Office (Word and Excel, host programs these machines lack; Mono has no COM): what the Word and
// Excel stand-ins (Word.cs, Excel.cs) share: a picture placed in a document, and the PDF of ExportAsFixedFormat.
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Security;
using DocumentFormat.OpenXml.Packaging;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace Microsoft.Office.Interop
{
    /// <summary>
    /// A picture at its place on a page of a document (in points from the page's top left corner), with its
    /// alternative text and name: a Word picture (the same object before and after ConvertToShape) or an Excel shape.
    /// </summary>
    internal class Picture : Word.InlineShape, Word.Shape, Word.WrapFormat, Excel.Shape
    {
        private const float Emu = 12700;
        internal readonly byte[] Image;
        internal readonly int Page;
        /// <summary>Already in the document's file (read from it, or written by a save).</summary>
        internal bool Saved;

        public float Left { get; set; }
        public float Top { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public string Name { get; set; }
        public string AlternativeText { get; set; }
        public Word.WrapFormat WrapFormat => this;
        Word.WdWrapType Word.WrapFormat.Type { get { return Word.WdWrapType.wdWrapNone; } set { } }
        Core.MsoShapeType Excel.Shape.Type => Core.MsoShapeType.msoPicture;

        public void Select() { }

        public Word.Shape ConvertToShape() => this;

        /// <summary>A picture read from a document: place and size in EMU.</summary>
        internal Picture(OpenXmlPart image, int page, long x, long y, long cx, long cy, string name, string descr)
        {
            using (Stream s = image.GetStream())
            using (MemoryStream ms = new MemoryStream())
            {
                s.CopyTo(ms);
                Image = ms.ToArray();
            }
            Page = page;
            Left = x / Emu; Top = y / Emu; Width = cx / Emu; Height = cy / Emu;
            Name = name; AlternativeText = descr; Saved = true;
        }

        /// <summary>A picture from an image file, as PNG.</summary>
        internal Picture(string path, int page, float left, float top, float width, float height)
        {
            using (System.Drawing.Image image = System.Drawing.Image.FromFile(path))
            using (MemoryStream ms = new MemoryStream())
            {
                image.Save(ms, ImageFormat.Png);
                Image = ms.ToArray();
            }
            Page = page; Left = left; Top = top; Width = width; Height = height;
        }

        /// <summary>The template filled with {0} x, {1} y, {2} cx, {3} cy (EMU), {4} id, {5} name, {6} alternative
        /// text and {7} the image's relationship id.</summary>
        internal string Xml(string template, int id, string imageId)
        {
            return string.Format(template, (long)(Left * Emu), (long)(Top * Emu), (long)(Width * Emu), (long)(Height * Emu),
                id, SecurityElement.Escape(Name ?? "Picture " + id), SecurityElement.Escape(AlternativeText ?? ""), imageId);
        }
    }

    /// <summary>The PDF of ExportAsFixedFormat: one page for each page of the document, its lines from the top (a line
    /// of several cells is a table row) in iText's Chinese font, its pictures at their places. No layout beyond that.</summary>
    internal static class FixedFormat
    {
        internal static void Write(string path, IEnumerable<(IEnumerable<string[]> Lines, IEnumerable<Picture> Pictures)> pages)
        {
            Font font = new Font(BaseFont.CreateFont("STSong-Light", "UniGB-UCS2-H", BaseFont.NOT_EMBEDDED), 11);
            using (FileStream fs = new FileStream(path, FileMode.Create))
            {
                Document pdf = new Document(PageSize.A4);
                PdfWriter writer = PdfWriter.GetInstance(pdf, fs);
                pdf.Open();
                foreach (var page in pages)
                {
                    pdf.NewPage();
                    writer.PageEmpty = false;
                    foreach (Picture p in page.Pictures)
                    {
                        Image image = Image.GetInstance(p.Image);
                        image.ScaleAbsolute(p.Width, p.Height);
                        image.SetAbsolutePosition(p.Left, pdf.PageSize.Height - p.Top - p.Height);
                        writer.DirectContent.AddImage(image);
                    }
                    List<string[]> lines = page.Lines.ToList();
                    int columns = lines.Count == 0 ? 1 : lines.Max(l => l.Length);
                    if (columns == 1)
                    {
                        lines.ForEach(l => pdf.Add(new Paragraph(l.Length == 0 || l[0] == "" ? " " : l[0], font)));
                        continue;
                    }
                    PdfPTable table = new PdfPTable(columns);
                    lines.ForEach(l => Enumerable.Range(0, columns).ToList().ForEach(i => table.AddCell(new Phrase(i < l.Length ? l[i] : "", font))));
                    pdf.Add(table);
                }
                pdf.Close();
            }
        }
    }
}
