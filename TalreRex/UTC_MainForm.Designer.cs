namespace TalreRex
{
    partial class UTC_MainForm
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
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(UTC_MainForm));
            this.parent_tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.pbtoplogo = new System.Windows.Forms.PictureBox();
            this.lblTopTitle = new System.Windows.Forms.Label();
            this.UserLogIn_PicBox = new System.Windows.Forms.PictureBox();
            this.User_ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.User_Info_ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.BindDevToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ChangeAcc_ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.Exit_ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.Setting_pictureBox = new System.Windows.Forms.PictureBox();
            this.MiniClose = new System.Windows.Forms.PictureBox();
            this.pictureBox5 = new System.Windows.Forms.PictureBox();
            this.parent_panel = new System.Windows.Forms.Panel();
            this.Mini_NotifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.Mini_ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.Update_Daemon = new System.Windows.Forms.ToolStripMenuItem();
            this.About_daemon = new System.Windows.Forms.ToolStripMenuItem();
            this.Display_daemon = new System.Windows.Forms.ToolStripMenuItem();
            this.Hide_daemon = new System.Windows.Forms.ToolStripMenuItem();
            this.Exit_daemon = new System.Windows.Forms.ToolStripMenuItem();
            this.parent_tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbtoplogo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.UserLogIn_PicBox)).BeginInit();
            this.User_ContextMenuStrip.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Setting_pictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.MiniClose)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox5)).BeginInit();
            this.Mini_ContextMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // parent_tableLayoutPanel1
            // 
            this.parent_tableLayoutPanel1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(80)))), ((int)(((byte)(80)))));
            this.parent_tableLayoutPanel1.ColumnCount = 1;
            this.parent_tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.parent_tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 0);
            this.parent_tableLayoutPanel1.Controls.Add(this.parent_panel, 0, 1);
            this.parent_tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.parent_tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.parent_tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.parent_tableLayoutPanel1.Name = "parent_tableLayoutPanel1";
            this.parent_tableLayoutPanel1.RowCount = 2;
            this.parent_tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.parent_tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.parent_tableLayoutPanel1.Size = new System.Drawing.Size(900, 600);
            this.parent_tableLayoutPanel1.TabIndex = 2;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(80)))), ((int)(((byte)(80)))), ((int)(((byte)(80)))));
            this.tableLayoutPanel2.ColumnCount = 6;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel2.Controls.Add(this.pbtoplogo, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.lblTopTitle, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.UserLogIn_PicBox, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.Setting_pictureBox, 3, 0);
            this.tableLayoutPanel2.Controls.Add(this.MiniClose, 4, 0);
            this.tableLayoutPanel2.Controls.Add(this.pictureBox5, 5, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(900, 30);
            this.tableLayoutPanel2.TabIndex = 0;
            this.tableLayoutPanel2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.tableLayoutPanel2_MouseDown);
            this.tableLayoutPanel2.MouseMove += new System.Windows.Forms.MouseEventHandler(this.tableLayoutPanel2_MouseMove);
            this.tableLayoutPanel2.MouseUp += new System.Windows.Forms.MouseEventHandler(this.tableLayoutPanel2_MouseUp);
            // 
            // pbtoplogo
            // 
            this.pbtoplogo.Image = global::TalreRex.Properties.Resources.左上角图标;
            this.pbtoplogo.Location = new System.Drawing.Point(0, 0);
            this.pbtoplogo.Margin = new System.Windows.Forms.Padding(0);
            this.pbtoplogo.Name = "pbtoplogo";
            this.pbtoplogo.Size = new System.Drawing.Size(30, 30);
            this.pbtoplogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbtoplogo.TabIndex = 0;
            this.pbtoplogo.TabStop = false;
            // 
            // lblTopTitle
            // 
            this.lblTopTitle.AutoSize = true;
            this.lblTopTitle.Dock = System.Windows.Forms.DockStyle.Left;
            this.lblTopTitle.Font = new System.Drawing.Font("黑体", 10.5F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.lblTopTitle.ForeColor = System.Drawing.Color.White;
            this.lblTopTitle.Location = new System.Drawing.Point(31, 0);
            this.lblTopTitle.Margin = new System.Windows.Forms.Padding(1, 0, 1, 0);
            this.lblTopTitle.Name = "lblTopTitle";
            this.lblTopTitle.Size = new System.Drawing.Size(157, 30);
            this.lblTopTitle.TabIndex = 1;
            this.lblTopTitle.Text = "优泰电子签章辅助控件";
            this.lblTopTitle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // UserLogIn_PicBox
            // 
            this.UserLogIn_PicBox.ContextMenuStrip = this.User_ContextMenuStrip;
            this.UserLogIn_PicBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.UserLogIn_PicBox.Enabled = false;
            this.UserLogIn_PicBox.Image = global::TalreRex.Properties.Resources.avater;
            this.UserLogIn_PicBox.Location = new System.Drawing.Point(783, 3);
            this.UserLogIn_PicBox.Name = "UserLogIn_PicBox";
            this.UserLogIn_PicBox.Size = new System.Drawing.Size(24, 24);
            this.UserLogIn_PicBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.UserLogIn_PicBox.TabIndex = 2;
            this.UserLogIn_PicBox.TabStop = false;
            this.UserLogIn_PicBox.MouseClick += new System.Windows.Forms.MouseEventHandler(this.UserLogIn_PicBox_MouseClick);
            // 
            // User_ContextMenuStrip
            // 
            this.User_ContextMenuStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.User_ContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.User_Info_ToolStripMenuItem,
            this.BindDevToolStripMenuItem,
            this.ChangeAcc_ToolStripMenuItem,
            this.Exit_ToolStripMenuItem});
            this.User_ContextMenuStrip.Name = "User_ContextMenuStrip";
            this.User_ContextMenuStrip.Size = new System.Drawing.Size(173, 86);
            // 
            // User_Info_ToolStripMenuItem
            // 
            this.User_Info_ToolStripMenuItem.AutoSize = false;
            this.User_Info_ToolStripMenuItem.Font = new System.Drawing.Font("Microsoft YaHei UI", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.User_Info_ToolStripMenuItem.Name = "User_Info_ToolStripMenuItem";
            this.User_Info_ToolStripMenuItem.Size = new System.Drawing.Size(150, 20);
            this.User_Info_ToolStripMenuItem.Text = "会员信息";
            // 
            // BindDevToolStripMenuItem
            // 
            this.BindDevToolStripMenuItem.Name = "BindDevToolStripMenuItem";
            this.BindDevToolStripMenuItem.Size = new System.Drawing.Size(172, 22);
            this.BindDevToolStripMenuItem.Text = "我要绑定硬件设备";
            this.BindDevToolStripMenuItem.Click += new System.EventHandler(this.BindDevToolStripMenuItem_Click);
            // 
            // ChangeAcc_ToolStripMenuItem
            // 
            this.ChangeAcc_ToolStripMenuItem.AutoSize = false;
            this.ChangeAcc_ToolStripMenuItem.Font = new System.Drawing.Font("Microsoft YaHei UI", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.ChangeAcc_ToolStripMenuItem.Name = "ChangeAcc_ToolStripMenuItem";
            this.ChangeAcc_ToolStripMenuItem.Size = new System.Drawing.Size(150, 20);
            this.ChangeAcc_ToolStripMenuItem.Text = "切换账号";
            this.ChangeAcc_ToolStripMenuItem.Click += new System.EventHandler(this.ChangeAcc_ToolStripMenuItem_Click);
            // 
            // Exit_ToolStripMenuItem
            // 
            this.Exit_ToolStripMenuItem.AutoSize = false;
            this.Exit_ToolStripMenuItem.Font = new System.Drawing.Font("Microsoft YaHei UI", 7.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.Exit_ToolStripMenuItem.Name = "Exit_ToolStripMenuItem";
            this.Exit_ToolStripMenuItem.Size = new System.Drawing.Size(150, 20);
            this.Exit_ToolStripMenuItem.Text = "退出";
            this.Exit_ToolStripMenuItem.Click += new System.EventHandler(this.Exit_ToolStripMenuItem_Click);
            // 
            // Setting_pictureBox
            // 
            this.Setting_pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.Setting_pictureBox.Image = global::TalreRex.Properties.Resources.menu;
            this.Setting_pictureBox.Location = new System.Drawing.Point(810, 0);
            this.Setting_pictureBox.Margin = new System.Windows.Forms.Padding(0);
            this.Setting_pictureBox.Name = "Setting_pictureBox";
            this.Setting_pictureBox.Size = new System.Drawing.Size(30, 30);
            this.Setting_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.Setting_pictureBox.TabIndex = 3;
            this.Setting_pictureBox.TabStop = false;
            this.Setting_pictureBox.Click += new System.EventHandler(this.Setting_pictureBox_Click);
            // 
            // MiniClose
            // 
            this.MiniClose.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MiniClose.Image = global::TalreRex.Properties.Resources.min_a;
            this.MiniClose.Location = new System.Drawing.Point(840, 0);
            this.MiniClose.Margin = new System.Windows.Forms.Padding(0);
            this.MiniClose.Name = "MiniClose";
            this.MiniClose.Size = new System.Drawing.Size(30, 30);
            this.MiniClose.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.MiniClose.TabIndex = 4;
            this.MiniClose.TabStop = false;
            this.MiniClose.Click += new System.EventHandler(this.Hide_daemon_Click);
            // 
            // pictureBox5
            // 
            this.pictureBox5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox5.Image = global::TalreRex.Properties.Resources.close;
            this.pictureBox5.Location = new System.Drawing.Point(870, 0);
            this.pictureBox5.Margin = new System.Windows.Forms.Padding(0);
            this.pictureBox5.Name = "pictureBox5";
            this.pictureBox5.Size = new System.Drawing.Size(30, 30);
            this.pictureBox5.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox5.TabIndex = 5;
            this.pictureBox5.TabStop = false;
            this.pictureBox5.Click += new System.EventHandler(this.Hide_daemon_Click);
            this.pictureBox5.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pictureBox5_MouseDown);
            this.pictureBox5.MouseEnter += new System.EventHandler(this.pictureBox5_MouseEnter);
            this.pictureBox5.MouseLeave += new System.EventHandler(this.pictureBox5_MouseLeave);
            // 
            // parent_panel
            // 
            this.parent_panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.parent_panel.Location = new System.Drawing.Point(0, 30);
            this.parent_panel.Margin = new System.Windows.Forms.Padding(0);
            this.parent_panel.Name = "parent_panel";
            this.parent_panel.Size = new System.Drawing.Size(900, 570);
            this.parent_panel.TabIndex = 1;
            // 
            // Mini_NotifyIcon
            // 
            this.Mini_NotifyIcon.ContextMenuStrip = this.Mini_ContextMenuStrip;
            this.Mini_NotifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("Mini_NotifyIcon.Icon")));
            this.Mini_NotifyIcon.Text = "优泰电子签章辅助控件";
            this.Mini_NotifyIcon.Visible = true;
            this.Mini_NotifyIcon.DoubleClick += new System.EventHandler(this.Display_daemon_Click);
            // 
            // Mini_ContextMenuStrip
            // 
            this.Mini_ContextMenuStrip.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.Mini_ContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.Update_Daemon,
            this.About_daemon,
            this.Display_daemon,
            this.Hide_daemon,
            this.Exit_daemon});
            this.Mini_ContextMenuStrip.Name = "Mini_ContextMenuStrip";
            this.Mini_ContextMenuStrip.Size = new System.Drawing.Size(129, 134);
            this.Mini_ContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.Mini_ContextMenuStrip_Opening);
            // 
            // Update_Daemon
            // 
            this.Update_Daemon.Image = global::TalreRex.Properties.Resources.update;
            this.Update_Daemon.Name = "Update_Daemon";
            this.Update_Daemon.Size = new System.Drawing.Size(128, 26);
            this.Update_Daemon.Text = "检测更新";
            this.Update_Daemon.Click += new System.EventHandler(this.Update_Daemon_Click);
            // 
            // About_daemon
            // 
            this.About_daemon.Image = global::TalreRex.Properties.Resources.关于;
            this.About_daemon.Name = "About_daemon";
            this.About_daemon.Size = new System.Drawing.Size(128, 26);
            this.About_daemon.Text = "关于";
            this.About_daemon.Click += new System.EventHandler(this.About_daemon_Click);
            // 
            // Display_daemon
            // 
            this.Display_daemon.Image = global::TalreRex.Properties.Resources.显示;
            this.Display_daemon.Name = "Display_daemon";
            this.Display_daemon.Size = new System.Drawing.Size(128, 26);
            this.Display_daemon.Text = "显示";
            this.Display_daemon.Click += new System.EventHandler(this.Display_daemon_Click);
            // 
            // Hide_daemon
            // 
            this.Hide_daemon.Image = global::TalreRex.Properties.Resources.隐藏;
            this.Hide_daemon.Name = "Hide_daemon";
            this.Hide_daemon.Size = new System.Drawing.Size(128, 26);
            this.Hide_daemon.Text = "隐藏";
            this.Hide_daemon.Click += new System.EventHandler(this.Hide_daemon_Click);
            // 
            // Exit_daemon
            // 
            this.Exit_daemon.Image = global::TalreRex.Properties.Resources.退出;
            this.Exit_daemon.Name = "Exit_daemon";
            this.Exit_daemon.Size = new System.Drawing.Size(128, 26);
            this.Exit_daemon.Text = "退出";
            this.Exit_daemon.Click += new System.EventHandler(this.Exit_daemon_Click);
            // 
            // UTC_MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(5F, 10F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(900, 600);
            this.Controls.Add(this.parent_tableLayoutPanel1);
            this.Font = new System.Drawing.Font("黑体", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(1, 2, 1, 2);
            this.MaximizeBox = false;
            this.Name = "UTC_MainForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "优泰电子签章辅助控件";
            this.Load += new System.EventHandler(this.UTC_MainForm_Load);
            this.Shown += new System.EventHandler(this.UTC_MainForm_Shown);
            this.parent_tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbtoplogo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.UserLogIn_PicBox)).EndInit();
            this.User_ContextMenuStrip.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.Setting_pictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.MiniClose)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox5)).EndInit();
            this.Mini_ContextMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.TableLayoutPanel parent_tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.PictureBox pbtoplogo;
        private System.Windows.Forms.Label lblTopTitle;
        private System.Windows.Forms.PictureBox Setting_pictureBox;
        private System.Windows.Forms.PictureBox MiniClose;
        private System.Windows.Forms.PictureBox pictureBox5;
        private System.Windows.Forms.NotifyIcon Mini_NotifyIcon;
        private System.Windows.Forms.ContextMenuStrip Mini_ContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem About_daemon;
        private System.Windows.Forms.ToolStripMenuItem Display_daemon;
        private System.Windows.Forms.ToolStripMenuItem Hide_daemon;
        private System.Windows.Forms.ToolStripMenuItem Exit_daemon;
        private System.Windows.Forms.Panel parent_panel;
        private System.Windows.Forms.ToolStripMenuItem Update_Daemon;
        private System.Windows.Forms.ContextMenuStrip User_ContextMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem User_Info_ToolStripMenuItem;
        internal System.Windows.Forms.PictureBox UserLogIn_PicBox;
        private System.Windows.Forms.ToolStripMenuItem ChangeAcc_ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem Exit_ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem BindDevToolStripMenuItem;
    }
}
