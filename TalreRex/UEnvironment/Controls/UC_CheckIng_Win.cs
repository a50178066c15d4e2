/*
 * Runs two environment checks once the control loads and shows the results in its OS and .NET
 * panels. The first check reads the OS version, its bitness and the free disk space; the second
 * reads .NET 4.0 and 4.5 entries. Each check fills the message fields through out parameters and,
 * on success, swaps in the passing icons and label colour itself. Each failure adds one to the
 * shared counter UC_CheckIng.PrNO. The click handlers later pass the stored fields to a UF_Solvepr
 * dialog, and the hover handlers show a text box's own text as a tip.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Management;
using TalreRex.Entities;
using TalreRex.Utils;
using TalreRex.UEnvironment.Forms;

namespace TalreRex.UEnvironment.Controls
{
    public partial class UC_CheckIng_Win : UserControl
    {
        /// <summary>
        /// 表示磁盘空间不足
        /// </summary>
        private bool IsSpacePro;

        /// <summary>
        /// Set by CheckWin: "0" on a pass, the disk-space text, or an exception message; left empty
        /// when only the version is rejected.
        /// </summary>
        private string CurrentMsg_Win = string.Empty;

        /// <summary>
        /// Set by CheckNet to "0" on a pass and left empty otherwise, because exception text goes
        /// into Msg_NetVer instead.
        /// </summary>
        private string CurrentMsg_Net = string.Empty;

        private string Msg_Osver=string.Empty;

        private string Msg_OsDigit = string.Empty;

        private string Msg_NetVer = string.Empty;

        public UC_CheckIng_Win()
        {
            // This property is static, so this affects every control, not just this one.
            CheckForIllegalCrossThreadCalls = false;
            InitializeComponent();
        }

        private String space = string.Empty;

        private void UC_CheckIng_Win_Load(object sender, EventArgs e)
        {
            Utils.PanelScrollHelper.InitializePanelScroll(win_tableLayoutPanel);
            Utils.PanelScrollHelper.InitializePanelScroll(all_tableLayoutPanel);

            //win环境检测
            var flag = CheckWin(out CurrentMsg_Win, out Msg_Osver, out Msg_OsDigit,out IsSpacePro);
            // A failed check adds one to the shared PrNO counter and shows CurrentMsg_Win, which
            // can be empty when only the version was rejected.
            if (!flag)
            {
                UC_CheckIng.PrNO++;
                os1_textBox.Text = CurrentMsg_Win;
                os3_textBox.Text = UF_Solvepr.TINFO;
            }
            else
            {
                os1_textBox.Text = "版本：" + Msg_Osver + "位数：" + Msg_OsDigit;                 
                os3_textBox.Text = UF_Solvepr.TOK;
            }

            //net版本检测
            flag = CheckNet(out CurrentMsg_Net, out Msg_NetVer);
            if (!flag)
            {
                UC_CheckIng.PrNO++;
                // Both branches show Msg_NetVer, which holds either a status note or, after an
                // exception, the exception text.
                net1_textBox.Text = "版本：" + Msg_NetVer;
                net3_textBox.Text = UF_Solvepr.TINFO;
            }
            else {
                net1_textBox.Text = "版本：" + Msg_NetVer;
                net3_textBox.Text = UF_Solvepr.TOK;
            }
        }

        /// <summary>
        /// The version and bitness are read before the disk check, so they reach the caller even
        /// when low space makes this return false.
        /// </summary>
        private bool CheckWin(out string CurrentMsg, out string osver, out string osdigit,out bool IsSpacePro)
        {
            CurrentMsg = string.Empty;
            osver = string.Empty;
            var ret = string.Empty;
            IsSpacePro =false;
            osdigit = String.Empty;
            try
            {
                ret = MainForm_Utils.ChkOSversion(); //取win版本
                osdigit = MainForm_Utils.GetOSDigit();//取win位数
                osver = ret;

                //判断磁盘剩余空间  大于3
                try
                {
                    UC_CHKey_Utils Comm = new UC_CHKey_Utils();
                    WinHardWare ndk = Comm.GetDiskInfo();
                    double free = (double)ndk.FreeSpace;
                    // Low space fails before the version is checked: 2.4 fails and sets
                    // IsSpacePro, while 3.0 passes because it is not below 3.
                    if (free < 3)
                    {
                        CurrentMsg = string.Format("{0}剩余：{1}GB，总空间：{2}GB", ndk.PartitionName,
                            Comm.ManagerDoubleValue(free, 1), Comm.ManagerDoubleValue(ndk.SumSpace, 1));
                        IsSpacePro = true;
                        return false;
                    }
                } catch { }
                if (MainForm_Utils.ChkOSversionIsValid(ret))
                {
                    CurrentMsg = "0";
                    this.os_pictureBox.Image = Properties.Resources.testing_win_1;
                    this.ok_os_pictureBox.Image = Properties.Resources.ok;
                    os_label.ForeColor = MainForm_Utils.GetOKColor();
                    return true;
                }
                // An invalid version returns false with CurrentMsg still empty.
                return false;
            }
            catch (Exception e)
            {
                CurrentMsg = e.Message;
                return false;
            }
        }

        /// <summary>
        /// 检测Net环境版本
        /// </summary>
        /// <param name="CurrentMsg"></param>
        /// <returns></returns>
        private bool CheckNet(out string CurrentMsg, out string netver)
        {
            CurrentMsg = string.Empty;

            string net4 = "4.0";
            string net4_5 = "4.5";
            bool IsOK4_5 = false;
            netver = "";
            try
            {
                // Both versions are queried first; only a missing 4.0 fails, and a missing 4.5
                // still returns true with a note in netver.
                bool IsOK4 = MainForm_Utils.GetVersionFromRegistryForNET(net4);

                IsOK4_5 = MainForm_Utils.GetVersionFromRegistryForNET(net4_5);

                if (!IsOK4)
                {
                    netver = "缺少.NET4环境";
                    return false;
                }

                if (IsOK4_5)
                {
                    netver = "包含.NET4.5或以上的版本";
                }
                else
                {
                    netver = "缺少.NET4.5环境";
                }

                CurrentMsg = "0";
                net_pictureBox.Image = Properties.Resources.testing_client_1;
                ok_net_pictureBox.Image = Properties.Resources.ok;
                net_label.ForeColor = MainForm_Utils.GetOKColor();
                return true;
            }
            catch (Exception e)
            {
                // The exception text goes into netver, not CurrentMsg, so net1_textBox shows it.
                netver = e.Message;
                return false;
            }
        }

        private void os_label_Click(object sender, EventArgs e)
        {
            // This handler is also wired to os_pictureBox and os3_textBox, and reads whatever
            // CheckWin stored during Load.
            UF_Solvepr frm = new UF_Solvepr(CheckType.Win_OS,CurrentMsg_Win,Msg_OsDigit, Msg_Osver, IsSpacePro);
            frm.ShowDialog();
        }

        /// <summary>
        /// .NET4排除方案
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void net_label_Click(object sender, EventArgs e)
        {
            // This handler is also wired to net_pictureBox and net3_textBox.
            UF_Solvepr frm = new UF_Solvepr(CheckType.Win_NET, CurrentMsg_Net, Msg_NetVer,0);
            frm.ShowDialog();        
        }

        /// <summary>
        /// msg1_os_pictureBox also uses this handler, so hovering it shows os1_textBox's text;
        /// msg1_net_pictureBox does the same with net1_textBox.
        /// </summary>
        private void os1_textBox_MouseHover(object sender, EventArgs e)
        {
            MainForm_Utils.TipShow(os1_textBox,os1_textBox.Text);
        }

        private void os2_textBox_MouseHover(object sender, EventArgs e)
        {
            MainForm_Utils.TipShow(os2_textBox, os2_textBox.Text);
        }

        private void os3_textBox_MouseHover(object sender, EventArgs e)
        {
            MainForm_Utils.TipShow(os3_textBox, os3_textBox.Text);
        }

        private void net1_textBox_MouseHover(object sender, EventArgs e)
        {
            MainForm_Utils.TipShow(net1_textBox, net1_textBox.Text);
        }

        private void net2_textBox_MouseHover(object sender, EventArgs e)
        {
            MainForm_Utils.TipShow(net2_textBox, net2_textBox.Text);
        }

        private void net3_textBox_MouseHover(object sender, EventArgs e)
        {
            MainForm_Utils.TipShow(net3_textBox, net3_textBox.Text);
        }
    }
}
