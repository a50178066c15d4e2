/*
 * Shows a modal dialog in which the user enters an electronic key PIN, picks a seal entry and
 * previews its image before confirming. Choosing a combo item runs showPic, which asks picBase64
 * to fetch every seal through Service.GetAllSeal and pick one by id. The chosen base64 image and
 * the PIN are kept in fields. On confirm, pamaSet caches them per key id, and the caller reads
 * them through GetSealByte and then GetStrW.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Drawing;

using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Pridevio.Cores;
using UTCCrypt.BLL;
using privedor;
using Pridevio.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Pridevio.Entities;
using Net.Pkcs11Admin;
using System.ComponentModel;
using System.Management;
namespace ZalneLio
{
    using Globals = Pridevio.Entities.Globals;
    public class ZalneLioSet : Form
    {

        Service service = new Service();
        /// <summary>
        /// Base64 image of the selected seal. It is empty when the default entry is chosen or
        /// nothing was found.
        /// </summary>
        string sealbase64Str = "";
        string keyPinStr = "";
        /// <summary>
        /// Key id passed to the constructor. pamaSet appends it to the cache key.
        /// </summary>
        string keyID = "";
        /// <summary>
        /// Set only by the confirm button. Both getters return null unless it is true.
        /// </summary>
        private bool clickOK = false;
        public byte[] sealinfobytes = null;

        private System.ComponentModel.IContainer components;

        private PictureBox pictureBox1;
        private ComboBox comboBox1;
        public TextBox textBox1;
        private Label label1;
        private Button button2;
        private Button button1;
        private Label label2;
        private Label label3;
        private CheckBox checkBox1;
        private CheckBox checkBox2;
        /// <summary>
        /// ShowDialog blocks inside the constructor, so by the time construction returns the user
        /// has already confirmed or cancelled. The caller can then read the results straight away.
        /// </summary>
        public ZalneLioSet(string keyid)
        {
            InitializeComponent();
            keyID = keyid;
            Globals.logger.Error("初始化完成");
            this.ShowDialog();
            Globals.logger.Error("对话框打开了");
        }

        private void comboBox1_SelectedIndexChanged(object sender, EventArgs e)
        {
            showPic();
        }

        /// <summary>
        /// Maps the combo text to a seal id: "12" when the text contains "签字", otherwise "11". An
        /// entry containing "默认" clears the stored seal and returns before the PIN check. For
        /// example, Load selects index 0, "默认使用印章", and this needs no PIN.
        /// </summary>
        private void showPic()
        {
            string sealID = "11";
            if (string.IsNullOrEmpty(comboBox1.Text) || "选择印章数据".Equals(comboBox1.Text))
            {
                comboBox1.Text = "印章";
                sealID = "11";
            }
            if (comboBox1.Text.Contains("签字"))
            {
                sealID = "12";
            }
            if (comboBox1.Text.Contains("默认"))
            {
                sealID = "11";
                sealbase64Str = "";
                return;
            }
            if (string.IsNullOrEmpty(textBox1.Text))
            {
                MessageBox.Show("请输入电子钥匙PIN码");
                return;
            }
            else { keyPinStr = textBox1.Text; }
            // picBase64 returns "" when no entry matches or the service code is not "0", and null
            // on a parse error. Both of these fall into the "empty content" branch below.
            string base64Str = picBase64(sealID, textBox1.Text);
            sealbase64Str = base64Str;
            try
            {
                if (!string.IsNullOrEmpty(base64Str))
                {
                    // The decoded image is drawn onto a new bitmap of the same size, and that copy
                    // is what the picture box shows.
                    Bitmap image = new Bitmap(new MemoryStream(Convert.FromBase64String(base64Str)));
                    Bitmap _bitmap = new Bitmap(image.Width, image.Height);
                    using (Graphics gp = Graphics.FromImage(_bitmap))
                    {
                        Rectangle recDest = new Rectangle(0, 0, image.Width, image.Height);
                        Rectangle recSrc = new Rectangle(0, 0, image.Width, image.Height);
                        gp.DrawImage(image, recDest, recSrc, GraphicsUnit.Pixel);
                        gp.Dispose();
                    }
                    pictureBox1.Image = _bitmap;
                    button1.Enabled = true;
                }
                else
                {
                    Globals.logger.Error("印章内容为空");
                    MessageBox.Show("印章内容为空");
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error("印章字符串处理异常："+ex.ToString());
            }

        }

        /// <summary>
        /// Expects JSON with a "Code" field and a "Result" field. Result's text is parsed again as
        /// an array of objects with "id" and "value". The first entry whose id equals sealID and
        /// whose value is non-empty wins, for example id "12" with value "iVBOR..." returns
        /// "iVBOR...".
        /// </summary>
        private string picBase64(string sealID, string keyPin)
        {
            Globals.logger.Error("sealid:" + sealID);
            string sealData=string.Empty;
           
            string strKeyInfo = service.GetAllSeal(keyPin);
            Globals.logger.Error("获取到的全部的印章信息：" + strKeyInfo);
            try
            {
                JObject jobj = (JObject)JsonConvert.DeserializeObject(strKeyInfo);
                string code = jobj["Code"].ToString();
                string v = "";
                if (code.Equals("0"))
                {
                    // The PIN is remembered only after the service answers with code "0".
                    keyPinStr = keyPin;
                    try
                    {
                        JArray jo = (JArray)JsonConvert.DeserializeObject(jobj["Result"].ToString());
                        int k = 0;
                        foreach (JToken jt in jo.Children())
                        {
                            string id = jt.SelectToken("id").ToString();
                            if (id.Equals(sealID))
                            {
                                v = jt.SelectToken("value").ToString();
                                if (v != null && !v.Equals(""))
                                {
                                    k = k + 1;
                                    sealData = v;
                                    break;
                                }
                            }

                        }
                        if (k == 0)
                        {
                            return "";
                        }
                    }
                    catch (Exception ex1)
                    {
                        // This rethrow lands in the outer catch, which logs the error and returns
                        // null.
                        throw ex1;
                    }
                }
                else
                {
                    Globals.logger.Error(strKeyInfo);
                }

                return sealData;
            }
            catch (Exception ex)
            {
                Globals.logger.Error("印章解析错误："+ex.ToString());
                return null;
            }

        }

        /// <summary>
        /// An empty seal string is still accepted here and is logged as the default seal. Only a
        /// missing PIN blocks confirmation.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(sealbase64Str))
            {
                Globals.logger.Error("默认使用印章");
            }
            if (string.IsNullOrEmpty(textBox1.Text))
            {
                MessageBox.Show("请输入电子钥匙PIN码");
                return;
            }
            else
            { keyPinStr = textBox1.Text; }
            pamaSet(keyID);
            clickOK = true;
            // Disposing the form ends the ShowDialog call in the constructor.
            this.Dispose();
        }
        /// <summary>
        /// The PIN goes into the settings only when "remember" (checkBox1) is ticked, and is
        /// blanked otherwise. KeyPin is then read back from the settings, so it is empty when the
        /// PIN is not remembered. The entry expires after one hour.
        /// </summary>
        private void pamaSet(string keyid)
        {
            ZalneLioParam pama = new ZalneLioParam();
            if (checkBox1.Checked)
            {
                Properties.Settings.Default.PinCode = textBox1.Text;
            }
            else
            {
                Properties.Settings.Default.PinCode = "";
            }
            pama.KeyPin = Properties.Settings.Default.PinCode;
            pama.IsGetSeal = checkBox2.Checked;
            pama.SealData = sealbase64Str;
            PRIDEVIOFn.SetCache<ZalneLioParam>("ZalneLioSetCache" + keyid, pama, new TimeSpan(1, 0, 0));
            Globals.logger.Error("pama.IsGetSeal:" + pama.IsGetSeal.ToString());

        }
        /// <summary>
        /// Cancelling clears all state, so both getters return null afterwards.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            sealbase64Str = "";
            ClearData();
            this.Dispose();
        }
        public void ClearData()
        {
            sealbase64Str = "";
            clickOK = false;
            sealinfobytes = null;
            keyPinStr = "";
        }
        /// <summary>
        /// Returns the confirmed seal string. This can be "" for the default entry, or null if the
        /// user did not confirm.
        /// </summary>
        public string GetSealByte()
        {
            try
            {
                if (clickOK)
                {
                    return sealbase64Str;
                }
                else
                {
                    Globals.logger.Error("没有点确定按钮");
                    return null;
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex.ToString());
                return null;
            }

        }
        /// <summary>
        /// The finally block clears all state, including clickOK. Call GetSealByte before this
        /// method, because any later call to either getter returns null.
        /// </summary>
        public string GetStrW()
        {
            try
            {
                if (clickOK)
                {
                    return keyPinStr;
                }
                else
                {
                    Globals.logger.Error("没有点确定按钮");
                    return null;
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex.ToString());
                return null;
            }
            finally
            {
                ClearData();
            }
        }


        /// <summary>
        /// Setting SelectedIndex raises SelectedIndexChanged, which runs showPic on the default
        /// entry before the saved PIN is loaded into the text box.
        /// </summary>
        private void ZalneLioSet_Load(object sender, EventArgs e)
        {
            comboBox1.SelectedIndex = 0;
            button1.Enabled = true;
            checkBox1.CheckState = CheckState.Checked;
            checkBox2.CheckState = CheckState.Checked;
            textBox1.Text = Properties.Settings.Default.PinCode;
        }


        private void button1_MouseEnter(object sender, EventArgs e)
        {
            button1.BackColor = Color.Gray;
        }

        private void button1_MouseLeave(object sender, EventArgs e)
        {
            // Restores the background colour set in InitializeComponent when the pointer leaves
            // the button.
            button1.BackColor = Color.FromArgb(0, 151, 137);
        }

        private void button2_MouseEnter(object sender, EventArgs e)
        {
            button2.BackColor = Color.Gray;
        }

        private void button2_MouseLeave(object sender, EventArgs e)
        {
            button2.BackColor = Color.FromArgb(0, 151, 137);
        }

        private void ZalneLioSet_Shown(object sender, EventArgs e)
        {
            this.TopMost = true;
        }

        /// <summary>
        /// Releases the designer container if it exists, then lets the base form dispose its
        /// controls.
        /// </summary>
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZalneLioSet));
            this.pictureBox1 = new PictureBox();
            this.comboBox1 = new ComboBox();
            this.textBox1 = new TextBox();
            this.label1 = new Label();
            this.button2 = new Button();
            this.button1 = new Button();
            this.label2 = new Label();
            this.label3 = new Label();
            this.checkBox1 = new CheckBox();
            this.checkBox2 = new CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new Point(67, 128);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(70, 70);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox1.TabIndex = 11;
            this.pictureBox1.TabStop = false;
            // 
            // comboBox1
            // 
            this.comboBox1.AutoCompleteCustomSource.AddRange(new string[] {
            "签章",
            "签字(法人章)"});
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Items.AddRange(new object[] {
            "默认使用印章",
            "印章",
            "签字(法人章)"});
            this.comboBox1.Location = new Point(14, 97);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new Size(184, 20);
            this.comboBox1.TabIndex = 10;
            this.comboBox1.SelectedIndexChanged += new EventHandler(this.comboBox1_SelectedIndexChanged);
            // 
            // textBox1
            // 
            this.textBox1.Location = new Point(14, 37);
            this.textBox1.Name = "textBox1";
            this.textBox1.PasswordChar = '*';
            this.textBox1.Size = new Size(97, 21);
            this.textBox1.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new Font("黑体", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.label1.Location = new Point(12, 11);
            this.label1.Name = "label1";
            this.label1.Size = new Size(131, 12);
            this.label1.TabIndex = 8;
            this.label1.Text = "请输入电子钥匙PIN码：";
            // 
            // button2
            // 
            this.button2.BackColor = Color.FromArgb(0, 151, 137);
            this.button2.FlatStyle = FlatStyle.Flat;
            this.button2.Font = new Font("黑体", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.button2.ForeColor = Color.White;
            this.button2.Location = new Point(124, 247);
            this.button2.Name = "button2";
            this.button2.Size = new Size(73, 23);
            this.button2.TabIndex = 7;
            this.button2.Text = "取消";
            this.button2.UseVisualStyleBackColor = false;
            this.button2.Click += new EventHandler(this.button2_Click);
            this.button2.MouseEnter += new EventHandler(this.button2_MouseEnter);
            this.button2.MouseLeave += new EventHandler(this.button2_MouseLeave);
            // 
            // button1
            // 
            this.button1.BackColor = Color.FromArgb(0, 151, 137);
            this.button1.FlatStyle = FlatStyle.Flat;
            this.button1.Font = new Font("黑体", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.button1.ForeColor = Color.White;
            this.button1.Location = new Point(14, 247);
            this.button1.Name = "button1";
            this.button1.Size = new Size(72, 23);
            this.button1.TabIndex = 6;
            this.button1.Text = "确定";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new EventHandler(this.button1_Click);
            this.button1.MouseEnter += new EventHandler(this.button1_MouseEnter);
            this.button1.MouseLeave += new EventHandler(this.button1_MouseLeave);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new Font("黑体", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.label2.Location = new Point(12, 72);
            this.label2.Name = "label2";
            this.label2.Size = new Size(77, 12);
            this.label2.TabIndex = 12;
            this.label2.Text = "请选择印章：";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new Font("黑体", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.label3.Location = new Point(12, 163);
            this.label3.Name = "label3";
            this.label3.Size = new Size(41, 12);
            this.label3.TabIndex = 13;
            this.label3.Text = "预览：";
            // 
            // checkBox1
            // 
            this.checkBox1.Font = new Font("黑体", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.checkBox1.Location = new Point(128, 42);
            this.checkBox1.Name = "checkBox1";
            this.checkBox1.Size = new Size(82, 21);
            this.checkBox1.TabIndex = 0;
            this.checkBox1.Text = "记住密码";
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // checkBox2
            // 
            this.checkBox2.Font = new Font("黑体", 9F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            this.checkBox2.Location = new Point(14, 220);
            this.checkBox2.Name = "checkBox2";
            this.checkBox2.Size = new Size(183, 21);
            this.checkBox2.TabIndex = 14;
            this.checkBox2.Text = "记住章/字(后续不在弹出)";
            this.checkBox2.UseVisualStyleBackColor = true;
            // 
            // ZalneLioSet
            // 
            this.AcceptButton = this.button1;
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.ClientSize = new Size(212, 281);
            this.Controls.Add(this.checkBox2);
            this.Controls.Add(this.checkBox1);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.comboBox1);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.FormBorderStyle = FormBorderStyle.Fixed3D;
            this.MaximizeBox = false;
            this.Name = "ZalneLioSet";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "签章设置";
            this.TopMost = true;
            this.Load += new EventHandler(this.ZalneLioSet_Load);
            this.Shown += new EventHandler(this.ZalneLioSet_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        
    }
}
