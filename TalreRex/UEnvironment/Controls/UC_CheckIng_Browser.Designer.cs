namespace TalreRex.UEnvironment.Controls {
    partial class UC_CheckIng_Browser {
        /// <summary> 
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        /// <summary> 
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent() {
            this.tit_label = new System.Windows.Forms.Label();
            this.browser_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.pic_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.title_pictureBox = new System.Windows.Forms.PictureBox();
            this.all_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.ch1_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.ch_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.chrome3_textBox = new System.Windows.Forms.TextBox();
            this.ok_chrome_pictureBox = new System.Windows.Forms.PictureBox();
            this.msg1_chrome_pictureBox = new System.Windows.Forms.PictureBox();
            this.chrome1_textBox = new System.Windows.Forms.TextBox();
            this.chrome_pictureBox = new System.Windows.Forms.PictureBox();
            this.home_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.chrome_label = new System.Windows.Forms.Label();
            this.line_pictureBox = new System.Windows.Forms.PictureBox();
            this.browser_tableLayoutPanel.SuspendLayout();
            this.pic_tableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.title_pictureBox)).BeginInit();
            this.all_tableLayoutPanel.SuspendLayout();
            this.ch_tableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ok_chrome_pictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.msg1_chrome_pictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chrome_pictureBox)).BeginInit();
            this.home_tableLayoutPanel.SuspendLayout();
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
            this.tit_label.Text = "浏览器检测  -  共1项";
            this.tit_label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // browser_tableLayoutPanel
            // 
            this.browser_tableLayoutPanel.ColumnCount = 3;
            this.browser_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 14F));
            this.browser_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.browser_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 14F));
            this.browser_tableLayoutPanel.Controls.Add(this.pic_tableLayoutPanel, 1, 1);
            this.browser_tableLayoutPanel.Controls.Add(this.all_tableLayoutPanel, 1, 3);
            this.browser_tableLayoutPanel.Controls.Add(this.line_pictureBox, 1, 5);
            this.browser_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.browser_tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.browser_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.browser_tableLayoutPanel.Name = "browser_tableLayoutPanel";
            this.browser_tableLayoutPanel.RowCount = 6;
            this.browser_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.browser_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.browser_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.browser_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 110F));
            this.browser_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.browser_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 2F));
            this.browser_tableLayoutPanel.Size = new System.Drawing.Size(878, 172);
            this.browser_tableLayoutPanel.TabIndex = 2;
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
            this.all_tableLayoutPanel.Controls.Add(this.ch1_tableLayoutPanel, 0, 1);
            this.all_tableLayoutPanel.Controls.Add(this.ch_tableLayoutPanel, 0, 0);
            this.all_tableLayoutPanel.Controls.Add(this.chrome_pictureBox, 0, 0);
            this.all_tableLayoutPanel.Controls.Add(this.home_tableLayoutPanel, 0, 1);
            this.all_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.all_tableLayoutPanel.Location = new System.Drawing.Point(14, 50);
            this.all_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.all_tableLayoutPanel.Name = "all_tableLayoutPanel";
            this.all_tableLayoutPanel.RowCount = 2;
            this.all_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.all_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.all_tableLayoutPanel.Size = new System.Drawing.Size(850, 110);
            this.all_tableLayoutPanel.TabIndex = 1;
            // 
            // ch1_tableLayoutPanel
            // 
            this.ch1_tableLayoutPanel.ColumnCount = 2;
            this.ch1_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.ch1_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.ch1_tableLayoutPanel.Location = new System.Drawing.Point(110, 80);
            this.ch1_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.ch1_tableLayoutPanel.Name = "ch1_tableLayoutPanel";
            this.ch1_tableLayoutPanel.RowCount = 1;
            this.ch1_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.ch1_tableLayoutPanel.Size = new System.Drawing.Size(170, 30);
            this.ch1_tableLayoutPanel.TabIndex = 13;
            // 
            // ch_tableLayoutPanel
            // 
            this.ch_tableLayoutPanel.ColumnCount = 2;
            this.ch_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.ch_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.ch_tableLayoutPanel.Controls.Add(this.chrome3_textBox, 1, 2);
            this.ch_tableLayoutPanel.Controls.Add(this.ok_chrome_pictureBox, 0, 2);
            this.ch_tableLayoutPanel.Controls.Add(this.msg1_chrome_pictureBox, 0, 0);
            this.ch_tableLayoutPanel.Controls.Add(this.chrome1_textBox, 1, 0);
            this.ch_tableLayoutPanel.Location = new System.Drawing.Point(110, 0);
            this.ch_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.ch_tableLayoutPanel.Name = "ch_tableLayoutPanel";
            this.ch_tableLayoutPanel.RowCount = 3;
            this.ch_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 45F));
            this.ch_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5F));
            this.ch_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.ch_tableLayoutPanel.Size = new System.Drawing.Size(170, 80);
            this.ch_tableLayoutPanel.TabIndex = 10;
            // 
            // chrome3_textBox
            // 
            this.chrome3_textBox.BackColor = System.Drawing.Color.White;
            this.chrome3_textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.chrome3_textBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chrome3_textBox.Location = new System.Drawing.Point(30, 59);
            this.chrome3_textBox.Margin = new System.Windows.Forms.Padding(0, 9, 0, 0);
            this.chrome3_textBox.Name = "chrome3_textBox";
            this.chrome3_textBox.ReadOnly = true;
            this.chrome3_textBox.Size = new System.Drawing.Size(140, 15);
            this.chrome3_textBox.TabIndex = 11;
            this.chrome3_textBox.Text = "尚未检测";
            this.chrome3_textBox.Click += new System.EventHandler(this.chrome_label_Click);
            this.chrome3_textBox.MouseHover += new System.EventHandler(this.chrome3_textBox_MouseHover);
            // 
            // ok_chrome_pictureBox
            // 
            this.ok_chrome_pictureBox.Image = global::TalreRex.Properties.Resources.ask;
            this.ok_chrome_pictureBox.Location = new System.Drawing.Point(0, 50);
            this.ok_chrome_pictureBox.Margin = new System.Windows.Forms.Padding(0);
            this.ok_chrome_pictureBox.Name = "ok_chrome_pictureBox";
            this.ok_chrome_pictureBox.Size = new System.Drawing.Size(30, 30);
            this.ok_chrome_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.ok_chrome_pictureBox.TabIndex = 9;
            this.ok_chrome_pictureBox.TabStop = false;
            // 
            // msg1_chrome_pictureBox
            // 
            this.msg1_chrome_pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.msg1_chrome_pictureBox.Image = global::TalreRex.Properties.Resources.msg;
            this.msg1_chrome_pictureBox.Location = new System.Drawing.Point(0, 0);
            this.msg1_chrome_pictureBox.Margin = new System.Windows.Forms.Padding(0);
            this.msg1_chrome_pictureBox.Name = "msg1_chrome_pictureBox";
            this.msg1_chrome_pictureBox.Size = new System.Drawing.Size(30, 45);
            this.msg1_chrome_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.msg1_chrome_pictureBox.TabIndex = 6;
            this.msg1_chrome_pictureBox.TabStop = false;
            this.msg1_chrome_pictureBox.MouseHover += new System.EventHandler(this.chrome1_textBox_MouseHover);
            // 
            // chrome1_textBox
            // 
            this.chrome1_textBox.BackColor = System.Drawing.Color.White;
            this.chrome1_textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.chrome1_textBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chrome1_textBox.Location = new System.Drawing.Point(30, 15);
            this.chrome1_textBox.Margin = new System.Windows.Forms.Padding(0, 15, 0, 0);
            this.chrome1_textBox.Name = "chrome1_textBox";
            this.chrome1_textBox.ReadOnly = true;
            this.chrome1_textBox.Size = new System.Drawing.Size(140, 15);
            this.chrome1_textBox.TabIndex = 8;
            this.chrome1_textBox.MouseHover += new System.EventHandler(this.chrome1_textBox_MouseHover);
            // 
            // chrome_pictureBox
            // 
            this.chrome_pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chrome_pictureBox.Image = global::TalreRex.Properties.Resources.testing_ie_2;
            this.chrome_pictureBox.Location = new System.Drawing.Point(20, 5);
            this.chrome_pictureBox.Margin = new System.Windows.Forms.Padding(20, 5, 20, 5);
            this.chrome_pictureBox.Name = "chrome_pictureBox";
            this.chrome_pictureBox.Size = new System.Drawing.Size(70, 70);
            this.chrome_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.chrome_pictureBox.TabIndex = 0;
            this.chrome_pictureBox.TabStop = false;
            this.chrome_pictureBox.Click += new System.EventHandler(this.chrome_label_Click);
            // 
            // home_tableLayoutPanel
            // 
            this.home_tableLayoutPanel.ColumnCount = 3;
            this.home_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.home_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.home_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.home_tableLayoutPanel.Controls.Add(this.chrome_label, 1, 0);
            this.home_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.home_tableLayoutPanel.Location = new System.Drawing.Point(0, 80);
            this.home_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.home_tableLayoutPanel.Name = "home_tableLayoutPanel";
            this.home_tableLayoutPanel.RowCount = 1;
            this.home_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.home_tableLayoutPanel.Size = new System.Drawing.Size(110, 30);
            this.home_tableLayoutPanel.TabIndex = 1;
            // 
            // chrome_label
            // 
            this.chrome_label.AutoSize = true;
            this.chrome_label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chrome_label.Font = new System.Drawing.Font("黑体", 13F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.chrome_label.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(171)))), ((int)(((byte)(0)))));
            this.chrome_label.Location = new System.Drawing.Point(10, 0);
            this.chrome_label.Margin = new System.Windows.Forms.Padding(0);
            this.chrome_label.Name = "chrome_label";
            this.chrome_label.Size = new System.Drawing.Size(90, 30);
            this.chrome_label.TabIndex = 2;
            this.chrome_label.Text = "谷歌浏览器";
            this.chrome_label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.chrome_label.Click += new System.EventHandler(this.chrome_label_Click);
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
            // UC_CheckIng_Browser
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.browser_tableLayoutPanel);
            this.Font = new System.Drawing.Font("黑体", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "UC_CheckIng_Browser";
            this.Size = new System.Drawing.Size(878, 172);
            this.Load += new System.EventHandler(this.UC_CheckIng_Browser_Load);
            this.browser_tableLayoutPanel.ResumeLayout(false);
            this.pic_tableLayoutPanel.ResumeLayout(false);
            this.pic_tableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.title_pictureBox)).EndInit();
            this.all_tableLayoutPanel.ResumeLayout(false);
            this.ch_tableLayoutPanel.ResumeLayout(false);
            this.ch_tableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.ok_chrome_pictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.msg1_chrome_pictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chrome_pictureBox)).EndInit();
            this.home_tableLayoutPanel.ResumeLayout(false);
            this.home_tableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.line_pictureBox)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label tit_label;
        private System.Windows.Forms.TableLayoutPanel browser_tableLayoutPanel;
        private System.Windows.Forms.TableLayoutPanel pic_tableLayoutPanel;
        private System.Windows.Forms.PictureBox title_pictureBox;
        private System.Windows.Forms.TableLayoutPanel all_tableLayoutPanel;
        private System.Windows.Forms.PictureBox chrome_pictureBox;
        private System.Windows.Forms.PictureBox line_pictureBox;
        private System.Windows.Forms.TableLayoutPanel home_tableLayoutPanel;
        private System.Windows.Forms.Label chrome_label;
        private System.Windows.Forms.TableLayoutPanel ch_tableLayoutPanel;
        private System.Windows.Forms.PictureBox msg1_chrome_pictureBox;
        private System.Windows.Forms.TextBox chrome1_textBox;
        private System.Windows.Forms.TableLayoutPanel ch1_tableLayoutPanel;
        private System.Windows.Forms.TextBox chrome3_textBox;
        private System.Windows.Forms.PictureBox ok_chrome_pictureBox;
    }
}
