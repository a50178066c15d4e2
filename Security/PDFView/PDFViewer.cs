/*
 * Provides a WinForms user control that shows a PDF in a PdfRenderer, with page navigation, zoom,
 * rotation, bookmarks, save and print, and a workflow for placing electronic seals on pages,
 * applying them, verifying them and deleting the latest one. A document arrives through
 * FileName/OpenFile or through SelectFile, which opens it on a separate thread while the
 * BackgroundWorker drives the progress bar; both routes end in the Document setter, which loads
 * the renderer and rebuilds the bookmark tree. For sealing, a seal image is first obtained into
 * PDFEntity.picBase64, and each left click then adds a PictureBox marker plus a PDFPicEntity in
 * picPlaces. DoSealSign hands those positions to AdobeSeal and reloads the file from
 * LocalFileName. The seal, verify and delete operations all work on the file at LocalFileName
 * rather than on the in-memory Document, and the static flags here are shared by every viewer
 * instance.
 */
using PDFView.Commons;
using PDFView.Forms;
using PDFView.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Printing;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using UES.PDF;
using Pridevio.Cores;
using Pridevio.Entities;
using Pridevio.Utils;
using Pridevio.Utils.NLog;
using ZalneLio;
using UTCFn = Pridevio.Utils.PRIDEVIOFn;

namespace PDFView
{ 
    /// <summary>
    /// Class for showing PDFs
    /// </summary>
    public partial class PDFViewer : UserControl
    {
        /// <summary>
        /// One logger instance is shared by every viewer, since the field is static.
        /// </summary>
        static NLogger logger = NLogger.GetInstance();
        #region Public memebers
        /// <summary>
        /// Delegate for the Alarm event
        /// </summary>
        public delegate void AlarmEventHandler(float[] sender);
        /// <summary>
        /// Raised only by UDPResult, which passes folatBatch; GetSignPositions fills that array
        /// with the X and Y of the last placed marker.
        /// </summary>
        public event AlarmEventHandler Alarm;
          /// <summary>
        /// 声明委托回调函数 
        /// </summary>
        public delegate void SealPageSuccess();
        /// <summary>
        /// 声明签章成功回调事件
        /// </summary>
        public event SealPageSuccess OnAddSeal;

        /// <summary>
        /// 声明委托回调函数 
        /// </summary>
        public delegate void delSealSuccess();
        /// <summary>
        /// 声明删章成功回调事件
        /// </summary>
        public event delSealSuccess OnDelSeal;

        /// <summary>
        /// Cleared at the start of DoSealSign and set to true only once the signed file has been
        /// reloaded, or once GetSignPositions has copied a position; catchSealEvent reports it.
        /// </summary>
        private bool sealSuccess;
        /// <summary>
        /// Cleared at the start of DeleteSign and set to true when AdobeSeal reports a removal;
        /// catchDelSealEvent reports it.
        /// </summary>
        private bool deleteSealSuccess;

        /// <summary>
        /// Returns the last signing outcome as text. bool.ToString gives "True" or "False" with a
        /// capital letter; only the exception path returns the lower-case "false".
        /// </summary>
        public string catchSealEvent()
        {
            string MessageBack = "true";
            try
            {
                MessageBack = sealSuccess.ToString();
            }
            catch (Exception e)
            {
                logger.Error(e.ToString());
                MessageBack = "false";
            } 

            return MessageBack;
        }
         /// <summary>
         /// Works like catchSealEvent, but for the outcome of the last seal deletion.
         /// </summary>
         public string catchDelSealEvent()
        {
            string MessageBack = "true";
            try
            {
                MessageBack = deleteSealSuccess.ToString();
            }
            catch (Exception e)
            {
                logger.Error(e.ToString());
                MessageBack = "false";
            } 

            return MessageBack;
        }

        /// <summary>
        /// The order of the steps matters. DefaultPrintMode is only a property, so it can be set
        /// before InitializeComponent. ShowToolbar, ShowBookmarks and UpdateEnabled touch
        /// _toolStrip and _container, so they can run only after InitializeComponent has created
        /// those controls.
        /// </summary>
        public PDFViewer()
        {
            folatBatch = new float[2];
            DefaultPrintMode = PdfPrintMode.CutMargin;
            InitializeComponent();
            // With no document loaded yet, the bookmark setters call UpdateBookmarks, which
            // collapses the bookmark panel.
            ShowToolbar = true;
            ShowBookmarks = true;
            AllowBookmarks = true;
            UpdateEnabled();
            // Both events get a handler here, so the later OnAddSeal.Invoke and OnDelSeal.Invoke
            // calls have at least this subscriber.
            OnAddSeal += new SealPageSuccess(() => { catchSealEvent(); });
            OnDelSeal += new delSealSuccess(() => { catchDelSealEvent(); });
            // The sign flow is read once. With the Once flow the place button is hidden here, and
            // ShowPlaceForm returns without showing its helper window.
            EmSignFlow = CFn.CheckSignFlow();
            if (EmSignFlow == Enums.SignFlow.Once)
            {
                toolStripBtnPlace.Visible = false;
            }
        }

        /// <summary>
        /// Name of the seal found under the last right click, set by DoPdfRenderMouseRightEvent.
        /// VerifySeal and DeleteSign clear it when they finish, so each of them needs a new right
        /// click.
        /// </summary>
        private string sealnameCurrent=string.Empty;
        /// <summary>
        /// Gets or sets the document to be shown in the viewer
        /// </summary>
        [DefaultValue(null)]
        public IPdfDocument Document
        {
            get
            {
                return _document;
            }
            // Does something only when a different instance is assigned. The reload paths
            // therefore build a new PdfDocument each time instead of reassigning the current one.
            set
            {

                try
                {
                    if (_document != value)
                    {
                        _document = value;

                        if (_document != null)
                        {
                            // Any exception from loading into the renderer is dropped here, so the
                            // bookmarks and the toolbar state are still updated.
                            try
                            {
                                pdfRenderer1.Load(_document);

                                pdfRenderer1.Focus();
                            }
                            catch
                            {

                            }

                            UpdateBookmarks();
                        }
                        // In OnlyShowPDF mode the toolbar is hidden and the placement helper
                        // window opens at once. Otherwise UpdateEnabled re-enables the toolbar.
                        if (OnlyShowPDF)
                        {
                            _toolStrip.Visible = !OnlyShowPDF;
                            ShowPlaceForm();
                        }
                        else
                        {
                            UpdateEnabled();
                        }

                    }
                }
                catch (Exception e)
                {
                    // Errors from the outer block are only logged; the field keeps the new value
                    // even if a later step threw.
                    logger.Error("打开文件：" + e.ToString());
                }
            }
        }
        /// <summary>
        /// Hides the open and settings buttons. Display_OpenFile reverses this.
        /// </summary>
        public void Hide_OpenFile()
        {
            open.Visible = false;
            toolStripBtnSetting.Visible = false;
        }
        /// <summary>
        /// Hides all four signing buttons. Display_PDFSign shows them again, including the place
        /// button that the constructor hides in the Once flow.
        /// </summary>
        public void Hide_PDFSign()
        {
            toolStripBtnSign.Visible = false;
            toolStripBtnSin.Visible = false;
            toolStripBtnSignPerPage.Visible = false;
            toolStripBtnPlace.Visible = false;
        }
        public void Display_OpenFile()
        {
            open.Visible = true;
            toolStripBtnSetting.Visible = true;
        }
        public void Display_PDFSign()
        {
            toolStripBtnSign.Visible = true;
            toolStripBtnSin.Visible = true;
            toolStripBtnSignPerPage.Visible = true;
            toolStripBtnPlace.Visible = true;
        }
        /// <summary>
        /// Gets the PDF renderer
        /// </summary>
        public PdfRenderer Renderer
        {
            // Gives direct access to the embedded renderer. SearchForm receives it as well.
            get
            {
                return pdfRenderer1;
            }
        }

        /// <summary>
        /// Gets or sets the default document name, which is shown when saving the document.
        /// </summary>
        [DefaultValue(null)]
        public string DefaultDocumentName
        {
            // Used only as the suggested file name in the Save As dialog.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the default print mode
        /// </summary>
        [DefaultValue(PdfPrintMode.CutMargin)]
        public PdfPrintMode DefaultPrintMode
        {
            // Passed to Document.CreatePrintDocument when the print button is clicked.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the zoom mode of the viewer
        /// </summary>
        [DefaultValue(PdfViewerZoomMode.FitWidth)]
        public PdfViewerZoomMode ZoomMode
        {
            // Delegates to the renderer, so FitPage changes the renderer's mode through this
            // property.
            get
            {
                return pdfRenderer1.ZoomMode;
            }
            set
            {
                pdfRenderer1.ZoomMode = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the toolbar should be shown
        /// </summary>
        [DefaultValue(true)]
        public bool ShowToolbar
        {
            // Reads and writes the toolbar's Visible flag directly. OnlyShowPDF loading also hides
            // the toolbar.
            get
            {
                return _toolStrip.Visible;
            }
            set
            {
                _toolStrip.Visible = value;
            }
        }
        /// <summary>
        /// A value of 1 shows the toolbar and 2 hides it; any other value leaves it unchanged. The
        /// current visibility is returned in every case, for example ShowTitle(0) returns whatever
        /// was already set.
        /// </summary>
        public bool ShowTitle(int sh)
        {
            if (1 == sh)
            {
                ShowToolbar = true;
            }
            else if (2 == sh)
            {
                ShowToolbar = false;
            }
            return ShowToolbar;
        }

        /// <summary>
        /// Gets or sets whether the bookmarks should be shown
        /// </summary>
        [DefaultValue(true)]
        public bool ShowBookmarks
        {
            // Writes the same backing field as AllowBookmarks and rebuilds the bookmark panel at
            // once.
            get
            {
                return _showBookmarks;
            }
            set
            {
                _showBookmarks = value;
                UpdateBookmarks();
            }
        }

        /// <summary>
        /// Uses the same _showBookmarks field as ShowBookmarks, so the two properties always read
        /// the same value.
        /// </summary>
        [DefaultValue(true)]
        public bool AllowBookmarks
        {
            get
            {
                return _showBookmarks;
            }
            set
            {
                _showBookmarks = value;
                UpdateBookmarks();
            }
        }

        [DefaultValue(true)]
        public int NeedTimeStamp
        {
            // Reads and writes the static TimeStampLabel, so the value is shared by every viewer.
            // SelectSealPic treats 1 and 2 as the two timestamp formats; other values take the
            // plain seal path.
            get
            {
                return TimeStampLabel;
            }
            set
            {
                TimeStampLabel = value;
            }
        }

        /// <summary>
        /// Gets or sets the default printer. Leave this value null to use the system printer.
        /// </summary>
        [DefaultValue(null)]
        public string DefaultPrinter
        {
            // When null, the print dialog keeps the printer it chose itself. Otherwise this name
            // is written into the printer settings.
            get;
            set;
        }
        /// <summary>
        /// Backing field of FileName. The setter assigns it before checking that the file exists.
        /// </summary>
        string fileName = string.Empty;
        /// <summary>
        /// Opens specified file in the viewer.
        /// </summary>
        public string FileName
        {
            get
            {
                return fileName;
            }
            // A null or empty value changes nothing. A path that does not exist is stored in
            // fileName and logged, but no document is opened and LocalFileName keeps the previous
            // file.
            set
            {
                try
                {
                    //《《《切换文档
                    if (picPlaces.Count > 0)
                    {
                        // The objloc lock is taken only while placements exist. The matching Exit
                        // calls are in the catch below and in DoSealSign's finally, and each is
                        // guarded by a picPlaces count test (DoSealSign's also by Monitor.IsEntered,
                        // as its early returns come without the lock). Monitor lets the same thread
                        // enter again.
                        System.Threading.Monitor.Enter(objloc);
                    } 
                    if (!string.IsNullOrEmpty(value))
                    {
                        fileName = value;
                        if (!File.Exists(fileName))
                        {
                            Commons.Global.logger.Error("要打开的文件不存在:" + fileName);
                            return;
                        }
                        try
                        {
                            pdfRenderer1.Visible = true;
                        }
                        catch
                        {

                        }
                        // The old document is disposed before the new one is opened. If
                        // OpenDocument fails it returns null, which leaves the viewer with no
                        // document.
                        Document?.Dispose();
                        Commons.Global.logger.Error("要打开的文件:" + fileName);
                        Document = OpenDocument(fileName);

                        // LocalFileName is set only after the load, and it is the path every seal,
                        // verify and delete call reads.
                        LocalFileName = fileName;

                        // FitPage also resets Zoom to 1 and keeps the current page, so a newly
                        // opened file is shown at fit-width.
                        if (ZoomMode != PdfViewerZoomMode.FitWidth)
                        {
                            FitPage(PdfViewerZoomMode.FitWidth);
                        }
                    }
                }
                catch
                {
                    if (picPlaces.Count > 0)
                    {
                        System.Threading.Monitor.Exit(objloc);
                    }
                }
            }
        }
        /// <summary>
        /// 兼容网页打开文档
        /// </summary>
        /// <param name="filePath"></param>
        public void OpenFile(string filePath)
        {
            // Gives callers that open by path a method instead of the FileName property; it
            // behaves the same.
            FileName = filePath;
        }
        /// <summary>
        /// Occurs when a link in the pdf document is clicked.
        /// </summary>
        [Category("Action")]
        [Description("Occurs when a link in the pdf document is clicked.")]
        public event LinkClickEventHandler LinkClick;

        /// <summary>
        /// Raises the LinkClick event
        /// </summary>
        /// <param name="e">The event arguments</param>
        protected virtual void OnLinkClick(LinkClickEventArgs e)
        {
            // Copies the delegate to a local first, so a handler removed between the test and the
            // call cannot cause a null call.
            LinkClickEventHandler handler = LinkClick;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// 声明签章时提供的文档地址，若为空表示声明当前显示文件。
        /// </summary>
        public static string LocalFileName = string.Empty;
        #endregion
        #region Private memebers
        /// <summary>
        /// Local memeber of the Document property
        /// </summary>
        private IPdfDocument _document;

        /// <summary>
        /// Local memeber of the ShowBookmarks property
        /// </summary>
        private bool _showBookmarks;

        /// <summary>
        /// Updates the bookmark control.
        /// </summary>
        private void UpdateBookmarks()
        {
            // The panel is shown only when the flag is on, a document is loaded and it has at
            // least one bookmark. A document with zero bookmarks keeps the panel collapsed even
            // when ShowBookmarks is true.
            try
            {
                bool show = _showBookmarks && _document != null && _document.Bookmarks.Count > 0;
                _container.Panel1Collapsed = !show;

                if (show)
                {
                    _container.Panel1Collapsed = false;

                    // The tree is rebuilt from scratch each time, so toggling or reloading never
                    // duplicates nodes.
                    _bookmarks.Nodes.Clear();

                    foreach (PdfBookmark bookmark in _document.Bookmarks)
                    {
                        _bookmarks.Nodes.Add(GetBookmarkNode(bookmark));

                    }
                }

            }
            catch (Exception e)
            {
                // Failures, such as a disposed document, only go to the console; the panel keeps
                // the state set just above.
                Console.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Set to true by StartOpenFile once the background open has assigned Document.
        /// </summary>
        internal static bool IsCompleted = false;
        /// <summary>
        /// 打开PDF文档处理
        /// </summary>
        /// <param name="fileName"></param>
        public PdfDocument OpenDocument(string fileName)
        {
            // Builds a PdfDocument from a stream, closes the stream, then calls Load with the path
            // and returns the result of that call. Any failure shows a message box and returns
            // null.
            try
            {
                PdfDocument document = null;
                using (FileStream stream = File.OpenRead(fileName))
                {
                    document = new PdfDocument(stream, null);
                }

                PdfDocument document1 = document.Load(fileName);
                return document1;
            }
            catch (Exception ex)
            {
                //Show the error message
                MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return null;
        }

        /// <summary>
        /// Hands the path chosen in SelectFile over to StartOpenFile, which runs on its own thread.
        /// </summary>
        private string fileNameInForm = string.Empty;
        public bool UseXPDF { get; set; }


        /// <summary>
        /// Invoke blocks this worker thread until the UI thread has run the Document setter, so
        /// IsCompleted is set only after the document has been assigned.
        /// </summary>
        private void StartOpenFile()
        {
            // This runs on the thread started by SelectFile; Document is assigned on the UI
            // thread, since Mono lays out controls touched off their thread wrongly.
            Invoke(new Action(() => Document = OpenDocument(fileNameInForm)));

            IsCompleted = true;
        }
        /// <summary>
        /// 选择PDF后操作
        /// </summary>
        public void SelectFile()
        {
            // Refused while a seal position is being chosen, so markers are not left over a
            // document that has been replaced.
            if (CheckIsPlacing("您正在选择位置，暂时无法执行此操作"))
            {
                return;
            }
            using (OpenFileDialog open = new OpenFileDialog())
            {
                open.Filter = "PDF Files (*.pdf)|*.pdf|All Files (*.*)|*.*";
                open.RestoreDirectory = true;
                open.Title = "Open PDF File";

                //Show the dialog
                if (open.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    // The previous document is disposed before the dialog result is acted on
                    // further; the new one replaces it once the thread completes.
                    Document?.Dispose();

                    // Shows the bar at zero with an "opening" status. bw_RunWorkerCompleted hides
                    // it again.
                    InitToolStripProgressBar(true);

                    fileNameInForm = open.FileName;


                    Thread startOpenFileThread = new Thread(new ThreadStart(StartOpenFile));
                    startOpenFileThread.Start();

                    // The argument 10 matches the bar's Maximum of 10. The worker counts steps on
                    // a timer; it does not track the real load.
                    bw.RunWorkerAsync(10);

                    pdfRenderer1.Visible = true;
                    // LocalFileName is set right away, while the load may still be running on the
                    // other thread.
                    LocalFileName = open.FileName;

                }
            }
        }

        /// <summary>
        /// Update the enabled state of the various UI elements.
        /// </summary>
        private void UpdateEnabled()
        {
            // Enables the toolbar unconditionally; it does not depend on whether a document is
            // loaded.
            _toolStrip.Enabled = true;
        }
        #endregion

        #region ToolStrip events
        /// <summary>
        /// Occurs when the zoom in button is clicked.
        /// </summary>
        private void _zoomInButton_Click(object sender, EventArgs e)
        {
            // The zero-based page is saved before zooming and restored afterwards. JumpPage takes
            // a one-based number, so an index of 4 becomes JumpPage(5), which sets Page back to 4.
            int currentPage = Renderer.Page;
            ZoomInCurrentPage();
            JumpPage(currentPage + 1);
        }
        /// <summary>
        /// 方大文档
        /// </summary>
        public void ZoomInCurrentPage()
        {
            // Both guards show their own message box. The zoom is skipped when no file is open or
            // a position is being chosen.
            if (!CheckFileIsOpen("没有打开的文件，无法放大"))
            {
                return;
            }
            if (CheckIsPlacing("您正在选择位置，暂时无法执行此操作"))
            {
                return;
            }
            pdfRenderer1.ZoomIn();
        }

        /// <summary>
        /// Occurs when the zoom out button is clicked.
        /// </summary>
        private void _zoomOutButton_Click(object sender, EventArgs e)
        {
            // Same page-keeping pattern as zoom in: the index is read first, then passed back as a
            // one-based number.
            int currentPage = Renderer.Page;
            ZoomOutCurrentPage();
            JumpPage(currentPage + 1);
        }
        /// <summary>
        /// 缩小文档
        /// </summary>
        public void ZoomOutCurrentPage()
        {
            if (!CheckFileIsOpen("没有打开的文件，无法缩小"))
            {
                return;
            }
            if (CheckIsPlacing("您正在选择位置，暂时无法执行此操作"))
            {
                return;
            }
            pdfRenderer1.ZoomOut();
        }

        /// <summary>
        /// Occurs when the save button is clicked.
        /// </summary>
        private void _saveButton_Click(object sender, EventArgs e)
        {

            // Only LocalFileName is tested; the data written comes from the in-memory Document.
            if (LocalFileName == null || LocalFileName.Equals(string.Empty))
            {
                System.Windows.Forms.MessageBox.Show("没有打开的文件，无法另存为");
                return;
            }

            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.DefaultExt = ".pdf";
                dialog.Filter = Resources.SaveAsFilter;
                dialog.RestoreDirectory = true;
                dialog.Title = Resources.SaveAsTitle;
                // DefaultDocumentName may be null, which leaves the dialog's file name empty.
                dialog.FileName = DefaultDocumentName;

                if (dialog.ShowDialog(this.FindForm()) == DialogResult.OK)
                {
                    try
                    {
                        // Any exception from Save gives a generic localized failure message, and
                        // the exception details are not kept.
                        Document.Save(dialog.FileName);
                    }
                    catch
                    {
                        MessageBox.Show(
                            this.FindForm(),
                            Resources.SaveAsFailedText,
                            Resources.SaveAsFailedTitle,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when the print button is clicked.
        /// </summary>
        private void _printButton_Click(object sender, EventArgs e)
        {
            // Both a file path and a loaded Document are needed. The second test returns without a
            // message.
            if (LocalFileName == null || LocalFileName.Equals(string.Empty))
            {
                System.Windows.Forms.MessageBox.Show("没有打开的文件，无法打印");
                return;
            }
            if (Document == null)
            {
                return; //No document loaded
            }

            using (PrintDialog dialog = new PrintDialog())
            {

                // The PrintDocument is built with DefaultPrintMode and disposed when the dialog
                // closes.
                using (PrintDocument document = Document.CreatePrintDocument(DefaultPrintMode))
                {
                    dialog.AllowSomePages = true;
                    dialog.Document = document;
                    dialog.UseEXDialog = true;
                    // The page range is preset to the whole document, for example 1 to 12 for a
                    // 12-page file.
                    dialog.Document.PrinterSettings.FromPage = 1;
                    dialog.Document.PrinterSettings.ToPage = Document.PageCount;

                    if (DefaultPrinter != null)
                    {
                        dialog.Document.PrinterSettings.PrinterName = DefaultPrinter;
                    }

                    if (dialog.ShowDialog(this.FindForm()) == DialogResult.OK)
                    {
                        try
                        {
                            // Printing starts only when the chosen first page lies inside the
                            // document. Print exceptions end the handler without a message.
                            if (dialog.Document.PrinterSettings.FromPage <= Document.PageCount)
                            {
                                dialog.Document.Print();
                            }
                        }
                        catch
                        {
                            return;
                        }
                    }
                }
            }
        }

        #endregion

        #region Bookmark controll events

        /// <summary>
        /// Gets the bookmark node for the specified bookmark and recursively
        /// all child bookmarks.
        /// </summary>
        private TreeNode GetBookmarkNode(PdfBookmark bookmark)
        {
            // Recursion depth equals the outline depth. Tag keeps the PdfBookmark, which
            // _bookmarks_AfterSelect reads to find the target page.
            TreeNode node = new TreeNode(bookmark.Title);
            node.Tag = bookmark;

            if (bookmark.Children != null)
            {
                foreach (PdfBookmark child in bookmark.Children)
                {
                    node.Nodes.Add(GetBookmarkNode(child));
                }
            }
            return node;
        }

        /// <summary>
        /// One of the bookmarks was clicked
        /// Go to the selected page
        /// </summary>
        private void _bookmarks_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // PageIndex is already zero-based, so it is assigned to Page unchanged.
            pdfRenderer1.Page = ((PdfBookmark)e.Node.Tag).PageIndex;
        }

        private void pdfRenderer1_LinkClick(object sender, LinkClickEventArgs e)
        {
            // Re-raises the renderer's link click as this control's LinkClick event.
            OnLinkClick(e);
        }

        #endregion

        #region Seal
        /// <summary>
        /// 内部章管理
        /// </summary>
        #region
        private void toolStripButton1_Click(object sender, EventArgs e)
        {

        }

        private Size picSize;
        /// <summary>
        /// Cursor image cached while placing; created once per signing run and disposed in
        /// DoSealSign's finally.
        /// </summary>
        Bitmap bmp;
        /// <summary>
        /// Counts cursor bitmap creations, so the scaled bitmap is built only on the first move.
        /// DoSealSign resets it to 0.
        /// </summary>
        int cusr = 0;
        /// <summary>
        /// Set by the marker's Move menu item. _AddPlacePicture clears it together with isPlace
        /// when the marker is placed again.
        /// </summary>
        bool isMove = false;
        /// <summary>
        /// Placement mode. While it is true, CheckIsPlacing blocks the other commands, mouse moves
        /// show the seal cursor and left clicks add markers.
        /// </summary>
        bool isPlace = false;
        /// <summary>
        /// Set by the every-page button. The first marker then triggers DoSealSignEveryPage on
        /// mouse up; ResetForm clears the flag.
        /// </summary>
        private bool isSignInEveryPage = false;  //是否批量签署，单独按钮
        /// <summary>
        /// Set by DoSeall when there are no markers yet, so the first marker placed starts
        /// DoSealSign on mouse up.
        /// </summary>
        private bool isSignInOnceClick = false;  //是否单一签署，单独按钮
        #endregion
        /// <summary>
        /// Turns the mouse cursor into the scaled seal image while placement mode is on.
        /// </summary>
        private void pdfRenderer1_MouseMove(object sender, MouseEventArgs e)
        {
            GC.Collect();
            if (!isPlace)
                return;
            // In the one-click and every-page modes, a single marker is enough, so the seal cursor
            // is dropped after the first placement.
            if (picPlaces.Count > 0)
            {
                if (isSignInEveryPage || isSignInOnceClick)
                {
                    return;
                }
            }
            // Outside any page the cursor reverts to the default arrow and no image is built.
            PdfPoint pdfPoint = Renderer.PointToPdf(e.Location);
            if (!pdfPoint.IsValid)
            {
                this.Cursor = Cursors.Default;
                return;
            }
            string pic64 = PDFEntity.picBase64;
            // The scale is SealPer times the renderer height over the first page's height. For
            // example, SealPer 1, an 800 px renderer and an 842 pt page give 0.95; ScaleToSize
            // then also multiplies by 0.75 and by Zoom.
            float sizes = 1.0f;
            try
            {
                sizes = SealForm.SealPer;
                float height = pdfRenderer1.Height; 


                // The height of page 0 is used for every page, and any failure leaves sizes at 1.
                float orginHeight = Document.PageSizes[0].Height;
                sizes *= height / orginHeight;
            }
            catch { }
            if (pic64 != null && !pic64.Equals(""))
            {
                // The bitmap is built only once per run, so later zoom changes do not resize the
                // cursor until DoSealSign resets cusr and bmp.
                if (cusr <= 0)
                {
                    if (bmp == null)
                    {
                        bmp = ScaleToSize(CFn.Base64StringToImg(pic64), sizes);
                        cusr = cusr + 1;
                    }
                }
                // A new Cursor is created from the icon handle on every move; the handle is then
                // passed to DestroyIcon.
                IntPtr hIcon = bmp.GetHicon();
                this.Cursor = new Cursor(hIcon);
                PDFEntity.hasPic = true;
                
                try
                {
                    DestroyIcon(hIcon);
                }
                catch { }
         
            }
        }

        /// <summary>
        /// Handles mouse presses on the page: a left press places a marker, a right press opens the
        /// page menu.
        /// </summary>
        private void pdfRenderer1_MouseDown(object sender, MouseEventArgs e)
        {
            // Ignored while a signing run is in progress (isSignBtnClick).
            if (isSignBtnClick)
            {
                return;
            }
            this.Cursor = Cursors.Hand;
            if (string.IsNullOrEmpty(LocalFileName))
            { return; }
            // A left press adds a marker only when a seal image has been obtained;
            // _AddPlacePicture then checks placement mode itself.
            if (e.Button == MouseButtons.Left)
            {
                if (!string.IsNullOrEmpty(PDFEntity.picBase64))
                {
                    _AddPlacePicture(e.Location, placeSize);
                }
            }
            // ContextMenuStrip.Show returns at once, so the hit test below sets sealnameCurrent
            // before the user picks the verify or delete item.
            if (e.Button == MouseButtons.Right)
            {
                Point point = this.PointToScreen(new Point(e.X, e.Y));   //将button里的坐标转换成相对该Form的坐. 

                contextMenuStrip1.Show(point);

                DoPdfRenderMouseRightEvent(e.Location);
            }
        }
        /// <summary>
        /// 单击放置模式
        /// </summary>
        private void OneClickDown()
        {
            // Runs on mouse up. In the every-page or one-click mode, the first marker immediately
            // starts signing.
            if (isSignBtnClick)
            {
                return;
            }
            // IsSelect is set by the place button, so markers placed from it wait for an explicit
            // sign command.
            if (IsSelect)
            {
                return;
            } 
            // With no markers the release does nothing; a click outside a page leaves picPlaces
            // empty.
            if (picPlaces.Count > 0)
            {
                if (isSignInEveryPage)
                {
                    DoSealSignEveryPage();
                }
                else if (isSignInOnceClick)
                {
                    DoSealSign();
                }
            }
        }
        /// <summary>
        /// Sleeps 300 ms on the thread that calls it. MouseUp and CloseFile start it on a new
        /// thread.
        /// </summary>
        private void OneClickDownWait()
        {
            Thread.Sleep(300);
        }
        /// <summary>
        /// Starts the wait on a separate thread and then calls OneClickDown straight away on the UI
        /// thread.
        /// </summary>
        private void pdfRenderer1_MouseUp(object sender, MouseEventArgs e)
        {
            Thread thread = new Thread(OneClickDownWait);
            thread.Start();
            OneClickDown();
        }

        /// <summary>
        /// Restores the default cursor when the pointer leaves the page area, ending the seal
        /// cursor set by the mouse-move handler.
        /// </summary>
        private void pdfRenderer1_MouseLeave(object sender, EventArgs e)
        {
            this.Cursor = Cursors.Default;
        }

        private void pdfRenderer1_MouseEnter(object sender, EventArgs e)
        {
            pdfRenderer1.Focus();
        }

        /// <summary>
        /// Page last recorded by the hit tests, placement and JumpPage. The sign and delete paths
        /// use it to return to the same page after reloading the file.
        /// </summary>
        private int currentPageNubmer;
        /// <summary>
        /// True when the seal under the last right click is the newest one, according to
        /// CheckSealNameIsLast. DeleteSign refuses the deletion otherwise.
        /// </summary>
        private bool isDelSeal;
        /// <summary>
        /// 鼠标右键-删除盖章
        /// </summary>
        /// <param name="location"></param>
        private void DoPdfRenderMouseRightEvent(Point location)
        {
            // Converts a right-click point into page-relative fractions and finds the seal drawn
            // there. If the conversion throws, the default PdfPoint is used.
            PdfPoint pdfPoint = new PdfPoint();
            try
            {
                pdfPoint = Renderer.PointToPdf(location);
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
            }

            // AdobeSeal takes one-based page numbers, while PdfPoint.Page is zero-based.
            int pageNum = pdfPoint.Page + 1;
            this.currentPageNubmer = pageNum;
            float x1 = pdfPoint.Location.X;
            float y1 = pdfPoint.Location.Y;

            //获取PDF高度
            float ph = 0;
            float pw = 0;
            try
            {
                // Sizes come from the renderer's current page, not from the clicked page.
                IList<SizeF> sizes = Document.PageSizes;
                ph = sizes[Renderer.Page].Height;
                pw = sizes[Renderer.Page].Width;
            }
            catch (Exception e)
            {
                logger.Error(e.ToString());
                // An exception text that contains the localized null-reference message means no
                // document is open. Other failures continue with zero sizes.
                if (e.ToString().Contains("未将对象引用"))
                {
                    MessageBox.Show("没有打开的文档");
                    return;
                }
            }
            AdobeSeal ad = new AdobeSeal();
            // x is measured from the left and y from the top, as fractions of the page. For
            // example, the point (150, 600) on a 600 x 800 page gives x 0.25 and y 0.25.
            float x = x1 / pw;
            float y = 1 - y1 / ph;
            try
            {

                string sealname = string.Empty;
                // When several seals overlap at this spot, the last name in the list is used.
                List<string> sealnames = ad.GetSealNamesBySealPosition(LocalFileName, pageNum, x, y);
                if (sealnames.Count > 0)
                {
                    sealname = sealnames[sealnames.Count - 1];
                    sealnameCurrent = sealname;
                }
                else
                {
                    // With no seal at this spot the name is cleared, so the verify and delete
                    // items report that there is no seal here.
                    sealnameCurrent = string.Empty;
                    return;
                }
                // Records whether this seal is the newest one; DeleteSign removes seals only in
                // reverse order.
                if (ad.CheckSealNameIsLast(LocalFileName, sealname))
                {
                    isDelSeal = true;
                }
                else
                {
                    isDelSeal = false;
                }

            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
                return;
            }
        }

        #region 缩放图片尺寸
        /// <summary>
        /// 缩放图片尺寸
        /// </summary>
        /// <param name="bitmap">待缩放图片</param>
        /// <param name="sizes">缩放比例</param>
        protected Bitmap ScaleToSize(Bitmap bitmap, float sizes = 1)
        {
            // Resizes the seal image for display and disposes the original.
            try
            {
                // The scale is 0.75 times sizes times the renderer zoom. For example, a 200 px
                // image with sizes 0.95 at zoom 1 gives 142.5, and Convert.ToInt32 rounds half to
                // even, so the result is 142.
                double scale = 0.75f * sizes * pdfRenderer1.Zoom;
                int newWidth = Convert.ToInt32(bitmap.Width * scale);
                int newHeight = Convert.ToInt32(bitmap.Height * scale);
                // Side effect: placeSize keeps the last scaled width, which
                // toolStripMenuAddEveryPage uses to find a marker's centre.
                placeSize = newWidth;
                // A zero or negative size throws here; the empty catch then leads to a null
                // return.
                Bitmap smallbitmap = new Bitmap(newWidth, newHeight);
                using (Graphics gs = Graphics.FromImage(smallbitmap))
                {
                    gs.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    gs.DrawImage(bitmap, 0, 0, newWidth, newHeight);
                }

                return smallbitmap;
            }
            catch
            {

            }
            finally
            {
                // The source bitmap is always disposed, so callers must pass a bitmap they no
                // longer need.
                bitmap.Dispose();
            }
            return null;
        }
        #endregion 
        #endregion

        private void _container_MouseEnter(object sender, EventArgs e)
        {

        }

        private void _container_Panel2_MouseEnter(object sender, EventArgs e)
        {

        }

        private void _container_Panel2_MouseMove(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Errors while opening are swallowed. Only a message containing that text gets the
        /// "previous document not yet closed" notice.
        /// </summary>
        private void toolStripButton2_Click(object sender, EventArgs e)
        {
            try
            {
                SelectFile();
            }
            catch (Exception ex)
            {
                // 打开文件错误：这是一个修改xref的不正确的序列。附属对象可以通过只重新写一个xref中的一个值进行修改。
                if (ex.Message.Contains("多个"))
                {
                    MessageBox.Show("上个文档尚未完全关闭，请稍后再试");
                }
            }
        }
        /// <summary>
        /// At most one search window at a time; the Disposed handler clears the field so a new
        /// window can be created.
        /// </summary>
        private SearchForm _searchForm;

        /// <summary>
        /// Rotates left and then returns to the same page, using the same one-based JumpPage
        /// pattern as zoom.
        /// </summary>
        private void toolStripButton3_Click(object sender, EventArgs e)
        {
            int currentPage = Renderer.Page;
            LeftRotation();
            JumpPage(currentPage + 1);
        }
        /// <summary>
        /// 逆时针旋转文档
        /// </summary>
        public void LeftRotation()
        {
            if (!CheckFileIsOpen("没有打开的文件，无法左旋转"))
            {
                return;
            }
            if (CheckIsPlacing("您正在选择位置，暂时无法执行此操作"))
            {
                return;
            }
            Renderer.RotateLeft();
        }
        private void toolStripButton7_Click(object sender, EventArgs e)
        {
            FitToWidthMode();
        }
        /// <summary>
        /// 文档自动适应页面宽度
        /// </summary>
        public void FitToWidthMode()
        {
            if (LocalFileName == null || LocalFileName.Equals(string.Empty))
            {
                System.Windows.Forms.MessageBox.Show("没有打开的文件，无法调整适应宽度");
                return;
            }
            if (CheckIsPlacing("您正在选择位置，暂时无法执行此操作"))
            {
                return;
            }
            FitPage(PdfViewerZoomMode.FitWidth);
        }

        /// <summary>
        /// Switches the zoom mode, resets Zoom to 1 and then writes back the page index that was
        /// read before the change.
        /// </summary>
        private void FitPage(PdfViewerZoomMode zoomMode)
        {
            int currentPage = Renderer.Page;
            ZoomMode = zoomMode;
            Renderer.Zoom = 1;
            Renderer.Page = currentPage;
        }

        /// <summary>
        /// FitBest fits the whole page; the width and height buttons use FitWidth and FitHeight.
        /// </summary>
        private void toolStripButton5_Click(object sender, EventArgs e)
        {
            ActualSizeMode();
        }
        /// <summary>
        /// 文档自动适应页面大小
        /// </summary>
        public void ActualSizeMode()
        {
            if (LocalFileName == null || LocalFileName.Equals(string.Empty))
            {
                System.Windows.Forms.MessageBox.Show("没有打开的文件，无法调整自适应");
                return;
            }
            if (CheckIsPlacing("您正在选择位置，暂时无法执行此操作"))
            {
                return;
            }
            FitPage(PdfViewerZoomMode.FitBest);
        }

        private void toolStripButton6_Click(object sender, EventArgs e)
        {
            FitToHeightMode();
        }
        /// <summary>
        /// 文档自动适应页面高度
        /// </summary>
        public void FitToHeightMode()
        {
            if (LocalFileName == null || LocalFileName.Equals(string.Empty))
            {
                System.Windows.Forms.MessageBox.Show("没有打开的文件，无法调整适应高度");
                return;
            }
            if (CheckIsPlacing("您正在选择位置，暂时无法执行此操作"))
            {
                return;
            }
            FitPage(PdfViewerZoomMode.FitHeight);
        }

        private void toolStripButton4_Click(object sender, EventArgs e)
        {
            int currentPage = Renderer.Page;
            RightRotation();
            JumpPage(currentPage + 1);
        }
        /// <summary>
        /// 顺时针旋转文档
        /// </summary>
        public void RightRotation()
        {
            if (!CheckFileIsOpen("没有打开的文件，无法右旋转"))
            {
                return;
            }
            if (CheckIsPlacing("您正在选择位置，暂时无法执行此操作"))
            {
                return;
            }
            Renderer.RotateRight();
        }

        /// <summary>
        /// The placement guard runs in the click handler, so calling PreviousPage directly skips
        /// it.
        /// </summary>
        private void toolStripButton8_Click(object sender, EventArgs e)
        {
            if (CheckIsPlacing("您正在选择位置，暂时无法执行此操作"))
            {
                return;
            }
            PreviousPage();
        }
        /// <summary>
        /// 文档跳转到上一页
        /// </summary>
        public void PreviousPage()
        {
            if (string.IsNullOrEmpty(LocalFileName))
            {
                MessageBox.Show("没有打开的文件，无法跳转到上一页");
                return;
            }

            try
            {
                // Moving before the first page is left to the renderer; any exception is logged,
                // and GC.Collect runs in finally either way.
                Renderer.Page--;
                return;
            }
            catch (Exception ex)
            {
                logger.Error("上一页：" + ex);
            }
            finally
            {
                GC.Collect();
            }
        }

        private void toolStripButton9_Click(object sender, EventArgs e)
        {
            if (CheckIsPlacing("您正在选择位置，暂时无法执行此操作"))
            {
                return;
            }
            NextPage();
        }
        /// <summary>
        /// 文档跳转到下一页
        /// </summary>
        public void NextPage()
        {
            if (string.IsNullOrEmpty(LocalFileName))
            {
                MessageBox.Show("没有打开的文件，无法跳转到下一页");
                return;
            }
            try
            {
                Renderer.Page++;
                return;
            }
            catch (Exception ex)
            {
                logger.Error("下一页：" + ex);
            }
            finally
            {
                GC.Collect();
            }
        }

        /// <summary>
        /// Only Enter triggers a jump. Text that is not a number makes Convert.ToInt32 throw a
        /// FormatException, which is logged.
        /// </summary>
        private void toolStripTextBox1_KeyDown(object sender, KeyEventArgs e)
        {
            if (CheckIsPlacing("您正在选择位置，暂时无法执行此操作"))
            {
                return;
            }
            try
            {
                if (e.KeyCode == Keys.Return)
                {
                    e.Handled = true;
                    JumpPage(Convert.ToInt32(toolStripTextBox1.Text));
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        /// <summary>
        /// 文档跳转指定页面
        /// </summary>
        /// <param name="page"></param>
        public void JumpPage(int page)
        {
            // Takes a one-based page number. The TryParse round trip accepts every int, so Page is
            // always set to page - 1, for example 3 becomes index 2; any renderer exception is
            // logged.
            try
            {
                int pg;
                if (int.TryParse(page.ToString(), out pg))
                {
                    Renderer.Page = page - 1;
                }
                // Stores the resulting zero-based index, which the sign and delete paths later
                // reuse.
                this.currentPageNubmer = Renderer.Page;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// Because both properties share one field, the test is true exactly when bookmarks are on.
        /// Each setter then writes the same value, so UpdateBookmarks runs twice.
        /// </summary>
        private void toolStripButton10_Click(object sender, EventArgs e)
        {
            if (LocalFileName == null || LocalFileName.Equals(string.Empty))
            {
                System.Windows.Forms.MessageBox.Show("没有打开的文件，无法开关书签栏");
                return;
            }
            if (CheckIsPlacing("您正在选择位置，暂时无法执行此操作"))
            {
                return;
            }
            if (ShowBookmarks || AllowBookmarks)
            {

                ShowBookmarks = false;
                AllowBookmarks = false;
            }
            else
            {
                ShowBookmarks = true;
                AllowBookmarks = true;
            }
        }

        private void toolStripButton11_Click(object sender, EventArgs e)
        {
            if (LocalFileName == null || LocalFileName.Equals(string.Empty))
            {
                System.Windows.Forms.MessageBox.Show("没有打开的文件，无法获取文本信息");
                return;
            }
            if (CheckIsPlacing("您正在选择位置，暂时无法执行此操作"))
            {
                return;
            }
            int currentPage = Renderer.Page;
            // The text of the current page only.
            string text = Document.GetPdfText(currentPage);
            string title = string.Format("Page {0} contains {1} character(s):", currentPage + 1, text.Length);

            // Text longer than 128 characters keeps its first and last 125 characters around a
            // marker. A 300-character page shows 125 + marker + 125, while 126 to 128 characters
            // are shown whole.
            if (text.Length > 128)
            {
                text = text.Substring(0, 125) + "...\n\n\n\n..." + text.Substring(text.Length - 125, 125);
            }

            MessageBox.Show(this, text, title, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void toolStripButton12_Click(object sender, EventArgs e)
        {
            if (_searchForm == null)
            {
                _searchForm = new SearchForm(Renderer);
                _searchForm.Disposed += (s, ea) => _searchForm = null;

                _searchForm.Show(this);
            }

            _searchForm.Focus();
        }

        /// <summary>
        /// The designer wires the search button to this handler.
        /// </summary>
        private void toolStripButton12_Click_1(object sender, EventArgs e)
        {
            SearchContent();
        }
        /// <summary>
        /// 搜索文档关键词
        /// </summary>
        public string SearchContent()
        {
            // Returns "1" once the window is shown or focused, and null when blocked by a missing
            // file or by placement mode.
            if (LocalFileName == null || LocalFileName.Equals(string.Empty))
            {
                System.Windows.Forms.MessageBox.Show("没有打开的文件，无法搜索关键字");
                return null;
            }
            if (CheckIsPlacing("您正在选择位置，暂时无法执行此操作"))
            {
                return null;
            }
            if (_searchForm == null)
            {
                _searchForm = new SearchForm(Renderer);
                _searchForm.Disposed += (s, ea) => _searchForm = null;

                _searchForm.Show(this);
            }

            _searchForm.Focus();
            return "1";
        }
        /// <summary>
        /// Keeps the page box showing the one-based page whenever the renderer's display area
        /// changes.
        /// </summary>
        private void pdfRenderer1_DisplayRectangleChanged(object sender, EventArgs e)
        {
            try
            {
                toolStripTextBox1.Text = (Renderer.Page + 1).ToString();
            }
            catch (Exception ex)
            {
                Commons.Global.logger.Error(ex);
            }
        }

        /// <summary>
        /// Verifies every seal in the file in turn and stops at the first failure.
        /// </summary>
        private void toolStripButton13_Click(object sender, EventArgs e)
        {

            if (LocalFileName == null || LocalFileName.Equals(string.Empty))
            {
                System.Windows.Forms.MessageBox.Show("没有打开的文件，无法验证签章");
                return;
            }
            AdobeSeal ad = new AdobeSeal();
            List<string> names = ad.GetAllSealNames(LocalFileName);
            if (names.Count <= 0)
            {
                System.Windows.Forms.MessageBox.Show("该文档中没有签章或者签字");
                return;
            }
            foreach (string name in names)
            {
                try
                {
                    // "-1" means invalid; "-2" and "-3" are reported as no seal; any other result
                    // lets the loop go on, and only when every seal passes is the document
                    // reported valid.
                    string res = ad.SM2RSASealDetailsAndVerify(LocalFileName, name);
                    if (res.Equals("-1"))
                    {
                        System.Windows.Forms.MessageBox.Show("该文档验证无效");
                        return;
                    }
                    else if (res.Equals("-2"))
                    {
                        System.Windows.Forms.MessageBox.Show("该文档中没有签章或者签字");
                        return;
                    }
                    else if (res.Equals("-3"))
                    {
                        logger.Error("-3");
                        System.Windows.Forms.MessageBox.Show("该文档中没有签章或者签字");
                        return;
                    }

                }
                catch (Exception ex)
                {
                    logger.Error("验证:" + ex.ToString());
                    System.Windows.Forms.MessageBox.Show("该文档验证无效");
                    return;
                }
            }

            System.Windows.Forms.MessageBox.Show("文档验证有效");
        }

        /// <summary>
        /// Each hover pair swaps BackgroundImage into Image on enter and clears Image on leave, so
        /// the button draws its icon a second time only while hovered.
        /// </summary>
        private void toolStripButton2_MouseEnter(object sender, EventArgs e)
        {
            this.open.Image = this.open.BackgroundImage;
        }

        private void toolStripButton2_MouseLeave(object sender, EventArgs e)
        {
            this.open.Image = null;
        }

        private void _saveButton_MouseEnter(object sender, EventArgs e)
        {
            this._saveButton.Image = this._saveButton.BackgroundImage;
        }

        private void _saveButton_MouseLeave(object sender, EventArgs e)
        {
            this._saveButton.Image = null;
        }

        private void _printButton_MouseEnter(object sender, EventArgs e)
        {
            this._printButton.Image = this._printButton.BackgroundImage;
        }

        private void _printButton_MouseLeave(object sender, EventArgs e)
        {
            this._printButton.Image = null;
        }

        private void toolStripButton8_MouseEnter(object sender, EventArgs e)
        {
            this.toolStripButton8.Image = this.toolStripButton8.BackgroundImage;
        }

        private void toolStripButton8_MouseLeave(object sender, EventArgs e)
        {
            this.toolStripButton8.Image = null;
        }

        private void toolStripButton9_MouseEnter(object sender, EventArgs e)
        {
            this.toolStripButton9.Image = this.toolStripButton9.BackgroundImage;
        }

        private void toolStripButton9_MouseLeave(object sender, EventArgs e)
        {
            this.toolStripButton9.Image = null;
        }

        private void _zoomInButton_MouseEnter(object sender, EventArgs e)
        {
            this._zoomInButton.Image = this._zoomInButton.BackgroundImage;
        }

        private void _zoomInButton_MouseLeave(object sender, EventArgs e)
        {
            this._zoomInButton.Image = null;
        }

        private void _zoomOutButton_MouseEnter(object sender, EventArgs e)
        {
            this._zoomOutButton.Image = this._zoomOutButton.BackgroundImage;
        }

        private void _zoomOutButton_MouseLeave(object sender, EventArgs e)
        {
            this._zoomOutButton.Image = null;
        }

        private void toolStripButton3_MouseEnter(object sender, EventArgs e)
        {
            this.toolStripButton3.Image = this.toolStripButton3.BackgroundImage;
        }

        private void toolStripButton3_MouseLeave(object sender, EventArgs e)
        {
            this.toolStripButton3.Image = null;
        }

        private void toolStripButton4_MouseEnter(object sender, EventArgs e)
        {
            this.toolStripButton4.Image = this.toolStripButton4.BackgroundImage;
        }

        private void toolStripButton4_MouseLeave(object sender, EventArgs e)
        {
            this.toolStripButton4.Image = null;
        }

        private void toolStripButton5_MouseEnter(object sender, EventArgs e)
        {
            this.toolStripButton5.Image = this.toolStripButton5.BackgroundImage;
        }

        private void toolStripButton5_MouseLeave(object sender, EventArgs e)
        {
            this.toolStripButton5.Image = null;
        }

        private void toolStripButton6_MouseEnter(object sender, EventArgs e)
        {
            this.toolStripButton6.Image = this.toolStripButton6.BackgroundImage;
        }

        private void toolStripButton6_MouseLeave(object sender, EventArgs e)
        {
            this.toolStripButton6.Image = null;
        }

        private void toolStripButton7_MouseEnter(object sender, EventArgs e)
        {
            this.toolStripButton7.Image = this.toolStripButton7.BackgroundImage;
        }

        private void toolStripButton7_MouseLeave(object sender, EventArgs e)
        {
            this.toolStripButton7.Image = null;
        }

        private void toolStripButton10_MouseEnter(object sender, EventArgs e)
        {
            this.toolStripButton10.Image = this.toolStripButton10.BackgroundImage;
        }

        private void toolStripButton10_MouseLeave(object sender, EventArgs e)
        {
            this.toolStripButton10.Image = null;
        }


        private void toolStripButton11_MouseEnter(object sender, EventArgs e)
        {
            this.toolStripButton11.Image = this.toolStripButton11.BackgroundImage;
        }

        private void toolStripButton11_MouseLeave(object sender, EventArgs e)
        {
            this.toolStripButton11.Image = null;
        }

        private void toolStripButton12_MouseEnter(object sender, EventArgs e)
        {
            this.toolStripButton12.Image = this.toolStripButton12.BackgroundImage;
        }

        private void toolStripButton12_MouseLeave(object sender, EventArgs e)
        {
            this.toolStripButton12.Image = null;
        }

        private void toolStripButton1_MouseEnter(object sender, EventArgs e)
        {
            this.toolStripBtnSign.Image = this.toolStripBtnSign.BackgroundImage;
        }

        private void toolStripButton1_MouseLeave(object sender, EventArgs e)
        {
            this.toolStripBtnSign.Image = null;
        }

        /// <summary>
        /// The context menu items check only for an open file, not for placement mode as the
        /// toolbar buttons do.
        /// </summary>
        private void 上一页ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (LocalFileName == null || LocalFileName.Equals(string.Empty))
            {
                System.Windows.Forms.MessageBox.Show("没有打开的文件，无法跳转上一页");
                return;
            }
            Renderer.Page--;
        }

        private void 下一页ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (LocalFileName == null || LocalFileName.Equals(string.Empty))
            {
                System.Windows.Forms.MessageBox.Show("没有打开的文件，无法跳转下一页");
                return;
            }
            Renderer.Page++;
        }

        private void 放大ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (LocalFileName == null || LocalFileName.Equals(string.Empty))
            {
                System.Windows.Forms.MessageBox.Show("没有打开的文件，无法放大");
                return;
            }
            pdfRenderer1.ZoomIn();
        }

        private void 缩小ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (LocalFileName == null || LocalFileName.Equals(string.Empty))
            {
                System.Windows.Forms.MessageBox.Show("没有打开的文件，无法缩小");
                return;
            }
            pdfRenderer1.ZoomOut();
        }

        /// <summary>
        /// Reports steps 1 to work, one per loop pass, and checks for cancellation before each. It
        /// then sleeps 2 seconds, so completion fires about 2 seconds after the bar reaches 10.
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            int work = (int)e.Argument;
            //定义一个计数工作单位
            int worklength = 1;
            for (int i = 1; i <= work; i += worklength)
            {
                //判断是否手动停止了异步操作
                if (bw.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                //报告当前进度信息
                bw.ReportProgress(i);
            }
            Thread.Sleep(2000);
        }

        /// <summary>
        /// ReportProgress delivers the step number here; the bar's Maximum is 10, matching the 10
        /// passed by SelectFile.
        /// </summary>
        private void bw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            toolStripProgressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Hides the progress bar. While bwType is empty, it then shows the placement hint and the
        /// placement helper window.
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            InitToolStripProgressBar(false);


            if (string.IsNullOrEmpty(bwType))
            {
                SetToolStripStatusMsg("文件加载成功，请点击右侧“选位置”按钮，先指定要签署的位置，然后点击右侧“确认签署”按钮，完成签章......");
                ShowPlaceForm();
            }
        }

        /// <summary>
        /// Selects the completion behaviour of bw_RunWorkerCompleted; an empty value means a plain
        /// file open.
        /// </summary>
        string bwType = string.Empty;

        #region 签署
        /// <summary>
        /// 选位置
        /// </summary>
        private void toolStripBtnPlace_Click(object sender, EventArgs e)
        {
            // IsSelect stops OneClickDown from signing on mouse up, so markers from this button
            // wait for an explicit sign command.
            IsSelect = true;
            DoSealPlacehoder();
        }

        /// <summary>
        /// Default 11 selects the seal; the Sin button passes 12. The steps run in order: check for
        /// a file, skip if already placing, fetch the seal images, then let the user choose.
        /// </summary>
        private void DoSealPlacehoder(int sealID = 11)
        {
            if (!CheckFileIsOpen("没有打开的文件，无法选择位置"))
            {
                return;
            }
            // A second press while placing does nothing, so the seal is not chosen twice.
            if (isPlace)
            {
                return;
            }
            SetToolStripStatusMsg("正在获取电子印章...");
            InitForm();
            if (!GetESealPics())
            {
                return;
            }
            SetToolStripStatusMsg("请选择一个电子印章...");
            // Placement mode starts only when a seal was chosen; otherwise isPlace stays false.
            if (SelectSealPic(sealID))
            {
                isPlace = true;
            }
            else
            {
                isPlace = false;
            }
        }

        /// <summary>
        /// In the Once flow there is no helper window. Its two delegates call the place and sign
        /// handlers.
        /// </summary>
        private void ShowPlaceForm()
        {
            if (EmSignFlow == Enums.SignFlow.Once)
            {
                return;
            }

            PlaceForm form = new PlaceForm();
            form.Slave2MainDelegateEnd += new Slave2MainDelegate(toolStripBtnPlace_Click);
            form.Slave2MainDelegateSign += new Slave2MainDelegate(toolStripBtnSign_Click);
            form.StartPosition = FormStartPosition.Manual;
            // With a Manual start position the location is in screen coordinates; a 1000 x 800
            // control puts the window at (800, 560).
            form.Location = new Point((int)(this.Width * 0.8), (int)(this.Height * 0.7));//整数和小数的乘积还是小数
            form.Show(this.FindForm());
        }
        /// <summary>
        /// One entry per placed marker. Its id equals the marker PictureBox's Name (a new GUID),
        /// which is how removal finds the entry. ResetForm empties the list.
        /// </summary>
        private List<PDFPicEntity> picPlaces = new List<PDFPicEntity>();
        /// <summary>
        /// Static, so the lock is shared by every viewer instance.
        /// </summary>
        private static object objloc = new object();
        /// <summary>
        /// Places one seal marker centred on the click and records its PDF position.
        /// </summary>
        private void _AddPlacePicture(Point location, int s)
        {
            // Debounce: the cached "PostionTime" value is read as milliseconds (Ticks / 10000). A
            // click within 1000 ms of it is ignored, and a value that cannot be converted is
            // skipped.
            object time = CacheUtil.Get("PostionTime");
            if (time != null)
            {
                try
                {
                    long bftimt = Convert.ToInt64(time);
                    if ((DateTime.Now.Ticks / 10000) - bftimt <= 1000)
                    {
                        return;
                    }
                }
                catch
                {

                }
            }
            // No markers are added while signing runs or when placement mode is off.
            if (isSignBtnClick)
            {
                return;
            }
            if (!isPlace)
                return;

            // Placing a moved marker ends placement mode, so the move menu repositions just one
            // marker.
            if (isMove)  //修改大小
            {
                this.Cursor = Cursors.Hand;
                isPlace = false;
                isMove = false;
            }
            try
            {
                // This GUID links the PictureBox name to its picPlaces entry.
                string guid = Guid.NewGuid().ToString();
                //处理定位
                PdfPoint pointPage = _CalPlacePos(location, guid);
                // Same scale formula as the cursor: SealPer times the renderer height over the
                // height of page 0.
                float sizes = 1;
                try
                {
                    sizes = SealForm.SealPer;
                    float height = pdfRenderer1.Height;
                    float orginHeight = Document.PageSizes[0].Height;
                    sizes *= height / orginHeight;
                }
                catch { }
                // _CalPlacePos returns an invalid point for clicks off the page, and no marker is
                // drawn then.
                if (pointPage.IsValid)
                {
                    PictureBox picturebox = new PictureBox();
                    Bitmap bmp = ScaleToSize(CFn.Base64StringToImg(PDFEntity.picBase64), sizes);
                    picturebox.Name = guid;
                    picturebox.Image = bmp;
                    picturebox.BackColor = Color.Transparent;
                    picturebox.Size = bmp.Size;
                    picturebox.SizeMode = PictureBoxSizeMode.StretchImage;
                    // The marker is centred on the click. For example, a click at (300, 400) with
                    // a 140 x 140 image puts its corner at (230, 330).
                    picturebox.Location = new Point(location.X - bmp.Size.Width / 2, location.Y - bmp.Size.Height / 2);
                    picturebox.MouseDown += PlacePic_MouseDown;
                    // Markers are child controls of the renderer, so _RemoveAllPlacePicture clears
                    // them through pdfRenderer1.Controls.
                    pdfRenderer1.Controls.Add(picturebox);
                    // Static, so it is shared across viewers; it records that markers exist that
                    // have not yet been signed.
                    isPlaceNotSign = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error("GDI:" + ex);
            }
            finally
            {
                GC.Collect();
            }
        }
        /// <summary>
        /// Removes the marker that opened the marker menu, together with its position entry.
        /// </summary>
        private void _RemovePlacePicture(object sender)
        {
            // The marker comes from the menu's Tag, set by PlacePic_MouseDown.
            Control pb1 = (Control)this.contextMenuStripPic.Tag;
            pdfRenderer1.Controls.Remove(pb1);
            pb1.Dispose();
            // The entry is found by matching its id against the control's Name, the GUID given
            // when the marker was created.
            picPlaces.RemoveAt(picPlaces.FindIndex(item => item.id.Equals(pb1.Name)));
            isPlace = false;
            // isPlaceNotSign is cleared only when no markers remain.
            if (picPlaces.Count == 0)
            {
                isPlaceNotSign = false;
            }
        }
        /// <summary>
        /// Clears every child control of the renderer, markers included; picPlaces is left to
        /// ResetForm.
        /// </summary>
        private void _RemoveAllPlacePicture()
        {
            pdfRenderer1.Controls.Clear();
        }
        /// <summary>
        /// Starts at 90 and is overwritten with the width of the last image scaled by ScaleToSize.
        /// </summary>
        private int placeSize = 90;
        /// <summary>
        /// Converts a screen point into page coordinates and records it in picPlaces.
        /// </summary>
        private PdfPoint _CalPlacePos(Point location, string id, bool bMove = false)
        {
            PdfPoint pdfPoint = new PdfPoint();
            try
            {
                pdfPoint = Renderer.PointToPdf(location);
                // An invalid point is returned before anything is recorded; the caller checks
                // IsValid.
                if (!pdfPoint.IsValid)
                {
                    return pdfPoint;
                }
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
            }
            // Stored one-based, because DoSealSign passes page numbers straight to AdobeSeal.
            int pageNum = pdfPoint.Page + 1;
            this.currentPageNubmer = pageNum;//签名当前页
            float x1 = pdfPoint.Location.X;
            float y1 = pdfPoint.Location.Y;
            //获取PDF高度
            float ph = 0;
            float pw = 0;
            try
            {
                IList<SizeF> sizes = Document.PageSizes;
                ph = sizes[Renderer.Page].Height;
                pw = sizes[Renderer.Page].Width;
            }
            catch (Exception e)
            {
                logger.Error(e.ToString());
                if (e.ToString().Contains("未将对象引用"))
                {
                    MessageBox.Show("没有打开的文档");
                    return pdfPoint;
                }
            }
            // In move mode the existing entry with this id is updated, with Y stored as the page
            // height minus Y. Otherwise a new entry gets the converted X and Y unchanged.
            if (isMove)
            {
                PDFPicEntity pEntity = picPlaces.Find(p => p.id == id);
                if (pEntity != null)
                {
                    pEntity.X = x1;
                    pEntity.Y = ph - y1;
                    pEntity.page = pageNum;
                }
            }
            else
            {
                logger.Error("增加数组");
                picPlaces.Add(new PDFPicEntity() { id = id, page = pageNum, X = x1, Y = y1 });
            }
            return pdfPoint;
        }
        private void PlacePic_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                // The menu's Tag keeps this picture for the move and delete handlers (Mono clears
                // SourceControl when the menu closes, before the item's Click).
                contextMenuStripPic.Tag = sender;
                // The menu opens at the click point relative to the marker itself.
                contextMenuStripPic.Show((Control)sender, e.X, e.Y);
            }
        }

        private void PlacePic_MouseMove(object sender, MouseEventArgs e)
        {

        }
        private void PlacePic_MouseUp(object sender, MouseEventArgs e)
        {
            isMove = false;
            this.Cursor = Cursors.Hand;
        }
        /// <summary>
        /// Moving removes the marker and its entry, then re-enters placement, so the next left
        /// click places it afresh.
        /// </summary>
        private void toolStripMenuMove_Click(object sender, EventArgs e)
        {
            _RemovePlacePicture(sender);
            isPlace = true;
            isMove = true;
        }
        private void toolStripMenuIPicDel_Click(object sender, EventArgs e)
        {
            _RemovePlacePicture(sender);
        }

        /// <summary>
        /// Re-enters placement mode so another marker can be added, keeping the ones already
        /// placed.
        /// </summary>
        private void toolStripMenuNext_Click(object sender, EventArgs e)
        {
            isPlace = true;
        }

        /// <summary>
        /// Copies one marker's position onto every other page.
        /// </summary>
        private void toolStripMenuAddEveryPage_Click(object sender, EventArgs e)
        {
            Point location = contextMenuStripPic.SourceControl.Location;
            // The marker's centre is its top-left plus half of placeSize, the last scaled width.
            Point point = new Point(location.X + placeSize / 2, location.Y + placeSize / 2);
            PdfPoint pdfPoint1 = Renderer.PointToPdf(point);
            // Every page except the marker's own gets a marker; a 5-page document with the marker
            // on page 2 adds 4 more. Each addition passes through the guards of _AddPlacePicture.
            for (int i = 0; i < Document.PageSizes.Count; i++)
            {
                Console.WriteLine(Document.PageSizes[i].Height);
                if (pdfPoint1.Page != i)
                {
                    // The same page location is mapped on page i, then converted back to a screen
                    // point for _AddPlacePicture.
                    PdfPoint pdfPoint2 = new PdfPoint(i, pdfPoint1.Location);
                    Point p1 = Renderer.PointFromPdf(pdfPoint2);
                    _AddPlacePicture(p1, placeSize);
                }
            }
        }
        /// <summary>
        /// 开始签署
        /// </summary>
        private void toolStripBtnSign_Click(object sender, EventArgs e)
        {
            // Signs with seal 11; the Sin button uses 12.
            DoSeall();
        }
        private void toolStripBtnSin_Click(object sender, EventArgs e)
        {
            DoSeall(12);
        }

        /// <summary>
        /// Takes a one-based page as text. Text that is not a number throws from Convert.ToInt32
        /// before JumpPage's own catch can see it.
        /// </summary>
        public void SkipPage(string page)
        {
            JumpPage(Convert.ToInt32(page));
        }

        /// <summary>
        /// Key-driven wrappers that log any exception from DoSeall instead of passing it to the
        /// caller.
        /// </summary>
        public void DoSealByKey()
        {
            try
            {
                DoSeall();
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }
        public void DoSignByKey()
        {
            try
            {
                DoSeall(12);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
            }
        }

        /// <summary>
        /// The seal count is both returned and written into strB as text. With no file it returns 0
        /// and leaves strB unchanged.
        /// </summary>
        public int GetSealNum(ref string strB)
        {
            if (string.IsNullOrEmpty(LocalFileName))
            {
                MessageBox.Show("请选择文件");
                return 0;
            }

            AdobeSeal ad = new AdobeSeal();
            List<string> names = ad.GetAllSealNames(LocalFileName);
            int num = names.Count;
            strB = num.ToString();
            return num;
        }

        /// <summary>
        /// Returns the page count of the loaded Document and writes it into page; with no file it
        /// returns 0.
        /// </summary>
        public int TotalPage(ref int page)
        {
            if (string.IsNullOrEmpty(LocalFileName))
            {
                MessageBox.Show("请选择文件");
                return 0;
            }

            int num = Document.PageCount;

            page = num;
            return num;
        }

        /// <summary>
        /// Returns the current page as one-based, for example index 0 gives 1.
        /// </summary>
        public int CurrentPage(ref int page)
        {
            if (string.IsNullOrEmpty(LocalFileName))
            {
                MessageBox.Show("请选择文件");
                return 0;
            }

            int num = Renderer.Page + 1;

            page = num;
            return num;
        }

        /// <summary>
        /// Also runs from PDFViewer_ControlRemoved, whenever a child control is removed from this
        /// control.
        /// </summary>
        public int CloseFile()
        {
            if (picPlaces.Count > 0)
            {
                Thread thread = new Thread(OneClickDownWait);
                thread.Start();
            }
           
            try
            {
                // Bookmarks are cleared and the document disposed; Document keeps referring to the
                // disposed object.
                Document.Bookmarks.Clear();
                Document.Dispose();
                pdfRenderer1.Visible = false;
                return 200;
            }
            catch (Exception e)
            {
                logger.Error(e);
                // 200 means closed; 201 means an exception, for example when no document was ever
                // loaded.
                return 201;
            }
        }
        /// <summary>
        /// Entry point for signing. It returns -3 when no file is set and 200 once the steps below
        /// have run, whatever the user answered.
        /// </summary>
        public int DoSeall(int sealID = 11)
        {
            if (string.IsNullOrEmpty(LocalFileName))
            {
                MessageBox.Show("请选择文件");
                return -3;
            }
            if (!CheckFileIsOpen("没有打开的文件，无法签署"))
            {
                return -2;
            }
            // With markers placed, signing starts after confirmation. Without any, one-click mode
            // is armed and seal selection starts.
            if (picPlaces.Count > 0)
            {
                #region 单个签署位置
                // In OnlyShowPDF mode nothing is signed; after two confirmations GetSignPositions
                // exports the last marker's coordinates.
                if (OnlyShowPDF)//批签拖动星座，集中签一次，签完关闭
                {
                    if (MessageBox.Show(string.Format("您此次共选择了{0}个待签署位置，但是批签将按照最后一个签章的位置为准，请确认是否有误，签署成功后印章位置将不能再改变。是否继续?", picPlaces.Count), "签署确认", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        if (MessageBox.Show(string.Format("位置选择完成后PDF将自动关闭。是否继续?", picPlaces.Count), "确认", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            isPlace = false;
                            GetSignPositions();
                        }
                    }
                }
                else
                {
                    if (MessageBox.Show(string.Format("您此次共选择了{0}个待签署位置，请确认是否有误，签署成功后印章位置将不能再改变。是否继续?", picPlaces.Count), "签署确认", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        isPlace = false;
                        // isPlace is cleared first, so the mouse handlers stop adding markers
                        // during the run.
                        DoSealSign();
                    }
                }
                #endregion
            } 
            else
            {
                #region  单击签署              
                // Arms one-click mode, so the first marker placed after choosing the seal signs at
                // once through OneClickDown.
                isSignInOnceClick = true;
                DoSealPlacehoder(sealID);
                #endregion
            }
           
            return 200;
        }
        /// <summary>
        /// Parameterless overload; calls such as DoSeall() resolve here, and it passes seal 11.
        /// </summary>
        public int DoSeall()
        {
            int seal = 11;
            return DoSeall(seal);
        }
        /// <summary>
        /// Window created by ShowVisibe; DisposeVisibe disposes it at the end of a signing run.
        /// </summary>
        public NotVisible visible;
        internal void ShowVisibe()
        {
            visible = new NotVisible();
            visible.Show();
        }
        internal void DisposeVisibe()
        {
            if (visible != null)
            {
                try
                {
                    visible.Dispose();
                }
                catch (Exception ex)
                {
                    logger.Error(ex);
                }
            }
        }

        internal static bool Sealing = false;
        /// <summary>
        /// 签署实现方法
        /// </summary>
        private void DoSealSign()
        {
            #region 在线签署

            // The toolbar and the page stay disabled for the whole run. The outer finally re-enables
            // them, also after the early returns inside the try.
            _toolStrip.Enabled = false;
            // Reset before any guard, so a run that ends early reports failure through
            // catchSealEvent.
            sealSuccess = false;
            pdfRenderer1.Enabled = false;
            try
            {
                // Re-entry guard: a second call during a run returns at once. ResetForm clears the
                // flag after a run that gets that far.
                if (isSignBtnClick)
                {
                    return;
                }
                isSignBtnClick = true;
                SetToolStripStatusMsg("文件签署中......");
                AdobeSeal adbSeal = new AdobeSeal();
                adbSeal.bTransportPic = false;
                //判断sm2还是rsa
                bool SM2 = false;
                // A CertAlg equal to this OID takes the SM2 path with SM3 hashing and skips
                // GetSignerCert; any other value needs a signer certificate first.
                if (PDFEntity.CertAlg != null && PDFEntity.CertAlg.Equals("1.2.156.10197.1.501"))
                {
                    SM2 = true;
                }
                else
                {
                    if (!GetSignerCert())
                    {
                        MessageBox.Show("没有获取到证书");
                        return;
                    }
                }
                // The document is released before AdobeSeal works on the file at LocalFileName,
                // and the view is rebuilt from that path afterwards.
                Document.Dispose();
                this.Cursor = Cursors.Default;
                try
                {
                    try
                    {
                        string jres = string.Empty;
                        if (SM2)
                        {
                            adbSeal.sigHashAlg = "SM3";
                            adbSeal.sigCertAlg = PDFEntity.CertAlg;
                        }

                        // Every-page signing uses only the first marker's X and Y, plus SealPer.
                        if (isSignInEveryPage)
                        {
                            PDFPicEntity p = picPlaces[0];
                            jres = adbSeal.DoPdfStdSealByKeyAllPageBase64(LocalFileName, PDFEntity.picBase64, PDFEntity.UKeyPin, PDFEntity.cert, string.Empty, string.Empty,
                               p.X, p.Y, SealForm.SealPer);

                        }
                        else
                        {
                            // Each entry is {page, X, Y}. Markers on page 1 at (100, 200) and on
                            // page 3 at (50, 60) give [[1, 100, 200], [3, 50, 60]].
                            ArrayList xys = new ArrayList();
                            foreach (PDFPicEntity p in picPlaces)
                            {
                                xys.Add(new float[] { p.page, p.X, p.Y });
                            }
                            if (xys.Count > 0)
                                jres = adbSeal.DoPdfStdSealByKeyAnyWhere(LocalFileName, PDFEntity.UKeyPin, PDFEntity.cert, PDFEntity.picBase64, xys, SealForm.SealPer);
                        }

                        // The reply is JSON; Code "0" means success. Any other code shows the
                        // message, drops every marker, resets state and reloads at the current
                        // page.
                        ZalneLio.Return r = UTCFn.DeserializeJson<ZalneLio.Return>(jres);
                        if (r.Code != "0")
                        {
                            string Message = r.Message.ToString();
                            SetToolStripStatusMsg(CFn.ConvertToVernacular(Message));
                            _RemoveAllPlacePicture();
                            ResetForm();
                            this.currentPageNubmer = Renderer.Page;
                            using (FileStream stream = File.OpenRead(LocalFileName))
                            {
                                PdfDocument document1 = new PdfDocument(stream, null);
                                Document = document1.Load(LocalFileName);
                            }
                            // Page is restored from the index saved before the reload.
                            Renderer.Page = this.currentPageNubmer;
                            return ;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A throw or an unreadable reply is a failure too, handled as above.
                        logger.Error(ex);
                        SetToolStripStatusMsg(CFn.ConvertToVernacular(ex.Message));
                        _RemoveAllPlacePicture();
                        ResetForm();
                        this.currentPageNubmer = Renderer.Page;
                        using (FileStream stream = File.OpenRead(LocalFileName))
                        {
                            PdfDocument document1 = new PdfDocument(stream, null);
                            Document = document1.Load(LocalFileName);
                        }
                        Renderer.Page = this.currentPageNubmer;
                        return;
                    }
                }
                finally
                {
                    pdfRenderer1.Enabled = true;
                    IsSelect = false;
                }
                // Success path: markers and state are cleared, the signed file is reopened from
                // disk, and the view returns to the recorded page.
                SetToolStripStatusMsg("文件签署成功，正在重新加载......");
                _RemoveAllPlacePicture();
                ResetForm();
                using (FileStream stream = File.OpenRead(LocalFileName))
                {
                    PdfDocument document1 = new PdfDocument(stream, null);
                    Document = document1.Load(LocalFileName);
                }
                try
                {
                    JumpPage(this.currentPageNubmer);
                }
                catch
                { }
                SetToolStripStatusMsg("文件签署成功");
                // Set before OnAddSeal is raised, so its handler, which calls catchSealEvent,
                // reads "True".
                sealSuccess = true;
                try
                {
                    OnAddSeal.Invoke();
                } catch (Exception ex)
                {
                    logger.Error(ex);
                }

            }
            catch (Exception ex1)
            {
                logger.Error(ex1);
            }
            finally
            {
                DisposeVisibe();
                _toolStrip.Enabled = true;
                pdfRenderer1.Enabled = true;
                if (picPlaces.Count > 0 && System.Threading.Monitor.IsEntered(objloc))
                {
                    System.Threading.Monitor.Exit(objloc);
                } 
                try
                {
                    // Resetting cusr and disposing bmp makes the next run build a cursor at the
                    // zoom in effect then. DestroyIcon runs on the current cursor's handle, and
                    // any error is ignored.
                    cusr = 0;
                    if (bmp != null)
                    {
                        bmp.Dispose();
                        bmp = null;
                    }
                    DestroyIcon(this.Cursor.Handle);
                }
                catch { }
            }

            #endregion
        }

        /// <summary>
        /// Two floats, X and Y, of the last marker; GetSignPositions fills them and UDPResult
        /// passes them to Alarm.
        /// </summary>
        public float[] folatBatch = new float[2];   //声明批量签名公共数组
        public void UDPResult()
        {
            Alarm(folatBatch);
        }
        /// <summary>
        /// Used in OnlyShowPDF mode: nothing is signed. The last marker's X and Y go to folatBatch,
        /// the view is reset and reloaded, and OnAddSeal fires.
        /// </summary>
        private void GetSignPositions()
        {
            folatBatch = new float[2];
            #region 在线签署
            try
            {
                if (isSignBtnClick)
                {
                    return;
                }
                isSignBtnClick = true;
                SetToolStripStatusMsg("正在计算坐标......");
                pdfRenderer1.Enabled = false;
                Document.Dispose();
                this.Cursor = Cursors.Default;
                try
                {
                    try
                    {
                        // The last placed marker wins; with an empty list the index throws and the
                        // error is only logged.
                        PDFPicEntity p = picPlaces[picPlaces.Count - 1];

                        float[] ff = new float[] { p.X, p.Y };
                        folatBatch = ff;
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                    }
                }
                finally
                {
                    pdfRenderer1.Enabled = true;
                }
                // From here on the steps match DoSealSign's success path, apart from the signing
                // itself.
                SetToolStripStatusMsg("文件签署成功，正在重新加载......");
                _RemoveAllPlacePicture();
                ResetForm();
                this.currentPageNubmer = Renderer.Page;
                using (FileStream stream = File.OpenRead(LocalFileName))
                {
                    PdfDocument document1 = new PdfDocument(stream, null);
                    Document = document1.Load(LocalFileName);
                }
                Renderer.Page = this.currentPageNubmer;

                SetToolStripStatusMsg("文件签署成功");
                sealSuccess = true;
                OnAddSeal.Invoke();
            }
            catch (Exception ex1)
            {
                logger.Error(ex1);
            }
            finally
            {
                DisposeVisibe();
            }

            #endregion
        }
        /// <summary>
        /// With markers already placed, signing starts at once. Otherwise seal selection starts and
        /// the first marker triggers signing on mouse up.
        /// </summary>
        private void toolStripBtnSignPerPage_Click(object sender, EventArgs e)
        {
            isSignInEveryPage = true;
            if (picPlaces.Count > 0)
            {
                DoSealSignEveryPage();
            }
            else
            {
                DoSealPlacehoder();
            }
        }
        private void DoSealSignEveryPage()
        {
            if (!CheckFileIsOpen("没有打开的文件，无法签署"))
            {
                return;
            }
            // Placement ends before the confirmation, so later clicks add no markers even when the
            // user cancels.
            isPlace = false;
            this.Cursor = Cursors.Default;
            // On Cancel the markers stay and isSignInEveryPage stays set.
            if (MessageBox.Show("将在文档每页的同一个位置盖章并签署，确定签署吗？", "提示", MessageBoxButtons.OKCancel) == DialogResult.OK)
            {
                DoSealSign();
            }
        }
        #endregion
        #region 验签删签
        /// <summary>
        /// 验证
        /// </summary>
        private void toolStripBtnValid_Click(object sender, EventArgs e)
        {
            // Lists the seal names first and says there is none when the list is empty. Otherwise
            // PDFSeal verifies the file and SigsForm shows the result.
            if (!CheckFileIsOpen("没有打开的文件，无法验证签章"))
            {
                return;
            } 
            AdobeSeal ad = new AdobeSeal();
            List<string> names = ad.GetAllSealNames(LocalFileName);
            if (names.Count <= 0)
            {
                System.Windows.Forms.MessageBox.Show("该文档中没有签章或者签字");
                return;
            }
            else
            {
                PDFSeal pdf = new PDFSeal();
                var resValid = pdf.VerifyESeal(LocalFileName);

                SigsForm form = new SigsForm(resValid);
                form.ShowDialog();
            }
        }

        /// <summary>
        /// Verifies the seal found under the last right click.
        /// </summary>
        private void ToolStripMenuValidSign_Click(object sender, EventArgs e)
        {
            VerifySeal();
        }

        /// <summary>
        /// Deletes only after an OK confirmation; DeleteSign makes its own checks.
        /// </summary>
        private void ToolStripMenuDelSelectedSign_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("电子签章删除后无法恢复，您确定要继续删除此处的电子签章吗？", "提示", MessageBoxButtons.OKCancel) == DialogResult.OK)
            {
                DeleteSign();
            }
        }

        /// <summary>
        /// Result codes: "-1" invalid, "-2" or "-3" cannot be verified, "0" valid; any other string
        /// is treated as details and shown in VerifyForm. The method returns 1 on every path.
        /// </summary>
        int VerifySeal()
        {
            if (LocalFileName == null || LocalFileName.Equals(string.Empty))
            {
                System.Windows.Forms.MessageBox.Show("没有打开的文件，无法验证签章");
                return 1;
            }

            try
            {
                // Needs a seal name from a prior right click on a seal.
                if (sealnameCurrent != null && !sealnameCurrent.Equals(string.Empty))
                {
                    try
                    {
                        PDFSeal sealPDF = new PDFSeal();
                        string res = sealPDF.VerifyESeal(LocalFileName, sealnameCurrent, true);
                        if (res.Equals("-1"))
                        {
                            System.Windows.Forms.MessageBox.Show("该文档验证无效");
                        }
                        else if (res.Equals("-2") || res.Equals("-3"))
                        {
                            System.Windows.Forms.MessageBox.Show("当前电子签章无法验证");
                        }
                        else if (res.Equals("0"))
                        {
                            System.Windows.Forms.MessageBox.Show("当前电子签章验证有效");
                        }
                        else
                        {
                            using (VerifyForm form = new VerifyForm(sealnameCurrent, res))
                            {
                                form.ShowDialog();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.Error("验证:" + ex.ToString());
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("此处无印章");
                }
                return 1;
            }
            catch (Exception ex)
            {
                logger.Error(ex.ToString());
            }
            finally
            {
                // Cleared whatever the outcome, so the next verify needs a new right click.
                sealnameCurrent = string.Empty;
            }
            return 1;
        }

        /// <summary>
        /// Deletes the seal under the last right click, but only when it is the newest one and the
        /// current certificate's CN matches it. The outcome is reported through deleteSealSuccess
        /// and OnDelSeal.
        /// </summary>
        bool DeleteSign()
        {
            deleteSealSuccess = false;
            if (!CheckFileIsOpen("没有打开的文件，无法删除印章"))
            {
                return false;
            }
            privedor.Service serv = new privedor.Service();
            AdobeSeal adSeal = new AdobeSeal();
            try
            {
                if (sealnameCurrent != null && !sealnameCurrent.Equals(string.Empty))
                {
                    // Returns the seal's details, which are searched below for the signer's CN.
                    string Znum = adSeal.getSealDetailsByName(LocalFileName, sealnameCurrent);
                    if (Znum.Equals("") || Znum == null)
                    {
                        System.Windows.Forms.MessageBox.Show("此处无签章");
                        return false;
                    }
                    else
                    {
                        // Seals can be deleted only newest first, as recorded by the right-click
                        // hit test.
                        if (!isDelSeal)
                        {
                            System.Windows.Forms.MessageBox.Show("不是最新的签章，请按照时间顺序删除");
                            return false;
                        }

                        // A cached certificate is accepted as is; otherwise one is loaded from the
                        // server or through PKCS.
                        if (!CheckSignerCert())
                        {
                            System.Windows.Forms.MessageBox.Show("读取钥匙证书失败");
                            return false;
                        }

                        //判断位置关系
                        string[] signer = PDFEntity.cert.SubjectName.Name.Split(',');
                        // The subject is split on commas, and the first part that contains "CN"
                        // decides the match. For example, for "CN=Test Signer, O=Dept", the seal
                        // details must contain "CN=Test Signer".
                        bool isMatch = false;
                        for (int i = 0; i < signer.Length; i++)
                        {
                            var tmpHave = Znum.Trim();
                            var tmpNeed = signer[i].Trim();
                            if (tmpNeed.Contains("CN"))
                            {
                                if (tmpHave.Contains(tmpNeed))
                                {
                                    isMatch = true;
                                    break;
                                }
                                else
                                {
                                    isMatch = false;
                                    break;
                                }
                            }
                        }
                        if (isMatch)
                        {
                            // The document is released before the file is changed.
                            Document.Dispose();
                            try
                            {
                                // Both the seal details and the signature field must be removed,
                                // and each call reports success as "200".
                                if (adSeal.RemoveSealDetails(LocalFileName, sealnameCurrent).Equals("200"))
                                {
                                    try
                                    {
                                        if (adSeal.RemoveSealFild(LocalFileName, sealnameCurrent).Equals("200"))
                                        {
                                            deleteSealSuccess = true;
                                            OnDelSeal.Invoke();
                                        }
                                        else
                                        {
                                            deleteSealSuccess = false;
                                        }
                                    }
                                    catch { };
                                    deleteSealSuccess = true;
                                    OnDelSeal.Invoke();
                                }
                            }
                            catch (Exception ex)
                            {
                                logger.Error(ex.ToString());
                                deleteSealSuccess = false;
                            }


                            // The one-based page is saved, so the reloaded file opens at the same
                            // page.
                            int currentPage = Renderer.Page + 1;
                            using (FileStream stream = File.OpenRead(LocalFileName))
                            {
                                PdfDocument document1 = new PdfDocument(stream, null);

                                Document = document1.Load(LocalFileName);
                            }


                            Renderer.Page = currentPage - 1;
                        }
                        else
                        {
                            System.Windows.Forms.MessageBox.Show("证书信息不匹配，请确认插入的钥匙或者选择的证书是否正确");
                            return false;
                        }
                    }
                }
                else
                {
                    System.Windows.Forms.MessageBox.Show("此处无印章");
                    return false;
                }
            }
            catch (Exception ex)
            {
                logger.Error("删除：" + ex.ToString());
                deleteSealSuccess = false;
                return false;
            }
            finally
            {
                // Clearing the name and PDFEntity means the next operation must right-click again
                // and obtain the certificate and seal afresh.
                sealnameCurrent = string.Empty;
                PDFEntity.clear();
            }
            return false;
        }
        #endregion 验签删签 

        #region ToolStrip
        /// <summary>
        /// Opens the settings dialog modally and disposes it afterwards.
        /// </summary>
        private void toolStripBtnSetting_Click(object sender, EventArgs e)
        {
            using (PDFView.Forms.SettingForm f = new PDFView.Forms.SettingForm())
            {
                f.ShowDialog();
            }
        }

        /// <summary>
        /// true shows the bar at 0 with an "opening" status; false only hides it.
        /// </summary>
        public void InitToolStripProgressBar(bool isShow)
        {
            if (isShow)
            {
                toolStripProgressBar.Value = 0;
                toolStripProgressBar.Visible = true;
                SetToolStripStatusMsg("正在打开文件......");
            }
            else
            {
                toolStripProgressBar.Visible = false;
            }
        }
        /// <summary>
        /// With no argument it clears the status text.
        /// </summary>
        private void SetToolStripStatusMsg(string msg = "")
        {
            toolStripStatusMsg.Text = msg;
        }
        #endregion

        #region 内部使用方法
        private void InitForm()
        {
        }
        /// <summary>
        /// Returns the viewer to a no-placement state after a signing run. PDFEntity.clear drops
        /// the seal image, so the next run obtains a seal again.
        /// </summary>
        private void ResetForm()
        {
            isPlace = false;
            _zoomInButton.Enabled = true;
            _zoomOutButton.Enabled = true;
            PDFEntity.clear();
            picPlaces.Clear();
            isSignBtnClick = false;
            // Both static flags are reset, and they are shared by every viewer.
            isPlaceNotSign = false;
            isSignInEveryPage = false;
        }
        /// <summary>
        /// 检查文档是否成功打开
        /// </summary>
        /// <param name="desc"></param>
        /// <returns></returns>
        private bool CheckFileIsOpen(string desc = "没有打开的文件，无法签署")
        {
            // Only the path is tested; a set path with a failed load still passes.
            if (string.IsNullOrEmpty(LocalFileName))
            {
                System.Windows.Forms.MessageBox.Show(desc);
                return false;
            }
            return true;
        }
        /// <summary>
        /// 是否在选位置的过程中
        /// </summary>
        /// <param name="desc"></param>
        /// <returns></returns>
        private bool CheckIsPlacing(string desc = "您正在选择位置，暂时无法执行此操作")
        {
            // Shows the message only while placing and returns the flag, so callers return when it
            // is true.
            if (isPlace)
            {
                System.Windows.Forms.MessageBox.Show(desc);
            }
            return isPlace;//true CheckIsPlacing，会直接返回，提示；false CheckIsPlacing 将被!CheckIsPlacing
        }
        /// <summary>
        /// Static mode in which signing is replaced by exporting positions, and seal selection uses
        /// an embedded image.
        /// </summary>
        public static bool OnlyShowPDF = false;//本地销章窗口，未检测到钥匙默认读取图片 

        public static bool isPlaceNotSign = false;
        /// <summary>
        /// Static re-entry flag of the signing run; while it is set, mouse presses and marker
        /// placement are ignored.
        /// </summary>
        public static bool isSignBtnClick = false;
        /// <summary>
        /// Static, so the place button's "manual sign" mode applies to every viewer until
        /// DoSealSign clears it.
        /// </summary>
        private static bool IsSelect = false;
        /// <summary>
        /// The certificate and seal source is resolved once and cached for the lifetime of the
        /// viewer.
        /// </summary>
        private void CheckCertSealSource()
        {
            if (CertSealSource == Enums.SignSrc.Default)
            {
                CertSealSource = CFn.CheckCertAndSealSource();
            }
        }

        /// <summary>
        /// Fetches the seal image and credentials from the configured source: the server, a key
        /// plus the server, or the local key.
        /// </summary>
        private bool GetESealPics()
        {
            // OnlyShowPDF needs no credentials, because SelectSealPic supplies the image.
            if (OnlyShowPDF)
            {
                return true;
            }
            CheckCertSealSource();
            if (CertSealSource == Enums.SignSrc.Server)
            {
                return GetCertAndSealFromServer(false);
            }
            else if (CertSealSource == Enums.SignSrc.KeyServer)
            {
                return GetSealFromServer();
            }
            else
            {
                return GetSealFromUKey();
            }
        }

        /// <summary>
        /// Static timestamp mode shared by every viewer: 1 and 2 choose the two formats, 0 means
        /// none.
        /// </summary>
        static int TimeStampLabel = 0;
        /// <summary>
        /// 从电子印章钥匙获取印章
        /// </summary>
        private bool GetSealFromUKey()
        {
            try
            {
                // An image obtained earlier is reused until PDFEntity.clear runs.
                if (!string.IsNullOrEmpty(PDFEntity.picBase64))
                {
                    //已经获取过图章
                    return true;
                }
                string keyID = CFn.GetUKeyId();
                // The key id is stored in the settings before the empty check, so an empty id is
                // stored too.
                PDFView.Properties.Settings.Default.KeyIDNew = keyID;
                if (string.IsNullOrEmpty(keyID))
                {
                    MessageBox.Show("没有检测到电子钥匙");
                    return false;
                }

                // The PIN dialog's iOK becomes the result.
                using (PinForm pinForm = new PinForm())
                {
                    pinForm.ShowDialog();
                    return pinForm.iOK;
                }
            }
            catch (Exception ex)
            {
                isPlace = false;
                MessageBox.Show("没有获取到电子印章");
                logger.Error("获取Seal:" + ex);
            }
            return false;
        }

        /// <summary>
        ///  选择印章图片文件
        /// </summary>
        /// <returns></returns>
        private bool SelectSealPic(int sealID = 11)
        {
            // Normalises the seal id: 12 stays, any other value becomes 11.
            if (sealID == 12)
            {
                sealID = 12;
            }
            else
            {
                sealID = 11;
            }
            if (OnlyShowPDF)
            {
                // In OnlyShowPDF mode this embedded base64 image is used as the seal picture, with
                // no key involved.
                PDFEntity.picBase64 = "iVBORw0KGgoAAAANSUhEUgAAAJYAAACWCAYAAAA8AXHiAAAcZUlEQVR4Xu2dCdx+RVXHf6OUmZqiaQGVmiZiApKaoiLmGimxJCmmiEsmiwpuoYJLooK5gEouuaBA4a6FUoSKC0iKqOUCIWQlRaZZVuZSTn3fOfflvvPO3O25z33uc5/nfD7Ph7++d5k587tnZs6c8ztOa9nUgJd+TNJNKn5c+2+5n5O+u1Zn0IBbNUV46TaS9pG0r6TbRyACWLMIwCoD7zJJH5X0cSddOcuDl+3eyQPLS7tL+mVJ95J0H0m3WtAgfVXSBZI+IelTTvrrBbVjkNdODlg+gOhuJTAtCkh1AwjQNkAm6S9d+O9kZBLA8mFK+037/eKSjs4XJb2Dn5OYQpdalhpYXjrIwHSIpOv2NBLfkpT78YodK359NOF/Jb3TAPbePh64iGcsHbBs8V1Ypzt1VNpFki6039cKILkAqM7it4LuZyTd03736PjQz5Ws2FIt/pcGWF56SMk6tdm9sUtjLQOYLrb1zHc6DnSn27z047buu7skQMZGArdGU2G3WVixc5retMjrRg8sL/2GpN+VdNeGigI0HwBA9rvYSf/T8N5BLvPSDpIAGZsMfg9WAF8T+bSkk5307iYXL+qa0QLLS0wlx0v6nYbK+bykt/Nz0lUN7xnFZV76eUkPs9+eDRv1ekknOompfHQySmB56bEGqls30BhTBGAa9RfcoB8bl5iFBmRsSOrkbw1cb667cOi/jwpYXsJVgJV6eI0irrBFLYCapKPRHLsAjI3KL9To42wDGC6LUchogOWlYyU9R9LNKjTD2glfD4D63ig0OOdGeOl6NkUCMNZiOfmmpBc56ZVzblKjxy8cWD7skrBS+1W0GC/1SU5iXbGy4sN687iaY6lzzXqxC16YLBRYXnq+WSl2STl5raSXOOkfhtaSrfXeVPHe+zvpQ0O2y0s/K+lZko6oeC+7YKwX+l2ILAxYXnqbpEdV9JovDkAtzG9jFuIHkv4+0U4G71InfXsRI2d+PQBW5Xw9w0mHLaJ9gwPLS+z0zjCPdKrP/8W0Z6DieGNh4qVnS3qvk768sEZUvNiHYyzAxfR4g8ylnDA8yknsIAeTQYHlpQdKOl3STpkevssAdelgGqgeuKdI+mMnfX0M7cm1wUu/ZAB7aOaaf5J0uJPOG6ofgwHLS0dJek2mY3jLj3bSW4bqeN17fAiCBFhnOukbddeP4e9eeozpOOfFR8enDdHWQYDlpVNskFJ9+jtJj3fS+UN0uOk77HzvuZJetizAom9eur+kN0q6ZaavpzrpmKZ66Hrd3IHlw7ndr2UaeImkw8a4hjFgPd78ZmzzH62wPvwbpmubIkfpS/PSbgqbo7tk9P5BV+0T64qnzfvmCiwfBiHnNT7X5QE3c8dmfYAPi+FnSPpJSWdJ4vD3h7YLwwWBt/uFYzvgLvfbSx+s8A9e4aTbzaqn3P1zA5bfsMpZeZsLFmC04gOg3kpkhZO+EA0YR05/gCV2IRRntOJDH7IuBzenhJq5AMuH+O1cmMvxTnrRaEeiQcPMZcIUz8L+xQ1uWeglPhyVnZhpxKddyBPoVXoHlg87P3aAKXmwC+Z5qcWsGY5bPqCnjnk6LBTtw7KDjyElpznp6D4HpVdg+TC94adKyc5Owp+y9FIC1uXEiy1LoqoP/sN/zAwAfi6mzV6kN2CZ8/PPM63a0YVEzkZiA4ezD0UQ680uZlBfkg8JrSzan+SkLUkNJWBd4ILXe2nEh5DoXGz/g/pyovYCLC/tIYkIzpTs5SSSAmrFnJIEuN1P0l8oJJs+wW585JAHvj4cKz2VkJUEsIgbI4rg+U4aXZBdnaK9RBLKZzPX7emkv6p7Rt3fZwaWl25BCrnSW9eDnPS+ukYUfzcrwen9Wc52laWzRc4NGeRrmj5vlut8CDZ8GjFQ5SMdAz/rEXxbByw6dd5LP2ouEHxX6K3RobiXDuQcNKEjXET7zHqM1QewAM4BiQYe64LHvZF46YaSnizpVU76z/JNPiQesOg/ZCirZe0haI41CXFgrA/JDnqEwk6QKfD04gNo1MmeLrJkjDtKeqSk/e2jxiF6VKy7qlf64IFPBQa+3wXgdZaZgOWl12WSHU5xISK0sZhlYrCe6aR/j4CFsxKn5LucxEH1IGLRmwezzjIvNlaT+KuTSSkbElReuo5C0gUbpJ/D1aGQNFLEix3aZXPkA7BSRzyvd9ITuyq6M7AsSO95iRe/z4UM5VbipZtLer+kf5WEtSOufUPseAXr95o+5v9WDVvgxTbtAiKm5b34sFh78uGZReVAGWt+sJM6x7v7MCWmLNQLugYLdgKWhRNDzxNHfrJIf4iTrm47HqbEw23aeZwLMVsFsKAeeoFCXBSBbayzMP0XLoMPqYMu2LmxKybMiFCXc8pry9I67+WSWMfm/FONXu2lXXiHwqK+LAQz7utCsm8r6Qqs1BkU7gQWuq0bUQIQ5v4nJH3bhXM5rBX/+1SF0GT8LEyLhOU+joNgc1CSSDAZ8SGhhB3pm1ObAx92zaS9vbqv80ozFgA0ztDudKbbGliWTfOKxCg+dh7xVKbkGzmJhIrCggFAYo+Ih+fM7ulTs1y2viO/kikO4raNs1dLkXuP0QW0WqzXfXkWz5Vyn3C60Cr7pxWwrFNMgXGKFovqJgmWdX1r/HfbGb3M1gb7jTH0pnFnMhfalMdRDOtPrPNN7b/c0WmxXtcmHyxhHInKjMCU2Hgd1xZYdC5OJiVG/d5OGjyc2JhnmJaf4AIl4yTFPmisF7vCO8y6WK9SkoU5fywRQ3+2kw5tquDGwKpIhTrB5U/Om7aj03UWM/WHTIcuMMpMUsxyASwiQ490YQkwN/Ehz/OFiRewqWp00tAIWEbQAYpjLgUW6lirhWTT2LkX0+FzXf5wdW4DMNSDS4v1N0j6ijlrOT+tinnr3DzL/mG849QyMn0Y71oikqbAyjlC9x8i789Lv2ohwnytOAaLRTwp56w/3jovJXcenRlu9BJedegvWaRzVLO5WJfE0oOQ4687iXyBuYjlLf5p4uGNHKe1wDL2k5S3+7VOOnIuvYoeapSQUBQRPUGSK0c+EGYQ5Uks0aj4r/rQiQ+BksTWk9r1JchBhrbKPuy4UxnXD61j92kCrFQ0KFt/TOIgae+29aaDELDxxUKqhnPws1OyVDEgvbSzuVMuW0R4jqXzMyXGzNO1UaeVwKowh09cdYKOPqxSk2d46fp2VvkRFxI6BhWjGWApFEvlMqgOWCl+hQ+4wAe6loE0YAfQxIB9eRHTvg/HPTGFUiUvRBZY5iMiOyUmkn20C+d0a1kRDfiQ5ROHLUO4e8dcPFoVsCCbiDNQiDjYfVVIz1YEN7XdtDUuzIlxjuizXdhgbJMqYBG6Gp92w7mE82wtK6YBH5zgpJGV5XMuhPM0A5Zt7/GdxLLHVDk/VwwnrbtrnKipWHhiwbaFOCctlg8HnvGZ4DtdIFpdy4pqwAf+1zjYIHmGuA1YVvCIRXtcm6bWKbai+l6Zbmec5RznsYjfUlgqBSyoe4jWLMvn3fb11soodN3RazXgQypfXOTgeU76vbKeUsDCWsWl2bKr/1VRulED7bDqa0wfqCljb8EXXTjf3JQtwPLS3lbMqHwNbHu4GJaqjEjfgPcSlhxg8d+VFSvPgushZg28h5M+WSgmBhYpW3HY8eDRoWMcNR8qYAAsog1WWjJRplvCl2NgpVb98EO9dJU16YNjkAxhBOu9hS9r1XTjpWdabmW561u8BjGwiFag6lZZ7uukj6ya8sr9NVrugtML7nlouldWvPQrkj4cKeBrLhQ32JBNYFms82eii8lIvrmTINFfWbFpsFicfsXVF02atK689COS/kXSjaOO3rnIfSgDC+rpmGvhfCc9oE5LdvpO7BA/Qme/NZU4KUv9jzcuu02hIHhqXC37iYX5f1SNoQ9sQDA0l+UYF3JAt1is1Pqq1ux7aVdJJDTsU3oDRCFPm8JOMrOe+H0X1hlLK5aggcW5rVV5hS6SnAaWQhgHIlaznGY+uBxwPZRlc51Vtlip9RXkrfBAJcWHPDeyNogyJWYHpOOyIGQZc0mpDSiONsUSIGCWuXoZrJoPHmU+nrJ81W1PLBkdyCyLifh4mHJgSfY2ZiRl7KiwdiZ4EOqCa5z0fUvcgF2HsS82LNv65kO1tpj2c3OdtQEsszpbXPL2pBu6EAqcA9aDJJGlvCUm3jp0goGMxMpNekKLiCQ/jVrPVKLYILkY3agEvUDIkUtYuO2iubGqdGa0kJz5wkwIK+IGUGzZwi4XnlhS6s8rf+Al4t5nVHFC2BhvoZuy9tzeSZcXwIIon+msLJe4mgLfPlgm/Fzbas3YXA24OEt6cRz56ENEIqfipG89Z4zWKzMNFjqi4PcoaSJN9+QFMpX9lKR/Nt6x/y4abzFWuJGoFbRJKe6lG1kRrU/VMUL7YO3iIgW/7aQ3FsBKcYG/wgVGu5y1IrIUdhg42/HOp8wlUx4OV8gttvCh2xEJ0yy8C4NxXrWxjD586WQfp2TL9rrNc+d9rU13v2W0T9ncQyMCYdaB8rLghgATuFYomQJIkmNrMx0JLZCXlGWDw78AFq54eJbKcqALfFVZ8YGB791VtEWW6UF2DVZpc8rz0r2Mioig/MacAPMelNIXzQ63jo7pVvPM7evaV/to71Kmgsp8+JwiUCwT5ufNhboP3A0E9VVSUvnA5BhTgV7spL0LYLF4I0GyLDQs9mttucASSe9r0RCYUCzUlfG05kMMD39/S+nLwL3B///rLpCtjUpqSPeLto4yotZ4YbFYMCvWWSycvRAHl4FFVCjLFDhfSbVLipfuLIl6SGUhVQ13zMab2TX8dHTBbercBca0h9+CNRqyuUgsP8vmc+Z8zOQXjJCVQgME5I+SgN+HqqqbnuSMbtlJ5WovLuxDMf0+3ThSk7zudkzF5onlCGvgTQDaOgv+MdbZWU4MO5BmzMuyoZMCWCzq4mycm7o8H/jmgww00AySyQEl94mpedmyfih6xLQI0y/TLBYs3jQsbECKF9cQ7cft22XoDOUmCjIGapYqWCRcDT80Q4DfCmvG37BGnemQfHBZxLPNd510fecDoDZ3C0Wj51G8x3wkdzMOd3iYKk1tEwVGlhE/Wl+OyxS/aqpJcVBk22YX1+N0zbp22j7UHKDQEeCTio0GR3T4sqhexo6xs2SKcW0AiykwLkXCkQzOz17FOgvrL9YNtHfiK61rlA8sx6+qu24kf3+Km2NbfTjPY6MEBwTAxZlNdk3KB9VaJT5YLMayLDsBLBbtcTHtq5wEoWzvYj4WgIWTDlZe1lm9iw/+Ffik4jDa3t/V8YFkvFBZdvC0+Y7tTd6WccnsBrBwM2xG/tndn3H56px9tmvuz6pgTJn7uyte0IgKaJENbPpuH3aF7A7LsjfAgnsqPg9sFNXQ9OWLvs4H6iOsF5uGRcr3zWeUq5C2yLZ1encmymE/gEX+IGdKZZlcDqEPtX5YyN6nkwZnvwk6ILhSKUU3GcnkGh4KsChrEXNavsGFIkSTk0y4x7z7+VIX3CyTEx8+1qJCW9G/IwAWB6kxscNoD1j7GBk7ikAhHNDOUzich0ssVWVrnu8d7NlWfi/+aJ61ksBC6+ZmgVAsVbmsj4H5EwPVJKrK5hRSBayVmgpjBWUSMGcFFgfuoy9CPmsn7QPNToUrsXivUqJlnWC9WODPIkRcHuG2Z7DM8sxR31u1eJ+8u6HJyGSOJprcuuWaeRyFtW7EgDdUuRsm7SBtouOML6/JralrYJPeEuff9UHLcF+Vg3TQI50xKitjzrs29XUuzY3e9Xmjvq/qSGewQ+ixasiH8Ftor/sQ8vGosbgSUnUIPVjYzBg1bXFLF/TctpWh1MyGzaBQH+KxOgX69Twggz/OB2pxzhL7lONdSEiYtFQG+hmwOoUmT0FrPpRtiYlQUl0ryqlR3q1OvuS2k9fV3bN0f28SmtwpmWLpNBE12EtEs25JS8v06RHODuozh/ap23atyiRedt2ZQapNpuiU/rXsyvGBwILY75wQw/8AF5hVNsWHUnZUIktynNuFT3ISCSOTlSbpX2RrkHxalqUnvqgbUS+liiQUt73cSWS6ZMVLJ1fE2JO6TjLoZMUHQj4SZMpyupMeU2TpACrAVZaLnHTPqWrFS3tYVlGqixQv/7MmfffSA816pS6/tZMowTdJ8dKFiSqsgApwbewKiW+HuiaWG1SlWC+ztoysNs6wgaXuQW0rbFkcP8wrMZcYGcZkw0xOLJUslVW0QZZSpjGi3m9c8HCyNJFeOl/S/UojPrOLwIdgvpNKz5wsMXCGLnKT3qkMrNQ6a+787j4E25Ge9J6hGGcsCxiCWmLgv0ktvqpU8jbmxkruYr0oK0wGEhnlyWzkNs9tc61ZULz/15H0nXnMOplwo431FW0tA4uUahIOynKOk/Zv06m211quIe+mKvsgA2D0S6dJmltsv5eoYU3toY01R1u9dLnestKhO6BCW5kyAQ4O+svH2wsXmZcoRB4XRCWd7U0xsHaXFFd3gigCctu5FvP2EgQhP3ChuPXcxUtnS7rASamStL2938reEu1ASvtcxawUDDEsZ6CF+p6k6xlPKEnCJJViQV8p6dRZMqDtXbhgbhJ1avMoK6bjTq2z9qkihphFW8buB2UOhCEw55Fyf80sz6y713gZYCHM0iDWPaPN323aJbP8G23ua3utcV2RBAzxyhaGGdMzlgw+Kyg80THcZ1Tu+mGHd7F0iUODttBnxsA6A0qb6EUQo9Gg3sRoBnkPXxiMLjSS80oI2phC1tJSA3VcZbaLYxfMERYUBJCDQENAGHWrdHsfQAkTY1nOdKUz1xhYKc6D3tYhxiPAl4Pj8WaSSDiA+AviNcrY4U9jHTA6vqyW4zzo5QYa9PiyFG1n0RiL5LgD9EbGQcpMgZMTcpDGy51M/NqTnfTq4l0xsKBkjom2Zi7S5MMOiaQNaAUhZzvLKkhBxl/mZYIO+rou7VMbdLCW7WU+lAKENxTC2qQY099BRaKHOYnPNGDB/lMrFUWa7uYC4ciGzLWsnA8FBY6WRPEnhB0DX9VkvdG1IzOnC4wiCq4xNkLs5rcx+ZnFwje5SdHkQxQGS5Ijq3jdS1avfVk5bs54pFsVwvRhZ8J0hxsBYSfymqHcCXMau1E/tsRSzcBvmxF8iGplHP7ISR8qAQXjwkzyYRfOTitllkKYxMB3Kt0bAYrFOIzJxIDPdUdUp4xV+buBi4+Z0jWsWaF5vEjSDeB5V/A9HZegRifGjGOYj1bpaqbSvWa1OhUbt+xiCgMw/R227NxPywpIW9PiAWfnzWE7rhX4OaBP2sbeaDFml9a5YGYqNm7AOojdWUKxjWK5fTiM9S6cx61lZBowy3awMR7jiacQBGFCVZzuKQc6PTs4xU2xbfFemntTsUqN6KftaAEGEshrW/lIRjYGk2yO7QbhRGNzhTUDHJVc+1460Rb5ZZ1AOZkMdqwCVmr1f4VVGOW4YC1LqgGzWJChsPbijLZyDWyGgtLFePbLkg1SqAIWMVos4uPsHcpZkNmylhXRgA9kxJTFKQvnjnfMFarKAsvWWqnUqA+47afaK6Li1eymDyUDKapVljNcAFxS6oBFWARb1FggE4O+Zi0T14BFaKSiQKiBBODaA8usFm76u0Z34zknHIQDzbVMVANWYAvu1Diy+NNO4vgvK5UWy4CFXypV9u21LmxT1zJRDVRQmT/USe+eCVgGLkxhiuy20hxOVN8r0S0f1tGpZVAjjvpai2XAIgUdk0j0QVk4LmBKpIrqWiaiAR+Ogxjve0RdIhCU8f5aXVcbAcvAxXnSRjxzJCe44Dxby0Q04EPMPLFasTzOheLytdIYWAau1BkiuWWg+NLat60vGL0GfCjmhLXCeVoWwpgpEt9I2gKL2B1OwIn+LMtk8+caaXFCF3mJgD/yEMpCity+dcc+5RtaAcusFkF7hMPE8li3PU1/Qiqffld8yAlMTXVUwSWWq7G0BpaBi4TM/aK3cDJ+wDqiobHuR3Whl+5vVW8pJlqWc12I5WolXYHFboEpcYfobaRwQagR1z9s1aj1xcNqwGLhiXa4ZfRmEiyYAtn9t5JOwDKrRVZIqrwtBapjT32rRq0vHlYDPhTjpHBoLBQqZZxbS2dgGbhy/J2dzGfr1q9vmFkDXkota3hu5SFz3YtnApaBi7jqFI8WGbmkdq9lpBrwIRQmFaFwoQtELZ2lD2DhjYeAa6dEK2amBurcs/WNlRrwIeUr5diG6PieTsLL3llmBpZZrSpWOyiCMLdrGYkGfNjl5RJbIZ47b9am9gIsA9dR5A5mGrSzkyZdt2/WgRjqfiNFydFFHe0C3dHM0huwDFzks5GJm5Idm2Taztyj9QOyGvCBduhbmQugNjqmL/X1CiwDFyY251Dby0mf66vx6+c014CX7qR8pjMJFXHocfOHJ67sHVgGLlKK4oyO4vWQUrxvplavb26lAS8dqHxd6ivc7AVAt7VnLsAycG0jpSi9/VgX0sDXMmcN+DC9Zc/55lW4c27AMnCl4uULVZ7irmWhmbN6V/PxPgAqt26qjVufRWtzBZaBi50iO8aUMCWyE7l6lk6s792qAS/tYjt0psCUnOYCv8bcZO7AMnDhgc8xB7OYP6rLQefctLLEDzYuUlwGLNZTcrjbnnzae48HAZaBq8qJCjszMT9x2ZXeOzzlB1o8FbFyMZtx0e1enJ9NdDgYsAxcUOoQoXi7TONIM3vJOsy5ydBde42FE8O1EUd+FhexSz/Ebadbb/eiFlcPCiwD1y0U6stASpESYugpGwLA1tk/FYNp2TQA6rhEjHpx5/slPaGK9LYFXhpfOjiwipb5QN6fylUsLiG4DHBl07gb93KCF1reH6CKU7TKvW2UAzgP9SwMWGa9CCLjlD2ORC33FSY6ALZO5w8csfDiA6gjKgBB5CdcZp2C9PoA2kKBZeDiiyOPLY6hL/cProiTVp2IxAg6mPZiLoWyrggxPnHRu+yFA6s0NZL9g/WKU8vKSuMc8h2S3u5CrZjJi5GePcwKPlWd55GihZVqlU0zLwWOBlhmvchbxHo9vKbDMAsWAINpbnLiJTg/C0Dlzl2LflN0CitVSfc4pJJGBayS9SKdH4DFXBEp3eC+wIJVsp8MqdRZ3mWU1wDqkAbPIcoTQDVKe2/wvN4uGSWwzHpBRAK4qnaOZUVQcZ4CT4Dsqt40NMCDrIwIYOK3Z8NXQnwHqGoJOho+r9fLRguskvWCn4uSuE1TykicJRSalCZ+n3DSD3rV2owP86G0G8kK9Ikf8WtxomjuLfTp5LFb6NEDqwQw+JqoWMoUERPuVg01POYFyChf9zEnpYpkzwiX/O1WRu/ekvYpgenGLV4IkSxT/juWxa+3NMAqAQw2ZwDGL3fQWjdmlxijCqwqTCWE61KsMhe2W/e8jb/7UMW0+DGVAyZ+qWTQJs/kgJ5NCoC6sskNY7lm6YBVVpyXqKBRWDHIwvqQDZBlfjy/DJ743328n2Oswjq9t48HLuIZSw2skhWjsFRhxXBZLKPgKiis02XL2IFymycBrMiK7S3p7pL4Lz+mpDEKU/An7XexC/+ejEwOWPHIWEgJi2ZoABYJtAJIZI1/fOqhQZMHVgJou9ruDLARF0ZQXPFrs9tMWRd2bwQtFj/ioNiJAqTLJ2OOGnRk5YBVpRMf3BhloMX/5vYycLb820kAay3/r4H/A+V76+Hp2yR0AAAAAElFTkSuQmCC";
                return true;
            }
            // When the ini value OnlySeal is "1", seals come from the SealForm list without a
            // dialog.
            string onlySeal = UTCFn.ReadUtcekaciIniValue("PDFView", "OnlySeal");
            if (!string.IsNullOrEmpty(onlySeal) && onlySeal == "1")
            {
                // Out-of-range labels are reset, so 5 becomes 0 and the plain seal image is used.
                if (TimeStampLabel != 1 && TimeStampLabel != 2 && TimeStampLabel != 0)
                {
                    TimeStampLabel = 0;
                }
                List<UtcESeal> seals = CFn.GetSealFromSealForm();
                if (seals.Count <= 0)
                {
                    isPlace = false;
                    MessageBox.Show("电子钥匙中没有印章");
                    return false;
                }
                foreach (UtcESeal seal in seals)
                {
                    // The seal whose Id equals the chosen id is taken; labels 1 and 2 add text to
                    // it with format1 or format2.
                    if (seal.Id == sealID.ToString())
                    {
                        if (TimeStampLabel == 1)
                        {
                            PDFEntity.picBase64 = UTConvert.AddStrToPic(seal.Value, SealForm.format1, 2);
                        }
                        else if (TimeStampLabel == 2)
                        {
                            PDFEntity.picBase64 = UTConvert.AddStrToPic(seal.Value, SealForm.format2, 2);
                        }
                        else
                        {
                            PDFEntity.picBase64 = seal.Value;
                        }
                        break;
                    }
                }
                // No matching seal leaves the image empty, placement mode off, and false returned.
                if (string.IsNullOrEmpty(PDFEntity.picBase64))
                {
                    isPlace = false;
                    MessageBox.Show("没有检测到电子印章");
                    return false;
                }
                return true;
            }

            // Labels 0, 1 and 2 choose the dialog by source. The else branch is reached only when
            // NeedTimeStamp set some other value.
            if (TimeStampLabel == 1 || TimeStampLabel == 2 || TimeStampLabel == 0)
            {
                // The server source already set the image in GetCertAndSealFromServer.
                if (CertSealSource == Enums.SignSrc.Server)
                {
                    return true;
                }
                else
                {
                    if (CertSealSource == Enums.SignSrc.KeyServer)
                    {
                        if (KeyServerForm.SealList.Count <= 0)
                        {
                            Commons.Global.logger.Error("没有印章数据");
                            return false;
                        }
                        // The seal list fetched by KeyServerForm feeds the picker. closePic means
                        // a seal was chosen, and SealForm.picVal is used only when no image is set
                        // yet.
                        using (SealForm form = new SealForm(KeyServerForm.SealList))
                        {
                            form.ShowDialog();
                            if (form.closePic)
                            {
                                if (string.IsNullOrEmpty(PDFEntity.picBase64))
                                {
                                    PDFEntity.picBase64 = SealForm.picVal;
                                }
                                return true;
                            }
                        }
                    }
                    else
                    {
                        using (SealForm form = new SealForm(TimeStampLabel))
                        {
                            form.ShowDialog();
                            if (form.closePic)
                            {
                                SetToolStripStatusMsg("请在要盖章的位置放置电子印章...");
                                if (string.IsNullOrEmpty(PDFEntity.picBase64))
                                {
                                    PDFEntity.picBase64 = SealForm.picVal;
                                }
                                return true;
                            }
                        }
                    }
                }
            }
            else
            {
                // In this branch the dialog returns true only when no image was set before it
                // opened.
                if (CertSealSource == Enums.SignSrc.Server)
                {
                    return true;
                }
                using (SealForm form = new SealForm())
                {
                    form.ShowDialog();
                    if (form.closePic)
                    {
                        SetToolStripStatusMsg("请在要盖章的位置放置电子印章...");
                        if (string.IsNullOrEmpty(PDFEntity.picBase64))
                        {
                            PDFEntity.picBase64 = SealForm.picVal;
                            return true;
                        }
                    }
                }
            }

            return false;

        }

        #endregion

        /// <summary>
        /// Turns off WinForms cross-thread checks for every control in the process, since the
        /// property is static.
        /// </summary>
        private void PDFViewer_Load(object sender, EventArgs e)
        {
            Control.CheckForIllegalCrossThreadCalls = false;
        }

        private void toolStripStatusMsg_MouseHover(object sender, EventArgs e)
        {
            // Shows the full status text as a tip over the status strip.
            CFn.TipShow(statusStrip1, toolStripStatusMsg.Text);
        }

        private void pdfRenderer1_MouseHover(object sender, EventArgs e)
        {
            pdfRenderer1.Focus();
        }

        /// <summary>
        /// Removing any child control closes the document through CloseFile.
        /// </summary>
        private void PDFViewer_ControlRemoved(object sender, ControlEventArgs e)
        {
            CloseFile();
        }

        private void pdfRenderer1_Click(object sender, EventArgs e)
        {
            pdfRenderer1.Focus();
        }
        #region 从服务器端读印章、签署等
        /// <summary>
        /// Releases icon handles: the cursor icon in the mouse-move handler and the cursor handle
        /// in DoSealSign.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern bool DestroyIcon(IntPtr handle);
        /// <summary>
        /// Loads the image and PIN cached earlier, then fetches the certificate from the signing
        /// server with the saved URL, user name and password.
        /// </summary>
        private bool GetCertAndSealFromServer(bool candel)
        {
            try
            {
                object picobj = CacheUtil.Get("server_pic");
                object pinobj = CacheUtil.Get("server_pin");
                string picString = string.Empty;
                string pinString = string.Empty;
                if (picobj != null)
                    picString = picobj.ToString();
                if (pinobj != null)
                    pinString = pinobj.ToString();
                PDFEntity.picBase64 = picString;
                // A Code of "0" means the certificate was fetched; otherwise any cached
                // certificate is kept.
                if (SignServerForm.GetCertFromServer(Properties.Settings.Default.SignServerUrl,Properties.Settings.Default.SignServerUserName,SignServerForm.ServerUserPwd).Code == "0")
                {
                    PDFEntity.cert = SignServerForm.SignCert;
                }
                PDFEntity.UKeyPin = pinString;
                // With a cached image the dialog is skipped; the certificate was refreshed above.
                if (!string.IsNullOrEmpty(PDFEntity.picBase64))
                {
                    //已经获取过图章
                    return true;
                }
                using (SignServerForm kform = new SignServerForm(candel))
                {
                    kform.ShowDialog(this.FindForm());
                    if (SignServerForm.isOK)//获取
                    {
                        // When remember is on, the image and a fixed PIN literal are cached for 8
                        // units (hours, per the inline note). UKeyPin then gets the same literal.
                        if (PDFEntity.RemeKeyPin)
                        {
                            CacheUtil.Set("server_pic", SignServerForm.SealData64, 8);//小时
                            CacheUtil.Set("server_pin", "января.мая", 8);//小时
                        }
                        PDFEntity.picBase64 = SignServerForm.SealData64;
                        PDFEntity.cert = SignServerForm.SignCert;
                        PDFEntity.UKeyPin = "января.мая";

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("从签章服务器获取证书失败");
                logger.Error("" + ex);
            }
            return false;
        }

        /// <summary>
        /// Used by the key-plus-server source: a key must be present, KeyServerForm loads the
        /// seals, then the PIN dialog decides the result.
        /// </summary>
        private bool GetSealFromServer()
        {
            try
            {
                if (!string.IsNullOrEmpty(PDFEntity.picBase64))
                {
                    //已经获取过图章
                    return true;
                }
                // Without a detected key it stops before any server dialog.
                if (string.IsNullOrEmpty(CFn.GetUKeyId()))
                {
                    MessageBox.Show("没有检测到电子钥匙");
                    return false;
                }

                using (KeyServerForm kform = new KeyServerForm { })
                {
                    kform.ShowDialog(this.FindForm());
                    if (kform.isOK)
                    {
                        using (PinForm pinForm = new PinForm())
                        {
                            pinForm.ShowDialog();
                            return pinForm.iOK;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("从签章服务器获取印章失败");
                logger.Error("从签章服务器获取印章:" + ex);
            }
            return false;
        }

        /// <summary>
        /// Default until CheckCertSealSource resolves it on first use.
        /// </summary>
        Enums.SignSrc CertSealSource = Enums.SignSrc.Default;
        /// <summary>
        /// Set once in the constructor; Once hides the place button and the placement helper
        /// window.
        /// </summary>
        private Enums.SignFlow EmSignFlow;
        private privedor.Service serv;
        /// <summary>
        /// 获取当前最有可能签的证书，印章图片，PIN
        /// </summary>
        /// <returns></returns>
        private bool GetSignerCert(bool candel = false)
        {
            // Returns true without a certificate in OnlyShowPDF mode, because no signing happens
            // there.
            if (OnlyShowPDF)
            {
                return true;
            }
            // A cached certificate is checked with ValidX509Cert instead of being fetched again.
            if (PDFEntity.cert != null)
            {
                return CFn.ValidX509Cert(PDFEntity.cert);
            }
            try
            {
                CheckCertSealSource();
                if (CertSealSource == Enums.SignSrc.Server)
                {
                    return GetCertAndSealFromServer(candel);
                }
                else
                {
                    serv = new privedor.Service();
                    // Non-server sources take the certificate from the service's
                    // GetAvailableSignerCert, cache it and validate it. Any exception returns
                    // false.
                    X509Certificate2 ret1 = privedor.Service.GetAvailableSignerCert();
                    PDFEntity.cert = ret1;
                    return CFn.ValidX509Cert(ret1);
                }
            }
            catch
            {
                return false;
            }
        }

        private bool CheckSignerCert()
        {
            // Unlike GetSignerCert, a cached certificate is accepted without validation.
            if (PDFEntity.cert != null)
                return true;
            try
            {
                CheckCertSealSource();
                if (CertSealSource == Enums.SignSrc.Server)
                {
                    return GetCertAndSealFromServer(true);//getcert
                }
                else
                {
                    var CertInfo = UTCert.GetX509CertByPkcs();
                    if (CertInfo != null)
                    {
                        PDFEntity.cert = CertInfo;
                        // The algorithm OID is stored too, since DoSealSign compares it to choose
                        // the SM2 path.
                        PDFEntity.CertAlg = CertInfo.SignatureAlgorithm.Value;
                        return true;
                    }
                }
            }
            catch
            {

            }
            return false;
        }
        #endregion
    }
}
