/*
 * Runs the main window as a borderless form that lives mostly in the tray. The constructor
 * performs a fixed startup sequence: it picks the product name, loads UI settings from an
 * encrypted profile entry, sets titles and branding by client type, checks the trial version,
 * registers the executable with the firewall, shows the form, fills the content panel and checks
 * TLS registry settings. The minimize button, the close button and the tray Hide item all only
 * hide the window; quitting happens only through the tray Exit item after a confirmation. The
 * title bar is dragged by three mouse handlers that share mouseOff and leftFlag, and the avatar
 * menu handles logout, device binding and settings.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Pridevio.Entities;
using System.Diagnostics;
using PriveDor;
using PriveDor.Utils;
using Pridevio.Utils;
using System.Runtime.InteropServices;
using TalreRex.Utils;
using TorbeRio;
using TalreRex.Utils.WxUtil;
using TalreRex.Forms;
using TalreRex.Utils.FireWall;
using TalreRex.Controls;
using TalreRex.Entities;
using UGlobals = Pridevio.Entities.UECfgs;
using UTCFn = Pridevio.Utils.PRIDEVIOFn;
using UTCEnDe = TorbeRio.PRIDEVIOEnDe;

namespace TalreRex
{
    public partial class UTC_MainForm : Form
    {
        /// <summary>
        /// 是否启动后台
        /// </summary>
        private bool LaunchDaemon;

        /// <summary>
        /// 客户端名字
        /// </summary>
        public static string UTCName = "优泰电子签章辅助控件";

        internal static string sgtitle = "电子签章辅助控件";

        internal static string tectitle =  "UTC智能密钥软件";

        /// <summary>
        /// Office 客户端名字
        /// </summary>
        public static string UTCOFFICEName = "优泰Office签章客户端";

        /// <summary>
        /// 托盘
        /// </summary>
        internal static NotifyIcon mini_noti = new NotifyIcon();

        public UTC_MainForm()
        {
            // Must run first, because every later step reads or changes the designer's controls.
            InitializeComponent();
            // All steps share one try block, so an exception in any step is logged and every
            // remaining step is skipped, including the QR-sign subscription at the end.
            try
            {
                ReadEXEName();
                // DisplayUI and ExitTalreRex do nothing until this is true.
                LaunchDaemon = true;
                // Points the static tray field at the designer's icon, replacing the NotifyIcon
                // created by the field initializer.
                mini_noti = Mini_NotifyIcon;
                MyUIList();
                // ChangeTitle runs before NetFW, so the firewall entry takes the window title
                // chosen there.
                ChangeTitle();
                CheckVersion();
                NetFW();
                DisplayUI();
                // Whatever the content panel holds is removed before a new key-info control is
                // added.
                parent_panel.Controls.Clear();
                parent_panel.Controls.Add(new UC_CHKeyInfos());
                // SetForm reads Handle, which creates the window handle if it does not exist yet.
                SetForm();
                CheckTLS();

                // Subscribing to this static event makes each raise refresh the avatar through
                // MyLoginWX; the static event also keeps a reference to this form.
                UC_inter_QRSign.myClickImgDis += MyLoginWX;
            }
            catch (Exception ex)
            {
                Globals.logger.Error("UTC MainForm Initialize:" + ex);
            }
        }


        /// <summary>
        /// CheckTLS
        /// </summary>
        private void CheckTLS()
        {
            // A true result from WriteTlsReg shows the restart prompt; false shows nothing.
            if(MainForm_Utils.WriteTlsReg())
            {
                MessageBox.Show("您的电脑修改了必要项，请重启您的计算机以不影响后续使用");
            }
        }
        #region 托盘区域

        /// <summary>
        /// 改变托盘上显示的名称
        /// </summary>
        private void ReadEXEName()
        {
            string str = string.Empty;
            try
            {
                // PRODNAME from the settings wins; DaemonName is read only when PRODNAME is null
                // or empty.
                str = Properties.Settings.Default.PRODNAME;
                if (string.IsNullOrEmpty(str))
                {
                    str = PriveDor.PriveDor.Default.DaemonName;
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error("读取配置：" + ex);
            }
            // UTCName keeps its initializer value when both sources are empty or reading throws.
            if (!string.IsNullOrEmpty(str))
            {
                UTCName = str;
            }
        }
        /// <summary>
        /// 登录
        /// </summary>
        private void Login_ByWX()
        {
            //如果没有登录，那么先登录
            if (!WxUtil.WXlogin.ISWXLogin())
            {
                // The return value is not checked; the avatar is loaded whenever an authorised
                // user with a non-empty head image URL exists after the call.
                bool result = WxUtil.WXlogin.LoginBpc(null);
                if (OAuth.L_AuthUser != null && OAuth.L_AuthUser.headimgurl != null && !string.IsNullOrEmpty(OAuth.L_AuthUser.headimgurl))
                {
                    this.UserLogIn_PicBox.Image = HttpRequest.CreatePostHttpResponse(OAuth.L_AuthUser.headimgurl);
                }
            }
        }
        /// <summary>
        /// 退出设备绑定前台
        /// </summary>
        private void ExitTalreRex()
        {
            if (LaunchDaemon)
            {
                try
                {
                    // Button2 (Cancel) is the default, so pressing Enter keeps the program
                    // running; ServiceNotification shows the box on the active desktop without an
                    // owner window.
                    if (MessageBox.Show("你确定要退出" + UTCName + "吗？", "退出", MessageBoxButtons.OKCancel,
                                    MessageBoxIcon.Question, MessageBoxDefaultButton.Button2,
                                    MessageBoxOptions.ServiceNotification) == DialogResult.OK)
                    {
                        #region 隐藏托盘图标

                        // The tray icon is hidden and disposed before exiting so it does not stay
                        // in the notification area.
                        if (Mini_NotifyIcon.Visible)
                        {
                            Mini_NotifyIcon.Visible = false;
                        }
                        Mini_NotifyIcon.Dispose();
                        #endregion

                        this.Close();
                        this.Dispose();
                        // Application.Exit returns to this method, so the log line after it still
                        // runs.
                        Application.Exit();
                        Globals.logger.Info(UTCName + "已经退出");
                    }
                }
                catch (Exception ex)
                {
                    Globals.logger.Error(ex.ToString());
                }

                // Runs on both the OK and the Cancel path.
                TopMost = true;
            }
        }

        private void Update_Daemon_Click(object sender, EventArgs e)
        {
            Chk_NordaRio();
        }

        /// <summary>
        /// 升级
        /// </summary>
        private void Chk_NordaRio()
        {
            // The remote update document is compared with the local one from xmlUpdate; CanUpdate
            // makes the decision and also hands back the file URL and version.
            UTChkUpdate utUp = new UTChkUpdate();
            try
            {
                //更新文档
                string xml = utUp.GetXmlContents();

                //本地文档
                UC_CHKey_Utils uteWeb = new UC_CHKey_Utils();
                string currnentXML = uteWeb.xmlUpdate();

                //升级文件地址
                string fileUrl = string.Empty;
                //升级文件版本号
                string fileVersion = string.Empty;
                if (utUp.CanUpdate(xml, currnentXML, out fileUrl, out fileVersion))
                {
                    try
                    {
                        // The update starts only when killNordaRio does not return "-2". A
                        // failure here is only logged, while a failure in the version check shows
                        // the error box.
                        if (!(utUp.killNordaRio().Equals("-2")))
                        {
                            utUp.startUpdate();
                        }
                    }
                    catch(Exception ex)
                    { Globals.logger.Error(ex); }
                }
                else
                {
                    // Reached only when CanUpdate returns false; an exception while fetching or
                    // comparing shows the failure box instead.
                    MessageBox.Show("当前已经是最新版本");
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error("升级：" + ex);
                MessageBox.Show("检测升级失败！");
            }
        }

        private void UTC_MainForm_Shown(object sender, EventArgs e)
        {
        }
        public delegate void ChangePic(string imgdata);

        public event ChangePic changePic_event;

        private void UTC_MainForm_Load(object sender, EventArgs e)
        {
        }
        #endregion

        #region 防火墙相关地方
        /// <summary>
        /// 防火墙设置
        /// </summary>
        private void NetFW()
        {
            try
            {
                Process currProc = Process.GetCurrentProcess();
                #region 添加防火墙错误
                // The entry uses the current window title and the full path of the running
                // executable's main module.
                NetFwManager.NetFwAddApps(this.Text, currProc.MainModule.FileName);
                #endregion
            }
            catch (Exception ex)
            {
                Globals.logger.Error("防火墙设置：" + ex);
            }
        }
        #endregion

        /// <summary>
        /// 读取UI控制信息
        /// </summary>
        private void MyUIList()
        {
            try
            {
                // Only the first element of the returned array is used: it is decrypted with
                // URC4Decrypt and the result parsed as JSON into UTC_UIControl. A null or empty
                // array, or an empty first element, leaves UC_CtrlUI.uc_ctrl unchanged.
                var sslinfos = UTCEnDe.readProfile("verInfo", "UIList");

                if (sslinfos != null && sslinfos.Length > 0)
                {
                    string verinfo = sslinfos[0];
                    if (!string.IsNullOrEmpty(verinfo))
                    {
                        UC_CtrlUI.uc_ctrl = JsonUtil.Deserialize<UTC_UIControl>(EnDeUtil.URC4Decrypt((verinfo)));
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
        }
        /// <summary>
        /// 初始化设置信息
        /// </summary>
        private void InitSetingConfig()
        {
        }

        #region 帮助相关
        /// <summary>
        /// Title改变
        /// </summary>
        private void ChangeTitle()
        {
            // Client type SGJB always uses sgtitle; any other type uses PRODNAME only when it is
            // non-empty, otherwise the designer texts stay.
            if ("SGJB"== UGlobals.ClientType)
            {
                this.Text = sgtitle;
                Mini_NotifyIcon.Text = sgtitle;
                lblTopTitle.Text = sgtitle;
            }
            else
            {
                string str = Properties.Settings.Default.PRODNAME;
                if (!string.IsNullOrEmpty(str))
                {
                    this.Text = str;
                    lblTopTitle.Text = str;
                    Mini_NotifyIcon.Text = str;
                }
                // TES20 additionally swaps the tray icon and logo and gives the title bar and
                // content panel the same blue background.
                if ("TES20" == UGlobals.ClientType)
                {
                    //改变图片
                    Mini_NotifyIcon.Icon = Properties.Resources.ico_tec;

                    pbtoplogo.Image = Properties.Resources.logo_tec_title;

                    parent_panel.BackColor = Color.FromArgb(109, 132, 226);

                    tableLayoutPanel2.BackColor = Color.FromArgb(109, 132, 226);
                }
            }

            // Only the label gets this suffix, the window and tray texts do not. For example, with
            // CBit 64 and version 1.0 the label ends in " 64位 (版本号:1.0)".
            lblTopTitle.Text += string.Format(" {0}位 (版本号:{1})", UECfgs.CBit, UTCFn.GetAuxCtlVer());

            
        }


        #endregion

        /// <summary>
        /// 微信登陆
        /// </summary>
        public void MyLoginWX(object sender, EventArgs e)
        {
            Login_WX();
        }

        /// <summary>
        /// 微信登陆
        /// </summary>
        private void Login_WX()
        {
            try
            {
                // Only reloads the avatar from the current authorised user; unlike Login_ByWX it
                // never starts a login, and any failure is only logged.
                var authUser = TalreRex.Utils.WxUtil.OAuth.L_AuthUser;
                if (authUser != null && authUser.headimgurl != null && !string.IsNullOrEmpty(authUser.headimgurl))
                {
                    this.UserLogIn_PicBox.Image = HttpRequest.CreatePostHttpResponse(authUser.headimgurl);
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
        }
        /// <summary>
        /// 检测版本信息
        /// </summary>
        private void CheckVersion()
        {
            try
            {
                // A failure is only logged, so startup continues.
                MainForm_Utils.CheckTrialVer(false);
            }
            catch (Exception ex)
            {
                Globals.logger.Error("获取文件版本失败：" + ex);
            }
        }

        private void pictureBox5_Click(object sender, EventArgs e)
        {
            MiniHide();
        }

        private void MiniClose_Click(object sender, EventArgs e)
        {
            MiniHide();
        }
        /// <summary>
        /// 隐藏
        /// </summary>
        private void MiniHide()
        {
            // Besides hiding, this also removes the form from the taskbar; DisplayUI later calls
            // Show without restoring that setting.
            this.Hide();
            this.ShowInTaskbar = false;
        }

        private void Exit_daemon_Click(object sender, EventArgs e)
        {
            ExitTalreRex();
        }

        private void About_daemon_Click(object sender, EventArgs e)
        {
            // Modal, so the tray menu waits until the About box closes.
            UK_About uk_About = new UK_About(UTCName, UTCFn.GetAuxCtlVer());
            uk_About.ShowDialog();
        }

        private void Display_daemon_Click(object sender, EventArgs e)
        {
            DisplayUI();
        }

        /// <summary>
        /// 显示
        /// </summary>
        private void DisplayUI()
        {
            try
            {
                if (!LaunchDaemon)
                {
                    return;
                }
                this.Show();
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex.ToString());
            }
        }

        private void Hide_daemon_Click(object sender, EventArgs e)
        {
            try
            {
                // The minimize and close title buttons are wired here too, so both only hide the
                // window and leave the taskbar setting unchanged, unlike MiniHide.
                this.Hide();
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex.ToString());
            }
        }

        /// <summary>
        /// 托盘上双击图标显示TalreRex
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Mini_NotifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            DisplayUI();
        }

        #region 界面的拖动区域
        /// <summary>
        /// 控制移动界面变量
        /// </summary>
        private Point mouseOff;//鼠标移动位置变量

        /// <summary>
        /// True only between a left-button press and its release on the title bar; MouseMove
        /// ignores movement while it is false.
        /// </summary>
        private bool leftFlag;//标签是否为左键


        private void tableLayoutPanel2_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Stores the negated press point inside the title bar. The form has no border and
                // the bar sits at its top-left corner, so a press at (100, 10) with the cursor at
                // screen (600, 310) gives Location (500, 300) in MouseMove and keeps the grab
                // point under the cursor.
                mouseOff = new Point(-e.X, -e.Y); //得到变量的值
                leftFlag = true;  //点击左键按下时标注为true;

            }
        }

        private void tableLayoutPanel2_MouseMove(object sender, MouseEventArgs e)
        {
            if (leftFlag)
            {
                // Screen cursor position plus the stored negative offset is the new top-left
                // corner of the form.
                Point mouseSet = Control.MousePosition;
                mouseSet.Offset(mouseOff.X, mouseOff.Y);  //设置移动后的位置
                Location = mouseSet;

            }
        }

        private void tableLayoutPanel2_MouseUp(object sender, MouseEventArgs e)
        {
            if (leftFlag)
            {
                leftFlag = false;//释放鼠标后标注为false;
                // Repaints once after the drag ends.
                this.Refresh();
            }
        }

        private void UserLogIn_PicBox_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // The avatar box starts disabled in the designer, and a disabled control gets no
                // clicks, so this handler fires only after other code enables it.
                User_ContextMenuStrip.Show(Cursor.Position);
            }
        }


        #endregion

        private void ChangeAcc_ToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void Exit_ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Logs out locally: clears the account, restores the default avatar and sets
            // UserLogined to "1".
            OAuth.ClearAccount();
            UserLogIn_PicBox.Image = Properties.Resources.avater;
            UC_Daemon_Info.UserLogined = "1";
        }

        private void Mini_ContextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
        }

        private void BindDevToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Both the bind dialog and the settings dialog below are modal and created fresh on
            // each click.
            BindDevice device = new BindDevice();
            device.ShowDialog();
        }

        private void Setting_pictureBox_Click(object sender, EventArgs e)
        {
            UserSetting userSetting = new UserSetting();
            userSetting.ShowDialog();
        }

        private void pictureBox5_MouseDown(object sender, MouseEventArgs e)
        {
            // Press shows red, hover orange-red, and leaving restores the title bar's grey (80,
            // 80, 80).
            pictureBox5.BackColor = Color.Red;
        }

        private void pictureBox5_MouseEnter(object sender, EventArgs e)
        {
            pictureBox5.BackColor = Color.OrangeRed;
        }

        private void pictureBox5_MouseLeave(object sender, EventArgs e)
        {
            pictureBox5.BackColor = Color.FromArgb(80, 80, 80);
        }
        #region 设置窗体样式

        /// <summary>
        /// The 32-bit GetWindowLong/SetWindowLong entry points, used by SetForm to read and write
        /// the window style.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowLong", CharSet = CharSet.Auto)]
        public static extern int GetWindowLong(HandleRef hWnd, int nIndex);

        [DllImport("user32.dll", EntryPoint = "SetWindowLong", CharSet = CharSet.Auto)]
        public static extern IntPtr SetWindowLong(HandleRef hWnd, int nIndex, int dwNewLong);

        public void SetForm()
        {
            // GWL_STYLE selects the window style; WS_SYSMENU and WS_MINIMIZEBOX are the standard
            // Win32 system-menu and minimize-box style bits.
            const int GWL_STYLE = -16;
            const int WS_SYSMENU = 0x00080000;
            const int WS_MINIMIZEBOX = 0x00020000;

            // The bits are ORed into the current style, so all existing style bits are kept; this
            // changes only the current handle.
            int style = GetWindowLong(new HandleRef(this, this.Handle), GWL_STYLE);
            SetWindowLong(new HandleRef(this, this.Handle), GWL_STYLE, style | WS_SYSMENU | WS_MINIMIZEBOX);
        }
        protected override CreateParams CreateParams
        {
            get
            {
                // Applied every time the window handle is created, so the minimize bit also
                // survives handle re-creation, which SetForm's direct change does not.
                CreateParams cp = base.CreateParams;
                const int WS_MINIMIZEBOX = 0x00020000;
                cp.Style |= WS_MINIMIZEBOX;
                return cp;
            }
        }
        #endregion

    }
}
