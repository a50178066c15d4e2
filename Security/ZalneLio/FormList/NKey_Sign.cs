/*
 * A 320 by 220 control that stacks a key picture, a status line and a hint row with an icon. When
 * built with true, its Load handler replaces the status line's designer text with a different
 * message.
 */
using System;
using System.Windows.Forms;


namespace ZalneLio.FormList
{
    public class NKey_Sign : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Static, so every instance shares it: the parameterless constructor leaves whatever value
        /// an earlier instance set, and Load reads that value.
        /// </summary>
        static bool NoKeyDriver;
        private System.ComponentModel.IContainer components = null;
        private TableLayoutPanel nokeyon_tableLayoutPanel;
        private TableLayoutPanel logo_tableLayoutPanel;
        private PictureBox logo_pictureBox;
        private Label logo_label;
        private TableLayoutPanel label_tableLayoutPanel;
        private Label nokey_label;
        internal PictureBox keylogo_pictureBox;

        public NKey_Sign()
        {
            InitializeComponent();
        }

        
        public NKey_Sign(bool nodriver)
        {
            InitializeComponent();
            NoKeyDriver = nodriver;
           
        }

        private void NKey_Sign_Load(object sender, EventArgs e)
        {
            // Load fires after the constructor has stored the flag; when false, the text set in
            // InitializeComponent stays.
            if (NoKeyDriver)
            {
                nokey_label.Text = "您还没有安装电子钥匙驱动";
            }
        }

        



        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent()
        {
            this.nokeyon_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.logo_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.logo_label = new System.Windows.Forms.Label();
            this.label_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.nokey_label = new System.Windows.Forms.Label();
            this.logo_pictureBox = new System.Windows.Forms.PictureBox();
            this.keylogo_pictureBox = new System.Windows.Forms.PictureBox();
            this.nokeyon_tableLayoutPanel.SuspendLayout();
            this.logo_tableLayoutPanel.SuspendLayout();
            this.label_tableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.logo_pictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.keylogo_pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // nokeyon_tableLayoutPanel
            // 
            this.nokeyon_tableLayoutPanel.ColumnCount = 1;
            this.nokeyon_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.nokeyon_tableLayoutPanel.Controls.Add(this.keylogo_pictureBox, 0, 0);
            this.nokeyon_tableLayoutPanel.Controls.Add(this.logo_tableLayoutPanel, 0, 2);
            this.nokeyon_tableLayoutPanel.Controls.Add(this.label_tableLayoutPanel, 0, 1);
            this.nokeyon_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.nokeyon_tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.nokeyon_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.nokeyon_tableLayoutPanel.Name = "nokeyon_tableLayoutPanel";
            this.nokeyon_tableLayoutPanel.RowCount = 3;
            this.nokeyon_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.nokeyon_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.nokeyon_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 40F));
            this.nokeyon_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.nokeyon_tableLayoutPanel.Size = new System.Drawing.Size(320, 220);
            this.nokeyon_tableLayoutPanel.TabIndex = 0;
            // 
            // logo_tableLayoutPanel
            // 
            this.logo_tableLayoutPanel.ColumnCount = 2;
            this.logo_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.logo_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.logo_tableLayoutPanel.Controls.Add(this.logo_pictureBox, 0, 0);
            this.logo_tableLayoutPanel.Controls.Add(this.logo_label, 1, 0);
            this.logo_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.logo_tableLayoutPanel.Location = new System.Drawing.Point(0, 180);
            this.logo_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.logo_tableLayoutPanel.Name = "logo_tableLayoutPanel";
            this.logo_tableLayoutPanel.RowCount = 1;
            this.logo_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.logo_tableLayoutPanel.Size = new System.Drawing.Size(320, 40);
            this.logo_tableLayoutPanel.TabIndex = 5;
            // 
            // logo_label
            // 
            this.logo_label.AutoSize = true;
            this.logo_label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.logo_label.Font = new System.Drawing.Font("黑体", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.logo_label.ForeColor = System.Drawing.Color.Gray;
            this.logo_label.Location = new System.Drawing.Point(80, 0);
            this.logo_label.Margin = new System.Windows.Forms.Padding(0);
            this.logo_label.Name = "logo_label";
            this.logo_label.Size = new System.Drawing.Size(240, 40);
            this.logo_label.TabIndex = 1;
            this.logo_label.Text = "请将示例电子钥匙UKey插入电脑";
            this.logo_label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label_tableLayoutPanel
            // 
            this.label_tableLayoutPanel.ColumnCount = 1;
            this.label_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.label_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.label_tableLayoutPanel.Controls.Add(this.nokey_label, 0, 0);
            this.label_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label_tableLayoutPanel.Location = new System.Drawing.Point(0, 160);
            this.label_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.label_tableLayoutPanel.Name = "label_tableLayoutPanel";
            this.label_tableLayoutPanel.RowCount = 1;
            this.label_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.label_tableLayoutPanel.Size = new System.Drawing.Size(320, 20);
            this.label_tableLayoutPanel.TabIndex = 4;
            // 
            // nokey_label
            // 
            this.nokey_label.AutoSize = true;
            this.nokey_label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.nokey_label.ForeColor = System.Drawing.Color.Gray;
            this.nokey_label.Location = new System.Drawing.Point(0, 0);
            this.nokey_label.Margin = new System.Windows.Forms.Padding(0);
            this.nokey_label.Name = "nokey_label";
            this.nokey_label.Size = new System.Drawing.Size(320, 20);
            this.nokey_label.TabIndex = 1;
            this.nokey_label.Text = "未检测到UKey";
            this.nokey_label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // logo_pictureBox
            // 
            this.logo_pictureBox.Dock = System.Windows.Forms.DockStyle.Right;
            this.logo_pictureBox.Image = global::ZalneLio.Properties.Resources.nokey;
            this.logo_pictureBox.Location = new System.Drawing.Point(60, 0);
            this.logo_pictureBox.Margin = new System.Windows.Forms.Padding(0);
            this.logo_pictureBox.Name = "logo_pictureBox";
            this.logo_pictureBox.Size = new System.Drawing.Size(20, 40);
            this.logo_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.logo_pictureBox.TabIndex = 0;
            this.logo_pictureBox.TabStop = false;
            // 
            // keylogo_pictureBox
            // 
            this.keylogo_pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.keylogo_pictureBox.Image = global::ZalneLio.Properties.Resources.key_logo;
            this.keylogo_pictureBox.Location = new System.Drawing.Point(80, 0);
            this.keylogo_pictureBox.Margin = new System.Windows.Forms.Padding(80, 0, 80, 0);
            this.keylogo_pictureBox.Name = "keylogo_pictureBox";
            this.keylogo_pictureBox.Size = new System.Drawing.Size(160, 160);
            this.keylogo_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.keylogo_pictureBox.TabIndex = 6;
            this.keylogo_pictureBox.TabStop = false;
            // 
            // NKey_Sign
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.nokeyon_tableLayoutPanel);
            this.Font = new System.Drawing.Font("黑体", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "NKey_Sign";
            this.Size = new System.Drawing.Size(320, 220);
            this.Load += new System.EventHandler(this.NKey_Sign_Load);
            this.nokeyon_tableLayoutPanel.ResumeLayout(false);
            this.logo_tableLayoutPanel.ResumeLayout(false);
            this.logo_tableLayoutPanel.PerformLayout();
            this.label_tableLayoutPanel.ResumeLayout(false);
            this.label_tableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.logo_pictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.keylogo_pictureBox)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
