/*
 * Borderless settings dialog. On load it sets the SGJB flag from the client type and hides the
 * SGJB tab if the flag is off. It shows the trusted-scan checkbox only when the fetched config
 * turns it on and lists the current product code, then fills the controls from Settings.Default.
 * The SGJB radio buttons switch the URL box between two fixed URLs and a custom one. Saving writes
 * the controls back through SaveSettingForm and offers a restart. bSGJB is shared by Load,
 * InitUserSetting and SaveSettingForm, so the other two depend on Load having run first.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using TalreRex.Entities;
using TalreRex.Properties;
using TalreRex.Utils;
using PriveDor;
using Pridevio.Utils;
using Pridevio.Entities;
using PRIDEVIOFlags = TalreRex.Entities.UTCFlags;

namespace TalreRex.Forms
{
    public partial class UserSetting : Form
    {

        /// <summary>
        /// These values match the radio buttons' Tag strings "1", "2" and "3", which
        /// rdo_sgjb_CheckedChanged converts to int and compares.
        /// </summary>
        private enum SGJB_SERVER_WAY : int { OUTER = 1, INNER = 2, OTHER = 3 }
        /// <summary>
        /// Set only in UserSetting_Load; it stays false until then, so SGJB fields are neither
        /// loaded nor saved before Load runs.
        /// </summary>
        private bool bSGJB;
        public UserSetting()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Also wired to the Cancel button, so cancelling clears the tip and disposes the form the
        /// same way.
        /// </summary>
        private void Close_pictureBox_Click(object sender, EventArgs e)
        {
            tip_label.Text = "";
            this.Close();
            this.Dispose();
        }

        private void OK_button_Click(object sender, EventArgs e)
        {
            // On false the red tip text is shown and the form stays open; on true the user picks
            // between restarting the app and just closing.
            bool bSaveRet = SaveSettingForm();
            if (bSaveRet == false)
            {
                this.tip_label.Text = "配置项设置未成功";
            }
            else
            {
                tip_label.Text = "";
                if (MessageBox.Show("配置项已设置成功，重启签章客户端后立即生效", "", MessageBoxButtons.OKCancel) == DialogResult.OK)
                {
                    MainForm_Utils.RestartApp();
                }
                else
                {
                    Close();
                }
            }
        }

        private void rdo_sgjb_CheckedChanged(object sender, EventArgs e)
        {
            // Example: rdo_jburl_inner has Tag "2", which is INNER, so the box is disabled and
            // shows SGJB_inurl. Any value other than 2 or 3 falls through to the outer branch.
            int type = Convert.ToInt32(((RadioButton)sender).Tag);
            if (type == (int)SGJB_SERVER_WAY.OTHER)
            {
                txt_jburl.Enabled = true;
                txt_jburl.Text = Settings.Default.SGJBSerUrl;
            }
            else if (type == (int)SGJB_SERVER_WAY.INNER)
            {
                txt_jburl.Enabled = false;
                txt_jburl.Text = PriveDor.PriveDor.Default.SGJB_inurl;
            }
            else
            {
                txt_jburl.Enabled = false;
                txt_jburl.Text = PriveDor.PriveDor.Default.SGJB_exurl;
            }
            // Changes the value only in memory; it reaches disk only when a later Save() runs,
            // such as the one in SaveSettingForm.
            Settings.Default.SGJBSerWay = type;
        }

        public void InitUserSetting()
        {
            string CHK_KENV = Settings.Default.CHK_KENV;
            int popupKXQR = Settings.Default.PopupKXQR;//是否开启可信扫码签章功能
            // The box is checked only when the stored string equals the ON code's integer written
            // as text.
            this.chkEnv.Checked = Convert.ToInt32(PRIDEVIOFlags.SetCode.ON).ToString() == CHK_KENV;
            this.chkKXQR.Checked = popupKXQR == 1;
            this.chkPlugIn83.Checked = Settings.Default.OnListenerPlugIn;

            if (bSGJB)
            {
                //SGJB客户端，初始化SGJB下载服务地址
                int server_way = Settings.Default.SGJBSerWay;
                // Setting Checked raises rdo_sgjb_CheckedChanged, which overwrites txt_jburl.
                // Unknown stored values fall to outer.
                switch (server_way)
                {
                    case (int)SGJB_SERVER_WAY.INNER:
                        rdo_jburl_inner.Checked = true;
                        txt_jburl.Enabled = false;
                        break;
                    case (int)SGJB_SERVER_WAY.OTHER:
                        rdo_jburl_other.Checked = true;
                        txt_jburl.Enabled = true;
                        break;
                    default:
                        rdo_jburl_outer.Checked = true;
                        txt_jburl.Enabled = false;
                        break;
                }
                // Runs after the switch, so the stored URL replaces whatever the radio handler put
                // in the box.
                this.txt_jburl.Text = Settings.Default.SGJBSerUrl;
            }
        }


        [Obsolete("发现没地方用,判断是否显示检测中心的值，已移到Daemon.config")]
        /// <summary>
        /// 恢复用户配置
        /// </summary>
        /// <returns>true:成功,false:失败</returns>
        public static bool ResetUserSetting()
        {
            // Any exception is swallowed and reported as false.
            bool bRet = false;
            try
            {
                string CHK_KENV = PRIDEVIOFn.ReadUtcekaciIniValue("UserSet", "ECP");
                if (string.IsNullOrEmpty(CHK_KENV))
                {
                    // An empty or missing ini value becomes the OFF code's integer as text.
                    CHK_KENV = Convert.ToInt32(PRIDEVIOFlags.SetCode.OFF).ToString();//关闭
                }
                Settings.Default.CHK_KENV = CHK_KENV;
                Settings.Default.Save();
                bRet = true;
            }
            catch
            { }
            return bRet;
        }

        /// <summary>
        /// 保存用户设置，存用户配置文件
        /// </summary>
        /// <returns>true:成功,false:失败</returns>
        private bool SaveSettingForm()
        {
            bool bRet = false;
            // Kept as "0" when the checkbox is unchecked.
            string CHK_KENV = "0";
            try
            {
                if (this.chkEnv.Checked)
                {
                    CHK_KENV = Convert.ToInt32(PRIDEVIOFlags.SetCode.ON).ToString();
                }
                if (bSGJB)
                {
                    //保存SGJB下载地址
                    string jburl = string.Empty;
                    if (this.rdo_jburl_outer.Checked)
                    {
                        jburl = PriveDor.PriveDor.Default.SGJB_exurl;
                    }
                    else if (this.rdo_jburl_inner.Checked)
                    {
                        jburl = PriveDor.PriveDor.Default.SGJB_inurl;
                    }
                    else
                    {
                        // Custom mode: a trimmed empty entry shows a prompt and returns false
                        // without saving anything, so the caller also shows its failure tip.
                        jburl = this.txt_jburl.Text.Trim();
                        if (string.IsNullOrEmpty(jburl))
                        {
                            MessageBox.Show("请输入要设置的服务地址");
                            return false;
                        }
                    }
                    // The URL is chosen from the radio state; the way itself was already put into
                    // Settings by the radio handler.
                    Settings.Default.SGJBSerUrl = jburl;
                }
                Settings.Default.CHK_KENV = CHK_KENV;//环境检测
                Settings.Default.PopupKXQR = this.chkKXQR.Checked ? 1 : 0;//可信扫码签章
                Settings.Default.OnListenerPlugIn = this.chkPlugIn83.Checked;
                Settings.Default.Save();
                bRet = true;
            }
            catch
            { }
            // False is returned both for an empty custom URL and for any exception during saving.
            return bRet;
        }


        private void UserSetting_Load(object sender, EventArgs e)
        {
            this.tip_label.Text = "";
            // Must run before InitUserSetting, which reads this flag.
            bSGJB = Pridevio.Entities.UECfgs.ClientType == "SGJB";
            if (!bSGJB)
            {
                // Detaching the page removes it from the tab control, leaving only the basic tab.
                this.tabSGJB.Parent = null;
            }
            string prodcode = Settings.Default.PRODCODE;
            UESCINF ueSCINF = Commons.GetUESCINF();
            // All of these must hold: config present, KXQR present, QRON equal to 1, and the
            // product code listed in QRProds.
            if (ueSCINF != null && ueSCINF.KXQR != null
                && ueSCINF.KXQR.QRON == 1)
            {//可信扫码签章开关打开
                if (ueSCINF.KXQR.QRProds.Contains(prodcode))
                {//可信扫码签章的产品列表中，显示可信扫码签章开关
                    this.chkKXQR.Visible = true;
                }
            }

            this.InitUserSetting();
        }

        private Point mouseOff;//鼠标按下的位置
        private bool leftFlag;//鼠标是否按下
        private void title_label_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Stores the negated cursor offset inside the label. Example: a click at (10,5)
                // stores (-10,-5), and a later screen cursor at (500,300) moves the form to
                // (490,295).
                mouseOff = new Point(-e.X, -e.Y);//得到变量的值
                leftFlag = true;                  //点击左键按下时标注为true;
            }
        }

        private void title_label_MouseMove(object sender, MouseEventArgs e)
        {
            if (leftFlag)
            {
                Point mouseSet = Control.MousePosition;
                mouseSet.Offset(mouseOff.X, mouseOff.Y);  //设置移动后的位置
                Location = mouseSet;
            }
        }

        private void title_label_MouseUp(object sender, MouseEventArgs e)
        {
            if (leftFlag)
            {
                leftFlag = false;//释放鼠标后标注为false;
                // Repaints once dragging ends so the moved form redraws fully.
                this.Refresh();
            }
        }

        private void lnkClearUserCfg_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Restores the defaults of all three settings stores. The tip shows the result, and
            // then the user may restart the app or just close the dialog.
            PriveDor.PriveDor.Default.Reset();
            Settings.Default.Reset();
            ZalneLio.Properties.Settings.Default.Reset();

            this.tip_label.Text = "已恢复至初始配置数据";
            if (MessageBox.Show("已恢复至初始配置数据，建议您重启签章客户端", "", MessageBoxButtons.OKCancel) == DialogResult.OK)
            {
                MainForm_Utils.RestartApp();
            }
            else
            {
                Close();
            }
        }
    }
}
