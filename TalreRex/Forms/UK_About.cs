using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using TalreRex.Entities;
using UGlobals = Pridevio.Entities.UECfgs;

using Pridevio.Entities;
using TalreRex.Utils;

namespace TalreRex.Forms
{
    /// <summary>
    /// Borderless About box. It is dragged by its dark title bar and placed near the bottom-right
    /// of the primary screen's working area when it loads.
    /// </summary>
    public class UK_About : Form
    {
        /// <summary>
        /// 记录鼠标退下时在屏幕中的坐标
        /// </summary>
        private Point mouseOff;
        /// <summary>
        /// True only between a left-button press and its release on the title bar.
        /// </summary>
        private bool leftFlag;
        private IContainer components = null;
        private TableLayoutPanel tableLayoutPanel4;
        private PictureBox pictureBox4;
        public Label label1;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.Timer timer2;
        private PictureBox pblogo;
        private TableLayoutPanel tableLayoutPanel5;
        private Label lblSite;
        private Label lblCoypright;
        private Label lblVer;
        private Label lblProduct;
        /// <summary>
        /// The product name for lblProduct; UK_About_Load may append the CBit suffix to it before
        /// display.
        /// </summary>
        private string softname = string.Empty;
        private string version = string.Empty;
        public UK_About()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Keeps the name and version for UK_About_Load to show.
        /// </summary>
        public UK_About(string softname, string version, string copyright, string site)
        {
            InitializeComponent();
            this.softname = softname;
            this.version = version;
        }
        public UK_About(string softname, string version)
        {
            InitializeComponent();
            this.softname = softname;
            this.version = version;
            // Client type "TES20" replaces the default logo.
            if (UGlobals.ClientType == "TES20")
            {
                this.pblogo.Image = Properties.Resources.logo_tec_48;
            }
        }

        /// <summary>
        /// 重定位窗体的位置
        /// </summary>
        private void ResetLocation(int offset)
        {
            // Example: a 1920x1040 working area, a 400x200 form and an offset of 5 give a location
            // of (1515, 835).
            int x = Screen.PrimaryScreen.WorkingArea.Size.Width - this.Width - offset;
            int y = Screen.PrimaryScreen.WorkingArea.Size.Height - this.Height - offset;
            Point tmpPoint = new Point(x, y);
            this.PointToScreen(tmpPoint);
            this.Location = tmpPoint;
        }

        private void UK_About_Load(object sender, EventArgs e)
        {
            this.ResetLocation(5);
            if (!string.IsNullOrEmpty(UECfgs.CBit))
            {
                // Example: a CBit of "64" appends "64位" to the product name.
                softname += UECfgs.CBit + "位";
            }
            // The ® mark is shown only when CheckAuthCode returns true.
            if (MainForm_Utils.CheckAuthCode())
            {
                this.lblProduct.Text = softname + " ®";
            }
            else
            {
                this.lblProduct.Text = softname;
            }
            // Shows build 1 when ProductVersion is empty.
            int build = 1;
            if (!String.IsNullOrEmpty(UGlobals.ProductVersion))
            {
                // ProductVersion must be a string System.Version accepts, with two to four parts;
                // anything else makes this constructor throw. With only two or three parts the
                // revision is -1 and MinorRevision also gives -1, so "2.1" shows build -1.
                var ver = new System.Version(UGlobals.ProductVersion);
                if (ver != null)
                {
                    // MinorRevision is the low 16 bits of the revision. For example, "2.1.0.65537"
                    // has revision 65537 and shows build 1.
                    build = ver.MinorRevision;
                }
            }
            // version comes from the constructor, so the parameterless constructor shows an empty
            // version here.
            this.lblVer.Text = string.Format("产品版本：{0}  (build:{1})", this.version, build);
            // Both texts come from Properties.Settings (PRODCOMP and PRODSITE); PRODSITE is the
            // same value lblSite_Click opens.
            this.lblCoypright.Text = string.Format("版权所有：© {0}",Properties.Settings.Default.PRODCOMP);
            this.lblSite.Text = string.Format("产品官网：{0}",Properties.Settings.Default.PRODSITE);
        }

        private void button2_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void pictureBox4_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void tableLayoutPanel4_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Stores the negated press point inside the panel. Adding it to the screen cursor
                // position keeps the same grab point, so a press at (50,10) with the cursor at
                // (600,300) puts the form at (550,290).
                this.mouseOff = new Point(-e.X, -e.Y);
                this.leftFlag = true;
            }
        }

        /// <summary>
        /// Moves the form only while leftFlag is set; mouse moves without a prior left press on the
        /// panel are ignored.
        /// </summary>
        private void tableLayoutPanel4_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.leftFlag)
            {
                Point mouseSet = Control.MousePosition;
                mouseSet.Offset(this.mouseOff.X, this.mouseOff.Y);
                this.Location = mouseSet;
            }
        }

        /// <summary>
        /// Ends the drag and repaints; a release with no drag in progress does nothing.
        /// </summary>
        private void tableLayoutPanel4_MouseUp(object sender, MouseEventArgs e)
        {
            if (this.leftFlag)
            {
                leftFlag = false;
                this.Refresh();
            }
        }

        private void lblSite_Click(object sender, EventArgs e)
        {
            // Opens the configured site with the shell's default handler.
            System.Diagnostics.Process.Start(Properties.Settings.Default.PRODSITE);
        }

        /// <summary>
        /// Disposing components also disposes timer1 and timer2, which InitializeComponent created
        /// inside that container.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a 400x200 form with no border, no taskbar button and no minimize or maximize box.
        /// The dark 30-pixel title row holds label1 and the 30-pixel close icon. The drag handlers
        /// are attached to that panel only, so presses on the label or icon do not move the form.
        /// The logo sits beside four stacked labels that UK_About_Load fills.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.tableLayoutPanel4 = new TableLayoutPanel();
            this.pictureBox4 = new PictureBox();
            this.label1 = new Label();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.pblogo = new PictureBox();
            this.tableLayoutPanel5 = new TableLayoutPanel();
            this.lblSite = new Label();
            this.lblCoypright = new Label();
            this.lblVer = new Label();
            this.lblProduct = new Label();
            this.tableLayoutPanel3 = new TableLayoutPanel();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.timer2 = new System.Windows.Forms.Timer(this.components);
            this.tableLayoutPanel4.SuspendLayout();
            ((ISupportInitialize)(this.pictureBox4)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            ((ISupportInitialize)(this.pblogo)).BeginInit();
            this.tableLayoutPanel5.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel4
            // 
            this.tableLayoutPanel4.BackColor = Color.FromArgb(80, 80, 80);
            this.tableLayoutPanel4.ColumnCount = 2;
            this.tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanel4.Controls.Add(this.pictureBox4, 1, 0);
            this.tableLayoutPanel4.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel4.Dock = DockStyle.Fill;
            this.tableLayoutPanel4.Location = new Point(0, 0);
            this.tableLayoutPanel4.Margin = new Padding(0);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            this.tableLayoutPanel4.RowCount = 1;
            this.tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            this.tableLayoutPanel4.Size = new Size(400, 30);
            this.tableLayoutPanel4.TabIndex = 7;
            this.tableLayoutPanel4.MouseDown += new MouseEventHandler(this.tableLayoutPanel4_MouseDown);
            this.tableLayoutPanel4.MouseMove += new MouseEventHandler(this.tableLayoutPanel4_MouseMove);
            this.tableLayoutPanel4.MouseUp += new MouseEventHandler(this.tableLayoutPanel4_MouseUp);
            // 
            // pictureBox4
            // 
            this.pictureBox4.BackColor = Color.FromArgb(80, 80, 80);
            this.pictureBox4.Dock = DockStyle.Fill;
            this.pictureBox4.Image = Properties.Resources.close;
            this.pictureBox4.Location = new Point(370, 0);
            this.pictureBox4.Margin = new Padding(0);
            this.pictureBox4.Name = "pictureBox4";
            this.pictureBox4.Size = new Size(30, 30);
            this.pictureBox4.TabIndex = 0;
            this.pictureBox4.TabStop = false;
            this.pictureBox4.Click += new EventHandler(this.pictureBox4_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.BackColor = Color.FromArgb(80, 80, 80);
            this.label1.Font = new Font("黑体", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            this.label1.ForeColor = Color.White;
            this.label1.Location = new Point(3, 5);
            this.label1.Margin = new Padding(3, 5, 3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new Size(31, 12);
            this.label1.TabIndex = 1;
            this.label1.Text = "关于";
            this.label1.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 55F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.pblogo, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel5, 1, 0);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 40);
            this.tableLayoutPanel1.Margin = new Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 110F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 110F));
            this.tableLayoutPanel1.Size = new Size(400, 140);
            this.tableLayoutPanel1.TabIndex = 6;
            // 
            // pblogo
            // 
            this.pblogo.Image = Properties.Resources.logo_DL;
            this.pblogo.Location = new Point(0, 0);
            this.pblogo.Margin = new Padding(0);
            this.pblogo.Name = "pblogo";
            this.pblogo.Size = new Size(55, 55);
            this.pblogo.SizeMode = PictureBoxSizeMode.CenterImage;
            this.pblogo.TabIndex = 0;
            this.pblogo.TabStop = false;
            // 
            // tableLayoutPanel5
            // 
            this.tableLayoutPanel5.ColumnCount = 1;
            this.tableLayoutPanel5.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel5.Controls.Add(this.lblSite, 0, 3);
            this.tableLayoutPanel5.Controls.Add(this.lblCoypright, 0, 2);
            this.tableLayoutPanel5.Controls.Add(this.lblVer, 0, 1);
            this.tableLayoutPanel5.Controls.Add(this.lblProduct, 0, 0);
            this.tableLayoutPanel5.Dock = DockStyle.Fill;
            this.tableLayoutPanel5.Location = new Point(55, 0);
            this.tableLayoutPanel5.Margin = new Padding(0);
            this.tableLayoutPanel5.Name = "tableLayoutPanel5";
            this.tableLayoutPanel5.RowCount = 4;
            this.tableLayoutPanel5.RowStyles.Add(new RowStyle(SizeType.Absolute, 25F));
            this.tableLayoutPanel5.RowStyles.Add(new RowStyle(SizeType.Absolute, 25F));
            this.tableLayoutPanel5.RowStyles.Add(new RowStyle(SizeType.Absolute, 25F));
            this.tableLayoutPanel5.RowStyles.Add(new RowStyle(SizeType.Absolute, 35F));
            this.tableLayoutPanel5.Size = new Size(345, 140);
            this.tableLayoutPanel5.TabIndex = 1;
            // 
            // lblSite
            // 
            this.lblSite.BackColor = Color.Transparent;
            this.lblSite.Cursor = Cursors.Hand;
            this.lblSite.Font = new Font("黑体", 13F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(134)));
            this.lblSite.ForeColor = Color.Black;
            this.lblSite.Location = new Point(0, 75);
            this.lblSite.Margin = new Padding(0);
            this.lblSite.Name = "lblSite";
            this.lblSite.Size = new Size(345, 25);
            this.lblSite.TabIndex = 8;
            this.lblSite.Text = "产品官网：";
            this.lblSite.TextAlign = ContentAlignment.MiddleLeft;
            this.lblSite.Click += new EventHandler(this.lblSite_Click);
            // 
            // lblCoypright
            // 
            this.lblCoypright.BackColor = Color.Transparent;
            this.lblCoypright.Font = new Font("黑体", 13F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(134)));
            this.lblCoypright.ForeColor = Color.Black;
            this.lblCoypright.Location = new Point(0, 50);
            this.lblCoypright.Margin = new Padding(0);
            this.lblCoypright.Name = "lblCoypright";
            this.lblCoypright.Size = new Size(345, 25);
            this.lblCoypright.TabIndex = 7;
            this.lblCoypright.Text = "版权所有：© ";
            this.lblCoypright.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblVer
            // 
            this.lblVer.BackColor = Color.Transparent;
            this.lblVer.Font = new Font("黑体", 13F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(134)));
            this.lblVer.ForeColor = Color.Black;
            this.lblVer.Location = new Point(0, 25);
            this.lblVer.Margin = new Padding(0);
            this.lblVer.Name = "lblVer";
            this.lblVer.Size = new Size(345, 25);
            this.lblVer.TabIndex = 6;
            this.lblVer.Text = "产品版本：";
            this.lblVer.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblProduct
            // 
            this.lblProduct.BackColor = Color.Transparent;
            this.lblProduct.Font = new Font("黑体", 13F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(134)));
            this.lblProduct.ForeColor = Color.Black;
            this.lblProduct.Location = new Point(0, 0);
            this.lblProduct.Margin = new Padding(0);
            this.lblProduct.Name = "lblProduct";
            this.lblProduct.Size = new Size(345, 25);
            this.lblProduct.TabIndex = 5;
            this.lblProduct.Text = "TalreRex";
            this.lblProduct.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.AutoSize = true;
            this.tableLayoutPanel3.BackColor = Color.White;
            this.tableLayoutPanel3.ColumnCount = 1;
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel3.Controls.Add(this.tableLayoutPanel1, 0, 2);
            this.tableLayoutPanel3.Controls.Add(this.tableLayoutPanel4, 0, 0);
            this.tableLayoutPanel3.Dock = DockStyle.Fill;
            this.tableLayoutPanel3.Location = new Point(0, 0);
            this.tableLayoutPanel3.Margin = new Padding(0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 4;
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Absolute, 10F));
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel3.Size = new Size(400, 200);
            this.tableLayoutPanel3.TabIndex = 8;
            // 
            // timer2
            // 
            this.timer2.Enabled = true;
            this.timer2.Interval = 1000;
            // 
            // UK_About
            // 
            this.AutoScaleDimensions = new SizeF(9F, 17F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(400, 200);
            this.Controls.Add(this.tableLayoutPanel3);
            this.Font = new Font("黑体", 13F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.FormBorderStyle = FormBorderStyle.None;
            this.Margin = new Padding(5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UK_About";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "关于";
            this.Load += new EventHandler(this.UK_About_Load);
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel4.PerformLayout();
            ((ISupportInitialize)(this.pictureBox4)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            ((ISupportInitialize)(this.pblogo)).EndInit();
            this.tableLayoutPanel5.ResumeLayout(false);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
