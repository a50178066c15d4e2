/*
 * Signs PDF and Office documents with a seal image and signer certificate read from a hardware
 * key, signs files into separate output files, and watches WMI for USB device arrival and removal.
 * KeyUtils first reads the certificate and seal, then each SealByKey overload walks the file list,
 * sends each file to keyword or position PDF sealing or to Office sealing, logs in to the key with
 * the PIN, and counts results. A batch succeeds only when successes plus skipped files equal the
 * file count. A checked PIN can be cached and later read back by GetKeyPin. USBEvent starts two
 * watchers that share one handler, which raises its events and updates shared login-form state
 * such as IsInsertKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Pridevio.Entities;
using Pridevio.Cores;
using Pridevio.Utils;
using privedor;
using System.Security.Cryptography.X509Certificates;
using Pridevio.Entities.Attribute;
using ZalneLio.Utils.Entitys;
using Net.Pkcs11Admin;
using System.ComponentModel;
using System.Security.Cryptography;
using UTCCrypt.BLL;
using System.Management;
using System.IO;
using System.Threading;

namespace ZalneLio.Utils
{
    class KeyUtils
    {
        /// <summary>
        /// 获取证书信息
        /// </summary>
        /// <returns></returns>
        internal static X509Certificate2 GetCertDn()
        {
            // The certificate from Service.GetSignerCert is returned as is; callers reuse it for
            // every file in a batch and clear its private key when they finish.
            X509Certificate2 certInfo = Service.GetSignerCert();
            return certInfo;
        }

        /// <summary>
        /// 获取印章
        /// </summary>
        /// <param name="keypin"></param>
        /// <returns></returns>
        internal static string GetSeal(string keypin, bool pwd_checked = false)
        {
            // The slot lookup runs inside try/catch so that a lookup failure becomes a null slot,
            // and the method then returns an empty string instead of throwing.
            var service = new UTCServices();
            Net.Pkcs11Admin.Pkcs11Slot slot = null;
            UtcResult r = null;
            try
            {
                slot = service.GetSelectedSlot(keypin);
            }
            catch
            {
                slot = null;
            }
            if (slot != null)
            {
                // The seal image is only read when a slot was found; with no slot, r stays null.
                r = new Pridevio.Cores.ZalneLio(Pridevio.Entities.UtcEnums.SealSignType.UKey).GetSealImageNoLogOut(keypin, slot);
            }
            if (r == null)
            {
                return string.Empty;
            }

            // The PIN is cached for 2 under StaticKey.S_KeyID only when the read returned Code "0"
            // and pwd_checked is set; parsing below goes on even when Code is not "0".
            if (r.Code == "0")
            {
                if (pwd_checked)
                    CacheUtil.Set(StaticKey.S_KeyID, keypin, 2);
            }
            // Serializing and then deserializing turns the untyped Result into a typed list of
            // SealValue entries.
            List<SealValue> valueData = JsonUtil.Deserialize<List<SealValue>>(JsonUtil.Serialize(r.Result));
            if (valueData == null)
            {
                return string.Empty;
            }

            string sealstr = string.Empty;
            // The first entry whose id is "11" wins; with no such entry the result stays empty.
            foreach (SealValue item in valueData)
            {
                if (item.id == "11")
                {
                    // Office sealing decodes this text with Convert.FromBase64String, so it must
                    // be Base64 for Office files to seal.
                    sealstr = ((object)item.value).ToString();
                    break;
                }
            }

            return sealstr;
        }
        /// <summary>
        /// 电子印章制章 线上使用证书印章
        /// </summary>
        /// <returns></returns>
        internal static bool SealByKey(BackgroundWorker key_backgroundWorker, string pin, List<SortedList<string, string>> files, bool pwd_checked = false)
        {
            // The certificate and seal are read once, before the loop, and shared by every file in
            // the batch.
            AdobeSeal pdfcrypt = new AdobeSeal();
            X509Certificate2 certinfo = KeyUtils.GetCertDn();
            string sealinfo = KeyUtils.GetSeal(pin, pwd_checked);


            UTCOffice utcoffice = new UTCOffice("");
            try
            {
                // An empty file list falls through to return false.
                if (files.Count > 0)
                {
                    // sealcount counts files whose result Code was "0"; offsealinfo counts files
                    // skipped because they are neither PDF nor Office.
                    int sealcount = 0;
                    int offsealinfo = 0;
                    int l = 0;
                    foreach (var item in files)
                    {
                        EveryToSigEntity everyToSigEntity = UTCFn.ConvertToSig(item);

                        // l is the 1-based index reported as progress. Cancellation is checked
                        // before each file, so earlier files stay sealed when false is returned.
                        l++;
                        if (key_backgroundWorker.CancellationPending)
                        {
                            return false;
                        }
                        key_backgroundWorker.ReportProgress(l, "Working");

                        string result = string.Empty;
                        // For a PDF, a non-empty KeyWord takes precedence over PageNo/XPos/YPos.
                        if (PagUtils.IsPDF(everyToSigEntity.PdfOrOffpath))
                        {
                            if (!string.IsNullOrEmpty(everyToSigEntity.KeyWord))                            //关键字 定位
                            {
                                result = pdfcrypt.DoPdfStdSealByKeyAtKwBase(everyToSigEntity.PdfOrOffpath, pin, certinfo, sealinfo, everyToSigEntity.KeyWord);
                            }
                            else                                                                          //坐标 定位
                            {
                                result = pdfcrypt.DoPdfStdSealByKeyAtPosBase(everyToSigEntity.PdfOrOffpath, pin, certinfo, sealinfo, everyToSigEntity.PageNo, everyToSigEntity.XPos, everyToSigEntity.YPos);
                            }
                        }
                        else if (PagUtils.IsOffice(everyToSigEntity.PdfOrOffpath))
                        {

                            // The Office call gets the seal bytes, the coordinates converted to
                            // int, and a fixed 150 by 150 size. Its result is serialized to JSON
                            // so it goes through the same result parsing as the PDF path.
                            result = JsonUtil.Serialize(utcoffice.SignSeal(everyToSigEntity.PdfOrOffpath, everyToSigEntity.PageNo, Convert.FromBase64String(sealinfo), Convert.ToInt32(everyToSigEntity.XPos), Convert.ToInt32(everyToSigEntity.YPos), 150, 150, pin, true));
                        }
                        else
                        {
                            // A skipped file still counts toward success. For example, 3 files
                            // with 2 PDFs sealed and 1 text file skipped give 2 + 1 == 3, so the
                            // batch returns true.
                            offsealinfo = offsealinfo + 1;
                            continue;
                        }

                        //判断是否登陆成功 如果是错误 直接返回
                        var rlogin = UTCKey.LoginKey(pin);
                        // The login is checked after each sealing call; a non-"0" code stops the
                        // whole batch with false, leaving the remaining files untouched.
                        if (rlogin.Code != "0") {
                            return false; 
                        }


                        //判断返回值是否正确
                        UtcResult ures = JsonUtil.Deserialize<UtcResult>(result);
                        if (ures.Code.ToString() == "0")
                        {
                            sealcount = sealcount + 1;
                        }
                    }

                    // A single failed seal makes the sum fall short of files.Count. For example, 2
                    // of 3 files sealed with none skipped gives 2 != 3, so the result is false.
                    if (sealcount + offsealinfo == files.Count)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                // Any exception in the loop, such as invalid Base64 seal text for an Office file,
                // becomes a false result.
                return false;
            }
            finally
            {
                try
                {
                    // This runs on every exit path. A null certificate, a failed cast or a failed
                    // Clear is caught and ignored, so cleanup never masks the return value.
                    RSACryptoServiceProvider keyp = (RSACryptoServiceProvider)certinfo.PrivateKey;
                    if (keyp != null) { keyp.Clear(); }
                }
                catch (Exception ex) { }
            }

        }
        /// <summary>
        /// Same per-file flow as the overload above, but the caller supplies the seal and
        /// certificate, and there is no progress reporting or cancellation. The finally block
        /// clears the private key of the caller's certificate.
        /// </summary>
        internal static bool SealByKey(string pin, string sealinfo, X509Certificate2 certinfo, List<SortedList<string, string>> files)
        {
            UTCOffice utcoffice = new UTCOffice("");
            AdobeSeal pdfcrypt = new AdobeSeal();
            try
            {
                if (files.Count > 0)
                {
                    int sealcount = 0;
                    int offsealinfo = 0;
                    foreach (var item in files)
                    {
                        EveryToSigEntity everyToSigEntity = UTCFn.ConvertToSig(item);
                        string result = string.Empty;
                        if (PagUtils.IsPDF(everyToSigEntity.PdfOrOffpath))
                        {
                            if (!string.IsNullOrEmpty(everyToSigEntity.KeyWord))                            //关键字 定位
                            {
                                result = pdfcrypt.DoPdfStdSealByKeyAtKwBase(everyToSigEntity.PdfOrOffpath, pin, certinfo, sealinfo, everyToSigEntity.KeyWord);
                            }
                            else                                                                          //坐标 定位
                            {
                                result = pdfcrypt.DoPdfStdSealByKeyAtPosBase(everyToSigEntity.PdfOrOffpath, pin, certinfo, sealinfo, everyToSigEntity.PageNo, everyToSigEntity.XPos, everyToSigEntity.YPos);
                            }
                        }
                        else if (PagUtils.IsOffice(everyToSigEntity.PdfOrOffpath))
                        {

                            result = JsonUtil.Serialize(utcoffice.SignSeal(everyToSigEntity.PdfOrOffpath, everyToSigEntity.PageNo, Convert.FromBase64String(sealinfo), Convert.ToInt32(everyToSigEntity.XPos), Convert.ToInt32(everyToSigEntity.YPos), 150, 150, pin, true));
                        }
                        else
                        {
                            offsealinfo = offsealinfo + 1;
                            continue;
                        }

                        //判断是否登陆成功 如果是错误 直接返回
                        var rlogin = UTCKey.LoginKey(pin);
                        if (rlogin.Code != "0") { return false; }

                        //判断返回值是否正确
                        UtcResult ures = JsonUtil.Deserialize<UtcResult>(result);
                        if (ures.Code.ToString() == "0")
                        {
                            sealcount = sealcount + 1;
                        }
                    }

                    // The batch is true only when every file was either sealed with Code "0" or
                    // skipped as an unsupported type.
                    if (sealcount + offsealinfo == files.Count)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                try
                {
                    RSACryptoServiceProvider keyp = (RSACryptoServiceProvider)certinfo.PrivateKey;
                    if (keyp != null) { keyp.Clear(); }
                }
                catch (Exception ex) { }
            }
        }

        /// <summary>
        /// 电子印章制章
        /// </summary>
        /// <returns></returns>
        private static bool SealByKey(BackgroundWorker key_backgroundWorker, string pin, List<string> files, int page, float x, float y)
        {
            // Only PDFs are sealed here, all at the same page and x/y position. GetSeal is called
            // without pwd_checked, so the PIN is never cached by this path.
            AdobeSeal pdfcrypt = new AdobeSeal();
            X509Certificate2 certinfo = KeyUtils.GetCertDn();
            string sealinfo = KeyUtils.GetSeal(pin);
            try
            {
                if (files.Count > 0)
                {
                    int i = 0;
                    int j = 0;
                    int l = 0;
                    foreach (string filepath in files)
                    {
                        l++;
                        if (key_backgroundWorker.CancellationPending)
                        {
                            return false;
                        }
                        key_backgroundWorker.ReportProgress(l, "Working");

                        // Non-PDF files are counted in j and skipped; they do not make the batch
                        // fail.
                        if (!PagUtils.IsPDF(filepath))
                        {
                            j++;
                            continue;
                        }
                        string result = pdfcrypt.DoPdfStdSealByKeyAtPosBase(filepath, pin, certinfo, sealinfo, page, x, y);

                        //判断是否登陆成功 如果是错误 直接返回
                        var rlogin = UTCKey.LoginKey(pin);
                        if (rlogin.Code != "0") { return false; }

                        //判断返回值是否正确
                        UtcResult ures = JsonUtil.Deserialize<UtcResult>(result);
                        if (ures.Code.ToString() == "0")
                        {
                            i = i + 1;
                        }
                    }
                    // i counts seals with Code "0" and j counts skips. For example, 4 files with 3
                    // sealed and 1 skipped give 3 + 1 == 4, so the result is true.
                    if (i + j == files.Count)
                    {
                        return true;
                    }
                }
                return false;
            }
            catch (Exception ex)
            {
                return false;
            }
            finally
            {
                try
                {
                    RSACryptoServiceProvider keyp = (RSACryptoServiceProvider)certinfo.PrivateKey;
                    if (keyp != null) { keyp.Clear(); }
                }
                catch (Exception ex) { }
            }

        }


        /// <summary>
        /// 电子印章-签名
        /// </summary>
        /// <returns></returns>
        internal static bool SignEncSignByKey(string pin, List<string> files, string endex, string base64, bool pwd_checked = false)
        {
            Service service1 = new Service();
            // The certificate comes from PKCS#11 access, and its subject distinguished name is
            // passed to AtachAPI as the signer identity.
            X509Certificate2 x509 = service1.GetCertificateByP11(false);

            string user = x509.SubjectName.Name;

            if (files.Count > 0)
            {
                int sealcount = 0;
                int kzpcount = 0;
                try
                {
                    // Login errors are swallowed. The PIN is cached whenever LoginKey returns
                    // without throwing and pwd_checked is set, whatever code it returns.
                    UTCKey.LoginKey(pin);
                    if (pwd_checked)
                        CacheUtil.Set(StaticKey.S_KeyID, pin, 2);
                }
                catch
                {
                }
                foreach (var item in files)
                {
                    // The output path is the input path plus endex. For example, "a.pdf" with
                    // endex ".sig" writes "a.pdf.sig". The two dotted identifiers are passed
                    // through unchanged.
                    var reinfo = AtachAPI.GeneralFiles(item, item + endex, user, base64, "2.16.840.1.101.3.4.2.1", "2.16.840.1.101.3.4.1.2");

                    if (reinfo.Code == "0") {
                        sealcount = sealcount + 1;
                    }
                }

                // kzpcount is never incremented, so every file must return Code "0" for the method
                // to return true.
                if (sealcount + kzpcount == files.Count)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 获取电子印章钥匙PIN码;
        /// </summary>
        /// <returns></returns>
        internal static string GetKeyPin()
        {
            string key_id = string.Empty;
            string keyID = string.Empty;
            string keyPin = string.Empty;
            Service service = new Service();
            //获取输入的key_ID
            try
            {
                // GetKeyID returns JSON; only a Code of "0" makes its Result the key ID.
                key_id = service.GetKeyID();
                if (!string.IsNullOrEmpty(key_id))
                {
                    Return r = JsonUtil.Deserialize<Return>(key_id);
                    if (r.Code == "0")
                    {
                        keyID = r.Result.ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
            try
            {
                // The PIN is looked up in the cache under the key ID. Any exception during the
                // lookup, including one from an empty key ID, yields an empty string.
                keyPin = CacheUtil.Get(keyID).ToString();
            }
            catch
            {
                keyPin = string.Empty;
            }
            return keyPin;
        }


    }

    

    /// <summary>
    /// USBEvent
    /// </summary>
    public class USBEvent
    {
        /// <summary>
        /// The events are invoked without a null check. Handlers must be subscribed before
        /// startmonitor, or the invocation throws and the outer catch only logs it.
        /// </summary>
        public delegate void UkeyHandler();
        public event UkeyHandler UkeyInsertEvent;
        public event UkeyHandler UkeyPlugEvent;
        public event UkeyHandler UkeyChangedEvent;

        #region "读写ini文件"
        [System.Runtime.InteropServices.DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, System.Text.StringBuilder lpReturnedString, int nSize, string lpFileName);

        /// <summary>
        /// Reads at most 255 characters of an INI value, removes all spaces and splits on {" and "}
        /// while dropping empty pieces. For example, {"a"}{"b"} gives ["a","b"]. Returns null when
        /// the path is empty, the file is missing or the value is empty.
        /// </summary>
        private static string[] readProfile(string configstr, string keyStr, string path)
        {
            if (path.Length == 0) { return null; }
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(256);
            string[] strRet = null;
            if (File.Exists(path))
            {
                GetPrivateProfileString(configstr, keyStr, "", stringBuilder, 255, path);
                if (stringBuilder.Length > 0)
                {
                    string[] splitArr = new string[] { "{\"", "\"}" };
                    strRet = stringBuilder.ToString().Replace(" ", "").Split(splitArr, StringSplitOptions.RemoveEmptyEntries);
                }
            }
            return strRet;
        }
        #endregion

        /// <summary>
        /// Serializes the body of USBEventHandler, because WMI can raise insertion and removal
        /// callbacks on different threads.
        /// </summary>
        object lockobj = new object();
        /// <summary>
        /// 启动监控
        /// </summary>
        public void startmonitor()
        {
            // The same handler serves both watchers, which tell WMI to poll within 1 second; the
            // handler tells insertions and removals apart by event class name.
            AddUSBEventWatcher(USBEventHandler, USBEventHandler, new TimeSpan(0, 0, 1));
        }

        /// <summary>
        /// USBEvent事件处理
        /// </summary>
        byte eventRunCnt;
        /// <summary>
        /// Takes one WMI arrival and raises UkeyInsertEvent, UkeyPlugEvent or UkeyChangedEvent
        /// according to the event class name, then keeps IsInsertKey in step with the key.
        /// </summary>
        private void USBEventHandler(object sender, EventArrivedEventArgs e)
        {
            try
            {
                //1.解决重复监听2次的问题
                if (eventRunCnt > 0)
                {
                    // After a handled event the counter is 1, so the next arrival only resets it
                    // to 0 and returns. Arrivals therefore alternate between handled and dropped.
                    // This check runs outside the lock.
                    eventRunCnt = 0;
                    return;
                }
                lock (lockobj)
                {
                    //2.后续处理
                    eventRunCnt++;
                    if (e.NewEvent.ClassPath.ClassName == "__InstanceCreationEvent")
                    {
                        // After an insertion, the key is marked inserted when GetKeyCount reports
                        // Code "0" or its text contains "Unable to load library".
                        UkeyInsertEvent();
                        try
                        {
                            string keyinfo = new Service().GetKeyCount();
                            UtcResult r = UTCFn.DeserializeJson<UtcResult>(keyinfo);
                            if ("0".Equals(r.Code) || keyinfo.Contains("Unable to load library"))
                            {
                                ZalneLio.FormList.WS_Login.UC_KeyInfo.IsInsertKey = true;
                            }
                        }
                        catch (Exception ex)
                        {
                            Globals.logger.Error(ex);
                        }
                    }
                    else if (e.NewEvent.ClassPath.ClassName == "__InstanceDeletionEvent")
                    {
                        UkeyPlugEvent();
                        // The device check only runs when a key was marked inserted, so repeated
                        // removals after the flag clears do nothing.
                        if (ZalneLio.FormList.WS_Login.UC_KeyInfo.IsInsertKey)
                        {
                            //减少误报概率  如果插的是网银的key  在拔出的时候会产生误报 因此需要比对key的个数
                            try
                            {
                                UTCDriver driver = new UTCDriver();
                                List<KeyValuePair<String, Pkcs11Slot>> lis = driver.GetUsbDevices();
                                // The USB device count is compared with the stored KeyNum. For
                                // example, KeyNum 1 and 0 devices found clears the flag and shows
                                // the notice, while an equal count leaves the flag unchanged.
                                if (lis.Count != ZalneLio.FormList.WS_Login.kcou.KeyNum)
                                {
                                    ZalneLio.FormList.WS_Login.UC_KeyInfo.IsInsertKey = false;
                                    // The notice runs on a background thread, so the handler
                                    // releases the lock without waiting on the UI.
                                    Thread thrPopup = new Thread(new ThreadStart(PopKeyPlug));
                                    thrPopup.IsBackground = true;
                                    thrPopup.Start();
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
                        // Any other event class raises UkeyChangedEvent.
                        UkeyChangedEvent();
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
            }
        }

        //弹出UKEY拨出提示
        internal void PopKeyPlug()
        {
            try
            {
                // The flag is cleared here as well, so the notice leaves the key marked removed
                // even when it is called from elsewhere. The balloon is asked to stay for 500 ms.
                ZalneLio.FormList.WS_Login.UC_KeyInfo.IsInsertKey = false;
                ZalneLio.FormList.WS_Login.mini_noti.ShowBalloonTip(500, "提醒", "电子签章已拔出", System.Windows.Forms.ToolTipIcon.Warning);
            }
            catch (Exception ex) { Globals.logger.Error("弹出对话框的时候报错：" + ex.ToString()); }
        }

        /// <summary>
        /// USB监听设备插入/拔出
        /// </summary>
        ManagementEventWatcher insertWatcher;
        ManagementEventWatcher removeWatcher;
        private void AddUSBEventWatcher(EventArrivedEventHandler usbInsertHandler, EventArrivedEventHandler usbRemoveHandler, TimeSpan withinInterval)
        {
            try
            {
                // Both queries watch creation or deletion of Win32_USBControllerDevice instances
                // in the root\CIMV2 namespace, with privileges enabled on the scope.
                ManagementScope Scope = new ManagementScope("root\\CIMV2");
                Scope.Options.EnablePrivileges = true;
                if (null != usbInsertHandler)
                {
                    WqlEventQuery insertQuery = new WqlEventQuery("__InstanceCreationEvent", withinInterval, "TargetInstance isa 'Win32_USBControllerDevice'");
                    // The watchers are kept in fields so that they stay referenced after this
                    // method returns. A null handler skips its watcher.
                    insertWatcher = new ManagementEventWatcher(Scope, insertQuery);
                    insertWatcher.EventArrived += new EventArrivedEventHandler(usbInsertHandler);
                    insertWatcher.Start();
                }
                //注册USB移除事件监听 
                if (null != usbRemoveHandler)
                {
                    WqlEventQuery removeQuery = new WqlEventQuery("__InstanceDeletionEvent", withinInterval, "TargetInstance isa 'Win32_USBControllerDevice'");
                    removeWatcher = new ManagementEventWatcher(Scope, removeQuery);
                    removeWatcher.EventArrived += new EventArrivedEventHandler(usbRemoveHandler);
                    removeWatcher.Start();
                }
            }
            catch (Exception ex)
            {
                // A failure while creating or starting the watchers is only logged, so no USB
                // events arrive and the events are never raised.
                Globals.logger.Error(ex);
            }
        }
    }
}
