/*
 * A borderless popup that shows up to two seal images, decoded from the Base64 keys of a passed-in
 * dictionary, and lets the user click one. On load it numbers the keys from 1 and stores that map
 * in ZalneLio_RS.ZalneLios. A picture click copies the matching Base64 string into
 * ZalneLio_RS.SelectSeal and disposes the form. The close button nulls both shared values instead.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Pridevio.Entities;
using Pridevio.Utils;

namespace TalreRex.Forms
{
    /// <summary>
    /// 印章
    /// </summary>
    public class Seals : Form
    {
        private System.ComponentModel.IContainer components;

        private TableLayoutPanel tableLayoutPanel_parent;
        private TableLayoutPanel tableLayoutPanel_s;

        private Button alter;
        private Label label1;
        private PictureBox pictureBox1;
        private PictureBox pictureBox2;

        /// <summary>
        /// 当前选择印章
        /// </summary>
        public static string SelectSeal = string.Empty;

        /// <summary>
        /// 印章列表
        /// </summary>
        private Dictionary<string, Controls.UC_inter_Seal> dics = new Dictionary<string, Controls.UC_inter_Seal>();

        /// <summary>
        /// 印章列表
        /// </summary>
        public Seals()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// 印章列表
        /// </summary>
        /// <param name="dic">印章列表</param>
        public Seals(Dictionary<string, Controls.UC_inter_Seal> dic)
        {
            this.InitializeComponent();

            // Empties the number map left by an earlier popup before Seals_Load rebuilds it.
            if (ZalneLio_RS.ZalneLios != null && ZalneLio_RS.ZalneLios.Count > 0)
            {
                ZalneLio_RS.ZalneLios.Clear();
            }

            // Only the keys of this dictionary are read, as Base64 image text; its values are not
            // used.
            this.dics = dic;
        }

        /// <summary>
        /// 取消
        /// </summary>
        private void alter_Click(object sender, EventArgs e)
        {
            // Nulling both shared values marks that no seal was picked.
            ZalneLio_RS.ZalneLios = null;

            ZalneLio_RS.SelectSeal = null;

            this.Dispose();
        }

        private void Seals_Load(object sender, EventArgs e)
        {
            Dictionary<int, string> seal = new Dictionary<int, string>();

            int n = 1;
            foreach (var d in this.dics)
            {
                string base_64 = d.Key;
                // Only entries 1 and 2 get a picture, but every entry is added to the map; with
                // three keys the third is stored under 3 and never shown.
                switch (n)
                {
                    case 1:
                        this.pictureBox1.Image = UTConvert.Base64ToBitmap(base_64);
                        break;

                    case 2:
                        this.pictureBox2.Image = UTConvert.Base64ToBitmap(base_64);
                        break;
                }

                seal.Add(n, base_64);
                n++;
            }

            ZalneLio_RS.ZalneLios = seal;
        }

        private void pictureBox1_Click(object sender, EventArgs e)
        {
            if (ZalneLio_RS.ZalneLios != null && ZalneLio_RS.ZalneLios.Count > 0)
            {
                foreach (var s in ZalneLio_RS.ZalneLios)
                {
                    string seal = s.Value;

                    // Both picture boxes share this handler. pictureBox1 takes the first entry
                    // whose number is not 2, and pictureBox2 the first whose number is not 1. With
                    // a single seal, clicking pictureBox2 matches nothing and falls through.
                    switch (((PictureBox)sender).Name)
                    {
                        case "pictureBox1":
                            if (s.Key != 2)
                            {
                                ZalneLio_RS.SelectSeal = seal;

                                this.Dispose();
                                return;
                            }
                            break;

                        case "pictureBox2":
                            if (s.Key != 1)
                            {
                                ZalneLio_RS.SelectSeal = seal;

                                this.Dispose();
                                return;
                            }
                            break;

                        default:
                            this.Dispose();
                            return;
                    }
                }
            }
            
            // Reached when no entry matched or the map is empty; a SelectSeal already set still
            // closes the form, otherwise the label reports the failure.
            if (!string.IsNullOrEmpty(ZalneLio_RS.SelectSeal))
            {
                this.Dispose();
                return;
            }

            label1.Text = "获取印章失败";
            return;
        }

        protected override void Dispose(bool disposing)
        {          
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel_parent = new TableLayoutPanel();
            this.alter = new Button();
            this.label1 = new Label();
            this.pictureBox1 = new PictureBox();
            this.pictureBox2 = new PictureBox();
            this.tableLayoutPanel_s = new TableLayoutPanel();
            this.tableLayoutPanel_parent.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.tableLayoutPanel_s.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel_parent
            // 
            this.tableLayoutPanel_parent.BackColor = Color.Black;
            this.tableLayoutPanel_parent.BackgroundImage = global::TalreRex.Properties.Resources.acc_tip;
            this.tableLayoutPanel_parent.ColumnCount = 1;
            this.tableLayoutPanel_parent.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel_parent.Controls.Add(this.tableLayoutPanel_s, 0, 0);
            this.tableLayoutPanel_parent.Dock = DockStyle.Fill;
            this.tableLayoutPanel_parent.Location = new Point(1, 1);
            this.tableLayoutPanel_parent.Margin = new Padding(1, 1, 1, 1);
            this.tableLayoutPanel_parent.Name = "tableLayoutPanel_parent";
            this.tableLayoutPanel_parent.RowCount = 1;
            this.tableLayoutPanel_parent.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel_parent.Size = new Size(183, 123);
            this.tableLayoutPanel_parent.TabIndex = 0;
            // 
            // alter
            // 
            this.alter.BackColor = Color.FromArgb(0, 201, 82);
            this.alter.Dock = DockStyle.Fill;
            this.alter.FlatAppearance.BorderColor = Color.FromArgb(0, 201, 82);
            this.alter.FlatAppearance.BorderSize = 0;
            this.alter.FlatStyle = FlatStyle.Flat;
            this.alter.Font = new Font("黑体", 8F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(134)));
            this.alter.ForeColor = Color.White;
            this.alter.Location = new Point(91, 91);
            this.alter.Margin = new Padding(1, 1, 1, 1);
            this.alter.Name = "alter";
            this.alter.Size = new Size(91, 31);
            this.alter.TabIndex = 18;
            this.alter.Text = "关闭";
            this.alter.UseVisualStyleBackColor = false;
            this.alter.Click += new EventHandler(this.alter_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Dock = DockStyle.Fill;
            this.label1.Font = new Font("黑体", 13F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(134)));
            this.label1.ForeColor = Color.Red;
            this.label1.Location = new Point(0, 100);
            this.label1.Margin = new Padding(0, 10, 0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new Size(90, 23);
            this.label1.TabIndex = 0;
            this.label1.Text = "单击选择印章";
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImage = global::TalreRex.Properties.Resources.加深水印;
            this.pictureBox1.Dock = DockStyle.Fill;
            this.pictureBox1.Location = new Point(0, 0);
            this.pictureBox1.Margin = new Padding(0, 0, 0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(90, 90);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 19;
            this.pictureBox1.TabStop = false;
            this.pictureBox1.Click += new EventHandler(this.pictureBox1_Click);
            // 
            // pictureBox2
            // 
            this.pictureBox2.BackgroundImage = global::TalreRex.Properties.Resources.加深水印;
            this.pictureBox2.Dock = DockStyle.Fill;
            this.pictureBox2.Location = new Point(90, 0);
            this.pictureBox2.Margin = new Padding(0, 0, 0, 0);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new Size(93, 90);
            this.pictureBox2.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox2.TabIndex = 20;
            this.pictureBox2.TabStop = false;
            this.pictureBox2.Click += new EventHandler(this.pictureBox1_Click);
            // 
            // tableLayoutPanel_s
            // 
            this.tableLayoutPanel_s.BackColor = SystemColors.Control;
            this.tableLayoutPanel_s.ColumnCount = 2;
            this.tableLayoutPanel_s.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 90F));
            this.tableLayoutPanel_s.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel_s.Controls.Add(this.alter, 1, 1);
            this.tableLayoutPanel_s.Controls.Add(this.label1, 0, 1);
            this.tableLayoutPanel_s.Controls.Add(this.pictureBox1, 0, 0);
            this.tableLayoutPanel_s.Controls.Add(this.pictureBox2, 1, 0);
            this.tableLayoutPanel_s.Dock = DockStyle.Fill;
            this.tableLayoutPanel_s.Location = new Point(0, 0);
            this.tableLayoutPanel_s.Margin = new Padding(0, 0, 0, 0);
            this.tableLayoutPanel_s.Name = "tableLayoutPanel_s";
            this.tableLayoutPanel_s.RowCount = 2;
            this.tableLayoutPanel_s.RowStyles.Add(new RowStyle(SizeType.Absolute, 90F));
            this.tableLayoutPanel_s.RowStyles.Add(new RowStyle(SizeType.Absolute, 10F));
            this.tableLayoutPanel_s.Size = new Size(183, 123);
            this.tableLayoutPanel_s.TabIndex = 1;
            // 
            // Seals
            // 
            this.AutoScaleDimensions = new SizeF(5F, 9F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Black;
            this.ClientSize = new Size(185, 125);
            this.Controls.Add(this.tableLayoutPanel_parent);
            this.Font = new Font("黑体", 9F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(134)));
            this.FormBorderStyle = FormBorderStyle.None;
            this.Margin = new Padding(2, 2, 2, 2);
            this.Name = "Seals";
            this.Padding = new Padding(1, 1, 1, 1);
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "印章";
            this.TransparencyKey = Color.White;
            this.Load += new EventHandler(this.Seals_Load);
            this.tableLayoutPanel_parent.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.tableLayoutPanel_s.ResumeLayout(false);
            this.tableLayoutPanel_s.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
