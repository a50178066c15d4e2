namespace TalreRex.UEnvironment.Controls
{
    partial class UC_CheckIng
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 组件设计器生成的代码

        private void InitializeComponent()
        {
            this.pare_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.sum_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.title_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.cancle_button = new System.Windows.Forms.Button();
            this.title1_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.pm_label = new System.Windows.Forms.Label();
            this.checking_label = new System.Windows.Forms.Label();
            this.checking_progressBar = new System.Windows.Forms.ProgressBar();
            this.allworks_flowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.allcheck_backgroundWorker = new System.ComponentModel.BackgroundWorker();
            this.pare_tableLayoutPanel.SuspendLayout();
            this.sum_tableLayoutPanel.SuspendLayout();
            this.title_tableLayoutPanel.SuspendLayout();
            this.title1_tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // pare_tableLayoutPanel
            // 
            this.pare_tableLayoutPanel.ColumnCount = 1;
            this.pare_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.pare_tableLayoutPanel.Controls.Add(this.sum_tableLayoutPanel, 0, 0);
            this.pare_tableLayoutPanel.Controls.Add(this.allworks_flowLayoutPanel, 0, 1);
            this.pare_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pare_tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.pare_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.pare_tableLayoutPanel.Name = "pare_tableLayoutPanel";
            this.pare_tableLayoutPanel.RowCount = 2;
            this.pare_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 80F));
            this.pare_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.pare_tableLayoutPanel.Size = new System.Drawing.Size(895, 494);
            this.pare_tableLayoutPanel.TabIndex = 0;
            // 
            // sum_tableLayoutPanel
            // 
            this.sum_tableLayoutPanel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(229)))), ((int)(((byte)(249)))), ((int)(((byte)(237)))));
            this.sum_tableLayoutPanel.ColumnCount = 1;
            this.sum_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.sum_tableLayoutPanel.Controls.Add(this.title_tableLayoutPanel, 0, 0);
            this.sum_tableLayoutPanel.Controls.Add(this.checking_progressBar, 0, 1);
            this.sum_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.sum_tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.sum_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.sum_tableLayoutPanel.Name = "sum_tableLayoutPanel";
            this.sum_tableLayoutPanel.RowCount = 2;
            this.sum_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.sum_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.sum_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.sum_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.sum_tableLayoutPanel.Size = new System.Drawing.Size(895, 80);
            this.sum_tableLayoutPanel.TabIndex = 1;
            // 
            // title_tableLayoutPanel
            // 
            this.title_tableLayoutPanel.ColumnCount = 2;
            this.title_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 700F));
            this.title_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 200F));
            this.title_tableLayoutPanel.Controls.Add(this.cancle_button, 0, 0);
            this.title_tableLayoutPanel.Controls.Add(this.title1_tableLayoutPanel, 0, 0);
            this.title_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.title_tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.title_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.title_tableLayoutPanel.Name = "title_tableLayoutPanel";
            this.title_tableLayoutPanel.RowCount = 1;
            this.title_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.title_tableLayoutPanel.Size = new System.Drawing.Size(895, 60);
            this.title_tableLayoutPanel.TabIndex = 0;
            // 
            // cancle_button
            // 
            this.cancle_button.BackColor = System.Drawing.Color.Red;
            this.cancle_button.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cancle_button.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(201)))), ((int)(((byte)(82)))));
            this.cancle_button.FlatAppearance.BorderSize = 0;
            this.cancle_button.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.cancle_button.Font = new System.Drawing.Font("黑体", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.cancle_button.ForeColor = System.Drawing.Color.White;
            this.cancle_button.Location = new System.Drawing.Point(760, 20);
            this.cancle_button.Margin = new System.Windows.Forms.Padding(60, 20, 20, 10);
            this.cancle_button.Name = "cancle_button";
            this.cancle_button.Size = new System.Drawing.Size(120, 30);
            this.cancle_button.TabIndex = 12;
            this.cancle_button.Text = "正在检测";
            this.cancle_button.UseVisualStyleBackColor = false;
            this.cancle_button.Click += new System.EventHandler(this.cancle_button_Click);
            // 
            // title1_tableLayoutPanel
            // 
            this.title1_tableLayoutPanel.ColumnCount = 1;
            this.title1_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.title1_tableLayoutPanel.Controls.Add(this.pm_label, 0, 2);
            this.title1_tableLayoutPanel.Controls.Add(this.checking_label, 0, 1);
            this.title1_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.title1_tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.title1_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.title1_tableLayoutPanel.Name = "title1_tableLayoutPanel";
            this.title1_tableLayoutPanel.RowCount = 3;
            this.title1_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10F));
            this.title1_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.title1_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.title1_tableLayoutPanel.Size = new System.Drawing.Size(700, 60);
            this.title1_tableLayoutPanel.TabIndex = 0;
            // 
            // pm_label
            // 
            this.pm_label.AutoSize = true;
            this.pm_label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pm_label.Font = new System.Drawing.Font("黑体", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.pm_label.ForeColor = System.Drawing.Color.Gray;
            this.pm_label.Location = new System.Drawing.Point(20, 40);
            this.pm_label.Margin = new System.Windows.Forms.Padding(20, 0, 0, 0);
            this.pm_label.Name = "pm_label";
            this.pm_label.Size = new System.Drawing.Size(680, 20);
            this.pm_label.TabIndex = 1;
            this.pm_label.Text = "已发现0项问题，请耐心等待检测结束";
            this.pm_label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // checking_label
            // 
            this.checking_label.AutoSize = true;
            this.checking_label.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checking_label.Font = new System.Drawing.Font("黑体", 14F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.checking_label.Location = new System.Drawing.Point(20, 10);
            this.checking_label.Margin = new System.Windows.Forms.Padding(20, 0, 0, 0);
            this.checking_label.Name = "checking_label";
            this.checking_label.Size = new System.Drawing.Size(680, 30);
            this.checking_label.TabIndex = 0;
            this.checking_label.Text = "正在检测：N?";
            this.checking_label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // checking_progressBar
            // 
            this.checking_progressBar.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checking_progressBar.Location = new System.Drawing.Point(0, 75);
            this.checking_progressBar.Margin = new System.Windows.Forms.Padding(0, 15, 0, 0);
            this.checking_progressBar.Name = "checking_progressBar";
            this.checking_progressBar.Size = new System.Drawing.Size(895, 5);
            this.checking_progressBar.TabIndex = 1;
            // 
            // allworks_flowLayoutPanel
            // 
            this.allworks_flowLayoutPanel.AutoScroll = true;
            this.allworks_flowLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.allworks_flowLayoutPanel.Location = new System.Drawing.Point(0, 80);
            this.allworks_flowLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.allworks_flowLayoutPanel.Name = "allworks_flowLayoutPanel";
            this.allworks_flowLayoutPanel.Size = new System.Drawing.Size(895, 414);
            this.allworks_flowLayoutPanel.TabIndex = 2;
            // 
            // allcheck_backgroundWorker
            // 
            this.allcheck_backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.allcheck_backgroundWorker_DoWork);
            this.allcheck_backgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.allcheck_backgroundWorker_ProgressChanged);
            this.allcheck_backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.allcheck_backgroundWorker_RunWorkerCompleted);
            // 
            // UC_CheckIng
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pare_tableLayoutPanel);
            this.Font = new System.Drawing.Font("黑体", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "UC_CheckIng";
            this.Size = new System.Drawing.Size(895, 494);
            this.Load += new System.EventHandler(this.UC_CheckIng_Load);
            this.pare_tableLayoutPanel.ResumeLayout(false);
            this.sum_tableLayoutPanel.ResumeLayout(false);
            this.title_tableLayoutPanel.ResumeLayout(false);
            this.title1_tableLayoutPanel.ResumeLayout(false);
            this.title1_tableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel pare_tableLayoutPanel;
        private System.Windows.Forms.TableLayoutPanel sum_tableLayoutPanel;
        private System.Windows.Forms.TableLayoutPanel title_tableLayoutPanel;
        private System.Windows.Forms.TableLayoutPanel title1_tableLayoutPanel;
        private System.Windows.Forms.Label pm_label;
        private System.Windows.Forms.Label checking_label;
        private System.Windows.Forms.Button cancle_button;
        private System.Windows.Forms.ProgressBar checking_progressBar;
        private System.Windows.Forms.FlowLayoutPanel allworks_flowLayoutPanel;
        private System.ComponentModel.BackgroundWorker allcheck_backgroundWorker;
    }
}
