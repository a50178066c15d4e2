namespace TalreRex.UEnvironment.Controls
{
    partial class UC_CheckIng_Win
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        private void InitializeComponent()
        {
            this.win_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.pic_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.title_pictureBox = new System.Windows.Forms.PictureBox();
            this.tit_label = new System.Windows.Forms.Label();
            this.all_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.n1_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.w1_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.w_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.os3_textBox = new System.Windows.Forms.TextBox();
            this.ok_os_pictureBox = new System.Windows.Forms.PictureBox();
            this.os2_textBox = new System.Windows.Forms.TextBox();
            this.msg1_os_pictureBox = new System.Windows.Forms.PictureBox();
            this.os1_textBox = new System.Windows.Forms.TextBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.net_label = new System.Windows.Forms.Label();
            this.home_os_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.os_label = new System.Windows.Forms.Label();
            this.net_pictureBox = new System.Windows.Forms.PictureBox();
            this.os_pictureBox = new System.Windows.Forms.PictureBox();
            this.n_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.net3_textBox = new System.Windows.Forms.TextBox();
            this.ok_net_pictureBox = new System.Windows.Forms.PictureBox();
            this.net2_textBox = new System.Windows.Forms.TextBox();
            this.msg1_net_pictureBox = new System.Windows.Forms.PictureBox();
            this.net1_textBox = new System.Windows.Forms.TextBox();
            this.line_pictureBox = new System.Windows.Forms.PictureBox();
            this.win_tableLayoutPanel.SuspendLayout();
            this.pic_tableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.title_pictureBox)).BeginInit();
            this.all_tableLayoutPanel.SuspendLayout();
            this.w_tableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ok_os_pictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.msg1_os_pictureBox)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.home_os_tableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.net_pictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.os_pictureBox)).BeginInit();
            this.n_tableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ok_net_pictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.msg1_net_pictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.line_pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // win_tableLayoutPanel
            // 
            this.win_tableLayoutPanel.ColumnCount = 3;
            this.win_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 14F));
            this.win_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.win_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 14F));
            this.win_tableLayoutPanel.Controls.Add(this.pic_tableLayoutPanel, 1, 1);
            this.win_tableLayoutPanel.Controls.Add(this.all_tableLayoutPanel, 1, 3);
            this.win_tableLayoutPanel.Controls.Add(this.line_pictureBox, 1, 5);
            this.win_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.win_tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.win_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.win_tableLayoutPanel.Name = "win_tableLayoutPanel";
            this.win_tableLayoutPanel.RowCount = 6;
            this.win_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.win_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.win_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.win_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 110F));
            this.win_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.win_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 2F));
            this.win_tableLayoutPanel.Size = new System.Drawing.Size(878, 172);
            this.win_tableLayoutPanel.TabIndex = 0;
            // 
            // pic_tableLayoutPanel
            // 
            this.pic_tableLayoutPanel.ColumnCount = 2;
            this.pic_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.pic_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.pic_tableLayoutPanel.Controls.Add(this.title_pictureBox, 0, 0);
            this.pic_tableLayoutPanel.Controls.Add(this.tit_label, 1, 0);
            this.pic_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pic_tableLayoutPanel.Location = new System.Drawing.Point(14, 10);
            this.pic_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.pic_tableLayoutPanel.Name = "pic_tableLayoutPanel";
            this.pic_tableLayoutPanel.RowCount = 1;
            this.pic_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.pic_tableLayoutPanel.Size = new System.Drawing.Size(850, 20);
            this.pic_tableLayoutPanel.TabIndex = 0;
            // 
            // title_pictureBox
            // 
            this.title_pictureBox.Image = global::TalreRex.Properties.Resources.椭圆_33;
            this.title_pictureBox.Location = new System.Drawing.Point(0, 0);
            this.title_pictureBox.Margin = new System.Windows.Forms.Padding(0);
            this.title_pictureBox.Name = "title_pictureBox";
            this.title_pictureBox.Size = new System.Drawing.Size(20, 20);
            this.title_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.title_pictureBox.TabIndex = 0;
            this.title_pictureBox.TabStop = false;
            // 
            // tit_label
            // 
            this.tit_label.AutoSize = true;
            this.tit_label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tit_label.Location = new System.Drawing.Point(20, 0);
            this.tit_label.Margin = new System.Windows.Forms.Padding(0);
            this.tit_label.Name = "tit_label";
            this.tit_label.Size = new System.Drawing.Size(830, 20);
            this.tit_label.TabIndex = 1;
            this.tit_label.Text = "系统软件检测  -  共2项";
            this.tit_label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // all_tableLayoutPanel
            // 
            this.all_tableLayoutPanel.ColumnCount = 6;
            this.all_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 110F));
            this.all_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 170F));
            this.all_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 110F));
            this.all_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 170F));
            this.all_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 110F));
            this.all_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 180F));
            this.all_tableLayoutPanel.Controls.Add(this.n1_tableLayoutPanel, 3, 1);
            this.all_tableLayoutPanel.Controls.Add(this.w1_tableLayoutPanel, 1, 1);
            this.all_tableLayoutPanel.Controls.Add(this.w_tableLayoutPanel, 1, 0);
            this.all_tableLayoutPanel.Controls.Add(this.tableLayoutPanel1, 2, 1);
            this.all_tableLayoutPanel.Controls.Add(this.home_os_tableLayoutPanel, 0, 1);
            this.all_tableLayoutPanel.Controls.Add(this.net_pictureBox, 2, 0);
            this.all_tableLayoutPanel.Controls.Add(this.os_pictureBox, 0, 0);
            this.all_tableLayoutPanel.Controls.Add(this.n_tableLayoutPanel, 3, 0);
            this.all_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.all_tableLayoutPanel.Location = new System.Drawing.Point(14, 50);
            this.all_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.all_tableLayoutPanel.Name = "all_tableLayoutPanel";
            this.all_tableLayoutPanel.RowCount = 2;
            this.all_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.all_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.all_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.all_tableLayoutPanel.Size = new System.Drawing.Size(850, 110);
            this.all_tableLayoutPanel.TabIndex = 1;
            // 
            // n1_tableLayoutPanel
            // 
            this.n1_tableLayoutPanel.ColumnCount = 2;
            this.n1_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.n1_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.n1_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.n1_tableLayoutPanel.Location = new System.Drawing.Point(390, 80);
            this.n1_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.n1_tableLayoutPanel.Name = "n1_tableLayoutPanel";
            this.n1_tableLayoutPanel.RowCount = 1;
            this.n1_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.n1_tableLayoutPanel.Size = new System.Drawing.Size(170, 30);
            this.n1_tableLayoutPanel.TabIndex = 15;
            // 
            // w1_tableLayoutPanel
            // 
            this.w1_tableLayoutPanel.ColumnCount = 2;
            this.w1_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.w1_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.w1_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.w1_tableLayoutPanel.Location = new System.Drawing.Point(110, 80);
            this.w1_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.w1_tableLayoutPanel.Name = "w1_tableLayoutPanel";
            this.w1_tableLayoutPanel.RowCount = 1;
            this.w1_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.w1_tableLayoutPanel.Size = new System.Drawing.Size(170, 30);
            this.w1_tableLayoutPanel.TabIndex = 13;
            // 
            // w_tableLayoutPanel
            // 
            this.w_tableLayoutPanel.ColumnCount = 2;
            this.w_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.w_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.w_tableLayoutPanel.Controls.Add(this.os3_textBox, 1, 2);
            this.w_tableLayoutPanel.Controls.Add(this.ok_os_pictureBox, 0, 2);
            this.w_tableLayoutPanel.Controls.Add(this.os2_textBox, 3, 1);
            this.w_tableLayoutPanel.Controls.Add(this.msg1_os_pictureBox, 0, 0);
            this.w_tableLayoutPanel.Controls.Add(this.os1_textBox, 1, 0);
            this.w_tableLayoutPanel.Location = new System.Drawing.Point(110, 0);
            this.w_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.w_tableLayoutPanel.Name = "w_tableLayoutPanel";
            this.w_tableLayoutPanel.RowCount = 3;
            this.w_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 45F));
            this.w_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            this.w_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.w_tableLayoutPanel.Size = new System.Drawing.Size(170, 80);
            this.w_tableLayoutPanel.TabIndex = 10;
            // 
            // os3_textBox
            // 
            this.os3_textBox.BackColor = System.Drawing.Color.White;
            this.os3_textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.os3_textBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.os3_textBox.Location = new System.Drawing.Point(30, 59);
            this.os3_textBox.Margin = new System.Windows.Forms.Padding(0, 9, 0, 0);
            this.os3_textBox.Name = "os3_textBox";
            this.os3_textBox.ReadOnly = true;
            this.os3_textBox.Size = new System.Drawing.Size(140, 15);
            this.os3_textBox.TabIndex = 11;
            this.os3_textBox.Text = "尚未检测";
            this.os3_textBox.Click += new System.EventHandler(this.os_label_Click);
            this.os3_textBox.MouseHover += new System.EventHandler(this.os3_textBox_MouseHover);
            // 
            // ok_os_pictureBox
            // 
            this.ok_os_pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ok_os_pictureBox.Image = global::TalreRex.Properties.Resources.ask;
            this.ok_os_pictureBox.Location = new System.Drawing.Point(0, 50);
            this.ok_os_pictureBox.Margin = new System.Windows.Forms.Padding(0);
            this.ok_os_pictureBox.Name = "ok_os_pictureBox";
            this.ok_os_pictureBox.Size = new System.Drawing.Size(30, 30);
            this.ok_os_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.ok_os_pictureBox.TabIndex = 10;
            this.ok_os_pictureBox.TabStop = false;
            // 
            // os2_textBox
            // 
            this.os2_textBox.BackColor = System.Drawing.Color.White;
            this.os2_textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.os2_textBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.os2_textBox.Location = new System.Drawing.Point(30, 45);
            this.os2_textBox.Margin = new System.Windows.Forms.Padding(0);
            this.os2_textBox.Multiline = true;
            this.os2_textBox.Name = "os2_textBox";
            this.os2_textBox.ReadOnly = true;
            this.os2_textBox.Size = new System.Drawing.Size(140, 5);
            this.os2_textBox.TabIndex = 9;
            this.os2_textBox.Visible = false;
            this.os2_textBox.MouseHover += new System.EventHandler(this.os2_textBox_MouseHover);
            // 
            // msg1_os_pictureBox
            // 
            this.msg1_os_pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.msg1_os_pictureBox.Image = global::TalreRex.Properties.Resources.msg;
            this.msg1_os_pictureBox.Location = new System.Drawing.Point(0, 0);
            this.msg1_os_pictureBox.Margin = new System.Windows.Forms.Padding(0);
            this.msg1_os_pictureBox.Name = "msg1_os_pictureBox";
            this.msg1_os_pictureBox.Size = new System.Drawing.Size(30, 45);
            this.msg1_os_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.msg1_os_pictureBox.TabIndex = 6;
            this.msg1_os_pictureBox.TabStop = false;
            this.msg1_os_pictureBox.MouseHover += new System.EventHandler(this.os1_textBox_MouseHover);
            // 
            // os1_textBox
            // 
            this.os1_textBox.BackColor = System.Drawing.Color.White;
            this.os1_textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.os1_textBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.os1_textBox.Location = new System.Drawing.Point(30, 15);
            this.os1_textBox.Margin = new System.Windows.Forms.Padding(0, 15, 0, 0);
            this.os1_textBox.Name = "os1_textBox";
            this.os1_textBox.ReadOnly = true;
            this.os1_textBox.Size = new System.Drawing.Size(140, 15);
            this.os1_textBox.TabIndex = 8;
            this.os1_textBox.MouseHover += new System.EventHandler(this.os1_textBox_MouseHover);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Controls.Add(this.net_label, 1, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(280, 80);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(110, 30);
            this.tableLayoutPanel1.TabIndex = 6;
            // 
            // net_label
            // 
            this.net_label.AutoSize = true;
            this.net_label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.net_label.Font = new System.Drawing.Font("黑体", 13F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.net_label.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(171)))), ((int)(((byte)(0)))));
            this.net_label.Location = new System.Drawing.Point(20, 0);
            this.net_label.Margin = new System.Windows.Forms.Padding(0);
            this.net_label.Name = "net_label";
            this.net_label.Size = new System.Drawing.Size(70, 30);
            this.net_label.TabIndex = 2;
            this.net_label.Text = "NET环境";
            this.net_label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.net_label.Click += new System.EventHandler(this.net_label_Click);
            // 
            // home_os_tableLayoutPanel
            // 
            this.home_os_tableLayoutPanel.ColumnCount = 3;
            this.home_os_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.home_os_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.home_os_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.home_os_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.home_os_tableLayoutPanel.Controls.Add(this.os_label, 1, 0);
            this.home_os_tableLayoutPanel.Location = new System.Drawing.Point(0, 80);
            this.home_os_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.home_os_tableLayoutPanel.Name = "home_os_tableLayoutPanel";
            this.home_os_tableLayoutPanel.RowCount = 1;
            this.home_os_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.home_os_tableLayoutPanel.Size = new System.Drawing.Size(110, 30);
            this.home_os_tableLayoutPanel.TabIndex = 5;
            // 
            // os_label
            // 
            this.os_label.AutoSize = true;
            this.os_label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.os_label.Font = new System.Drawing.Font("黑体", 13F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.os_label.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(171)))), ((int)(((byte)(0)))));
            this.os_label.Location = new System.Drawing.Point(20, 0);
            this.os_label.Margin = new System.Windows.Forms.Padding(0);
            this.os_label.Name = "os_label";
            this.os_label.Size = new System.Drawing.Size(70, 30);
            this.os_label.TabIndex = 2;
            this.os_label.Text = "操作系统";
            this.os_label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.os_label.Click += new System.EventHandler(this.os_label_Click);
            // 
            // net_pictureBox
            // 
            this.net_pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.net_pictureBox.Image = global::TalreRex.Properties.Resources.testing_client_2;
            this.net_pictureBox.Location = new System.Drawing.Point(300, 5);
            this.net_pictureBox.Margin = new System.Windows.Forms.Padding(20, 5, 20, 5);
            this.net_pictureBox.Name = "net_pictureBox";
            this.net_pictureBox.Size = new System.Drawing.Size(70, 70);
            this.net_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.net_pictureBox.TabIndex = 2;
            this.net_pictureBox.TabStop = false;
            this.net_pictureBox.Click += new System.EventHandler(this.net_label_Click);
            // 
            // os_pictureBox
            // 
            this.os_pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.os_pictureBox.Image = global::TalreRex.Properties.Resources.testing_win_2;
            this.os_pictureBox.Location = new System.Drawing.Point(20, 5);
            this.os_pictureBox.Margin = new System.Windows.Forms.Padding(20, 5, 20, 5);
            this.os_pictureBox.Name = "os_pictureBox";
            this.os_pictureBox.Size = new System.Drawing.Size(70, 70);
            this.os_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.os_pictureBox.TabIndex = 0;
            this.os_pictureBox.TabStop = false;
            this.os_pictureBox.Click += new System.EventHandler(this.os_label_Click);
            // 
            // n_tableLayoutPanel
            // 
            this.n_tableLayoutPanel.ColumnCount = 2;
            this.n_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.n_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.n_tableLayoutPanel.Controls.Add(this.net3_textBox, 1, 2);
            this.n_tableLayoutPanel.Controls.Add(this.ok_net_pictureBox, 0, 2);
            this.n_tableLayoutPanel.Controls.Add(this.net2_textBox, 3, 1);
            this.n_tableLayoutPanel.Controls.Add(this.msg1_net_pictureBox, 0, 0);
            this.n_tableLayoutPanel.Controls.Add(this.net1_textBox, 1, 0);
            this.n_tableLayoutPanel.Location = new System.Drawing.Point(390, 0);
            this.n_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.n_tableLayoutPanel.Name = "n_tableLayoutPanel";
            this.n_tableLayoutPanel.RowCount = 3;
            this.n_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 45F));
            this.n_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            this.n_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.n_tableLayoutPanel.Size = new System.Drawing.Size(170, 80);
            this.n_tableLayoutPanel.TabIndex = 14;
            // 
            // net3_textBox
            // 
            this.net3_textBox.BackColor = System.Drawing.Color.White;
            this.net3_textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.net3_textBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.net3_textBox.Location = new System.Drawing.Point(30, 59);
            this.net3_textBox.Margin = new System.Windows.Forms.Padding(0, 9, 0, 0);
            this.net3_textBox.Name = "net3_textBox";
            this.net3_textBox.ReadOnly = true;
            this.net3_textBox.Size = new System.Drawing.Size(140, 15);
            this.net3_textBox.TabIndex = 11;
            this.net3_textBox.Text = "尚未检测";
            this.net3_textBox.Click += new System.EventHandler(this.net_label_Click);
            this.net3_textBox.MouseHover += new System.EventHandler(this.net3_textBox_MouseHover);
            // 
            // ok_net_pictureBox
            // 
            this.ok_net_pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ok_net_pictureBox.Image = global::TalreRex.Properties.Resources.ask;
            this.ok_net_pictureBox.Location = new System.Drawing.Point(0, 50);
            this.ok_net_pictureBox.Margin = new System.Windows.Forms.Padding(0);
            this.ok_net_pictureBox.Name = "ok_net_pictureBox";
            this.ok_net_pictureBox.Size = new System.Drawing.Size(30, 30);
            this.ok_net_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.ok_net_pictureBox.TabIndex = 10;
            this.ok_net_pictureBox.TabStop = false;
            // 
            // net2_textBox
            // 
            this.net2_textBox.BackColor = System.Drawing.Color.White;
            this.net2_textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.net2_textBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.net2_textBox.Location = new System.Drawing.Point(30, 45);
            this.net2_textBox.Margin = new System.Windows.Forms.Padding(0);
            this.net2_textBox.Multiline = true;
            this.net2_textBox.Name = "net2_textBox";
            this.net2_textBox.ReadOnly = true;
            this.net2_textBox.Size = new System.Drawing.Size(140, 5);
            this.net2_textBox.TabIndex = 9;
            this.net2_textBox.Visible = false;
            this.net2_textBox.MouseHover += new System.EventHandler(this.net2_textBox_MouseHover);
            // 
            // msg1_net_pictureBox
            // 
            this.msg1_net_pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.msg1_net_pictureBox.Image = global::TalreRex.Properties.Resources.msg;
            this.msg1_net_pictureBox.Location = new System.Drawing.Point(0, 0);
            this.msg1_net_pictureBox.Margin = new System.Windows.Forms.Padding(0);
            this.msg1_net_pictureBox.Name = "msg1_net_pictureBox";
            this.msg1_net_pictureBox.Size = new System.Drawing.Size(30, 45);
            this.msg1_net_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.msg1_net_pictureBox.TabIndex = 6;
            this.msg1_net_pictureBox.TabStop = false;
            this.msg1_net_pictureBox.MouseHover += new System.EventHandler(this.net1_textBox_MouseHover);
            // 
            // net1_textBox
            // 
            this.net1_textBox.BackColor = System.Drawing.Color.White;
            this.net1_textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.net1_textBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.net1_textBox.Location = new System.Drawing.Point(30, 15);
            this.net1_textBox.Margin = new System.Windows.Forms.Padding(0, 15, 0, 0);
            this.net1_textBox.Name = "net1_textBox";
            this.net1_textBox.ReadOnly = true;
            this.net1_textBox.Size = new System.Drawing.Size(140, 15);
            this.net1_textBox.TabIndex = 8;
            this.net1_textBox.MouseHover += new System.EventHandler(this.net1_textBox_MouseHover);
            // 
            // line_pictureBox
            // 
            this.line_pictureBox.BackgroundImage = global::TalreRex.Properties.Resources.line_all;
            this.line_pictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.line_pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.line_pictureBox.Location = new System.Drawing.Point(14, 170);
            this.line_pictureBox.Margin = new System.Windows.Forms.Padding(0);
            this.line_pictureBox.Name = "line_pictureBox";
            this.line_pictureBox.Size = new System.Drawing.Size(850, 2);
            this.line_pictureBox.TabIndex = 2;
            this.line_pictureBox.TabStop = false;
            // 
            // UC_CheckIng_Win
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.win_tableLayoutPanel);
            this.Font = new System.Drawing.Font("黑体", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "UC_CheckIng_Win";
            this.Size = new System.Drawing.Size(878, 172);
            this.Load += new System.EventHandler(this.UC_CheckIng_Win_Load);
            this.win_tableLayoutPanel.ResumeLayout(false);
            this.pic_tableLayoutPanel.ResumeLayout(false);
            this.pic_tableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.title_pictureBox)).EndInit();
            this.all_tableLayoutPanel.ResumeLayout(false);
            this.w_tableLayoutPanel.ResumeLayout(false);
            this.w_tableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ok_os_pictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.msg1_os_pictureBox)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.home_os_tableLayoutPanel.ResumeLayout(false);
            this.home_os_tableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.net_pictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.os_pictureBox)).EndInit();
            this.n_tableLayoutPanel.ResumeLayout(false);
            this.n_tableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ok_net_pictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.msg1_net_pictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.line_pictureBox)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel win_tableLayoutPanel;
        private System.Windows.Forms.TableLayoutPanel pic_tableLayoutPanel;
        private System.Windows.Forms.PictureBox title_pictureBox;
        private System.Windows.Forms.Label tit_label;
        private System.Windows.Forms.TableLayoutPanel all_tableLayoutPanel;
        private System.Windows.Forms.PictureBox os_pictureBox;
        private System.Windows.Forms.PictureBox net_pictureBox;
        private System.Windows.Forms.PictureBox line_pictureBox;
        private System.Windows.Forms.TableLayoutPanel home_os_tableLayoutPanel;
        private System.Windows.Forms.Label os_label;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Label net_label;
        private System.Windows.Forms.TableLayoutPanel w_tableLayoutPanel;
        private System.Windows.Forms.TextBox os2_textBox;
        private System.Windows.Forms.PictureBox msg1_os_pictureBox;
        private System.Windows.Forms.TextBox os1_textBox;
        private System.Windows.Forms.TableLayoutPanel w1_tableLayoutPanel;
        private System.Windows.Forms.TableLayoutPanel n_tableLayoutPanel;
        private System.Windows.Forms.TextBox net2_textBox;
        private System.Windows.Forms.PictureBox msg1_net_pictureBox;
        private System.Windows.Forms.TextBox net1_textBox;
        private System.Windows.Forms.TableLayoutPanel n1_tableLayoutPanel;
        private System.Windows.Forms.TextBox os3_textBox;
        private System.Windows.Forms.PictureBox ok_os_pictureBox;
        private System.Windows.Forms.TextBox net3_textBox;
        private System.Windows.Forms.PictureBox ok_net_pictureBox;
    }
}
