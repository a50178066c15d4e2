using System.ComponentModel;
using System.Windows.Forms;

namespace ZalneLio.FormList
{
    partial class WS_Login
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.PopTimer = new System.Windows.Forms.Timer(this.components);
            this.KEYQR_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.bdy_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.keysig_button = new System.Windows.Forms.Button();
            this.tkx_button = new System.Windows.Forms.Button();
            this.work_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.body_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.title_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.bdevice_label = new System.Windows.Forms.Label();
            this.close = new System.Windows.Forms.PictureBox();
            this.mini_noti_local = new System.Windows.Forms.NotifyIcon(this.components);
            this.KEYQR_tableLayoutPanel.SuspendLayout();
            this.bdy_tableLayoutPanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.body_tableLayoutPanel.SuspendLayout();
            this.title_tableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.close)).BeginInit();
            this.SuspendLayout();
            // 
            // PopTimer
            // 
            this.PopTimer.Interval = 2000;
            this.PopTimer.Tick += new System.EventHandler(this.PopTimer_Tick);
            // 
            // KEYQR_tableLayoutPanel
            // 
            this.KEYQR_tableLayoutPanel.BackColor = System.Drawing.Color.White;
            this.KEYQR_tableLayoutPanel.ColumnCount = 1;
            this.KEYQR_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 322F));
            this.KEYQR_tableLayoutPanel.Controls.Add(this.bdy_tableLayoutPanel, 0, 0);
            this.KEYQR_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.KEYQR_tableLayoutPanel.Location = new System.Drawing.Point(1, 31);
            this.KEYQR_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(1);
            this.KEYQR_tableLayoutPanel.Name = "KEYQR_tableLayoutPanel";
            this.KEYQR_tableLayoutPanel.RowCount = 1;
            this.KEYQR_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.KEYQR_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 290F));
            this.KEYQR_tableLayoutPanel.Size = new System.Drawing.Size(322, 290);
            this.KEYQR_tableLayoutPanel.TabIndex = 10;
            // 
            // bdy_tableLayoutPanel
            // 
            this.bdy_tableLayoutPanel.ColumnCount = 1;
            this.bdy_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.bdy_tableLayoutPanel.Controls.Add(this.tableLayoutPanel1, 0, 0);
            this.bdy_tableLayoutPanel.Controls.Add(this.work_tableLayoutPanel, 0, 2);
            this.bdy_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.bdy_tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.bdy_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.bdy_tableLayoutPanel.Name = "bdy_tableLayoutPanel";
            this.bdy_tableLayoutPanel.RowCount = 3;
            this.bdy_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.bdy_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.bdy_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 150F));
            this.bdy_tableLayoutPanel.Size = new System.Drawing.Size(322, 290);
            this.bdy_tableLayoutPanel.TabIndex = 1;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Controls.Add(this.keysig_button, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.tkx_button, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(322, 50);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // keysig_button
            // 
            this.keysig_button.BackColor = System.Drawing.Color.White;
            this.keysig_button.Dock = System.Windows.Forms.DockStyle.Fill;
            this.keysig_button.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(201)))), ((int)(((byte)(82)))));
            this.keysig_button.FlatAppearance.BorderSize = 0;
            this.keysig_button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.keysig_button.Font = new System.Drawing.Font("黑体", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.keysig_button.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(149)))), ((int)(((byte)(252)))));
            this.keysig_button.Location = new System.Drawing.Point(161, 0);
            this.keysig_button.Margin = new System.Windows.Forms.Padding(0);
            this.keysig_button.Name = "keysig_button";
            this.keysig_button.Size = new System.Drawing.Size(161, 50);
            this.keysig_button.TabIndex = 24;
            this.keysig_button.Text = "UKey签";
            this.keysig_button.UseVisualStyleBackColor = false;
            this.keysig_button.Click += new System.EventHandler(this.keysig_button_Click);
            // 
            // tkx_button
            // 
            this.tkx_button.BackColor = System.Drawing.Color.White;
            this.tkx_button.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tkx_button.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(201)))), ((int)(((byte)(82)))));
            this.tkx_button.FlatAppearance.BorderSize = 0;
            this.tkx_button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.tkx_button.Font = new System.Drawing.Font("黑体", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.tkx_button.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(149)))), ((int)(((byte)(252)))));
            this.tkx_button.Location = new System.Drawing.Point(0, 0);
            this.tkx_button.Margin = new System.Windows.Forms.Padding(0);
            this.tkx_button.Name = "tkx_button";
            this.tkx_button.Size = new System.Drawing.Size(161, 50);
            this.tkx_button.TabIndex = 23;
            this.tkx_button.Text = "码上签";
            this.tkx_button.UseVisualStyleBackColor = false;
            this.tkx_button.Click += new System.EventHandler(this.tkx_button_Click);
            // 
            // work_tableLayoutPanel
            // 
            this.work_tableLayoutPanel.ColumnCount = 1;
            this.work_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.work_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.work_tableLayoutPanel.Location = new System.Drawing.Point(0, 70);
            this.work_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.work_tableLayoutPanel.Name = "work_tableLayoutPanel";
            this.work_tableLayoutPanel.RowCount = 1;
            this.work_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.work_tableLayoutPanel.Size = new System.Drawing.Size(322, 220);
            this.work_tableLayoutPanel.TabIndex = 1;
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
            this.body_tableLayoutPanel.Size = new System.Drawing.Size(324, 322);
            this.body_tableLayoutPanel.TabIndex = 13;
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
            this.title_tableLayoutPanel.Size = new System.Drawing.Size(324, 30);
            this.title_tableLayoutPanel.TabIndex = 7;
            // 
            // bdevice_label
            // 
            this.bdevice_label.AutoSize = true;
            this.bdevice_label.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(149)))), ((int)(((byte)(252)))));
            this.bdevice_label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.bdevice_label.Font = new System.Drawing.Font("黑体", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.bdevice_label.ForeColor = System.Drawing.Color.White;
            this.bdevice_label.Location = new System.Drawing.Point(0, 0);
            this.bdevice_label.Margin = new System.Windows.Forms.Padding(0);
            this.bdevice_label.Name = "bdevice_label";
            this.bdevice_label.Size = new System.Drawing.Size(294, 30);
            this.bdevice_label.TabIndex = 1;
            this.bdevice_label.Text = "     请选择签署方式";
            this.bdevice_label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.bdevice_label.MouseDown += new System.Windows.Forms.MouseEventHandler(this.bdevice_label_MouseDown);
            this.bdevice_label.MouseMove += new System.Windows.Forms.MouseEventHandler(this.bdevice_label_MouseMove);
            this.bdevice_label.MouseUp += new System.Windows.Forms.MouseEventHandler(this.bdevice_label_MouseUp);
            // 
            // close
            // 
            this.close.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(149)))), ((int)(((byte)(252)))));
            this.close.Dock = System.Windows.Forms.DockStyle.Fill;
            this.close.Image = global::ZalneLio.Properties.Resources.close;
            this.close.Location = new System.Drawing.Point(294, 0);
            this.close.Margin = new System.Windows.Forms.Padding(0);
            this.close.Name = "close";
            this.close.Size = new System.Drawing.Size(30, 30);
            this.close.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.close.TabIndex = 0;
            this.close.TabStop = false;
            this.close.Click += new System.EventHandler(this.close_Click);
            // 
            // mini_noti_local
            // 
            this.mini_noti_local.Text = "提示";
            // 
            // WS_Login
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(324, 322);
            this.Controls.Add(this.body_tableLayoutPanel);
            this.Font = new System.Drawing.Font("黑体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "WS_Login";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "选择签署方式";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WS_Login_FormClosing);
            this.Load += new System.EventHandler(this.WS_Login_Load);
            this.KEYQR_tableLayoutPanel.ResumeLayout(false);
            this.bdy_tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.body_tableLayoutPanel.ResumeLayout(false);
            this.title_tableLayoutPanel.ResumeLayout(false);
            this.title_tableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.close)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.Timer PopTimer;

        private TableLayoutPanel KEYQR_tableLayoutPanel;
        private TableLayoutPanel body_tableLayoutPanel;
        private TableLayoutPanel title_tableLayoutPanel;
        private Label bdevice_label;
        private PictureBox close;
        private TableLayoutPanel bdy_tableLayoutPanel;
        private TableLayoutPanel tableLayoutPanel1;
        private Button keysig_button;
        private Button tkx_button;
        private TableLayoutPanel work_tableLayoutPanel;
        internal NotifyIcon mini_noti_local;
    }
}
