/*
 * Hosts the electronic key screen: a tab control whose key tab swaps one child control inside
 * panel1 (no key, key present, logged in, or driver download) as USB keys come and go, beside
 * optional check and download tabs. The constructor does the setup only when the shared static
 * UC_KeyInfo holds no PIN: it starts USB monitoring, shows the no-key view, inspects the keys
 * already plugged in, and then builds or detaches the download and check tabs. USB handlers read
 * the device list and queue their screen changes onto the UI thread with BeginInvoke.
 * LoadInsertKey looks up the driver and the PKCS#11 slot for a single key, and PlugKeyEvent tears
 * down the key state when the key is removed or replaced. State is shared through static members:
 * UC_KeyInfo, slotnologin, PridevioEUkey and CacheUtil entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Pridevio.Entities;
using Pridevio.Utils;
using Pridevio.Cores;
 
using TalreRex.UEnvironment.Controls;
using TalreRex.Utils;
using Microsoft.Win32;
using PRIDEVIOEntities = ZalneLio.Utils.Entitys;
using Net.Pkcs11Interop.Common;
using PridevioEUkey = Pridevio.Entities.UtcEUkey;
using PRIDEVIOKey = Pridevio.Cores.UTCKey;
using PRIDEVIODriver = TalreRex.UTCDriver;
using PRIDEVIO_MainForm = TalreRex.UTC_MainForm;
using PnDevice = ZalneLio.Utils.Entitys.PnDevice;
 

namespace TalreRex.Controls
{
    /// <summary> 
    /// pkcs#11 电子钥匙内容信息页面
    /// </summary>
    /// <remarks></remarks>
    public partial class UC_CHKeyInfos : UserControl
    {
        #region ==构造==
        /// <summary> 
        /// pkcs#11 电子钥匙内容信息页面
        /// </summary>
        /// <remarks></remarks>
        public UC_CHKeyInfos()
        {
            
            // This must run first, because every later step uses panel1, check and download, which
            // it creates.
            InitializeComponent();
            try
            {
                // UC_KeyInfo is static, so once a PIN is stored, every later instance skips
                // monitoring and tab setup and keeps the designer layout.
                if (string.IsNullOrEmpty(UC_KeyInfo.KeyPin))
                {
                    ListenerMonitorUSB();//监听USB
                    if (check.Parent == null)
                        mykey.ImageIndex = 4;
                    // The key view must be settled before the tabs load. Either loader may detach
                    // its page by setting Parent to null, which removes it from tabControl1 and
                    // shifts the indexes used in tabControl1_SelectedIndexChanged.
                    DisplayUKeyOrNoKey();//第一次登录判断处理
                    Load_DLCenter();
                    Load_CheckCenter();
                }
            }
            catch (Exception ex)
            {
                Pridevio.Entities.Globals.logger.Error(ex);
            }
        }

        #endregion

        #region ==窗体事件==
        private void UC_CHKeyInfos_Load(object sender, EventArgs e)
        { 
        }
        #endregion

        #region ==私有方法==
        private void Init_CheckCenter()
        {

        }
        private void Load_CheckCenter()
        {
            try
            {
                string pt = Properties.Settings.Default.CHK_KENV;
                // Only the value "1" builds the check center. Any other value, including an empty
                // one, removes the check tab.
                if ("1".Equals(pt))
                {
                    check.Controls.Clear();
                    // UC_CheckParent gets Tool_ChangeChecking as its callback, so the check tab
                    // alternates between UC_CheckParent and UC_CheckIng.
                    UC_CheckParent uc_parent = new UC_CheckParent(Tool_ChangeChecking);
                    check.Controls.Add(uc_parent);
                }
                else
                    check.Parent = null;
            }
            catch (Exception ex)
            {
                Pridevio.Entities.Globals.logger.Error(ex);
            }
        }
        private void Load_DLCenter()
        {
            // The download tab is kept only when uc_ctrl exists and its ToolUI is "1". A null
            // uc_ctrl or any other value detaches it.
            if (Pridevio.Entities.UC_CtrlUI.uc_ctrl != null)
            {
                if (Pridevio.Entities.UC_CtrlUI.uc_ctrl.ToolUI == "1")
                {
                    UC_DLCenter ud = new UC_DLCenter();
                    panel2.Controls.Add(ud);
                }
                else
                    download.Parent = null;
            }
            else
                download.Parent = null;

        }
        /// <summary>
        /// 第一次登录,判断是否打开有钥匙,或者没有钥匙
        /// </summary>
        private void DisplayUKeyOrNoKey()
        {
            // Putting UC_Nokey in place first means panel1 has a child even when no key is
            // present, which LoadDefaultKeyPin reads through Controls[0]. LoadInsert may replace
            // it afterwards.
            LoadDefault();//默认处理
            LoadInsert();//检验是否有证书 插入处理
        }

        /// <summary>
        /// Runs when the key tab is selected. If PridevioEUkey holds a PIN and panel1 is not
        /// already showing UC_LogInter, it looks up the slot with that PIN. On success it stores
        /// the slot and shows UC_LogInter. Any exception, including one from an empty panel1, is
        /// swallowed.
        /// </summary>
        private void LoadDefaultKeyPin()
        {
            try
            {
                string keypin = PridevioEUkey.KeyPin;
                Control ct = panel1.Controls[0];//默认处理
                if (!string.IsNullOrEmpty(keypin) && ct.Name != "UC_LogInter")
                {
                    PRIDEVIOServices uts = new PRIDEVIOServices();
                    CKR enResult;
                    List<string> listLibrarys = new List<string>();
                    Net.Pkcs11Admin.Pkcs11Slot ks = uts.GetSelectedSlot(keypin, out enResult, out listLibrarys);
                    if (ks != null)
                    {
                        PridevioEUkey.KeyPin = keypin;
                        PridevioEUkey.p11slot = ks;
                        UC_KeyInfo.slot = ks;
                        // LibraryName is filled from the first library found only when Ware exists
                        // and its name is the empty string.
                        if (PridevioEUkey.Ware != null && PridevioEUkey.Ware.LibraryName == "")
                            PridevioEUkey.Ware.LibraryName = listLibrarys[0];
                        UC_LogInter ul = new UC_LogInter();
                        panel1.Controls.Clear();
                        UC_KeyInfo.IsInsertKey = true;
                        panel1.Controls.Add(ul);
                        panel1.Controls.Add(ul);
                        // Exit goes to Tool_ChangeHavekey and then Exit_Inter, which brings back
                        // the key-present view.
                        ul.Delegate_Exit += new Delegate_ExitInter(Tool_ChangeHavekey);
                    }
                    else
                        UC_KeyInfo.slot = null;
                }
            }
            catch
            {
            }

        }

        private void LoadDefault()
        {
            UC_Nokey uk = new UC_Nokey();
            panel1.Controls.Clear();
            UC_KeyInfo.IsInsertKey = false;
            panel1.Controls.Add(uk);
        }

        /// <summary>
        /// Zero devices returns and leaves panel1 unchanged. Two or more only shows a warning, for
        /// example "2" in the message, and loads nothing. Exactly one goes to LoadInsertKey.
        /// </summary>
        private void LoadInsert()
        {
            try
            {
                List<USPnDevice> listUkUSPnDevice = PRIDEVIOKey.GetUsbDevices();
                if (listUkUSPnDevice == null || listUkUSPnDevice.Count == 0) return;
                if (listUkUSPnDevice.Count > 1)
                {
                    ShowMiniNotice(string.Format("已检测到您的电脑上已插入{0}把电子钥匙，为避免影响您的正常使用，建议您先拔掉其他电子钥匙", listUkUSPnDevice.Count), "使用警告");
                }
                else
                    LoadInsertKey(listUkUSPnDevice);
            }
            catch (Exception ex)
            {
                Pridevio.Entities.Globals.logger.Error("加载设备管理器失败：" + ex);
            }
        }

        private void LoadInsertKey(List<USPnDevice> usbDevices)
        {

            //规则按照pkcs11 电子钥匙规则为主
            if (usbDevices.Count == 1)
            {

                singleUkey = usbDevices[0];
                // A repeated notice for the device already recorded by PNPDeviceID returns here,
                // so each physical insert is handled once.
                if (!string.IsNullOrEmpty(UC_KeyInfo.PNDeviceID) && UC_KeyInfo.PNDeviceID.Equals(singleUkey.PNPDeviceID)) return;//单独拔插只触发一次
                // A nonzero InsertCount makes mydetector_UkeyPlug compare later device lists with
                // singleUkey instead of loading straight away.
                UC_KeyInfo.InsertCount = 1;
                UC_KeyInfo.PNDeviceID = singleUkey.PNPDeviceID; //辨别是否同一个设备

                //获取驱动的软件 //避免每秒枚举 缓存
                bool driverdllfind = true;
                // The key joins VID, PID and "install", so VID "A" with PID "B" gives "ABinstall".
                string cachekey = singleUkey.VID + singleUkey.PID + "install";
                string dllcache = Convert.ToString(CacheUtil.Get(cachekey));
                // On a cache miss the driver check runs and fills dllcache by ref. Only a found
                // driver is cached, so a missing driver is checked again on each insert.
                if (string.IsNullOrEmpty(dllcache))
                {
                    PRIDEVIODriver ut = new PRIDEVIODriver();
                    driverdllfind = ut.CheckUKeyDriverIsAvailable(singleUkey.VID, singleUkey.PID, ref dllcache);
                    if (driverdllfind) CacheUtil.Set(cachekey, dllcache, 8);//找到存储
                }
                singleUkey.DriverDLL = dllcache;


                // Ware is rebuilt for every inserted key, and DriverIsAvailable records the result
                // of the check above.
                PridevioEUkey.Ware = PRIDEVIOKey.GetUsbEWare(singleUkey);
                //这边只存储是否有存储
                PridevioEUkey.Ware.DriverIsAvailable = driverdllfind;
                PridevioEUkey.OnPlugIn = true;//拔插存储钥匙
                if (driverdllfind)
                {
                    // kum counts passes. The third pass shows the notice and returns before
                    // trying, so at most two slot lookups happen. A null slot repeats the loop,
                    // and an exception logs and returns with no notice.
                    int kum = 0;
                    bool ks = false;
                    do
                    {
                        kum++;
                        if (kum >= 3)
                        {
                            ShowMiniNotice("电子钥匙识别不成功，请尝试重新拔掉再插入");
                            return;
                        }
                        try
                        {
                            PRIDEVIOServices uts = new PRIDEVIOServices();
                            Net.Pkcs11Admin.Pkcs11Slot ukslot = uts.GetSelectedSlotByDllname(PridevioEUkey.Ware.DllName);
                            if (ukslot != null)
                            {
                                // The token serial number becomes KeyId, and the slot is kept in
                                // slotnologin before any PIN login.
                                PridevioEUkey.KeyId = ukslot.ReadTokenInfo().SerialNumber;
                                slotnologin = ukslot;//slot的底层驱动信息
                                ks = true;
                                InsertKeyEvent();
                            }
                        }
                        catch
                        {
                            Pridevio.Entities.Globals.logger.Error("读取不到钥匙，驱动出现了问题");
                            return;
                        }
                    } while (!ks);
                }
                else
                {
                    // With no driver, the download panel is shown. DLDriverEvent sets IsInsertKey
                    // to true, so a later removal still runs PlugKeyEvent.
                    ShowMiniNotice("电子钥匙已经插入，但检测到设备驱动未安装，请先安装电子钥匙驱动");
                    DLDriverEvent();
                }
            }
        }

        private void InsertKeyEvent()
        {
            try
            {
                ShowMiniNotice("电子钥匙已经插入，欢迎使用");
                // Login goes through Tool_ChangeLoginter to Login_Inter (UC_LogInter). Its exit
                // goes back through Exit_Inter to UC_Hkey, so panel1 cycles between these two.
                panel1.Controls.Clear();
                UC_Hkey uh = new UC_Hkey();
                panel1.Controls.Add(uh);
                uh.Delegate_Login += new Delegate_Logined(Tool_ChangeLoginter);
                UC_KeyInfo.IsInsertKey = true;
            }
            catch (Exception ex)
            {
                Pridevio.Entities.Globals.logger.Error(ex);
            }
        }

        #endregion

        #region ==窗体事件==

        //驱动事件
        internal bool DLDriverEvent()
        {
            // Returns true once the driver download panel is shown, and false if building it
            // threw.
            try
            {
                panel1.Controls.Clear();
                UC_DLDriver ud = new UC_DLDriver();
                panel1.Controls.Add(ud);
                UC_KeyInfo.IsInsertKey = true;
                return true;
            }
            catch (Exception ex)
            {
                Pridevio.Entities.Globals.logger.Error("异常打开驱动：" + ex);
                return false;
            }
        }
        #endregion

        #region ==外部入口==
        /// <summary>
        /// 内部login
        /// </summary>
        private void Login_Inter()
        {
            try
            {
                // IsInsertKey is set to true so that unplugging while logged in triggers
                // PlugKeyEvent.
                panel1.Controls.Clear();
                UC_LogInter ut = new UC_LogInter();
                UC_KeyInfo.IsInsertKey = true;
                panel1.Controls.Add(ut);
                ut.Delegate_Exit += new Delegate_ExitInter(Tool_ChangeHavekey);
            }
            catch (Exception ex)
            {
                Pridevio.Entities.Globals.logger.Error(ex);
            }
        }

        /// <summary>
        /// 内部exit
        /// </summary>
        private void Exit_Inter()
        {
            try
            {
                // IsInsertKey is left as set by the earlier insert.
                UC_Hkey uh = new UC_Hkey();
                panel1.Controls.Clear();
                panel1.Controls.Add(uh);
                uh.Delegate_Login += new Delegate_Logined(Tool_ChangeLoginter);
            }
            catch (Exception ex)
            {
                Pridevio.Entities.Globals.logger.Error(ex);
            }
        }
        internal bool NeedDLDriver()
        {
            // Returns the availability result from CheckUKeyDriverIsAvailable for the device
            // reported by GetKeyType, or false on any exception.
            try
            {
                //先获取USB KEY 的驱动
                PnDevice apnDevice = GetKeyType();
                PRIDEVIODriver ut = new PRIDEVIODriver();
                // driverdll is passed by ref, but only the boolean result leaves this method.
                string driverdll = apnDevice.DriverDLL;
                bool bstatus = ut.CheckUKeyDriverIsAvailable(apnDevice.VID, apnDevice.PID, ref driverdll);
                return bstatus;
            }
            catch (Exception ex)
            {
                Pridevio.Entities.Globals.logger.Error(ex);
                return false;
            }

        }

        PRIDEVIOEntities.PnDevice GetKeyType()
        {
            // Device details come from UC_CHKey_Utils.GetKeyDriverInfo.
            UC_CHKey_Utils ucHCKeyUtils = new UC_CHKey_Utils();
            return ucHCKeyUtils.GetKeyDriverInfo();

        }

        #endregion

        #region ==事件处理==
        private void Tool_ChangeLoginter(object sender, EventArgs e)
        {
            Login_Inter();
        }

        private void Tool_ChangeChecking(object sender, EventArgs e)
        {
            try
            {
                // UC_CheckIng receives Tool_ChangeCheckingBack, which restores UC_CheckParent in
                // the check tab.
                check.Controls.Clear();
                UC_CheckIng uci = new UC_CheckIng(Tool_ChangeCheckingBack);
                check.Controls.Add(uci);
                uci.Delegate_chkback += Tool_ChangeCheckingBack;
            }
            catch (Exception ex)
            {
                Pridevio.Entities.Globals.logger.Error(ex);
            }

        }

        private void Tool_ChangeCheckingBack(object sender, EventArgs e)
        {
            try
            {
                check.Controls.Clear();
                UC_CheckParent uc_parent = new UC_CheckParent(Tool_ChangeChecking);
                check.Controls.Add(uc_parent);
            }
            catch (Exception ex)
            {
                Pridevio.Entities.Globals.logger.Error(ex);
            }

        }

        private void Tool_ChangeHavekey(object sender, EventArgs e)
        {
            Exit_Inter();
        }

        //插拔事件 Begin
        public void ListenerMonitorUSB()
        {
            // The detector handlers are attached and monitoring starts only while the static
            // bStartMonitorUSB flag is false.
            if (!bStartMonitorUSB)
            {
                mydetector.UkeyInsertEvent += new USBEvent.UkeyHandler(mydetector_UkeyInsert);
                mydetector.UkeyPlugEvent += new USBEvent.UkeyHandler(mydetector_UkeyPlug);
                mydetector.startmonitor();
            }
        }

        private void mydetector_UkeyInsert()
        {
            // LoadInsert replaces child controls, so it is queued onto the control's UI thread
            // instead of running on the caller's thread.
            this.BeginInvoke(new MethodInvoker(() =>
            {
                LoadInsert(); return;
            }));
        }

        /// <summary>
        /// The device list is read on the calling thread, and only the screen work is queued. With
        /// zero devices and a key marked inserted, it tears down. With two or more, it warns. With
        /// exactly one and InsertCount 0, it loads that key. Otherwise it acts only when the device
        /// differs from singleUkey.
        /// </summary>
        private void mydetector_UkeyPlug()
        {
            try
            {
                List<USPnDevice> listUkUSPnDevice = PRIDEVIOKey.GetUsbDevices();
                if (listUkUSPnDevice == null || listUkUSPnDevice.Count == 0)
                {
                    if (UC_KeyInfo.IsInsertKey)
                        this.BeginInvoke(new MethodInvoker(() =>
                        {
                            PlugKeyEvent(); return;
                        }));
                }
                else
                {
                    if (listUkUSPnDevice.Count > 1)
                    {
                        // Warnings stay up for 5000 ms, through ShowMiniWarn.
                        ShowMiniWarn(string.Format("检测到您的电脑上还插有{0}把电子钥匙，为避免影响您的正常使用，建议您再拔掉其他电子钥匙", listUkUSPnDevice.Count), "检测警告");
                        return;
                    }
                    if (UC_KeyInfo.InsertCount == 0)
                    {
                        this.BeginInvoke(new MethodInvoker(() =>
                        {
                            LoadInsertKey(listUkUSPnDevice); return;
                        }));
                    }
                    else
                    {
                        if (listUkUSPnDevice.Find(f => f.PNPDeviceID == singleUkey.PNPDeviceID) == null)
                        {
                            this.BeginInvoke(new MethodInvoker(() =>
                            {
                                // Passing false skips the removal notice and the certificate
                                // removal, because a different key is taking the old one's place.
                                PlugKeyEvent(false);
                                LoadInsertKey(listUkUSPnDevice); return;
                            }));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Pridevio.Entities.Globals.logger.Error(ex);
            }
        }

        /// <summary>
        /// isEmpty is true when no key remains and false when one key replaces another.
        /// </summary>
        private void PlugKeyEvent(bool isEmpty = true)
        {
            try
            {
                if (isEmpty)
                    ShowMiniNotice("电子钥匙已经拔出");
                // Both panel1 and the check tab go back to their no-key views before the session
                // state is cleared.
                panel1.Controls.Clear();
                UC_Nokey uk = new UC_Nokey();
                UC_KeyInfo.IsInsertKey = false;
                panel1.Controls.Add(uk);
                check.Controls.Clear();
                UC_CheckParent uc_parent = new UC_CheckParent(Tool_ChangeChecking);
                check.Controls.Add(uc_parent);
                // Disposes the static UC_CheckIng.uf_end when one exists.
                if (UC_CheckIng.uf_end != null)
                    UC_CheckIng.uf_end.Dispose();

                // Log out while the key state is still filled, because PridevioEUkey.Clear follows.
                if (PridevioEUkey.OnLoged)
                    PRIDEVIOKey.LogoutKey();
                PridevioEUkey.Clear();
                // singleUkey is set to null, so the next plug event no longer compares against the
                // removed device.
                singleUkey = null;
                UC_KeyInfo.CleanAll();
                //清理解密的内容 
                CacheUtil.Remove("ZalneLioSetCache");
                CacheUtil.Remove("access_token");
                CacheUtil.Remove("PRIDEVIOAuth");//认证自动
                CacheUtil.Remove("License_2019");
                CacheUtil.Remove("GetAuxCtlVer");//违规检查远程 
                // Closes and then disposes the static UC_LogInter.dev when it is set.
                if (UC_LogInter.dev != null)
                {
                    UC_LogInter.dev.Close();
                    UC_LogInter.dev.Dispose();
                }
                // The X509 store certificates are removed only when the key is actually gone.
                if (isEmpty )
                    UTCert.RemoveX509StoreCert();
                //释放内存
                System.GC.Collect();
            }
            catch (Exception ex)
            {
                Pridevio.Entities.Globals.logger.Error(ex);
            }
        }
        #endregion
        private void tabControl1_SelectedIndexChanged(object sender, EventArgs e)
        { 
            // SelectedIndex is read after the pages have been detached, so its meaning depends on
            // which pages remain.
            tabControl1.TabPages[tabControl1.SelectedIndex].Focus();
            int index = tabControl1.SelectedIndex;
            // Without the check tab, 0 is the key tab and 1 is download. With it, 0 is check, 1 is
            // the key tab and 2 is download. Selected images are 3, 4 and 5, and unselected ones
            // are 1, 0 and 2. For example, choosing 2 sets download 5, mykey 0 and check 1.
            if (check.Parent == null)
            {
                if (index == 0)//我的钥匙
                {
                    mykey.ImageIndex = 4;//选中
                    download.ImageIndex = 2;
                }
                else if (index == 1)//下载中心
                {
                    download.ImageIndex = 5;//选中
                    mykey.ImageIndex = 0;

                }
            }
            else
            {
                if (index == 0)//信息检测
                {
                    mykey.ImageIndex = 0;
                    download.ImageIndex = 2;
                    check.ImageIndex = 3;//选中
                }
                else if (index == 1)//我的钥匙
                {
                    download.ImageIndex = 2;
                    mykey.ImageIndex = 4;//选中
                    check.ImageIndex = 1;
                }
                else if (index == 2)//下载中心
                {
                    download.ImageIndex = 5;//选中
                    mykey.ImageIndex = 0;
                    check.ImageIndex = 1;
                }
            }
            // The key tab is matched by name, so the PIN reload runs whatever its index is.
            if (tabControl1.SelectedTab.Name == "mykey")
            {
                LoadDefaultKeyPin();
            }


        }

        #region 小气泡提示
        /// <summary>
        /// 小气泡提示
        /// </summary>
        /// <param name="tipText">显示文字信息</param>
        /// <param name="tipTitle">提示标题</param>
        private void ShowMiniNotice(string tipText, string tipTitle = "", int tipTime = 1000)
        {
            // mini_noti is a static notify icon on the main form. It is made visible before
            // showing the balloon.
            PRIDEVIO_MainForm.mini_noti.Visible = true;
            PRIDEVIO_MainForm.mini_noti.ShowBalloonTip(tipTime, tipTitle, tipText, ToolTipIcon.Info);
        }

        private void ShowMiniWarn(string tipText, string tipTitle = "警告")
        {
            // Warnings reuse the notice balloon with a 5000 ms timeout and the title "警告" by
            // default.
            ShowMiniNotice(tipText, tipTitle, 5000);
        }
        #endregion
    }
}
