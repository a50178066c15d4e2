using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using UkeyDetector;
using Ecp.Core.Base;
using TalreRex.Properties;
using Pridevio.Entities;

namespace ukeydetector
{
    /// <summary>
    /// Borderless window without a control box, built in InitializeComponent with three tab pages.
    /// The first page holds the key tiles and the key view, the second the self-check, the third
    /// the tools.
    /// </summary>
    public class CheckUkeyForm : Form
    {
        /// <summary>
        /// Set true by the constructor when the compname subkey under HKLM, or its lastruntime
        /// value, does not exist yet, which is the case on the first run on a machine.
        /// </summary>
        public bool showmainformonstart;
        /// <summary>
        /// Both flags default to false and are only read in this class. The constructor detaches
        /// tabPage2 or tabPage3 when its flag is false, and tabControl1_DrawItem skips fetching and
        /// painting those tab rectangles, so with the defaults only the first tab is shown.
        /// </summary>
        private bool showtabpage2;
        private bool showtabpage3;
        /// <summary>
        /// Subkey name under SOFTWARE used for this program's settings. In HKLM it holds
        /// lastruntime, read by the constructor and rewritten by TableLayoutPanel3change; in HKCU
        /// it holds InstallPath, read by StartDaemon.
        /// </summary>
        internal static string compname = "优泰科技发展有限公司";
        /// <summary>
        /// Raw lastruntime registry value as read in the constructor, still typed as object.
        /// TableLayoutPanel3change converts it with Convert.ToDateTime, which parses with the
        /// current culture and so matches the DateTime.Now.ToString() text this code writes under
        /// the same culture.
        /// </summary>
        private Object lasttime;
        /// <summary>
        /// True while a self-check run is in progress. recheckbutton picks the checking or finished
        /// texts from it, and Rechk_Click either cancels (when true) or clears the result panels
        /// (when false).
        /// </summary>
        private bool onchecking;
        /// <summary>
        /// Managed id of the thread that ran the constructor. choosefirstkeyonstart compares
        /// against it to decide whether it may call Show directly or must queue the call with
        /// BeginInvoke when reached from a detector event.
        /// </summary>
        private static int mainThreadId;

        /// <summary>
        /// Guards checkonstart so the three detector events are subscribed and startmonitor is
        /// called once per form. A second subscription would run the rebuild handler several times
        /// per plug event.
        /// </summary>
        private bool eventregisted;

        /// <summary>
        /// Native entry points with the same signature in a 32-bit and a 64-bit library. Strings
        /// are marshalled as ANSI, and the cdecl convention leaves stack cleanup to the caller.
        /// Only the library whose bitness matches the process can be loaded.
        /// </summary>
        [DllImport("UTCJSinW.dll", EntryPoint = "DoVirtualSeal", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DoVirtualSeal(string file, string data);

        [DllImport("UTCJSinW64.dll", EntryPoint = "DoVirtualSeal", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern int DoVirtualSeal64(string file, string data);

        /// <summary>
        /// Number of keys seen at the last refresh. checkonstart sets it when keys exist, and
        /// mydetector_UkeyChangedEvent updates it after every rebuild.
        /// </summary>
        private int lastkeycnt;
        /// <summary>
        /// Created once and reused. The change handler hides it when the selection is lost, and
        /// ondrawrightpanel shows it modally when the PIN retry count reaches zero.
        /// </summary>
        public UnlockKeyForm newunlockform = new UnlockKeyForm();
        /// <summary>
        /// Single source of key data for this form: checkstatus, returnkeyinfo,
        /// returnkeyinfo_tokeninfo, PinCnt, lefttimeforcert and the plug events all come from this
        /// instance.
        /// </summary>
        public UkeyDetector.UkeyDetector mydetector = new UkeyDetector.UkeyDetector();

        /// <summary>
        /// Copy of the returnkeyinfo entry the right side shows; a default value (Value null) means
        /// nothing is selected. Selection is recovered after a plug event by comparing Key and
        /// Value[0] through Value[7] as strings, not by identity, so every entry needs at least
        /// eight elements.
        /// </summary>
        private KeyValuePair<bool, string[]> selectedkey;

        /// <summary>
        /// Result of the startup checkstatus call. Only its Count is used here; the tiles are drawn
        /// from mydetector.returnkeyinfo.
        /// </summary>
        private List<KeyValuePair<bool, string[]>> keys = new List<KeyValuePair<bool, string[]>>();

        public bool ifminimized = true;

        public CertExpireForm mycertexpform;
        private Password NewPwdFrm;

        /// <summary>
        /// Key tiles in the order they were added to flowLayoutPanel1. It is used to reset every
        /// tile's highlight before another is coloured, and it is cleared together with the panel
        /// when keys change.
        /// </summary>
        private List<PictureBox> leftpic = new List<PictureBox>();
        /// <summary>
        /// noproblemcnt is the number of passed checks and divides the row width when
        /// AddPicControlForSysChk spaces passed tiles. problemcnt is the number of failed checks
        /// shown in the self-check status texts.
        /// </summary>
        private int noproblemcnt;
        private int problemcnt;
        /// <summary>
        /// Index into returnkeyinfo and returnkeyinfo_tokeninfo of the key on the right side, or -1
        /// when none. It is set from the tile position on a click, by matching selectedkey after a
        /// plug event, or to 0 by choosefirstkeyonstart.
        /// </summary>
        public int indexkey = -1;
        /// <summary>
        /// Number of self-check items. progressbarcnt divides 100 by it, and recheckbutton prints
        /// it in the summary.
        /// </summary>
        private static int totalpiccnt = 6;
        private static object objlock = new object();
        /// <summary>
        /// The Unix epoch as a DateTime. AddPicControlForPlatForm adds the second counts from
        /// AuthInfo to it, so a value of 86400 becomes the day after the epoch.
        /// </summary>
        private DateTime utcstarttime = new DateTime(1970, 1, 1);

        #region For Driver Download

        /// <summary>
        /// One WebClient shared by all driver downloads. Its DownloadFileAsync raises the progress
        /// and completion events that wc_DownloadProgressChanged and wc_DownloadFileCompleted
        /// handle.
        /// </summary>
        private WebClient wc = new WebClient();

        /// <summary>
        /// Progress bar that overlays its own Text. After the base control handles any window
        /// message, WndProc draws Text in black near the centre, so the percentage set during a
        /// download reappears after every repaint.
        /// </summary>
        private class MyProgressBar : ProgressBar
        {
            /// <summary>
            /// Declared as a separate property that hides Control.Text. Assigning it changes only
            /// what WndProc paints, not the native window text.
            /// </summary>
            public string Text { get; set; }

            protected override void WndProc(ref Message m)
            {
                base.WndProc(ref m);
                var font = new Font("黑体", 10.5F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
                // Drawn about 10 pixels left of and above the centre, so short strings such as
                // "45%" sit roughly in the middle. The font and Graphics are created anew on every
                // message.
                this.CreateGraphics().DrawString(Text, font, Brushes.Black, new PointF(Width / 2 - 10, Height / 2 - 10));
            }
        }

        /// <summary>
        /// Single bar instance. chkbtn_Click_Install moves it into the install prompt, sizes it
        /// from the install button and stores the final download path in its Tag for the completion
        /// handler.
        /// </summary>
        private MyProgressBar progressBardld = new MyProgressBar();
        /// <summary>
        /// Starts signalled, so the first progress callback proceeds. Each callback waits on it and
        /// sets it again at the end, so two callbacks never update the bar at the same moment.
        /// </summary>
        private AutoResetEvent autoResetEvent = new AutoResetEvent(true);

        #endregion For Driver Download

        /// <summary>
        /// Share of the progress bar per check item, in integer percent: 100 / 6 = 16, so six
        /// completed steps reach 96 rather than 100.
        /// </summary>
        private int progressbarcnt = 100 / totalpiccnt;
        /// <summary>
        /// Timer consulted by Rechk_Click when a running check is cancelled.
        /// </summary>
        private Stopwatch sw = new Stopwatch();

        /// <summary>
        /// Builds the window and its first state in a fixed order. The thread id and logging flag
        /// come first, then the controls, then the registry timestamp that decides the self-check
        /// layout, then the key tiles and the first selection. Any exception is logged and the form
        /// keeps whatever state it had reached.
        /// </summary>
        public CheckUkeyForm(object e)
        {
            try
            {
                // Recorded before anything else, so later checks can tell whether they run on the
                // constructing thread.
                mainThreadId = Thread.CurrentThread.ManagedThreadId;
                // Logging is switched off here. The log file below is therefore not opened, and
                // AddControlIntoCertPic writes nothing, unless this flag is changed.
                mydetector.ifwritelog = false;
                this.onchecking = false;
                InitializeComponent();
                // The trial check returns a string; only the exact text "true" puts the
                // trial-version background image on the right-hand table.
                if (TalreRex.UTCStringOperator.CheckTrialVer().Equals("true"))
                {
                    this.tableLayoutPanel2.BackgroundImage = TalreRex.Properties.Resources.试用版;
                }
                if (this.mydetector.ifwritelog)
                {
                    this.mydetector.fs = new FileStream(@".\UkeyDetector.log", FileMode.Append, FileAccess.Write);
                }
                newunlockform.StartPosition = FormStartPosition.CenterParent;
                // Clearing a page's Parent removes it from the tab control, so its tab is neither
                // shown nor drawn.
                if (showtabpage2 == false)
                    this.tabPage2.Parent = null;
                if (showtabpage3 == false)
                    this.tabPage3.Parent = null;

                // Starts the right-hand table in the collapsed single-cell layout used while no
                // key is logged in.
                settablepayoutpanel100percent();
                // Turns off the WinForms cross-thread check, so detector callbacks arriving on
                // other threads can touch controls directly without an exception. Some methods
                // here write to controls without marshalling, while others still use Invoke.
                CheckForIllegalCrossThreadCalls = false;
                RegistryKey hklm = Registry.LocalMachine;
                // Opened writable, so under HKLM this needs write access to the machine hive;
                // otherwise OpenSubKey throws and the constructor jumps to its catch. A missing
                // subkey marks the first run: the subkey is created and the form is flagged to
                // show at start.
                RegistryKey softwarekey_hklm = hklm.OpenSubKey(@"SOFTWARE\" + compname, true);
                if (softwarekey_hklm == null)
                {
                    this.showmainformonstart = true;
                    softwarekey_hklm = hklm.CreateSubKey(@"SOFTWARE\" + compname);
                }
                else
                {
                    // An existing timestamp switches the self-check tab to the summary card
                    // showing the time since that run. A missing timestamp is written now, and the
                    // check tab keeps its full layout with a blank green button added to label7.
                    this.lasttime = softwarekey_hklm.GetValue("lastruntime");
                    if (this.lasttime != null)
                    {
                        TableLayoutPanel3change(false);
                    }
                    else
                    {
                        this.showmainformonstart = true;
                        softwarekey_hklm.SetValue("lastruntime", DateTime.Now.ToString(), RegistryValueKind.String);

                        var label7_rechk = new Button();
                        label7_rechk.Margin = new Padding(0);
                        label7_rechk.FlatStyle = FlatStyle.Flat;
                        label7_rechk.FlatAppearance.BorderSize = 0;
                        label7_rechk.Text = string.Empty;
                        label7_rechk.ForeColor = Color.White;
                        label7_rechk.Font = new Font("黑体", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
                        label7_rechk.BackColor = Color.FromArgb(0, 200, 83);
                        label7_rechk.AutoSize = true;
                        label7_rechk.Cursor = Cursors.Hand;
                        label7_rechk.Click += new System.EventHandler(this.Rechk_Click);
                        // Docked to the right inside label7, so the status text and the button
                        // share one row; recheckbutton later addresses this button as
                        // label7.Controls[0].
                        label7_rechk.Dock = DockStyle.Right;
                        this.label7.Controls.Add(label7_rechk);
                    }
                }

                // Draws the tiles and subscribes to plug events. The first key is selected only
                // when the detector reported at least one, because choosefirstkeyonstart reads
                // returnkeyinfo[0] without checking.
                checkonstart();
                if (mydetector.returnkeyinfo.Count > 0)
                {
                    choosefirstkeyonstart();
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
        }

        /// <summary>
        /// Full redraw at startup. It empties every panel, asks the detector for the current keys,
        /// then draws one tile per returnkeyinfo entry or, with no keys, the empty-state picture in
        /// the right panel. The event subscription at the end runs only on the first call.
        /// </summary>
        private void checkonstart()
        {
            try
            {
                ClearAllFlowPanels();
                // The count test uses the returned list while the tiles are drawn from
                // mydetector.returnkeyinfo, so both are expected to describe the same keys.
                keys = this.mydetector.checkstatus();
                List<string> keyid_exists = new List<string>();

                if (keys.Count > 0)
                {
                    this.lastkeycnt = keys.Count;
                    foreach (KeyValuePair<bool, string[]> item in this.mydetector.returnkeyinfo)
                    {
                        if (!keyid_exists.Contains(item.Value[3]) && item.Key)
                        {
                            keyid_exists.Add(item.Value[3]);//id ont include no driver
                        }
                        // IndexOf uses KeyValuePair equality, which compares the flag and the
                        // array reference, so for distinct arrays it returns the loop position.
                        // That index becomes the tile's Name and its returnkeyinfo index.
                        int index = this.mydetector.returnkeyinfo.IndexOf(item);
                        AddPicControlForKey(item, index);
                    }
                }
                else
                {
                    // Empty state: autoscroll is switched off and one auto-sized picture is placed
                    // in flowLayoutPanel2, marshalled with Invoke when this runs off the UI
                    // thread.
                    flowLayoutPanel2.AutoScroll = false;
                    var picContainer = new PictureBox();
                    picContainer.Image = TalreRex.Properties.Resources.组_881;
                    picContainer.BorderStyle = BorderStyle.None;
                    picContainer.SizeMode = PictureBoxSizeMode.AutoSize;
                    picContainer.Dock = DockStyle.None;
                    if (this.flowLayoutPanel2.InvokeRequired)
                    {
                        this.flowLayoutPanel2.Invoke(new EventHandler(delegate
                        {
                            this.flowLayoutPanel2.Controls.Add(picContainer);
                        }));
                    }
                    else
                    {
                        this.flowLayoutPanel2.Controls.Add(picContainer);
                    }
                }
                // All three detector events go to one handler. It rebuilds everything from
                // returnkeyinfo, so it does not need to know which kind of change happened.
                if (!eventregisted)
                {
                    this.mydetector.UkeyInsertEvent += new UkeyDetector.UkeyDetector.UkeyHandler(this.mydetector_UkeyChangedEvent);
                    this.mydetector.UkeyPlugEvent += new UkeyDetector.UkeyDetector.UkeyHandler(this.mydetector_UkeyChangedEvent);
                    this.mydetector.UkeyChangedEvent += new UkeyDetector.UkeyDetector.UkeyHandler(this.mydetector_UkeyChangedEvent);

                    this.mydetector.startmonitor();
                    eventregisted = true;
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
        }

        /// <summary>
        /// Runs on every insert, removal or change the detector reports. It rebuilds the key tiles
        /// and looks for the previously selected key in the new list. If that key is gone, it drops
        /// the right-side content and closes its dialogs. It auto-selects when exactly one key
        /// remains.
        /// </summary>
        private void mydetector_UkeyChangedEvent()
        {
            try
            {
                // Cleared directly even when called from a detector thread, which the
                // constructor's disabled cross-thread check permits.
                this.flowLayoutPanel1.Controls.Clear();

                // Tile creation is queued to the UI thread with BeginInvoke, so the tiles appear
                // after this handler returns. indexkey is therefore set here synchronously, and
                // set again by AddPicControlForKey when a queued call matches selectedkey.
                dlgCrossThreadForKey dlgaddpics = new dlgCrossThreadForKey(this.AddPicControlForKey);

                // Reset before matching, so a key that disappeared leaves indexkey at -1.
                indexkey = -1;
                leftpic.Clear();
                foreach (KeyValuePair<bool, string[]> item in this.mydetector.returnkeyinfo)
                {
                    int index = this.mydetector.returnkeyinfo.IndexOf(item);
                    this.BeginInvoke(dlgaddpics, new object[] { item, index });
                    // Matches by content: the flag plus the eight string fields Value[0] to
                    // Value[7]. A freshly enumerated array for the same key therefore still
                    // matches the old selection.
                    if (selectedkey.Value != null && selectedkey.Key == item.Key && selectedkey.Value[0] == item.Value[0] && selectedkey.Value[1] == item.Value[1] && selectedkey.Value[2] == item.Value[2]
                    && selectedkey.Value[3] == item.Value[3] && selectedkey.Value[4] == item.Value[4] && selectedkey.Value[5] == item.Value[5] && selectedkey.Value[6] == item.Value[6]
                    && selectedkey.Value[7] == item.Value[7])
                    {
                        indexkey = index;
                    }
                }
                // The selected key is gone, or nothing was selected. The handler forgets the
                // selection and shows a blank right side if other keys remain, or the no-key
                // picture if none do. It also closes the password, unlock and expiry windows that
                // belonged to the old key.
                if (indexkey < 0)
                {
                    selectedkey = new KeyValuePair<bool, string[]>();
                    //change selection like win key plug
                    if (mydetector.returnkeyinfo.Count > 0)
                    {
                        ClearRightPanels(false);
                    }
                    else
                    {
                        ClearRightPanels(true);
                    }
                    if (NewPwdFrm != null && !NewPwdFrm.IsDisposed)
                        NewPwdFrm.Close();
                    if (newunlockform != null && !newunlockform.IsDisposed)
                        newunlockform.Hide();
                    if (mycertexpform != null && !mycertexpform.IsDisposed)
                    { mycertexpform.Close(); mycertexpform.Dispose(); mycertexpform = null; }
                }
                // With exactly one key left the choice is unambiguous, so that key is selected
                // automatically; with two or more the user must click. For example, plugging in a
                // second key while the first is selected keeps indexkey at 0 and does not redraw
                // the right side.
                if (this.mydetector.returnkeyinfo.Count == 1)
                {
                    this.choosefirstkeyonstart();
                }
                this.lastkeycnt = this.mydetector.returnkeyinfo.Count;
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
        }

        /// <summary>
        /// Selects returnkeyinfo[0]. It highlights that key's tile, draws the install prompt, the
        /// password prompt or the logged-in view, then warns about certificate expiry. Callers must
        /// ensure the list is non-empty; otherwise indexing [0] throws and the catch logs it.
        /// </summary>
        private void choosefirstkeyonstart()
        {
            try
            {
                indexkey = -1;
                // Only the tile at position 0 is coloured; the other tiles keep the colour they
                // were created with.
                foreach (PictureBox pic in leftpic)
                {
                    if (leftpic.IndexOf(pic) == 0)
                    {
                        pic.BackColor = Color.FromArgb(0, 200, 83);
                    }
                }
                selectedkey = mydetector.returnkeyinfo[0];
                indexkey = 0;
                this.ClearRightPanels(false);
                // Same three-way branch as pic_Click. A missing driver gives the install prompt,
                // and a driver without a stored password (Value[7] null) gives the password
                // prompt. A stored password goes straight to ondrawrightpanel.
                if (!this.mydetector.returnkeyinfo[0].Key)
                {
                    AddPicControlForKeyDrv(this.mydetector.returnkeyinfo[0], 0);
                }
                else
                {
                    if (this.mydetector.returnkeyinfo[0].Value[7] == null)
                    {
                        AddPicControlForKeyDrv(this.mydetector.returnkeyinfo[0], 0);
                    }
                    else
                    {
                        ondrawrightpanel();
                    }
                }

                // MinValue is the no-answer default. When the driver is missing the expiry query
                // is skipped, and neither warning branch below can match.
                TimeSpan limitfordays = TimeSpan.MinValue;
                if (mydetector.returnkeyinfo[0].Key)
                {
                    limitfordays = mydetector.lefttimeforcert(mydetector.returnkeyinfo[0].Value[3]);
                }

                // A result of exactly Zero from lefttimeforcert counts as about to expire and
                // opens the expiry window with a zero span. A span above 0 and up to 90 days opens
                // it with the remaining time. Example: 45 days opens it with 45 days, while 120
                // days or any negative span shows nothing.
                if (limitfordays == TimeSpan.Zero)//about to expire
                {
                    mycertexpform = new CertExpireForm(TimeSpan.Zero);
                    // The new window's ifminized flag is checked, then cleared before Show. On a
                    // thread other than the constructing one, Show is queued with BeginInvoke, so
                    // the window is created on the UI thread.
                    if (mycertexpform.ifminized)
                    {
                        if (Thread.CurrentThread.ManagedThreadId == mainThreadId)
                        {
                            mycertexpform.ifminized = false;
                            mycertexpform.Show();
                        }
                        else
                        {
                            this.BeginInvoke(new EventHandler(delegate
                            {
                                mycertexpform.ifminized = false;
                                mycertexpform.Show();
                            }));
                        }
                    }
                }
                else if (limitfordays.TotalDays <= 90 && limitfordays.TotalDays > 0)
                {
                    mycertexpform = new CertExpireForm(limitfordays);
                    if (mycertexpform.ifminized)
                    {
                        if (Thread.CurrentThread.ManagedThreadId == mainThreadId)
                        {
                            mycertexpform.ifminized = false;
                            mycertexpform.Show();
                        }
                        else
                        {
                            this.BeginInvoke(new EventHandler(delegate
                            {
                                mycertexpform.ifminized = false;
                                mycertexpform.Show();
                            }));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
        }

        /// <summary>
        /// Creates one 70×35 key tile and appends it to flowLayoutPanel1. Its Name is the index
        /// string, and pic_Click later uses its position in the panel as the returnkeyinfo index,
        /// so tiles must be added in list order.
        /// </summary>
        private void AddPicControlForKey(KeyValuePair<bool, string[]> item, int index)
        {
            try
            {
                PictureBox pic = new PictureBox();

                bool isselected = false;
                // Same content comparison as in the change handler. A match colours the tile green
                // and sets indexkey, which restores the selection once the queued tile calls have
                // run.
                if (selectedkey.Value != null && selectedkey.Key == item.Key && selectedkey.Value[0] == item.Value[0] && selectedkey.Value[1] == item.Value[1] && selectedkey.Value[2] == item.Value[2]
                    && selectedkey.Value[3] == item.Value[3] && selectedkey.Value[4] == item.Value[4] && selectedkey.Value[5] == item.Value[5] && selectedkey.Value[6] == item.Value[6]
                    && selectedkey.Value[7] == item.Value[7])
                {
                    isselected = true;
                    indexkey = index;
                }
                pic.Image = TalreRex.Properties.Resources.组_71_拷贝;

                if (isselected)
                {
                    pic.BackColor = Color.FromArgb(0, 200, 83);
                }
                else
                {
                    pic.BackColor = Color.Transparent;
                }
                pic.Name = string.Format("{0}", index);
                pic.Width = 70;
                pic.Height = 35;
                pic.BorderStyle = BorderStyle.None;
                pic.SizeMode = PictureBoxSizeMode.CenterImage;
                pic.Margin = new Padding(0, 0, 0, 0);

                pic.Click += new System.EventHandler(this.pic_Click);
                // The box was just created, so it is never already in the list and is always
                // appended; leftpic therefore mirrors the panel order.
                if (!leftpic.Contains(pic))
                {
                    leftpic.Add(pic);
                }

                this.flowLayoutPanel1.Controls.Add(pic);
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
        }

        /// <summary>
        /// Handles a click on a key tile. The tile's position among its siblings becomes indexkey,
        /// all tiles are un-highlighted and the clicked one is coloured, then the right side is
        /// cleared and redrawn for that key.
        /// </summary>
        private void pic_Click(Object sender, EventArgs e)
        {
            try
            {
                PictureBox pic = sender as PictureBox;
                indexkey = pic.Parent.Controls.IndexOf(pic);
                // If the first tile is clicked while flowLayoutPanel2's first container has five
                // children, the handler returns early. Five children is the password prompt
                // (image, title, box, button, message), so the prompt and its typed text stay as
                // they are.
                if (indexkey == 0 && this.flowLayoutPanel2.Controls[0].Controls.Count == 5)
                {
                    return;
                }
                foreach (PictureBox leftpicitem in leftpic)
                {
                    leftpicitem.BackColor = Color.Transparent;
                }

                pic.BackColor = Color.FromArgb(0, 200, 83);
                this.ClearRightPanels(false);
                // selectedkey is updated before drawing, so a later plug event can find this key
                // again.
                selectedkey = this.mydetector.returnkeyinfo[indexkey];
                if (!this.mydetector.returnkeyinfo[indexkey].Key)
                {
                    AddPicControlForKeyDrv(this.mydetector.returnkeyinfo[indexkey], indexkey);
                }
                else
                {
                    if (this.mydetector.returnkeyinfo[indexkey].Value[7] == null)
                    {
                        AddPicControlForKeyDrv(this.mydetector.returnkeyinfo[indexkey], indexkey);
                    }
                    else
                    {
                        ondrawrightpanel();
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
        }

        /// <summary>
        /// Clicking the summary card's image brings back the full self-check layout.
        /// </summary>
        private void pic_chk_Click(Object sender, EventArgs e)
        {
            this.TableLayoutPanel3change(true);
        }

        /// <summary>
        /// Builds the single centred prompt for a key in flowLayoutPanel2: a 200×300 password form
        /// when Key is true, or a 200×240 container with an install button when Key is false. Any
        /// previous content of the panel is removed first.
        /// </summary>
        public void AddPicControlForKeyDrv(KeyValuePair<bool, string[]> item, int index)
        {
            try
            {
                //add no driver image
                PictureBox pic = new PictureBox();
                if (item.Key)
                {
                    pic.Image = TalreRex.Properties.Resources.testing_type_1;
                    pic.Width = 200;
                    pic.Height = 80;
                }
                else
                {
                    pic.Image = TalreRex.Properties.Resources.组_57_拷贝_2;
                    pic.Width = 200;
                    pic.Height = 160;
                }
                pic.Name = string.Format("KeyDrv_{0}", index);
                pic.BorderStyle = BorderStyle.None;
                pic.SizeMode = PictureBoxSizeMode.CenterImage;
                pic.Dock = DockStyle.Top;

                //add nodriver container
                PictureBox picContainer = new PictureBox();
                picContainer.Name = string.Format("picContainerKeyDrv{0}", index);
                picContainer.Width = 200;
                if (item.Key)
                { picContainer.Height = 300; }
                else
                { picContainer.Height = 240; }
                picContainer.BorderStyle = BorderStyle.None;
                picContainer.SizeMode = PictureBoxSizeMode.CenterImage;

                picContainer.Controls.Add(pic);
                picContainer.BackColor = Color.Transparent;
                // Adds the title, box, button and message controls after the image, which fixes
                // the child indexes that chkbtn_Click and ondrawrightpanel rely on.
                AddControlIntoKeyDrvPic(picContainer, item);

                // The horizontal margin centres the container: in a 400-pixel panel, (400 − 200) /
                // 2 = 100 on each side. The vertical margin is a quarter of the height left over.
                int marginleftright = (flowLayoutPanel2.Width - picContainer.Width) / 2;
                int marginupdown = (flowLayoutPanel2.Height - picContainer.Height) / 4;
                picContainer.Margin = new Padding(marginleftright, marginupdown, marginleftright, marginupdown);

                this.flowLayoutPanel2.AutoScroll = false;
                // When off the UI thread, clearing and adding happen together in one Invoke, so
                // the panel never holds two prompts.
                if (this.flowLayoutPanel2.InvokeRequired)
                {
                    this.Invoke(new EventHandler(delegate
                    {
                        flowLayoutPanel2.Controls.Clear();
                        this.flowLayoutPanel2.Controls.Add(picContainer);
                    }));
                }
                else
                {
                    flowLayoutPanel2.Controls.Clear();
                    this.flowLayoutPanel2.Controls.Add(picContainer);
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
        }

        /// <summary>
        /// Fills a prompt container in a fixed child order after the image at index 0. The password
        /// case gives 1 title, 2 input box, 3 button and 4 message label; the install case gives 1
        /// title and 2 button. chkbtn_Click and ondrawrightpanel address Controls[2] and
        /// Controls[4], and chkbtn_Click_Install removes Controls[2], so this order must not
        /// change.
        /// </summary>
        private void AddControlIntoKeyDrvPic(Control p_PicBox, KeyValuePair<bool, string[]> item)
        {
            try
            {
                Label chklable = new Label();
                chklable.Name = string.Format("chklable_{0}", p_PicBox.Name);
                if (item.Key)
                {
                    chklable.Text = "输入密码访问电子签章";
                }
                else
                {
                    chklable.Text = "未安装驱动";
                }
                chklable.TextAlign = ContentAlignment.MiddleCenter;
                chklable.Font = new Font("黑体", 13F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
                chklable.BackColor = Color.Transparent;
                chklable.Width = p_PicBox.Width;
                chklable.Height = 40;
                chklable.Location = new Point(p_PicBox.Left, p_PicBox.Top + 80);

                // The box opens with a grey, unmasked placeholder. inputbox_Enter clears it and
                // masks input, and inputbox_Leave restores the placeholder when the box is left
                // empty. chkbtn_Click detects an untouched box by the placeholder text together
                // with PasswordChar '\0'.
                Password.NoCopyTextBox inputbox = new Password.NoCopyTextBox();
                inputbox.MaxLength = Password.maxpassword;
                inputbox.Enter += new EventHandler(inputbox_Enter);
                inputbox.Leave += new EventHandler(inputbox_Leave);
                inputbox.Text = "请输入密码";
                inputbox.Font = new Font("黑体", 15.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
                inputbox.ForeColor = Color.FromArgb(161, 161, 161);
                inputbox.Name = string.Format("inputbox_{0}", p_PicBox.Name);
                inputbox.BackColor = Color.White;
                inputbox.Width = p_PicBox.Width;
                inputbox.AutoSize = false;
                inputbox.Height = 40;
                inputbox.TextAlign = HorizontalAlignment.Center;
                inputbox.Location = new Point(p_PicBox.Left, p_PicBox.Top + 80 + 40 + 20);

                Button chkbtn = new Button();
                // Making the new button the form's AcceptButton lets Enter submit the password;
                // each prompt built replaces the previous AcceptButton.
                this.AcceptButton = chkbtn;
                chkbtn.Name = string.Format("chkbtn_{0}", p_PicBox.Name);
                chkbtn.Margin = new Padding(0);
                chkbtn.FlatStyle = FlatStyle.Flat;
                chkbtn.FlatAppearance.BorderSize = 0;
                chkbtn.FlatAppearance.BorderColor = Color.FromArgb(0, 200, 83);
                if (item.Key)
                {
                    chkbtn.Text = "确定";
                }
                else
                {
                    // Building the install prompt also launches the program recorded under
                    // InstallPath (see StartDaemon), before the user presses anything.
                    StartDaemon();
                    chkbtn.Text = "安装驱动";
                }
                chkbtn.TextAlign = ContentAlignment.MiddleCenter;
                chkbtn.ForeColor = Color.White;
                chkbtn.Font = new Font("黑体", 13F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
                chkbtn.BackColor = Color.FromArgb(0, 200, 83);
                chkbtn.Width = p_PicBox.Width;
                if (item.Key)
                {
                    chkbtn.Height = 40;
                    chkbtn.Location = new Point(p_PicBox.Left, p_PicBox.Top + 80 + 40 + 20 + 60);
                }
                else
                {
                    chkbtn.Height = 60;
                    chkbtn.Dock = DockStyle.Bottom;
                }
                chkbtn.Cursor = Cursors.Hand;
                // Key true wires the password submit handler; Key false wires the driver download
                // handler.
                if (item.Key)
                {
                    chkbtn.Click += new System.EventHandler(this.chkbtn_Click);
                }
                else
                {
                    chkbtn.Click += new System.EventHandler(this.chkbtn_Click_Install);
                }
                // Error-message line in a pink-red colour, docked at the bottom. It is added only
                // for the password case, where it becomes Controls[4].
                Label chklable3 = new Label();
                chklable3.Text = string.Empty;
                chklable3.TextAlign = ContentAlignment.TopCenter;
                chklable3.Font = new Font("黑体", 10.5F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
                chklable3.BackColor = Color.Transparent;
                chklable3.ForeColor = Color.FromArgb(243, 143, 143);
                chklable3.Width = p_PicBox.Width;
                chklable3.Height = 60;
                chklable3.Dock = DockStyle.Bottom;

                p_PicBox.Controls.Add(chklable);
                if (item.Key)
                {
                    p_PicBox.Controls.Add(inputbox);
                }
                p_PicBox.Controls.Add(chkbtn);
                if (item.Key)
                {
                    p_PicBox.Controls.Add(chklable3);
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
        }

        /// <summary>
        /// Accepts only letters, digits, backspace and the listed ASCII punctuation codes; any
        /// other key, space included, is swallowed by setting Handled. char.IsLetter and
        /// char.IsNumber are Unicode-wide, so letters and digits of any script still pass.
        /// </summary>
        private void inputbox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!(char.IsLetter(e.KeyChar)//if a-z||A-Z||8(<-)
                 || char.IsNumber(e.KeyChar)
                 || e.KeyChar == Convert.ToChar(8)
                 || e.KeyChar == Convert.ToChar(33)
                 || e.KeyChar == Convert.ToChar(64)
                 || e.KeyChar == Convert.ToChar(35)
                 || e.KeyChar == Convert.ToChar(36)
                 || e.KeyChar == Convert.ToChar(37)
                 || e.KeyChar == Convert.ToChar(94)
                 || e.KeyChar == Convert.ToChar(38)
                 || e.KeyChar == Convert.ToChar(42)
                 || e.KeyChar == Convert.ToChar(40)
                 || e.KeyChar == Convert.ToChar(41)
                 || e.KeyChar == Convert.ToChar(96)
                 || e.KeyChar == Convert.ToChar(126)
                 || e.KeyChar == Convert.ToChar(45)
                 || e.KeyChar == Convert.ToChar(61)
                 || e.KeyChar == Convert.ToChar(95)
                 || e.KeyChar == Convert.ToChar(43)
                 || e.KeyChar == Convert.ToChar(91)
                 || e.KeyChar == Convert.ToChar(93)
                 || e.KeyChar == Convert.ToChar(123)
                 || e.KeyChar == Convert.ToChar(125)
                 || e.KeyChar == Convert.ToChar(92)
                 || e.KeyChar == Convert.ToChar(124)
                 || e.KeyChar == Convert.ToChar(59)
                 || e.KeyChar == Convert.ToChar(39)
                 || e.KeyChar == Convert.ToChar(58)
                 || e.KeyChar == Convert.ToChar(34)
                 || e.KeyChar == Convert.ToChar(44)
                 || e.KeyChar == Convert.ToChar(46)
                 || e.KeyChar == Convert.ToChar(47)
                 || e.KeyChar == Convert.ToChar(60)
                 || e.KeyChar == Convert.ToChar(62)
                 || e.KeyChar == Convert.ToChar(63)))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Restores the grey, unmasked placeholder when the box is left empty; PasswordChar '\0'
        /// turns masking off so the hint text is readable.
        /// </summary>
        private void inputbox_Leave(object sender, EventArgs e)
        {
            TextBox inputbox = sender as TextBox;
            if (inputbox.Text.Length == 0)
            {
                inputbox.PasswordChar = '\0';
                inputbox.Text = "请输入密码";
                inputbox.Font = new Font("黑体", 15.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
                inputbox.ForeColor = Color.FromArgb(161, 161, 161);
            }
        }

        /// <summary>
        /// Every time the box gains focus it is cleared, so text typed earlier is discarded when
        /// the user comes back. The large font is for the masking asterisks.
        /// </summary>
        private void inputbox_Enter(object sender, EventArgs e)
        {
            (sender as TextBox).PasswordChar = '*';
            TextBox inputbox = sender as TextBox;
            inputbox.Clear();
            inputbox.ForeColor = Color.Black;
            inputbox.Font = new Font("黑体", 26.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
        }

        /// <summary>
        /// Delegate signatures for marshalling certificate and key-tile creation onto the UI
        /// thread; the key version is used with BeginInvoke in mydetector_UkeyChangedEvent.
        /// </summary>
        private delegate void dlgCrossThreadForCert(UkeyDetector.UkeyDetector.TokenInfo.CertInfo cert, string tokenserial);

        private delegate void dlgCrossThreadForKey(KeyValuePair<bool, string[]> item, int index);

        /// <summary>
        /// Adds one 370×100 certificate card to flowLayoutPanel4, with the certificate image docked
        /// left and the text labels built by AddControlIntoCertPic. The panel's placeholder
        /// background is removed before the card is added.
        /// </summary>
        private void AddPicControlForCert(UkeyDetector.UkeyDetector.TokenInfo.CertInfo cert, string tokenserial)
        {
            try
            {
                PictureBox pic = new PictureBox();
                if (cert.IssuerName.Contains("CFCA"))
                {
                    pic.Image = Resources.图层_1;
                }
                else
                {
                    pic.Image = Resources.图层_1;
                }

                // Both the image and its container are named from the token serial, so several
                // certificates of one token share those names.
                pic.Name = tokenserial;
                pic.Width = 80;
                pic.Height = 80;
                pic.BorderStyle = BorderStyle.None;
                pic.SizeMode = PictureBoxSizeMode.AutoSize;
                pic.Dock = DockStyle.Left;
                PictureBox picContainer = new PictureBox();
                picContainer.Name = string.Format("picContainer{0}", tokenserial);
                picContainer.Width = 370;
                picContainer.Height = 100;
                picContainer.BorderStyle = BorderStyle.None;
                picContainer.SizeMode = PictureBoxSizeMode.Zoom;
                picContainer.Controls.Add(pic);
                AddControlIntoCertPic(picContainer, cert);
                if (this.flowLayoutPanel4.InvokeRequired)
                {
                    this.Invoke(new EventHandler(delegate
                    {
                        if (flowLayoutPanel4.BackgroundImage != null)
                        {
                            flowLayoutPanel4.BackgroundImage = null;
                        }
                        this.flowLayoutPanel4.Controls.Add(picContainer);
                    }));
                }
                else
                {
                    if (flowLayoutPanel4.BackgroundImage != null)
                    {
                        flowLayoutPanel4.BackgroundImage = null;
                    }
                    this.flowLayoutPanel4.Controls.Add(picContainer);
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
        }

        /// <summary>
        /// Builds the three text lines of a certificate card to the right of its image and sets the
        /// card height to their sum. Parsing and formatting sit in their own try block, so a
        /// malformed subject still yields a card with empty fields.
        /// </summary>
        private void AddControlIntoCertPic(Control p_PicBox, UkeyDetector.UkeyDetector.TokenInfo.CertInfo cert)
        {
            byte[] t_wr;
            if (this.mydetector.ifwritelog)
            {
                t_wr = System.Text.Encoding.UTF8.GetBytes("IssuerName:" + cert.IssuerName + "\r\n");
                this.mydetector.fs.Write(t_wr, 0, t_wr.Length);
                t_wr = System.Text.Encoding.UTF8.GetBytes("SubjectName:" + cert.SubjectName + "\r\n");
                this.mydetector.fs.Write(t_wr, 0, t_wr.Length);
                this.mydetector.fs.Flush();
            }
            string subjectname = string.Empty;
            string notbefore = string.Empty;
            string notafter = string.Empty;
            try
            {
                // Holder name, first attempt: the text between the first '@' and the first comma
                // of SubjectName, or the end of the string when there is no comma. Example:
                // "E=x@org, CN=Holder" has '@' at 3 and the comma at 7, giving Substring(4, 3) =
                // "org".
                int issuernamecomma = cert.IssuerName.IndexOf(",");
                int subjectemailindex = cert.SubjectName.IndexOf("@");
                int subjectemailcomma = cert.SubjectName.IndexOf(",");
                if (issuernamecomma < 0)
                {
                    issuernamecomma = cert.IssuerName.Length;
                }
                if (subjectemailcomma < 0)
                {
                    subjectemailcomma = cert.SubjectName.Length;
                }
                if (subjectemailindex >= 0 && subjectemailcomma >= 0)
                {
                    if ((subjectemailcomma - subjectemailindex - 1) >= 0)
                    {
                        subjectname = cert.SubjectName.Substring(subjectemailindex + 1, subjectemailcomma - subjectemailindex - 1);
                    }
                }
                // Fallback when the first attempt left the name empty: take the value after "CN="
                // up to the first comma of the whole subject. "CN=Holder, O=Org" gives
                // Substring(3, 9 − 0 − 3) = "Holder". When CN comes after the first comma, or the
                // subject has no comma, the checks fail and the name stays empty.
                if (subjectname == "" && cert.SubjectName.Contains("CN="))
                {
                    subjectemailindex = cert.SubjectName.IndexOf("CN=");
                    subjectemailcomma = cert.SubjectName.IndexOf(",");
                    if (subjectemailindex >= 0 && subjectemailcomma >= 0)
                    {
                        if ((subjectemailcomma - subjectemailindex - 1) >= 0)
                        {
                            subjectname = cert.SubjectName.Substring(subjectemailindex + 3, subjectemailcomma - subjectemailindex - 3);
                        }
                    }
                }
                notbefore = cert.NotBefore.ToString("yyyy-MM-dd HH:mm:ss");
                notafter = cert.NotAfter.ToString("yyyy-MM-dd HH:mm:ss");
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
            try
            {
                string chklable1text = string.Format("持有者：{0}", subjectname);

                #region calculate label height

                // Measures the holder line without wrapping inside a 310×20 box; w receives how
                // many characters fit and h how many lines. If fewer characters fit than the text
                // has, the label gets two 20-pixel lines (height 40) instead of one.
                Font f = new Font("黑体", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);

                Size proposedSize = new Size(310, 20);

                Graphics g = CreateGraphics();
                int w = 0, h = 0;
                StringFormat fmt = new StringFormat();
                fmt.FormatFlags = StringFormatFlags.NoWrap;
                g.MeasureString(chklable1text, f, proposedSize, fmt, out w, out h);

                #endregion calculate label height

                Label chklable1 = new Label();
                chklable1.AutoSize = false;
                chklable1.Font = new Font("黑体", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
                chklable1.Text = chklable1text;
                if (w < chklable1text.Length)
                {
                    chklable1.Height = 40;
                }
                else
                {
                    chklable1.Height = 20;
                }
                chklable1.TextAlign = ContentAlignment.MiddleLeft;
                chklable1.BackColor = Color.Transparent;
                chklable1.Width = 300;
                // The lines stack downward from the card's top, starting at the right edge of the
                // image in Controls[0].
                chklable1.Location = new Point(p_PicBox.Controls[0].Right, p_PicBox.Top);
                p_PicBox.Controls.Add(chklable1);
                Label chklable2 = new Label();
                chklable2.AutoSize = false;
                chklable2.ForeColor = Color.FromArgb(66, 66, 66);
                chklable2.Font = new Font("黑体", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
                chklable2.Name = string.Format("chklable_{0}", p_PicBox.Name);
                string chklable2text = string.Format("有效期：{0}至{1}", notbefore, notafter);

                chklable2.Height = 40;
                chklable2.Text = chklable2text;
                chklable2.TextAlign = ContentAlignment.MiddleLeft;
                chklable2.BackColor = Color.Transparent;
                chklable2.Width = 300;
                chklable2.Location = new Point(p_PicBox.Controls[0].Right, p_PicBox.Top + chklable1.Height);
                p_PicBox.Controls.Add(chklable2);
                Label chklable3 = new Label();
                chklable3.ForeColor = Color.FromArgb(66, 66, 66);
                chklable3.Font = new Font("黑体", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
                chklable3.Name = string.Format("chklable_{0}", p_PicBox.Name);
                chklable3.Text = "证书类型：" + cert.AlgName + "证书";

                chklable3.TextAlign = ContentAlignment.MiddleLeft;
                chklable3.BackColor = Color.Transparent;
                chklable3.Height = 20;
                chklable3.Width = 160;
                chklable3.Location = new Point(p_PicBox.Controls[0].Right, p_PicBox.Top + chklable1.Height + chklable2.Height);
                // Card height is 20 or 40 for the holder, plus 40 for the validity line, plus 20
                // for the type: 80 or 100 pixels.
                p_PicBox.Controls.Add(chklable3); p_PicBox.Height = chklable1.Height + chklable2.Height + chklable3.Height;
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
        }

        /// <summary>
        /// Opens the service host from settings, with a fixed path appended, in the shell's default
        /// handler.
        /// </summary>
        private void chklable3_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            System.Diagnostics.Process.Start(PriveDor.PriveDor.Default.HostName_Service + "/utcis/submitinfo/home.do");
        }

        #region ForKeyMgr

        /// <summary>
        /// Actions offered once a key is logged in. The value's name is embedded in the button name
        /// and parsed back by pic_Click_KeyMr.
        /// </summary>
        private enum KeyMgr
        {
            changename,
            changepsw,
            addnewkey
        }

        /// <summary>
        /// Adds an 80×60 action button, image on top and caption below, to flowLayoutPanel2. The
        /// switches set an image and caption only for changename and changepsw, so an addnewkey
        /// button is created without either.
        /// </summary>
        private void AddPicControlForKeyMgr(KeyMgr type)
        {
            try
            {
                PictureBox pic = new PictureBox();
                switch (type)
                {
                    case KeyMgr.changename:
                        pic.Image = Resources.椭圆_1;
                        break;

                    case KeyMgr.changepsw:
                        pic.Image = Resources.圆角矩形_38;
                        break;
                }

                pic.Width = 80;
                pic.Height = 40;
                // The name becomes, for example, "KeyMgr_changepsw"; the part after '_' selects
                // the action on click.
                pic.Name = string.Format("KeyMgr_{0}", type);
                pic.BorderStyle = BorderStyle.None;
                pic.SizeMode = PictureBoxSizeMode.Zoom;
                pic.Dock = DockStyle.Top;
                pic.Click += new System.EventHandler(this.pic_Click_KeyMr);

                PictureBox picContainer = new PictureBox();
                picContainer.Name = string.Format("picContainerKeyMgr{0}", type);
                picContainer.Width = 80;
                picContainer.Height = 60;
                picContainer.BorderStyle = BorderStyle.None;
                picContainer.SizeMode = PictureBoxSizeMode.Zoom;
                picContainer.Controls.Add(pic);
                picContainer.Margin = new Padding(0, 0, 0, 10);
                AddControlIntoKeyMgr(picContainer, type);
                if (this.flowLayoutPanel2.InvokeRequired)
                {
                    flowLayoutPanel2.Invoke(new EventHandler(delegate
                    {
                        this.flowLayoutPanel2.Controls.Add(picContainer);
                    }));
                }
                else
                {
                    this.flowLayoutPanel2.Controls.Add(picContainer);
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
        }

        private void AddControlIntoKeyMgr(Control p_PicBox, KeyMgr type)
        {
            Label chklable1 = new Label();
            chklable1.Name = string.Format("chklable_{0}", p_PicBox.Name);
            switch (type)
            {
                case KeyMgr.changename:
                    chklable1.Text = "修改名称";
                    break;

                case KeyMgr.changepsw:
                    chklable1.Text = "修改密码";
                    break;
            }
            chklable1.Width = 80;
            chklable1.Height = 20;
            chklable1.TextAlign = ContentAlignment.MiddleCenter;
            chklable1.Font = new Font("黑体", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
            chklable1.BackColor = Color.Transparent;
            chklable1.Dock = DockStyle.Bottom;

            p_PicBox.Controls.Add(chklable1);
        }

        /// <summary>
        /// Resolves the action from the clicked picture's Name. changepsw shows a new Password
        /// dialog modally, addnewkey opens a fixed web page in the default browser, and changename
        /// does nothing. The Password form is created on every click, before the type test.
        /// </summary>
        private void pic_Click_KeyMr(Object sender, EventArgs e)
        {
            try
            {
                NewPwdFrm = new Password(this);
                NewPwdFrm.StartPosition = FormStartPosition.CenterParent;
                PictureBox pic = sender as PictureBox;
                // Takes the text after the first '_' of the name: "KeyMgr_addnewkey" yields
                // "addnewkey".
                string type = pic.Name.Substring(pic.Name.IndexOf('_') + 1);
                if (type == "changepsw")
                {
                    NewPwdFrm.ShowDialog(this);
                }
                else if (type == "addnewkey")
                {
                    System.Diagnostics.Process.Start("https://sign.vendor.example/bpc/service/home.html?q=official");
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
        }

        #endregion ForKeyMgr

        #region ForPlatForm

        /// <summary>
        /// Platforms that have an icon; GetPlatForm decides which ones are drawn.
        /// </summary>
        private enum PlatForm
        {
            StateGrid,
            StateGrid_Cloud,
            DaTang,
            PCP,
            CEC,
            UTC
        }

        /// <summary>
        /// Returns a list holding only UTC, so one platform icon is drawn.
        /// </summary>
        private List<PlatForm> GetPlatForm()
        {
            List<PlatForm> platforms = new List<PlatForm>();
            platforms.Add(PlatForm.UTC);
            return platforms;
        }

        /// <summary>
        /// Returns the current local time.
        /// </summary>
        private DateTime GetPlatFormValidTime()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// Fills the platform area of the logged-in view. label16 is set by whether the token's
        /// AuthInfo carries numeric start and end times in fields 6 and 7, then one icon per
        /// platform from GetPlatForm is added to flowLayoutPanel3.
        /// </summary>
        private void AddPicControlForPlatForm(UkeyDetector.UkeyDetector.TokenInfo CurrentTokenInfo)
        {
            try
            {
                List<PlatForm> platforms = GetPlatForm();
                DateTime platformvaltime = GetPlatFormValidTime();
                if (CurrentTokenInfo.AuthInfo != null)
                {
                    // Both fields are seconds since the Unix epoch. Non-numeric values, or no
                    // AuthInfo at all, produce the text saying the seal data is missing.
                    if (UkeyDetector.UkeyDetector.IsNumeric(CurrentTokenInfo.AuthInfo[6]) && UkeyDetector.UkeyDetector.IsNumeric(CurrentTokenInfo.AuthInfo[7]))
                    {
                        // Example: AuthInfo[7] = "864000" makes enddays ten days, so leftday is
                        // the epoch plus ten days minus now.
                        TimeSpan startdays = TimeSpan.FromSeconds(Convert.ToDouble(CurrentTokenInfo.AuthInfo[6]));

                        TimeSpan enddays = TimeSpan.FromSeconds(Convert.ToDouble(CurrentTokenInfo.AuthInfo[7]));

                        DateTime startday = utcstarttime + startdays;

                        TimeSpan leftday = utcstarttime + enddays - DateTime.Now;

                        label16.Text = "您的电子签章可在以下平台使用：";
                    }
                    else//non-utc cert
                    {
                        label16.Text = "该签章缺少优泰签章数据，暂时无法使用";
                    }
                }
                else
                {
                    label16.Text = "该签章缺少优泰签章数据，暂时无法使用";
                }
                foreach (PlatForm platformitem in platforms)
                {
                    PictureBox pic = new PictureBox();
                    switch (platformitem)
                    {
                        case PlatForm.UTC:
                            pic.Image = Resources.优泰电子签章系统; break;

                        case PlatForm.CEC:
                            pic.Image = Resources.图层_13; break;

                        case PlatForm.DaTang:
                            pic.Image = Resources.图层_18; break;

                        case PlatForm.PCP:
                            pic.Image = Resources.图层_15; break;

                        case PlatForm.StateGrid:
                            pic.Image = Resources.图层_17; break;

                        case PlatForm.StateGrid_Cloud:
                            pic.Image = Resources.图层_19; break;
                    }
                    pic.BackColor = Color.Transparent;
                    pic.Height = 60;
                    pic.Width = 80;
                    pic.Margin = new Padding(0, 0, 0, 10);
                    pic.BorderStyle = BorderStyle.None;
                    pic.SizeMode = PictureBoxSizeMode.StretchImage;
                    // Each icon is added through Invoke when this runs off the UI thread.
                    if (this.flowLayoutPanel3.InvokeRequired)
                    {
                        this.flowLayoutPanel3.Invoke(new EventHandler(delegate
                        {
                            this.flowLayoutPanel3.Controls.Add(pic);
                        }));
                    }
                    else
                    {
                        this.flowLayoutPanel3.Controls.Add(pic);
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex.ToString());
            }
        }

        private void platformInstall_click(Object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start(PriveDor.PriveDor.Default.HostName_Service + "/utcis/submitinfo/home.do");
        }

        #endregion ForPlatForm

        #region ForKeyDrv

        /// <summary>
        /// Replaces the install button with a downloading label and the shared progress bar. It
        /// then either runs an installer downloaded earlier or starts an asynchronous download of
        /// it into the tools folder beside the executable.
        /// </summary>
        private void chkbtn_Click_Install(Object sender, EventArgs e)
        {
            try
            {
                Button chkbtn_install = sender as Button;
                Control controlparent = chkbtn_install.Parent;
                Label chklable = new Label();
                chklable.Text = "正在为您下载签章驱动";
                chklable.TextAlign = ContentAlignment.TopCenter;
                chklable.Font = new Font("黑体", 10.5F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
                chklable.BackColor = Color.Transparent;
                chklable.ForeColor = Color.FromArgb(59, 59, 59);
                chklable.Width = controlparent.Width;
                chklable.Height = 20;
                chklable.Location = new Point(chkbtn_install.Left, chkbtn_install.Top - 10);
                // Index 2 of an install container is the install button (image 0, title 1, button
                // 2), so this removes the button that was just clicked.
                controlparent.Controls.RemoveAt(2);
                if (controlparent.InvokeRequired)
                {
                    this.Invoke(new EventHandler(delegate
                    {
                        controlparent.Controls.Add(chklable);
                        controlparent.Controls.Add(progressBardld);
                    }));
                }
                else
                {
                    controlparent.Controls.Add(chklable);
                    controlparent.Controls.Add(progressBardld);
                }
                // Value[6] must be at least four characters long, or Substring throws and the
                // click is only logged.
                string modulus = selectedkey.Value[4];
                string hardkey = selectedkey.Value[6].Substring(4);

                TalreRex.UTCDriver driver = new TalreRex.UTCDriver();
                string tobedown = driver.GetDriverDownLoadUrl();
                // An empty URL ends the click here, leaving the label and progress bar in place
                // with no download.
                if (string.IsNullOrEmpty(tobedown))
                {
                    return;
                }

                string dldirectory = Path.Combine(Application.StartupPath, "tools");
                if (!Directory.Exists(dldirectory)) { Directory.CreateDirectory(dldirectory); }
                // The local file name is the last segment of the download URL; a URL ending in
                // /drv.exe saves to tools\drv.exe.
                string dlpath = Path.Combine(dldirectory, Path.GetFileName(tobedown));
                // A file of that name from an earlier download is reused. After a Yes in the
                // confirmation the installer starts, this process waits one second and then exits
                // entirely; a No just returns.
                if (File.Exists(dlpath))
                {
                    if (DriverTip() == DialogResult.Yes)
                    {
                        Process.Start(dlpath);
                        System.Threading.Thread.Sleep(1000);
                        System.Environment.Exit(0);
                    }
                    return;
                }

                progressBardld.Size = new Size(chkbtn_install.Width, chkbtn_install.Height - 20);
                progressBardld.BackColor = Color.Red;
                progressBardld.Dock = DockStyle.Bottom;
                // The final path travels in the bar's Tag, and the download goes to that path plus
                // ".tmp". The final name appears only once the completion handler renames the
                // temporary file.
                progressBardld.Tag = dlpath;
                wc.DownloadFileCompleted += new AsyncCompletedEventHandler(wc_DownloadFileCompleted);
                wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(wc_DownloadProgressChanged);
                wc.DownloadFileAsync(new Uri(tobedown), dlpath + ".tmp");
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
        }

        /// <summary>
        /// Yes/No confirmation that names the main application; both install paths act only on Yes.
        /// </summary>
        private DialogResult DriverTip()
        {
            return MessageBox.Show(string.Format("即将安装电子签章驱动，安装完成后请重新双击启动桌面上的{0},是否现在安装签章驱动", TalreRex.UTC_MainForm.UTCName), "提示", MessageBoxButtons.YesNo);
        }

        /// <summary>
        /// Updates the bar from the response's Content-Length header. Example: 512000 of 2048000
        /// bytes sets Value to 512000 and Text to "25%". Without a parsable header the bar is left
        /// unchanged, and a zero length gives the text "%".
        /// </summary>
        private void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            autoResetEvent.WaitOne();
            WebHeaderCollection webHeaderCollection = this.wc.ResponseHeaders;
            int totalBytes;
            if (webHeaderCollection != null && int.TryParse(webHeaderCollection["Content-Length"], out totalBytes))
            {
                int bytesReceived = (int)(e.BytesReceived);
                progressBardld.Minimum = 0;
                progressBardld.Maximum = totalBytes;
                progressBardld.Value = bytesReceived;
                progressBardld.Text = totalBytes == 0 ? "%" : ((int)(100.0 * bytesReceived / totalBytes)).ToString() + "%";
            }
            autoResetEvent.Set();
        }

        /// <summary>
        /// Renames the finished temporary file to the final name and offers to install it; Yes
        /// starts the installer and exits this process after one second.
        /// </summary>
        private void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            string filepath = progressBardld.Tag as string;
            if (File.Exists(filepath + ".tmp"))
            {
                File.Move(filepath + ".tmp", filepath);
                if (DriverTip() == DialogResult.Yes)
                {
                    Process.Start(filepath);
                    System.Threading.Thread.Sleep(1000);
                    System.Environment.Exit(0);
                }
            }
        }

        /// <summary>
        /// Validates the typed password in the clicked button's prompt and stores it in the key's
        /// Value[7]. It then calls ondrawrightpanel with the button, so a failed login can report
        /// back into the same prompt. Controls[2] is the input box and Controls[4] is the message
        /// label.
        /// </summary>
        private void chkbtn_Click(Object sender, EventArgs e)
        {
            try
            {
                if (indexkey >= 0)
                {
                    Button chkbtn = sender as Button;
                    // Moving focus to the button fires the box's Leave first, which restores the
                    // placeholder when the box is empty. An empty submission, for example by Enter
                    // through AcceptButton, is therefore caught by the placeholder test below.
                    chkbtn.Focus();
                    if (chkbtn.Parent.Controls[2].Text == "请输入密码" && ((TextBox)chkbtn.Parent.Controls[2]).PasswordChar == '\0')
                    {
                        chkbtn.Parent.Controls[4].Text = "请输入密码";
                        return;
                    }
                    // Keys whose Value[2] contains the marker text tested here need at least six
                    // characters; all other keys need at least two. Example: "abc" fails the
                    // six-character rule on such a key but passes elsewhere, and "a" fails
                    // everywhere. Each failure resets the box to its placeholder and writes the
                    // rule into the message label.
                    if (mydetector.returnkeyinfo[indexkey].Value[2].Contains("龙脉")
                        && chkbtn.Parent.Controls[2].Text.Length < 6)
                    {
                        ((TextBox)chkbtn.Parent.Controls[2]).PasswordChar = '\0';
                        chkbtn.Parent.Controls[2].Text = "请输入密码";
                        chkbtn.Parent.Controls[2].Font = new Font("黑体", 15.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
                        chkbtn.Parent.Controls[2].ForeColor = Color.FromArgb(161, 161, 161);

                        chkbtn.Parent.Controls[4].Text = "密码不得小于6位字符，请确认后输入";

                        return;
                    }
                    if (chkbtn.Parent.Controls[2].Text.Length < 2)
                    {
                        ((TextBox)chkbtn.Parent.Controls[2]).PasswordChar = '\0';
                        chkbtn.Parent.Controls[2].Text = "";
                        chkbtn.Parent.Controls[2].Text = "请输入密码";
                        chkbtn.Parent.Controls[2].Font = new Font("黑体", 15.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
                        chkbtn.Parent.Controls[2].ForeColor = Color.FromArgb(161, 161, 161);
                        chkbtn.Parent.Controls[4].Text = "密码不得小于2位字符，请确认后输入";
                        return;
                    }
                    // The password is kept in the detector's shared array; ondrawrightpanel reads
                    // it from there and clears it again when login fails.
                    mydetector.returnkeyinfo[indexkey].Value[7] = chkbtn.Parent.Controls[2].Text;
                    selectedkey = mydetector.returnkeyinfo[indexkey];
                    ondrawrightpanel(chkbtn);
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex.ToString());
            }
        }

        #endregion ForKeyDrv
        #region DoubleBufferOnFormResize
        /// <summary>
        /// Last form size seen by CheckUkeyForm_Resize. It starts at -1, so the first resize cannot
        /// match the 1×1 test.
        /// </summary>
        private int lastwidth = -1;
        private int lastheight = -1;

        /// <summary>
        /// Draws the logged-in view for indexkey, logging into the token when needed. The login
        /// result is cached in returnkeyinfo_tokeninfo: a null Value with Key false means no
        /// attempt yet, so the library is called, and any other combination reuses the stored
        /// Value. A successful login switches the table to its fixed six-row layout and fills it.
        /// Otherwise, when called from a submit button, the password is discarded and an error is
        /// written into that prompt.
        /// </summary>
        private void ondrawrightpanel(Button btn = null)
        {
            try
            {
                // Layout is suspended for the whole rebuild and resumed at the end, so the many
                // control changes are laid out once.
                this.SuspendLayout();
                pictureBox1.Visible = true;
                Boolean returncode = true;
                List<UkeyDetector.UkeyDetector.TokenInfo> returntoken = new List<UkeyDetector.UkeyDetector.TokenInfo>();

                if (mydetector.returnkeyinfo_tokeninfo[indexkey].Value == null)
                {
                    if (mydetector.returnkeyinfo_tokeninfo[indexkey].Key == false)//time out cases valid
                    {
                        // The certificate query runs under a 20000 ms (20 s) limit. A null result
                        // from doAction counts as failure and sets returncode to false, which
                        // later shows the reinsert message.
                        FuncTimeout fastsearch = new FuncTimeout(new FuncTimeout.EventNeedRun(delegate(object[] param)
                        {
                            #region

                            String key_id = mydetector.returnkeyinfo[indexkey].Value[3];
                            String passwd = mydetector.returnkeyinfo[indexkey].Value[7];
                            returntoken = this.mydetector.GetCertInfoFromUkeyLib(key_id, passwd);

                            #endregion

                            return true;
                        }), 20000);
                        if (fastsearch.doAction() == null)
                        {
                            returncode = false;
                        }
                        if (returntoken != null && returncode)
                        {
                            // If any token logged in (CKR_OK), the whole list is cached as (true,
                            // list), so later clicks on this key skip the library call.
                            // SaveKeyGlobalVars is called for every returned token, logged in or
                            // not.
                            foreach (UkeyDetector.UkeyDetector.TokenInfo item in returntoken)
                            {
                                if (item.LoginCKR == Net.Pkcs11Interop.Common.CKR.CKR_OK)
                                {
                                    KeyValuePair<bool, List<UkeyDetector.UkeyDetector.TokenInfo>> toadd
                                       = new KeyValuePair<bool, List<UkeyDetector.UkeyDetector.TokenInfo>>(true, returntoken);
                                    mydetector.returnkeyinfo_tokeninfo[indexkey] = toadd;
                                }

                                //set globalvars;
                                TalreRex.UTCBsi.SaveKeyGlobalVars(item);
                            }
                        }
                    }
                    else
                    {
                        returntoken = mydetector.returnkeyinfo_tokeninfo[indexkey].Value;
                    }
                }
                else
                {
                    returntoken = mydetector.returnkeyinfo_tokeninfo[indexkey].Value;
                }
                if (returntoken != null && returncode)
                {
                    foreach (UkeyDetector.UkeyDetector.TokenInfo tokeninfoitem in returntoken)
                    {
                        // For each logged-in token the right side is cleared and fully redrawn, so
                        // with several such tokens the last one stays visible.
                        if (tokeninfoitem.LoginCKR == Net.Pkcs11Interop.Common.CKR.CKR_OK)
                        {
                            // Fixed layout: a 30-pixel header, a 2-pixel rule, a 188-pixel action
                            // area, another 30-pixel header and 2-pixel rule, then the remainder
                            // for certificates and seals; columns are 400 and 410. These styles
                            // replace the collapsed ones set by settablepayoutpanel100percent.
                            this.tableLayoutPanel2.RowStyles[0] = new RowStyle(SizeType.Absolute, 30);
                            this.tableLayoutPanel2.RowStyles[1] = new RowStyle(SizeType.Absolute, 2);
                            this.tableLayoutPanel2.RowStyles[2] = new RowStyle(SizeType.Absolute, 188);
                            this.tableLayoutPanel2.RowStyles[3] = new RowStyle(SizeType.Absolute, 30);
                            this.tableLayoutPanel2.RowStyles[4] = new RowStyle(SizeType.Absolute, 2);
                            this.tableLayoutPanel2.RowStyles[5] = new RowStyle(SizeType.Percent, 100);
                            this.tableLayoutPanel2.ColumnStyles[0] = new ColumnStyle(SizeType.Absolute, 400);
                            this.tableLayoutPanel2.ColumnStyles[1] = new ColumnStyle(SizeType.Absolute, 410);
                            this.flowLayoutPanel2.Controls.Clear();
                            this.flowLayoutPanel3.Controls.Clear();
                            this.flowLayoutPanel4.Controls.Clear();
                            this.flowLayoutPanel5.Controls.Clear();
                            this.flowLayoutPanel2.AutoScroll = true;
                            // The change-password and add-key buttons go into the action area,
                            // which scrolls.
                            AddPicControlForKeyMgr(KeyMgr.changepsw);
                            AddPicControlForKeyMgr(KeyMgr.addnewkey);

                            //add via auth info
                            AddPicControlForPlatForm(tokeninfoitem);

                            // A token with no data objects gets the empty-state background image
                            // in the seal panel.
                            if (tokeninfoitem.ListTokenDataInfo.Count == 0)
                            {
                                if (this.flowLayoutPanel5.InvokeRequired)
                                {
                                    this.Invoke(new EventHandler(delegate
                                    {
                                        flowLayoutPanel5.BackgroundImage = TalreRex.Properties.Resources.组_9013;
                                    }));
                                }
                                else
                                {
                                    flowLayoutPanel5.BackgroundImage = TalreRex.Properties.Resources.组_9013;
                                }
                            }
                            else
                            {
                                foreach (UkeyDetector.UkeyDetector.TokenInfo.TokenObjData item in tokeninfoitem.ListTokenDataInfo)
                                {
                                    if (item.CkaLabel != "10")//不显示保全印章
                                    {
                                        try
                                        {
                                            PictureBox pic = new PictureBox();
                                            // Seal data starting with either ink prefix is a
                                            // serialised ink drawing, rendered to image bytes at
                                            // size 90; any other object is decoded directly from
                                            // its raw Data bytes.
                                            if (item.strData != null && (item.strData.StartsWith("UTCInk") || item.strData.StartsWith("ZYCInk")))
                                            {
                                                ZalneLio.UTCInk ink = new ZalneLio.UTCInk();
                                                ink.StreamIn(item.strData);
                                                var data = ink.draw(90);
                                                pic.Image = Image.FromStream(new MemoryStream(data));
                                            }
                                            else
                                            {
                                                pic.Image = Image.FromStream(new MemoryStream(item.Data));
                                            }
                                            pic.BackColor = Color.White;
                                            pic.Height = 90;
                                            pic.Width = 90;
                                            pic.BorderStyle = BorderStyle.None;
                                            pic.SizeMode = PictureBoxSizeMode.Zoom;
                                            pic.Padding = new Padding(5, 5, 5, 5);
                                            // A transparent watermark picture, docked to fill each
                                            // seal image, sits on top of it.
                                            PictureBox watermarkpic = new PictureBox();
                                            watermarkpic.Image = Resources.加深水印;
                                            watermarkpic.BackColor = Color.Transparent;
                                            watermarkpic.Height = 90;
                                            watermarkpic.Width = 90;
                                            watermarkpic.BorderStyle = BorderStyle.None;
                                            watermarkpic.SizeMode = PictureBoxSizeMode.Zoom;
                                            watermarkpic.Dock = DockStyle.Fill;
                                            pic.Controls.Add(watermarkpic);
                                            if (this.flowLayoutPanel5.InvokeRequired)
                                            {
                                                this.Invoke(new EventHandler(delegate
                                                {
                                                    if (flowLayoutPanel5.BackgroundImage != null) { flowLayoutPanel5.BackgroundImage = null; }

                                                    this.flowLayoutPanel5.Controls.Add(pic);
                                                }));
                                            }
                                            else
                                            {
                                                if (flowLayoutPanel5.BackgroundImage != null) { flowLayoutPanel5.BackgroundImage = null; }
                                                this.flowLayoutPanel5.Controls.Add(pic);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // A seal that fails to decode is logged and skipped.
                                            // If nothing has been added yet the empty-state
                                            // background is shown, and the loop continues.
                                            Globals.logger.Error(ex);
                                            //HSM, fine to fail
                                            if (flowLayoutPanel5.Controls.Count == 0)
                                            {
                                                if (this.flowLayoutPanel5.InvokeRequired)
                                                {
                                                    this.Invoke(new EventHandler(delegate
                                                    {
                                                        flowLayoutPanel5.BackgroundImage = TalreRex.Properties.Resources.组_9013;
                                                    }));
                                                }
                                                else
                                                {
                                                    flowLayoutPanel5.BackgroundImage = TalreRex.Properties.Resources.组_9013;
                                                }
                                            }
                                        }
                                    }
                                }
                                //add empty background image when errorcnt = total cnt
                                if (flowLayoutPanel5.Controls.Count == 0)
                                {
                                    if (this.flowLayoutPanel5.InvokeRequired)
                                    {
                                        this.Invoke(new EventHandler(delegate
                                        {
                                            flowLayoutPanel5.BackgroundImage = TalreRex.Properties.Resources.组_9013;
                                        }));
                                    }
                                    else
                                    {
                                        flowLayoutPanel5.BackgroundImage = TalreRex.Properties.Resources.组_9013;
                                    }
                                }
                            }

                            // A token without certificates gets the certificate empty-state
                            // background; otherwise one card is added per certificate.
                            if (tokeninfoitem.ListCertInfo.Count == 0)
                            {//need HSM data
                                if (this.flowLayoutPanel4.InvokeRequired)
                                {
                                    this.Invoke(new EventHandler(delegate
                                    {
                                        flowLayoutPanel4.BackgroundImage = TalreRex.Properties.Resources.组_9011;
                                    }));
                                }
                                else
                                {
                                    flowLayoutPanel4.BackgroundImage = TalreRex.Properties.Resources.组_9011;
                                }
                            }
                            else
                            {
                                foreach (UkeyDetector.UkeyDetector.TokenInfo.CertInfo item in tokeninfoitem.ListCertInfo)
                                {
                                    AddPicControlForCert(item, tokeninfoitem.TokenSerialNumber);
                                }
                            }
                        }
                        else
                        {
                            // Login failed on the submit path, so the stored password is discarded
                            // and the box emptied before a message is chosen. A tile click (btn
                            // null) on a failed key shows nothing here.
                            if (btn != null)
                            {
                                mydetector.returnkeyinfo[indexkey].Value[7] = null;
                                btn.Parent.Controls[2].Text = "";//clear pass
                                if (returncode)
                                {
                                    // Retry counts are queried only when exactly one connected key
                                    // has the marker text tested here in Value[2] and it is the
                                    // selected key. The PinCnt result picks the message: above 0
                                    // shows the remaining tries, 0 reports the key locked and
                                    // opens the unlock dialog modally, -1 asks to reinsert the
                                    // key, and -2 asks to reinstall the driver. Any value below -2
                                    // leaves the message label as it was. Each branch resets the
                                    // box to its placeholder.
                                    int finishedcnt = 0;
                                    int finishedindexkey = -1;
                                    for (int i = 0; i < mydetector.returnkeyinfo.Count; i++)
                                    {
                                        if (mydetector.returnkeyinfo[i].Value[2].Contains("飞天"))
                                        {
                                            finishedindexkey = i;
                                            finishedcnt++;
                                        }
                                    }

                                    if (finishedcnt == 1 && indexkey == finishedindexkey)
                                    {
                                        //get pincnt
                                        int pincnt = mydetector.PinCnt(mydetector.returnkeyinfo[indexkey].Value[3]);
                                        if (pincnt > 0)
                                        {
                                            ((TextBox)btn.Parent.Controls[2]).PasswordChar = '\0';

                                            btn.Parent.Controls[2].Text = "";//clear pass
                                            btn.Parent.Controls[2].Text = "请输入密码";
                                            btn.Parent.Controls[2].Font = new Font("黑体", 15.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
                                            btn.Parent.Controls[2].ForeColor = Color.FromArgb(161, 161, 161);

                                            btn.Parent.Controls[4].Text = "密码出错，请确认后输入，剩余密码输入次数" + pincnt.ToString();
                                        }
                                        else if (pincnt == 0)
                                        {
                                            ((TextBox)btn.Parent.Controls[2]).PasswordChar = '\0';

                                            btn.Parent.Controls[2].Text = "";//clear pass
                                            btn.Parent.Controls[2].Text = "请输入密码";
                                            btn.Parent.Controls[2].Font = new Font("黑体", 15.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
                                            btn.Parent.Controls[2].ForeColor = Color.FromArgb(161, 161, 161);

                                            btn.Parent.Controls[4].Text = "密码出错次数过多，签章已被锁定，请联系相关人员解锁";
                                            newunlockform.ShowDialog(this);
                                        }
                                        else if (pincnt == -1)
                                        {
                                            ((TextBox)btn.Parent.Controls[2]).PasswordChar = '\0';

                                            btn.Parent.Controls[2].Text = "";//clear pass
                                            btn.Parent.Controls[2].Text = "请输入密码";
                                            btn.Parent.Controls[2].Font = new Font("黑体", 15.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
                                            btn.Parent.Controls[2].ForeColor = Color.FromArgb(161, 161, 161);

                                            btn.Parent.Controls[4].Text = "电子签章异常，请拔掉电子签章后重新插入";
                                        }
                                        else if (pincnt == -2)
                                        {
                                            ((TextBox)btn.Parent.Controls[2]).PasswordChar = '\0';

                                            btn.Parent.Controls[2].Text = "";//clear pass
                                            btn.Parent.Controls[2].Text = "请输入密码";
                                            btn.Parent.Controls[2].Font = new Font("黑体", 15.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
                                            btn.Parent.Controls[2].ForeColor = Color.FromArgb(161, 161, 161);

                                            btn.Parent.Controls[4].Text = "电子签章驱动异常，请重装电子签章驱动程序后重启电脑";
                                        }
                                    }
                                    else
                                    {
                                        ((TextBox)btn.Parent.Controls[2]).PasswordChar = '\0';

                                        btn.Parent.Controls[2].Text = "";//clear pass
                                        btn.Parent.Controls[2].Text = "请输入密码";
                                        btn.Parent.Controls[2].Font = new Font("黑体", 15.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
                                        btn.Parent.Controls[2].ForeColor = Color.FromArgb(161, 161, 161);
                                        btn.Parent.Controls[4].Text = "密码出错，请确认后输入";
                                    }
                                }
                                else
                                {
                                    //for dll busy cases
                                    ((TextBox)btn.Parent.Controls[2]).PasswordChar = '\0';

                                    btn.Parent.Controls[2].Text = "";//clear pass
                                    btn.Parent.Controls[2].Text = "请输入密码";
                                    btn.Parent.Controls[2].Font = new Font("黑体", 15.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
                                    btn.Parent.Controls[2].ForeColor = Color.FromArgb(161, 161, 161);

                                    btn.Parent.Controls[4].Text = "电子签章异常，请拔掉电子签章后重新插入";
                                }
                            }
                        }
                    }
                }
                else
                {
                    // No usable token list (the query timed out or returned nothing, or a null was
                    // cached): the same error reporting as a failed login.
                    if (btn != null)
                    {
                        mydetector.returnkeyinfo[indexkey].Value[7] = null;
                        btn.Parent.Controls[2].Text = "";//clear pass
                        if (returncode)
                        {
                            // Same retry-count reporting as in the failed-login branch above.
                            int finishedcnt = 0;
                            int finishedindexkey = -1;
                            for (int i = 0; i < mydetector.returnkeyinfo.Count; i++)
                            {
                                if (mydetector.returnkeyinfo[i].Value[2].Contains("飞天"))
                                {
                                    finishedindexkey = i;
                                    finishedcnt++;
                                }
                            }

                            if (finishedcnt == 1 && indexkey == finishedindexkey)
                            {
                                //get pincnt
                                int pincnt = mydetector.PinCnt(mydetector.returnkeyinfo[indexkey].Value[3]);
                                if (pincnt > 0)
                                {
                                    ((TextBox)btn.Parent.Controls[2]).PasswordChar = '\0';

                                    btn.Parent.Controls[2].Text = "";//clear pass
                                    btn.Parent.Controls[2].Text = "请输入密码";
                                    btn.Parent.Controls[2].Font = new Font("黑体", 15.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
                                    btn.Parent.Controls[2].ForeColor = Color.FromArgb(161, 161, 161);

                                    btn.Parent.Controls[4].Text = "密码出错，请确认后输入，剩余密码输入次数" + pincnt.ToString();
                                }
                                else if (pincnt == 0)
                                {
                                    ((TextBox)btn.Parent.Controls[2]).PasswordChar = '\0';

                                    btn.Parent.Controls[2].Text = "";//clear pass
                                    btn.Parent.Controls[2].Text = "请输入密码";
                                    btn.Parent.Controls[2].Font = new Font("黑体", 15.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
                                    btn.Parent.Controls[2].ForeColor = Color.FromArgb(161, 161, 161);

                                    btn.Parent.Controls[4].Text = "密码出错次数过多，签章已被锁定，请联系相关人员解锁";
                                    newunlockform.ShowDialog(this);
                                }
                                else if (pincnt == -1)
                                {
                                    ((TextBox)btn.Parent.Controls[2]).PasswordChar = '\0';

                                    btn.Parent.Controls[2].Text = "";//clear pass
                                    btn.Parent.Controls[2].Text = "请输入密码";
                                    btn.Parent.Controls[2].Font = new Font("黑体", 15.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
                                    btn.Parent.Controls[2].ForeColor = Color.FromArgb(161, 161, 161);

                                    btn.Parent.Controls[4].Text = "电子签章异常，请拔掉电子签章后重新插入";
                                }
                                else if (pincnt == -2)
                                {
                                    ((TextBox)btn.Parent.Controls[2]).PasswordChar = '\0';

                                    btn.Parent.Controls[2].Text = "";//clear pass
                                    btn.Parent.Controls[2].Text = "请输入密码";
                                    btn.Parent.Controls[2].Font = new Font("黑体", 15.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
                                    btn.Parent.Controls[2].ForeColor = Color.FromArgb(161, 161, 161);

                                    btn.Parent.Controls[4].Text = "电子签章驱动异常，请重装电子签章驱动程序后重启电脑";
                                }
                            }
                            else
                            {
                                ((TextBox)btn.Parent.Controls[2]).PasswordChar = '\0';

                                btn.Parent.Controls[2].Text = "";//clear pass
                                btn.Parent.Controls[2].Text = "请输入密码";
                                btn.Parent.Controls[2].Font = new Font("黑体", 15.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
                                btn.Parent.Controls[2].ForeColor = Color.FromArgb(161, 161, 161);
                                btn.Parent.Controls[4].Text = "密码出错，请确认后输入";
                            }
                        }
                        else
                        {
                            //for dll busy cases
                            ((TextBox)btn.Parent.Controls[2]).PasswordChar = '\0';

                            btn.Parent.Controls[2].Text = "";//clear pass
                            btn.Parent.Controls[2].Text = "请输入密码";
                            btn.Parent.Controls[2].Font = new Font("黑体", 15.75F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
                            btn.Parent.Controls[2].ForeColor = Color.FromArgb(161, 161, 161);

                            btn.Parent.Controls[4].Text = "电子签章异常，请拔掉电子签章后重新插入";
                        }
                    }
                }
                this.ResumeLayout();
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
        }

        /// <summary>
        /// Empties every panel including the key tiles, hides pictureBox1 and collapses the table;
        /// used before a full redraw.
        /// </summary>
        private void ClearAllFlowPanels()
        {
            this.tableLayoutPanel2.SuspendLayout();
            this.flowLayoutPanel1.Controls.Clear();
            this.flowLayoutPanel2.Controls.Clear();
            this.flowLayoutPanel3.Controls.Clear();
            this.flowLayoutPanel4.Controls.Clear();
            this.flowLayoutPanel5.Controls.Clear();
            this.pictureBox1.Visible = false;
            settablepayoutpanel100percent();
            this.tableLayoutPanel2.ResumeLayout();
        }

        /// <summary>
        /// Empties only the right-side panels and keeps the key tiles. With nokey true it also
        /// clears the key globals in UTCBsi and shows the no-key picture, which is how removal of
        /// the last key is displayed.
        /// </summary>
        public void ClearRightPanels(Boolean nokey = false)
        {
            this.tableLayoutPanel2.SuspendLayout();
            this.flowLayoutPanel2.Controls.Clear();
            this.flowLayoutPanel3.Controls.Clear();
            this.flowLayoutPanel4.Controls.Clear();
            this.flowLayoutPanel5.Controls.Clear();
            this.pictureBox1.Visible = false;
            settablepayoutpanel100percent();
            if (nokey)
            {
                #region clear global vars

                TalreRex.UTCBsi.ClearKeyGlobalVars();

                #endregion clear global vars

                this.flowLayoutPanel2.AutoScroll = false;
                var picContainer = new PictureBox();
                picContainer.Image = TalreRex.Properties.Resources.组_881;
                picContainer.BorderStyle = BorderStyle.None;
                picContainer.SizeMode = PictureBoxSizeMode.AutoSize;
                picContainer.Dock = DockStyle.None;
                if (this.flowLayoutPanel2.InvokeRequired)
                {
                    this.Invoke(new EventHandler(delegate
                    {
                        this.flowLayoutPanel2.Controls.Add(picContainer);
                    }));
                }
                else
                {
                    this.flowLayoutPanel2.Controls.Add(picContainer);
                }
            }
            this.tableLayoutPanel2.ResumeLayout();
        }

        /// <summary>
        /// Collapsed layout: row 2 and column 0 take 100% and every other row and column 0%.
        /// flowLayoutPanel2 in cell (0,2) then fills the table, while the headers, rules and the
        /// certificate and seal panels vanish. Indexes 0–5 and 0–1 match the six rows and two
        /// columns set in InitializeComponent.
        /// </summary>
        private void settablepayoutpanel100percent()
        {
            this.tableLayoutPanel2.RowStyles[0] = new RowStyle(SizeType.Percent, 0);
            this.tableLayoutPanel2.RowStyles[1] = new RowStyle(SizeType.Percent, 0);
            this.tableLayoutPanel2.RowStyles[2] = new RowStyle(SizeType.Percent, 100);
            this.tableLayoutPanel2.RowStyles[3] = new RowStyle(SizeType.Percent, 0);
            this.tableLayoutPanel2.RowStyles[4] = new RowStyle(SizeType.Percent, 0);
            this.tableLayoutPanel2.RowStyles[5] = new RowStyle(SizeType.Percent, 0);
            this.tableLayoutPanel2.ColumnStyles[0] = new ColumnStyle(SizeType.Percent, 100);
            this.tableLayoutPanel2.ColumnStyles[1] = new ColumnStyle(SizeType.Percent, 0);
        }

        #endregion DoubleBufferOnFormResize
        #region chk

        /// <summary>
        /// Switches the self-check tab between two layouts. With restore false, every row except
        /// row 6 is hidden and a summary card goes into flowLayoutPanel6. With restore true, the
        /// designer row heights return, the card is cleared, the current time is stored as
        /// lastruntime and a rerun button is added to label7. Row indexes 0–9 match the ten rows of
        /// tableLayoutPanel3.
        /// </summary>
        private void TableLayoutPanel3change(Boolean restore = false)
        {
            this.tableLayoutPanel3.SuspendLayout();
            if (!restore)
            {
                this.tableLayoutPanel3.RowStyles[0] = new RowStyle(SizeType.Percent, 0);
                this.tableLayoutPanel3.RowStyles[1] = new RowStyle(SizeType.Percent, 0);
                this.tableLayoutPanel3.RowStyles[2] = new RowStyle(SizeType.Percent, 0);
                this.tableLayoutPanel3.RowStyles[3] = new RowStyle(SizeType.Percent, 0);
                this.tableLayoutPanel3.RowStyles[4] = new RowStyle(SizeType.Percent, 0);
                this.tableLayoutPanel3.RowStyles[5] = new RowStyle(SizeType.Percent, 0);
                this.tableLayoutPanel3.RowStyles[6] = new RowStyle(SizeType.Percent, 100);
                this.tableLayoutPanel3.RowStyles[7] = new RowStyle(SizeType.Percent, 0);
                this.tableLayoutPanel3.RowStyles[8] = new RowStyle(SizeType.Percent, 0);
                this.tableLayoutPanel3.RowStyles[9] = new RowStyle(SizeType.Percent, 0);

                PictureBox pic = new PictureBox();
                pic.Width = 330;
                pic.Height = 260;
                pic.Image = Resources.check001;
                pic.BackColor = Color.Transparent;
                pic.BorderStyle = BorderStyle.None;
                pic.SizeMode = PictureBoxSizeMode.CenterImage;
                pic.Dock = DockStyle.Top;
                // Clicking the card image calls pic_chk_Click, which switches to the full layout;
                // hovering swaps between two images.
                pic.Click += new EventHandler(pic_chk_Click);
                pic.MouseHover += new EventHandler(pic_MouseHover);
                pic.MouseLeave += new EventHandler(pic_MouseLeave);

                PictureBox picContainer = new PictureBox();
                picContainer.Width = 330;
                picContainer.Height = 310;
                picContainer.BorderStyle = BorderStyle.None;
                picContainer.SizeMode = PictureBoxSizeMode.CenterImage;
                picContainer.Dock = DockStyle.Top;
                picContainer.Controls.Add(pic);

                Label chklable1 = new Label();
                // Time since lasttime is shown in days when at least one whole day has passed,
                // otherwise in hours and minutes. Example: 3 days 5 hours ago shows 3 days; 2
                // hours 15 minutes ago shows 2 hours 15 minutes.
                TimeSpan daysleft = (DateTime.Now - Convert.ToDateTime(lasttime));
                if (daysleft.Days > 0)
                {
                    chklable1.Text = "距离上次环境检测已经过了" + daysleft.Days.ToString() + "天";
                }
                else
                {
                    chklable1.Text = "距离上次环境检测已经过了" + daysleft.Hours.ToString() + "小时" + daysleft.Minutes.ToString() + "分";
                }
                chklable1.Height = 30;
                chklable1.TextAlign = ContentAlignment.MiddleCenter;
                chklable1.Font = new Font("黑体", 13F, FontStyle.Bold, GraphicsUnit.Point, (byte)134);
                chklable1.BackColor = Color.Transparent;
                chklable1.Dock = DockStyle.Bottom;
                picContainer.Controls.Add(chklable1);
                PictureBox picContainer2 = new PictureBox();
                picContainer2.Width = 330;
                picContainer2.Height = 330;
                picContainer2.BorderStyle = BorderStyle.None;
                picContainer2.SizeMode = PictureBoxSizeMode.Zoom;
                picContainer2.Controls.Add(picContainer);

                // Centres the 330-pixel card; in the designed 897-pixel panel that is (897 − 330)
                // / 2 = 283 on each side.
                int marginleftright = (flowLayoutPanel6.Width - picContainer2.Width) / 2;
                picContainer2.Margin = new Padding(marginleftright, 100, marginleftright, 100);

                Label chklable2 = new Label();
                chklable2.Text = "请定时检测一下环境，防范招投标等业务时无法签章的问题";
                chklable2.Height = 20;
                chklable2.TextAlign = ContentAlignment.MiddleCenter;
                chklable2.Font = new Font("黑体", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
                chklable2.BackColor = Color.Transparent;
                chklable2.Dock = DockStyle.Bottom;
                picContainer2.Controls.Add(chklable2);

                flowLayoutPanel6.Controls.Add(picContainer2);
            }
            else
            {
                this.tableLayoutPanel3.RowStyles[0] = new RowStyle(SizeType.Absolute, 10);
                this.tableLayoutPanel3.RowStyles[1] = new RowStyle(SizeType.Absolute, 30);
                this.tableLayoutPanel3.RowStyles[2] = new RowStyle(SizeType.Absolute, 20);
                this.tableLayoutPanel3.RowStyles[3] = new RowStyle(SizeType.Absolute, 10);
                this.tableLayoutPanel3.RowStyles[4] = new RowStyle(SizeType.Absolute, 4);
                this.tableLayoutPanel3.RowStyles[5] = new RowStyle(SizeType.Absolute, 40);
                this.tableLayoutPanel3.RowStyles[6] = new RowStyle(SizeType.Absolute, 130);
                this.tableLayoutPanel3.RowStyles[7] = new RowStyle(SizeType.Absolute, 2);
                this.tableLayoutPanel3.RowStyles[8] = new RowStyle(SizeType.Absolute, 40);
                this.tableLayoutPanel3.RowStyles[9] = new RowStyle(SizeType.Percent, 100);
                flowLayoutPanel6.Controls.Clear();
                RegistryKey hklm = Registry.LocalMachine;
                // Reopens the HKLM subkey writable; the constructor creates it on the first run
                // when it is absent.
                RegistryKey softwarekey_hklm = hklm.OpenSubKey(@"SOFTWARE\" + compname, true);
                softwarekey_hklm.SetValue("lastruntime", DateTime.Now.ToString());

                var label7_rechk = new Button();
                label7_rechk.Margin = new Padding(0);
                label7_rechk.FlatStyle = FlatStyle.Flat;
                label7_rechk.FlatAppearance.BorderSize = 0;
                label7_rechk.Width = 90;
                label7_rechk.TextAlign = ContentAlignment.MiddleCenter;
                label7_rechk.Text = string.Empty;
                label7_rechk.ForeColor = Color.White;
                label7_rechk.Font = new Font("黑体", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
                label7_rechk.BackColor = Color.FromArgb(0, 200, 83);
                label7_rechk.AutoSize = true;
                label7_rechk.Cursor = Cursors.Hand;
                label7_rechk.Click += new System.EventHandler(this.Rechk_Click);
                label7_rechk.Dock = DockStyle.Right;
                this.label7.Controls.Add(label7_rechk);
            }
            this.tableLayoutPanel3.ResumeLayout();
        }

        /// <summary>
        /// Puts back the card's normal image when the pointer leaves; hovering shows the alternate
        /// one.
        /// </summary>
        private void pic_MouseLeave(object sender, EventArgs e)
        {
            ((PictureBox)sender).Image = Resources.check001;
        }

        private void pic_MouseHover(object sender, EventArgs e)
        {
            ((PictureBox)sender).Image = Resources.check002;
        }

        #endregion chk

        /// <summary>
        /// Repaints the whole form after any size change, so the owner-drawn tabs and composited
        /// children are redrawn at the new size.
        /// </summary>
        private void CheckUkeyForm_SizeChanged(object sender, EventArgs e)
        {
            this.Refresh();
        }

        /// <summary>
        /// Owner-draws the tab strip: a dark band across the header (tab height plus 3), a 4-pixel
        /// light-grey bar down the left of the page area starting at y + 74 just below the 70-pixel
        /// tabs, and a WhiteSmoke fill behind the selected tab. Each tab's icon is centred in its
        /// rectangle; a 70-pixel tab with a 40-pixel icon draws it at x + 15.
        /// </summary>
        private void tabControl1_DrawItem(object sender, DrawItemEventArgs e)
        {
            e.Graphics.FillRectangle(new SolidBrush(Color.FromArgb(80, 80, 80)),
                                     this.tabControl1.ClientRectangle.X,
                                     this.tabControl1.ClientRectangle.Y,
                                     this.tabControl1.ClientRectangle.Width,
                                     this.tabControl1.ItemSize.Height + 3);
            e.Graphics.FillRectangle(new SolidBrush(Color.LightGray), this.tabControl1.ClientRectangle.X, this.tabControl1.ClientRectangle.Y + 74, 4, this.tabControl1.ClientRectangle.Height - this.tabControl1.ItemSize.Height - 8);

            Rectangle tp1 = this.tabControl1.GetTabRect(0);
            Rectangle tp2 = new Rectangle();
            Rectangle tp3 = new Rectangle();
            // Rectangles of hidden tabs stay empty, because GetTabRect is called only for pages
            // that were kept.
            if (showtabpage2)
                tp2 = this.tabControl1.GetTabRect(1);
            if (showtabpage3)
                tp3 = this.tabControl1.GetTabRect(2);

            if (this.tabControl1.SelectedIndex == 0)
            {
                e.Graphics.FillRectangle(new SolidBrush(Color.WhiteSmoke), tp1);
            }
            else if (1 == this.tabControl1.SelectedIndex && showtabpage2)
            {
                e.Graphics.FillRectangle(new SolidBrush(Color.WhiteSmoke), tp2);
            }
            else if (2 == this.tabControl1.SelectedIndex && showtabpage3)
            {
                e.Graphics.FillRectangle(new SolidBrush(Color.WhiteSmoke), tp3);
            }
            // The selected tab gets its active icon. The other tabs get their normal icon, with
            // the colour of pixel (10,10) of the active icon made transparent.
            if (this.tabControl1.SelectedIndex == 0)
            {
                Bitmap bt = Resources.tab2_a;
                e.Graphics.DrawImageUnscaled(bt, tp1.X + (tp1.Width - Resources.tab2_a.Width) / 2,
            tp1.Y + (tp1.Height - Resources.tab2_a.Height) / 2);
                if (this.showtabpage2)
                {
                    Bitmap bt1 = Resources.tab1;
                    bt1.MakeTransparent(bt.GetPixel(10, 10));
                    e.Graphics.DrawImageUnscaled(bt1, tp2.X + (tp2.Width - Resources.tab1.Width) / 2,
                tp2.Y + (tp2.Height - Resources.tab1.Height) / 2);
                }
                if (this.showtabpage3)
                {
                    Bitmap bt1 = Resources.tab3;
                    bt1.MakeTransparent(bt.GetPixel(10, 10));
                    e.Graphics.DrawImageUnscaled(bt1, tp3.X + (tp3.Width - Resources.tab3.Width) / 2,
                tp3.Y + (tp3.Height - Resources.tab3.Height) / 2);
                }
            }
            else if (this.tabControl1.SelectedIndex == 1 && this.showtabpage2)
            {
                Bitmap bt1 = Resources.tab1_a;
                e.Graphics.DrawImageUnscaled(bt1, tp2.X + (tp2.Width - Resources.tab1_a.Width) / 2,
                tp2.Y + (tp2.Height - Resources.tab1_a.Height) / 2);
                Bitmap bt = Resources.tab2;
                bt.MakeTransparent(bt1.GetPixel(10, 10));
                e.Graphics.DrawImageUnscaled(bt, tp1.X + (tp1.Width - Resources.tab2.Width) / 2,
            tp1.Y + (tp1.Height - Resources.tab2.Height) / 2);
                if (this.showtabpage3)
                {
                    Bitmap bt2 = Resources.tab3;
                    bt2.MakeTransparent(bt1.GetPixel(10, 10));
                    e.Graphics.DrawImageUnscaled(bt2, tp3.X + (tp3.Width - Resources.tab3.Width) / 2,
                tp3.Y + (tp3.Height - Resources.tab3.Height) / 2);
                }
            }
            else if (this.tabControl1.SelectedIndex == 2 && this.showtabpage3)
            {
                Bitmap bt1 = Resources.tab3_a;
                e.Graphics.DrawImageUnscaled(bt1, tp3.X + (tp3.Width - Resources.tab3_a.Width) / 2,
                tp3.Y + (tp3.Height - Resources.tab3_a.Height) / 2);
                Bitmap bt = Resources.tab2;
                bt.MakeTransparent(bt1.GetPixel(10, 10));
                e.Graphics.DrawImageUnscaled(bt, tp1.X + (tp1.Width - Resources.tab2.Width) / 2,
                tp1.Y + (tp1.Height - Resources.tab2.Height) / 2);
                Bitmap bt2 = Resources.tab1;
                bt2.MakeTransparent(bt1.GetPixel(10, 10));
                e.Graphics.DrawImageUnscaled(bt2, tp2.X + (tp2.Width - Resources.tab1.Width) / 2,
            tp2.Y + (tp2.Height - Resources.tab1.Height) / 2);
            }
        }

        #region ForSelfCheck

        /// <summary>
        /// Updates the self-check status texts. While checking, label7 shows a progress text,
        /// label10 the problems found so far, and the first button in label7 becomes a red cancel
        /// button. Once finished, the texts give the total of totalpiccnt items and the problem
        /// count, and the button turns green. Example: a finished run with 2 problems reports 6
        /// items checked and 2 problems.
        /// </summary>
        private void recheckbutton()
        {
            if (this.label7.Controls[0].InvokeRequired || this.label7.InvokeRequired)
            {
                this.Invoke(new EventHandler
                    (delegate
                    {
                        if (onchecking)
                        {
                            this.label7.Text = "正在检测：电子签章能否正常使用";
                            label10.Text = "已发现" + problemcnt.ToString() + "项问题，请耐心等待检测结束后修复";
                            this.label7.Controls[0].Text = "取消检测";
                            this.label7.Controls[0].BackColor = Color.FromArgb(239, 84, 84);
                        }
                        else
                        {
                            this.label7.Text = "检测完成";

                            if (problemcnt > 0)
                            {
                                label10.Text = "共检测" + totalpiccnt.ToString() + "项，" + "发现" + problemcnt.ToString() + "项问题，需要修复";
                            }
                            else
                            {
                                label10.Text = "共检测" + totalpiccnt.ToString() + "项，没有发现问题";
                            }

                            label7.Controls[0].Text = "重新检测";
                            this.label7.Controls[0].BackColor = Color.FromArgb(0, 200, 83);
                        }
                    }));
            }
            else
            {
                if (onchecking)
                {
                    this.label7.Text = "正在检测：电子签章能否正常使用";
                    label10.Text = "已发现" + problemcnt.ToString() + "项问题，请耐心等待检测结束后修复";
                    this.label7.Controls[0].Text = "取消检测";
                    this.label7.Controls[0].BackColor = Color.FromArgb(239, 84, 84);
                }
                else
                {
                    this.label7.Text = "检测完成";

                    label10.Text = "共检测" + totalpiccnt.ToString() + "项，" + "发现" + problemcnt.ToString() + "项问题，需要修复";

                    label7.Controls[1].Text = "重新检测";
                    this.label7.Controls[1].BackColor = Color.FromArgb(0, 200, 83);
                }
            }
        }

        /// <summary>
        /// Sets the self-check progress bar, marshalled to the UI thread when needed. The value
        /// must lie within the bar's Minimum and Maximum (0–100 unless changed), or the setter
        /// throws.
        /// </summary>
        private void changeprogressbar(int per)
        {
            if (this.progressBar1.InvokeRequired)
            {
                this.Invoke(new EventHandler(delegate
                {
                    progressBar1.Value = per;
                }));
            }
            else
            {
                this.progressBar1.Value = per;
            }
        }

        /// <summary>
        /// Builds one self-check tile (a 90-pixel icon with a caption below) and places it by
        /// state. An unfinished check goes into mypanel and a finished passed check into
        /// flowLayoutPanel7. A finished failed check is taller, gets an orange details button and
        /// goes into flowLayoutPanel6. Once a check is finished, mypanel is not used.
        /// </summary>
        private void AddPicControlForSysChk(FlowLayoutPanel mypanel, Bitmap bitmap, string text, Boolean checkfinished = false, Boolean checkresult = false, string errormsg = "")
        {
            PictureBox pic = new PictureBox();
            pic.Image = bitmap;
            pic.Height = 80;
            pic.Width = 90;
            pic.BackColor = Color.Transparent;
            pic.BorderStyle = BorderStyle.None;
            pic.SizeMode = PictureBoxSizeMode.CenterImage;
            pic.Dock = DockStyle.Top;

            PictureBox picContainer = new PictureBox();
            picContainer.Width = 90;
            picContainer.Height = 110;
            picContainer.BorderStyle = BorderStyle.None;
            picContainer.SizeMode = PictureBoxSizeMode.CenterImage;
            picContainer.Dock = DockStyle.Top;
            picContainer.Controls.Add(pic);

            Label chklable0 = new Label();
            chklable0.Text = text;
            chklable0.TextAlign = ContentAlignment.MiddleCenter;
            chklable0.Font = new Font("黑体", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
            chklable0.BackColor = Color.Transparent;
            chklable0.Dock = DockStyle.Bottom;

            picContainer.Controls.Add(chklable0);

            PictureBox picContainerContainer = new PictureBox();
            picContainerContainer.Width = picContainer.Width;
            picContainerContainer.BorderStyle = BorderStyle.None;
            picContainerContainer.SizeMode = PictureBoxSizeMode.Zoom;
            picContainerContainer.Controls.Add(picContainer);
            // Default spacing fits five tiles per row; in an 897-pixel panel, ((897 − 450) / 5) /
            // 2 = 44 pixels on each side of a tile.
            int marginleftright = ((mypanel.Width - picContainerContainer.Width * 5) / 5) / 2;
            picContainerContainer.Margin = new Padding(marginleftright, 10, marginleftright, 10);

            if (checkfinished == false || checkresult)
            {
                picContainerContainer.Height = 110;
                if (checkfinished == false)
                {
                    if (mypanel.InvokeRequired)
                    {
                        this.Invoke(new EventHandler(delegate
                        {
                            mypanel.Controls.Add(picContainerContainer);
                        }));
                    }
                    else
                    {
                        mypanel.Controls.Add(picContainerContainer);
                    }
                }
                else
                {
                    if (checkresult)
                    {
                        // Passed tiles are spread by the number of passed checks instead; with
                        // noproblemcnt 3 and 897 pixels, ((897 − 270) / 3) / 2 = 104 on each side.
                        marginleftright = ((mypanel.Width - picContainerContainer.Width * this.noproblemcnt) / this.noproblemcnt) / 2;
                        picContainerContainer.Margin = new Padding(marginleftright, 10, marginleftright, 10);
                        if (flowLayoutPanel7.InvokeRequired)
                        {
                            flowLayoutPanel7.Invoke(new EventHandler(delegate
                            {
                                flowLayoutPanel7.Controls.Add(picContainerContainer);
                            }));
                        }
                        else
                        {
                            flowLayoutPanel7.Controls.Add(picContainerContainer);
                        }
                    }
                }
            }
            else
            {
                picContainerContainer.Height = 140;
                picContainerContainer.Width = 90;
                Button detail = new Button();
                detail.Margin = new Padding(0);
                detail.FlatStyle = FlatStyle.Flat;
                detail.FlatAppearance.BorderSize = 0;
                detail.Width = 90;
                detail.Text = "查看详情";
                detail.ForeColor = Color.White;
                detail.Font = new Font("黑体", 9F, FontStyle.Regular, GraphicsUnit.Point, (byte)134);
                detail.BackColor = Color.FromArgb(255, 171, 0);
                detail.AutoSize = true;
                detail.Cursor = Cursors.Hand;
                // The lambda captures errormsg, so each details button shows its own check's
                // message.
                detail.Click += (object x, EventArgs y) =>
                {
                    this.repair_Click(errormsg);
                };
                detail.Dock = DockStyle.Bottom;

                picContainerContainer.Controls.Add(detail);

                if (this.flowLayoutPanel6.InvokeRequired)
                {
                    this.Invoke(new EventHandler(delegate
                    {
                        this.flowLayoutPanel6.Controls.Add(picContainerContainer);
                    }));
                }
                else
                {
                    this.flowLayoutPanel6.Controls.Add(picContainerContainer);
                }
            }
        }

        private void repair_Click(string errormsg)
        {
            MessageBox.Show(errormsg, "详细信息", MessageBoxButtons.OK);
        }

        /// <summary>
        /// Rerun button handler. During a check it stops the stopwatch and clears onchecking only
        /// when the millisecond component of the elapsed time exceeds 100. When idle it empties
        /// both result panels.
        /// </summary>
        private void Rechk_Click(object sender, EventArgs e)
        {
            if (this.onchecking)
            {
                this.sw.Stop();
                if (this.sw.Elapsed.Milliseconds > 100)
                {
                    this.onchecking = false;
                }
            }
            else
            {
                this.flowLayoutPanel6.Controls.Clear();
                this.flowLayoutPanel7.Controls.Clear();
            }
        }

        /// <summary>
        /// Asks wininet whether the system reports an internet connection; the connection-type
        /// flags are discarded.
        /// </summary>
        private bool isConnected()
        {
            int connectionstatuscode = 0;
            return InternetGetConnectedState(out connectionstatuscode, 0);
        }

        /// <summary>
        /// Always reports installed, with an empty version string.
        /// </summary>
        private Boolean OfficeIsInstall(out string OfficeVersion)
        {
            OfficeVersion = "";
            return true;
        }

        /// <summary>
        /// Always reports installed, with an empty version string.
        /// </summary>
        private Boolean WpsIsInstall(out string WpsVersion)
        {
            WpsVersion = "";
            return true;
        }

        /// <summary>
        /// Returns an empty list.
        /// </summary>
        private List<String> GetBrowsers()
        {
            List<String> browsers = new List<string>();
            return browsers;
        }

        [DllImport("wininet.dll", EntryPoint = "InternetGetConnectedState")]
        private static extern bool InternetGetConnectedState(out int connectionDescription, int reservedValue);

        /// <summary>
        /// Maps the OS major.minor version to a name; versions not listed, such as 6.3, return an
        /// empty string.
        /// </summary>
        private string GetOSystem()
        {
            string strplatform = "";
            string strsystemVer = Environment.OSVersion.Version.Major.ToString() + "." + Environment.OSVersion.Version.Minor.ToString();
            switch (strsystemVer)
            {
                case "5.0":
                    strplatform = "Windows2000";
                    break;

                case "5.1":
                    strplatform = "WindowsXP";
                    break;

                case "5.2":
                    strplatform = "Windows2003";
                    break;

                case "6.0":
                    strplatform = "Windows2008";
                    break;

                case "6.1":
                    strplatform = "Windows7";
                    break;

                case "6.2":
                    strplatform = "Windows8.OrWindows8.1";
                    break;

                case "10.0":
                    strplatform = "Windows10";
                    break;
            }
            return strplatform;
        }
        #endregion ForSelfCheck

        #region 工具小工具

        /// <summary>
        /// Starts the verification tool from a path relative to the current working directory,
        /// which need not be the executable's folder. A message box reports when the file is
        /// absent.
        /// </summary>
        private void pictureBox7_Click(object sender, EventArgs e)
        {
            if (File.Exists(".\\SignVerify\\SignVerifyFile.exe"))
            {
                System.Diagnostics.Process.Start(".\\SignVerify\\SignVerifyFile.exe");
            }
            else
            {
                MessageBox.Show("打开工具箱出错，找不到相关文件", "打开工具箱出错", MessageBoxButtons.OK);
            }
        }

        #endregion 工具小工具
        #region 界面闪烁

        //大分辨率时由于customControls闪烁
        protected override CreateParams CreateParams
        {
            get
            {
                // With this extended style, Windows paints the form and all its descendants bottom
                // to top into one off-screen buffer, so overlapping child controls appear without
                // intermediate redraws.
                CreateParams cp = base.CreateParams;
                cp.ExStyle = cp.ExStyle | 0x02000000;    // Turn on WS_EX_COMPOSITED
                return cp;
            }
        }

        /// <summary>
        /// When the previous recorded size was 1×1 and the table is in its collapsed layout (rows
        /// 0, 1, 3, 4 and 5 at zero height), the collapsed styles are reapplied and the form
        /// repainted. The current size is recorded on every call.
        /// </summary>
        private void CheckUkeyForm_Resize(object sender, EventArgs e)
        {
            if (this.lastwidth == 1 && this.lastheight == 1)
            {
                if (this.tableLayoutPanel2.RowStyles[0].Height == 0 && this.tableLayoutPanel2.RowStyles[1].Height == 0
                    && this.tableLayoutPanel2.RowStyles[3].Height == 0 && this.tableLayoutPanel2.RowStyles[4].Height == 0
                    && this.tableLayoutPanel2.RowStyles[5].Height == 0)
                {
                    settablepayoutpanel100percent();
                    this.Refresh();
                }
            }
            this.lastwidth = this.Size.Width;
            this.lastheight = this.Size.Height;
        }

        #endregion 界面闪烁

        /// <summary>
        /// Opens a fixed website through the shell; a failure is logged and reported in a message
        /// box.
        /// </summary>
        private void label11_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("www.baidu.com");
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex.ToString());
                MessageBox.Show("网页打开失败");
            }
        }

        #region close daemon then open daemon

        /// <summary>
        /// Starts the application executable from the InstallPath value under HKCU
        /// SOFTWARE\compname, through the shell. Without the key or value the path is just a
        /// backslash and the executable name, which resolves against the root of the current drive.
        /// A failed start is logged.
        /// </summary>
        internal void StartDaemon()
        {
            try
            {
                string currentversion = string.Empty;
                RegistryKey key1 = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\" + compname, true);
                if (key1 != null)
                {
                    currentversion = (string)key1.GetValue("InstallPath", string.Empty);
                }
                Process pNew = new Process();
                pNew.StartInfo.UseShellExecute = true;
                pNew.StartInfo.FileName = currentversion + "\\TalreRex.exe";
                pNew.Start();
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
        }

        #endregion

        #region Designer

        /// <summary>
        /// Designer container for components; Dispose releases it when it is set.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private TabPage tabPage3;
        private TableLayoutPanel tableLayoutPanel4;
        private Panel panel8;
        private PictureBox pictureBox6;
        private Label label13;
        private TableLayoutPanel tableLayoutPanel5;
        private PictureBox pictureBox7;
        private TableLayoutPanel tableLayoutPanel6;
        private Label label14;
        private Label label15;
        private TabPage tabPage2;
        private TableLayoutPanel tableLayoutPanel3;
        private Label label7;
        private Label label9;
        public FlowLayoutPanel flowLayoutPanel6;
        private ProgressBar progressBar1;
        private Label label10;
        private Panel panel5;
        private Label label8;
        private PictureBox pictureBox5;
        private FlowLayoutPanel flowLayoutPanel7;
        private TabPage tabPage1;
        private TableLayoutPanel tableLayoutPanel1;
        private FlowLayoutPanel flowLayoutPanel1;
        public TableLayoutPanel tableLayoutPanel2;
        private FlowLayoutPanel flowLayoutPanel2;
        private FlowLayoutPanel flowLayoutPanel4;
        private FlowLayoutPanel flowLayoutPanel5;
        private Panel panel1;
        private Label label1;
        private PictureBox pictureBox1;
        private Panel panel2;
        private Label label2;
        private PictureBox pictureBox2;
        private Panel panel3;
        private Label label3;
        private PictureBox pictureBox3;
        private Panel panel4;
        private Label label4;
        private PictureBox pictureBox4;
        private TableLayoutPanel tableLayoutPanel7;
        private FlowLayoutPanel flowLayoutPanel3;
        private Label label16;
        private PictureBox pictureBox8;
        private PictureBox pictureBox9;
        private PictureBox pictureBox10;
        private PictureBox pictureBox11;
        private FullTabControl tabControl1;
        private Panel panel6;
        private PictureBox pictureBox12;
        private Label label5;
        private TableLayoutPanel tableLayoutPanel8;
        private Label label6;
        private PictureBox pictureBox14;

        /// <summary>
        /// Standard disposal: the components container is released only when disposing is true,
        /// then the base form disposes itself.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-generated layout that other methods' indexes depend on. tableLayoutPanel2 has 6
        /// rows and 2 columns, with flowLayoutPanel2 in cell (0,2), certificates in (0,5) and seals
        /// in (1,5). tableLayoutPanel3 has 10 rows, with flowLayoutPanel6 in row 6. tabControl1
        /// uses fixed 70×70 owner-drawn tabs, which the DrawItem handler's offsets assume.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CheckUkeyForm));
            this.tabPage3 = new TabPage();
            this.tableLayoutPanel4 = new TableLayoutPanel();
            this.panel8 = new Panel();
            this.pictureBox6 = new PictureBox();
            this.label13 = new Label();
            this.tableLayoutPanel5 = new TableLayoutPanel();
            this.pictureBox7 = new PictureBox();
            this.tableLayoutPanel6 = new TableLayoutPanel();
            this.label14 = new Label();
            this.label15 = new Label();
            this.tabPage2 = new TabPage();
            this.tableLayoutPanel3 = new TableLayoutPanel();
            this.label7 = new Label();
            this.label9 = new Label();
            this.flowLayoutPanel6 = new FlowLayoutPanel();
            this.progressBar1 = new ProgressBar();
            this.label10 = new Label();
            this.panel5 = new Panel();
            this.label8 = new Label();
            this.pictureBox5 = new PictureBox();
            this.flowLayoutPanel7 = new FlowLayoutPanel();
            this.tabPage1 = new TabPage();
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.flowLayoutPanel2 = new FlowLayoutPanel();
            this.flowLayoutPanel4 = new FlowLayoutPanel();
            this.flowLayoutPanel5 = new FlowLayoutPanel();
            this.panel1 = new Panel();
            this.label1 = new Label();
            this.pictureBox1 = new PictureBox();
            this.panel2 = new Panel();
            this.label2 = new Label();
            this.pictureBox2 = new PictureBox();
            this.panel3 = new Panel();
            this.label3 = new Label();
            this.pictureBox3 = new PictureBox();
            this.panel4 = new Panel();
            this.label4 = new Label();
            this.pictureBox4 = new PictureBox();
            this.tableLayoutPanel7 = new TableLayoutPanel();
            this.flowLayoutPanel3 = new FlowLayoutPanel();
            this.label16 = new Label();
            this.pictureBox8 = new PictureBox();
            this.pictureBox9 = new PictureBox();
            this.pictureBox10 = new PictureBox();
            this.pictureBox11 = new PictureBox();
            this.tabControl1 = new FullTabControl();
            this.panel6 = new Panel();
            this.pictureBox12 = new PictureBox();
            this.label5 = new Label();
            this.tableLayoutPanel8 = new TableLayoutPanel();
            this.pictureBox14 = new PictureBox();
            this.label6 = new Label();
            this.tabPage3.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.panel8.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox6)).BeginInit();
            this.tableLayoutPanel5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox7)).BeginInit();
            this.tableLayoutPanel6.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.panel5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox5)).BeginInit();
            this.tabPage1.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).BeginInit();
            this.panel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).BeginInit();
            this.tableLayoutPanel7.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox8)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox9)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox10)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox11)).BeginInit();
            this.tabControl1.SuspendLayout();
            this.panel6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox12)).BeginInit();
            this.tableLayoutPanel8.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox14)).BeginInit();
            this.SuspendLayout();
            //
            // tabPage3
            //
            this.tabPage3.Controls.Add(this.tableLayoutPanel4);
            this.tabPage3.Location = new Point(1, 72);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Size = new Size(897, 528);
            this.tabPage3.TabIndex = 3;
            this.tabPage3.Text = "tabPage3";
            this.tabPage3.UseVisualStyleBackColor = true;
            //
            // tableLayoutPanel4
            //
            this.tableLayoutPanel4.BackColor = Color.White;
            this.tableLayoutPanel4.ColumnCount = 3;
            this.tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 300F));
            this.tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 300F));
            this.tableLayoutPanel4.ColumnStyles.Add(new ColumnStyle());
            this.tableLayoutPanel4.Controls.Add(this.panel6, 1, 0);
            this.tableLayoutPanel4.Controls.Add(this.panel8, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.tableLayoutPanel5, 0, 1);
            this.tableLayoutPanel4.Controls.Add(this.tableLayoutPanel8, 1, 1);
            this.tableLayoutPanel4.Dock = DockStyle.Fill;
            this.tableLayoutPanel4.Location = new Point(0, 0);
            this.tableLayoutPanel4.Margin = new Padding(0);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            this.tableLayoutPanel4.Padding = new Padding(10);
            this.tableLayoutPanel4.RowCount = 3;
            this.tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanel4.RowStyles.Add(new RowStyle(SizeType.Absolute, 70F));
            this.tableLayoutPanel4.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel4.Size = new Size(897, 528);
            this.tableLayoutPanel4.TabIndex = 0;
            //
            // panel8
            //
            this.panel8.Controls.Add(this.pictureBox6);
            this.panel8.Controls.Add(this.label13);
            this.panel8.Dock = DockStyle.Fill;
            this.panel8.Location = new Point(10, 10);
            this.panel8.Margin = new Padding(0);
            this.panel8.Name = "panel8";
            this.panel8.Size = new Size(300, 30);
            this.panel8.TabIndex = 0;
            //
            // pictureBox6
            //
            this.pictureBox6.Dock = DockStyle.Left;
            this.pictureBox6.Image = TalreRex.Properties.Resources.矩形_168_拷贝;
            this.pictureBox6.Location = new Point(0, 0);
            this.pictureBox6.Margin = new Padding(0);
            this.pictureBox6.Name = "pictureBox6";
            this.pictureBox6.Size = new Size(14, 30);
            this.pictureBox6.SizeMode = PictureBoxSizeMode.CenterImage;
            this.pictureBox6.TabIndex = 1;
            this.pictureBox6.TabStop = false;
            //
            // label13
            //
            this.label13.Dock = DockStyle.Fill;
            this.label13.Font = new Font("黑体", 13F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.label13.Location = new Point(0, 0);
            this.label13.Margin = new Padding(0);
            this.label13.Name = "label13";
            this.label13.Padding = new Padding(15, 0, 0, 0);
            this.label13.Size = new Size(300, 30);
            this.label13.TabIndex = 0;
            this.label13.Text = "实用工具";
            this.label13.TextAlign = ContentAlignment.MiddleLeft;
            //
            // tableLayoutPanel5
            //
            this.tableLayoutPanel5.ColumnCount = 2;
            this.tableLayoutPanel5.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            this.tableLayoutPanel5.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel5.Controls.Add(this.pictureBox7, 0, 0);
            this.tableLayoutPanel5.Controls.Add(this.tableLayoutPanel6, 1, 0);
            this.tableLayoutPanel5.Dock = DockStyle.Fill;
            this.tableLayoutPanel5.Location = new Point(10, 50);
            this.tableLayoutPanel5.Margin = new Padding(0, 10, 0, 0);
            this.tableLayoutPanel5.Name = "tableLayoutPanel5";
            this.tableLayoutPanel5.RowCount = 1;
            this.tableLayoutPanel5.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel5.Size = new Size(300, 60);
            this.tableLayoutPanel5.TabIndex = 1;
            //
            // pictureBox7
            //
            this.pictureBox7.BackColor = Color.Transparent;
            this.pictureBox7.Image = TalreRex.Properties.Resources.圆角矩形_40;
            this.pictureBox7.Location = new Point(0, 0);
            this.pictureBox7.Margin = new Padding(0);
            this.pictureBox7.Name = "pictureBox7";
            this.pictureBox7.Size = new Size(60, 60);
            this.pictureBox7.TabIndex = 0;
            this.pictureBox7.TabStop = false;
            this.pictureBox7.Click += new System.EventHandler(this.pictureBox7_Click);
            //
            // tableLayoutPanel6
            //
            this.tableLayoutPanel6.ColumnCount = 1;
            this.tableLayoutPanel6.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel6.Controls.Add(this.label14, 0, 0);
            this.tableLayoutPanel6.Controls.Add(this.label15, 0, 1);
            this.tableLayoutPanel6.Dock = DockStyle.Fill;
            this.tableLayoutPanel6.Location = new Point(60, 0);
            this.tableLayoutPanel6.Margin = new Padding(0, 0, 20, 0);
            this.tableLayoutPanel6.Name = "tableLayoutPanel6";
            this.tableLayoutPanel6.RowCount = 2;
            this.tableLayoutPanel6.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel6.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tableLayoutPanel6.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel6.Size = new Size(220, 60);
            this.tableLayoutPanel6.TabIndex = 1;
            //
            // label14
            //
            this.label14.AutoSize = true;
            this.label14.Dock = DockStyle.Fill;
            this.label14.Font = new Font("黑体", 13F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.label14.Location = new Point(3, 0);
            this.label14.Name = "label14";
            this.label14.Size = new Size(214, 30);
            this.label14.TabIndex = 0;
            this.label14.Text = "加解密小工具";
            this.label14.TextAlign = ContentAlignment.MiddleLeft;
            //
            // label15
            //
            this.label15.AutoSize = true;
            this.label15.Dock = DockStyle.Fill;
            this.label15.Font = new Font("黑体", 13F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.label15.Location = new Point(3, 30);
            this.label15.Name = "label15";
            this.label15.Size = new Size(214, 30);
            this.label15.TabIndex = 1;
            this.label15.Text = "用于加密/解密文档的小工具";
            this.label15.TextAlign = ContentAlignment.MiddleLeft;
            //
            // tabPage2
            //
            this.tabPage2.BackColor = Color.Transparent;
            this.tabPage2.Controls.Add(this.tableLayoutPanel3);
            this.tabPage2.Location = new Point(1, 72);
            this.tabPage2.Margin = new Padding(0);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Size = new Size(897, 528);
            this.tabPage2.TabIndex = 2;
            this.tabPage2.Text = "tabPage2";
            //
            // tableLayoutPanel3
            //
            this.tableLayoutPanel3.BackColor = Color.FromArgb(229, 249, 237);
            this.tableLayoutPanel3.ColumnCount = 1;
            this.tableLayoutPanel3.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel3.Controls.Add(this.label7, 0, 1);
            this.tableLayoutPanel3.Controls.Add(this.label9, 0, 8);
            this.tableLayoutPanel3.Controls.Add(this.flowLayoutPanel6, 0, 6);
            this.tableLayoutPanel3.Controls.Add(this.progressBar1, 0, 4);
            this.tableLayoutPanel3.Controls.Add(this.label10, 0, 2);
            this.tableLayoutPanel3.Controls.Add(this.panel5, 0, 5);
            this.tableLayoutPanel3.Controls.Add(this.pictureBox5, 0, 7);
            this.tableLayoutPanel3.Controls.Add(this.flowLayoutPanel7, 0, 9);
            this.tableLayoutPanel3.Dock = DockStyle.Fill;
            this.tableLayoutPanel3.Location = new Point(0, 0);
            this.tableLayoutPanel3.Margin = new Padding(0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 10;
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Absolute, 10F));
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Absolute, 10F));
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Absolute, 4F));
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Absolute, 130F));
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Absolute, 2F));
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));
            this.tableLayoutPanel3.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel3.Size = new Size(897, 528);
            this.tableLayoutPanel3.TabIndex = 0;
            //
            // label7
            //
            this.label7.AutoSize = true;
            this.label7.BackColor = Color.FromArgb(229, 249, 237);
            this.label7.Dock = DockStyle.Fill;
            this.label7.Font = new Font("黑体", 10.5F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            this.label7.Location = new Point(20, 10);
            this.label7.Margin = new Padding(20, 0, 20, 0);
            this.label7.Name = "label7";
            this.label7.Size = new Size(857, 30);
            this.label7.TabIndex = 0;
            //
            // label9
            //
            this.label9.BackColor = Color.White;
            this.label9.Dock = DockStyle.Fill;
            this.label9.Font = new Font("黑体", 10.5F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            this.label9.Location = new Point(0, 246);
            this.label9.Margin = new Padding(0);
            this.label9.Name = "label9";
            this.label9.Padding = new Padding(50, 0, 0, 0);
            this.label9.Size = new Size(897, 40);
            this.label9.TabIndex = 2;
            this.label9.TextAlign = ContentAlignment.MiddleLeft;
            //
            // flowLayoutPanel6
            //
            this.flowLayoutPanel6.BackColor = Color.White;
            this.flowLayoutPanel6.Dock = DockStyle.Fill;
            this.flowLayoutPanel6.Location = new Point(0, 114);
            this.flowLayoutPanel6.Margin = new Padding(0);
            this.flowLayoutPanel6.Name = "flowLayoutPanel6";
            this.flowLayoutPanel6.Size = new Size(897, 130);
            this.flowLayoutPanel6.TabIndex = 3;
            //
            // progressBar1
            //
            this.progressBar1.BackColor = Color.FromArgb(0, 200, 83);
            this.progressBar1.Dock = DockStyle.Fill;
            this.progressBar1.Location = new Point(0, 70);
            this.progressBar1.Margin = new Padding(0);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new Size(897, 4);
            this.progressBar1.Style = ProgressBarStyle.Continuous;
            this.progressBar1.TabIndex = 5;
            //
            // label10
            //
            this.label10.AutoSize = true;
            this.label10.Dock = DockStyle.Fill;
            this.label10.Location = new Point(20, 40);
            this.label10.Margin = new Padding(20, 0, 0, 0);
            this.label10.Name = "label10";
            this.label10.Size = new Size(877, 20);
            this.label10.TabIndex = 6;
            //
            // panel5
            //
            this.panel5.BackColor = Color.White;
            this.panel5.Controls.Add(this.label8);
            this.panel5.Dock = DockStyle.Fill;
            this.panel5.Location = new Point(0, 74);
            this.panel5.Margin = new Padding(0);
            this.panel5.Name = "panel5";
            this.panel5.Size = new Size(897, 40);
            this.panel5.TabIndex = 7;
            //
            // label8
            //
            this.label8.BackColor = Color.White;
            this.label8.Dock = DockStyle.Fill;
            this.label8.Font = new Font("黑体", 10.5F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(134)));
            this.label8.Location = new Point(0, 0);
            this.label8.Margin = new Padding(0);
            this.label8.Name = "label8";
            this.label8.Padding = new Padding(50, 0, 0, 0);
            this.label8.Size = new Size(897, 40);
            this.label8.TabIndex = 2;
            this.label8.TextAlign = ContentAlignment.MiddleLeft;
            //
            // pictureBox5
            //
            this.pictureBox5.BackColor = Color.White;
            this.pictureBox5.Dock = DockStyle.Fill;
            this.pictureBox5.Image = TalreRex.Properties.Resources.line_all;
            this.pictureBox5.Location = new Point(0, 244);
            this.pictureBox5.Margin = new Padding(0);
            this.pictureBox5.Name = "pictureBox5";
            this.pictureBox5.Padding = new Padding(20, 0, 20, 0);
            this.pictureBox5.Size = new Size(897, 2);
            this.pictureBox5.SizeMode = PictureBoxSizeMode.StretchImage;
            this.pictureBox5.TabIndex = 8;
            this.pictureBox5.TabStop = false;
            //
            // flowLayoutPanel7
            //
            this.flowLayoutPanel7.BackColor = Color.White;
            this.flowLayoutPanel7.Dock = DockStyle.Fill;
            this.flowLayoutPanel7.Location = new Point(0, 286);
            this.flowLayoutPanel7.Margin = new Padding(0);
            this.flowLayoutPanel7.Name = "flowLayoutPanel7";
            this.flowLayoutPanel7.Size = new Size(897, 242);
            this.flowLayoutPanel7.TabIndex = 9;
            //
            // tabPage1
            //
            this.tabPage1.BackColor = Color.Transparent;
            this.tabPage1.Controls.Add(this.tableLayoutPanel1);
            this.tabPage1.ImageIndex = 0;
            this.tabPage1.Location = new Point(1, 72);
            this.tabPage1.Margin = new Padding(0);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Size = new Size(897, 528);
            this.tabPage1.TabIndex = 0;
            //
            // tableLayoutPanel1
            //
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.BackColor = Color.White;
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 70F));
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 1, 0);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new Point(0, 0);
            this.tableLayoutPanel1.Margin = new Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new Size(897, 528);
            this.tableLayoutPanel1.TabIndex = 5;
            //
            // flowLayoutPanel1
            //
            this.flowLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel1.BackColor = Color.LightGray;
            this.flowLayoutPanel1.Dock = DockStyle.Fill;
            this.flowLayoutPanel1.FlowDirection = FlowDirection.TopDown;
            this.flowLayoutPanel1.Location = new Point(0, 0);
            this.flowLayoutPanel1.Margin = new Padding(0);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new Size(70, 528);
            this.flowLayoutPanel1.TabIndex = 2;
            //
            // tableLayoutPanel2
            //
            this.tableLayoutPanel2.AutoSize = true;
            this.tableLayoutPanel2.BackColor = Color.White;
            this.tableLayoutPanel2.BackgroundImageLayout = ImageLayout.Zoom;
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 400F));
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 410F));
            this.tableLayoutPanel2.Controls.Add(this.flowLayoutPanel2, 0, 2);
            this.tableLayoutPanel2.Controls.Add(this.flowLayoutPanel4, 0, 5);
            this.tableLayoutPanel2.Controls.Add(this.flowLayoutPanel5, 1, 5);
            this.tableLayoutPanel2.Controls.Add(this.panel1, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.panel2, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.panel3, 0, 3);
            this.tableLayoutPanel2.Controls.Add(this.panel4, 1, 3);
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel7, 1, 2);
            this.tableLayoutPanel2.Controls.Add(this.pictureBox8, 0, 1);
            this.tableLayoutPanel2.Controls.Add(this.pictureBox9, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.pictureBox10, 0, 4);
            this.tableLayoutPanel2.Controls.Add(this.pictureBox11, 1, 4);
            this.tableLayoutPanel2.Dock = DockStyle.Fill;
            this.tableLayoutPanel2.Location = new Point(80, 10);
            this.tableLayoutPanel2.Margin = new Padding(10);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 6;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 2F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 188F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 2F));
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle());
            this.tableLayoutPanel2.Size = new Size(807, 508);
            this.tableLayoutPanel2.TabIndex = 4;
            //
            // flowLayoutPanel2
            //
            this.flowLayoutPanel2.AutoScroll = true;
            this.flowLayoutPanel2.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel2.BackColor = Color.Transparent;
            this.flowLayoutPanel2.Dock = DockStyle.Fill;
            this.flowLayoutPanel2.Location = new Point(0, 42);
            this.flowLayoutPanel2.Margin = new Padding(0, 10, 0, 0);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            this.flowLayoutPanel2.Size = new Size(400, 178);
            this.flowLayoutPanel2.TabIndex = 3;
            //
            // flowLayoutPanel4
            //
            this.flowLayoutPanel4.AutoScroll = true;
            this.flowLayoutPanel4.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel4.BackColor = Color.Transparent;
            this.flowLayoutPanel4.BackgroundImageLayout = ImageLayout.Zoom;
            this.flowLayoutPanel4.Dock = DockStyle.Fill;
            this.flowLayoutPanel4.FlowDirection = FlowDirection.TopDown;
            this.flowLayoutPanel4.Location = new Point(0, 252);
            this.flowLayoutPanel4.Margin = new Padding(0);
            this.flowLayoutPanel4.Name = "flowLayoutPanel4";
            this.flowLayoutPanel4.Size = new Size(400, 258);
            this.flowLayoutPanel4.TabIndex = 5;
            this.flowLayoutPanel4.WrapContents = false;
            //
            // flowLayoutPanel5
            //
            this.flowLayoutPanel5.AutoScroll = true;
            this.flowLayoutPanel5.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel5.BackColor = Color.Transparent;
            this.flowLayoutPanel5.BackgroundImageLayout = ImageLayout.Zoom;
            this.flowLayoutPanel5.Dock = DockStyle.Fill;
            this.flowLayoutPanel5.Location = new Point(400, 252);
            this.flowLayoutPanel5.Margin = new Padding(0, 0, 10, 0);
            this.flowLayoutPanel5.Name = "flowLayoutPanel5";
            this.flowLayoutPanel5.Size = new Size(400, 258);
            this.flowLayoutPanel5.TabIndex = 6;
            //
            // panel1
            //
            this.panel1.BackColor = Color.Transparent;
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Dock = DockStyle.Fill;
            this.panel1.Location = new Point(0, 0);
            this.panel1.Margin = new Padding(0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(400, 30);
            this.panel1.TabIndex = 7;
            //
            // label1
            //
            this.label1.BackColor = Color.Transparent;
            this.label1.Dock = DockStyle.Fill;
            this.label1.Font = new Font("黑体", 13F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.label1.ForeColor = Color.FromArgb(147, 147, 147);
            this.label1.Location = new Point(14, 0);
            this.label1.Margin = new Padding(0);
            this.label1.Name = "label1";
            this.label1.Padding = new Padding(5, 0, 0, 0);
            this.label1.Size = new Size(386, 30);
            this.label1.TabIndex = 1;
            this.label1.Text = "签章操作";
            this.label1.TextAlign = ContentAlignment.MiddleLeft;
            //
            // pictureBox1
            //
            this.pictureBox1.Dock = DockStyle.Left;
            this.pictureBox1.Image = TalreRex.Properties.Resources.矩形_168_拷贝;
            this.pictureBox1.Location = new Point(0, 0);
            this.pictureBox1.Margin = new Padding(0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(14, 30);
            this.pictureBox1.SizeMode = PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            //
            // panel2
            //
            this.panel2.BackColor = Color.Transparent;
            this.panel2.Controls.Add(this.label2);
            this.panel2.Controls.Add(this.pictureBox2);
            this.panel2.Dock = DockStyle.Fill;
            this.panel2.Location = new Point(400, 0);
            this.panel2.Margin = new Padding(0, 0, 10, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(400, 30);
            this.panel2.TabIndex = 8;
            //
            // label2
            //
            this.label2.BackColor = Color.Transparent;
            this.label2.Dock = DockStyle.Fill;
            this.label2.Font = new Font("黑体", 13F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.label2.ForeColor = Color.FromArgb(147, 147, 147);
            this.label2.Location = new Point(14, 0);
            this.label2.Margin = new Padding(0);
            this.label2.Name = "label2";
            this.label2.Padding = new Padding(5, 0, 0, 0);
            this.label2.Size = new Size(386, 30);
            this.label2.TabIndex = 1;
            this.label2.Text = "使用情况";
            this.label2.TextAlign = ContentAlignment.MiddleLeft;
            //
            // pictureBox2
            //
            this.pictureBox2.Dock = DockStyle.Left;
            this.pictureBox2.Image = TalreRex.Properties.Resources.矩形_168_拷贝;
            this.pictureBox2.Location = new Point(0, 0);
            this.pictureBox2.Margin = new Padding(0);
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.Size = new Size(14, 30);
            this.pictureBox2.SizeMode = PictureBoxSizeMode.CenterImage;
            this.pictureBox2.TabIndex = 0;
            this.pictureBox2.TabStop = false;
            //
            // panel3
            //
            this.panel3.BackColor = Color.Transparent;
            this.panel3.Controls.Add(this.label3);
            this.panel3.Controls.Add(this.pictureBox3);
            this.panel3.Dock = DockStyle.Fill;
            this.panel3.Location = new Point(0, 220);
            this.panel3.Margin = new Padding(0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new Size(400, 30);
            this.panel3.TabIndex = 9;
            //
            // label3
            //
            this.label3.BackColor = Color.Transparent;
            this.label3.Dock = DockStyle.Fill;
            this.label3.Font = new Font("黑体", 13F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.label3.ForeColor = Color.FromArgb(147, 147, 147);
            this.label3.Location = new Point(14, 0);
            this.label3.Margin = new Padding(0);
            this.label3.Name = "label3";
            this.label3.Padding = new Padding(5, 0, 0, 0);
            this.label3.Size = new Size(386, 30);
            this.label3.TabIndex = 1;
            this.label3.Text = "数字证书";
            this.label3.TextAlign = ContentAlignment.MiddleLeft;
            //
            // pictureBox3
            //
            this.pictureBox3.Dock = DockStyle.Left;
            this.pictureBox3.Image = TalreRex.Properties.Resources.矩形_168_拷贝;
            this.pictureBox3.Location = new Point(0, 0);
            this.pictureBox3.Margin = new Padding(0);
            this.pictureBox3.Name = "pictureBox3";
            this.pictureBox3.Size = new Size(14, 30);
            this.pictureBox3.SizeMode = PictureBoxSizeMode.CenterImage;
            this.pictureBox3.TabIndex = 0;
            this.pictureBox3.TabStop = false;
            //
            // panel4
            //
            this.panel4.BackColor = Color.Transparent;
            this.panel4.Controls.Add(this.label4);
            this.panel4.Controls.Add(this.pictureBox4);
            this.panel4.Dock = DockStyle.Fill;
            this.panel4.Location = new Point(400, 220);
            this.panel4.Margin = new Padding(0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new Size(410, 30);
            this.panel4.TabIndex = 10;
            //
            // label4
            //
            this.label4.BackColor = Color.Transparent;
            this.label4.Dock = DockStyle.Fill;
            this.label4.Font = new Font("黑体", 13F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.label4.ForeColor = Color.FromArgb(147, 147, 147);
            this.label4.Location = new Point(14, 0);
            this.label4.Margin = new Padding(0);
            this.label4.Name = "label4";
            this.label4.Padding = new Padding(5, 0, 0, 0);
            this.label4.Size = new Size(396, 30);
            this.label4.TabIndex = 1;
            this.label4.Text = "电子印章";
            this.label4.TextAlign = ContentAlignment.MiddleLeft;
            //
            // pictureBox4
            //
            this.pictureBox4.Dock = DockStyle.Left;
            this.pictureBox4.Image = TalreRex.Properties.Resources.矩形_168_拷贝;
            this.pictureBox4.Location = new Point(0, 0);
            this.pictureBox4.Margin = new Padding(5, 0, 5, 0);
            this.pictureBox4.Name = "pictureBox4";
            this.pictureBox4.Size = new Size(14, 30);
            this.pictureBox4.SizeMode = PictureBoxSizeMode.CenterImage;
            this.pictureBox4.TabIndex = 0;
            this.pictureBox4.TabStop = false;
            //
            // tableLayoutPanel7
            //
            this.tableLayoutPanel7.BackColor = Color.Transparent;
            this.tableLayoutPanel7.ColumnCount = 1;
            this.tableLayoutPanel7.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel7.Controls.Add(this.flowLayoutPanel3, 0, 1);
            this.tableLayoutPanel7.Controls.Add(this.label16, 0, 0);
            this.tableLayoutPanel7.Dock = DockStyle.Fill;
            this.tableLayoutPanel7.Location = new Point(400, 32);
            this.tableLayoutPanel7.Margin = new Padding(0);
            this.tableLayoutPanel7.Name = "tableLayoutPanel7";
            this.tableLayoutPanel7.RowCount = 2;
            this.tableLayoutPanel7.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanel7.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel7.Size = new Size(410, 188);
            this.tableLayoutPanel7.TabIndex = 15;
            //
            // flowLayoutPanel3
            //
            this.flowLayoutPanel3.AutoScroll = true;
            this.flowLayoutPanel3.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.flowLayoutPanel3.BackColor = Color.Transparent;
            this.flowLayoutPanel3.BackgroundImageLayout = ImageLayout.Center;
            this.flowLayoutPanel3.Dock = DockStyle.Fill;
            this.flowLayoutPanel3.Location = new Point(0, 30);
            this.flowLayoutPanel3.Margin = new Padding(0, 0, 10, 0);
            this.flowLayoutPanel3.Name = "flowLayoutPanel3";
            this.flowLayoutPanel3.Size = new Size(400, 158);
            this.flowLayoutPanel3.TabIndex = 5;
            //
            // label16
            //
            this.label16.AutoSize = true;
            this.label16.BackColor = Color.Transparent;
            this.label16.Dock = DockStyle.Fill;
            this.label16.Font = new Font("黑体", 10.5F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.label16.Location = new Point(3, 0);
            this.label16.Name = "label16";
            this.label16.Size = new Size(404, 30);
            this.label16.TabIndex = 6;
            this.label16.TextAlign = ContentAlignment.MiddleLeft;
            //
            // pictureBox8
            //
            this.pictureBox8.BackColor = Color.FromArgb(227, 227, 227);
            this.pictureBox8.BackgroundImageLayout = ImageLayout.Center;
            this.pictureBox8.Dock = DockStyle.Fill;
            this.pictureBox8.Location = new Point(5, 30);
            this.pictureBox8.Margin = new Padding(5, 0, 10, 0);
            this.pictureBox8.Name = "pictureBox8";
            this.pictureBox8.Size = new Size(385, 2);
            this.pictureBox8.SizeMode = PictureBoxSizeMode.CenterImage;
            this.pictureBox8.TabIndex = 16;
            this.pictureBox8.TabStop = false;
            //
            // pictureBox9
            //
            this.pictureBox9.BackColor = Color.FromArgb(227, 227, 227);
            this.pictureBox9.BackgroundImageLayout = ImageLayout.Center;
            this.pictureBox9.Dock = DockStyle.Fill;
            this.pictureBox9.Location = new Point(405, 30);
            this.pictureBox9.Margin = new Padding(5, 0, 10, 0);
            this.pictureBox9.Name = "pictureBox9";
            this.pictureBox9.Size = new Size(395, 2);
            this.pictureBox9.SizeMode = PictureBoxSizeMode.CenterImage;
            this.pictureBox9.TabIndex = 17;
            this.pictureBox9.TabStop = false;
            //
            // pictureBox10
            //
            this.pictureBox10.BackColor = Color.FromArgb(227, 227, 227);
            this.pictureBox10.Dock = DockStyle.Fill;
            this.pictureBox10.Location = new Point(5, 250);
            this.pictureBox10.Margin = new Padding(5, 0, 10, 0);
            this.pictureBox10.Name = "pictureBox10";
            this.pictureBox10.Size = new Size(385, 2);
            this.pictureBox10.TabIndex = 18;
            this.pictureBox10.TabStop = false;
            //
            // pictureBox11
            //
            this.pictureBox11.BackColor = Color.FromArgb(227, 227, 227);
            this.pictureBox11.Dock = DockStyle.Fill;
            this.pictureBox11.Location = new Point(405, 250);
            this.pictureBox11.Margin = new Padding(5, 0, 10, 0);
            this.pictureBox11.Name = "pictureBox11";
            this.pictureBox11.Size = new Size(395, 2);
            this.pictureBox11.TabIndex = 19;
            this.pictureBox11.TabStop = false;
            //
            // tabControl1
            //
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Dock = DockStyle.Fill;
            this.tabControl1.DrawMode = TabDrawMode.OwnerDrawFixed;
            this.tabControl1.ItemSize = new Size(70, 70);
            this.tabControl1.Location = new Point(0, 0);
            this.tabControl1.Margin = new Padding(0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.Padding = new Point(0, 0);
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new Size(900, 600);
            this.tabControl1.SizeMode = TabSizeMode.Fixed;
            this.tabControl1.TabIndex = 4;
            this.tabControl1.DrawItem += new DrawItemEventHandler(this.tabControl1_DrawItem);
            //
            // panel6
            //
            this.panel6.Controls.Add(this.pictureBox12);
            this.panel6.Controls.Add(this.label5);
            this.panel6.Location = new Point(310, 10);
            this.panel6.Margin = new Padding(0);
            this.panel6.Name = "panel6";
            this.panel6.Size = new Size(286, 30);
            this.panel6.TabIndex = 2;
            //
            // pictureBox12
            //
            this.pictureBox12.Dock = DockStyle.Left;
            this.pictureBox12.Image = TalreRex.Properties.Resources.矩形_168_拷贝;
            this.pictureBox12.Location = new Point(0, 0);
            this.pictureBox12.Margin = new Padding(0);
            this.pictureBox12.Name = "pictureBox12";
            this.pictureBox12.Size = new Size(14, 30);
            this.pictureBox12.SizeMode = PictureBoxSizeMode.CenterImage;
            this.pictureBox12.TabIndex = 1;
            this.pictureBox12.TabStop = false;
            //
            // label5
            //
            this.label5.Dock = DockStyle.Fill;
            this.label5.Font = new Font("黑体", 13F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.label5.Location = new Point(0, 0);
            this.label5.Margin = new Padding(0);
            this.label5.Name = "label5";
            this.label5.Padding = new Padding(15, 0, 0, 0);
            this.label5.Size = new Size(286, 30);
            this.label5.TabIndex = 0;
            this.label5.Text = "PDF解析器";
            this.label5.TextAlign = ContentAlignment.MiddleLeft;
            //
            // tableLayoutPanel8
            //
            this.tableLayoutPanel8.ColumnCount = 2;
            this.tableLayoutPanel8.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60F));
            this.tableLayoutPanel8.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel8.Controls.Add(this.label6, 1, 0);
            this.tableLayoutPanel8.Controls.Add(this.pictureBox14, 0, 0);
            this.tableLayoutPanel8.Dock = DockStyle.Fill;
            this.tableLayoutPanel8.Location = new Point(310, 50);
            this.tableLayoutPanel8.Margin = new Padding(0, 10, 0, 0);
            this.tableLayoutPanel8.Name = "tableLayoutPanel8";
            this.tableLayoutPanel8.RowCount = 1;
            this.tableLayoutPanel8.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel8.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tableLayoutPanel8.Size = new Size(300, 60);
            this.tableLayoutPanel8.TabIndex = 3;
            //
            // pictureBox14
            //
            this.pictureBox14.BackColor = Color.Transparent;
            this.pictureBox14.Dock = DockStyle.Fill;
            this.pictureBox14.Image = TalreRex.Properties.Resources.圆角矩形_40;
            this.pictureBox14.Location = new Point(0, 0);
            this.pictureBox14.Margin = new Padding(0);
            this.pictureBox14.Name = "pictureBox14";
            this.pictureBox14.Size = new Size(60, 60);
            this.pictureBox14.TabIndex = 3;
            this.pictureBox14.TabStop = false;
            //
            // label6
            //
            this.label6.AutoSize = true;
            this.label6.Dock = DockStyle.Fill;
            this.label6.Font = new Font("黑体", 13F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.label6.Location = new Point(63, 0);
            this.label6.Name = "label6";
            this.label6.Size = new Size(234, 60);
            this.label6.TabIndex = 4;
            this.label6.Text = "点击下载";
            this.label6.TextAlign = ContentAlignment.MiddleCenter;
            //
            // CheckUkeyForm
            //
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.BackColor = Color.White;
            this.ClientSize = new Size(900, 600);
            this.ControlBox = false;
            this.Controls.Add(this.tabControl1);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.Name = "CheckUkeyForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "CheckUkeyForm";
            this.SizeChanged += new System.EventHandler(this.CheckUkeyForm_SizeChanged);
            this.Resize += new System.EventHandler(this.CheckUkeyForm_Resize);
            this.tabPage3.ResumeLayout(false);
            this.tableLayoutPanel4.ResumeLayout(false);
            this.panel8.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox6)).EndInit();
            this.tableLayoutPanel5.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox7)).EndInit();
            this.tableLayoutPanel6.ResumeLayout(false);
            this.tableLayoutPanel6.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.panel5.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox5)).EndInit();
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.panel3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox3)).EndInit();
            this.panel4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox4)).EndInit();
            this.tableLayoutPanel7.ResumeLayout(false);
            this.tableLayoutPanel7.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox8)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox9)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox10)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox11)).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.panel6.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox12)).EndInit();
            this.tableLayoutPanel8.ResumeLayout(false);
            this.tableLayoutPanel8.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox14)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion Designer

        /// <summary>
        /// Tab control whose page area is enlarged beyond the base rectangle, hiding the standard
        /// page border: left −3, top −2, width +5, height +6. Example: a base of (4, 74, 892, 522)
        /// becomes (1, 72, 897, 528), the page bounds recorded in InitializeComponent.
        /// </summary>
        public class FullTabControl : TabControl
        {
            public override Rectangle DisplayRectangle
            {
                get
                {
                    Rectangle DisplayRect = base.DisplayRectangle;

                    return new Rectangle(DisplayRect.Left - 3, DisplayRect.Top - 2, DisplayRect.Width + 5, DisplayRect.Height + 4 + 2);
                }
            }
        }
    }
}
