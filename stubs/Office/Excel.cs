// Stand-in for Microsoft Excel's automation interface (Microsoft.Office.Interop.Excel): Excel is a host program these
// machines lack, and Mono has no COM (CFn.GetUsableProgType("Excel") gives ApplicationClass). The members that
// UTCOffice and PRIDEVIOPdfConvert call beyond those that Security/Microsoft/Office/Core/mso.cs declares,
// and the classes behind both, over the .xlsx file itself (DocumentFormat.OpenXml): a sheet's cell texts (its used
// range counted from A1); its pictures, written as absolute anchors with their alternative text and name and read
// back; its protection (sheetProtection; the password is neither kept nor checked). A PDF page is a sheet.
// Sheets and Cells are dynamic, as with embedded interop types, since mso.cs's indexers give object.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Office.Core;
using X = DocumentFormat.OpenXml.Spreadsheet;
using Xdr = DocumentFormat.OpenXml.Drawing.Spreadsheet;

namespace Microsoft.Office.Interop.Excel
{
    public interface _Application
    {
        bool Visible { get; set; }
        bool DisplayAlerts { get; set; }
        Workbooks Workbooks { get; }
        void Quit();
    }

    public interface Application : _Application { }

    public interface _Workbook
    {
        Sheets Worksheets { get; }
        dynamic Sheets { get; }
        void SaveCopyAs(object Filename);
        void Close(object SaveChanges, object Filename, object RouteWorkbook);
        void ExportAsFixedFormat(XlFixedFormatType Type, object Filename, object Quality, object IncludeDocProperties,
            object IgnorePrintAreas, object From, object To, object OpenAfterPublish, object FixedFormatExtClassPtr);
        void PrintOutEx(object From, object To, object Copies, object Preview, object ActivePrinter, object PrintToFile,
            object Collate, object PrToFileName, object IgnorePrintAreas);
    }

    public interface Workbook : _Workbook { }

    public interface _Worksheet
    {
        bool ProtectContents { get; }
        Shapes Shapes { get; }
        Range UsedRange { get; }
        dynamic Cells { get; }
        void Unprotect(object Password);
        void Protect(object Password, object DrawingObjects, object Contents, object Scenarios, object UserInterfaceOnly,
            object AllowFormattingCells, object AllowFormattingColumns, object AllowFormattingRows, object AllowInsertingColumns,
            object AllowInsertingRows, object AllowInsertingHyperlinks, object AllowDeletingColumns, object AllowDeletingRows,
            object AllowSorting, object AllowFiltering, object AllowUsingPivotTables);
    }

    public interface Worksheet : _Worksheet { }

    /// <summary>Excel and its workbooks.</summary>
    internal class ApplicationClass : Application, Workbooks
    {
        public bool Visible { get; set; }
        public bool DisplayAlerts { get; set; }
        public Workbooks Workbooks => this;

        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
            object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable,
            object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            // Every argument but Filename is ignored here, so Password and ReadOnly have no
            // effect, unlike Excel, which honors them.
            return new WorkbookClass(Filename);
        }

        /// <summary>
        /// Quit does nothing in this stub, unlike Excel, which closes the application.
        /// </summary>
        public void Quit() { }

        /// <summary>
        /// Enumerating Workbooks gives nothing in this stub, whereas Excel enumerates its open
        /// workbooks.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() => Enumerable.Empty<Workbook>().GetEnumerator();
    }

    /// <summary>An .xlsx file, opened in memory; it is also its collection of sheets.</summary>
    internal class WorkbookClass : Workbook, Sheets
    {
        private readonly MemoryStream stream = new MemoryStream();
        private readonly SpreadsheetDocument doc;
        private readonly List<WorksheetClass> sheets;

        internal WorkbookClass(string path)
        {
            using (FileStream file = File.OpenRead(path))
            {
                file.CopyTo(stream);
            }
            doc = SpreadsheetDocument.Open(stream, true);
            WorkbookPart book = doc.WorkbookPart;
            sheets = book.Workbook.Sheets.Elements<X.Sheet>().Select(s => book.GetPartById(s.Id)).OfType<WorksheetPart>()
                .Select(p => new WorksheetClass(p, book.SharedStringTablePart?.SharedStringTable)).ToList();
        }

        public Sheets Worksheets => this;
        public dynamic Sheets => this;
        public int Count => sheets.Count;
        /// <summary>
        /// Index must be a number here, because a sheet name, which Excel accepts, fails in
        /// Convert.ToInt32.
        /// </summary>
        public object this[object Index] => sheets[Convert.ToInt32(Index) - 1];

        object Sheets.get__Default(object Index) => this[Index];

        IEnumerator IEnumerable.GetEnumerator() => sheets.GetEnumerator();

        /// <summary>Writes the workbook, with the pictures added since it was opened, to Filename (always .xlsx).</summary>
        public void SaveCopyAs(object Filename)
        {
            sheets.ForEach(s => s.SavePictures());
            doc.Save();
            File.WriteAllBytes((string)Filename, stream.ToArray());
        }

        public void Close(object SaveChanges, object Filename, object RouteWorkbook)
        {
            // SaveChanges and Filename are ignored and nothing is written, unlike Excel, which
            // saves the workbook when SaveChanges is true.
            doc.Dispose();
        }

        public void ExportAsFixedFormat(XlFixedFormatType Type, object Filename, object Quality, object IncludeDocProperties,
            object IgnorePrintAreas, object From, object To, object OpenAfterPublish, object FixedFormatExtClassPtr)
        {
            // Type, From and To are ignored, so the output is always a PDF of every sheet, while
            // Excel can write XPS or a range of pages.
            FixedFormat.Write((string)Filename, sheets.Select(s => (s.Lines(), s.Pictures.AsEnumerable())));
        }

        public void PrintOutEx(object From, object To, object Copies, object Preview, object ActivePrinter, object PrintToFile,
            object Collate, object PrToFileName, object IgnorePrintAreas)
        {
            throw new NotSupportedException("The Excel stand-in has no printer.");
        }
    }

    /// <summary>A worksheet; it is also its collection of shapes (its pictures).</summary>
    internal class WorksheetClass : Worksheet, Shapes
    {
        private const string Anchor = "<xdr:absoluteAnchor xmlns:xdr=\"http://schemas.openxmlformats.org/drawingml/2006/spreadsheetDrawing\" "
            + "xmlns:a=\"http://schemas.openxmlformats.org/drawingml/2006/main\" xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\">"
            + "<xdr:pos x=\"{0}\" y=\"{1}\"/><xdr:ext cx=\"{2}\" cy=\"{3}\"/><xdr:pic><xdr:nvPicPr><xdr:cNvPr id=\"{4}\" name=\"{5}\" descr=\"{6}\"/>"
            + "<xdr:cNvPicPr/></xdr:nvPicPr><xdr:blipFill><a:blip r:embed=\"{7}\"/><a:stretch><a:fillRect/></a:stretch></xdr:blipFill>"
            + "<xdr:spPr><a:xfrm><a:off x=\"{0}\" y=\"{1}\"/><a:ext cx=\"{2}\" cy=\"{3}\"/></a:xfrm><a:prstGeom prst=\"rect\"><a:avLst/></a:prstGeom>"
            + "</xdr:spPr></xdr:pic><xdr:clientData/></xdr:absoluteAnchor>";
        private readonly WorksheetPart part;
        private readonly Dictionary<(int Row, int Column), string> cells = new Dictionary<(int Row, int Column), string>();
        internal readonly List<Picture> Pictures = new List<Picture>();
        internal int RowCount, ColumnCount;

        internal WorksheetClass(WorksheetPart part, X.SharedStringTable strings)
        {
            this.part = part;
            foreach (X.Cell c in part.Worksheet.Descendants<X.Cell>())
            {
                string text = c.CellValue?.Text ?? c.InlineString?.InnerText ?? "";
                if (c.DataType != null && c.DataType.Value == X.CellValues.SharedString)
                {
                    text = strings.ElementAt(int.Parse(text)).InnerText;
                }
                string name = c.CellReference.Value;
                int column = name.TakeWhile(char.IsLetter).Aggregate(0, (n, l) => n * 26 + char.ToUpper(l) - 'A' + 1);
                int row = int.Parse(name.Substring(name.TakeWhile(char.IsLetter).Count()));
                cells[(row, column)] = text;
                RowCount = Math.Max(RowCount, row);
                ColumnCount = Math.Max(ColumnCount, column);
            }
            foreach (Xdr.Picture p in part.DrawingsPart?.WorksheetDrawing.Descendants<Xdr.Picture>() ?? Enumerable.Empty<Xdr.Picture>())
            {
                DocumentFormat.OpenXml.Drawing.Transform2D at = p.ShapeProperties?.Transform2D;
                Xdr.NonVisualDrawingProperties properties = p.NonVisualPictureProperties.NonVisualDrawingProperties;
                Pictures.Add(new Picture(part.DrawingsPart.GetPartById(p.BlipFill.Blip.Embed), 1, at?.Offset?.X ?? 0, at?.Offset?.Y ?? 0,
                    at?.Extents?.Cx ?? 0, at?.Extents?.Cy ?? 0, properties.Name, properties.Description));
            }
        }

        internal string CellText(int row, int column) => cells.TryGetValue((row, column), out string text) ? text : "";

        internal IEnumerable<string[]> Lines() => Enumerable.Range(1, RowCount).Select(r => Enumerable.Range(1, ColumnCount).Select(c => CellText(r, c)).ToArray());

        private X.SheetProtection Protection => part.Worksheet.GetFirstChild<X.SheetProtection>();

        public bool ProtectContents => Protection?.Sheet?.Value == true;
        public Shapes Shapes => this;
        public Range UsedRange => new RangeClass(this, RowCount * ColumnCount, null);
        public dynamic Cells => new RangeClass(this, 0, null);

        public void Unprotect(object Password)
        {
            Protection?.Remove();
        }

        public void Protect(object Password, object DrawingObjects, object Contents, object Scenarios, object UserInterfaceOnly,
            object AllowFormattingCells, object AllowFormattingColumns, object AllowFormattingRows, object AllowInsertingColumns,
            object AllowInsertingRows, object AllowInsertingHyperlinks, object AllowDeletingColumns, object AllowDeletingRows,
            object AllowSorting, object AllowFiltering, object AllowUsingPivotTables)
        {
            Protection?.Remove();
            // Contents, DrawingObjects, Scenarios and every Allow argument are ignored, and the
            // same fixed protection is always written, unlike Excel, which applies each of them.
            part.Worksheet.AddChild(new X.SheetProtection { Sheet = true, Objects = true, Scenarios = true });
        }

        public Shape AddPicture(string Filename, MsoTriState LinkToFile, MsoTriState SaveWithDocument, float Left, float Top, float Width, float Height)
        {
            // LinkToFile and SaveWithDocument are ignored, and the picture stays only in memory
            // until SaveCopyAs writes it, whereas Excel places it on the sheet at once.
            Picture picture = new Picture(Filename, 1, Left, Top, Width, Height);
            Pictures.Add(picture);
            return picture;
        }

        public Shape _Default(object Index) => Pictures[Convert.ToInt32(Index) - 1];

        public IEnumerator GetEnumerator() => Pictures.GetEnumerator();

        internal void SavePictures()
        {
            foreach (Picture p in Pictures.Where(p => !p.Saved))
            {
                DrawingsPart drawings = part.DrawingsPart;
                if (drawings == null)
                {
                    drawings = part.AddNewPart<DrawingsPart>();
                    drawings.WorksheetDrawing = new Xdr.WorksheetDrawing();
                    part.Worksheet.AddChild(new X.Drawing { Id = part.GetIdOfPart(drawings) });
                }
                ImagePart image = drawings.AddImagePart(ImagePartType.Png);
                image.FeedData(new MemoryStream(p.Image));
                drawings.WorksheetDrawing.AppendChild(new Xdr.AbsoluteAnchor(p.Xml(Anchor, 1000 + Pictures.IndexOf(p), drawings.GetIdOfPart(image))));
                p.Saved = true;
            }
        }
    }

    /// <summary>A cell (its Text), or a sheet's used range from A1, whose Rows and Columns count them.</summary>
    internal class RangeClass : Range
    {
        private readonly WorksheetClass sheet;

        internal RangeClass(WorksheetClass sheet, int count, object text)
        {
            this.sheet = sheet;
            Count = count;
            Text = text;
        }

        public int Count { get; }
        public object Text { get; }
        public Range Rows => new RangeClass(sheet, sheet.RowCount, null);
        public Range Columns => new RangeClass(sheet, sheet.ColumnCount, null);

        public object this[object RowIndex, object ColumnIndex]
        {
            // Text here is the cell's stored value, with shared strings resolved, not the
            // number-formatted text that Excel shows.
            get { return new RangeClass(sheet, 1, sheet.CellText(Convert.ToInt32(RowIndex), Convert.ToInt32(ColumnIndex))); }
            set { throw new NotSupportedException("The Excel stand-in does not write cells."); }
        }

        /// <summary>
        /// Enumerating a range gives nothing in this stub, unlike Excel, which yields its cells.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() => Enumerable.Empty<Range>().GetEnumerator();
    }
}
