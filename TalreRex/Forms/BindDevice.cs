/*
 * A borderless dialog that shows a scannable QR code for binding the inserted electronic key, or a
 * prompt to insert the key when none is found. The form's Load event calls Refeh, and so does the
 * refresh button, which starts hidden. Refeh reads the key id, builds a URL from the host name and
 * that id, and asks UTCFn for a QR image sized to QR_PicBox. With no id it hides the QR instead.
 * The title label's mouse handlers drag the window, and PopTimer keeps it on top every two seconds
 * until the close icon disposes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PriveDor;
using Pridevio.Entities;
using Pridevio.Utils;
using UTCFn = ZalneLio.Utils.UTCFn;

namespace TalreRex.Forms
{
    /// <summary>
    /// 绑定微信
    /// </summary>
    public class BindDevice : Form
    {
        /// <summary>
        /// Set only by the bool constructor. It stays false when the parameterless constructor is
        /// used.
        /// </summary>
        private bool IsBindDevice = false;

        /// <summary>
        /// Owns PopTimer, so disposing this container in Dispose also stops and releases the timer.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private TableLayoutPanel tableLayoutPanel3;
        private TableLayoutPanel tableLayoutPanel4;
        private Label bdevice_label;
        private PictureBox close;
        private TableLayoutPanel QR_tableLayoutPanel;
        private TableLayoutPanel tableLayoutPanel2;
        private Button cancel_bid_button;
        private Button read_button;
        private PictureBox pictureBox1;
        private Label tip_label;
        private PictureBox QR_PicBox;
        private PictureBox NotBind_picbox;
        /// <summary>
        /// Enabled inside InitializeComponent, so it starts ticking as soon as the form is
        /// constructed, before it is shown.
        /// </summary>
        private Timer PopTimer;

        public BindDevice()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Runs the same designer setup as the parameterless constructor, then records the flag.
        /// </summary>
        public BindDevice(bool IsBind)
        {
            InitializeComponent();

            IsBindDevice = IsBind;
        }

        #region 窗口拖动
        /// <summary>
        /// 鼠标按下
        /// </summary>
        private Point mouseOff;

        /// <summary>
        /// 鼠标是否按下
        /// </summary>
        private bool leftFlag;

        /// <summary>
        /// 移动窗体
        /// </summary>
        private void bdevice_label_MouseDown(object sender, MouseEventArgs e)
        {
            // Stores the grab point inside the label, negated. The label sits at the form's
            // top-left with zero margins, so this is also the offset within the form.
            if (e.Button == MouseButtons.Left)
            {
                mouseOff = new Point(-e.X, -e.Y); //得到变量的值
                leftFlag = true;                  //点击左键按下时标注为true;
            }
        }

        /// <summary>
        /// 移动窗体
        /// </summary>
        private void bdevice_label_MouseMove(object sender, MouseEventArgs e)
        {
            // Only a left-button press on the title label sets leftFlag, so moving with other
            // buttons held does nothing.
            if (leftFlag)
            {
                // Example: a grab at (40, 10) with the cursor at screen (500, 300) moves the form
                // to (460, 290), which keeps the grab point under the cursor.
                Point mouseSet = Control.MousePosition;
                mouseSet.Offset(mouseOff.X, mouseOff.Y);  //设置移动后的位置
                // MousePosition is in screen coordinates. With no border and the label at client
                // origin, this value works directly as the form's screen Location.
                Location = mouseSet;
            }
        }

        /// <summary>
        /// 鼠标松开不在拖动窗体
        /// </summary>
        private void bdevice_label_MouseUp(object sender, MouseEventArgs e)
        {
            if (leftFlag)
            {
                leftFlag = false; //标注为false

                // Repaints once the drag ends.
                this.Refresh();
            }
        }
        #endregion

        /// <summary>
        /// The close picture box is the only close control, because FormBorderStyle is None and
        /// there is no caption bar.
        /// </summary>
        private void close_Click(object sender, EventArgs e)
        {
            this.Close();
            // Dispose also disposes components, which owns PopTimer, so the topmost ticks stop.
            this.Dispose();
        }

        /// <summary>
        /// 刷新
        /// </summary>
        private void app_code_button_Click(object sender, EventArgs e)
        {
            this.Refeh();
        }

        /// <summary>
        /// 窗体加载
        /// </summary>
        private void BindDevice_Load(object sender, EventArgs e)
        {
            this.Refeh();
        }

        /// <summary>
        /// 显示二维码
        /// </summary>
        private void qrvisable()
        {
            // Makes the QR picture visible again. Any image from an earlier successful refresh is
            // still assigned to it.
            QR_PicBox.Visible = true;
            // Moves NotBind_picbox back to the 29-pixel right column and leaves the 248-pixel
            // middle column to the QR code.
            QR_tableLayoutPanel.SetRow(NotBind_picbox, 1);
            QR_tableLayoutPanel.SetColumn(NotBind_picbox, 2);
        }

        /// <summary>
        /// 隐藏二维码
        /// </summary>
        private void qrdisvisable()
        {
            QR_PicBox.Visible = false;
            QR_tableLayoutPanel.SetRow(NotBind_picbox, 1);
            // Puts NotBind_picbox in the middle column the hidden QR code was using.
            QR_tableLayoutPanel.SetColumn(NotBind_picbox, 1);
        }

        /// <summary>
        /// 刷新
        /// </summary>
        private void Refeh()
        {
            // Restores the QR layout first, so a refresh after a key is inserted undoes the no-key
            // layout.
            this.qrvisable();

            // Resets the tip on every refresh, so an earlier "insert key" prompt is replaced once
            // a key id is found.
            tip_label.Text = "微信扫码绑定您的电子钥匙，后续服务更便捷";

            // Read fresh on each refresh, so removing or inserting a key only shows up after the
            // next Load or refresh click.
            string kubkey = UtcEUkey.KeyId;

            // With no key id, no QR is requested. Any earlier QR image stays in QR_PicBox, but
            // hidden.
            if (string.IsNullOrEmpty(kubkey))
            {
                this.qrdisvisable();
                // Replaces the scan hint so the user sees why no QR code appears.
                tip_label.Text = "请检查是否插上了电子钥匙";
                return;
            }

            // The key id is appended to the query string exactly as it is.
            string url = PriveDor.PriveDor.Default.HostName + "/utcbpc/xcx?t=kub&i=" + kubkey;

            //获取验证码
            Image bitmap = UTCFn.GetQRCodeBase64((QR_PicBox.Width.ToString() ?? ""), "704214", "5", url);
            //显示二维码
            QR_PicBox.Image = bitmap;
        }

        /// <summary>
        /// 窗体置顶
        /// </summary>
        private void PopTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Dropping and then restoring TopMost on each 2000 ms tick re-applies the topmost
                // state, so the form comes back above other windows.
                this.TopMost = false;

                this.TopMost = true;

                // TopMost alone does not reorder the form among other topmost windows. This also
                // raises it in the z-order.
                this.BringToFront();
            }
            catch (Exception ex)
            {               
                // Errors are logged and not thrown out of the tick handler, so the timer keeps
                // running.
                Globals.logger.Error(ex.ToString());
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Skipped on the finalizer path (disposing false), where managed components must not
            // be touched.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            // The base Form dispose then releases the child controls and the window handle.
            base.Dispose(disposing);
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tableLayoutPanel3 = new TableLayoutPanel();
            this.tableLayoutPanel4 = new TableLayoutPanel();
            this.bdevice_label = new Label();
            this.close = new PictureBox();
            this.QR_tableLayoutPanel = new TableLayoutPanel();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.read_button = new Button();
            this.pictureBox1 = new PictureBox();
            this.tip_label = new Label();
            this.QR_PicBox = new PictureBox();
            this.NotBind_picbox = new PictureBox();
            this.PopTimer = new Timer(this.components);
            this.tableLayoutPanel3.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.close)).BeginInit();
            this.QR_tableLayoutPanel.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.QR_PicBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.NotBind_picbox)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.BackColor = Color.FromArgb(80, 80, 80);
            this.tableLayoutPanel3.ColumnCount = 1;
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel3.Controls.Add(this.tableLayoutPanel4, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.QR_tableLayoutPanel, 0, 1);
            this.tableLayoutPanel3.Dock = DockStyle.Fill;
            this.tableLayoutPanel3.Location = new Point(0, 0);
            this.tableLayoutPanel3.Margin = new Padding(0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 2;
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel3.Size = new Size(307, 256);
            this.tableLayoutPanel3.TabIndex = 10;
            // 
            // tableLayoutPanel4
            // 
            this.tableLayoutPanel4.BackColor = Color.FromArgb(80, 80, 80);
            this.tableLayoutPanel4.ColumnCount = 2;
            this.tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanel4.Controls.Add(this.bdevice_label, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.close, 1, 0);
            this.tableLayoutPanel4.Dock = DockStyle.Fill;
            this.tableLayoutPanel4.Location = new Point(0, 0);
            this.tableLayoutPanel4.Margin = new Padding(0);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            this.tableLayoutPanel4.RowCount = 1;
            this.tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel4.Size = new Size(307, 30);
            this.tableLayoutPanel4.TabIndex = 7;
            // 
            // bdevice_label
            // 
            this.bdevice_label.AutoSize = true;
            this.bdevice_label.Dock = DockStyle.Fill;
            this.bdevice_label.Font = new Font("黑体", 13F, FontStyle.Bold, GraphicsUnit.Pixel, ((byte)(134)));
            this.bdevice_label.ForeColor = Color.White;
            this.bdevice_label.Location = new Point(0, 0);
            this.bdevice_label.Margin = new Padding(0);
            this.bdevice_label.Name = "bdevice_label";
            this.bdevice_label.Size = new Size(277, 30);
            this.bdevice_label.TabIndex = 1;
            this.bdevice_label.Text = "扫描二维码绑定钥匙到微信";
            this.bdevice_label.TextAlign = ContentAlignment.MiddleLeft;
            this.bdevice_label.MouseDown += new MouseEventHandler(this.bdevice_label_MouseDown);
            this.bdevice_label.MouseMove += new MouseEventHandler(this.bdevice_label_MouseMove);
            this.bdevice_label.MouseUp += new MouseEventHandler(this.bdevice_label_MouseUp);
            // 
            // close
            // 
            this.close.Dock = DockStyle.Fill;
            this.close.Image = global::TalreRex.Properties.Resources.close;
            this.close.Location = new Point(277, 0);
            this.close.Margin = new Padding(0);
            this.close.Name = "close";
            this.close.Size = new Size(30, 30);
            this.close.SizeMode = PictureBoxSizeMode.StretchImage;
            this.close.TabIndex = 0;
            this.close.TabStop = false;
            this.close.Click += new EventHandler(this.close_Click);
            // 
            // QR_tableLayoutPanel
            // 
            this.QR_tableLayoutPanel.BackColor = Color.White;
            this.QR_tableLayoutPanel.ColumnCount = 3;
            this.QR_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 28F));
            this.QR_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 248F));
            this.QR_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 29F));
            this.QR_tableLayoutPanel.Controls.Add(this.tableLayoutPanel2, 1, 2);
            this.QR_tableLayoutPanel.Controls.Add(this.pictureBox1, 0, 0);
            this.QR_tableLayoutPanel.Controls.Add(this.tip_label, 1, 3);
            this.QR_tableLayoutPanel.Controls.Add(this.QR_PicBox, 1, 1);
            this.QR_tableLayoutPanel.Controls.Add(this.NotBind_picbox, 2, 1);
            this.QR_tableLayoutPanel.Dock = DockStyle.Fill;
            this.QR_tableLayoutPanel.Location = new Point(1, 31);
            this.QR_tableLayoutPanel.Margin = new Padding(1);
            this.QR_tableLayoutPanel.Name = "QR_tableLayoutPanel";
            this.QR_tableLayoutPanel.RowCount = 4;
            this.QR_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 10F));
            this.QR_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 140F));
            this.QR_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));
            this.QR_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 10F));
            this.QR_tableLayoutPanel.Size = new Size(305, 224);
            this.QR_tableLayoutPanel.TabIndex = 8;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 3;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33333F));
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33333F));
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33333F));
            this.tableLayoutPanel2.Controls.Add(this.read_button, 1, 0);
            this.tableLayoutPanel2.Dock = DockStyle.Fill;
            this.tableLayoutPanel2.Location = new Point(31, 153);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 34F));
            this.tableLayoutPanel2.Size = new Size(242, 34);
            this.tableLayoutPanel2.TabIndex = 9;
            // 
            // read_button
            // 
            this.read_button.BackColor = Color.FromArgb(0, 201, 82);
            this.read_button.Dock = DockStyle.Fill;
            this.read_button.FlatAppearance.BorderColor = Color.FromArgb(0, 201, 82);
            this.read_button.FlatAppearance.BorderSize = 0;
            this.read_button.FlatStyle = FlatStyle.Flat;
            this.read_button.Font = new Font("黑体", 10.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.read_button.ForeColor = Color.White;
            this.read_button.Location = new Point(83, 3);
            this.read_button.Name = "read_button";
            this.read_button.Size = new Size(74, 28);
            this.read_button.TabIndex = 19;
            this.read_button.Text = "刷新";
            this.read_button.UseVisualStyleBackColor = false;
            this.read_button.Visible = false;
            this.read_button.Click += new EventHandler(this.app_code_button_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = DockStyle.Fill;
            this.pictureBox1.Location = new Point(44, 3);
            this.pictureBox1.Margin = new Padding(44, 3, 44, 3);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(1, 4);
            this.pictureBox1.TabIndex = 10;
            this.pictureBox1.TabStop = false;
            // 
            // tip_label
            // 
            this.tip_label.AutoSize = true;
            this.tip_label.Dock = DockStyle.Fill;
            this.tip_label.Font = new Font("黑体", 12F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(134)));
            this.tip_label.ForeColor = Color.Red;
            this.tip_label.Location = new Point(28, 190);
            this.tip_label.Margin = new Padding(0);
            this.tip_label.Name = "tip_label";
            this.tip_label.Size = new Size(248, 34);
            this.tip_label.TabIndex = 11;
            this.tip_label.Text = "微信扫描查看您的绑定信息";
            this.tip_label.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // QR_PicBox
            // 
            this.QR_PicBox.Dock = DockStyle.Fill;
            this.QR_PicBox.Location = new Point(83, 11);
            this.QR_PicBox.Margin = new Padding(55, 1, 55, 1);
            this.QR_PicBox.Name = "QR_PicBox";
            this.QR_PicBox.Size = new Size(138, 138);
            this.QR_PicBox.SizeMode = PictureBoxSizeMode.StretchImage;
            this.QR_PicBox.TabIndex = 12;
            this.QR_PicBox.TabStop = false;
            // 
            // NotBind_picbox
            // 
            this.NotBind_picbox.Dock = DockStyle.Fill;
            this.NotBind_picbox.Image = global::TalreRex.Properties.Resources.QR_wxsacn;
            this.NotBind_picbox.Location = new Point(321, 11);
            this.NotBind_picbox.Margin = new Padding(45, 1, 45, 1);
            this.NotBind_picbox.Name = "NotBind_picbox";
            this.NotBind_picbox.Size = new Size(1, 138);
            this.NotBind_picbox.SizeMode = PictureBoxSizeMode.CenterImage;
            this.NotBind_picbox.TabIndex = 13;
            this.NotBind_picbox.TabStop = false;
            // 
            // PopTimer
            // 
            this.PopTimer.Enabled = true;
            this.PopTimer.Interval = 2000;
            this.PopTimer.Tick += new EventHandler(this.PopTimer_Tick);
            // 
            // BindDevice
            // 
            this.AutoScaleDimensions = new SizeF(7F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Black;
            this.ClientSize = new Size(307, 256);
            this.Controls.Add(this.tableLayoutPanel3);
            this.Font = new Font("黑体", 13F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(134)));
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BindDevice";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "请插入电子钥匙进行绑定";
            this.Load += new EventHandler(this.BindDevice_Load);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.close)).EndInit();
            this.QR_tableLayoutPanel.ResumeLayout(false);
            this.QR_tableLayoutPanel.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.QR_PicBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.NotBind_picbox)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
