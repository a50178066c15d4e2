/*
 * A borderless WinForms window that reads the serial number of the one inserted electronic key,
 * then, after the user enters its password, logs into the key's slot and applies update items
 * fetched from a server for that serial. GetKeyInfo runs on load and on the read button, filling
 * the static GSlot and the serial box. UpdateKey needs both: it logs in with the password, calls
 * UpdateFromServer and logs out afterwards. Outcomes, including exceptions, are shown as text in
 * tip_textBox rather than thrown. The title bar handlers let the user drag the window, since it
 * has no system border.
 */
using System;
using Pridevio.Utils;
using System.Windows.Forms;
using UtcSelfVarious.Utils;
using UtcSelfVarious.Entity;
using Pridevio.Entities;
using System.Collections.Generic;
using privedor;
using UTCServices = Pridevio.Utils.PRIDEVIOServices;

namespace UtcSelfVarious
{
    public partial class MainUI : Form
    {
        /// <summary>
        /// Slot of the detected key, set by GetKeyInfo and used for the password login in
        /// UpdateKey.
        /// </summary>
        internal static Net.Pkcs11Admin.Pkcs11Slot GSlot = null;
        /// <summary>
        /// Slot returned by a successful password login; set together with Service._selectedSlot
        /// and KeyPinStr.
        /// </summary>
        internal static Net.Pkcs11Admin.Pkcs11Slot GSlotFull = null;
        /// <summary>
        /// Password of the last successful login; stays empty until then.
        /// </summary>
        internal static string KeyPinStr = string.Empty;

        /// <summary>
        /// Negated cursor position inside the control at mouse-down; adding it to the screen cursor
        /// position gives the new window location.
        /// </summary>
        private System.Drawing.Point mouseOff;//鼠标移动位置变量
        /// <summary>
        /// True only between a left-button press and its release on the title bar, so mouse moves
        /// without a press do nothing.
        /// </summary>
        private bool leftFlag;//标签是否为左键

        public MainUI()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 窗体移动
        /// </summary>
        private void title_label_MouseMove(object sender, MouseEventArgs e)
        {
            // Example: a press at (10, 5) stores the offset (-10, -5); with the cursor at screen
            // (400, 300), the window moves to (390, 295).
            if (leftFlag)
            {
                System.Drawing.Point mouseSet = System.Windows.Forms.Control.MousePosition;
                mouseSet.Offset(mouseOff.X, mouseOff.Y);  //设置移动后的位置 
                Location = mouseSet;
            }
        }

        /// <summary>
        /// 窗体移动
        /// </summary>
        private void title_label_MouseDown(object sender, MouseEventArgs e)
        {
            // Only the left button starts a drag; e.X and e.Y are relative to the control that
            // raised the event.
            if (e.Button == MouseButtons.Left)
            {
                mouseOff = new System.Drawing.Point(-e.X, -e.Y); //得到变量的值

                leftFlag = true;
            }
        }

        /// <summary>
        /// 窗体移动
        /// </summary>
        private void title_label_MouseUp(object sender, MouseEventArgs e)
        {
            if (leftFlag)
            {
                leftFlag = false;
                // Repaints the form once the drag ends.
                this.Refresh();
            }
        }

        /// <summary>
        /// 关闭窗口按钮
        /// </summary>
        private void close_pictureBox_Click(object sender, EventArgs e)
        {
            // The cancel button also uses this handler; Dispose follows Close and releases the
            // form's resources at once.
            Close();
            this.Dispose();
        }

        private void MainUI_Shown(object sender, EventArgs e)
        {
            // Puts the cursor in the password box, the only field the user must fill; the key
            // number box is read-only.
            pwd_textBox.Focus();
        }

        private void MainUI_Load(object sender, EventArgs e)
        {
            // Reads the key as soon as the form loads, so the serial number is shown before the
            // user types the password.
            GetKeyInfo();    //获取钥匙信息
        }

        private void update_button_Click(object sender, EventArgs e)
        {
            tip_textBox.Text = "正在更新";
            // UpdateKey or UpdateFromServer replaces this text with the result message.
            UpdateKey();

        }


        private void btnReadKey_Click(object sender, EventArgs e)
        {
            // Lets the user read the key again after inserting or changing it; this replaces GSlot
            // and the shown serial.
            GetKeyInfo();    //获取钥匙信息
        }

        /// <summary>
        /// 更新
        /// </summary>
        private void UpdateKey()
        {
            // An empty serial means GetKeyInfo did not read exactly one key, so there is no slot
            // to log into.
            if (string.IsNullOrEmpty(keyid_textBox.Text))
            {
                tip_textBox.Text = "钥匙编号读取失败";
                return;
            }
            if (string.IsNullOrEmpty(pwd_textBox.Text))
            {

                tip_textBox.Text = "请输入密码";
                return;
            }
            UTCServices service = new UTCServices();
            try
            {
                // Logs into the slot read by GetKeyInfo with the typed password; on an exception,
                // SetSeals.Err2Mess turns its message into display text and the update stops.
                Service._selectedSlot = service.GetSelectedSlot(GSlot, pwd_textBox.Text);
                GSlotFull = Service._selectedSlot;
                KeyPinStr = pwd_textBox.Text;
            }
            catch (Exception ex)
            {
                try
                {
                    String strError = ex.Message;
                    tip_textBox.Text = SetSeals.Err2Mess(strError);
                    return;
                }
                catch
                { }
            }
            // UpdateFromServer reports its own errors, so anything that reaches this catch is
            // dropped.
            try
            {
                UpdateFromServer(keyid_textBox.Text);
            }
            catch
            { 
            
            }
            finally
            {
                // Runs after the update whether it returned or threw, ending the session opened by
                // the login above.
                UTCServices.LogoutSlot();
            }
        }

        /// <summary>
        /// Fetches the pending items for the serial, applies each one to the key and writes one
        /// summary to tip_textBox; the server call also returns sensorHint, which is passed to the
        /// seal import.
        /// </summary>
        private void UpdateFromServer(string keyid)
        {
            try
            {
                int sensorHint = 0;
                JsonData<object> result = CHttpUtil.GetKeyUpdateInfo(keyid, out sensorHint);

                // A missing body or missing data counts as a fetch failure before the result code
                // is checked.
                if (result == null || result.Data == null)
                {
                    tip_textBox.Text = "提取数据失败，请联系管理员";
                    return;
                }
                // Code "602000" means nothing is pending for this key; any code other than "0"
                // shows the server's own message.
                if (result.Code == "602000")
                {
                    tip_textBox.Text = "您的UKEY暂时没有需要更新的信息";
                    return;
                }
                else if (result.Code != "0")
                {
                    tip_textBox.Text = result.Message;
                    return;
                }
                List<TVarious> tvariousList;
                try
                {
                    // Data arrives as an object, so it is turned back into text before being
                    // parsed into the item list.
                    tvariousList = JsonUtil.Deserialize<List<TVarious>>(result.Data.ToString());
                }
                catch
                {
                    tip_textBox.Text = "数据转换失败";
                    return;
                }
                // Each variable holds the result of the last item of its kind; an empty string
                // means no item of that kind gave a result.
                String resultSeals = string.Empty;
                String resultCert = string.Empty;
                String resultService = string.Empty;
                // Counts the items skipped because their kspType is not 68.
                int i = 0;
                foreach (TVarious temp in tvariousList)
                {
                    TVarious tVarious = (TVarious)temp;
                    if (tVarious.kspType != 68)
                    {
                        i = i + 1;
                        continue;
                    }
                    if (tVarious.aplyType == "upkseal")
                    {
                        // A result of "0" counts as success and is reported to the server with
                        // kspType, the serial and ordNo; if that report fails, the error is
                        // ignored and the local result still stands.
                        resultSeals = SetSeals.ImportSeals(tVarious, sensorHint);
                        try
                        {
                            if (!string.IsNullOrEmpty(resultSeals))
                            {
                                if ("0" == resultSeals)
                                {
                                    CHttpUtil.UpdateFinish(tVarious.kspType, keyid, tVarious.ordNo);
                                }
                            }
                        }
                        catch (Exception)
                        { 
                        
                        }
                    }
                    if (tVarious.aplyType == "upkauth")
                    {
                        // Items of apply type upkauth need no local work here and count as
                        // successful.
                        resultService = "0";
                    }
                    if (tVarious.aplyType == "renewcert")
                    {
                        // Certificate items are imported against the serial shown in the form, and
                        // a result of "0" is reported the same way as for seals.
                        resultCert = SetCert.ImportCert(tVarious, keyid_textBox.Text);
                        try
                        {
                            if (!string.IsNullOrEmpty(resultCert))
                            {
                                if ("0" == resultCert)
                                {
                                    CHttpUtil.UpdateFinish(tVarious.kspType, keyid, tVarious.ordNo);
                                }
                            }
                        }
                        catch (Exception)
                        { 
                        
                        }
                    }
                }
                // True when every item was skipped, and also for an empty list, where both counts
                // are 0.
                if (i == tvariousList.Count)
                {
                    tip_textBox.Text = "该钥匙不允许更新";
                    return;
                }
                // All three empty means no item of a known apply type produced a result.
                if (string.IsNullOrEmpty(resultSeals) && string.IsNullOrEmpty(resultService) && string.IsNullOrEmpty(resultCert))
                {
                    tip_textBox.Text = "数据全部更新失败";
                    return;
                }
                // Only one success message is shown, checked in the order seals, signing data,
                // certificate, even when several kinds succeeded.
                if (resultSeals == "0" || resultService == "0" || resultCert == "0")
                {
                    if (resultSeals == "0")
                    {
                        tip_textBox.Text = "更新印章成功 ";
                        return;
                    }
                    if (resultService == "0")
                    {
                        tip_textBox.Text = "更新签署数据成功 ";
                        return;
                    }
                    if (resultCert == "0")
                    {
                        tip_textBox.Text = "更新证书成功";
                        return;
                    }
                }
                else
                {
                    // When all three results are "401", a fixed message is shown; otherwise the
                    // raw results are joined, so "401", "" and "" give "401;;".
                    if (resultSeals == "401" && resultService == "401" && resultCert == "401")
                    {
                        tip_textBox.Text = "数据为空更新失败";
                        return;
                    }
                    tip_textBox.Text = resultSeals + ";" + resultService + ";" + resultCert;
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any other exception, for example from an import, is shown as its message instead
                // of leaving the click handler.
                tip_textBox.Text = ex.Message;
            }
        }

        /// <summary>
        /// 获取钥匙信息
        /// </summary>
        private void GetKeyInfo()
        {
            try
            {
                UTCServices service = new UTCServices();

                // Loads libraries for the detected key types and returns them; the form goes on
                // only when exactly one type is found.
                List<string> keyTypeArry = service.getKeyTypeAndLoadDll();
                if (keyTypeArry.Count < 1)
                {
                    tip_textBox.Text = "没读取到电子钥匙";
                    return;
                }
                else if (keyTypeArry.Count > 1)
                {
                    tip_textBox.Text = "请不要插入多个电子钥匙";
                    return;
                }
                GSlot = service.GetSelectedSlotByKeyType(keyTypeArry);

                // NUL characters are removed from the token serial number; a serial that is empty
                // after this counts as a read failure.
                string keyid = GSlot.ReadTokenInfo().SerialNumber.Replace("\0", "");
                if (string.IsNullOrEmpty(keyid))
                {
                    tip_textBox.Text = "钥匙编号读取失败";
                    return;
                }
                else keyid_textBox.Text = keyid;
            }
            catch (Exception ex)
            {
                // Exceptions from the key library calls are shown in the tip box instead of being
                // thrown.
                tip_textBox.Text = ex.Message;
            }

        }
    }
}
