/*
 * Shows a QR image in a borderless, screen-centred window, stretched over a 230-pixel square above
 * a 40-pixel close button. A missing image changes the button caption instead. Clicking the button
 * closes the window, then clears the stored QR result.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TalreRex.Entities;
using TalreRex.Utils.WxUtil;

namespace TalreRex.Forms
{
    public class QR_WxApp : Form
    {
        /// <summary>
        /// Stays null when the parameterless constructor is used, so loading shows the failure
        /// caption.
        /// </summary>
        private Image img;
        private IContainer components = null;
        private TableLayoutPanel wx_tableLayoutPanel;
        private Button alter;
        private PictureBox WX_pictureBox;

        public QR_WxApp()
        {
            InitializeComponent();
        }
        public QR_WxApp(Image img)
        {
            InitializeComponent();
            this.img = img; ;
        }

        /// <summary>
        /// Assigning a null image leaves the picture box blank.
        /// </summary>
        private void QR_WxApp_Load(object sender, EventArgs e)
        {
            if (img == null)
            {
                this.alter.Text = "二维码获取失败";
            }
            WX_pictureBox.Image = img;
        }
        private void alter_Click(object sender, EventArgs e)
        {
            this.Close();
            // Runs after Close returns, so every click clears the result.
            QRResult.ClearQRResult();
        }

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
            this.wx_tableLayoutPanel = new TableLayoutPanel();
            this.alter = new Button();
            this.WX_pictureBox = new PictureBox();
            this.wx_tableLayoutPanel.SuspendLayout();
            ((ISupportInitialize)(this.WX_pictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // wx_tableLayoutPanel
            // 
            this.wx_tableLayoutPanel.ColumnCount = 1;
            this.wx_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.wx_tableLayoutPanel.Controls.Add(this.alter, 0, 1);
            this.wx_tableLayoutPanel.Controls.Add(this.WX_pictureBox, 0, 0);
            this.wx_tableLayoutPanel.Dock = DockStyle.Fill;
            this.wx_tableLayoutPanel.Location = new Point(0, 0);
            this.wx_tableLayoutPanel.Name = "wx_tableLayoutPanel";
            this.wx_tableLayoutPanel.RowCount = 2;
            this.wx_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 230F));
            this.wx_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));
            this.wx_tableLayoutPanel.Size = new Size(230, 270);
            this.wx_tableLayoutPanel.TabIndex = 0;
            // 
            // alter
            // 
            this.alter.BackColor = Color.FromArgb(0, 201, 82);
            this.alter.Dock = DockStyle.Fill;
            this.alter.FlatAppearance.BorderColor = Color.FromArgb(0, 201, 82);
            this.alter.FlatAppearance.BorderSize = 0;
            this.alter.FlatStyle = FlatStyle.Flat;
            this.alter.Font = new Font("黑体", 10.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.alter.ForeColor = Color.White;
            this.alter.Location = new Point(0, 230);
            this.alter.Margin = new Padding(0);
            this.alter.Name = "alter";
            this.alter.Size = new Size(230, 40);
            this.alter.TabIndex = 11;
            this.alter.Text = "点击关闭";
            this.alter.UseVisualStyleBackColor = false;
            this.alter.Click += new EventHandler(this.alter_Click);
            // 
            // WX_pictureBox
            // 
            this.WX_pictureBox.Dock = DockStyle.Fill;
            this.WX_pictureBox.Location = new Point(3, 3);
            this.WX_pictureBox.Name = "WX_pictureBox";
            this.WX_pictureBox.Size = new Size(224, 224);
            this.WX_pictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
            this.WX_pictureBox.TabIndex = 12;
            this.WX_pictureBox.TabStop = false;
            // 
            // QR_WxApp
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(230, 270);
            this.Controls.Add(this.wx_tableLayoutPanel);
            this.Font = new Font("黑体", 13F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(134)));
            this.FormBorderStyle = FormBorderStyle.None;
            this.Margin = new Padding(2);
            this.Name = "QR_WxApp";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "微信小程序";
            this.Load += new EventHandler(this.QR_WxApp_Load);
            this.wx_tableLayoutPanel.ResumeLayout(false);
            ((ISupportInitialize)(this.WX_pictureBox)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
