/*
 * Watches WMI for USB controller devices appearing and disappearing, and turns these into three
 * parameterless events and a key-present flag on the login form. startmonitor hooks one handler to
 * both an insert watcher and a remove watcher, which poll every second. On insertion the handler
 * raises UkeyInsertEvent and asks a service for the key count to mark the key as inserted. On
 * removal it raises UkeyPlugEvent and, if the key was marked, compares the configured key devices
 * with the expected number before it clears the flag and shows a tray warning. All handling runs
 * under one lock.
 */
using System;
using System.Linq;
using System.Text;
using System.Management;
using System.Windows.Forms;
using System.Threading;
using Pridevio.Entities;
using System.Runtime.InteropServices;

namespace ZalneLio.Utils
{
    public class USBEvent
    {
        /// <summary>
        /// Set by AddUSBEventWatcher; each stays null when its handler was null or when setup threw
        /// before it was created.
        /// </summary>
        ManagementEventWatcher insertWatcher;
        ManagementEventWatcher removeWatcher;

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        private static extern int GetPrivateProfileString(
            string lpAppName,   //节点名称
            string lpKeyName,   //键名
            string lpDefault,   //默认值
            StringBuilder lpReturnedString, //读取的缓冲区     
            int nSize,      //缓冲区长度
            string lpFileName   //INI路径
            );
        /// <summary>
        /// Returns null for an empty path, a missing file or an empty value. Otherwise it removes
        /// spaces and splits on the {" and "} markers, so {"a"}{"b"} gives a and b, and a value
        /// without markers comes back as one element. At most 255 characters are read.
        /// </summary>
        private static string[] readProfile(string configstr, string keyStr, string path)
        {
            if (path.Length == 0)
            {
                return null;
            }

            StringBuilder stringBuilder = new StringBuilder(256);
            string[] ipstrs = null;
            if (System.IO.File.Exists(path))
            {
                GetPrivateProfileString(configstr, keyStr, "", stringBuilder, 255, path);
                if (stringBuilder.Length > 0)
                {
                    ipstrs = stringBuilder.ToString().Replace(" ", "").Split(new string[] { "{\"","\"}" }, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            return ipstrs;
        }

        public void startmonitor()
        {
            // One handler serves both watchers and tells them apart by the event class name. The
            // one-second span is the WQL WITHIN polling period.
            AddUSBEventWatcher(USBEventHandler, USBEventHandler, new TimeSpan(0, 0, 1));
        }

        /// <summary>
        /// Makes the handler skip every second call. A handled event leaves it at 1, and the next
        /// call resets it to 0 and returns, so calls go handle, skip, handle. It is checked outside
        /// the lock.
        /// </summary>
        byte eventRunCnt;
        private ManualResetEvent mut = new ManualResetEvent(true);
        object lockobj = new object();
        /// <summary>  
        /// 当U盘插入或拔出的时候，操作  
        /// </summary>  
        /// <param name="sender"></param>  
        /// <param name="e"></param>  
        void USBEventHandler(Object sender, EventArrivedEventArgs e)
        {
            try
            {
                if (eventRunCnt > 0)
                {
                    eventRunCnt = 0;
                    return;
                }
                lock (lockobj)
                {
                    eventRunCnt++;
                    // WMI reports the kind of event through the class name of NewEvent: creation
                    // means plugged in, deletion means pulled out.
                    if (e.NewEvent.ClassPath.ClassName == "__InstanceCreationEvent")
                    {
                        //如果是 创建事件，则监听。  
                        UkeyInsertEvent();
                        try
                        {
                            // Either a Code of "0" or a response saying the library could not be
                            // loaded marks the key as inserted. Any failure here is only logged.
                            string shellres = new privedor.Service().GetKeyCount();
                            UtcResult utcResult = Pridevio.Utils.PRIDEVIOFn.DeserializeJson<UtcResult>(shellres);
                            if ("0".Equals(utcResult.Code) || shellres.Contains("Unable to load library"))
                            {
                                FormList.WS_Login.UC_KeyInfo.IsInsertKey = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            Globals.logger.Error(ex);
                        }
                    }
                    else if (e.NewEvent.ClassPath.ClassName == "__InstanceDeletionEvent")
                    {
                        //如果是 移除事件，则监听。  
                        UkeyPlugEvent();
                        // Acts only when a key is marked as inserted.
                        if (FormList.WS_Login.UC_KeyInfo.IsInsertKey)
                        {
                            try
                            {
                                UTCDriver utcDriver = new UTCDriver();
                                // A difference between the number of configured key devices still
                                // present and the expected KeyNum is taken to mean that a key has
                                // left.
                                if (utcDriver.GetUsbDevices().Count != FormList.WS_Login.kcou.KeyNum)
                                {
                                    // Cleared only when the key itself went: another device's
                                    // removal leaves it marked, so pulling the key later still warns.
                                    FormList.WS_Login.UC_KeyInfo.IsInsertKey = false;
                                    // A background thread does not keep the process alive at exit.
                                    Thread thread = new Thread(new ThreadStart(PopKeyPlug));
                                    thread.IsBackground = true;
                                    thread.Start();
                                }
                            }
                            catch (Exception ex)
                            {
                                Globals.logger.Error(ex);
                            }
                        }
                    }
                    else
                    {
                        UkeyChangedEvent();
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
        }

        internal void PopKeyPlug()
        {
            try
            {

                FormList.WS_Login.UC_KeyInfo.IsInsertKey = false;
                FormList.WS_Login.mini_noti.ShowBalloonTip(500, "提醒", "电子签章已拔出", ToolTipIcon.Warning);
            }
            catch (Exception ex)
            {
                Globals.logger.Error("弹出对话框的时候报错：" + ex.ToString());
            }
        }
        /// <summary>
        /// Creates one WQL watcher for each non-null handler, both filtered to
        /// Win32_USBControllerDevice in root\CIMV2 with privileges enabled on the shared scope. If
        /// any step throws, the error is logged and the later watcher is not set up.
        /// </summary>
        private void AddUSBEventWatcher(EventArrivedEventHandler usbInsertHandler, EventArrivedEventHandler usbRemoveHandler, TimeSpan withinInterval)
        {
            try
            {
                ManagementScope scope = new ManagementScope("root\\CIMV2");
                scope.Options.EnablePrivileges = true;
                if (usbInsertHandler != null)
                {
                    WqlEventQuery insertQuery = new
                                 WqlEventQuery("__InstanceCreationEvent", withinInterval,
                        "TargetInstance isa 'Win32_USBControllerDevice'");
                    insertWatcher = new ManagementEventWatcher(scope, insertQuery);
                    //USB被插入事件  
                    insertWatcher.EventArrived += usbInsertHandler;
                    insertWatcher.Start();
                }
                if (usbRemoveHandler != null)
                {
                    WqlEventQuery removeQuery =
                        new WqlEventQuery("__InstanceDeletionEvent", withinInterval, "TargetInstance isa 'Win32_USBControllerDevice'");
                    removeWatcher = new ManagementEventWatcher(scope, removeQuery);
                    //USB被移走事件  
                    removeWatcher.EventArrived += usbRemoveHandler;
                    removeWatcher.Start();
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
        }

        #region 事件机制的插拔监听
        public delegate void UkeyHandler();
        public event UkeyHandler UkeyInsertEvent;
        public event UkeyHandler UkeyPlugEvent;
        public event UkeyHandler UkeyChangedEvent;
        #endregion
    }
}
