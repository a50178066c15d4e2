/*
 * Hosts a borderless, topmost dialog that offers two signing tabs: a QR_Sign panel and a USB key
 * panel. Each constructor stores the documents for one input mode and builds the QR_Sign panel
 * from them, while iiKey subscribes to a USB detector whose insert and removal events swap the key
 * panel. The intkx flag records which tab is active and gates every USB-driven panel swap. The
 * static kcou.KeyNum holds the last seen device count, so LoadInsert and mydetector_UkeyPlug can
 * tell whether anything changed. Load opens the QR_Sign tab, and closing unsubscribes the detector
 * and resets the count.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Windows.Forms;
using Net.Pkcs11Admin;
using Pridevio.Entities;
using Pridevio.Utils;
using ZalneLio.Utils;
using ZalneLio.Utils.Entitys;
using Timer = System.Windows.Forms.Timer;
using UTCServices = Pridevio.Utils.PRIDEVIOServices;
using UTConvert = Pridevio.Utils.UTConvert;

#endregion

#region

// ReSharper disable ArrangeThisQualifier
// ReSharper disable ArrangeTypeMemberModifiers
// ReSharper disable CheckNamespace
// ReSharper disable ConvertPropertyToExpressionBody
// ReSharper disable InconsistentNaming
// ReSharper disable TooWideLocalVariableScope
// ReSharper disable UnusedMember.Local
// ReSharper disable UnusedVariable

#endregion

namespace ZalneLio.FormList
{
    public partial class WS_Login : Form
    {
        #region  变量定义

        internal static string AllResult = string.Empty; //签署结果

        //取UKey证书
        internal static byte[] MainCert;

        //key的变化个数
        internal static KeyCountAs kcou = new KeyCountAs();

        //当前ukey的信息
        internal static UC_KeyInfo_Entify UC_KeyInfo = new UC_KeyInfo_Entify();

        /// <summary>
        /// Slot from which LoadInsert last read the certificate and serial number, kept after the
        /// read for use elsewhere.
        /// </summary>
        internal static Pkcs11Slot slotnologin = null;

        //托盘
        internal static NotifyIcon mini_noti = new NotifyIcon();

        #endregion

        #region 外部传值  非ukey

        /// <summary>
        /// Documents for the Key_Sign(pdfbytes, encStrbase64, endex) path, set only by the
        /// four-argument constructor.
        /// </summary>
        private List<string> pdfbytes; 
        private int pagenumber;
        private float xpos;
        private float ypos;
        private string strr;
        private string strl;
        private string encStrbase64;
        private string endex;
        private Key_Sign ks;
        private QR_Sign qs;

        private int pagenorsheet;
        private int offx;
        private int offy;
        private List<string> officesList = new List<string>();

        private string kwords;
        private float deX;
        private float deY;
        private int counts;
        /// <summary>
        /// True while the QR_Sign tab is shown. InsertKeyEvent, DLDriverEvent, PlugKeyEvent and
        /// mydetector_UkeyInsert do nothing while it is set, so USB events never replace the
        /// QR_Sign panel.
        /// </summary>
        private bool intkx;

        #endregion

        public WS_Login(List<SortedList<string, string>> files, string model)
        {
            // InitializeComponent must run first, because mini_noti_local is created there and
            // copied into the static mini_noti two lines later. The same order is used in every
            // constructor.
            InitializeComponent();
            iiKey();
            // The static tray icon is pointed at this form's icon, so the most recently
            // constructed form's icon is the one shared.
            mini_noti = mini_noti_local;
            CheckForIllegalCrossThreadCalls = false;
            allfiles = files;
            // Only this constructor sets allfiles, which makes InsertKeyEvent choose the
            // Key_Sign(allfiles) overload.
            qs = new QR_Sign(this, files, model);
        }

        public WS_Login(List<string> offices, string model, int pageNo, int x, int y)
        {
            InitializeComponent();
            iiKey();
            mini_noti = mini_noti_local;
            CheckForIllegalCrossThreadCalls = false;
            officesList = offices;
            pagenorsheet = pageNo;
            offx = x;
            offy = y;
            qs = new QR_Sign(this, officesList, model, pagenorsheet, offx, offy);
        }

        /// <summary>
        /// Leaves qs unset, so the QR_Sign tab that DefaultPag opens on Load has no panel built by
        /// this class.
        /// </summary>
        public WS_Login()
        {
            InitializeComponent();
            iiKey();
            mini_noti = mini_noti_local;
            CheckForIllegalCrossThreadCalls = false;
        }

        public WS_Login(List<string> pdfstreams, string model, string endname, string certbase64)
        {
            InitializeComponent();
            iiKey();
            mini_noti = mini_noti_local;
            CheckForIllegalCrossThreadCalls = false;
            pdfbytes = pdfstreams;
            encStrbase64 = certbase64;
            endex = endname;
            qs = new QR_Sign(this, pdfstreams, model, endname, certbase64);
        }

        private void PopTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Switching TopMost off and back on re-asserts the window's place above other
                // topmost windows; BringToFront then raises it within its z-order.
                this.TopMost = false;
                this.TopMost = true;
                this.BringToFront();
            }
            catch (Exception)
            {
            }
        }

        public USBEvent mydetector = new USBEvent();

        /// <summary>
        /// Keeps the detector subscribed in iiKey. DefaultPag nulls mydetector, so FormClosing
        /// unsubscribes through this field instead.
        /// </summary>
        private USBEvent attachedDetector;

        private void tkx_button_Click(object sender, EventArgs e)
        {
            DefaultPag();
        }

        /// <summary>
        /// Switches to the QR_Sign tab: it greys out the key button, shows qs, and resets the
        /// device count to 0. Because of that reset, the next LoadInsert treats any plugged key as
        /// a change. Example: with one key plugged, 1 != 0 leads to the key-reading path.
        /// </summary>
        private void DefaultPag()
        {
            this.intkx = true;
            keysig_button.BackColor = Color.Gray;
            keysig_button.ForeColor = Color.White;
            tkx_button.BackColor = Color.White;
            tkx_button.ForeColor = Color.FromArgb(0, 149, 252);
            work_tableLayoutPanel.Controls.Clear();
            work_tableLayoutPanel.Controls.Add(qs);
            kcou.KeyNum = 0;
            if (mydetector != null)
            {
                // Only the reference is dropped; the handlers stay attached through
                // attachedDetector until the form closes.
                mydetector = null;
            }
        }

        private void keysig_button_Click(object sender, EventArgs e)
        {
            // Clearing before LoadInsert means that, when the count has changed to zero, the panel
            // stays empty, because neither branch then adds a control.
            work_tableLayoutPanel.Controls.Clear();
            this.intkx = false;
            tkx_button.BackColor = Color.Gray;
            tkx_button.ForeColor = Color.White;
            keysig_button.BackColor = Color.White;
            keysig_button.ForeColor = Color.FromArgb(0, 149, 252);
            LoadInsert();
        }

        private void ChangeTabc()
        {
        }

        private void close_Click(object sender, EventArgs e)
        {
            // Dispose runs right after Close, so the form cannot be shown again afterwards.
            this.Close();
            this.Dispose();
        }

        private void WS_Login_Load(object sender, EventArgs e)
        {
            DefaultPag();
        }

        private void WS_Login_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Resetting the shared count lets a later instance see any plugged key as new.
            kcou.KeyNum = 0;
            if (attachedDetector != null)
            {
                attachedDetector.UkeyInsertEvent -= mydetector_UkeyInsert;
                attachedDetector.UkeyPlugEvent -= mydetector_UkeyPlug;
                attachedDetector = null;
            }
        }

        #region 设备管理器

        /// <summary>
        /// 加载设备管理器
        /// 关键判记
        /// </summary>
        private void LoadInsert()
        {
            try
            {
                // Reads the USB device list and compares its size with kcou.KeyNum. On a change
                // with at least one device, it reads the first device's certificate, serial number
                // and driver data into UtcEUkey, then shows either the key panel or the no-driver
                // panel. An unchanged count, including zero with zero, shows the no-key panel
                // instead.
                UTCServices utc = new UTCServices();
                UTCDriver _utkdriver = new UTCDriver();
                List<PnDevice> devicesAll = _utkdriver.GetUsbDevices();
                int cout = devicesAll == null ? 0 : devicesAll.Count;
                if (cout != kcou.KeyNum)
                {
                    kcou.KeyNum = cout;
                    if (devicesAll != null && cout != 0)
                    {
                        PnDevice device = devicesAll[0];
                        // DriverDLL is passed by ref, so the call can write the driver library
                        // name into the device before it is copied into Ware below.
                        bool driverIsAvailable = _utkdriver.CheckUKeyDriverIsAvailable(device.VID, device.PID, ref device.DriverDLL);
                        //驱动是否安装

                        //取厂商证书
                        X509Certificate2 m_Cert = null;
                        try
                        {
                            Pkcs11Slot slot = utc.GetSelectedSlot();
                            List<Pkcs11CertificateInfo> certs = slot.ReadCertificates();
                            // Only the first certificate on the token is used. With none, Cert
                            // gets an empty DN and zero times.
                            if (certs.Count > 0)
                            {
                                m_Cert = new X509Certificate2(certs[0].CkaValue);
                                UtcEUkey.Cert = new UtcECert
                                {
                                    CertDN = m_Cert.SubjectName.Name,
                                    ExpireUnixTime = UTConvert.ToUnixTime(m_Cert.NotBefore),
                                    StartUnixTime = UTConvert.ToUnixTime(m_Cert.NotAfter),


                                };
                            }
                            else
                            {
                                UtcEUkey.Cert = new UtcECert
                                {
                                    CertDN = "",
                                    ExpireUnixTime = 0,
                                    StartUnixTime = 0
                                };
                            }
                            string keyID = slot.ReadTokenInfo().SerialNumber;
                            UtcEUkey.KeyId = keyID;
                            StaticKey.S_KeyID = keyID;
                            slotnologin = slot;
                            UtcEUkey.Ware = new UtcEWare
                            {
                                VID = device.VID,
                                PID = device.PID,
                                LibraryName = device.DriverDLL,
                                DriverIsAvailable = driverIsAvailable,
                                CspName = PRIDEVIOFn.ReadUtcekaciIniValue("VID_" + device.VID, "CSP_" + device.PID),
                                InitTime = UTConvert.ToUnixTime(DateTime.Now),
                                DriverUrl = PRIDEVIOFn.ReadUtcekaciIniValue("VID_" + device.VID, "DriverUrl_" + device.PID)
                            };
                        }
                        catch (Exception ex)
                        {
                            // A failure while reading the slot is only logged. The driver check
                            // below still decides which panel appears, using driverIsAvailable
                            // computed before the try.
                            Globals.logger.Error("Utc.Entities.UtcEUkey.Ware对象组装：" + ex);
                        }
                        if (driverIsAvailable)
                        {
                            InsertKeyEvent();
                        }
                        else
                        {
                            DLDriverEvent();
                        }
                    }
                }
                else
                {
                    PlugKeyEvent();
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error("加载设备管理器失败：" + ex);
            }
        }

        private void InsertKeyEvent()
        {
            if (!intkx)
            {
                try
                {
                    // A null or empty allfiles means the form was built from PDF streams, so
                    // Key_Sign gets those together with the Base64 certificate and end name.
                    if (allfiles == null || allfiles.Count <= 0)
                    {
                        ks = new Key_Sign(pdfbytes, encStrbase64, endex);
                    }
                    else
                    {
                        ks = new Key_Sign(allfiles);
                    }
                    work_tableLayoutPanel.Controls.Clear();
                    work_tableLayoutPanel.Controls.Add(ks);
                    this.counts++;
                }
                catch (Exception e)
                {
                    Globals.logger.Error(e);
                }
            }
        }

        private void DLDriverEvent()
        {
            if (!intkx)
            {
                try
                {
                    work_tableLayoutPanel.Controls.Clear();
                    // The true argument selects the NKey_Sign variant shown when the key's driver
                    // is not available; PlugKeyEvent uses the default variant.
                    NKey_Sign nks = new NKey_Sign(true);
                    work_tableLayoutPanel.Controls.Add(nks);
                }
                catch (Exception e)
                {
                    Globals.logger.Error(e);
                }
            }
        }

        #region 原来的

        /// <summary>
        /// Must run before DefaultPag nulls mydetector, which the constructors ensure because Load
        /// fires only afterwards. mydetector is a field initializer, so it already exists here.
        /// </summary>
        public void iiKey()
        {
            mydetector.UkeyInsertEvent += mydetector_UkeyInsert;
            mydetector.UkeyPlugEvent += mydetector_UkeyPlug;
            mydetector.startmonitor();
            attachedDetector = mydetector;
        }

        private void mydetector_UkeyInsert()
        {
            // Detector events may arrive on another thread, so the handler re-runs itself on the
            // UI thread before touching controls.
            if (this.InvokeRequired)
            {
                Invoke(new MethodInvoker(() => mydetector_UkeyInsert()));
                return;
            }
            if (!intkx)
            {
                LoadInsert();
            }
        }

        private void mydetector_UkeyPlug()
        {
            UTCDriver _utkdriver = new UTCDriver();
            int cout = 0;
            // The device list is queried only while keyDealCount is 0; otherwise cout stays 0.
            // Example: KeyNum 1, key removed: the count is 0, so keyDealCount becomes 1, and 0 !=
            // 1 marshals to the UI thread. On re-entry the count stays 0, so the no-key panel is
            // shown and KeyNum drops to 0.
            if (UC_Key_Event.keyDealCount == 0)
            {
                cout = _utkdriver.GetUsbDevices()?.Count ?? 0;
                if (cout == 0)
                {
                    UC_Key_Event.keyDealCount++;
                }
            }
            if (cout != kcou.KeyNum)
            {
                if (this.InvokeRequired)
                {
                    // The re-invoked call repeats the count check on the UI thread, where
                    // keyDealCount may already have been incremented.
                    this.Invoke(new MethodInvoker(() => mydetector_UkeyPlug()));
                    return;
                }
                PlugKeyEvent();
                kcou.KeyNum--;
            }
        }

        /// <summary>
        /// Shows the no-key panel and marks no key inserted. The finally block clears CacheUtil
        /// even though both paths return inside the try. When intkx is set, nothing runs, including
        /// the cache clear.
        /// </summary>
        private void PlugKeyEvent()
        {
            if (!intkx)
            {
                try
                {
                    work_tableLayoutPanel.Controls.Clear();
                    NKey_Sign nks = new NKey_Sign();
                    UC_KeyInfo.IsInsertKey = false;
                    work_tableLayoutPanel.Controls.Add(nks);
                    return;
                }
                catch (Exception e)
                {
                    Globals.logger.Error(e);
                    return;
                }
                finally
                {
                    try
                    {
                        CacheUtil.RemoveAll();
                    }
                    catch
                    {
                    }
                }

            }
        }

        #endregion

        #endregion

        private void bdevice_label_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // The click point is negated inside the label. The label sits at the client origin
                // of a borderless form, so adding this offset to the screen position gives the
                // form's top-left. Example: a click at (40,10) with the cursor at (500,300) gives
                // (460,290).
                this.mouseOff = new Point(-e.X, -e.Y); //得到变量的值
                this.leftFlag = true; //点击左键按下时标注为true;
            }
        }

        private void bdevice_label_MouseMove(object sender, MouseEventArgs e)
        {
            if (leftFlag)
            {
                Point mouseSet = Control.MousePosition;
                mouseSet.Offset(this.mouseOff.X, this.mouseOff.Y);

                this.Location = mouseSet;
            }
        }

        private void bdevice_label_MouseUp(object sender, MouseEventArgs e)
        {
            if (leftFlag)
            {
                leftFlag = false;
                // Redraws the form once the drag ends.
                Refresh();
            }
        }

        #region 控件
        private List<SortedList<string, string>> allfiles;
        private Point mouseOff;
        private bool leftFlag;

        #endregion

    }
}
