namespace TalreRex.UEnvironment.Controls
{
    partial class UC_CheckIng_Office
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.tit_label = new System.Windows.Forms.Label();
            this.office_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.pic_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.title_pictureBox = new System.Windows.Forms.PictureBox();
            this.all_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.w1_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.wps3_textBox = new System.Windows.Forms.TextBox();
            this.ok_wps_pictureBox = new System.Windows.Forms.PictureBox();
            this.o1_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.o_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.off3_textBox = new System.Windows.Forms.TextBox();
            this.ok_off_pictureBox = new System.Windows.Forms.PictureBox();
            this.off2_textBox = new System.Windows.Forms.TextBox();
            this.msg1_off_pictureBox = new System.Windows.Forms.PictureBox();
            this.off1_textBox = new System.Windows.Forms.TextBox();
            this.home_wps_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.wps_label = new System.Windows.Forms.Label();
            this.home_off_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.off_label = new System.Windows.Forms.Label();
            this.wps_pictureBox = new System.Windows.Forms.PictureBox();
            this.off_pictureBox = new System.Windows.Forms.PictureBox();
            this.line_pictureBox = new System.Windows.Forms.PictureBox();
            this.office_tableLayoutPanel.SuspendLayout();
            this.pic_tableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.title_pictureBox)).BeginInit();
            this.all_tableLayoutPanel.SuspendLayout();
            this.w1_tableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ok_wps_pictureBox)).BeginInit();
            this.o_tableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ok_off_pictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.msg1_off_pictureBox)).BeginInit();
            this.home_wps_tableLayoutPanel.SuspendLayout();
            this.home_off_tableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.wps_pictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.off_pictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.line_pictureBox)).BeginInit();
            this.SuspendLayout();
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
            this.tit_label.Text = "office环境检测  -  共1项";
            this.tit_label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // office_tableLayoutPanel
            // 
            this.office_tableLayoutPanel.ColumnCount = 3;
            this.office_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 14F));
            this.office_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.office_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 14F));
            this.office_tableLayoutPanel.Controls.Add(this.pic_tableLayoutPanel, 1, 1);
            this.office_tableLayoutPanel.Controls.Add(this.all_tableLayoutPanel, 1, 3);
            this.office_tableLayoutPanel.Controls.Add(this.line_pictureBox, 1, 5);
            this.office_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.office_tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.office_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.office_tableLayoutPanel.Name = "office_tableLayoutPanel";
            this.office_tableLayoutPanel.RowCount = 6;
            this.office_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.office_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.office_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.office_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 110F));
            this.office_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.office_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 2F));
            this.office_tableLayoutPanel.Size = new System.Drawing.Size(878, 172);
            this.office_tableLayoutPanel.TabIndex = 1;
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
            // all_tableLayoutPanel
            // 
            this.all_tableLayoutPanel.ColumnCount = 6;
            this.all_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 110F));
            this.all_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 170F));
            this.all_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 110F));
            this.all_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 170F));
            this.all_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 110F));
            this.all_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 180F));
            this.all_tableLayoutPanel.Controls.Add(this.w1_tableLayoutPanel, 3, 1);
            this.all_tableLayoutPanel.Controls.Add(this.o1_tableLayoutPanel, 1, 1);
            this.all_tableLayoutPanel.Controls.Add(this.o_tableLayoutPanel, 1, 0);
            this.all_tableLayoutPanel.Controls.Add(this.home_wps_tableLayoutPanel, 2, 1);
            this.all_tableLayoutPanel.Controls.Add(this.home_off_tableLayoutPanel, 0, 1);
            this.all_tableLayoutPanel.Controls.Add(this.wps_pictureBox, 2, 0);
            this.all_tableLayoutPanel.Controls.Add(this.off_pictureBox, 0, 0);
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
            // w1_tableLayoutPanel
            // 
            this.w1_tableLayoutPanel.ColumnCount = 2;
            this.w1_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.w1_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.w1_tableLayoutPanel.Controls.Add(this.wps3_textBox, 0, 0);
            this.w1_tableLayoutPanel.Controls.Add(this.ok_wps_pictureBox, 0, 0);
            this.w1_tableLayoutPanel.Location = new System.Drawing.Point(390, 80);
            this.w1_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.w1_tableLayoutPanel.Name = "w1_tableLayoutPanel";
            this.w1_tableLayoutPanel.RowCount = 1;
            this.w1_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.w1_tableLayoutPanel.Size = new System.Drawing.Size(170, 30);
            this.w1_tableLayoutPanel.TabIndex = 14;
            this.w1_tableLayoutPanel.Visible = false;
            // 
            // wps3_textBox
            // 
            this.wps3_textBox.BackColor = System.Drawing.Color.White;
            this.wps3_textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.wps3_textBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wps3_textBox.Location = new System.Drawing.Point(30, 9);
            this.wps3_textBox.Margin = new System.Windows.Forms.Padding(0, 9, 0, 0);
            this.wps3_textBox.Name = "wps3_textBox";
            this.wps3_textBox.ReadOnly = true;
            this.wps3_textBox.Size = new System.Drawing.Size(140, 15);
            this.wps3_textBox.TabIndex = 10;
            this.wps3_textBox.Text = "尚未检测";
            // 
            // ok_wps_pictureBox
            // 
            this.ok_wps_pictureBox.Image = global::TalreRex.Properties.Resources.ask;
            this.ok_wps_pictureBox.Location = new System.Drawing.Point(0, 0);
            this.ok_wps_pictureBox.Margin = new System.Windows.Forms.Padding(0);
            this.ok_wps_pictureBox.Name = "ok_wps_pictureBox";
            this.ok_wps_pictureBox.Size = new System.Drawing.Size(30, 30);
            this.ok_wps_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.ok_wps_pictureBox.TabIndex = 5;
            this.ok_wps_pictureBox.TabStop = false;
            // 
            // o1_tableLayoutPanel
            // 
            this.o1_tableLayoutPanel.ColumnCount = 2;
            this.o1_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.o1_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.o1_tableLayoutPanel.Location = new System.Drawing.Point(110, 80);
            this.o1_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.o1_tableLayoutPanel.Name = "o1_tableLayoutPanel";
            this.o1_tableLayoutPanel.RowCount = 1;
            this.o1_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.o1_tableLayoutPanel.Size = new System.Drawing.Size(170, 30);
            this.o1_tableLayoutPanel.TabIndex = 13;
            this.o1_tableLayoutPanel.Click += new System.EventHandler(this.off_label_Click);
            // 
            // o_tableLayoutPanel
            // 
            this.o_tableLayoutPanel.ColumnCount = 2;
            this.o_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.o_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.o_tableLayoutPanel.Controls.Add(this.off3_textBox, 1, 2);
            this.o_tableLayoutPanel.Controls.Add(this.ok_off_pictureBox, 0, 2);
            this.o_tableLayoutPanel.Controls.Add(this.off2_textBox, 3, 1);
            this.o_tableLayoutPanel.Controls.Add(this.msg1_off_pictureBox, 0, 0);
            this.o_tableLayoutPanel.Controls.Add(this.off1_textBox, 1, 0);
            this.o_tableLayoutPanel.Location = new System.Drawing.Point(110, 0);
            this.o_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.o_tableLayoutPanel.Name = "o_tableLayoutPanel";
            this.o_tableLayoutPanel.RowCount = 3;
            this.o_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 45F));
            this.o_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            this.o_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.o_tableLayoutPanel.Size = new System.Drawing.Size(170, 80);
            this.o_tableLayoutPanel.TabIndex = 10;
            // 
            // off3_textBox
            // 
            this.off3_textBox.BackColor = System.Drawing.Color.White;
            this.off3_textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.off3_textBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.off3_textBox.Location = new System.Drawing.Point(30, 59);
            this.off3_textBox.Margin = new System.Windows.Forms.Padding(0, 9, 0, 0);
            this.off3_textBox.Name = "off3_textBox";
            this.off3_textBox.ReadOnly = true;
            this.off3_textBox.Size = new System.Drawing.Size(140, 15);
            this.off3_textBox.TabIndex = 11;
            this.off3_textBox.Text = "尚未检测";
            this.off3_textBox.Click += new System.EventHandler(this.off_label_Click);
            this.off3_textBox.MouseHover += new System.EventHandler(this.off3_textBox_MouseHover);
            // 
            // ok_off_pictureBox
            // 
            this.ok_off_pictureBox.Image = global::TalreRex.Properties.Resources.ask;
            this.ok_off_pictureBox.Location = new System.Drawing.Point(0, 50);
            this.ok_off_pictureBox.Margin = new System.Windows.Forms.Padding(0);
            this.ok_off_pictureBox.Name = "ok_off_pictureBox";
            this.ok_off_pictureBox.Size = new System.Drawing.Size(30, 30);
            this.ok_off_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.ok_off_pictureBox.TabIndex = 10;
            this.ok_off_pictureBox.TabStop = false;
            // 
            // off2_textBox
            // 
            this.off2_textBox.BackColor = System.Drawing.Color.White;
            this.off2_textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.off2_textBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.off2_textBox.Location = new System.Drawing.Point(30, 45);
            this.off2_textBox.Margin = new System.Windows.Forms.Padding(0);
            this.off2_textBox.Multiline = true;
            this.off2_textBox.Name = "off2_textBox";
            this.off2_textBox.ReadOnly = true;
            this.off2_textBox.Size = new System.Drawing.Size(140, 5);
            this.off2_textBox.TabIndex = 9;
            this.off2_textBox.Text = "未检测签署";
            this.off2_textBox.Visible = false;
            this.off2_textBox.MouseHover += new System.EventHandler(this.off2_textBox_MouseHover);
            // 
            // msg1_off_pictureBox
            // 
            this.msg1_off_pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.msg1_off_pictureBox.Image = global::TalreRex.Properties.Resources.msg;
            this.msg1_off_pictureBox.Location = new System.Drawing.Point(0, 0);
            this.msg1_off_pictureBox.Margin = new System.Windows.Forms.Padding(0);
            this.msg1_off_pictureBox.Name = "msg1_off_pictureBox";
            this.msg1_off_pictureBox.Size = new System.Drawing.Size(30, 45);
            this.msg1_off_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.msg1_off_pictureBox.TabIndex = 6;
            this.msg1_off_pictureBox.TabStop = false;
            this.msg1_off_pictureBox.MouseHover += new System.EventHandler(this.off1_textBox_MouseHover);
            // 
            // off1_textBox
            // 
            this.off1_textBox.BackColor = System.Drawing.Color.White;
            this.off1_textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.off1_textBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.off1_textBox.Location = new System.Drawing.Point(30, 15);
            this.off1_textBox.Margin = new System.Windows.Forms.Padding(0, 15, 0, 0);
            this.off1_textBox.Name = "off1_textBox";
            this.off1_textBox.ReadOnly = true;
            this.off1_textBox.Size = new System.Drawing.Size(140, 15);
            this.off1_textBox.TabIndex = 8;
            this.off1_textBox.Text = "未检测签署";
            this.off1_textBox.MouseHover += new System.EventHandler(this.off1_textBox_MouseHover);
            // 
            // home_wps_tableLayoutPanel
            // 
            this.home_wps_tableLayoutPanel.ColumnCount = 3;
            this.home_wps_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.home_wps_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.home_wps_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.home_wps_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.home_wps_tableLayoutPanel.Controls.Add(this.wps_label, 1, 0);
            this.home_wps_tableLayoutPanel.Location = new System.Drawing.Point(280, 80);
            this.home_wps_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.home_wps_tableLayoutPanel.Name = "home_wps_tableLayoutPanel";
            this.home_wps_tableLayoutPanel.RowCount = 1;
            this.home_wps_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.home_wps_tableLayoutPanel.Size = new System.Drawing.Size(110, 30);
            this.home_wps_tableLayoutPanel.TabIndex = 5;
            this.home_wps_tableLayoutPanel.Visible = false;
            // 
            // wps_label
            // 
            this.wps_label.AutoSize = true;
            this.wps_label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wps_label.Font = new System.Drawing.Font("黑体", 13F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.wps_label.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(171)))), ((int)(((byte)(0)))));
            this.wps_label.Location = new System.Drawing.Point(20, 0);
            this.wps_label.Margin = new System.Windows.Forms.Padding(0);
            this.wps_label.Name = "wps_label";
            this.wps_label.Size = new System.Drawing.Size(70, 30);
            this.wps_label.TabIndex = 2;
            this.wps_label.Text = "WPS";
            this.wps_label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.wps_label.Visible = false;
            this.wps_label.Click += new System.EventHandler(this.wps_label_Click);
            // 
            // home_off_tableLayoutPanel
            // 
            this.home_off_tableLayoutPanel.ColumnCount = 3;
            this.home_off_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.home_off_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.home_off_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.home_off_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.home_off_tableLayoutPanel.Controls.Add(this.off_label, 1, 0);
            this.home_off_tableLayoutPanel.Location = new System.Drawing.Point(0, 80);
            this.home_off_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.home_off_tableLayoutPanel.Name = "home_off_tableLayoutPanel";
            this.home_off_tableLayoutPanel.RowCount = 1;
            this.home_off_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.home_off_tableLayoutPanel.Size = new System.Drawing.Size(110, 30);
            this.home_off_tableLayoutPanel.TabIndex = 4;
            // 
            // off_label
            // 
            this.off_label.AutoSize = true;
            this.off_label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.off_label.Font = new System.Drawing.Font("黑体", 13F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.off_label.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(171)))), ((int)(((byte)(0)))));
            this.off_label.Location = new System.Drawing.Point(20, 0);
            this.off_label.Margin = new System.Windows.Forms.Padding(0);
            this.off_label.Name = "off_label";
            this.off_label.Size = new System.Drawing.Size(70, 30);
            this.off_label.TabIndex = 2;
            this.off_label.Text = "OFFICE";
            this.off_label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.off_label.Click += new System.EventHandler(this.off_label_Click);
            // 
            // wps_pictureBox
            // 
            this.wps_pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wps_pictureBox.Image = global::TalreRex.Properties.Resources.testing_office_2;
            this.wps_pictureBox.Location = new System.Drawing.Point(300, 5);
            this.wps_pictureBox.Margin = new System.Windows.Forms.Padding(20, 5, 20, 5);
            this.wps_pictureBox.Name = "wps_pictureBox";
            this.wps_pictureBox.Size = new System.Drawing.Size(70, 70);
            this.wps_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.wps_pictureBox.TabIndex = 2;
            this.wps_pictureBox.TabStop = false;
            this.wps_pictureBox.Visible = false;
            this.wps_pictureBox.Click += new System.EventHandler(this.wps_label_Click);
            // 
            // off_pictureBox
            // 
            this.off_pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.off_pictureBox.Image = global::TalreRex.Properties.Resources.testing_office_2;
            this.off_pictureBox.Location = new System.Drawing.Point(20, 5);
            this.off_pictureBox.Margin = new System.Windows.Forms.Padding(20, 5, 20, 5);
            this.off_pictureBox.Name = "off_pictureBox";
            this.off_pictureBox.Size = new System.Drawing.Size(70, 70);
            this.off_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.off_pictureBox.TabIndex = 0;
            this.off_pictureBox.TabStop = false;
            this.off_pictureBox.Click += new System.EventHandler(this.off_label_Click);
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
            // UC_CheckIng_Office
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.office_tableLayoutPanel);
            this.Font = new System.Drawing.Font("黑体", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "UC_CheckIng_Office";
            this.Size = new System.Drawing.Size(878, 172);
            this.Load += new System.EventHandler(this.UC_CheckIng_Office_Load);
            this.office_tableLayoutPanel.ResumeLayout(false);
            this.pic_tableLayoutPanel.ResumeLayout(false);
            this.pic_tableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.title_pictureBox)).EndInit();
            this.all_tableLayoutPanel.ResumeLayout(false);
            this.w1_tableLayoutPanel.ResumeLayout(false);
            this.w1_tableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ok_wps_pictureBox)).EndInit();
            this.o_tableLayoutPanel.ResumeLayout(false);
            this.o_tableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ok_off_pictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.msg1_off_pictureBox)).EndInit();
            this.home_wps_tableLayoutPanel.ResumeLayout(false);
            this.home_wps_tableLayoutPanel.PerformLayout();
            this.home_off_tableLayoutPanel.ResumeLayout(false);
            this.home_off_tableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.wps_pictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.off_pictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.line_pictureBox)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Label tit_label;
        private System.Windows.Forms.TableLayoutPanel office_tableLayoutPanel;
        private System.Windows.Forms.TableLayoutPanel pic_tableLayoutPanel;
        private System.Windows.Forms.PictureBox title_pictureBox;
        private System.Windows.Forms.TableLayoutPanel all_tableLayoutPanel;
        private System.Windows.Forms.PictureBox wps_pictureBox;
        private System.Windows.Forms.PictureBox off_pictureBox;
        private System.Windows.Forms.PictureBox line_pictureBox;
        private System.Windows.Forms.TableLayoutPanel home_off_tableLayoutPanel;
        private System.Windows.Forms.Label off_label;
        private System.Windows.Forms.TableLayoutPanel home_wps_tableLayoutPanel;
        private System.Windows.Forms.Label wps_label;
        private System.Windows.Forms.TableLayoutPanel o_tableLayoutPanel;
        private System.Windows.Forms.TextBox off2_textBox;
        private System.Windows.Forms.PictureBox msg1_off_pictureBox;
        private System.Windows.Forms.TextBox off1_textBox;
        private System.Windows.Forms.TableLayoutPanel o1_tableLayoutPanel;
        private System.Windows.Forms.TableLayoutPanel w1_tableLayoutPanel;
        private System.Windows.Forms.TextBox wps3_textBox;
        private System.Windows.Forms.PictureBox ok_wps_pictureBox;
        private System.Windows.Forms.TextBox off3_textBox;
        private System.Windows.Forms.PictureBox ok_off_pictureBox;
    }
}
