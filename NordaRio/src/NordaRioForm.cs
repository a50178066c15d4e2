/*
 * Runs a hidden, minimized form that checks an XML update list on a server and, when it lists a
 * newer version for the configured software than the one stored in the current user's registry,
 * asks the user and downloads the installer. The constructor opens the registry key and then calls
 * upThreadFun, which hooks the WebClient events, reads the configuration, runs the first check
 * right away and starts a repeating timer for later checks. checkUpdate stores the server version
 * and download address in fields that UpdateOne reads. UpdateOne sets LocalFileName, which the
 * download-completed handler then uses.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Net;
using System.Xml;
using System.Timers;
using System.Threading;
using Microsoft.Win32;

namespace NordaRio
{
	internal class NordaRioForm : System.Windows.Forms.Form
	{
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Parsed "Update" root of the server list; it is cleared and reloaded on every check.
		/// </summary>
		XmlNode xNodeMain = null;
		/// <summary>
		/// Writable registry key under the current user. It stays null if the key does not exist,
		/// and checkUpdate then gives up before comparing versions.
		/// </summary>
		RegistryKey rsg = null;
		string interval = string.Empty; //检测更新的时间间隔

		/// <summary>
		/// Set while the upgrade dialog is open, so a timer tick during that time shows no second
		/// dialog.
		/// </summary>
		bool ifmessageboxexist = false;
		/// <summary>
		/// Cleared when the user chooses Cancel, which turns every later checkUpdate call into an
		/// immediate return.
		/// </summary>
		bool ifcheck = true;
		/// <summary>
		/// These keep their values from earlier checks, because checkUpdate never resets them.
		/// </summary>
		string download = "";
		string newVersion = "";
		WebClient wc;

		System.Timers.Timer timer4update = new System.Timers.Timer();
		/// <summary>
		/// Starts signaled, so the first progress event can enter; WaitOne/Set lets only one
		/// progress handler at a time read and write totalLength.
		/// </summary>
		AutoResetEvent autoResetEvent = new AutoResetEvent(true);
		/// <summary>
		/// -1 means the remote length has not been read yet.
		/// </summary>
		int totalLength = -1; 
		string LocalFileName = "";


		internal NordaRioForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			
			// Timer ticks run on a thread-pool thread and show message boxes from there, so the
			// cross-thread check is switched off.
			Control.CheckForIllegalCrossThreadCalls = false; //对于其他线程创建的控件进行控制
			WindowState = FormWindowState.Minimized;         //最小化EvnoTro
			this.ShowInTaskbar = false;


            this.GetReg(); //读取注册表升级版本号


			this.runThread();

		}
		//读取注册表升级版本号
		void GetReg()
		{
			if (rsg == null)
			{
				// OpenSubKey returns null when the key is missing, so rsg can remain null.
				rsg = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("SOFTWARE\\" + ConfigXML.ConfigStr(ConfigXML.RegistryName), true);	
			}
		}
        void runThread()
        {
			upThreadFun();
		}
		void upThreadFun()
		{
			try
			{
				if (wc == null)
				{
					wc = new WebClient();
				}
				// These handlers are added once, because runThread is called only from the
				// constructor.
				wc.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(wcDownloadFileCompleted);
				//注册下载进度事件
				wc.DownloadProgressChanged += new DownloadProgressChangedEventHandler(wcDownloadProgressChanged);
			}
			catch
			{ }


			string softname = string.Empty;
			string strWebURL = string.Empty;
            try
            {
				softname = ConfigXML.ConfigStr(ConfigXML.SoftName);
				strWebURL = ConfigXML.ConfigStr(ConfigXML.ServerURL); //升级地址
				strWebURL = ConfigXML.ConfigURL(strWebURL);
				interval = ConfigXML.ConfigStr(ConfigXML.UpdateInterval);

			}
			catch(Exception ex)
			{
			
                MessageBox.Show(ex.ToString());
          
			}
	
			//第一次检测
		    checkUpdate(softname, strWebURL);


			//获取定时时间间隔
			try
			{
				// The configured interval is in minutes, so "30" gives 1,800,000 ms. If the
				// interval is empty or not a number, Convert throws, the catch swallows it and the
				// timer never starts, leaving only the first check.
				timer4update.Interval = 60000 * System.Convert.ToInt32(interval); //设定时间间隔
				timer4update.Elapsed += new ElapsedEventHandler(timer4updateElapsed);	//设定定时器事件
				timer4update.Enabled = true;	//使定时器开始工作
			}
			catch
			{ }
		}



        //更新文件进度
        void wcDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Blocks until any other progress event has called Set.
            autoResetEvent.WaitOne();

            if (totalLength < 0) 
            {
                //文件总长，该进度事件中只有第一次能成功获取
                WebHeaderCollection responseHeaders = wc.ResponseHeaders;
                if (responseHeaders != null) 
                {
                    // TryParse sets totalLength to 0 on failure, so the header is read at most
                    // once per download.
                    Int32.TryParse(responseHeaders["Content-Length"], out totalLength);
                }
            }

            autoResetEvent.Set();
        }

        //更新文件完成
        void wcDownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            try
            {

                // The download went to a ".tmp" name and is renamed to the final name only after
                // it completes; e is not examined. File.Move throws an IOException if the final
                // name already exists.
                if (File.Exists(LocalFileName + ".tmp"))
                {
                    File.Move(LocalFileName + ".tmp", LocalFileName);
                    FileInfo fileifo = new FileInfo(LocalFileName);
                    // Only a renamed file larger than 5242880 bytes is started; a smaller one is
                    // just left in place.
                    if (fileifo.Length > 5242880)
                    {
                        System.Diagnostics.Process.Start(LocalFileName);
                    }
                }
            }
            catch (System.IO.FileNotFoundException er)
            {
                throw new System.IO.FileNotFoundException("FileNotFoundException:", er);
            }
            catch (System.IO.IOException er)
            {
                throw new System.IO.IOException("IOException:", er);
            }
           
           
        }

        //2009-7-16添加定时器
        void timer4updateElapsed(object sender,ElapsedEventArgs e)
        {
            this.runUpdate();
        }
		//添加运行升级方法，避免代码重复
		void runUpdate()
		{
			string softname = string.Empty;
            try
            {
                string strWebURL = ConfigXML.ConfigURL(ConfigXML.ConfigStr(ConfigXML.ServerURL)); //升级地址
                softname = ConfigXML.ConfigStr(ConfigXML.SoftName);
                checkUpdate(softname, strWebURL);
            }
            catch
            { }
		}



        //检测升级，有新版本时提示用户升级
        void checkUpdate(string softname,string url)
        {
            try
            {
                // Stays false for the rest of the run after the user chose Cancel.
                if (ifcheck == false)
				{
					return;
				}
				//开始升级
				Stream myStream=null;
				xNodeMain = null; //每次检测都重新读取服务器列表

				if (xNodeMain == null)
				{
					myStream=wc.OpenRead(new System.Uri(url)); //xml文件的地址

					XmlDocument update = new XmlDocument();
					update.Load(myStream);
					myStream.Close();
				
					xNodeMain = update.SelectSingleNode("Update");	//查找文件头
				}

                
				foreach (XmlNode node in xNodeMain.ChildNodes)
				{
					// A Soft node without a Name attribute throws, and the outer catch ends the
					// check silently.
					if (node.Name == "Soft"&& node.Attributes["Name"].Value.ToLower() ==softname.ToLower())
					{
						foreach (XmlNode entry in node.ChildNodes)
						{
                            if (entry.Name == "Update")
                            {
                                // An Update entry of "0" stops the check, but only Version or
                                // DownLoad values read before it are kept.
                                if (entry.InnerText == "0")
								{
									return;
								}

							}
                            else if (entry.Name == "Version") //检查版本号
							{
								newVersion = entry.InnerText;

							}
							else if (entry.Name == "DownLoad") //下载地址
							{
								download = entry.InnerText;
							}
							
						}
					}
					
				}
				if (newVersion == "" || download == "")
				{
					return;
				}

				System.Version tmpServerVersion = new System.Version(newVersion);
				string tmpClientVersion = "";

                if (rsg == null)	//判断注册表升级版本号是否为空
				{
					tmpClientVersion = "0.0.0.0";
				}
				else if (rsg.GetValue("Version") != null) //判断是否存在升级版本号
				{
					tmpClientVersion = System.Convert.ToString(rsg.GetValue("Version"));
				}
				else //没有升级版本BZ_UpdateNeeded
				{
					tmpClientVersion = "0.0.0.0";
				}

                if (tmpClientVersion == "0.0.0.0")
				{
					return;
				}
				System.Version tmpRsgVersion = new System.Version(tmpClientVersion);
                if (tmpServerVersion <= tmpRsgVersion) //升级号与检测更新升级号比较
				{
					return;
				}

                if (ifmessageboxexist == false)
				{
					ifmessageboxexist = true;
					// Yes starts the download, Cancel stops all later checks and exits the
					// application, and No just clears the flag so the next timer tick asks again.
					DialogResult dr = MessageBox.Show("当前版本号：" + tmpClientVersion + "\n新版本号：" + newVersion + "\n确认是否升级？如果不更新可能会影响正常使用！\n升级请点是(Y)，取消点否(N)，不再提醒请点取消", "电子钥匙辅助控件有新版本", MessageBoxButtons.YesNoCancel);
					if (dr == DialogResult.Yes)
					{
						ifmessageboxexist = false;
						this.UpdateOne(softname);
					}
					else if (dr == DialogResult.Cancel)
					{
						ifmessageboxexist = false;
						ifcheck = false; 
						if (myStream != null)
						{
							myStream.Dispose();
						}
                      
                        wc.Dispose();

						System.Windows.Forms.Application.Exit();
					}
                    else
					{
						ifmessageboxexist = false;
					}
				}


            }
            catch
            {
            }
        }


		void UpdateOne(string softname)
		{
            try
            {
                totalLength = -1;
                // Takes the text after the last '/', so "a/b/setup.exe" gives "setup.exe", saved
                // in the current directory.
                string NewLocalFileName = download.Substring(download.LastIndexOf("/")+1);//文件名部分


                LocalFileName = System.IO.Directory.GetCurrentDirectory() + @"\" + NewLocalFileName;
                if (System.IO.File.Exists(LocalFileName)) //如果文件存在则比较文件版本号需要更新取出更新
				{
					System.Version tmpUpServerVersion = new System.Version(newVersion);
					System.Diagnostics.FileVersionInfo ver = System.Diagnostics.FileVersionInfo.GetVersionInfo(LocalFileName);
					string tmpUpLocalVersion = ver.FileVersion;


					// If the existing file has no file version, none of the branches runs and
					// nothing is downloaded.
					if (tmpUpLocalVersion != null && tmpUpLocalVersion.Length>0)
					{
						System.Version tmpUpClientVersion = new System.Version(ver.FileVersion);

						if (tmpUpServerVersion <= tmpUpClientVersion)
						{
							FileInfo info = new FileInfo(LocalFileName);

							Stream myStream = wc.OpenRead(new System.Uri(download));//basefile为远程文件

							WebHeaderCollection responseHeaders = wc.ResponseHeaders;
							if (responseHeaders != null)
							{
								if (Int32.TryParse(responseHeaders["Content-Length"], out totalLength))
								{
									// A local file whose version is at least the server's and
									// whose size matches Content-Length is taken as already
									// downloaded and is started directly.
									if (totalLength == info.Length) //本机文件大小与远程文件大小相同，说明已经下载了
									{
										System.Diagnostics.Process.Start(LocalFileName);
									}
									else
									{
										File.Delete(LocalFileName);

										wc.DownloadFileAsync(new System.Uri(download), LocalFileName + ".tmp");	//第一次更新文件

									}
								}
							}

						}
                        else //如果版本号小于服务器文件
						{
							File.Delete(LocalFileName);

							wc.DownloadFileAsync(new System.Uri(download), LocalFileName + ".tmp");	//第一次更新文件
						}
					}

				}

			else	//文件不存在则直接下载
			{
				wc.DownloadFileAsync(new System.Uri(download), LocalFileName + ".tmp");	//第一次更新文件

			}


				
			}
			catch(Exception ex)
			{
                // Any failure, such as a malformed version string, ends here with a message box.
                MessageBox.Show("升级失败"+ex);
            }

	}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Only a disposing call releases the designer components; the WebClient and the timer
			// are not disposed here.
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.SuspendLayout();
			// 
			// NordaRioForm
			// 
            this.AutoScaleDimensions = new System.Drawing.SizeF(5F, 9F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(237, 196);
            this.Font = new System.Drawing.Font("黑体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(134)));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "NordaRioForm";
            this.ShowIcon = false;
            this.Text = "示例签章客户端升级";
            this.ResumeLayout(false);
		}
		#endregion
	}
}
