// STAND-IN for the PDF renderer control that PDFView.PDFViewer is built on (a PdfiumViewer-like
// library, not served). Only the members PDFViewer calls; pages are drawn, and their text read, by
// Docnet.Core (pdfium), page sizes and bookmarks by iTextSharp. Built into the library (Security.csproj).
// Coordinate contract: PdfPoint.Location is in PDF points with Y measured from the page TOP.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Docnet.Core;
using Docnet.Core.Converters;
using Docnet.Core.Models;

namespace PDFView
{
    public enum PdfViewerZoomMode { None, FitHeight, FitWidth, FitBest }
    public enum PdfPrintMode { AdjustDpi, CutMargin, ShrinkToMargin }
    public enum PdfRotation { Rotate0, Rotate90, Rotate180, Rotate270 }

    public class LinkClickEventArgs : System.ComponentModel.HandledEventArgs { }
    public delegate void LinkClickEventHandler(object sender, LinkClickEventArgs e);

    public class NativeTreeView : TreeView { }

    /// <summary>A point on a page: Page is zero-based, Location in PDF points from the page's top-left.</summary>
    public struct PdfPoint
    {
        private readonly int _page; // page + 1, so that default(PdfPoint) is not valid
        public PdfPoint(int page, PointF location) { _page = page + 1; Location = location; }
        public int Page { get { return _page - 1; } }
        public PointF Location { get; }
        public bool IsValid { get { return _page != 0; } }
    }

    public class PdfBookmark
    {
        public string Title { get; set; }
        public int PageIndex { get; set; }
        public PdfBookmarkCollection Children { get; } = new PdfBookmarkCollection();
    }
    public class PdfBookmarkCollection : System.Collections.ObjectModel.Collection<PdfBookmark> { }

    public interface IPdfDocument : IDisposable
    {
        PdfBookmarkCollection Bookmarks { get; }
        IList<SizeF> PageSizes { get; }
        int PageCount { get; }
        void Save(string path);
        PrintDocument CreatePrintDocument(PdfPrintMode printMode);
        string GetPdfText(int page);
        Bitmap Render(int page, float scale);
    }

    public class PdfDocument : IPdfDocument
    {
        private byte[] _bytes;
        private readonly List<SizeF> _sizes = new List<SizeF>();

        /// <summary>As PDFViewer calls it: reads the stream; Load(path) then gives the document to show.</summary>
        public PdfDocument(Stream stream, string password)
        {
            // The password is ignored and the bytes go to iTextSharp without it, whereas
            // PdfiumViewer opens an encrypted document with the given password.
            if (stream != null) { MemoryStream ms = new MemoryStream(); stream.CopyTo(ms); Init(ms.ToArray()); }
        }

        public PdfDocument Load(string path)
        {
            // Load here needs an instance, which it does not use, and returns a new document read
            // from the file; PdfiumViewer's PdfDocument.Load is static.
            return new PdfDocument(new MemoryStream(File.ReadAllBytes(path)), null);
        }

        private void Init(byte[] bytes)
        {
            _bytes = bytes;
            iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(bytes);
            try
            {
                for (int i = 1; i <= reader.NumberOfPages; i++)
                {
                    iTextSharp.text.Rectangle r = reader.GetPageSizeWithRotation(i);
                    _sizes.Add(new SizeF(r.Width, r.Height));
                }
                var marks = iTextSharp.text.pdf.SimpleBookmark.GetBookmark(reader);
                if (marks != null) AddBookmarks(marks, Bookmarks);
            }
            finally { reader.Close(); }
        }

        private static void AddBookmarks(IList<System.util.INullValueDictionary<string, object>> marks, PdfBookmarkCollection to)
        {
            foreach (var m in marks)
            {
                PdfBookmark b = new PdfBookmark { Title = m["Title"] as string };
                string page = m["Page"] as string; // "3 XYZ 0 800 0"
                int p;
                b.PageIndex = page != null && int.TryParse(page.Split(' ')[0], out p) ? p - 1 : 0;
                var kids = m["Kids"] as IList<System.util.INullValueDictionary<string, object>>;
                if (kids != null) AddBookmarks(kids, b.Children);
                to.Add(b);
            }
        }

        public PdfBookmarkCollection Bookmarks { get; } = new PdfBookmarkCollection();
        public IList<SizeF> PageSizes { get { return _sizes; } }
        public int PageCount { get { return _sizes.Count; } }
        public void Save(string path) { File.WriteAllBytes(path, _bytes); }

        public string GetPdfText(int page)
        {
            lock (DocLib.Instance)
                using (var doc = DocLib.Instance.GetDocReader(_bytes, new PageDimensions(1.0)))
                using (var pr = doc.GetPageReader(page))
                    return pr.GetText();
        }

        /// <summary>Draws a page, scale = pixels per PDF point.</summary>
        public Bitmap Render(int page, float scale)
        {
            lock (DocLib.Instance)
                using (var doc = DocLib.Instance.GetDocReader(_bytes, new PageDimensions(scale)))
                using (var pr = doc.GetPageReader(page))
                {
                    int w = pr.GetPageWidth(), h = pr.GetPageHeight();
                    byte[] raw = pr.GetImage(new NaiveTransparencyRemover(255, 255, 255), RenderFlags.RenderAnnotations);
                    Bitmap bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb);
                    BitmapData data = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                    for (int y = 0; y < h; y++)
                        Marshal.Copy(raw, y * w * 4, data.Scan0 + y * data.Stride, w * 4);
                    bmp.UnlockBits(data);
                    return bmp;
                }
        }

        public PrintDocument CreatePrintDocument(PdfPrintMode printMode)
        {
            PrintDocument pd = new PrintDocument();
            int next = 0;
            pd.BeginPrint += (s, e) => { next = pd.PrinterSettings.PrintRange == PrintRange.AllPages ? 0 : Math.Max(0, pd.PrinterSettings.FromPage - 1); };
            pd.PrintPage += (s, e) =>
            {
                int last = pd.PrinterSettings.PrintRange == PrintRange.AllPages ? PageCount - 1 : Math.Min(PageCount, pd.PrinterSettings.ToPage) - 1;
                SizeF size = _sizes[next];
                // CutMargin draws on the whole sheet, and both other modes fit the page within the
                // margins, each rendered at a fixed two pixels per point; PdfiumViewer treats
                // AdjustDpi and ShrinkToMargin as separate modes.
                Rectangle area = printMode == PdfPrintMode.CutMargin ? e.PageBounds : e.MarginBounds;
                float fit = Math.Min(area.Width / (size.Width / 72f * 100f), area.Height / (size.Height / 72f * 100f));
                using (Bitmap bmp = Render(next, 2f))
                    e.Graphics.DrawImage(bmp, area.X, area.Y, size.Width / 72f * 100f * fit, size.Height / 72f * 100f * fit);
                next++;
                e.HasMorePages = next <= last;
            };
            return pd;
        }

        /// <summary>
        /// Nothing is released, and the document keeps working after Dispose, because it holds only
        /// managed bytes; PdfiumViewer frees its native pdfium document here.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>A scrolling view of all pages, one under the other.</summary>
    public class PdfRenderer : Panel
    {
        private const int Gap = 8;
        private IPdfDocument _document;
        private double _zoom = 1;
        private PdfViewerZoomMode _zoomMode = PdfViewerZoomMode.FitWidth;
        private PdfRotation _rotation = PdfRotation.Rotate0;
        private readonly Dictionary<int, Bitmap> _cache = new Dictionary<int, Bitmap>();
        private float _cacheScale;

        /// <summary>
        /// LinkClick is never raised, so links on a page do nothing when clicked, whereas
        /// PdfiumViewer raises it when a link is clicked.
        /// </summary>
        public event LinkClickEventHandler LinkClick;
        public event EventHandler DisplayRectangleChanged;

        public PdfRenderer()
        {
            AutoScroll = true;
            DoubleBuffered = true;
            BackColor = Color.Gray;
            SetStyle(ControlStyles.Selectable, true);
        }

        internal IPdfDocument Document { get { return _document; } }

        public void Load(IPdfDocument document)
        {
            if (InvokeRequired && IsHandleCreated) { Invoke(new Action(() => Load(document))); return; }
            _document = document;
            _zoom = 1;
            ClearCache();
            UpdateLayout();
            AutoScrollPosition = Point.Empty;
            Invalidate();
        }

        public PdfViewerZoomMode ZoomMode { get { return _zoomMode; } set { _zoomMode = value; UpdateLayout(); } }
        public double Zoom { get { return _zoom; } set { _zoom = Math.Max(0.05, Math.Min(20, value)); UpdateLayout(); } }
        public void ZoomIn() { Zoom = _zoom * 1.2; }
        public void ZoomOut() { Zoom = _zoom / 1.2; }
        public PdfRotation Rotation { get { return _rotation; } set { _rotation = value; UpdateLayout(); } }
        public void RotateLeft() { Rotation = (PdfRotation)(((int)_rotation + 3) % 4); }
        public void RotateRight() { Rotation = (PdfRotation)(((int)_rotation + 1) % 4); }

        private bool Turned { get { return _rotation == PdfRotation.Rotate90 || _rotation == PdfRotation.Rotate270; } }

        /// <summary>Pixels per PDF point.</summary>
        internal float Scale
        {
            get
            {
                if (_document == null || _document.PageCount == 0) return 1;
                float w = 0, h = 0;
                foreach (SizeF s in _document.PageSizes) { w = Math.Max(w, Turned ? s.Height : s.Width); h = Math.Max(h, Turned ? s.Width : s.Height); }
                float cw = Math.Max(1, ClientSize.Width - 2 * Gap - SystemInformation.VerticalScrollBarWidth);
                float ch = Math.Max(1, ClientSize.Height - 2 * Gap);
                float fit;
                switch (_zoomMode)
                {
                    case PdfViewerZoomMode.FitHeight: fit = ch / h; break;
                    case PdfViewerZoomMode.FitBest: fit = Math.Min(cw / w, ch / h); break;
                    case PdfViewerZoomMode.FitWidth: fit = cw / w; break;
                    default: fit = 1; break;
                }
                return (float)(fit * _zoom);
            }
        }

        /// <summary>A page's rectangle in document (unscrolled) pixels.</summary>
        private Rectangle PageBounds(int page, float scale)
        {
            int y = Gap, maxW = 0;
            Rectangle r = Rectangle.Empty;
            for (int i = 0; i < _document.PageCount; i++)
            {
                SizeF s = _document.PageSizes[i];
                int w = (int)((Turned ? s.Height : s.Width) * scale), h = (int)((Turned ? s.Width : s.Height) * scale);
                maxW = Math.Max(maxW, w);
                if (i == page) r = new Rectangle(0, y, w, h);
                y += h + Gap;
            }
            int total = Math.Max(maxW + 2 * Gap, ClientSize.Width);
            r.X = (total - r.Width) / 2;
            return r;
        }

        private void UpdateLayout()
        {
            if (_document == null) { AutoScrollMinSize = Size.Empty; Invalidate(); return; }
            float scale = Scale;
            Rectangle last = PageBounds(_document.PageCount - 1, scale);
            int maxW = 0;
            for (int i = 0; i < _document.PageCount; i++) maxW = Math.Max(maxW, PageBounds(i, scale).Width);
            int page = Page;
            AutoScrollMinSize = new Size(maxW + 2 * Gap, last.Bottom + Gap);
            Page = page;
            Invalidate();
            DisplayRectangleChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The page at the middle of the view (get); scrolls a page to the top (set).</summary>
        public int Page
        {
            get
            {
                if (_document == null || _document.PageCount == 0) return 0;
                float scale = Scale;
                int mid = -AutoScrollPosition.Y + ClientSize.Height / 2;
                for (int i = 0; i < _document.PageCount; i++)
                    if (mid < PageBounds(i, scale).Bottom + Gap) return i;
                return _document.PageCount - 1;
            }
            set
            {
                if (_document == null || _document.PageCount == 0) return;
                int p = Math.Max(0, Math.Min(_document.PageCount - 1, value));
                AutoScrollPosition = new Point(-AutoScrollPosition.X, PageBounds(p, Scale).Y - Gap);
                Invalidate();
                DisplayRectangleChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void OnScroll(ScrollEventArgs se) { base.OnScroll(se); Invalidate(); DisplayRectangleChanged?.Invoke(this, EventArgs.Empty); }
        protected override void OnMouseWheel(MouseEventArgs e) { base.OnMouseWheel(e); Invalidate(); DisplayRectangleChanged?.Invoke(this, EventArgs.Empty); }
        protected override void OnResize(EventArgs e) { base.OnResize(e); if (_document != null) UpdateLayout(); }
        protected override void OnMouseDown(MouseEventArgs e) { Focus(); base.OnMouseDown(e); }

        private void ClearCache() { foreach (Bitmap b in _cache.Values) b.Dispose(); _cache.Clear(); }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (_document == null) return;
            float scale = Scale;
            if (scale != _cacheScale) { ClearCache(); _cacheScale = scale; }
            Point off = AutoScrollPosition;
            for (int i = 0; i < _document.PageCount; i++)
            {
                Rectangle r = PageBounds(i, scale);
                r.Offset(off);
                if (!r.IntersectsWith(e.ClipRectangle)) continue;
                Bitmap bmp;
                if (!_cache.TryGetValue(i, out bmp))
                {
                    try
                    {
                        bmp = _document.Render(i, scale);
                        if (_rotation == PdfRotation.Rotate90) bmp.RotateFlip(RotateFlipType.Rotate90FlipNone);
                        else if (_rotation == PdfRotation.Rotate180) bmp.RotateFlip(RotateFlipType.Rotate180FlipNone);
                        else if (_rotation == PdfRotation.Rotate270) bmp.RotateFlip(RotateFlipType.Rotate270FlipNone);
                    }
                    catch (Exception ex) { Console.Error.WriteLine("PdfRenderer: page " + i + ": " + ex.Message); bmp = null; }
                    _cache[i] = bmp;
                }
                if (bmp != null) e.Graphics.DrawImage(bmp, r);
                else e.Graphics.FillRectangle(Brushes.White, r);
            }
        }

        /// <summary>Control point to page point (PDF points, Y from the page top); invalid outside pages.</summary>
        public PdfPoint PointToPdf(Point location)
        {
            if (_document == null) return new PdfPoint();
            float scale = Scale;
            Point p = new Point(location.X - AutoScrollPosition.X, location.Y - AutoScrollPosition.Y);
            for (int i = 0; i < _document.PageCount; i++)
            {
                Rectangle r = PageBounds(i, scale);
                if (!r.Contains(p)) continue;
                float dx = (p.X - r.X) / scale, dy = (p.Y - r.Y) / scale;
                SizeF s = _document.PageSizes[i];
                switch (_rotation)
                {
                    case PdfRotation.Rotate90: return new PdfPoint(i, new PointF(dy, s.Height - dx));
                    case PdfRotation.Rotate180: return new PdfPoint(i, new PointF(s.Width - dx, s.Height - dy));
                    case PdfRotation.Rotate270: return new PdfPoint(i, new PointF(s.Width - dy, dx));
                    default: return new PdfPoint(i, new PointF(dx, dy));
                }
            }
            return new PdfPoint();
        }

        /// <summary>Page point (PDF points, Y from the page top) to control point.</summary>
        public Point PointFromPdf(PdfPoint point)
        {
            if (_document == null || !point.IsValid) return Point.Empty;
            float scale = Scale;
            Rectangle r = PageBounds(point.Page, scale);
            SizeF s = _document.PageSizes[point.Page];
            float x = point.Location.X, y = point.Location.Y, dx, dy;
            switch (_rotation)
            {
                case PdfRotation.Rotate90: dx = s.Height - y; dy = x; break;
                case PdfRotation.Rotate180: dx = s.Width - x; dy = s.Height - y; break;
                case PdfRotation.Rotate270: dx = y; dy = s.Width - x; break;
                default: dx = x; dy = y; break;
            }
            return new Point((int)Math.Round(r.X + dx * scale) + AutoScrollPosition.X, (int)Math.Round(r.Y + dy * scale) + AutoScrollPosition.Y);
        }
    }

    /// <summary>Finds text on the pages and shows the page that holds it.</summary>
    public class SearchForm : Form
    {
        private readonly PdfRenderer _renderer;
        private readonly TextBox _text = new TextBox { Dock = DockStyle.Top };
        private readonly Button _find = new Button { Text = "Find next", Dock = DockStyle.Top };
        private readonly Label _status = new Label { Dock = DockStyle.Top };
        private int _from = -1;

        public SearchForm(PdfRenderer renderer)
        {
            _renderer = renderer;
            Text = "Find";
            ClientSize = new Size(300, 80);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            Controls.Add(_status); Controls.Add(_find); Controls.Add(_text);
            AcceptButton = _find;
            _find.Click += (s, e) => FindNext();
        }

        private void FindNext()
        {
            IPdfDocument doc = _renderer.Document;
            if (doc == null || _text.Text.Length == 0) return;
            for (int n = 1; n <= doc.PageCount; n++)
            {
                int page = (_from + n) % doc.PageCount;
                if (doc.GetPdfText(page).IndexOf(_text.Text, StringComparison.CurrentCultureIgnoreCase) >= 0)
                {
                    _from = page;
                    _renderer.Page = page;
                    _status.Text = "Page " + (page + 1);
                    return;
                }
            }
            _status.Text = "Not found";
        }
    }
}
