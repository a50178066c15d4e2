/*
 * Checks the Office signing environment when the control loads and shows the result in its text
 * boxes. CheckOffice reads the seals on the key through a service, stores the seal whose Id
 * matches Sealid in the shared UC_CheckIng.param, caches that object for one hour, reads it back,
 * and then runs the ECP2.0 signature check. The load handler copies the results into the message
 * and version fields. Click handlers later pass those fields to a modal UF_Solvepr dialog, so the
 * fields keep their values for later clicks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using TalreRex.UEnvironment.Forms;
using Pridevio.Utils;
using Pridevio.Entities;
using TalreRex.UEnvironment.OFFICEWPS;
using TalreRex.Utils;
using privedor;
using TalreRex.Entities;
using TalreRex.Controls;
using UTCFn = Pridevio.Utils.PRIDEVIOFn;
namespace TalreRex.UEnvironment.Controls
{
    public partial class UC_CheckIng_Office : UserControl
    {
        public UC_CheckIng_Office()
        {
            CheckForIllegalCrossThreadCalls = false;
            InitializeComponent();
        }
        //故障信息
        string Current_Msg_Office = string.Empty;
        ///解决方案
        string Msg_Office_dis = string.Empty;
        //故障信息
        string Current_Msg_WPS = string.Empty;
        ///解决方案
        string Msg_WPS_dis = string.Empty;
        /// <summary>
        /// Set to 1 only when the key and seal checks pass but the ECP2.0 signature check fails;
        /// otherwise it stays 0.
        /// </summary>
        int needoffice=0;
        /// <summary>
        /// Only the seal with this Id is copied into the shared parameters; every other seal on the
        /// key is ignored.
        /// </summary>
        string Sealid = "11";
       //直线
        private void GHPic()
        {
            using (Graphics h = line_pictureBox.CreateGraphics())
            {
                Pen d = new Pen(Color.Red, 2);
                h.DrawLine(d, 20, 171, 870, 171);//画直线
            }
        }



        private void UC_CheckIng_Office_Load(object sender, EventArgs e)
        {

            TalreRex.Utils.PanelScrollHelper.InitializePanelScroll(office_tableLayoutPanel);
            TalreRex.Utils.PanelScrollHelper.InitializePanelScroll(all_tableLayoutPanel);


            // On success the texts become a success message and UF_Solvepr.TOK; the designer
            // defaults stay until this point.
            if (CheckOffice(out Current_Msg_Office, out Msg_Office_dis, out needoffice) )
            {
                off1_textBox.Text = "预签署成功";
                off3_textBox.Text = UF_Solvepr.TOK;
            }
            else
            {
                // Every failed check adds one to the shared counter on UC_CheckIng.
                UC_CheckIng.PrNO++;
                // The message is empty when no key or PIN was available, so the designer default
                // texts remain in that case.
                if (!string.IsNullOrEmpty(Current_Msg_Office))
                {
                    off1_textBox.Text = Current_Msg_Office;
                    off3_textBox.Text = UF_Solvepr.TINFO;
                }
                // Assigned after the failure message, so a non-empty version replaces the message
                // in off1_textBox.
                if (!string.IsNullOrEmpty(Msg_Office_dis))
                {
                    off1_textBox.Text = "版本：" + Msg_Office_dis;
                }
            }
        }

        private bool CheckOffice(out string msg_office, out string office_version,out int neednewoffice)
        {
            msg_office = string.Empty;
            office_version = string.Empty;
            neednewoffice = 0;
            EV_OFFICE_WPS officeObj = new EV_OFFICE_WPS();
            // Returns false before any service call, leaving msg_office empty.
            if (UC_CHKeyInfos.UC_KeyInfo == null || string.IsNullOrEmpty(UC_CHKeyInfos.UC_KeyInfo.KeyPin))
            {
                return false;
            }
 
            try
            {
                string result = new Service().GetAllSeal(UC_CHKeyInfos.UC_KeyInfo.KeyPin);
                UtcResult utcResult = JsonUtil.Deserialize<UtcResult>(result);
                List<UtcESeal> listSeal = new List<UtcESeal>();
                //获取UKEY中印章的信息
                UC_CHKey_Utils uc = new UC_CHKey_Utils();
                // A Code of "0" means the seals were read; any other code makes the service's own
                // message the failure text.
                if (utcResult.Code == "0")
                {

                    listSeal = uc.SealFN(utcResult);
                    if (listSeal == null || listSeal.Count <= 0)
                    {
                        Globals.logger.Error("没有印章");

                        msg_office = "无印章";
                        return false;
                    }

                }
                else
                {
                    Globals.logger.Error("报错");

                    msg_office = utcResult.Message;
                    return false;
                }

                foreach (UtcESeal se in listSeal)
                {
                    if (se.Id == Sealid)
                    {
                        UC_CheckIng.param.SealData = se.Value;
                        UC_CheckIng.param.IsGetSeal = true;

                        // The same prefix plus KeyId is rebuilt at the read below, so the read
                        // returns this object until the one-hour expiry.
                        string key = "ZalneLioSetCache" + UtcEUkey.KeyId;
                        UTCFn.SetCache<ZalneLioParam>(key, UC_CheckIng.param, new TimeSpan(1, 0, 0));

                        break;
                    }
                }

                // Reads the parameters back from the cache rather than trusting the loop; any
                // exception while reading counts as nothing cached.
                ZalneLioParam Sparam = null;
                try
                {
                    string key = "ZalneLioSetCache" + UtcEUkey.KeyId;
                    Sparam = (ZalneLioParam)CacheUtil.Get(key);
                }
                catch
                {
                    Sparam = null;
                }

                //检查key是否可用    印章数据  
                if (Sparam == null || !Sparam.IsGetSeal || string.IsNullOrEmpty(Sparam.SealData) || string.IsNullOrEmpty(UtcEUkey.KeyId))
                {
                    // Also reached when no seal matched Sealid, because IsGetSeal is then never
                    // set by the loop.
                    msg_office = "钥匙信息获取失败，请尝试重新启动或者重新安装签章客户端";
                    return false;
                }

                if (EV_OFFICE_WPS.IsECP20Sig())
                {
                    off_pictureBox.Image = global::TalreRex.Properties.Resources.testing_office_1;
                    ok_off_pictureBox.Image = global::TalreRex.Properties.Resources.ok;
                    off_label.ForeColor = MainForm_Utils.GetOKColor();
                    msg_office = "0";
                    return true;
                }
                // Reached only after every key and seal check passed, so the dialog can tell a
                // signing failure apart from a key problem.
                neednewoffice = 1;
                msg_office = "签署失败，请检查OFFICE是否有异常";

                return false;

            }
            catch (Exception ex)
            {
                // Any exception, including from deserialization or the service, becomes the shown
                // failure text.
                msg_office = ex.Message;
                return false;
            }


        }
        private bool CheckWPS(out string msg_wps, out string wps_version)
        {
            msg_wps = string.Empty;
            wps_version = string.Empty;
            EV_OFFICE_WPS officeObj = new EV_OFFICE_WPS();
            // On success the icons switch to the OK images and msg_wps is "0"; on failure both out
            // values are set to fixed texts.
            if (officeObj.WpsIsInstall(out wps_version))
            {
                wps_pictureBox.Image = global::TalreRex.Properties.Resources.testing_office_1;
                ok_wps_pictureBox.Image = global::TalreRex.Properties.Resources.ok;
                msg_wps = "0";
                return true;
            }
            msg_wps = "用于ECP2.0签署，可以不用安装WPS";
            wps_version = "无";
            return false;
        }

        private void off_label_Click(object sender, EventArgs e)
        {
            // Also wired to o1_tableLayoutPanel, off3_textBox and off_pictureBox, so clicking any
            // of them opens the same dialog with the last check's message, version and needoffice
            // flag.
            UF_Solvepr solvepr_form = new UF_Solvepr(CheckType.Off_Office, Current_Msg_Office, Msg_Office_dis,needoffice);
            solvepr_form.ShowDialog();
        }

        private void wps_label_Click(object sender, EventArgs e)
        {
            // Passes the WPS fields with a fixed flag of 0.
            UF_Solvepr solvepr_form = new UF_Solvepr(CheckType.Off_WPS, Current_Msg_WPS, Msg_WPS_dis, 0);
            solvepr_form.ShowDialog();
        }

        private void off1_textBox_MouseHover(object sender, EventArgs e)
        {
            // Shows the box's current text as a tooltip so long messages can be read in full;
            // msg1_off_pictureBox uses this handler too.
            MainForm_Utils.TipShow(off1_textBox, off1_textBox.Text);
        }

        private void off2_textBox_MouseHover(object sender, EventArgs e)
        {
            MainForm_Utils.TipShow(off2_textBox, off2_textBox.Text);
        }

        private void off3_textBox_MouseHover(object sender, EventArgs e)
        {
            MainForm_Utils.TipShow(off3_textBox, off3_textBox.Text);
        }
    }
}
