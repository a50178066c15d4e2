namespace TalreRex.Forms
{
    partial class UserSetting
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
            this.title_label = new System.Windows.Forms.Label();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.Close_pictureBox = new System.Windows.Forms.PictureBox();
            this.Parent_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.main_panel = new System.Windows.Forms.Panel();
            this.num1_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.setting_tabControl = new System.Windows.Forms.TabControl();
            this.tabBasic = new System.Windows.Forms.TabPage();
            this.chkPlugIn83 = new System.Windows.Forms.CheckBox();
            this.chkKXQR = new System.Windows.Forms.CheckBox();
            this.chkEnv = new System.Windows.Forms.CheckBox();
            this.lnkClearUserCfg = new System.Windows.Forms.LinkLabel();
            this.tabSGJB = new System.Windows.Forms.TabPage();
            this.gbJBServerUrl = new System.Windows.Forms.GroupBox();
            this.txt_jburl = new System.Windows.Forms.TextBox();
            this.rdo_jburl_other = new System.Windows.Forms.RadioButton();
            this.rdo_jburl_outer = new System.Windows.Forms.RadioButton();
            this.rdo_jburl_inner = new System.Windows.Forms.RadioButton();
            this.numbottom_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.tip_label = new System.Windows.Forms.Label();
            this.Cancel_button = new System.Windows.Forms.Button();
            this.OK_button = new System.Windows.Forms.Button();
            this.tableLayoutPanel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Close_pictureBox)).BeginInit();
            this.Parent_tableLayoutPanel.SuspendLayout();
            this.main_panel.SuspendLayout();
            this.num1_tableLayoutPanel.SuspendLayout();
            this.setting_tabControl.SuspendLayout();
            this.tabBasic.SuspendLayout();
            this.tabSGJB.SuspendLayout();
            this.gbJBServerUrl.SuspendLayout();
            this.numbottom_tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // title_label
            // 
            this.title_label.AutoSize = true;
            this.title_label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.title_label.Font = new System.Drawing.Font("黑体", 13F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.title_label.ForeColor = System.Drawing.Color.White;
            this.title_label.Location = new System.Drawing.Point(0, 0);
            this.title_label.Margin = new System.Windows.Forms.Padding(0);
            this.title_label.Name = "title_label";
            this.title_label.Size = new System.Drawing.Size(388, 30);
            this.title_label.TabIndex = 1;
            this.title_label.Text = "系统设置";
            this.title_label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.title_label.MouseDown += new System.Windows.Forms.MouseEventHandler(this.title_label_MouseDown);
            this.title_label.MouseMove += new System.Windows.Forms.MouseEventHandler(this.title_label_MouseMove);
            this.title_label.MouseUp += new System.Windows.Forms.MouseEventHandler(this.title_label_MouseUp);
            // 
            // tableLayoutPanel4
            // 
            this.tableLayoutPanel4.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(80)))), ((int)(((byte)(80)))));
            this.tableLayoutPanel4.ColumnCount = 2;
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel4.Controls.Add(this.title_label, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.Close_pictureBox, 1, 0);
            this.tableLayoutPanel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel4.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel4.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            this.tableLayoutPanel4.RowCount = 1;
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel4.Size = new System.Drawing.Size(418, 30);
            this.tableLayoutPanel4.TabIndex = 7;
            // 
            // Close_pictureBox
            // 
            this.Close_pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Close_pictureBox.Image = global::TalreRex.Properties.Resources.close;
            this.Close_pictureBox.Location = new System.Drawing.Point(388, 0);
            this.Close_pictureBox.Margin = new System.Windows.Forms.Padding(0);
            this.Close_pictureBox.Name = "Close_pictureBox";
            this.Close_pictureBox.Size = new System.Drawing.Size(30, 30);
            this.Close_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.Close_pictureBox.TabIndex = 0;
            this.Close_pictureBox.TabStop = false;
            this.Close_pictureBox.Click += new System.EventHandler(this.Close_pictureBox_Click);
            // 
            // Parent_tableLayoutPanel
            // 
            this.Parent_tableLayoutPanel.BackColor = System.Drawing.Color.White;
            this.Parent_tableLayoutPanel.ColumnCount = 1;
            this.Parent_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.Parent_tableLayoutPanel.Controls.Add(this.tableLayoutPanel4, 0, 0);
            this.Parent_tableLayoutPanel.Controls.Add(this.main_panel, 0, 1);
            this.Parent_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Parent_tableLayoutPanel.Location = new System.Drawing.Point(1, 1);
            this.Parent_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.Parent_tableLayoutPanel.Name = "Parent_tableLayoutPanel";
            this.Parent_tableLayoutPanel.RowCount = 2;
            this.Parent_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.Parent_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.Parent_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.Parent_tableLayoutPanel.Size = new System.Drawing.Size(418, 330);
            this.Parent_tableLayoutPanel.TabIndex = 9;
            // 
            // main_panel
            // 
            this.main_panel.Controls.Add(this.num1_tableLayoutPanel);
            this.main_panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.main_panel.Location = new System.Drawing.Point(0, 30);
            this.main_panel.Margin = new System.Windows.Forms.Padding(0);
            this.main_panel.Name = "main_panel";
            this.main_panel.Size = new System.Drawing.Size(418, 300);
            this.main_panel.TabIndex = 8;
            // 
            // num1_tableLayoutPanel
            // 
            this.num1_tableLayoutPanel.ColumnCount = 1;
            this.num1_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.num1_tableLayoutPanel.Controls.Add(this.setting_tabControl, 0, 0);
            this.num1_tableLayoutPanel.Controls.Add(this.numbottom_tableLayoutPanel, 0, 1);
            this.num1_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.num1_tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.num1_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.num1_tableLayoutPanel.Name = "num1_tableLayoutPanel";
            this.num1_tableLayoutPanel.RowCount = 2;
            this.num1_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 260F));
            this.num1_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.num1_tableLayoutPanel.Size = new System.Drawing.Size(418, 300);
            this.num1_tableLayoutPanel.TabIndex = 0;
            // 
            // setting_tabControl
            // 
            this.setting_tabControl.Controls.Add(this.tabBasic);
            this.setting_tabControl.Controls.Add(this.tabSGJB);
            this.setting_tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.setting_tabControl.Location = new System.Drawing.Point(0, 0);
            this.setting_tabControl.Margin = new System.Windows.Forms.Padding(0);
            this.setting_tabControl.Name = "setting_tabControl";
            this.setting_tabControl.SelectedIndex = 0;
            this.setting_tabControl.Size = new System.Drawing.Size(418, 260);
            this.setting_tabControl.TabIndex = 1;
            // 
            // tabBasic
            // 
            this.tabBasic.Controls.Add(this.chkPlugIn83);
            this.tabBasic.Controls.Add(this.chkKXQR);
            this.tabBasic.Controls.Add(this.chkEnv);
            this.tabBasic.Controls.Add(this.lnkClearUserCfg);
            this.tabBasic.Location = new System.Drawing.Point(4, 23);
            this.tabBasic.Name = "tabBasic";
            this.tabBasic.Padding = new System.Windows.Forms.Padding(3);
            this.tabBasic.Size = new System.Drawing.Size(410, 233);
            this.tabBasic.TabIndex = 1;
            this.tabBasic.Text = "常规设置";
            this.tabBasic.UseVisualStyleBackColor = true;
            // 
            // chkPlugIn83
            // 
            this.chkPlugIn83.AutoSize = true;
            this.chkPlugIn83.Location = new System.Drawing.Point(16, 73);
            this.chkPlugIn83.Margin = new System.Windows.Forms.Padding(0);
            this.chkPlugIn83.Name = "chkPlugIn83";
            this.chkPlugIn83.Padding = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.chkPlugIn83.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.chkPlugIn83.Size = new System.Drawing.Size(124, 25);
            this.chkPlugIn83.TabIndex = 6;
            this.chkPlugIn83.Text = "兼容低版本功能";
            this.chkPlugIn83.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.chkPlugIn83.UseVisualStyleBackColor = true;
            // 
            // chkKXQR
            // 
            this.chkKXQR.AutoSize = true;
            this.chkKXQR.Location = new System.Drawing.Point(232, 25);
            this.chkKXQR.Margin = new System.Windows.Forms.Padding(0);
            this.chkKXQR.Name = "chkKXQR";
            this.chkKXQR.Padding = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.chkKXQR.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.chkKXQR.Size = new System.Drawing.Size(152, 25);
            this.chkKXQR.TabIndex = 5;
            this.chkKXQR.Text = "是否开启可信扫码签";
            this.chkKXQR.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.chkKXQR.UseVisualStyleBackColor = true;
            this.chkKXQR.Visible = false;
            // 
            // chkEnv
            // 
            this.chkEnv.AutoSize = true;
            this.chkEnv.Enabled = false;
            this.chkEnv.Location = new System.Drawing.Point(16, 25);
            this.chkEnv.Margin = new System.Windows.Forms.Padding(0);
            this.chkEnv.Name = "chkEnv";
            this.chkEnv.Padding = new System.Windows.Forms.Padding(0, 8, 0, 0);
            this.chkEnv.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.chkEnv.Size = new System.Drawing.Size(138, 25);
            this.chkEnv.TabIndex = 4;
            this.chkEnv.Text = "是否开启环境检测";
            this.chkEnv.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.chkEnv.UseVisualStyleBackColor = true;
            // 
            // lnkClearUserCfg
            // 
            this.lnkClearUserCfg.AutoSize = true;
            this.lnkClearUserCfg.Location = new System.Drawing.Point(13, 212);
            this.lnkClearUserCfg.Margin = new System.Windows.Forms.Padding(10, 5, 3, 5);
            this.lnkClearUserCfg.Name = "lnkClearUserCfg";
            this.lnkClearUserCfg.Size = new System.Drawing.Size(105, 13);
            this.lnkClearUserCfg.TabIndex = 5;
            this.lnkClearUserCfg.TabStop = true;
            this.lnkClearUserCfg.Text = "恢复至初始配置";
            this.lnkClearUserCfg.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.lnkClearUserCfg.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkClearUserCfg_LinkClicked);
            // 
            // tabSGJB
            // 
            this.tabSGJB.Controls.Add(this.gbJBServerUrl);
            this.tabSGJB.Location = new System.Drawing.Point(4, 23);
            this.tabSGJB.Margin = new System.Windows.Forms.Padding(0);
            this.tabSGJB.Name = "tabSGJB";
            this.tabSGJB.Size = new System.Drawing.Size(410, 233);
            this.tabSGJB.TabIndex = 0;
            this.tabSGJB.Text = "SGJB设置";
            this.tabSGJB.UseVisualStyleBackColor = true;
            // 
            // gbJBServerUrl
            // 
            this.gbJBServerUrl.Controls.Add(this.txt_jburl);
            this.gbJBServerUrl.Controls.Add(this.rdo_jburl_other);
            this.gbJBServerUrl.Controls.Add(this.rdo_jburl_outer);
            this.gbJBServerUrl.Controls.Add(this.rdo_jburl_inner);
            this.gbJBServerUrl.Location = new System.Drawing.Point(25, 13);
            this.gbJBServerUrl.Name = "gbJBServerUrl";
            this.gbJBServerUrl.Size = new System.Drawing.Size(360, 104);
            this.gbJBServerUrl.TabIndex = 8;
            this.gbJBServerUrl.TabStop = false;
            this.gbJBServerUrl.Text = "服务地址配置";
            // 
            // txt_jburl
            // 
            this.txt_jburl.Location = new System.Drawing.Point(11, 61);
            this.txt_jburl.Name = "txt_jburl";
            this.txt_jburl.Size = new System.Drawing.Size(343, 22);
            this.txt_jburl.TabIndex = 3;
            // 
            // rdo_jburl_other
            // 
            this.rdo_jburl_other.AutoSize = true;
            this.rdo_jburl_other.Location = new System.Drawing.Point(287, 29);
            this.rdo_jburl_other.Name = "rdo_jburl_other";
            this.rdo_jburl_other.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.rdo_jburl_other.Size = new System.Drawing.Size(67, 17);
            this.rdo_jburl_other.TabIndex = 2;
            this.rdo_jburl_other.Tag = "3";
            this.rdo_jburl_other.Text = "自定义";
            this.rdo_jburl_other.UseVisualStyleBackColor = true;
            this.rdo_jburl_other.CheckedChanged += new System.EventHandler(this.rdo_sgjb_CheckedChanged);
            // 
            // rdo_jburl_outer
            // 
            this.rdo_jburl_outer.AutoSize = true;
            this.rdo_jburl_outer.Checked = true;
            this.rdo_jburl_outer.Location = new System.Drawing.Point(11, 29);
            this.rdo_jburl_outer.Name = "rdo_jburl_outer";
            this.rdo_jburl_outer.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.rdo_jburl_outer.Size = new System.Drawing.Size(95, 17);
            this.rdo_jburl_outer.TabIndex = 1;
            this.rdo_jburl_outer.TabStop = true;
            this.rdo_jburl_outer.Tag = "1";
            this.rdo_jburl_outer.Text = "外部供应商";
            this.rdo_jburl_outer.UseVisualStyleBackColor = true;
            this.rdo_jburl_outer.CheckedChanged += new System.EventHandler(this.rdo_sgjb_CheckedChanged);
            // 
            // rdo_jburl_inner
            // 
            this.rdo_jburl_inner.AutoSize = true;
            this.rdo_jburl_inner.Location = new System.Drawing.Point(154, 29);
            this.rdo_jburl_inner.Name = "rdo_jburl_inner";
            this.rdo_jburl_inner.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.rdo_jburl_inner.Size = new System.Drawing.Size(81, 17);
            this.rdo_jburl_inner.TabIndex = 0;
            this.rdo_jburl_inner.Tag = "2";
            this.rdo_jburl_inner.Text = "内部用户";
            this.rdo_jburl_inner.UseVisualStyleBackColor = true;
            this.rdo_jburl_inner.CheckedChanged += new System.EventHandler(this.rdo_sgjb_CheckedChanged);
            // 
            // numbottom_tableLayoutPanel
            // 
            this.numbottom_tableLayoutPanel.ColumnCount = 3;
            this.numbottom_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.numbottom_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            this.numbottom_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            this.numbottom_tableLayoutPanel.Controls.Add(this.tip_label, 0, 0);
            this.numbottom_tableLayoutPanel.Controls.Add(this.Cancel_button, 2, 0);
            this.numbottom_tableLayoutPanel.Controls.Add(this.OK_button, 1, 0);
            this.numbottom_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.numbottom_tableLayoutPanel.Location = new System.Drawing.Point(0, 260);
            this.numbottom_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.numbottom_tableLayoutPanel.Name = "numbottom_tableLayoutPanel";
            this.numbottom_tableLayoutPanel.RowCount = 1;
            this.numbottom_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.numbottom_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.numbottom_tableLayoutPanel.Size = new System.Drawing.Size(418, 40);
            this.numbottom_tableLayoutPanel.TabIndex = 2;
            // 
            // tip_label
            // 
            this.tip_label.AutoSize = true;
            this.tip_label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tip_label.Font = new System.Drawing.Font("黑体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.tip_label.ForeColor = System.Drawing.Color.Red;
            this.tip_label.Location = new System.Drawing.Point(0, 0);
            this.tip_label.Margin = new System.Windows.Forms.Padding(0);
            this.tip_label.Name = "tip_label";
            this.tip_label.Size = new System.Drawing.Size(218, 40);
            this.tip_label.TabIndex = 7;
            this.tip_label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // Cancel_button
            // 
            this.Cancel_button.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(149)))), ((int)(((byte)(252)))));
            this.Cancel_button.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Cancel_button.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(201)))), ((int)(((byte)(82)))));
            this.Cancel_button.FlatAppearance.BorderSize = 0;
            this.Cancel_button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.Cancel_button.Font = new System.Drawing.Font("黑体", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.Cancel_button.ForeColor = System.Drawing.Color.White;
            this.Cancel_button.Location = new System.Drawing.Point(323, 5);
            this.Cancel_button.Margin = new System.Windows.Forms.Padding(5);
            this.Cancel_button.Name = "Cancel_button";
            this.Cancel_button.Size = new System.Drawing.Size(90, 30);
            this.Cancel_button.TabIndex = 6;
            this.Cancel_button.Text = "取消";
            this.Cancel_button.UseVisualStyleBackColor = false;
            this.Cancel_button.Click += new System.EventHandler(this.Close_pictureBox_Click);
            // 
            // OK_button
            // 
            this.OK_button.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(149)))), ((int)(((byte)(252)))));
            this.OK_button.Dock = System.Windows.Forms.DockStyle.Fill;
            this.OK_button.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(201)))), ((int)(((byte)(82)))));
            this.OK_button.FlatAppearance.BorderSize = 0;
            this.OK_button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.OK_button.Font = new System.Drawing.Font("黑体", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.OK_button.ForeColor = System.Drawing.Color.White;
            this.OK_button.Location = new System.Drawing.Point(223, 5);
            this.OK_button.Margin = new System.Windows.Forms.Padding(5);
            this.OK_button.Name = "OK_button";
            this.OK_button.Size = new System.Drawing.Size(90, 30);
            this.OK_button.TabIndex = 5;
            this.OK_button.Text = "保存";
            this.OK_button.UseVisualStyleBackColor = false;
            this.OK_button.Click += new System.EventHandler(this.OK_button_Click);
            // 
            // UserSetting
            // 
            this.AcceptButton = this.OK_button;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(80)))), ((int)(((byte)(80)))));
            this.ClientSize = new System.Drawing.Size(420, 332);
            this.Controls.Add(this.Parent_tableLayoutPanel);
            this.Font = new System.Drawing.Font("黑体", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "UserSetting";
            this.Padding = new System.Windows.Forms.Padding(1);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "UserSetting";
            this.Load += new System.EventHandler(this.UserSetting_Load);
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Close_pictureBox)).EndInit();
            this.Parent_tableLayoutPanel.ResumeLayout(false);
            this.main_panel.ResumeLayout(false);
            this.num1_tableLayoutPanel.ResumeLayout(false);
            this.setting_tabControl.ResumeLayout(false);
            this.tabBasic.ResumeLayout(false);
            this.tabBasic.PerformLayout();
            this.tabSGJB.ResumeLayout(false);
            this.gbJBServerUrl.ResumeLayout(false);
            this.gbJBServerUrl.PerformLayout();
            this.numbottom_tableLayoutPanel.ResumeLayout(false);
            this.numbottom_tableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Label title_label;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private System.Windows.Forms.PictureBox Close_pictureBox;
        private System.Windows.Forms.TableLayoutPanel Parent_tableLayoutPanel;
        private System.Windows.Forms.Panel main_panel;
        private System.Windows.Forms.TableLayoutPanel num1_tableLayoutPanel;
        private System.Windows.Forms.TabControl setting_tabControl;
        private System.Windows.Forms.TabPage tabSGJB;
        private System.Windows.Forms.TableLayoutPanel numbottom_tableLayoutPanel;
        private System.Windows.Forms.Button OK_button;
        private System.Windows.Forms.Button Cancel_button;
        private System.Windows.Forms.Label tip_label;
        private System.Windows.Forms.GroupBox gbJBServerUrl;
        private System.Windows.Forms.TextBox txt_jburl;
        private System.Windows.Forms.RadioButton rdo_jburl_other;
        private System.Windows.Forms.RadioButton rdo_jburl_outer;
        private System.Windows.Forms.RadioButton rdo_jburl_inner;
        private System.Windows.Forms.TabPage tabBasic;
        private System.Windows.Forms.CheckBox chkEnv;
        private System.Windows.Forms.LinkLabel lnkClearUserCfg;
        private System.Windows.Forms.CheckBox chkKXQR;
        private System.Windows.Forms.CheckBox chkPlugIn83;
    }
}
