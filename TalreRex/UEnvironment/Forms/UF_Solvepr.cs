/*
 * Shows a small borderless, topmost dialog that explains the result of one environment check and
 * can offer a repair action. A constructor stores the check kind and the raw result strings and
 * codes. On Load, the check kind selects one M_ method. That method writes the four labelled rows
 * (item, result, pass, remedy) and decides whether the repair button is shown. Clicking the button
 * dispatches on the same check kind to a repair method, which shows a message, opens a page
 * through UC_CHKey_Utils, or starts driver executables, and the grey title label lets the user
 * drag the window because it has no system frame.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
//使用了PriveDor组件
using PriveDor;
using TalreRex.Entities;
using TalreRex.Properties;
using TalreRex.UEnvironment.Controls;
using TalreRex.Utils;

namespace TalreRex.UEnvironment.Forms
{
    public class UF_Solvepr : Form
    {
        /// <summary>
        /// The status texts are internal static fields, so any class in the same assembly can read
        /// or replace them.
        /// </summary>
        internal static string TOK = "检测通过";

        internal static string CRYPTOK = "签名通过";

        internal static string TNOK = "检测异常";

        internal static string TINFO = "点击查看详情";

        /// <summary>
        /// Shown in both the pass row and the remedy row when a signature or Office result string
        /// is null or empty, and shown as the InstallClient message for the same case.
        /// </summary>
        internal static string NOCHECK = "尚未检测";

        //检测类
        private TalreRex.Entities.CheckType CheckType;

        //驱动的检测结果msg
        private string msg_key;

        //系统的检测结果msg
        private string msg_client;

        //数字签名的检测结果msg
        private string msg_crypt;

        //系统的位数检测结果
        private string digit;

        //系统版本的检测结果
        private string ver;

        // 驱动的错误类型
        private int oType;

        //数字签名的错误类型
        private int cType;

        //win位数检测msg
        private string msg_win;

        //win环境检测msg
        private string msg_net;

        //win_ver检测msg
        private string osver;

        //win_dig检测msg
        private string osdigit;

        //win_net检测msg
        private string netver;

        //是否有可用的空间
        private bool Space;

        //浏览器检测msg
        private string msg_browser;

        //Micorsoft Office检测msg
        private string msg_office;

        //Micorsoft Office版本
        private string officever;

        //WPS检测msg
        private string msg_wps;

        //WPS版本
        private string wpsver;

        //需要Office？
        private int needoffice;

        /// <summary>
        /// Prefixes for the item, result, pass and remedy rows, set to the same values in every
        /// constructor. Each M_ method prepends one of them to its own text, so a row always starts
        /// with its caption.
        /// </summary>
        private string title_1;

        private string title_2;

        private string title_3;

        private string title_4;

        /// <summary>
        /// Holds the negated position of the press point inside ao_label; during a drag it is added
        /// to the screen cursor position to get the new form location.
        /// </summary>
        private Point mouseOff;

        /// <summary>
        /// True only between a left-button press on ao_label and the next mouse-up, so plain mouse
        /// moves over the title never shift the form.
        /// </summary>
        private bool leftFlag;

        private IContainer components;

        private TableLayoutPanel parent_tableLayoutPanel;

        private TableLayoutPanel title_tableLayoutPanel;

        private PictureBox close_pictureBox;

        /// <summary>
        /// Public, unlike the other labels, so code outside the form can change the title text,
        /// which defaults to the designer text.
        /// </summary>
        public Label ao_label;

        private Label tip_label;

        /// <summary>
        /// The pass row; failure branches turn it red and nothing in the form sets it back.
        /// </summary>
        private Label bool_label;

        /// <summary>
        /// The result row; it can carry long raw messages, so its hover handler repeats the text in
        /// a tooltip.
        /// </summary>
        private Label res_label;

        private Label reslove_label;

        private TableLayoutPanel tableLayoutPanel1;

        /// <summary>
        /// Hidden by the designer. Only failure branches of the M_ methods make it visible, and
        /// M_Driver_Sign hides it again when the signature result is empty.
        /// </summary>
        private Button slo_button;

        /// <summary>
        /// Leaves CheckType at its default enum value and every result string null. Load then runs
        /// whichever M_ method matches that default, if any does.
        /// </summary>
        public UF_Solvepr()
        {
            // InitializeComponent must run before the fields are set and before Load, because the
            // M_ methods write into the labels it creates.
            this.InitializeComponent();
            this.title_1 = "检测内容：";
            this.title_2 = "检测结果：";
            this.title_3 = "是否通过：";
            this.title_4 = "解决办法：";
        }

        public UF_Solvepr(TalreRex.Entities.CheckType yp)
        {
            this.InitializeComponent();
            this.title_1 = "检测内容：";
            this.title_2 = "检测结果：";
            this.title_3 = "是否通过：";
            this.title_4 = "解决办法：";
            this.CheckType = yp;
        }

        /// <summary>
        /// Feeds the key, signature and browser paths. The single msg_key string is stored as
        /// msg_key, msg_crypt and msg_browser, and ope and cpe become oType and cType, the codes
        /// that choose the remedy text and the repair branch.
        /// </summary>
        public UF_Solvepr(TalreRex.Entities.CheckType yp, string msg_key, int ope, int cpe)
        {
            this.InitializeComponent();
            this.title_1 = "检测内容：";
            this.title_2 = "检测结果：";
            this.title_3 = "是否通过：";
            this.title_4 = "解决办法：";
            this.CheckType = yp;
            this.msg_crypt = msg_key;
            this.msg_key = msg_key;
            this.msg_browser = msg_key;
            this.oType = ope;
            this.cType = cpe;
        }

        /// <summary>
        /// Feeds the .NET, Office and WPS paths. msg_net is also stored as msg_office and msg_wps,
        /// and netver as officever and wpsver. needo becomes needoffice, which decides whether a
        /// failed Office result offers repair (1) or keeps the button hidden.
        /// </summary>
        public UF_Solvepr(TalreRex.Entities.CheckType yp, string msg_net, string netver, int needo)
        {
            this.InitializeComponent();
            this.title_1 = "检测内容：";
            this.title_2 = "检测结果：";
            this.title_3 = "是否通过：";
            this.title_4 = "解决办法：";
            this.CheckType = yp;
            this.msg_net = msg_net;
            this.netver = netver;
            this.msg_office = msg_net;
            this.msg_wps = msg_net;
            this.officever = netver;
            this.wpsver = netver;
            this.needoffice = needo;
        }

        /// <summary>
        /// Feeds the client and OS paths. msg_client, ver and digit are also stored as msg_win,
        /// osver and osdigit. IsSpacePro becomes Space, which both M_Win_OS and OSVersionRev read
        /// to pick the disk-space remedy over the OS-upgrade one.
        /// </summary>
        public UF_Solvepr(TalreRex.Entities.CheckType yp, string msg_client, string digit, string ver, bool IsSpacePro)
        {
            this.InitializeComponent();
            this.title_1 = "检测内容：";
            this.title_2 = "检测结果：";
            this.title_3 = "是否通过：";
            this.title_4 = "解决办法：";
            this.CheckType = yp;
            this.msg_client = msg_client;
            this.digit = digit;
            this.ver = ver;
            this.Space = IsSpacePro;
            this.msg_win = msg_client;
            this.osver = ver;
            this.osdigit = digit;
        }

        private void close_pictureBox_Click(object sender, EventArgs e)
        {
            base.Close();
        }

        /// <summary>
        /// Storing the negative press offset means that adding it to the cursor keeps the grabbed
        /// point under the cursor. Example: a press at (50,10) inside the label, with the cursor
        /// then at screen (650,310), places the form at (600,300).
        /// </summary>
        private void ao_label_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                this.mouseOff = new Point(-e.X, -e.Y);
                this.leftFlag = true;
            }
        }

        /// <summary>
        /// Control.MousePosition is in screen coordinates, which is what Location needs for a
        /// top-level form, so no coordinate conversion is required.
        /// </summary>
        private void ao_label_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.leftFlag)
            {
                Point mousePosition = Control.MousePosition;
                mousePosition.Offset(this.mouseOff.X, this.mouseOff.Y);
                base.Location = mousePosition;
            }
        }

        /// <summary>
        /// Clearing the flag ends the drag; Refresh then repaints the form at its final position.
        /// </summary>
        private void ao_label_MouseUp(object sender, MouseEventArgs e)
        {
            if (this.leftFlag)
            {
                this.leftFlag = false;
                base.Refresh();
            }
        }

        /// <summary>
        /// tip_label is cleared first and each M_ method sets it again. The empty catch swallows
        /// any exception, so the dialog still opens showing whatever rows were already written. A
        /// CheckType with no matching case leaves the designer's caption-only rows and a hidden
        /// button.
        /// </summary>
        private void UF_Solvepr_Load(object sender, EventArgs e)
        {
            try
            {
                this.tip_label.Text = "";
                switch (this.CheckType)
                {
                    case TalreRex.Entities.CheckType.Driver_Key:
                        this.M_Driver_Key();
                        break;
                    case TalreRex.Entities.CheckType.Driver_Client:
                        this.M_Driver_Client();
                        break;
                    case TalreRex.Entities.CheckType.Driver_Sign:
                        this.M_Driver_Sign();
                        break;
                    case TalreRex.Entities.CheckType.Win_OS:
                        this.M_Win_OS();
                        break;
                    case TalreRex.Entities.CheckType.Win_NET:
                        this.M_Win_NET();
                        break;
                    case TalreRex.Entities.CheckType.BS_Chrome:
                        this.M_BS_Chrome();
                        break;
                    case TalreRex.Entities.CheckType.Off_Office:
                        this.M_Off_Office();
                        break;
                    case TalreRex.Entities.CheckType.Off_WPS:
                        this.M_Off_WPS();
                        break;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// The result row is a fixed 30 pixels high, so the full text is offered as a tooltip
        /// through UC_CHKey_Utils.TipTool on hover.
        /// </summary>
        private void res_label_MouseHover(object sender, EventArgs e)
        {
            UC_CHKey_Utils.TipTool(this.res_label, this.res_label.Text);
        }

        #region 检测功能
        /// <summary>
        /// msg_key equal to "0" means pass. Any other value, including null, is shown as the result
        /// and makes the repair button visible. The remedy is chosen by cType first (2 means more
        /// than one key is inserted, 3 means the key is locked) and only then by oType (1 offers to
        /// start the driver). Any other combination asks the user to check the key and reinstall,
        /// in red.
        /// </summary>
        private void M_Driver_Key()
        {
            this.tip_label.Text = this.title_1 + "电子钥匙";
            bool passed = this.msg_key == "0";
            if (passed)
            {
                this.res_label.Text = this.title_2 + "未发现异常";
                this.bool_label.Text = this.title_3 + "通过";
                this.reslove_label.Text = this.title_4 + "无需修复";
            }
            else
            {
                this.slo_button.Visible = true;
                this.res_label.Text = this.title_2 + this.msg_key;
                this.bool_label.Text = this.title_3 + "未通过";
                this.bool_label.ForeColor = Color.Red;
                bool multipleKeys = this.cType == 2;
                if (multipleKeys)
                {
                    this.reslove_label.Text = this.title_4 + "需要保证电脑上一次只插一把电子钥匙";
                    // Returning here skips the lock and oType checks, so cType 2 takes precedence
                    // even when oType is 1.
                    return;
                }

                bool keyLocked = this.cType == 3;
                if (keyLocked)
                {
                    this.reslove_label.Text = this.title_4 + "电子钥匙锁定，需要解锁";
                }
                else
                {
                    bool canStart = this.oType == 1;
                    if (canStart)
                    {
                        this.reslove_label.Text = this.title_4 + "点击修复尝试启动";
                    }
                    else
                    {
                        this.reslove_label.Text = this.title_4 + "请先检查电子钥匙是否插好，插好后检测还无法通过，请点击“修复”按钮重新安装驱动";
                        this.reslove_label.ForeColor = Color.Red;
                    }
                }
            }
        }

        /// <summary>
        /// Both branches show the same version and bit-count line. Example: ver "x" and digit "64"
        /// give a result ending in "x,位数：64位". Only the pass row, its colour, the button and the
        /// remedy differ.
        /// </summary>
        private void M_Driver_Client()
        {
            this.tip_label.Text = this.title_1 + "签章客户端";
            bool passed = this.msg_client == "0";
            if (passed)
            {
                this.res_label.Text = this.title_2 + "当前安装版本号：" + this.ver + ",位数：" + this.digit + "位";
                this.bool_label.Text = this.title_3 + "通过";
                this.reslove_label.Text = this.title_4 + "无需修复";
            }
            else
            {
                this.slo_button.Visible = true;
                this.res_label.Text = this.title_2 + "当前安装版本号：" + this.ver + ",位数：" + this.digit + "位";
                this.bool_label.Text = this.title_3 + "未通过";
                this.bool_label.ForeColor = Color.Red;
                this.reslove_label.Text = this.title_4 + "签章客户端版本非示例集团专用，点击修复按钮跳转页面后点击“电子钥匙安装包”";
            }
        }

        /// <summary>
        /// "0" passes. Any other value first takes the failure settings; a null or empty value is
        /// then overridden to the NOCHECK text with the button hidden again. For a non-empty
        /// failure, cType 1 asks for renewal and cType 3 for unlocking. A message containing the
        /// key-driver phrase is echoed as its own remedy, and anything else suggests reinstalling
        /// the client.
        /// </summary>
        private void M_Driver_Sign()
        {
            this.tip_label.Text = this.title_1 + "数字签名";
            bool passed = this.msg_crypt == "0";
            if (passed)
            {
                this.res_label.Text = this.title_2 + "未发现异常";
                this.bool_label.Text = this.title_3 + "通过";
                this.reslove_label.Text = this.title_4 + "无需修复";
            }
            else
            {
                this.slo_button.Visible = true;
                this.res_label.Text = this.title_2 + this.msg_crypt;
                this.bool_label.Text = this.title_3 + "未通过";
                this.bool_label.ForeColor = Color.Red;
                // This test comes after the failure settings, so it must undo slo_button.Visible
                // itself. It also ensures the Contains call below only ever sees a non-null
                // string.
                bool notChecked = string.IsNullOrEmpty(this.msg_crypt);
                if (notChecked)
                {
                    this.slo_button.Visible = false;
                    this.bool_label.Text = this.title_3 + UF_Solvepr.NOCHECK;
                    this.reslove_label.Text = this.title_4 + UF_Solvepr.NOCHECK;
                }
                else
                {
                    bool needsRenewal = this.cType == 1;
                    if (needsRenewal)
                    {
                        this.reslove_label.Text = this.title_4 + "续期";
                    }
                    else
                    {
                        bool needsUnlock = this.cType == 3;
                        if (needsUnlock)
                        {
                            this.reslove_label.Text = this.title_4 + "解锁";
                        }
                        else
                        {
                            bool driverProblem = this.msg_crypt.Contains("钥匙驱动");
                            if (driverProblem)
                            {
                                this.reslove_label.Text = this.title_4 + this.msg_crypt;
                            }
                            else
                            {
                                this.reslove_label.Text = this.title_4 + "签名异常,请尝试重新安装此客户端";
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// On failure the pass row shows msg_win itself rather than a fixed failure text. The
        /// remedy depends only on Space: true reports low disk space, and false asks for a newer
        /// operating system.
        /// </summary>
        private void M_Win_OS()
        {
            this.tip_label.Text = this.title_1 + "操作系统";
            bool passed = this.msg_win == "0";
            if (passed)
            {
                this.res_label.Text = this.title_2 + "系统版本：" + this.osver + ",操作系统位数：" + this.osdigit + "位";
                this.bool_label.Text = this.title_3 + "通过";
                this.reslove_label.Text = this.title_4 + "无需修复";
            }
            else
            {
                this.slo_button.Visible = true;
                this.res_label.Text = this.title_2 + "系统版本：" + this.osver + ",操作系统位数：" + this.osdigit + "位";
                this.bool_label.Text = this.title_3 + this.msg_win;
                this.bool_label.ForeColor = Color.Red;
                bool lowSpace = this.Space;
                if (lowSpace)
                {
                    this.reslove_label.Text = this.title_4 + "系统磁盘空间不足";
                }
                else
                {
                    this.reslove_label.Text = this.title_4 + "请更换更新的操作系统，请确认当前的电脑系统版本";
                }
            }
        }

        /// <summary>
        /// netver is shown as the result in both branches. A failure adds an install hint to the
        /// pass row and points the remedy at a download page opened by NETVersoinRev.
        /// </summary>
        private void M_Win_NET()
        {
            this.tip_label.Text = this.title_1 + "NET环境";
            bool passed = this.msg_net == "0";
            if (passed)
            {
                this.res_label.Text = this.title_2 + this.netver;
                this.bool_label.Text = this.title_3 + "通过";
                this.reslove_label.Text = this.title_4 + "无需修复";
            }
            else
            {
                this.slo_button.Visible = true;
                this.res_label.Text = this.title_2 + this.netver;
                this.bool_label.Text = this.title_3 + "未通过，建议安装.net 4.5及以上版本";
                this.bool_label.ForeColor = Color.Red;
                this.reslove_label.Text = this.title_4 + "请尝试安装新的NET环境，网页打开后点击“.net安装工具包”";
            }
        }

        /// <summary>
        /// Unlike the other checks, there is no "0" code here. A non-empty msg_browser is treated
        /// as a detected version string and judged by UC_CHKey_Utils.IsLowerChrome, while an empty
        /// or null value means no browser was found. Both failure cases show the button and the
        /// same download remedy.
        /// </summary>
        private void M_BS_Chrome()
        {
            this.tip_label.Text = this.title_1 + "谷歌浏览器";
            bool found = !string.IsNullOrEmpty(this.msg_browser);
            if (found)
            {
                bool tooOld = UC_CHKey_Utils.IsLowerChrome(this.msg_browser);
                if (tooOld)
                {
                    this.slo_button.Visible = true;
                    this.bool_label.Text = this.title_3 + "版本不正确，未通过";
                    this.res_label.Text = this.title_2 + "Chrome浏览器" + this.msg_browser;
                    this.bool_label.ForeColor = Color.Red;
                    this.reslove_label.Text = this.title_4 + "网页打开之后点击“谷歌浏览器安装包”并下载";
                }
                else
                {
                    this.res_label.Text = this.title_2 + "Chrome浏览器" + this.msg_browser;
                    this.bool_label.Text = this.title_3 + "通过";
                    this.reslove_label.Text = this.title_4 + "无需修复";
                }
            }
            else
            {
                this.slo_button.Visible = true;
                this.res_label.Text = this.title_2 + "未检测到谷歌浏览器";
                this.bool_label.Text = this.title_3 + "未通过";
                this.bool_label.ForeColor = Color.Red;
                this.reslove_label.Text = this.title_4 + "网页打开之后点击“谷歌浏览器安装包”并下载";
            }
        }

        /// <summary>
        /// Office has three states. An empty result shows NOCHECK. "0" passes and overwrites
        /// officever with a fixed pass text before it is displayed. Any other value fails. A
        /// failure offers repair only when needoffice is 1; otherwise the button stays hidden and
        /// the remedy row keeps the designer's bare caption.
        /// </summary>
        private void M_Off_Office()
        {
            this.tip_label.Text = this.title_1 + "Microsoft Office";
            bool notChecked = string.IsNullOrEmpty(this.msg_office);
            if (notChecked)
            {
                this.res_label.Text = this.title_2 + this.officever;
                this.bool_label.Text = this.title_3 + UF_Solvepr.NOCHECK;
                this.reslove_label.Text = this.title_4 + UF_Solvepr.NOCHECK;
            }
            else
            {
                bool passed = this.msg_office == "0";
                if (passed)
                {
                    this.officever = "签署通过";
                    this.res_label.Text = this.title_2 + this.officever;
                    this.bool_label.Text = this.title_3 + "通过";
                    this.reslove_label.Text = this.title_4 + "无需修复";
                }
                else
                {
                    this.res_label.Text = this.title_2 + this.msg_office;
                    this.bool_label.Text = this.title_3 + "未通过";
                    this.bool_label.ForeColor = Color.Red;
                    bool officeRequired = this.needoffice == 1;
                    if (officeRequired)
                    {
                        this.slo_button.Visible = true;
                        this.reslove_label.Text = this.title_4 + "请卸载原OFFICE，并下载OFFICE 2010，2013以及以上版本的完整版（非简化版）";
                    }
                    else
                    {
                        this.slo_button.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// A failure here never makes the repair button visible, so it stays hidden by the
        /// designer, and the remedy text says the install is optional.
        /// </summary>
        private void M_Off_WPS()
        {
            this.tip_label.Text = this.title_1 + "wps办公软件";
            bool passed = this.msg_wps == "0";
            if (passed)
            {
                this.res_label.Text = this.title_2 + "WPS" + this.wpsver;
                this.bool_label.Text = this.title_3 + "通过";
                this.reslove_label.Text = this.title_4 + "无需修复";
            }
            else
            {
                this.res_label.Text = this.title_2 + "未检测到WPS";
                this.bool_label.Text = this.title_3 + "未通过";
                this.bool_label.ForeColor = Color.Red;
                this.reslove_label.Text = this.title_4 + "ECP2.0项目签署可以不安装WPS";
            }
        }
        #endregion

        #region 解决功能
        /// <summary>
        /// Dispatches on the same CheckType that Load used, so the repair action matches the check
        /// whose text is on screen.
        /// </summary>
        private void slo_button_Click(object sender, EventArgs e)
        {
            switch (this.CheckType)
            {
                case TalreRex.Entities.CheckType.Driver_Key:
                    this.RunKeyDriver();
                    break;
                case TalreRex.Entities.CheckType.Driver_Client:
                    this.DownloadClient();
                    break;
                case TalreRex.Entities.CheckType.Driver_Sign:
                    this.InstallClient();
                    break;
                case TalreRex.Entities.CheckType.Win_OS:
                    this.OSVersionRev();
                    break;
                case TalreRex.Entities.CheckType.Win_NET:
                    this.NETVersoinRev();
                    break;
                case TalreRex.Entities.CheckType.BS_Chrome:
                    this.ChromeVersoinRev();
                    break;
                case TalreRex.Entities.CheckType.Off_Office:
                    this.OFFICERev();
                    break;
                case TalreRex.Entities.CheckType.Off_WPS:
                    this.WPSRev();
                    break;
            }
        }

        /// <summary>
        /// Checks cType 2 first, then oType, then the key library name read from
        /// UC_CheckIng_Drivers.npName. An empty name means no key was detected. Each recognised
        /// name maps to a start or reinstall step, and any other name only asks for a reinstall.
        /// </summary>
        private void RunKeyDriver()
        {
            bool multipleKeys = this.cType == 2;
            if (multipleKeys)
            {
                MessageBox.Show("需要保证电脑上一次只插一把电子钥匙");
            }
            else
            {
                bool canStart = this.oType == 1;
                if (canStart)
                {
                    MainForm_Utils mainForm_Utils = new MainForm_Utils();
                    string driverPath = "";
                    string npName;
                    // npName is a static value read at click time, so it reflects whatever the
                    // driver check last stored there.
                    npName = UC_CheckIng_Drivers.npName;
                    switch (npName)
                    {
                        case "ngp11v211.dll":
                            // Starts ngslotd.exe under ProgramFiles. If that fails, the same path
                            // with "Program Files" replaced by "Program Files (x86)" is tried
                            // without checking its result, and epsng_certd.exe is then started
                            // from the x86 folder. Example: "C:\Program Files\ngsrv\ngslotd.exe"
                            // becomes "C:\Program Files (x86)\ngsrv\ngslotd.exe".
                            driverPath = Environment.GetEnvironmentVariable("ProgramFiles") + "\\ngsrv\\ngslotd.exe";
                            bool slotFailed = !UC_CHKey_Utils.RunKeyDriver(driverPath);
                            if (slotFailed)
                            {
                                UC_CHKey_Utils.RunKeyDriver(driverPath.Replace("Program Files", "Program Files (x86)"));
                                bool certFailedX86 = !UC_CHKey_Utils.RunKeyDriver((Environment.GetEnvironmentVariable("ProgramFiles") + "\\ngsrv\\epsng_certd.exe").Replace("Program Files", "Program Files (x86)"));
                                if (certFailedX86)
                                {
                                    MessageBox.Show("驱动无法运行，请手动启动：" + driverPath);
                                    // This break leaves the switch, so a failed start reports the
                                    // path and skips the exit-and-restart below.
                                    break;
                                }
                            }
                            else
                            {
                                driverPath = Environment.GetEnvironmentVariable("ProgramFiles") + "\\ngsrv\\epsng_certd.exe";
                                bool certFailed = !UC_CHKey_Utils.RunKeyDriver(driverPath);
                                if (certFailed)
                                {
                                    MessageBox.Show("驱动无法运行，请手动启动：" + driverPath);
                                    break;
                                }
                            }
                            // Reached only after the required executables started. ExitThread ends
                            // this thread's message loop, then Restart is called on the
                            // MainForm_Utils created above.
                            Application.ExitThread();
                            mainForm_Utils.Restart();
                            break;
                        case "":
                            MessageBox.Show("没有检测到电子钥匙，请拔插电子钥匙重试");
                            break;
                        case "gm3000_pkcs11.dll":
                            // For this library nothing is started; the message only names the
                            // installer under the application's tools folder.
                            driverPath = Application.StartupPath + "\\tools\\GM3000_Setup.exe";
                            MessageBox.Show("请重新安装电子钥匙驱动，路径：" + driverPath);
                            break;
                        case "GM3000NJYT_P11.dll":
                            driverPath = Application.StartupPath + "\\tools\\GM3000_UTC_Setup.exe";
                            MessageBox.Show("请重新安装电子钥匙驱动，路径：" + driverPath);
                            break;
                        default:
                            MessageBox.Show("请重新安装电子钥匙驱动");
                            break;
                    }
                }
                else
                {
                    // oType 2 tells the user to replug the key, then exits the UI thread and calls
                    // Restart without starting any driver.
                    bool needsReplug = this.oType == 2;
                    if (needsReplug)
                    {
                        MessageBox.Show("需要拔插电子钥匙并重启签章客户端");
                        MainForm_Utils mainForm_Utils2 = new MainForm_Utils();
                        Application.ExitThread();
                        mainForm_Utils2.Restart();
                    }
                    else
                    {
                        // For other oType values, only the first library name leads to running a
                        // program, tools\eps3k.exe, and a message appears only when that start
                        // fails.
                        string npName = UC_CheckIng_Drivers.npName;
                        switch (npName)
                        {
                            case "ngp11v211.dll":
                                bool driverFailed = !UC_CHKey_Utils.RunKeyDriver(Application.StartupPath + "\\tools\\eps3k.exe");
                                if (driverFailed)
                                {
                                    MessageBox.Show("驱动无法运行");
                                }
                                break;
                            case "":
                                MessageBox.Show("没有检测到电子钥匙");
                                break;
                            case "gm3000_pkcs11.dll":
                                {
                                    string safeSetup = Application.StartupPath + "\\tools\\GM3000_Setup.exe";
                                    MessageBox.Show("没有检测到电子钥匙，请重新安装电子钥匙驱动，路径：" + safeSetup);
                                }
                                break;
                            case "GM3000NJYT_P11.dll":
                                {
                                    string safeSetup = Application.StartupPath + "\\tools\\GM3000_UTC_Setup.exe";
                                    MessageBox.Show("没有检测到电子钥匙，请重新安装电子钥匙驱动，路径：" + safeSetup);
                                }
                                break;
                            default:
                                MessageBox.Show("请重新安装电子钥匙驱动");
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens the page held in PriveDor.PriveDor.Default.ECP20DCenter through Load_Browser, the
        /// same target ChromeVersoinRev uses.
        /// </summary>
        private void DownloadClient()
        {
            UC_CHKey_Utils keyUtils = new UC_CHKey_Utils();
            keyUtils.Load_Browser(PriveDor.PriveDor.Default.ECP20DCenter);
        }

        /// <summary>
        /// Follows the same order as M_Driver_Sign: cType 1 starts renewal and cType 3 starts
        /// unlocking. An empty result shows NOCHECK. A message containing the key-driver phrase
        /// names the installer path for the detected library, and anything else only asks for a
        /// client reinstall.
        /// </summary>
        private void InstallClient()
        {
            bool needsRenewal = this.cType == 1;
            if (needsRenewal)
            {
                UC_CHKey_Utils keyUtils = new UC_CHKey_Utils();
                keyUtils.Load_Renewal();
            }
            else
            {
                bool needsUnlock = this.cType == 3;
                if (needsUnlock)
                {
                    UC_CHKey_Utils keyUtils2 = new UC_CHKey_Utils();
                    keyUtils2.Load_Unlock();
                }
                else
                {
                    // The empty check comes before Contains, so Contains is only reached with a
                    // non-empty string.
                    bool notChecked = string.IsNullOrEmpty(this.msg_crypt);
                    if (notChecked)
                    {
                        MessageBox.Show(UF_Solvepr.NOCHECK);
                    }
                    else
                    {
                        bool driverProblem = this.msg_crypt.Contains("钥匙驱动");
                        if (driverProblem)
                        {
                            string npName = UC_CheckIng_Drivers.npName;
                            string safeSetup;
                            switch (npName)
                            {
                                case "ngp11v211.dll":
                                    safeSetup = Application.StartupPath + "\\tools\\eps3k.exe";
                                    MessageBox.Show("电子钥匙驱动异常，请重新安装，路径：" + safeSetup);
                                    break;
                                case "gm3000_pkcs11.dll":
                                    safeSetup = Application.StartupPath + "\\tools\\GM3000_Setup.exe";
                                    MessageBox.Show("电子钥匙驱动异常，请重新安装，路径：" + safeSetup);
                                    break;
                                case "GM3000NJYT_P11.dll":
                                    safeSetup = Application.StartupPath + "\\tools\\GM3000_UTC_Setup.exe";
                                    MessageBox.Show("电子钥匙驱动异常，请重新安装，路径：" + safeSetup);
                                    break;
                                default:
                                    MessageBox.Show("请重新安装电子钥匙驱动");
                                    break;
                            }
                        }
                        else
                        {
                            MessageBox.Show("重装签章客户端");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same Space flag as M_Win_OS, so the message matches the remedy shown in the
        /// dialog.
        /// </summary>
        private void OSVersionRev()
        {
            bool space = this.Space;
            if (space)
            {
                MessageBox.Show("需要清理系统盘，留出足够的空间");
            }
            else
            {
                MessageBox.Show("需要更换系统");
            }
        }

        /// <summary>
        /// Same as DownloadClient except that the target page comes from ECP20NETCenter.
        /// </summary>
        private void NETVersoinRev()
        {
            UC_CHKey_Utils keyUtils = new UC_CHKey_Utils();
            keyUtils.Load_Browser(PriveDor.PriveDor.Default.ECP20NETCenter);
        }

        private void ChromeVersoinRev()
        {
            UC_CHKey_Utils keyUtils = new UC_CHKey_Utils();
            keyUtils.Load_Browser(PriveDor.PriveDor.Default.ECP20DCenter);
        }

        private void OFFICERev()
        {
            MessageBox.Show("需要重新安装OFFICE尝试解决此问题");
        }

        private void WPSRev()
        {
            MessageBox.Show("无需安装");
        }
        #endregion

        /// <summary>
        /// components is disposed only when called with disposing true, and skipped when null;
        /// base.Dispose then releases the form and its child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            bool disposeComponents = disposing && this.components != null;
            if (disposeComponents)
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a 400x270 borderless, topmost window whose 1-pixel padding lets the black form
        /// background show as a frame around the white 398x268 main panel. That panel has five
        /// 30-pixel rows and a sixth row of 118 pixels (268 minus 150) holding the hidden repair
        /// button. The button's 20-pixel top margin plus its 46-pixel height gives 66, about the
        /// 56% share of 118 given to the first inner row, and its 100-pixel side margins leave 198
        /// pixels of width.
        /// </summary>
        private void InitializeComponent()
        {
            this.parent_tableLayoutPanel = new TableLayoutPanel();
            this.reslove_label = new Label();
            this.bool_label = new Label();
            this.res_label = new Label();
            this.title_tableLayoutPanel = new TableLayoutPanel();
            this.close_pictureBox = new PictureBox();
            this.ao_label = new Label();
            this.tip_label = new Label();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.slo_button = new Button();
            this.parent_tableLayoutPanel.SuspendLayout();
            this.title_tableLayoutPanel.SuspendLayout();
            ((ISupportInitialize)this.close_pictureBox).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            base.SuspendLayout();
            this.parent_tableLayoutPanel.AutoSize = true;
            this.parent_tableLayoutPanel.BackColor = Color.White;
            this.parent_tableLayoutPanel.ColumnCount = 1;
            this.parent_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            this.parent_tableLayoutPanel.Controls.Add(this.reslove_label, 0, 4);
            this.parent_tableLayoutPanel.Controls.Add(this.bool_label, 0, 3);
            this.parent_tableLayoutPanel.Controls.Add(this.res_label, 0, 2);
            this.parent_tableLayoutPanel.Controls.Add(this.title_tableLayoutPanel, 0, 0);
            this.parent_tableLayoutPanel.Controls.Add(this.tip_label, 0, 1);
            this.parent_tableLayoutPanel.Controls.Add(this.tableLayoutPanel1, 0, 5);
            this.parent_tableLayoutPanel.Dock = DockStyle.Fill;
            this.parent_tableLayoutPanel.Location = new Point(1, 1);
            this.parent_tableLayoutPanel.Margin = new Padding(0);
            this.parent_tableLayoutPanel.Name = "parent_tableLayoutPanel";
            this.parent_tableLayoutPanel.RowCount = 6;
            this.parent_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30f));
            this.parent_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30f));
            this.parent_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30f));
            this.parent_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30f));
            this.parent_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30f));
            this.parent_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            this.parent_tableLayoutPanel.Size = new Size(398, 268);
            this.parent_tableLayoutPanel.TabIndex = 10;
            this.reslove_label.AutoSize = true;
            this.reslove_label.Dock = DockStyle.Fill;
            this.reslove_label.Location = new Point(3, 120);
            this.reslove_label.Name = "reslove_label";
            this.reslove_label.Size = new Size(392, 30);
            this.reslove_label.TabIndex = 11;
            this.reslove_label.Text = "解决办法：";
            this.reslove_label.TextAlign = ContentAlignment.MiddleLeft;
            this.bool_label.AutoSize = true;
            this.bool_label.Dock = DockStyle.Fill;
            this.bool_label.Location = new Point(3, 90);
            this.bool_label.Name = "bool_label";
            this.bool_label.Size = new Size(392, 30);
            this.bool_label.TabIndex = 10;
            this.bool_label.Text = "是否通过：";
            this.bool_label.TextAlign = ContentAlignment.MiddleLeft;
            this.res_label.AutoSize = true;
            this.res_label.Dock = DockStyle.Fill;
            this.res_label.Location = new Point(3, 60);
            this.res_label.Name = "res_label";
            this.res_label.Size = new Size(392, 30);
            this.res_label.TabIndex = 9;
            this.res_label.Text = "检测结果：";
            this.res_label.TextAlign = ContentAlignment.MiddleLeft;
            this.res_label.MouseHover += new EventHandler(this.res_label_MouseHover);
            this.title_tableLayoutPanel.BackColor = Color.FromArgb(0, 149, 252);
            this.title_tableLayoutPanel.ColumnCount = 2;
            this.title_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            this.title_tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 30f));
            this.title_tableLayoutPanel.Controls.Add(this.close_pictureBox, 1, 0);
            this.title_tableLayoutPanel.Controls.Add(this.ao_label, 0, 0);
            this.title_tableLayoutPanel.Dock = DockStyle.Fill;
            this.title_tableLayoutPanel.Location = new Point(0, 0);
            this.title_tableLayoutPanel.Margin = new Padding(0);
            this.title_tableLayoutPanel.Name = "title_tableLayoutPanel";
            this.title_tableLayoutPanel.RowCount = 1;
            this.title_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            this.title_tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 30f));
            this.title_tableLayoutPanel.Size = new Size(398, 30);
            this.title_tableLayoutPanel.TabIndex = 7;
            this.close_pictureBox.BackColor = Color.FromArgb(80, 80, 80);
            this.close_pictureBox.Dock = DockStyle.Fill;
            this.close_pictureBox.Image = Resources.close;
            this.close_pictureBox.Location = new Point(368, 0);
            this.close_pictureBox.Margin = new Padding(0);
            this.close_pictureBox.Name = "close_pictureBox";
            this.close_pictureBox.Size = new Size(30, 30);
            this.close_pictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
            this.close_pictureBox.TabIndex = 0;
            this.close_pictureBox.TabStop = false;
            this.close_pictureBox.Click += new EventHandler(this.close_pictureBox_Click);
            this.ao_label.AutoSize = true;
            this.ao_label.BackColor = Color.FromArgb(80, 80, 80);
            this.ao_label.Dock = DockStyle.Fill;
            this.ao_label.Font = new Font("黑体", 10.5f, FontStyle.Bold, GraphicsUnit.Point, 134);
            this.ao_label.ForeColor = Color.White;
            this.ao_label.Location = new Point(0, 0);
            this.ao_label.Margin = new Padding(0);
            this.ao_label.Name = "ao_label";
            this.ao_label.Size = new Size(368, 30);
            this.ao_label.TabIndex = 1;
            this.ao_label.Text = "详细";
            this.ao_label.TextAlign = ContentAlignment.MiddleLeft;
            this.ao_label.MouseDown += new MouseEventHandler(this.ao_label_MouseDown);
            this.ao_label.MouseMove += new MouseEventHandler(this.ao_label_MouseMove);
            this.ao_label.MouseUp += new MouseEventHandler(this.ao_label_MouseUp);
            this.tip_label.AutoSize = true;
            this.tip_label.Dock = DockStyle.Fill;
            this.tip_label.Location = new Point(3, 30);
            this.tip_label.Name = "tip_label";
            this.tip_label.Size = new Size(392, 30);
            this.tip_label.TabIndex = 8;
            this.tip_label.Text = "检测内容：";
            this.tip_label.TextAlign = ContentAlignment.MiddleLeft;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50f));
            this.tableLayoutPanel1.Controls.Add(this.slo_button, 0, 0);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 150);
            this.tableLayoutPanel1.Margin = new Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 56.07477f));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 43.92523f));
            this.tableLayoutPanel1.Size = new Size(398, 118);
            this.tableLayoutPanel1.TabIndex = 12;
            this.slo_button.BackColor = Color.FromArgb(0, 149, 252);
            this.slo_button.Dock = DockStyle.Fill;
            this.slo_button.FlatAppearance.BorderColor = Color.FromArgb(0, 201, 82);
            this.slo_button.FlatAppearance.BorderSize = 0;
            this.slo_button.FlatStyle = FlatStyle.Flat;
            this.slo_button.Font = new Font("黑体", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
            this.slo_button.ForeColor = Color.White;
            this.slo_button.Location = new Point(100, 20);
            this.slo_button.Margin = new Padding(100, 20, 100, 0);
            this.slo_button.Name = "slo_button";
            this.slo_button.Size = new Size(198, 46);
            this.slo_button.TabIndex = 12;
            this.slo_button.Text = "修复";
            this.slo_button.UseVisualStyleBackColor = false;
            this.slo_button.Visible = false;
            this.slo_button.Click += new EventHandler(this.slo_button_Click);
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.Black;
            base.ClientSize = new Size(400, 270);
            base.Controls.Add(this.parent_tableLayoutPanel);
            this.Font = new Font("黑体", 13f, FontStyle.Regular, GraphicsUnit.Pixel, 134);
            base.FormBorderStyle = FormBorderStyle.None;
            base.Name = "UF_Solvepr";
            base.Padding = new Padding(1);
            base.ShowIcon = false;
            base.ShowInTaskbar = false;
            base.StartPosition = FormStartPosition.CenterParent;
            this.Text = "UF_Solvepr";
            base.TopMost = true;
            base.Load += new EventHandler(this.UF_Solvepr_Load);
            this.parent_tableLayoutPanel.ResumeLayout(false);
            this.parent_tableLayoutPanel.PerformLayout();
            this.title_tableLayoutPanel.ResumeLayout(false);
            this.title_tableLayoutPanel.PerformLayout();
            ((ISupportInitialize)this.close_pictureBox).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
