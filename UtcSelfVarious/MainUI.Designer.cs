namespace UtcSelfVarious
{
    partial class MainUI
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainUI));
            this.title_label = new System.Windows.Forms.Label();
            this.title_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.tou_pictureBox = new System.Windows.Forms.PictureBox();
            this.close_pictureBox = new System.Windows.Forms.PictureBox();
            this.parent_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.eve_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.btnReadKey = new System.Windows.Forms.Button();
            this.tip_textBox = new System.Windows.Forms.TextBox();
            this.tip_label = new System.Windows.Forms.Label();
            this.pwd_textBox = new System.Windows.Forms.TextBox();
            this.can_button = new System.Windows.Forms.Button();
            this.keyid_textBox = new System.Windows.Forms.TextBox();
            this.pwd_label = new System.Windows.Forms.Label();
            this.kyid_label = new System.Windows.Forms.Label();
            this.update_button = new System.Windows.Forms.Button();
            this.title_tableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tou_pictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.close_pictureBox)).BeginInit();
            this.parent_tableLayoutPanel.SuspendLayout();
            this.eve_tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // title_label
            // 
            this.title_label.AutoSize = true;
            this.title_label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.title_label.Font = new System.Drawing.Font("黑体", 13F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.title_label.ForeColor = System.Drawing.Color.White;
            this.title_label.Location = new System.Drawing.Point(30, 0);
            this.title_label.Margin = new System.Windows.Forms.Padding(0);
            this.title_label.Name = "title_label";
            this.title_label.Size = new System.Drawing.Size(350, 30);
            this.title_label.TabIndex = 1;
            this.title_label.Text = "电子密钥自助服务";
            this.title_label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.title_label.MouseDown += new System.Windows.Forms.MouseEventHandler(this.title_label_MouseDown);
            this.title_label.MouseMove += new System.Windows.Forms.MouseEventHandler(this.title_label_MouseMove);
            this.title_label.MouseUp += new System.Windows.Forms.MouseEventHandler(this.title_label_MouseUp);
            // 
            // title_tableLayoutPanel
            // 
            this.title_tableLayoutPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(80)))), ((int)(((byte)(80)))));
            this.title_tableLayoutPanel.ColumnCount = 6;
            this.title_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.title_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.title_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.title_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.title_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.title_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.title_tableLayoutPanel.Controls.Add(this.tou_pictureBox, 0, 0);
            this.title_tableLayoutPanel.Controls.Add(this.title_label, 1, 0);
            this.title_tableLayoutPanel.Controls.Add(this.close_pictureBox, 5, 0);
            this.title_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.title_tableLayoutPanel.Location = new System.Drawing.Point(1, 1);
            this.title_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.title_tableLayoutPanel.Name = "title_tableLayoutPanel";
            this.title_tableLayoutPanel.RowCount = 1;
            this.title_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.title_tableLayoutPanel.Size = new System.Drawing.Size(500, 30);
            this.title_tableLayoutPanel.TabIndex = 0;
            this.title_tableLayoutPanel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.title_label_MouseDown);
            this.title_tableLayoutPanel.MouseMove += new System.Windows.Forms.MouseEventHandler(this.title_label_MouseMove);
            this.title_tableLayoutPanel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.title_label_MouseUp);
            // 
            // tou_pictureBox
            // 
            this.tou_pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tou_pictureBox.Image = ((System.Drawing.Image)(resources.GetObject("tou_pictureBox.Image")));
            this.tou_pictureBox.Location = new System.Drawing.Point(0, 0);
            this.tou_pictureBox.Margin = new System.Windows.Forms.Padding(0);
            this.tou_pictureBox.Name = "tou_pictureBox";
            this.tou_pictureBox.Size = new System.Drawing.Size(30, 30);
            this.tou_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.tou_pictureBox.TabIndex = 0;
            this.tou_pictureBox.TabStop = false;
            // 
            // close_pictureBox
            // 
            this.close_pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.close_pictureBox.Image = ((System.Drawing.Image)(resources.GetObject("close_pictureBox.Image")));
            this.close_pictureBox.Location = new System.Drawing.Point(470, 0);
            this.close_pictureBox.Margin = new System.Windows.Forms.Padding(0);
            this.close_pictureBox.Name = "close_pictureBox";
            this.close_pictureBox.Size = new System.Drawing.Size(30, 30);
            this.close_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.close_pictureBox.TabIndex = 5;
            this.close_pictureBox.TabStop = false;
            this.close_pictureBox.Click += new System.EventHandler(this.close_pictureBox_Click);
            // 
            // parent_tableLayoutPanel
            // 
            this.parent_tableLayoutPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(80)))), ((int)(((byte)(80)))));
            this.parent_tableLayoutPanel.ColumnCount = 1;
            this.parent_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.parent_tableLayoutPanel.Controls.Add(this.title_tableLayoutPanel, 0, 0);
            this.parent_tableLayoutPanel.Controls.Add(this.eve_tableLayoutPanel, 0, 1);
            this.parent_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.parent_tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.parent_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.parent_tableLayoutPanel.Name = "parent_tableLayoutPanel";
            this.parent_tableLayoutPanel.Padding = new System.Windows.Forms.Padding(1);
            this.parent_tableLayoutPanel.RowCount = 2;
            this.parent_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.parent_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.parent_tableLayoutPanel.Size = new System.Drawing.Size(502, 202);
            this.parent_tableLayoutPanel.TabIndex = 3;
            // 
            // eve_tableLayoutPanel
            // 
            this.eve_tableLayoutPanel.BackColor = System.Drawing.Color.White;
            this.eve_tableLayoutPanel.ColumnCount = 3;
            this.eve_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 120F));
            this.eve_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 300F));
            this.eve_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.eve_tableLayoutPanel.Controls.Add(this.btnReadKey, 2, 1);
            this.eve_tableLayoutPanel.Controls.Add(this.tip_textBox, 1, 3);
            this.eve_tableLayoutPanel.Controls.Add(this.tip_label, 0, 3);
            this.eve_tableLayoutPanel.Controls.Add(this.pwd_textBox, 1, 2);
            this.eve_tableLayoutPanel.Controls.Add(this.can_button, 2, 5);
            this.eve_tableLayoutPanel.Controls.Add(this.keyid_textBox, 1, 1);
            this.eve_tableLayoutPanel.Controls.Add(this.pwd_label, 0, 2);
            this.eve_tableLayoutPanel.Controls.Add(this.kyid_label, 0, 1);
            this.eve_tableLayoutPanel.Controls.Add(this.update_button, 2, 4);
            this.eve_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.eve_tableLayoutPanel.Location = new System.Drawing.Point(1, 31);
            this.eve_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.eve_tableLayoutPanel.Name = "eve_tableLayoutPanel";
            this.eve_tableLayoutPanel.RowCount = 6;
            this.eve_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.eve_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.eve_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.eve_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.eve_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.eve_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.eve_tableLayoutPanel.Size = new System.Drawing.Size(500, 170);
            this.eve_tableLayoutPanel.TabIndex = 1;
            // 
            // btnReadKey
            // 
            this.btnReadKey.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(201)))), ((int)(((byte)(82)))));
            this.btnReadKey.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnReadKey.Dock = System.Windows.Forms.DockStyle.Fill;
            this.btnReadKey.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(201)))), ((int)(((byte)(82)))));
            this.btnReadKey.FlatAppearance.BorderSize = 0;
            this.btnReadKey.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnReadKey.Font = new System.Drawing.Font("黑体", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.btnReadKey.ForeColor = System.Drawing.Color.White;
            this.btnReadKey.Location = new System.Drawing.Point(421, 21);
            this.btnReadKey.Margin = new System.Windows.Forms.Padding(1);
            this.btnReadKey.Name = "btnReadKey";
            this.btnReadKey.Size = new System.Drawing.Size(78, 28);
            this.btnReadKey.TabIndex = 26;
            this.btnReadKey.Text = "读取密钥";
            this.btnReadKey.UseVisualStyleBackColor = false;
            this.btnReadKey.Click += new System.EventHandler(this.btnReadKey_Click);
            // 
            // tip_textBox
            // 
            this.tip_textBox.BackColor = System.Drawing.Color.White;
            this.tip_textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tip_textBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tip_textBox.Font = new System.Drawing.Font("黑体", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.tip_textBox.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(128)))), ((int)(((byte)(0)))));
            this.tip_textBox.Location = new System.Drawing.Point(120, 89);
            this.tip_textBox.Margin = new System.Windows.Forms.Padding(0, 9, 0, 0);
            this.tip_textBox.Name = "tip_textBox";
            this.tip_textBox.ReadOnly = true;
            this.tip_textBox.Size = new System.Drawing.Size(300, 15);
            this.tip_textBox.TabIndex = 25;
            this.tip_textBox.Text = "点击更新按钮可更新修复电子钥匙中的数据";
            // 
            // tip_label
            // 
            this.tip_label.BackColor = System.Drawing.Color.Transparent;
            this.tip_label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tip_label.Font = new System.Drawing.Font("黑体", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.tip_label.ForeColor = System.Drawing.Color.Black;
            this.tip_label.Location = new System.Drawing.Point(0, 80);
            this.tip_label.Margin = new System.Windows.Forms.Padding(0);
            this.tip_label.Name = "tip_label";
            this.tip_label.Size = new System.Drawing.Size(120, 30);
            this.tip_label.TabIndex = 23;
            this.tip_label.Text = "提示：";
            this.tip_label.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // pwd_textBox
            // 
            this.pwd_textBox.BackColor = System.Drawing.Color.White;
            this.pwd_textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.pwd_textBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pwd_textBox.Font = new System.Drawing.Font("黑体", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.pwd_textBox.Location = new System.Drawing.Point(120, 58);
            this.pwd_textBox.Margin = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.pwd_textBox.Name = "pwd_textBox";
            this.pwd_textBox.PasswordChar = '*';
            this.pwd_textBox.Size = new System.Drawing.Size(300, 15);
            this.pwd_textBox.TabIndex = 22;
            // 
            // can_button
            // 
            this.can_button.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(201)))), ((int)(((byte)(82)))));
            this.can_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.can_button.Dock = System.Windows.Forms.DockStyle.Fill;
            this.can_button.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(201)))), ((int)(((byte)(82)))));
            this.can_button.FlatAppearance.BorderSize = 0;
            this.can_button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.can_button.Font = new System.Drawing.Font("黑体", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.can_button.ForeColor = System.Drawing.Color.White;
            this.can_button.Location = new System.Drawing.Point(421, 141);
            this.can_button.Margin = new System.Windows.Forms.Padding(1);
            this.can_button.Name = "can_button";
            this.can_button.Size = new System.Drawing.Size(78, 28);
            this.can_button.TabIndex = 21;
            this.can_button.Text = "取消";
            this.can_button.UseVisualStyleBackColor = false;
            this.can_button.Click += new System.EventHandler(this.close_pictureBox_Click);
            // 
            // keyid_textBox
            // 
            this.keyid_textBox.BackColor = System.Drawing.Color.White;
            this.keyid_textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.keyid_textBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.keyid_textBox.Font = new System.Drawing.Font("黑体", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.keyid_textBox.Location = new System.Drawing.Point(120, 28);
            this.keyid_textBox.Margin = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.keyid_textBox.Name = "keyid_textBox";
            this.keyid_textBox.ReadOnly = true;
            this.keyid_textBox.Size = new System.Drawing.Size(300, 15);
            this.keyid_textBox.TabIndex = 20;
            // 
            // pwd_label
            // 
            this.pwd_label.BackColor = System.Drawing.Color.Transparent;
            this.pwd_label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pwd_label.Font = new System.Drawing.Font("黑体", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.pwd_label.ForeColor = System.Drawing.Color.Black;
            this.pwd_label.Location = new System.Drawing.Point(0, 50);
            this.pwd_label.Margin = new System.Windows.Forms.Padding(0);
            this.pwd_label.Name = "pwd_label";
            this.pwd_label.Size = new System.Drawing.Size(120, 30);
            this.pwd_label.TabIndex = 19;
            this.pwd_label.Text = "电子密钥密码：";
            this.pwd_label.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // kyid_label
            // 
            this.kyid_label.BackColor = System.Drawing.Color.Transparent;
            this.kyid_label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.kyid_label.Font = new System.Drawing.Font("黑体", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.kyid_label.ForeColor = System.Drawing.Color.Black;
            this.kyid_label.Location = new System.Drawing.Point(0, 20);
            this.kyid_label.Margin = new System.Windows.Forms.Padding(0);
            this.kyid_label.Name = "kyid_label";
            this.kyid_label.Size = new System.Drawing.Size(120, 30);
            this.kyid_label.TabIndex = 18;
            this.kyid_label.Text = "电子密钥编号：";
            this.kyid_label.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // update_button
            // 
            this.update_button.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(201)))), ((int)(((byte)(82)))));
            this.update_button.Dock = System.Windows.Forms.DockStyle.Fill;
            this.update_button.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(201)))), ((int)(((byte)(82)))));
            this.update_button.FlatAppearance.BorderSize = 0;
            this.update_button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.update_button.Font = new System.Drawing.Font("黑体", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.update_button.ForeColor = System.Drawing.Color.White;
            this.update_button.Location = new System.Drawing.Point(421, 111);
            this.update_button.Margin = new System.Windows.Forms.Padding(1);
            this.update_button.Name = "update_button";
            this.update_button.Size = new System.Drawing.Size(78, 28);
            this.update_button.TabIndex = 17;
            this.update_button.Text = "更新";
            this.update_button.UseVisualStyleBackColor = false;
            this.update_button.Click += new System.EventHandler(this.update_button_Click);
            // 
            // MainUI
            // 
            this.AcceptButton = this.update_button;
            this.AutoScaleDimensions = new System.Drawing.SizeF(5F, 10F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.can_button;
            this.ClientSize = new System.Drawing.Size(502, 202);
            this.Controls.Add(this.parent_tableLayoutPanel);
            this.Font = new System.Drawing.Font("黑体", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "MainUI";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "main_ui";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.MainUI_Load);
            this.Shown += new System.EventHandler(this.MainUI_Shown);
            this.title_tableLayoutPanel.ResumeLayout(false);
            this.title_tableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tou_pictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.close_pictureBox)).EndInit();
            this.parent_tableLayoutPanel.ResumeLayout(false);
            this.eve_tableLayoutPanel.ResumeLayout(false);
            this.eve_tableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.PictureBox close_pictureBox;
        private System.Windows.Forms.PictureBox tou_pictureBox;
        private System.Windows.Forms.Label title_label;
        private System.Windows.Forms.TableLayoutPanel title_tableLayoutPanel;
        private System.Windows.Forms.TableLayoutPanel parent_tableLayoutPanel;
        private System.Windows.Forms.TableLayoutPanel eve_tableLayoutPanel;
        private System.Windows.Forms.Button update_button;
        private System.Windows.Forms.Label kyid_label;
        private System.Windows.Forms.Label pwd_label;
        private System.Windows.Forms.Button can_button;
        private System.Windows.Forms.TextBox keyid_textBox;
        private System.Windows.Forms.TextBox pwd_textBox;
        private System.Windows.Forms.Label tip_label;
        private System.Windows.Forms.TextBox tip_textBox;
        private System.Windows.Forms.Button btnReadKey;
    }
}
