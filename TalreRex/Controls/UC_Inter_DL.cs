/*
 * A 280×60 WinForms tile that offers one downloadable tool and shows its install state as the text
 * of DLPdf_label. Which tool it is depends on how dlName compares with the configured Office, PDF
 * and batch-signing names. On Load it asks UC_CHKey_Utils whether the tool is installed and picks
 * the label text. A left click on the label or logo then launches the installed app or, guarded by
 * isInstalling, calls DownLoadAndInstall. That method fetches the per-version URL with GetDownUrls
 * and downloads through the shared WebClient into a .tmp file; the completion handler renames the
 * file and runs InstallApp.
 */
namespace TalreRex.Controls
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Net;
    using System.Threading;
    using System.Windows.Forms;
    using PriveDor;
    using PriveDor.Utils;
    using Pridevio.Entities;
    using Pridevio.Utils;
    using TalreRex;
    using TalreRex.Entities;
    using TalreRex.Utils;
    using UGlobals = Pridevio.Entities.UECfgs;

    public class UC_Inter_DL : UserControl
    {
        private TableLayoutPanel dl_tableLayoutPanel;
        private TableLayoutPanel text_tableLayoutPanel;
        private Label label2;
        private PictureBox pblogopdf;
        private TableLayoutPanel tableLayoutPanel1;
        private Label label1;
        private Label DLPdf_label;
        /// <summary>
        /// Download URLs for the Office and PDF packages, filled by GetDownUrls (or GetUrl); they
        /// stay empty until a version entry matches.
        /// </summary>
        private string dlUrloffice = "";
        private string dlUrlpdf = "";
        /// <summary>
        /// Selects the product this tile handles; every branch compares it against office_name,
        /// pdf_name or batch_name.
        /// </summary>
        private string dlName = string.Empty;
        /// <summary>
        /// Caption texts given to the constructor; they reach label1 and label2 only in the Load
        /// handler.
        /// </summary>
        private string label1Tip = string.Empty;
        private string label2Tip = string.Empty;
        private string downFileName = string.Empty;
        /// <summary>
        /// These captions double as state: DownLoadEvent decides what a click does by comparing
        /// DLPdf_label.Text against them.
        /// </summary>
        private string addTxt = "添加>";
        private string cancelTxt = "取消";
        private string launchTxt = "打开";
        private string installTxt = "安装";
        private string installedTxt = "已经安装";
        private Image logo1;
        /// <summary>
        /// Appended to the directory from UC_CHKey_Utils.GetPDFPath to locate the launchable
        /// executable.
        /// </summary>
        private string pdfth = @"\UTCPDF.exe";
        private string batchth = @"\" + PriveDor.Default.Device_Batch;
        private string office_name = PriveDor.Default.Device_Office;
        private string pdf_name = PriveDor.Default.Device_PDF;
        private string batch_name = "UTC_PDFs_Sign.exe";
        /// <summary>
        /// Starts signalled, so the first progress callback passes WaitOne; each callback
        /// re-signals at its end, letting only one handler body run at a time.
        /// </summary>
        private AutoResetEvent autoResetEvent = new AutoResetEvent(true);
        /// <summary>
        /// One WebClient serves every download of this tile; its handlers are attached at each
        /// download start.
        /// </summary>
        private WebClient wc = new WebClient();
        internal DLCenter_progressBar dl_progressBar;
        /// <summary>
        /// isInstalled switches a click between launching and installing; isInstalling blocks a
        /// second click from starting a parallel download.
        /// </summary>
        private bool isInstalled;
        private bool isInstalling;
        private IContainer components;

        public UC_Inter_DL()
        {
            this.InitializeComponent();
        }

        [Obsolete("Use GetDownUrls")]
        private void GetUrl()
        {
            try
            {
                // Reads the download-center XML and picks the Office and PDF entries; "*" in the
                // stored URLs is turned back into "&".
                UTChkUpdate update = new UTChkUpdate();
                string xmlStr = update.GetXmlContents();
                string urloffice = update.GetDLCernterUrl(xmlStr, "TalreRex_OFFICE");
                urloffice = urloffice.Replace("*", "&");
                string urlpdf = update.GetDLCernterUrl(xmlStr, "TalreRex_PDF");
                // On any CBit other than "32", the PDF installer path is moved under a "64/"
                // segment, e.g. ".../UTC_PDF.exe" becomes ".../64/UTC_PDF.exe".
                if (UECfgs.CBit != "32")
                {
                    urlpdf = urlpdf.Replace("UTC_PDF.exe", "64/UTC_PDF.exe");
                }
                urlpdf = urlpdf.Replace("*", "&");
                this.dlUrloffice = urloffice;
                this.dlUrlpdf = urlpdf;
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
        }

        /// <summary>
        /// Fetches UESSV.INF from the resource URL, deserializes it as EProductInstall and copies
        /// the URLs of the first entry whose Version matches UtcECfg.Version. On an empty response,
        /// no versions or no match, both URLs keep their previous values; any exception reaches the
        /// caller.
        /// </summary>
        private void GetDownUrls()
        {
            try
            {
                string json = HttpUtil.HttpGet(UECfgs.UtcresUrl + "UESSV.INF", 0);

                if (string.IsNullOrEmpty(json))
                    return;

                EProductInstall install = JsonUtil.Deserialize<EProductInstall>(json);

                if (install.Versions == null || install.Versions.Length == 0)
                    return;

                foreach (var item in install.Versions)
                {
                    // An entry may list several versions separated by commas. For example
                    // "5.1,5.2" splits into ["5.1","5.2"], so the running version "5.2" matches at
                    // index 1. Entries are not trimmed, so "5.1, 5.2" yields " 5.2" and would not
                    // match.
                    bool isMatch = item.Version.Equals(UtcECfg.Version);

                    if (!isMatch && item.Version.Contains(","))
                    {
                        string[] versions = item.Version.Split(new[] { "," },StringSplitOptions.RemoveEmptyEntries);

                        if (versions != null && versions.Length != 0)
                        {
                            isMatch = Array.IndexOf(versions, UtcECfg.Version)>-1;
                        }
                    }

                    if (isMatch)
                    {
                        this.dlUrlpdf = item.PdfUrl;
                        this.dlUrloffice = item.OfficeUrl;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            
        }
        /// <summary>
        /// Caption texts are only stored here; the labels are not yet filled, because Load copies
        /// them in.
        /// </summary>
        public UC_Inter_DL(string dlname, string label1text, string label2text)
        {
            this.InitializeComponent();
            this.dlName = dlname;
            this.label1Tip = label1text;
            this.label2Tip = label2text;
        }

        private void UC_Inter_DL_Load(object sender, EventArgs e)
        {
            // The TES20 client type shows a different logo than the designer default.
            if("TES20"==UGlobals.ClientType)
            {
                this.pblogopdf.Image=Properties.Resources.logo_kxq_32;
            }
            this.pblogopdf.SizeMode = PictureBoxSizeMode.CenterImage;
            this.label1.Text = this.label1Tip;
            this.label2.Text = this.label2Tip;
            if (this.office_name == this.dlName)
            {
                this.isInstalled = UC_CHKey_Utils.Office_IsInstalledPack();
            }
            if (this.pdf_name == this.dlName)
            {
                this.isInstalled = UC_CHKey_Utils.PDF_IsInstalledPack();
            }
            if (this.batch_name == this.dlName)
            {
                this.isInstalled = UC_CHKey_Utils.PDFSignBactch_IsInstalledPack();
            }

            // The designer starts DLPdf_label on addTxt; this always replaces it. An installed
            // Office package shows installedTxt, any other installed tool shows launchTxt, and
            // anything not installed shows installTxt.
            if (this.isInstalled)
            {
                if (this.office_name == this.dlName)
                {
                    this.DLPdf_label.Text = this.installedTxt;
                    return;
                }
                this.DLPdf_label.Text = this.launchTxt;
                return;
            }
            this.DLPdf_label.Text = this.installTxt;
        }

        /// <summary>
        /// Builds a fresh progress bar parented to the text panel, hidden until a download starts;
        /// it must run before any code touches dl_progressBar.
        /// </summary>
        private void Load_ProgressBar()
        {
            this.dl_progressBar = new DLCenter_progressBar();
            this.dl_progressBar.TabIndex = 12;
            this.dl_progressBar.Location = new Point(0, 0);
            this.dl_progressBar.Margin = new Padding(0, 0, 0, 0);
            this.dl_progressBar.Size = new Size(60, 60);
            this.dl_progressBar.Dock = DockStyle.Fill;
            this.dl_progressBar.ForeColor = Color.LightBlue;
            this.dl_progressBar.Parent = this.text_tableLayoutPanel;
            this.dl_progressBar.Visible = false;
        }

        /// <summary>
        /// Click handling driven by the current label text: addTxt starts a download, cancelTxt
        /// aborts it, installTxt runs the downloaded file and launchTxt starts the installed app.
        /// </summary>
        private void DownLoadEvent()
        {
            string path = Application.StartupPath + @"\tools\";
            if (this.DLPdf_label.Text.Contains(this.addTxt)) //添加
            {
                try
                {
                    if (File.Exists(path + this.dlName)) File.Delete(path + this.dlName);
                    UTCDriver item = new UTCDriver();
                    string url = "";
                    // Chosen by substring test, so a dlName that is any part of pdf_name picks the
                    // PDF URL first.
                    if (this.pdf_name.Contains(this.dlName))
                    {
                        url = this.dlUrlpdf;
                    }
                    else if (this.office_name.Contains(this.dlName))
                    {
                        url = this.dlUrloffice;
                    }
                    if (string.IsNullOrEmpty(url))
                    {
                        return;
                    }
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }

                    // This path has no version suffix, unlike the name built in
                    // DownLoadAndInstall.
                    this.downFileName = path + this.dlName;
                    if (File.Exists(this.downFileName)) return;
                    this.DLPdf_label.Text = this.cancelTxt;//"取消";
                    this.dl_progressBar.Visible = true;
                    this.dl_progressBar.Size = new Size(this.pblogopdf.Width, this.pblogopdf.Height);
                    this.dl_progressBar.BackColor = Color.Red;
                    this.dl_progressBar.Dock = DockStyle.Bottom;
                    // The Tag carries the final file name to wc_DownloadFileCompleted, which
                    // renames "<name>.tmp" to it.
                    this.dl_progressBar.Tag = this.downFileName;
                    this.wc.DownloadFileCompleted += new AsyncCompletedEventHandler(this.wc_DownloadFileCompleted);
                    this.wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(this.wc_DownloadProgressChanged);
                    this.wc.DownloadFileAsync(new Uri(url), this.downFileName + ".tmp");
                }
                catch (Exception exception2)
                {
                    Globals.logger.Error(exception2);
                }
            }
            else
            {
                if (this.DLPdf_label.Text.Contains(this.cancelTxt))//取消
                {
                    try
                    {
                        string str3 = path + this.dlName;
                        // The client is disposed after cancelling. The finally block resets the
                        // label to addTxt on both the normal and the error return.
                        this.wc.CancelAsync();
                        this.wc.Dispose();
                        this.dl_progressBar.Visible = false;
                        if (File.Exists(str3 + ".tmp"))
                        {
                            File.Delete(str3 + ".tmp");
                        }
                        if (File.Exists(str3))
                        {
                            File.Delete(str3);
                        }
                        return;
                    }
                    catch (Exception exception3)
                    {
                        Globals.logger.Error(exception3);
                        return;
                    }
                    finally
                    {
                        this.DLPdf_label.Text = this.addTxt;
                    }
                }
                
                if (this.DLPdf_label.Text == this.installTxt)//安装
                {
                    try
                    {
                        System.Diagnostics.Process.Start(path + this.dlName);
                    }
                    catch (Exception exception4)
                    {
                        Globals.logger.Error(exception4);
                    }
                }
                else if (this.DLPdf_label.Text.Contains(this.launchTxt))//打开
                {
                    string filename = string.Empty;
                    if (this.pdf_name == this.dlName)
                    {
                        filename = UC_CHKey_Utils.GetPDFPath(this.pdfth);
                    }
                    else if (this.batch_name == this.dlName)
                    {
                        filename = (UC_CHKey_Utils.GetPDFPath() + this.batchth);
                    }
                    try
                    {
                        System.Diagnostics.Process.Start(filename);
                    }
                    catch (Exception exception5)
                    {
                        Globals.logger.Error(exception5);
                    }
                }
            }
        }

        /// <summary>
        /// Installs straight from tools\ when a versioned installer is already there; otherwise it
        /// resolves the URL and starts an asynchronous download. Each path that ends without
        /// handing off to the download or InstallApp clears isInstalling.
        /// </summary>
        private void DownLoadAndInstall()
        {
            string path = Application.StartupPath + @"\tools\";

            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);



            string fileName = string.Format("{0}{1}", path, dlName);
            string version = UGlobals.ProductVersion;

            if (!string.IsNullOrEmpty(version))
            {
                // The last dotted part of the product version goes before ".exe". For example,
                // tools\UTC_PDF.exe with version "2.1.3" becomes tools\UTC_PDF.3.exe. A name
                // without ".exe" or a version without a dot makes Insert or Substring throw, which
                // the click handler logs before clearing isInstalling.
                fileName = fileName.Insert(fileName.IndexOf(".exe"), version.Substring(version.LastIndexOf(".")));
            }

            if (File.Exists(fileName))
            {
                this.InstallApp(fileName,true);
                return;
            }


            this.Load_ProgressBar();

            this.GetDownUrls();

            // A dlName contained in office_name downloads the Office package; every other name
            // uses the PDF URL.
            string url = this.office_name.Contains(this.dlName) ? this.dlUrloffice : this.dlUrlpdf;
            if (string.IsNullOrEmpty(url))
            {
                this.isInstalling = false;
                return;
            }

            this.dl_progressBar.Visible = true;
            this.dl_progressBar.Size = new Size(this.pblogopdf.Width, this.pblogopdf.Height);
            this.dl_progressBar.BackColor = Color.Red;
            this.dl_progressBar.Dock = DockStyle.Bottom;
            this.dl_progressBar.Tag = fileName;
            this.wc.DownloadFileCompleted += new AsyncCompletedEventHandler(this.wc_DownloadFileCompleted);
            this.wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(this.wc_DownloadProgressChanged);
            this.wc.DownloadFileAsync(new Uri(url), fileName + ".tmp");





        }

        /// <summary>
        /// Percent is bytes received over the Content-Length header. For example, 500000 of 2000000
        /// bytes gives (int)(100.0*500000/2000000) = 25, shown as "25%". Without a parsable header,
        /// nothing is updated.
        /// </summary>
        private void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            this.autoResetEvent.WaitOne();
            WebHeaderCollection responseHeaders = ((WebClient)sender).ResponseHeaders;
            int result;
            if (responseHeaders != null && int.TryParse(responseHeaders["Content-Length"], out result))
            {
                
                // BytesReceived is a long cast to int, and the header is parsed as int, so sizes
                // above int.MaxValue fail to parse and skip the update.
                int value = (int)e.BytesReceived;
                this.dl_progressBar.Minimum = 0;
                dl_progressBar.Maximum = result;
                dl_progressBar.Value = value;
                dl_progressBar.Text = result == 0? "%" : ((int)(100.0 * value / result)).ToString() + "%";
                // Only "100%" contains "100" in the 0–100 range, so the bar hides and the label
                // becomes installTxt once the last byte arrives.
                if (dl_progressBar.Text.Contains("100"))
                {
                    dl_progressBar.Visible = false;
                    this.DLPdf_label.Text = this.installTxt;
                }
            }
            this.autoResetEvent.Set();
        }

        /// <summary>
        /// On error or cancel only the .tmp file is removed and isInstalling cleared, so the next
        /// click can retry. On success the file takes its final name and is installed silently.
        /// </summary>
        private void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            string fileName = this.dl_progressBar.Tag as string;
            if (e.Error != null || e.Cancelled)
            {
                if (File.Exists(fileName + ".tmp"))
                {
                    File.Delete(fileName + ".tmp");
                }
                this.isInstalling = false;
                return;
            }
            if (File.Exists(fileName + ".tmp"))
            {
                // Move fails if the target already exists; that exception is raised inside this
                // handler, outside any catch here.
                File.Move(fileName + ".tmp", fileName);              
                this.InstallApp(fileName,true);

            
            }
        }

        /// <summary>
        /// Re-checks installation for the current product and sets the label as Load does; when not
        /// installed it deletes any leftover .tmp download.
        /// </summary>
        private void UpdateTextAfterInstall()
        {
            this.BackColor = Color.FromArgb(240, 240, 240, 240);
            string tmpStr = Application.StartupPath + @"\tools\";
            string tmpFileName = tmpStr + this.dlName;
            if (this.office_name == this.dlName)
            {
                this.isInstalled = UC_CHKey_Utils.Office_IsInstalledPack();
            }
            if (this.pdf_name == this.dlName)
            {
                this.isInstalled = UC_CHKey_Utils.PDF_IsInstalledPack();
            }
            if (this.batch_name == this.dlName)
            {
                this.isInstalled = UC_CHKey_Utils.PDFSignBactch_IsInstalledPack();
            }
            if (this.isInstalled)
            {
                if (this.office_name == this.dlName)
                {
                    this.DLPdf_label.Text = this.installedTxt;
                    return;
                }
                this.DLPdf_label.Text = this.launchTxt;
                return;
            }
            if (File.Exists(tmpFileName + ".tmp"))
            {
                File.Delete(tmpFileName + ".tmp");
            }
        }

        private void DLPdf_label_MouseLeave(object sender, EventArgs e)
        {
            this.BackColor = Color.Transparent;
        }

        /// <summary>
        /// Only left clicks act. With isInstalled set the app is launched; otherwise one install
        /// run starts, and isInstalling is cleared again if DownLoadAndInstall throws
        /// synchronously.
        /// </summary>
        private void DLPdf_label_Click(object sender, MouseEventArgs e)
        {
            if(e.Button==MouseButtons.Left)
            {
                if (this.isInstalled)
                {
                    this.LaunchApp();
                }
                else
                {
                    if (!this.isInstalling)
                    {
                        this.isInstalling = true;

                        try
                        {
                            DownLoadAndInstall();
                        }
                        catch (Exception ex)
                        {
                            this.isInstalling = false;
                            Globals.logger.Error(ex);
                        }

                    }

                }
            }
           
        }

        /// <summary>
        /// With bSilent the installer runs elevated through the "runas" verb with quiet-install
        /// switches and blocks until it exits. Declining elevation makes Start throw, which is
        /// logged and restores installTxt. On success the tile is marked installed and offers
        /// launchTxt, whatever the installer's exit code.
        /// </summary>
        private void InstallApp(string fileName, bool bSilent = true)
        {
            try
            {
                DLPdf_label.Text = "正在安装中......";

                if (bSilent)
                {
                    Process process = new Process()
                    {
                        StartInfo =
                        {
                            UseShellExecute = true,
                            FileName = fileName,
                            Arguments = " /wait /S /VERYSILENT /NORESTART",
                            CreateNoWindow = true,
                            Verb = "runas"
                        },
                    };

                    process.Start();
                    process.WaitForExit();           
                }
                else
                {
                    Process.Start(fileName);
                }

                this.isInstalling = false;
                this.isInstalled = true;
                this.DLPdf_label.Text = this.launchTxt;// "打开";
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                this.isInstalling = false;
                this.DLPdf_label.Text = this.installTxt;
            }
          
        }

        /// <summary>
        /// Only the PDF and batch-signing products map to a launch path; for other names filename
        /// stays empty, Process.Start fails and the error is logged.
        /// </summary>
        private void LaunchApp()
        {
            string filename = string.Empty;
            if (this.pdf_name == this.dlName)
            {
                filename = UC_CHKey_Utils.GetPDFPath(this.pdfth);
            }
            else if (this.batch_name == this.dlName)
            {
                filename = (UC_CHKey_Utils.GetPDFPath() + this.batchth);
            }
            try
            {
                System.Diagnostics.Process.Start(filename);
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out a 60 px logo column and a text column whose rows are 10, 25 and 25 px high. The
        /// text rows hold the title with the action label and then the description, and clicks on
        /// the logo and the action label both go to DLPdf_label_Click.
        /// </summary>
        private void InitializeComponent()
        {
            this.dl_tableLayoutPanel = new TableLayoutPanel();
            this.text_tableLayoutPanel = new TableLayoutPanel();
            this.label2 = new Label();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.DLPdf_label = new Label();
            this.label1 = new Label();
            this.pblogopdf = new PictureBox();
            this.dl_tableLayoutPanel.SuspendLayout();
            this.text_tableLayoutPanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((ISupportInitialize)this.pblogopdf).BeginInit();
            this.SuspendLayout();
            // 
            // dl_tableLayoutPanel
            // 
            this.dl_tableLayoutPanel.ColumnCount = 2;
            this.dl_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            this.dl_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.dl_tableLayoutPanel.Controls.Add(this.text_tableLayoutPanel, 1, 0);
            this.dl_tableLayoutPanel.Controls.Add(this.pblogopdf, 0, 0);
            this.dl_tableLayoutPanel.Dock = DockStyle.Fill;
            this.dl_tableLayoutPanel.Location = new Point(0, 0);
            this.dl_tableLayoutPanel.Margin = new Padding(0);
            this.dl_tableLayoutPanel.Name = "dl_tableLayoutPanel";
            this.dl_tableLayoutPanel.RowCount = 1;
            this.dl_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.dl_tableLayoutPanel.Size = new Size(280, 60);
            this.dl_tableLayoutPanel.TabIndex = 0;
            // 
            // text_tableLayoutPanel
            // 
            this.text_tableLayoutPanel.ColumnCount = 1;
            this.text_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.text_tableLayoutPanel.Controls.Add(this.label2, 0, 2);
            this.text_tableLayoutPanel.Controls.Add(this.tableLayoutPanel1, 0, 1);
            this.text_tableLayoutPanel.Dock = DockStyle.Fill;
            this.text_tableLayoutPanel.Location = new Point(60, 0);
            this.text_tableLayoutPanel.Margin = new Padding(0);
            this.text_tableLayoutPanel.Name = "text_tableLayoutPanel";
            this.text_tableLayoutPanel.RowCount = 3;
            this.text_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 10F));
            this.text_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 25F));
            this.text_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 25F));
            this.text_tableLayoutPanel.Size = new Size(220, 60);
            this.text_tableLayoutPanel.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Dock = DockStyle.Fill;
            this.label2.Font = new Font("黑体", 13F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(134)));
            this.label2.Location = new Point(0, 35);
            this.label2.Margin = new Padding(0);
            this.label2.Name = "label2";
            this.label2.Size = new Size(220, 25);
            this.label2.TabIndex = 1;
            this.label2.Text = "批量对PDF文件进行签章";
            this.label2.TextAlign = ContentAlignment.MiddleLeft;
            this.label2.MouseLeave += new EventHandler(this.DLPdf_label_MouseLeave);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.DLPdf_label, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 10);
            this.tableLayoutPanel1.Margin = new Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 25F));
            this.tableLayoutPanel1.Size = new Size(220, 25);
            this.tableLayoutPanel1.TabIndex = 2;
            // 
            // DLPdf_label
            // 
            this.DLPdf_label.AutoSize = true;
            this.DLPdf_label.Dock = DockStyle.Fill;
            this.DLPdf_label.Font = new Font("黑体", 13F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(134)));
            this.DLPdf_label.ForeColor = Color.DarkOrange;
            this.DLPdf_label.ImageAlign = ContentAlignment.MiddleRight;
            this.DLPdf_label.Location = new Point(110, 0);
            this.DLPdf_label.Margin = new Padding(0);
            this.DLPdf_label.Name = "DLPdf_label";
            this.DLPdf_label.Size = new Size(110, 25);
            this.DLPdf_label.TabIndex = 3;
            this.DLPdf_label.Text = "添加>";
            this.DLPdf_label.TextAlign = ContentAlignment.MiddleCenter;
            this.DLPdf_label.MouseClick += new MouseEventHandler(this.DLPdf_label_Click);
            this.DLPdf_label.MouseLeave += new EventHandler(this.DLPdf_label_MouseLeave);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = DockStyle.Fill;
            this.label1.Font = new Font("黑体", 13F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(134)));
            this.label1.Location = new Point(0, 0);
            this.label1.Margin = new Padding(0);
            this.label1.Name = "label1";
            this.label1.Size = new Size(110, 25);
            this.label1.TabIndex = 2;
            this.label1.Text = "批签工具";
            this.label1.TextAlign = ContentAlignment.MiddleLeft;
            this.label1.MouseLeave += new EventHandler(this.DLPdf_label_MouseLeave);
            // 
            // pblogopdf
            // 
            this.pblogopdf.Dock = DockStyle.Fill;
            this.pblogopdf.Image = Properties.Resources.logo_DL;
            this.pblogopdf.Location = new Point(0, 0);
            this.pblogopdf.Margin = new Padding(0);
            this.pblogopdf.Name = "pblogopdf";
            this.pblogopdf.Size = new Size(60, 60);
            this.pblogopdf.SizeMode = PictureBoxSizeMode.CenterImage;
            this.pblogopdf.TabIndex = 1;
            this.pblogopdf.TabStop = false;
            this.pblogopdf.MouseClick += new MouseEventHandler(this.DLPdf_label_Click);
            this.pblogopdf.MouseLeave += new EventHandler(this.DLPdf_label_MouseLeave);
            // 
            // UC_Inter_DL
            // 
            this.AutoScaleDimensions = new SizeF(7F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.dl_tableLayoutPanel);
            this.Font = new Font("黑体", 13F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(134)));
            this.Margin = new Padding(0);
            this.Name = "UC_Inter_DL";
            this.Size = new Size(280, 60);
            this.Load += new EventHandler(this.UC_Inter_DL_Load);
            this.dl_tableLayoutPanel.ResumeLayout(false);
            this.text_tableLayoutPanel.ResumeLayout(false);
            this.text_tableLayoutPanel.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            ((ISupportInitialize)this.pblogopdf).EndInit();
            this.ResumeLayout(false);
        }

        // Nested Types
        internal class DLCenter_progressBar : ProgressBar
        {
            // Properties
            public string Text { get; set; }

            // Methods
            protected override void WndProc(ref Message m)
            {
                // The base paint runs first so the percentage text is drawn on top of the bar,
                // about centred (offset by 10 and 5 px), after every window message.
                base.WndProc(ref m);
                Font font = new Font("黑体", 8f, FontStyle.Regular, GraphicsUnit.Pixel, 0x86);
                this.CreateGraphics().DrawString(this.Text, font, Brushes.Black, new PointF((float)((this.Width / 2) - 10), (float)((this.Height / 2) - 5)));
            }
        }
    }
}
