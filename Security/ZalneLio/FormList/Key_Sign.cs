/*
 * A WinForms control that takes a key PIN and runs one of two KeyUtils signing calls on a
 * BackgroundWorker. The constructor that was used decides the path: it fills either files, or
 * pdfbytes together with the encoded string and its name. Clicking the button, or pressing Enter
 * through the hidden accept button, sets the progress bar range and starts the worker. DoWork
 * reports the outcome in tip_textBox and WS_Login.AllResult. RunWorkerCompleted then disposes the
 * worker and the hosting window, unless the run was cancelled.
 */
namespace ZalneLio.FormList
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Threading;
    using System.Windows.Forms;
    using Utils;
    using Globals = Pridevio.Entities.Globals;

    /// <summary>
    /// Holds the PIN panel. Whichever constructor is used decides which branch DoWork takes. The
    /// host window is disposed after every run, whether it succeeded or failed.
    /// </summary>
    public class Key_Sign : UserControl
    {
        private List<string> pdfbytes;
        private int pagenumber;
        private float xpos;
        private float ypos;
        private string encStrbase64;
        private string endex;
        private List<SortedList<string, string>> files;
        private Button btn;
        private IContainer components;
        private TableLayoutPanel txson_tableLayoutPanel;
        private Label tip;
        private TextBox pwd_textBox;
        private Button sign_button;
        private TextBox tip_textBox;
        private ProgressBar key_progressBar;
        private BackgroundWorker key_backgroundWorker;
        private CheckBox rempwd_checkBox;

        public Key_Sign()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Leaves files, endex and encStrbase64 null. With non-null pdfstreams, DoWork therefore
        /// takes its second branch and passes null endex and encStrbase64. strReason and
        /// strLocation are not stored.
        /// </summary>
        private Key_Sign(List<string> pdfstreams, int pageNo, float x, float y, string strReason, string strLocation)
        {
            InitializeComponent();
            // This is a process-wide setting. It lets DoWork write tip_textBox from the worker
            // thread without an exception.
            Control.CheckForIllegalCrossThreadCalls = false;
            pdfbytes = pdfstreams;
            pagenumber = pageNo;
            xpos = x;
            ypos = y;
            InitializeBackgroundWorker();
        }

        /// <summary>
        /// Leaves pdfbytes null. A non-empty dics takes the SealByKey branch, and the progress
        /// Maximum becomes dics.Count. An empty dics matches none of DoWork's branches, because
        /// files is non-null and encStrbase64 is null, so isSign stays false and the failure path
        /// runs.
        /// </summary>
        public Key_Sign(List<SortedList<string, string>> dics)
        {
            InitializeComponent();
            Control.CheckForIllegalCrossThreadCalls = false;
            files = dics;
            InitializeBackgroundWorker();
        }

        /// <summary>
        /// Here files stays null. DoWork therefore takes its second branch, which honours the
        /// remember-PIN box, as long as dics is non-null.
        /// </summary>
        public Key_Sign(List<string> dics, string base64, string endname)
        {
            InitializeComponent();
            Control.CheckForIllegalCrossThreadCalls = false;
            pdfbytes = dics;
            endex = endname;
            encStrbase64 = base64;
            InitializeBackgroundWorker();
        }

        private void Key_Sign_Load(object sender, EventArgs e)
        {
            // A new btn is created on each Load and wired to the same handler as sign_button.
            btn = new Button();
            btn.Click += sign_button_Click;
            // The hidden btn is never added to Controls. It exists so that Enter in the host form
            // starts signing. This happens only when the top-level control is a Form.
            if (TopLevelControl is System.Windows.Forms.Form)
            {
                ((System.Windows.Forms.Form)TopLevelControl).AcceptButton = btn;
            }
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void InitializeBackgroundWorker()
        {
            // ReportProgress throws InvalidOperationException unless this is true. SealByKey
            // receives the worker, so it can feed ProgressChanged.
            key_backgroundWorker.WorkerReportsProgress = true;
            // CancelAsync in RunWorkerCompleted would throw InvalidOperationException without
            // this.
            key_backgroundWorker.WorkerSupportsCancellation = true;
        }

        private void sign_button_Click(object sender, EventArgs e)
        {
            // The bar is shown before the busy check, so a second click while busy only re-shows
            // it.
            key_progressBar.Visible = true;
            if (key_backgroundWorker.IsBusy)
                return;
            // Maximum becomes the item count, not 100. If neither condition holds, the previous
            // Maximum is kept.
            if (!string.IsNullOrEmpty(encStrbase64) && !string.IsNullOrEmpty(endex))
            {
                // For example, two entries in pdfbytes give Maximum 2, so progress values above 2
                // would throw in ProgressChanged.
                key_progressBar.Maximum = pdfbytes.Count;
            }
            else if (null != files && files.Count > 0)
            {
                key_progressBar.Maximum = files.Count;
            }

            key_backgroundWorker.RunWorkerAsync("hello");
        }

        private void key_backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            tip_textBox.Text = string.Empty;
            // Reading the PIN from the worker thread relies on the same disabled cross-thread
            // check.
            if (string.IsNullOrEmpty(pwd_textBox.Text))
            {
                tip_textBox.Text = "密码为空";
                // Cancelled, so RunWorkerCompleted keeps the window open for the PIN to be entered.
                e.Cancel = true;
                return;
            }

            try
            {
                var isSign = false;

                // Order matters. A non-empty files list wins over pdfbytes. The third branch is
                // reached only when files is empty, or when both lists are null.
                if (null != files && files.Count > 0)
                {
                    tip_textBox.Text = "签署中...";
                    // rempwd_checkBox starts checked, so the PIN is remembered unless the user
                    // clears the box.
                    isSign = KeyUtils.SealByKey(key_backgroundWorker, pwd_textBox.Text, files, rempwd_checkBox.Checked);
                }
                else if (files == null && pdfbytes != null)
                {
                    isSign = KeyUtils.SignEncSignByKey(pwd_textBox.Text, pdfbytes, endex, encStrbase64, rempwd_checkBox.Checked);
                }
                else if (!string.IsNullOrEmpty(encStrbase64) && !string.IsNullOrEmpty(endex))
                {
                    tip_textBox.Text = "加密提交中";
                    // This branch runs only when files is null or an empty list, so ConvertToSig
                    // receives one of those.
                    if (null == pdfbytes || pdfbytes.Count < 1)
                    {
                        pdfbytes = UTCFn.ConvertToSig(files);
                    }

                    // This path always passes false, so the PIN is not remembered regardless of
                    // the checkbox.
                    isSign = KeyUtils.SignEncSignByKey(pwd_textBox.Text, pdfbytes, endex, encStrbase64, false);
                }

                // isSign stays false when none of the branches ran.
                if (isSign)
                {
                    tip_textBox.Text = "操作完成";
                    // On success WS_Login.AllResult is left as "True". On failure it is cleared.
                    WS_Login.AllResult = isSign.ToString();
                }
                else
                {
                    WS_Login.AllResult = string.Empty;
                    tip_textBox.Text = "操作失败";
                    // This delays completion so "操作失败" stays visible for one second before the
                    // window is disposed.
                    Thread.Sleep(1000);
                }
            }
            catch (Exception ex)
            {
                // The caught exception leaves e.Cancel unset and e.Error null, so
                // RunWorkerCompleted still disposes the window, without the one-second pause.
                Globals.logger.Error(ex);
                WS_Login.AllResult = string.Empty;
                tip_textBox.Text = "操作失败";
            }
        }

        private void key_backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The value must stay within 0..Maximum, or setting Value throws.
            key_progressBar.Value = e.ProgressPercentage;
        }

        private void key_backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Cancelled is true only after the empty-PIN return in DoWork, so the form stays open
            // for a retry.
            if (e.Cancelled)
                return;
            try
            {
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
            finally
            {
                // 停止线程
                key_backgroundWorker.CancelAsync();
                // Disposing the worker here means a later click on the same control would use a
                // disposed worker.
                key_backgroundWorker.Dispose();
                // The completed handler closes the hosting window, except after an empty-PIN
                // early return.
                this.TopLevelControl.Dispose();
                // This blocks the UI thread for one second after the window has been disposed.
                Thread.Sleep(1000);
            }

        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// One column and nine rows: hint in row 0, PIN in row 2, remember box in row 4, status
        /// text in row 6, progress bar in row 7, and the button in row 8, which takes the remaining
        /// height.
        /// </summary>
        private void InitializeComponent()
        {
            txson_tableLayoutPanel = new TableLayoutPanel();
            tip_textBox = new TextBox();
            sign_button = new Button();
            tip = new Label();
            pwd_textBox = new TextBox();
            key_progressBar = new ProgressBar();
            key_backgroundWorker = new System.ComponentModel.BackgroundWorker();
            rempwd_checkBox = new CheckBox();
            txson_tableLayoutPanel.SuspendLayout();
            SuspendLayout();
            // 
            // txson_tableLayoutPanel
            // 
            txson_tableLayoutPanel.ColumnCount = 1;
            txson_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            txson_tableLayoutPanel.Controls.Add(tip_textBox, 0, 6);
            txson_tableLayoutPanel.Controls.Add(sign_button, 0, 8);
            txson_tableLayoutPanel.Controls.Add(tip, 0, 0);
            txson_tableLayoutPanel.Controls.Add(pwd_textBox, 0, 2);
            txson_tableLayoutPanel.Controls.Add(key_progressBar, 0, 7);
            txson_tableLayoutPanel.Controls.Add(rempwd_checkBox, 0, 4);
            txson_tableLayoutPanel.Dock = DockStyle.Fill;
            txson_tableLayoutPanel.Location = new Point(0, 0);
            txson_tableLayoutPanel.Margin = new Padding(0);
            txson_tableLayoutPanel.Name = "txson_tableLayoutPanel";
            txson_tableLayoutPanel.RowCount = 9;
            txson_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            txson_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            txson_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            txson_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 5F));
            txson_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            txson_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 5F));
            txson_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            txson_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 10F));
            txson_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            txson_tableLayoutPanel.Size = new Size(320, 220);
            txson_tableLayoutPanel.TabIndex = 2;
            // 
            // tip_textBox
            // 
            tip_textBox.BackColor = Color.White;
            tip_textBox.BorderStyle = BorderStyle.None;
            tip_textBox.Dock = DockStyle.Fill;
            tip_textBox.ForeColor = Color.Red;
            tip_textBox.Location = new Point(60, 103);
            tip_textBox.Margin = new Padding(60, 3, 60, 0);
            tip_textBox.Multiline = true;
            tip_textBox.Name = "tip_textBox";
            tip_textBox.ReadOnly = true;
            tip_textBox.Size = new Size(200, 17);
            tip_textBox.TabIndex = 22;
            tip_textBox.Text = "等待签署...";
            // 
            // sign_button
            // 
            sign_button.BackColor = Color.FromArgb(0, 149, 252);
            sign_button.Dock = DockStyle.Fill;
            sign_button.FlatAppearance.BorderColor = Color.FromArgb(0, 201, 82);
            sign_button.FlatAppearance.BorderSize = 0;
            sign_button.FlatStyle = FlatStyle.Flat;
            sign_button.Font = new Font("黑体", 10.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            sign_button.ForeColor = Color.White;
            sign_button.Location = new Point(60, 150);
            sign_button.Margin = new Padding(60, 20, 60, 20);
            sign_button.Name = "sign_button";
            sign_button.Size = new Size(200, 50);
            sign_button.TabIndex = 21;
            sign_button.Text = "确定签署";
            sign_button.UseVisualStyleBackColor = false;
            sign_button.Click += sign_button_Click;
            // 
            // tip
            // 
            tip.ForeColor = SystemColors.ControlDark;
            tip.Location = new Point(60, 0);
            tip.Margin = new Padding(60, 0, 0, 0);
            tip.Name = "tip";
            tip.Size = new Size(260, 20);
            tip.TabIndex = 1;
            tip.Text = "插上电子钥匙并输入正确PIN码";
            tip.TextAlign = ContentAlignment.BottomLeft;
            // 
            // pwd_textBox
            // 
            pwd_textBox.Dock = DockStyle.Fill;
            pwd_textBox.Font = new Font("黑体", 18F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(134)));
            pwd_textBox.Location = new Point(60, 40);
            pwd_textBox.Margin = new Padding(60, 0, 60, 0);
            pwd_textBox.Multiline = false;
            pwd_textBox.Name = "pwd_textBox";
            pwd_textBox.PasswordChar = '*';
            pwd_textBox.Size = new Size(200, 30);
            pwd_textBox.TabIndex = 2;
            pwd_textBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // key_progressBar
            // 
            key_progressBar.Dock = DockStyle.Fill;
            key_progressBar.Location = new Point(60, 120);
            key_progressBar.Margin = new Padding(60, 0, 60, 0);
            key_progressBar.Name = "key_progressBar";
            key_progressBar.Size = new Size(200, 10);
            key_progressBar.TabIndex = 23;
            key_progressBar.Visible = false;
            // 
            // key_backgroundWorker
            // 
            key_backgroundWorker.DoWork += key_backgroundWorker_DoWork;
            key_backgroundWorker.ProgressChanged += key_backgroundWorker_ProgressChanged;
            key_backgroundWorker.RunWorkerCompleted += key_backgroundWorker_RunWorkerCompleted;
            // 
            // rempwd_checkBox
            // 
            rempwd_checkBox.AutoSize = true;
            rempwd_checkBox.Checked = true;
            rempwd_checkBox.CheckState = CheckState.Checked;
            rempwd_checkBox.Location = new Point(60, 78);
            rempwd_checkBox.Margin = new Padding(60, 3, 0, 0);
            rempwd_checkBox.Name = "rempwd_checkBox";
            rempwd_checkBox.Size = new Size(72, 16);
            rempwd_checkBox.TabIndex = 24;
            rempwd_checkBox.Text = "记住密码";
            rempwd_checkBox.UseVisualStyleBackColor = true;
            // 
            // Key_Sign
            // 
            AutoScaleDimensions = new SizeF(6F, 12F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(txson_tableLayoutPanel);
            Font = new Font("黑体", 12F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(134)));
            Margin = new Padding(0);
            Name = "Key_Sign";
            Size = new Size(320, 220);
            Load += Key_Sign_Load;
            txson_tableLayoutPanel.ResumeLayout(false);
            txson_tableLayoutPanel.PerformLayout();
            ResumeLayout(false);

        }

    }
}
