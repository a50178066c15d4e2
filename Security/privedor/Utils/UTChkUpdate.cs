/*
 * Checks for updates of the auxiliary control program and launches them. Install XML is downloaded
 * from a host read from an ini file or from the UTC3W setting. CanUpdate compares the Version of a
 * named Soft entry with the installed version, GetDLCernterUrl pulls the DownLoad text of that
 * entry, startUpdate runs the local update executable, and killNordaRio ends a running update
 * process. Errors are logged, and the methods return empty, false or code values rather than
 * throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using Pridevio.Entities;
using Pridevio.Utils;
using UTCFn = Pridevio.Utils.PRIDEVIOFn;

namespace PriveDor.Utils
{
    class UTChkUpdate
    {
        internal static string compname = "示例公司";//公司的版权信息
        /// <summary>
        /// Prefers UpdateName.exe in the auxiliary install folder and falls back to UpdateName +
        /// "Tool.exe" without checking that it exists, so a missing file only shows up as a logged
        /// Process.Start error. The process is started but not waited on.
        /// </summary>
        public void startUpdate()
        {
            try
            {
                string FilePath = UTCFn.GetAuxInstallPath();
                string updateFilePath = FilePath + "\\" + UTCFn.UpdateName + ".exe"; //避免控制端和辅控端下载的安装文件出现文件名冲突
                if (!File.Exists(updateFilePath))
                {
                    updateFilePath = FilePath + "\\" + UTCFn.UpdateName + "Tool.exe";
                }

                ProcessStartInfo proc = new ProcessStartInfo();
                proc.UseShellExecute = true;
                //FileName属性表示要启动的应用程序，譬如exe文件名.这里注意，要输入文件后缀譬如.exe
                proc.FileName = updateFilePath;

                try
                {
                    Process.Start(proc);

                }
                catch (Exception ex)
                {
                    Globals.logger.Error(ex);

                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);

            }

        }

        /// <summary>
        /// 结束应用程序
        /// </summary>
        /// <returns></returns>
        public string killNordaRio()
        {
            // Returns "0" when no process with either name is running or when one was killed, "-2"
            // when such processes run but every one has a window title, and "-1" on any exception.
            string UpdatePath = UTCFn.UpdateName;
            try
            {
                //处理可能的应用程序名称
                Process[] temp = Process.GetProcessesByName(UpdatePath);
                if (temp.Length == 0)
                {
                    temp = Process.GetProcessesByName("NordaRioTool");//尝试下另一个辅控端升级的程序

                    if (temp.Length == 0) return "0";
                }
                // Only the first process with an empty main window title is closed and killed
                // before the method returns; Kill follows CloseMainWindow at once, without
                // waiting.
                foreach (Process p in temp)
                {
                    if (p.MainWindowTitle == "")
                    {
                        p.CloseMainWindow();
                        p.Kill();
                        Globals.logger.Error("结束进程");

                        return "0";
                    }
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error("结束进程的时候报错：" + ex.ToString());
                return "-1";
            }
            return "-2";
        }


        public string GetXmlContents()
        {
            string url2 = string.Empty;
            string returnStr = string.Empty;

            try
            {
                // The configured host must include the scheme, since new Uri needs an absolute
                // address. Ini, Uri and network failures all end up as an empty string.
                url2 = UTCFn.ReadUtcekaciIniValue("UTCHOST", "hostName");
                url2 = url2 + "/res/c/pc/install.xml";

                using (WebClient web = new WebClient())
                {
                    //part1: 得到服务器响应 并将其转换为字符串  

                    byte[] cache = web.DownloadData(new Uri(url2));
                    returnStr = Encoding.UTF8.GetString(cache);
                }

            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                returnStr = string.Empty;
            }
            return returnStr;
        }

        public string GetUTC3WHostXmlContents()
        {
            string url2 = string.Empty;
            string returnStr = string.Empty;

            try
            {
                // Port 8080 is appended straight to the setting, so the UTC3W value must be a
                // scheme and host with no trailing slash or port.
                url2 = global::PriveDor.Properties.Settings.Default.UTC3W + ":8080/utcres/e/install.xml";

                using (WebClient web = new WebClient())
                {
                    //part1: 得到服务器响应 并将其转换为字符串  

                    byte[] cache = web.DownloadData(new Uri(url2));
                    returnStr = Encoding.UTF8.GetString(cache);
                }
            }
            catch (Exception ex)
            {
                Globals.logger.Error(ex);
                returnStr = string.Empty;
            }

            return returnStr;
        }
        /// <summary>
        /// 是否更新：服务器上的版本高于本机版本，则返回true，否则返回false
        /// </summary>
        /// <param name="xmlcontent"></param>
        /// <param name="softname"></param>
        /// <returns></returns>
        public bool CanUpdate(string xmlcontent, string softname, out string oold, out string nnew)
        {
            oold = "";
            nnew = "";
            string Version = string.Empty;
            string DownLoad = string.Empty;
            XmlDocument doc = new XmlDocument();
            // A null XmlResolver means external entities or DTDs named in the downloaded XML are
            // not fetched.
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(xmlcontent);

                // The root must be named Update; otherwise Updatenode is null, the foreach throws,
                // and the catch returns false. A Soft element without a Name attribute throws the
                // same way.
                XmlNode Updatenode = doc.SelectSingleNode("Update");
                foreach (XmlNode x in Updatenode)
                {
                    if (x.Name == "Soft")
                    {
                        if (x.Attributes["Name"].Value.ToLower() == softname.ToLower())
                        {
                            foreach (XmlNode xxnode in x)
                            {
                                if (xxnode.Name == "Update")
                                {
                                    // An Update child of "0" ends the check at once, even if
                                    // Version was already read, and any other value is skipped. A
                                    // later Soft with the same name overwrites Version and
                                    // DownLoad.
                                    if (xxnode.InnerText == "0")
                                        return false;//0为无更新
                                    continue;
                                }
                                else if (xxnode.Name == "Version")
                                {
                                    Version = xxnode.InnerText;
                                }
                                else if (xxnode.Name == "DownLoad")
                                {
                                    DownLoad = xxnode.InnerText;
                                }
                            }
                        }
                    }
                }
                if (Version == "" || DownLoad == "")
                    return false;
                // System.Version needs two to four numeric parts: "2.1" parses, but "2.1-beta"
                // throws and the method returns false.
                Version letest = new Version(Version);

                string UTCVer = UTCFn.GetAuxCtlVer();
                if (string.IsNullOrEmpty(UTCVer))
                {
                    UTCVer = "0.0.0.0";
                }
                oold = UTCVer;
                nnew = Version;

                Version UTCVersion = new Version(UTCVer);

                if (letest <= UTCVersion)//服务器版本不大于本机版本
                {
                    return false;
                }

                return true;//需要更新
            }
            catch (Exception ex)
            {

                Globals.logger.Error(ex.ToString());
            }
            return false;
        }

        public string GetDLCernterUrl(string xmlcontent, string softname)
        {
            string DownLoad = string.Empty;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            try
            {
                // A bare ampersand in a download URL would make LoadXml fail, so every & becomes
                // *, and the returned URL carries * wherever the file had &.
                if (xmlcontent.Contains("&"))
                {
                    xmlcontent = xmlcontent.Replace("&", "*");
                }

                doc.LoadXml(xmlcontent);
            }
            catch (Exception ex)
            {
                // After a load failure the document is empty, SelectSingleNode returns null, and
                // the foreach below throws, which its catch turns into an empty string.
                Globals.logger.Error(ex);
            }
            XmlNode Updatenode = doc.SelectSingleNode("Update");
            try
            {
                foreach (XmlNode x in Updatenode)
                {
                    if (x.Name == "Soft")
                    {
                        if (x.Attributes["Name"].Value.ToLower() == softname.ToLower())
                        {
                            foreach (XmlNode xxnode in x)
                            {
                                if (xxnode.Name == "DownLoad")
                                {
                                    DownLoad = xxnode.InnerText;
                                    // The break leaves only the inner loop, so a later Soft with
                                    // the same name can still overwrite DownLoad; with no match
                                    // the result is empty.
                                    break;
                                }
                            }
                        }
                    }
                }

                return DownLoad;
            }
            catch (Exception ex)
            {

                Globals.logger.Error(ex.ToString());
                return "";
            }
        }


        /// <summary>
        /// Compares a version supplied by the caller instead of one read from XML. oold and nnew
        /// are set only after both versions parse, so they stay empty when either one is invalid.
        /// </summary>
        public bool CanUpdate(string interalver, out string oold, out string nnew)
        {
            oold = "";
            nnew = "";
            try
            {
                string UTCVer = UTCFn.GetAuxCtlVer();
                if (string.IsNullOrEmpty(UTCVer))
                {
                    UTCVer = "0.0.0.0";
                }
                Version UTCVersion = new Version(UTCVer);

                Version inVersion = new Version(interalver);
                oold = UTCVer;
                nnew = interalver;
                if (inVersion <= UTCVersion)//服务器版本不大于本机版本
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Globals.logger.Error("版本对比：" + ex?.ToString());
                return false;
            }
        }

    }
}
