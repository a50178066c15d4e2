namespace ZalneLio.FormList
{
    partial class WS_SIG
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

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WS_SIG));
            this.title_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.bdevice_label = new System.Windows.Forms.Label();
            this.body_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.KEYQR_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.SelectSign_tabControl = new System.Windows.Forms.TabControl();
            this.key_tabPage = new System.Windows.Forms.TabPage();
            this.workA_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.cancel_button = new System.Windows.Forms.Button();
            this.ok_button = new System.Windows.Forms.Button();
            this.tip_textBox = new System.Windows.Forms.TextBox();
            this.pwd_textBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.tkx_tabPage = new System.Windows.Forms.TabPage();
            this.QR_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.read_button = new System.Windows.Forms.Button();
            this.PopTimer = new System.Windows.Forms.Timer(this.components);
            this.QR_pictureBox = new System.Windows.Forms.PictureBox();
            this.close = new System.Windows.Forms.PictureBox();
            this.tab_imageList = new System.Windows.Forms.ImageList(this.components);
            this.title_tableLayoutPanel.SuspendLayout();
            this.body_tableLayoutPanel.SuspendLayout();
            this.KEYQR_tableLayoutPanel.SuspendLayout();
            this.SelectSign_tabControl.SuspendLayout();
            this.key_tabPage.SuspendLayout();
            this.workA_tableLayoutPanel.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.tkx_tabPage.SuspendLayout();
            this.QR_tableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.QR_pictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.close)).BeginInit();
            this.SuspendLayout();
            // 
            // title_tableLayoutPanel
            // 
            this.title_tableLayoutPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(151)))), ((int)(((byte)(137)))));
            this.title_tableLayoutPanel.ColumnCount = 2;
            this.title_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.title_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.title_tableLayoutPanel.Controls.Add(this.bdevice_label, 0, 0);
            this.title_tableLayoutPanel.Controls.Add(this.close, 1, 0);
            this.title_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.title_tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.title_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.title_tableLayoutPanel.Name = "title_tableLayoutPanel";
            this.title_tableLayoutPanel.RowCount = 1;
            this.title_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.title_tableLayoutPanel.Size = new System.Drawing.Size(262, 30);
            this.title_tableLayoutPanel.TabIndex = 7;
            // 
            // bdevice_label
            // 
            this.bdevice_label.AutoSize = true;
            this.bdevice_label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.bdevice_label.Font = new System.Drawing.Font("黑体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.bdevice_label.ForeColor = System.Drawing.Color.White;
            this.bdevice_label.Location = new System.Drawing.Point(0, 0);
            this.bdevice_label.Margin = new System.Windows.Forms.Padding(0);
            this.bdevice_label.Name = "bdevice_label";
            this.bdevice_label.Size = new System.Drawing.Size(232, 30);
            this.bdevice_label.TabIndex = 1;
            this.bdevice_label.Text = "请选择签署方式";
            this.bdevice_label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.bdevice_label.MouseDown += new System.Windows.Forms.MouseEventHandler(this.bdevice_label_MouseDown);
            this.bdevice_label.MouseMove += new System.Windows.Forms.MouseEventHandler(this.bdevice_label_MouseMove);
            this.bdevice_label.MouseUp += new System.Windows.Forms.MouseEventHandler(this.bdevice_label_MouseUp);
            // 
            // body_tableLayoutPanel
            // 
            this.body_tableLayoutPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(80)))), ((int)(((byte)(80)))));
            this.body_tableLayoutPanel.ColumnCount = 1;
            this.body_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.body_tableLayoutPanel.Controls.Add(this.KEYQR_tableLayoutPanel, 0, 1);
            this.body_tableLayoutPanel.Controls.Add(this.title_tableLayoutPanel, 0, 0);
            this.body_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.body_tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.body_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.body_tableLayoutPanel.Name = "body_tableLayoutPanel";
            this.body_tableLayoutPanel.RowCount = 2;
            this.body_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.body_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.body_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.body_tableLayoutPanel.Size = new System.Drawing.Size(262, 314);
            this.body_tableLayoutPanel.TabIndex = 12;
            // 
            // KEYQR_tableLayoutPanel
            // 
            this.KEYQR_tableLayoutPanel.BackColor = System.Drawing.Color.White;
            this.KEYQR_tableLayoutPanel.ColumnCount = 1;
            this.KEYQR_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 260F));
            this.KEYQR_tableLayoutPanel.Controls.Add(this.SelectSign_tabControl, 0, 0);
            this.KEYQR_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.KEYQR_tableLayoutPanel.Location = new System.Drawing.Point(1, 31);
            this.KEYQR_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(1);
            this.KEYQR_tableLayoutPanel.Name = "KEYQR_tableLayoutPanel";
            this.KEYQR_tableLayoutPanel.RowCount = 1;
            this.KEYQR_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 282F));
            this.KEYQR_tableLayoutPanel.Size = new System.Drawing.Size(260, 282);
            this.KEYQR_tableLayoutPanel.TabIndex = 10;
            // 
            // SelectSign_tabControl
            // 
            this.SelectSign_tabControl.Controls.Add(this.key_tabPage);
            this.SelectSign_tabControl.Controls.Add(this.tkx_tabPage);
            this.SelectSign_tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.SelectSign_tabControl.Location = new System.Drawing.Point(0, 0);
            this.SelectSign_tabControl.Margin = new System.Windows.Forms.Padding(0);
            this.SelectSign_tabControl.Name = "SelectSign_tabControl";
            this.SelectSign_tabControl.SelectedIndex = 0;
            this.SelectSign_tabControl.Size = new System.Drawing.Size(260, 282);
            this.SelectSign_tabControl.TabIndex = 0;
            // 
            // key_tabPage
            // 
            this.key_tabPage.Controls.Add(this.workA_tableLayoutPanel);
            this.key_tabPage.Location = new System.Drawing.Point(4, 22);
            this.key_tabPage.Name = "key_tabPage";
            this.key_tabPage.Padding = new System.Windows.Forms.Padding(3);
            this.key_tabPage.Size = new System.Drawing.Size(252, 256);
            this.key_tabPage.TabIndex = 0;
            this.key_tabPage.Text = "电子钥匙签";
            this.key_tabPage.UseVisualStyleBackColor = true;
            // 
            // workA_tableLayoutPanel
            // 
            this.workA_tableLayoutPanel.ColumnCount = 1;
            this.workA_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.workA_tableLayoutPanel.Controls.Add(this.tableLayoutPanel2, 0, 3);
            this.workA_tableLayoutPanel.Controls.Add(this.tip_textBox, 0, 2);
            this.workA_tableLayoutPanel.Controls.Add(this.pwd_textBox, 0, 1);
            this.workA_tableLayoutPanel.Controls.Add(this.label1, 0, 0);
            this.workA_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.workA_tableLayoutPanel.Location = new System.Drawing.Point(3, 3);
            this.workA_tableLayoutPanel.Name = "workA_tableLayoutPanel";
            this.workA_tableLayoutPanel.RowCount = 4;
            this.workA_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 42.85714F));
            this.workA_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 57.14286F));
            this.workA_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 26F));
            this.workA_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 104F));
            this.workA_tableLayoutPanel.Size = new System.Drawing.Size(246, 250);
            this.workA_tableLayoutPanel.TabIndex = 0;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.Controls.Add(this.cancel_button, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.ok_button, 0, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 148);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(240, 99);
            this.tableLayoutPanel2.TabIndex = 5;
            // 
            // cancel_button
            // 
            this.cancel_button.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(151)))), ((int)(((byte)(137)))));
            this.cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel_button.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cancel_button.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(201)))), ((int)(((byte)(82)))));
            this.cancel_button.FlatAppearance.BorderSize = 0;
            this.cancel_button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cancel_button.Font = new System.Drawing.Font("黑体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.cancel_button.ForeColor = System.Drawing.Color.White;
            this.cancel_button.Location = new System.Drawing.Point(130, 10);
            this.cancel_button.Margin = new System.Windows.Forms.Padding(10, 10, 20, 50);
            this.cancel_button.Name = "cancel_button";
            this.cancel_button.Size = new System.Drawing.Size(90, 39);
            this.cancel_button.TabIndex = 23;
            this.cancel_button.Text = "取消";
            this.cancel_button.UseVisualStyleBackColor = false;
            this.cancel_button.Click += new System.EventHandler(this.close_Click);
            // 
            // ok_button
            // 
            this.ok_button.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(151)))), ((int)(((byte)(137)))));
            this.ok_button.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ok_button.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(201)))), ((int)(((byte)(82)))));
            this.ok_button.FlatAppearance.BorderSize = 0;
            this.ok_button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.ok_button.Font = new System.Drawing.Font("黑体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.ok_button.ForeColor = System.Drawing.Color.White;
            this.ok_button.Location = new System.Drawing.Point(20, 10);
            this.ok_button.Margin = new System.Windows.Forms.Padding(20, 10, 10, 50);
            this.ok_button.Name = "ok_button";
            this.ok_button.Size = new System.Drawing.Size(90, 39);
            this.ok_button.TabIndex = 22;
            this.ok_button.Text = "确定";
            this.ok_button.UseVisualStyleBackColor = false;
            this.ok_button.Click += new System.EventHandler(this.ok_button_Click);
            // 
            // tip_textBox
            // 
            this.tip_textBox.BackColor = System.Drawing.Color.White;
            this.tip_textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tip_textBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tip_textBox.ForeColor = System.Drawing.Color.Red;
            this.tip_textBox.Location = new System.Drawing.Point(20, 119);
            this.tip_textBox.Margin = new System.Windows.Forms.Padding(20, 0, 20, 0);
            this.tip_textBox.Multiline = true;
            this.tip_textBox.Name = "tip_textBox";
            this.tip_textBox.ReadOnly = true;
            this.tip_textBox.Size = new System.Drawing.Size(206, 26);
            this.tip_textBox.TabIndex = 3;
            // 
            // pwd_textBox
            // 
            this.pwd_textBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pwd_textBox.Font = new System.Drawing.Font("黑体", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.pwd_textBox.Location = new System.Drawing.Point(20, 71);
            this.pwd_textBox.Margin = new System.Windows.Forms.Padding(20, 20, 20, 10);
            this.pwd_textBox.Multiline = false;
            this.pwd_textBox.Name = "pwd_textBox";
            this.pwd_textBox.PasswordChar = '*';
            this.pwd_textBox.Size = new System.Drawing.Size(206, 38);
            this.pwd_textBox.TabIndex = 1;
            this.pwd_textBox.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = System.Windows.Forms.DockStyle.Left;
            this.label1.Location = new System.Drawing.Point(3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(113, 51);
            this.label1.TabIndex = 4;
            this.label1.Text = "请输入电子钥匙密码";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // tkx_tabPage
            // 
            this.tkx_tabPage.Controls.Add(this.QR_tableLayoutPanel);
            this.tkx_tabPage.Location = new System.Drawing.Point(4, 22);
            this.tkx_tabPage.Name = "tkx_tabPage";
            this.tkx_tabPage.Padding = new System.Windows.Forms.Padding(3);
            this.tkx_tabPage.Size = new System.Drawing.Size(252, 256);
            this.tkx_tabPage.TabIndex = 1;
            this.tkx_tabPage.Text = "泰可信扫码签";
            this.tkx_tabPage.UseVisualStyleBackColor = true;
            // 
            // QR_tableLayoutPanel
            // 
            this.QR_tableLayoutPanel.BackColor = System.Drawing.Color.White;
            this.QR_tableLayoutPanel.ColumnCount = 3;
            this.QR_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.QR_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 170F));
            this.QR_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.QR_tableLayoutPanel.Controls.Add(this.read_button, 1, 2);
            this.QR_tableLayoutPanel.Controls.Add(this.QR_pictureBox, 1, 1);
            this.QR_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.QR_tableLayoutPanel.Location = new System.Drawing.Point(3, 3);
            this.QR_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(1);
            this.QR_tableLayoutPanel.Name = "QR_tableLayoutPanel";
            this.QR_tableLayoutPanel.RowCount = 3;
            this.QR_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.QR_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 170F));
            this.QR_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.QR_tableLayoutPanel.Size = new System.Drawing.Size(246, 250);
            this.QR_tableLayoutPanel.TabIndex = 10;
            // 
            // read_button
            // 
            this.read_button.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(151)))), ((int)(((byte)(137)))));
            this.read_button.Dock = System.Windows.Forms.DockStyle.Fill;
            this.read_button.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(201)))), ((int)(((byte)(82)))));
            this.read_button.FlatAppearance.BorderSize = 0;
            this.read_button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.read_button.Font = new System.Drawing.Font("黑体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.read_button.ForeColor = System.Drawing.Color.White;
            this.read_button.Location = new System.Drawing.Point(50, 210);
            this.read_button.Margin = new System.Windows.Forms.Padding(10);
            this.read_button.Name = "read_button";
            this.read_button.Size = new System.Drawing.Size(150, 30);
            this.read_button.TabIndex = 20;
            this.read_button.Text = "刷新";
            this.read_button.UseVisualStyleBackColor = false;
            this.read_button.Click += new System.EventHandler(this.read_button_Click);
            // 
            // PopTimer
            // 
            this.PopTimer.Enabled = true;
            this.PopTimer.Interval = 2000;
            this.PopTimer.Tick += new System.EventHandler(this.PopTimer_Tick);
            // 
            // QR_pictureBox
            // 
            this.QR_pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.QR_pictureBox.Location = new System.Drawing.Point(40, 30);
            this.QR_pictureBox.Margin = new System.Windows.Forms.Padding(0);
            this.QR_pictureBox.Name = "QR_pictureBox";
            this.QR_pictureBox.Size = new System.Drawing.Size(170, 170);
            this.QR_pictureBox.TabIndex = 0;
            this.QR_pictureBox.TabStop = false;
            // 
            // close
            // 
            this.close.Dock = System.Windows.Forms.DockStyle.Fill;
            this.close.Image = global::ZalneLio.Properties.Resources.close;
            this.close.Location = new System.Drawing.Point(232, 0);
            this.close.Margin = new System.Windows.Forms.Padding(0);
            this.close.Name = "close";
            this.close.Size = new System.Drawing.Size(30, 30);
            this.close.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.close.TabIndex = 0;
            this.close.TabStop = false;
            this.close.Click += new System.EventHandler(this.close_Click);
            // 
            // tab_imageList
            // 
            this.tab_imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.tab_imageList.ImageSize = new System.Drawing.Size(30, 30);
            this.tab_imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // WS_SIG
            // 
            this.AcceptButton = this.ok_button;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancel_button;
            this.ClientSize = new System.Drawing.Size(262, 314);
            this.Controls.Add(this.body_tableLayoutPanel);
            this.Font = new System.Drawing.Font("黑体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "WS_SIG";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "签署方式";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WS_SIG_FormClosing);
            this.title_tableLayoutPanel.ResumeLayout(false);
            this.title_tableLayoutPanel.PerformLayout();
            this.body_tableLayoutPanel.ResumeLayout(false);
            this.KEYQR_tableLayoutPanel.ResumeLayout(false);
            this.SelectSign_tabControl.ResumeLayout(false);
            this.key_tabPage.ResumeLayout(false);
            this.workA_tableLayoutPanel.ResumeLayout(false);
            this.workA_tableLayoutPanel.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tkx_tabPage.ResumeLayout(false);
            this.QR_tableLayoutPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.QR_pictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.close)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel title_tableLayoutPanel;
        private System.Windows.Forms.Label bdevice_label;
        private System.Windows.Forms.PictureBox close;
        private System.Windows.Forms.TableLayoutPanel body_tableLayoutPanel;
        private System.Windows.Forms.Timer PopTimer;
        private System.Windows.Forms.TableLayoutPanel KEYQR_tableLayoutPanel;
        private System.Windows.Forms.TabControl SelectSign_tabControl;
        private System.Windows.Forms.TabPage key_tabPage;
        private System.Windows.Forms.TabPage tkx_tabPage;
        private System.Windows.Forms.TableLayoutPanel QR_tableLayoutPanel;
        private System.Windows.Forms.Button read_button;
        private System.Windows.Forms.PictureBox QR_pictureBox;
        private System.Windows.Forms.TableLayoutPanel workA_tableLayoutPanel;
        private System.Windows.Forms.TextBox pwd_textBox;
        private System.Windows.Forms.TextBox tip_textBox;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Button cancel_button;
        private System.Windows.Forms.Button ok_button;
        private System.Windows.Forms.ImageList tab_imageList;
    }
}
