namespace TalreRex.UEnvironment.Forms {
    partial class UF_End {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.parent_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.bool_label = new System.Windows.Forms.Label();
            this.title_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.close_pictureBox = new System.Windows.Forms.PictureBox();
            this.ao_label = new System.Windows.Forms.Label();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.slo_button = new System.Windows.Forms.Button();
            this.parent_tableLayoutPanel.SuspendLayout();
            this.title_tableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.close_pictureBox)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // parent_tableLayoutPanel
            // 
            this.parent_tableLayoutPanel.AutoSize = true;
            this.parent_tableLayoutPanel.BackColor = System.Drawing.Color.White;
            this.parent_tableLayoutPanel.ColumnCount = 1;
            this.parent_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.parent_tableLayoutPanel.Controls.Add(this.bool_label, 0, 3);
            this.parent_tableLayoutPanel.Controls.Add(this.title_tableLayoutPanel, 0, 0);
            this.parent_tableLayoutPanel.Controls.Add(this.tableLayoutPanel1, 0, 5);
            this.parent_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.parent_tableLayoutPanel.Location = new System.Drawing.Point(1, 1);
            this.parent_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.parent_tableLayoutPanel.Name = "parent_tableLayoutPanel";
            this.parent_tableLayoutPanel.RowCount = 6;
            this.parent_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.parent_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.parent_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.parent_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.parent_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.parent_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.parent_tableLayoutPanel.Size = new System.Drawing.Size(298, 198);
            this.parent_tableLayoutPanel.TabIndex = 11;
            // 
            // bool_label
            // 
            this.bool_label.AutoSize = true;
            this.bool_label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.bool_label.Font = new System.Drawing.Font("黑体", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.bool_label.Location = new System.Drawing.Point(3, 90);
            this.bool_label.Name = "bool_label";
            this.bool_label.Size = new System.Drawing.Size(292, 30);
            this.bool_label.TabIndex = 10;
            this.bool_label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // title_tableLayoutPanel
            // 
            this.title_tableLayoutPanel.BackColor = System.Drawing.Color.FromArgb(0, 149, 252);
            this.title_tableLayoutPanel.ColumnCount = 2;
            this.title_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.title_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.title_tableLayoutPanel.Controls.Add(this.close_pictureBox, 1, 0);
            this.title_tableLayoutPanel.Controls.Add(this.ao_label, 0, 0);
            this.title_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.title_tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.title_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.title_tableLayoutPanel.Name = "title_tableLayoutPanel";
            this.title_tableLayoutPanel.RowCount = 1;
            this.title_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.title_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.title_tableLayoutPanel.Size = new System.Drawing.Size(298, 30);
            this.title_tableLayoutPanel.TabIndex = 7;
            // 
            // close_pictureBox
            // 
            this.close_pictureBox.BackColor = System.Drawing.Color.FromArgb(80, 80, 80);
            this.close_pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.close_pictureBox.Image = global::TalreRex.Properties.Resources.close;
            this.close_pictureBox.Location = new System.Drawing.Point(268, 0);
            this.close_pictureBox.Margin = new System.Windows.Forms.Padding(0);
            this.close_pictureBox.Name = "close_pictureBox";
            this.close_pictureBox.Size = new System.Drawing.Size(30, 30);
            this.close_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.close_pictureBox.TabIndex = 0;
            this.close_pictureBox.TabStop = false;
            this.close_pictureBox.Click += new System.EventHandler(this.close_pictureBox_Click);
            // 
            // ao_label
            // 
            this.ao_label.AutoSize = true;
            this.ao_label.BackColor = System.Drawing.Color.FromArgb(80, 80, 80);
            this.ao_label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.ao_label.Font = new System.Drawing.Font("黑体", 10.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.ao_label.ForeColor = System.Drawing.Color.White;
            this.ao_label.Location = new System.Drawing.Point(0, 0);
            this.ao_label.Margin = new System.Windows.Forms.Padding(0);
            this.ao_label.Name = "ao_label";
            this.ao_label.Size = new System.Drawing.Size(268, 30);
            this.ao_label.TabIndex = 1;
            this.ao_label.Text = "检测完成";
            this.ao_label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.ao_label.MouseDown += new System.Windows.Forms.MouseEventHandler(this.ao_label_MouseDown);
            this.ao_label.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ao_label_MouseMove);
            this.ao_label.MouseUp += new System.Windows.Forms.MouseEventHandler(this.ao_label_MouseUp);
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.slo_button, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 150);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 56.07477F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 43.92523F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(298, 48);
            this.tableLayoutPanel1.TabIndex = 12;
            // 
            // slo_button
            // 
            this.slo_button.BackColor = System.Drawing.Color.FromArgb(0, 149, 252);
            this.slo_button.Dock = System.Windows.Forms.DockStyle.Fill;
            this.slo_button.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(0, 201, 82);
            this.slo_button.FlatAppearance.BorderSize = 0;
            this.slo_button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.slo_button.Font = new System.Drawing.Font("黑体", 10.5F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.slo_button.ForeColor = System.Drawing.Color.White;
            this.slo_button.Location = new System.Drawing.Point(100, 0);
            this.slo_button.Margin = new System.Windows.Forms.Padding(100, 0, 100, 0);
            this.slo_button.Name = "slo_button";
            this.slo_button.Size = new System.Drawing.Size(98, 26);
            this.slo_button.TabIndex = 12;
            this.slo_button.Text = "确定";
            this.slo_button.UseVisualStyleBackColor = false;
            this.slo_button.Click += new System.EventHandler(this.close_pictureBox_Click);
            // 
            // UF_End
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(300, 200);
            this.Controls.Add(this.parent_tableLayoutPanel);
            this.Font = new System.Drawing.Font("黑体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "UF_End";
            this.Padding = new System.Windows.Forms.Padding(1);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "UF_End";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.UF_End_Load);
            this.parent_tableLayoutPanel.ResumeLayout(false);
            this.parent_tableLayoutPanel.PerformLayout();
            this.title_tableLayoutPanel.ResumeLayout(false);
            this.title_tableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.close_pictureBox)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.TableLayoutPanel parent_tableLayoutPanel;
        private System.Windows.Forms.Label bool_label;
        private System.Windows.Forms.TableLayoutPanel title_tableLayoutPanel;
        private System.Windows.Forms.PictureBox close_pictureBox;
        public System.Windows.Forms.Label ao_label;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Button slo_button;
    }
}
