// Stand-in for Microsoft Word's automation interface (Microsoft.Office.Interop.Word): Word is a host program these
// machines lack, and Mono has no COM (CFn.GetUsableProgType("Word") gives ApplicationClass). Only the members that
// UTCOffice, PRIDEVIOPdfConvert and SignDet/SignOfficeDetach call, over the .docx file itself (DocumentFormat.OpenXml):
// the text is that of its paragraphs, page N is the Nth run of paragraphs between page breaks; a picture is written
// as a drawing anchored on its page at its place, with its alternative text and name, and read back; protection is
// the settings' documentProtection, read-only (its password is neither kept nor checked). Printing is not there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using W = DocumentFormat.OpenXml.Wordprocessing;
using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;

namespace Microsoft.Office.Interop.Word
{
    // [ComImport] as in Word's own interop types: callers of these leave out `ref` and optional arguments.
    [ComImport, Guid("00020970-0000-0000-C000-000000000046")]
    public interface _Application
    {
        bool Visible { get; set; }
        Documents Documents { get; }
        Selection Selection { get; }
        void Quit([Optional] ref object SaveChanges, [Optional] ref object OriginalFormat, [Optional] ref object RouteDocument);
    }

    [ComImport, Guid("00020970-0000-0000-C000-000000000046")]
    public interface Application : _Application { }

    public interface Documents
    {
        Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair,
            ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform);
    }

    [ComImport, Guid("0002096B-0000-0000-C000-000000000046")]
    public interface _Document
    {
        WdProtectionType ProtectionType { get; }
        bool ReadOnly { get; }
        Window ActiveWindow { get; }
        Range Content { get; }
        Shapes Shapes { get; }
        void Unprotect([Optional] ref object Password);
        void Protect(WdProtectionType Type, [Optional] ref object NoReset, [Optional] ref object Password,
            [Optional] ref object UseIRM, [Optional] ref object EnforceStyleLock);
        void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password,
            ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts,
            ref object SaveNativePictureFormat, ref object SaveFormsData, ref object SaveAsAOCELetter, ref object Encoding,
            ref object InsertLineBreaks, ref object AllowSubstitutions, ref object LineEnding, ref object AddBiDiMarks);
        void ExportAsFixedFormat(string OutputFileName, WdExportFormat ExportFormat, bool OpenAfterExport,
            WdExportOptimizeFor OptimizeFor, WdExportRange Range, int From, int To, WdExportItem Item, bool IncludeDocProps,
            bool KeepIRM, WdExportCreateBookmarks CreateBookmarks, bool DocStructureTags, bool BitmapMissingFonts,
            bool UseISO19005_1, ref object FixedFormatExtClassPtr);
        void PrintOut(ref object Background, ref object Append, ref object Range, ref object OutputFileName, ref object Item,
            ref object Copies, ref object Pages, ref object PageType, ref object PrintToFile, ref object Collate,
            ref object ManualDuplexPrint, ref object PrintZoomColumn, ref object PrintZoomRow, ref object PrintZoomPaperWidth,
            ref object PrintZoomPaperHeight);
        void Close([Optional] ref object SaveChanges, [Optional] ref object OriginalFormat, [Optional] ref object RouteDocument);
    }

    [ComImport, Guid("0002096B-0000-0000-C000-000000000046")]
    public interface Document : _Document { }

    public interface Window
    {
        Selection Selection { get; }
    }

    public interface Selection
    {
        Range Range { get; }
        InlineShapes InlineShapes { get; }
        Range GoTo(ref object What, ref object Which, ref object Count, ref object Name);
    }

    public interface Range
    {
        string Text { get; }
    }

    public interface InlineShapes
    {
        InlineShape AddPicture(string FileName, ref object LinkToFile, ref object SaveWithDocument, ref object Range);
    }

    public interface InlineShape
    {
        float Width { get; set; }
        float Height { get; set; }
        void Select();
        Shape ConvertToShape();
    }

    public interface Shapes : System.Collections.IEnumerable { }

    public interface Shape
    {
        WrapFormat WrapFormat { get; }
        float Top { get; set; }
        float Left { get; set; }
        string AlternativeText { get; set; }
    }

    public interface WrapFormat
    {
        WdWrapType Type { get; set; }
    }

    public enum WdProtectionType { wdNoProtection = -1, wdAllowOnlyReading = 3 }
    public enum WdGoToItem { wdGoToPage = 1 }
    public enum WdGoToDirection { wdGoToNext = 2 }
    public enum WdWrapType { wdWrapNone = 3 }
    public enum WdExportFormat { wdExportFormatPDF = 17 }
    public enum WdExportOptimizeFor { wdExportOptimizeForPrint = 0 }
    public enum WdExportRange { wdExportAllDocument = 0 }
    public enum WdExportItem { wdExportDocumentContent = 0 }
    public enum WdExportCreateBookmarks { wdExportCreateNoBookmarks = 0 }

    /// <summary>Word: its documents, and the selection of the document opened last.</summary>
    internal class ApplicationClass : Application, Documents
    {
        private DocumentClass active;
        /// <summary>
        /// Visible is only stored and shows nothing, since there is no window here; Word itself
        /// shows or hides its application window.
        /// </summary>
        public bool Visible { get; set; }
        public Documents Documents => this;
        public Selection Selection => active;

        public Document Open(ref object FileName, ref object ConfirmConversions, ref object ReadOnly, ref object AddToRecentFiles,
            ref object PasswordDocument, ref object PasswordTemplate, ref object Revert, ref object WritePasswordDocument,
            ref object WritePasswordTemplate, ref object Format, ref object Encoding, ref object Visible, ref object OpenAndRepair,
            ref object DocumentDirection, ref object NoEncodingDialog, ref object XMLTransform)
        {
            // Every argument but FileName is ignored, so a document asked for read-only or with a
            // password opens writable and unchecked, whereas Word honours ReadOnly and
            // PasswordDocument.
            return active = new DocumentClass((string)FileName);
        }

        /// <summary>
        /// Quit does nothing here, and documents stay open until their own Close; Word closes the
        /// application and may save open documents according to SaveChanges.
        /// </summary>
        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument) { }
    }

    /// <summary>A .docx file, opened in memory; it is also its own window, selection (a page), content and collections
    /// of shapes.</summary>
    internal class DocumentClass : Document, Window, Selection, Range, InlineShapes, Shapes
    {
        private const string Anchor = "<w:drawing xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\" "
            + "xmlns:wp=\"http://schemas.openxmlformats.org/drawingml/2006/wordprocessingDrawing\" "
            + "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:pic=\"http://schemas.openxmlformats.org/drawingml/2006/picture\" "
            + "xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><wp:anchor distT=\"0\" distB=\"0\" distL=\"0\" "
            + "distR=\"0\" simplePos=\"0\" relativeHeight=\"1\" behindDoc=\"0\" locked=\"0\" layoutInCell=\"1\" allowOverlap=\"1\">"
            + "<wp:simplePos x=\"0\" y=\"0\"/><wp:positionH relativeFrom=\"page\"><wp:posOffset>{0}</wp:posOffset></wp:positionH>"
            + "<wp:positionV relativeFrom=\"page\"><wp:posOffset>{1}</wp:posOffset></wp:positionV><wp:extent cx=\"{2}\" cy=\"{3}\"/>"
            + "<wp:wrapNone/><wp:docPr id=\"{4}\" name=\"{5}\" descr=\"{6}\"/><a:graphic><a:graphicData uri=\"http://schemas.openxmlformats.org/drawingml/2006/picture\">"
            + "<pic:pic><pic:nvPicPr><pic:cNvPr id=\"{4}\" name=\"{5}\"/><pic:cNvPicPr/></pic:nvPicPr><pic:blipFill><a:blip r:embed=\"{7}\"/>"
            + "<a:stretch><a:fillRect/></a:stretch></pic:blipFill><pic:spPr><a:xfrm><a:off x=\"0\" y=\"0\"/><a:ext cx=\"{2}\" cy=\"{3}\"/></a:xfrm>"
            + "<a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom></pic:spPr></pic:pic></a:graphicData></a:graphic></wp:anchor></w:drawing>";
        private readonly MemoryStream stream = new MemoryStream();
        private readonly WordprocessingDocument doc;
        private readonly List<List<W.Paragraph>> pages = new List<List<W.Paragraph>> { new List<W.Paragraph>() };
        private readonly List<Picture> pictures = new List<Picture>();
        private int page = 1;

        internal DocumentClass(string path)
        {
            using (FileStream file = File.OpenRead(path))
            {
                file.CopyTo(stream);
            }
            doc = WordprocessingDocument.Open(stream, true);
            foreach (W.Paragraph p in doc.MainDocumentPart.Document.Body.Descendants<W.Paragraph>())
            {
                pages[pages.Count - 1].Add(p);
                foreach (DW.Anchor a in p.Descendants<DW.Anchor>())
                {
                    DW.DocProperties properties = a.GetFirstChild<DW.DocProperties>();
                    string image = a.Descendants<DocumentFormat.OpenXml.Drawing.Blip>().First().Embed;
                    pictures.Add(new Picture(doc.MainDocumentPart.GetPartById(image), pages.Count, Offset(a.HorizontalPosition),
                        Offset(a.VerticalPosition), a.Extent.Cx, a.Extent.Cy, properties.Name, properties.Description));
                }
                if (p.Descendants<W.Break>().Any(b => b.Type != null && b.Type.Value == W.BreakValues.Page))
                {
                    pages.Add(new List<W.Paragraph>());
                }
            }
            pages.RemoveAll(l => l.Count == 0 && pages.Count > 1);
        }

        private static long Offset(OpenXmlElement position)
        {
            long.TryParse(position?.GetFirstChild<DW.PositionOffset>()?.Text, out long offset);
            return offset;
        }

        private static string TextOf(W.Paragraph p) => string.Concat(p.Descendants<W.Text>().Select(t => t.Text));

        private W.DocumentProtection Protection => doc.MainDocumentPart.DocumentSettingsPart?.Settings?.GetFirstChild<W.DocumentProtection>();

        /// <summary>Any enforced protection reads as read-only, the only kind the callers set.</summary>
        public WdProtectionType ProtectionType => Protection?.Enforcement?.Value == true ? WdProtectionType.wdAllowOnlyReading : WdProtectionType.wdNoProtection;
        /// <summary>
        /// ReadOnly is fixed at false, while Word reports true for a document opened read-only.
        /// </summary>
        public bool ReadOnly => false;
        public Window ActiveWindow => this;
        public Selection Selection => this;
        /// <summary>
        /// Selection.Range is the whole document here, so its Text holds every page and not only
        /// the one GoTo picked, unlike Word, whose selection range covers only what is selected.
        /// </summary>
        public Range Range => this;
        public Range Content => this;
        public InlineShapes InlineShapes => this;
        public Shapes Shapes => this;
        /// <summary>Each paragraph's text and a "\r", as Word's Range.Text.</summary>
        public string Text => string.Concat(pages.SelectMany(l => l).Select(p => TextOf(p) + "\r"));

        public System.Collections.IEnumerator GetEnumerator() => pictures.GetEnumerator();

        /// <summary>Selects page Name (a number; past the last page, the last one).</summary>
        public Range GoTo(ref object What, ref object Which, ref object Count, ref object Name)
        {
            // What, Which and Count are ignored and Name is always read as a page number, where
            // Word interprets them by item and direction; a null Name gives page 1, and a
            // non-numeric one throws from Convert.ToInt32.
            page = Math.Min(Math.Max(Convert.ToInt32(Name), 1), pages.Count);
            return this;
        }

        public InlineShape AddPicture(string FileName, ref object LinkToFile, ref object SaveWithDocument, ref object Range)
        {
            // LinkToFile, SaveWithDocument and Range are ignored: the picture goes on the current
            // page at offset and size zero, whereas Word inserts it inline at the range in its
            // natural size.
            Picture picture = new Picture(FileName, page, 0, 0, 0, 0);
            pictures.Add(picture);
            return picture;
        }

        public void Unprotect(ref object Password)
        {
            Protection?.Remove();
        }

        public void Protect(WdProtectionType Type, ref object NoReset, ref object Password, ref object UseIRM, ref object EnforceStyleLock)
        {
            DocumentSettingsPart settings = doc.MainDocumentPart.DocumentSettingsPart ?? doc.MainDocumentPart.AddNewPart<DocumentSettingsPart>();
            if (settings.Settings == null)
            {
                settings.Settings = new W.Settings();
            }
            Protection?.Remove();
            // Type is ignored: every call sets an enforced read-only restriction, whatever
            // protection Word would apply for the given type.
            settings.Settings.AddChild(new W.DocumentProtection { Edit = W.DocumentProtectionValues.ReadOnly, Enforcement = true });
        }

        /// <summary>Writes the document, with the pictures added since it was opened, to FileName (always .docx).</summary>
        public void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password,
            ref object AddToRecentFiles, ref object WritePassword, ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts,
            ref object SaveNativePictureFormat, ref object SaveFormsData, ref object SaveAsAOCELetter, ref object Encoding,
            ref object InsertLineBreaks, ref object AllowSubstitutions, ref object LineEnding, ref object AddBiDiMarks)
        {
            foreach (Picture p in pictures.Where(p => !p.Saved))
            {
                ImagePart image = doc.MainDocumentPart.AddImagePart(ImagePartType.Png);
                image.FeedData(new MemoryStream(p.Image));
                string xml = p.Xml(Anchor, 1000 + pictures.IndexOf(p), doc.MainDocumentPart.GetIdOfPart(image));
                pages[p.Page - 1][0].AppendChild(new W.Run(new W.Drawing(xml)));
                p.Saved = true;
            }
            doc.Save();
            File.WriteAllBytes((string)FileName, stream.ToArray());
        }

        public void ExportAsFixedFormat(string OutputFileName, WdExportFormat ExportFormat, bool OpenAfterExport,
            WdExportOptimizeFor OptimizeFor, WdExportRange Range, int From, int To, WdExportItem Item, bool IncludeDocProps,
            bool KeepIRM, WdExportCreateBookmarks CreateBookmarks, bool DocStructureTags, bool BitmapMissingFonts,
            bool UseISO19005_1, ref object FixedFormatExtClassPtr)
        {
            // Only OutputFileName is used: all pages are written whatever Range, From, To or
            // ExportFormat ask, while Word exports just the requested range.
            FixedFormat.Write(OutputFileName, pages.Select((l, i) => (l.Select(p => new[] { TextOf(p) }), pictures.Where(p => p.Page == i + 1))));
        }

        public void PrintOut(ref object Background, ref object Append, ref object Range, ref object OutputFileName, ref object Item,
            ref object Copies, ref object Pages, ref object PageType, ref object PrintToFile, ref object Collate,
            ref object ManualDuplexPrint, ref object PrintZoomColumn, ref object PrintZoomRow, ref object PrintZoomPaperWidth,
            ref object PrintZoomPaperHeight)
        {
            throw new NotSupportedException("The Word stand-in has no printer.");
        }

        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            // SaveChanges is ignored, so nothing that did not go through SaveAs reaches the file,
            // whereas Word saves or discards as SaveChanges says.
            doc.Dispose();
        }
    }
}
