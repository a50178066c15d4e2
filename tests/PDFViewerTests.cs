/*
 * Exercises the PDF viewer from page coordinates up to signing. A renderer of fixed size maps
 * screen points to page coordinates, and the document loader reports page sizes, text and a
 * rendered bitmap. The viewer control, hosted in a shown form, signs and deletes seals. Seals are
 * added through AdobeSeal or through the viewer's private methods, which Call reaches by
 * reflection. They are found again with GetSealNamesBySealPosition, whose arguments are fractions
 * of the page width and height with Y measured from the bottom. Each test builds its own PDF with
 * PdfSealTests.NewPdf, but the viewer's static fields are shared by the whole process, so tests
 * that set the two flags clear them again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using PDFView;
using PDFView.Commons;
using PDFView.Forms;
using Xunit;
using ZalneLio;

namespace Security.Tests
{
    // The viewer control (PDFView.PDFViewer) as the example PDFViewerHost hosts it, and its rules: placement
    // coordinates (PdfPoint, Y from the page top) to PDF coordinates and back, the hit test that finds the seal
    // under a click, and delete refusing an older seal.
    public class PDFViewerTests
    {
        /// <summary>
        /// Fixes the client size at 600×800 and the zoom at fit-width, so the page scale depends
        /// only on the page width and the coordinate assertions below stay stable.
        /// </summary>
        static PdfRenderer Renderer(string pdf)
        {
            PdfRenderer r = new PdfRenderer { Size = new Size(600, 800), ZoomMode = PdfViewerZoomMode.FitWidth };
            r.Load(new PdfDocument(null, null).Load(pdf));
            return r;
        }

        [Fact]
        public void PointToPdfAndBack_YFromPageTop()
        {
            PdfRenderer r = Renderer(PdfSealTests.NewPdf());
            // At fit-width a point 20 pixels down lands on page 0 near its top edge, because
            // PdfPoint measures Y downward from that edge.
            PdfPoint top = r.PointToPdf(new Point(300, 20));
            Assert.True(top.IsValid);
            Assert.Equal(0, top.Page);
            Assert.InRange(top.Location.Y, 0, 30); // near the page's top edge, not 842 - y
            // Round trip from page 0 at (297.5, 400), the horizontal middle of a 595-wide page:
            // screen points are whole pixels, so sub-pixel precision is lost and the result is
            // checked within about 1.5 units.
            PdfPoint p = new PdfPoint(0, new PointF(297.5f, 400f));
            Point screen = r.PointFromPdf(p);
            PdfPoint back = r.PointToPdf(screen);
            Assert.Equal(0, back.Page);
            Assert.InRange(back.Location.X, 296f, 299f);
            Assert.InRange(back.Location.Y, 398.5f, 401.5f);
            Assert.False(r.PointToPdf(new Point(2, 2)).IsValid); // the gap beside the page
        }

        [Fact]
        public void Document_SizesTextAndPageDrawing()
        {
            // NewPdf yields two A4 pages in points (595×842), and the marker text SEALHERE is on
            // the page with index 1.
            PdfDocument doc = new PdfDocument(null, null).Load(PdfSealTests.NewPdf());
            Assert.Equal(2, doc.PageCount);
            Assert.Equal(new SizeF(595, 842), doc.PageSizes[0]);
            Assert.Contains("SEALHERE", doc.GetPdfText(1));
            using (Bitmap page = doc.Render(0, 1f)) // pdfium through Docnet.Core
            {
                // At scale 1 a point becomes one pixel, so the bitmap is as wide as the page.
                Assert.Equal(595, page.Width);
                // Samples every second pixel in both directions and stops at the first dark one
                // (red below 128), which shows that the page drew ink and is not blank white.
                bool ink = false;
                for (int y = 0; y < page.Height && !ink; y += 2)
                    for (int x = 0; x < page.Width && !ink; x += 2)
                        ink = page.GetPixel(x, y).R < 128;
                Assert.True(ink);
            }
        }

        [Fact]
        public void Viewer_OpensAPdf_HostApi()
        {
            string pdf = PdfSealTests.NewPdf();
            System.Windows.Forms.Form host = new System.Windows.Forms.Form { Size = new Size(900, 700) };
            PDFViewer viewer = new PDFViewer { Dock = System.Windows.Forms.DockStyle.Fill };
            host.Controls.Add(viewer);
            host.Show();
            // LocalFileName is static and is set before OpenDocument, matching the order Host
            // uses.
            PDFViewer.LocalFileName = pdf;
            viewer.Document = viewer.OpenDocument(pdf);
            int total = 0, current = 0;
            string seals = null;
            // The host API answers through ref arguments: the page numbers are 1-based, while
            // Renderer.Page is 0-based, and the seal count comes back as a string.
            viewer.TotalPage(ref total);
            viewer.CurrentPage(ref current);
            viewer.GetSealNum(ref seals);
            Assert.Equal(2, total);
            Assert.Equal(1, current);
            Assert.Equal("0", seals);
            viewer.Renderer.Page = 1;
            // Lets the form process the page change before CurrentPage is read again, so Page 1
            // reads back as page 2.
            System.Windows.Forms.Application.DoEvents();
            viewer.CurrentPage(ref current);
            Assert.Equal(2, current);
            host.Dispose();
        }

        [Fact]
        public void SealPlacedAtAPoint_IsFoundThere_AndOnlyTheNewestIsLast()
        {
            StandInKey key = new StandInKey();
            string png = Path.Combine(StandInKey.RepoRoot, "stubs", "StandInServer", "data", "111", "seal.png");
            string seal64 = System.Convert.ToBase64String(File.ReadAllBytes(png));
            string pdf = PdfSealTests.NewPdf();
            AdobeSeal ad = new AdobeSeal();
            // As PDFViewer.DoSealSign passes its placements: {page (1-based), X, Y from the page top}.
            foreach (float[] at in new[] { new float[] { 1, 150, 200 }, new float[] { 1, 400, 600 } })
            {
                // Each pass seals the same file again, so the second placement adds a second seal
                // and does not replace the first; the JSON result must hold Code "0".
                string res = ad.DoPdfStdSealByKeyAnyWhere(pdf, StandInKey.Pin, PdfSealTests.StoreCert, seal64, new ArrayList { at }, 1.0f);
                Assert.Contains("\"Code\":\"0\"", res);
                System.Threading.Thread.Sleep(1100); // seals are ordered by their signing time, to the second
            }
            // The hit test of a right-click (DoPdfRenderMouseRightEvent): x / pw and 1 - y / ph.
            List<string> first = ad.GetSealNamesBySealPosition(pdf, 1, 150f / 595, 1 - 200f / 842);
            // Worked example: the placement (400, 600) on a 595×842 page becomes x = 400/595 ≈
            // 0.672 and y = 1 − 600/842 ≈ 0.287, a fraction measured from the bottom of the page.
            List<string> second = ad.GetSealNamesBySealPosition(pdf, 1, 400f / 595, 1 - 600f / 842);
            Assert.Single(first);
            Assert.Single(second);
            Assert.NotEqual(first[0], second[0]);
            Assert.Empty(ad.GetSealNamesBySealPosition(pdf, 1, 400f / 595, 600f / 842)); // the mirrored point holds none
            // DeleteSign refuses a seal that is not the newest.
            Assert.False(ad.CheckSealNameIsLast(pdf, first[0]));
            // The second seal was signed at least a second later, so it is the newest, and it is
            // the only one CheckSealNameIsLast accepts.
            Assert.True(ad.CheckSealNameIsLast(pdf, second[0]));
        }

        /// <summary>
        /// Call finds a private instance method by name alone, so the target must have a single
        /// overload with that name, or GetMethod throws.
        /// </summary>
        const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        static object Call(object o, string method, params object[] args) => o.GetType().GetMethod(method, Private).Invoke(o, args);

        // The viewer in a window, on the PDF, as PDFViewerHost opens it.
        static PDFViewer Host(string pdf)
        {
            // The form is shown so the control has a handle and a layout before the document
            // opens; callers dispose it through FindForm.
            Form host = new Form { Size = new Size(900, 700) };
            PDFViewer viewer = new PDFViewer { Dock = DockStyle.Fill };
            host.Controls.Add(viewer);
            host.Show();
            PDFViewer.LocalFileName = pdf;
            viewer.Document = viewer.OpenDocument(pdf);
            return viewer;
        }

        [Fact]
        public void PinLogin_SignsWherePlaced_DeletesTheSealUnderARightClick()
        {
            new StandInKey();
            string pdf = PdfSealTests.NewPdf();
            PDFViewer viewer = Host(pdf);
            int added = 0, deleted = 0;
            viewer.OnAddSeal += () => added++;
            viewer.OnDelSeal += () => deleted++;
            using (PinForm pin = new PinForm())
            {
                // PinForm keeps its PIN box and its message label in private fields, read here by
                // reflection.
                TextBox box = (TextBox)typeof(PinForm).GetField("pin", Private).GetValue(pin);
                // A wrong PIN first: Login leaves iOK false and puts an error code into msg; the
                // right PIN then sets iOK.
                box.Text = "00000000";
                Call(pin, "Login");
                Assert.False(pin.iOK);
                Assert.Contains("E0x03000008", ((Label)typeof(PinForm).GetField("msg", Private).GetValue(pin)).Text);
                box.Text = StandInKey.Pin;
                Call(pin, "Login");
                Assert.True(pin.iOK);
            }
            Assert.Equal("1.2.840.113549.1.1.11", PDFEntity.CertAlg); // the RSA key's certificate: DoSealSign's RSA route
            // DoSealSign takes the seal image from this static field, so it must be filled before
            // signing.
            PDFEntity.picBase64 = System.Convert.ToBase64String(File.ReadAllBytes(Path.Combine(StandInKey.RepoRoot, "stubs", "StandInServer", "data", "111", "seal.png")));
            // Setting isPlace as the place button would, then adding a picture at the screen point
            // of PDF (200, 300) on page 0, records the one placement DoSealSign will sign.
            typeof(PDFViewer).GetField("isPlace", Private).SetValue(viewer, true);
            Point at = viewer.Renderer.PointFromPdf(new PdfPoint(0, new PointF(200, 300)));
            Call(viewer, "_AddPlacePicture", at, 90);
            // While a run is busy, DoSealSign returns early (without the lock) and throws nothing.
            PDFViewer.isSignBtnClick = true;
            Call(viewer, "DoSealSign");
            Assert.True(viewer.Renderer.Enabled);   // the early return leaves the page usable
            PDFViewer.isSignBtnClick = false;
            // With the flag cleared, the run signs at the placement and raises OnAddSeal once.
            Call(viewer, "DoSealSign");
            Assert.Equal(1, added);
            // The hit test finds the seal at 200/595 across and 1 − 300/842 ≈ 0.644 up from the
            // bottom.
            Assert.Single(new AdobeSeal().GetSealNamesBySealPosition(pdf, 1, 200f / 595, 1 - 300f / 842));
            // The right-click at the same screen point selects the seal under it; DeleteSign then
            // removes it, which leaves the file with no seals.
            Call(viewer, "DoPdfRenderMouseRightEvent", at);
            Call(viewer, "DeleteSign");
            Assert.NotEqual(0, deleted);
            Assert.Empty(new AdobeSeal().GetAllSealNames(pdf));
            viewer.FindForm().Dispose();
        }

        [Fact]
        public void PositionOnly_AlarmCarriesThePlacement_FileUnchanged()
        {
            // The bytes are kept to prove that position-only mode writes nothing to the file.
            string pdf = PdfSealTests.NewPdf();
            byte[] before = File.ReadAllBytes(pdf);
            // The flag is static and is set before the viewer is hosted; the finally block clears
            // it so later tests sign normally.
            PDFViewer.OnlyShowPDF = true;
            try
            {
                PDFViewer viewer = Host(pdf);
                float[] alarm = null;
                viewer.Alarm += p => alarm = p;
                viewer.OnAddSeal += () => viewer.UDPResult(); // as the batch signer (PDFViewerHost --batch) does
                // The place button's handler turns placing on before a placement is added.
                Call(viewer, "toolStripBtnPlace_Click", null, System.EventArgs.Empty);
                Call(viewer, "_AddPlacePicture", viewer.Renderer.PointFromPdf(new PdfPoint(0, new PointF(150, 250))), 90);
                Call(viewer, "GetSignPositions"); // DoSeall's path after its two confirmations
                // The Alarm payload begins with the placement's X and Y in PDF units, here (150,
                // 250), within one unit.
                Assert.InRange(alarm[0], 149f, 151f);
                Assert.InRange(alarm[1], 249f, 251f);
                Assert.Equal(before, File.ReadAllBytes(pdf));
                viewer.FindForm().Dispose();
            }
            finally
            {
                PDFViewer.OnlyShowPDF = false;
            }
        }
    }
}
