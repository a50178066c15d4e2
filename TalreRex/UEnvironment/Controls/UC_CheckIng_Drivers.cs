/*
 * Runs three diagnostics when the control loads: the hardware key, the signing client version and
 * a test signature. It shows each result in its own column as text rows, an icon and a label
 * colour. CheckKeyDriver fills CurrentCert, and CheckCrypt reads it, so the signature check runs
 * only after the key check has passed. Each check returns its message through out values into
 * fields. Clicks on a label, its picture or its third text box pass those fields, with otype and
 * ctype, to a help dialog. Failed checks add to the shared counter UC_CheckIng.PrNO.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using PriveDor;
using UTCServices = Pridevio.Utils.PRIDEVIOServices;
using privedor;
using Pridevio.Cores;
using Pridevio.Entities;
using Pridevio.Utils;
using UTCCrypt;
using TalreRex.Controls;
using TalreRex.Entities;
using TalreRex.Forms;
using UGlobals = Pridevio.Entities.UECfgs;
using TalreRex.Properties;
using TalreRex.Utils;

using UTCFn = Pridevio.Utils.PRIDEVIOFn;
using UES.API;
namespace TalreRex.UEnvironment.Controls
{
	/// <summary>
	/// Diagnostic panel for three checks shown side by side: the key, the signing client and a test
	/// signature. All checks run once, in the Load handler.
	/// </summary>
	public class UC_CheckIng_Drivers : UserControl
	{
		/// <summary>
		/// CSP name from CheckKeyDriver. Load writes it into key2_textBox only when the key check
		/// passes.
		/// </summary>
		private string cspname = string.Empty;

		/// <summary>
		/// Message from the key check. It is the text handed to the key help dialog, and "0" after
		/// a pass.
		/// </summary>
		private string CurrentMsg_Key = string.Empty;

		private string CurrentMsg_Client = string.Empty;

		private string CurrentMsg_Crypt = string.Empty;

		/// <summary>
		/// Holds model and serial number joined by a full-width colon, or a placeholder when
		/// nothing was read.
		/// </summary>
		private string keyid = string.Empty;

		private string subname = string.Empty;

		/// <summary>
		/// CurrentDigit and CurrentVer come from the "Digit" and "Version" entries of the client
		/// version reply. Either can be null when its entry is missing.
		/// </summary>
		private string CurrentDigit = string.Empty;

		private string CurrentVer = string.Empty;

		/// <summary>
		/// Set only by CheckKeyDriver: 1 or 2 on specific failures, otherwise 0. Both the key and
		/// the signature help dialogs receive it.
		/// </summary>
		private int otype;

		/// <summary>
		/// Set to 2 by CheckKeyDriver when several keys are found. CheckCrypt writes it through its
		/// out value, as 0, 1 for expired or 3 for locked. The two never collide, because
		/// CheckCrypt runs only after a passed key check.
		/// </summary>
		private int ctype;

		/// <summary>
		/// Cleared in Load for any other non-empty client type. It also decides whether the client
		/// help dialog opens.
		/// </summary>
		private bool bECP20 = true;

		internal const string np = "ngp11v211.dll";

		internal const string ytlm = "GM3000NJYT_P11.dll";

		internal const string lm = "gm3000_pkcs11.dll";

		/// <summary>
		/// Static, so the first key library found is shared by every instance of this control.
		/// </summary>
		internal static string npName = string.Empty;

		/// <summary>
		/// Filled by CheckKeyDriver from the key's certificate. CheckCrypt takes the expiry date
		/// and subject from it.
		/// </summary>
		private X509Certificate2 CurrentCert = null;

		private IContainer components = null;

		private TableLayoutPanel drivers_tableLayoutPanel;

		private TableLayoutPanel pic_tableLayoutPanel;

		private PictureBox title_pictureBox;

		private Label tit_label;

		private TableLayoutPanel all_tableLayoutPanel;

		private PictureBox client_pictureBox;

		private PictureBox key_pictureBox;

		private PictureBox line_pictureBox;

		private PictureBox crypt_pictureBox;

		private TableLayoutPanel homo_client_tableLayoutPanel;

		private Label client_label;

		private TableLayoutPanel homo_key_tableLayoutPanel;

		private Label key_label;

		private TableLayoutPanel homo_crypt_tableLayoutPanel;

		private Label crypt_label;

		private TableLayoutPanel k_tableLayoutPanel;

		private TableLayoutPanel c_tableLayoutPanel;

		private TableLayoutPanel s_tableLayoutPanel;

		private TableLayoutPanel k1_tableLayoutPanel;

		private TableLayoutPanel s1_tableLayoutPanel;

		private TableLayoutPanel c1_tableLayoutPanel;

		private PictureBox msg1_key_pictureBox;

		private PictureBox msg1_client_pictureBox;

		private PictureBox msg1_crypt_pictureBox;

		private TextBox key1_textBox;

		private TextBox key2_textBox;

		private TextBox client2_textBox;

		private TextBox client1_textBox;

		private TextBox crypt2_textBox;

		private TextBox crypt1_textBox;

		private TextBox key3_textBox;

		private PictureBox ok_key_pictureBox;

		private TextBox client3_textBox;

		private PictureBox ok_client_pictureBox;

		private TextBox crypt3_textBox;

		private PictureBox ok_crypt_pictureBox;

		public UC_CheckIng_Drivers()
		{
			// This is a static switch, so it turns off cross-thread checks for every control in
			// the process, not just this one.
			Control.CheckForIllegalCrossThreadCalls = false;
			InitializeComponent();
		}

		private void UC_CheckIng_Drivers_Load(object sender, EventArgs e)
		{
			PanelScrollHelper.InitializePanelScroll(drivers_tableLayoutPanel);
			PanelScrollHelper.InitializePanelScroll(all_tableLayoutPanel);
			// The out values are always assigned, even on failure, so keyid can be cleaned and
			// shown in both branches.
			bool blnKey = CheckKeyDriver(out CurrentMsg_Key, out keyid, out subname, out cspname, out otype);
			// Removes NUL characters that the model or serial number may carry before the id is
			// shown or tested for emptiness.
			keyid = keyid.Replace("\0", "");
			if (blnKey)
			{
				key1_textBox.Text = keyid;
				key2_textBox.Text = cspname;
				key3_textBox.Text = Forms.UF_Solvepr.TOK;
			}
			else
			{
				// The placeholder is used only when no id was read. Failures after the hardware
				// info step, such as a missing certificate, still show the real id.
				if (string.IsNullOrEmpty(keyid))
				{
					keyid = "未获取到钥匙信息";
				}
				key1_textBox.Text = keyid;
				key2_textBox.Text = CurrentMsg_Key;
				key3_textBox.Text = Forms.UF_Solvepr.TINFO;
			}
			// ECP20 checking stays on when ClientType is null or empty. Only a different,
			// non-empty client type turns it off.
			if (!string.IsNullOrEmpty(UGlobals.ClientType) && UGlobals.ClientType != "UECP20")
			{
				bECP20 = false;
			}
			if (bECP20)
			{
				bool flag = CheckClientForECP20(out CurrentMsg_Client, out CurrentDigit, out CurrentVer);
				// The placeholder also becomes the client message, so the help dialog shows it
				// instead of an empty text.
				if (string.IsNullOrEmpty(CurrentVer) || CurrentVer.Contains("null"))
				{
					CurrentVer = CurrentMsg_Client = "无版本信息";
				}
				// For example, Version "2.1" and Digit "32" display as 版本:2.1(32)位.
				client1_textBox.Text = $"版本:{CurrentVer}({CurrentDigit})位";
				if (flag)
				{
					client2_textBox.Text = "检测为国网版本";
					client3_textBox.Text = Forms.UF_Solvepr.TOK;
				}
				else
				{
					client2_textBox.Text = CurrentMsg_Client;
					client3_textBox.Text = Forms.UF_Solvepr.TINFO;
					// A client version that is read but not recognised as ECP20 counts as one
					// problem.
					UC_CheckIng.PrNO++;
				}
			}
			else
			{
				// Outside ECP20 mode the client is not checked at all. The local version and
				// bitness are shown and the item is marked OK.
				client1_textBox.Text = $"版本:{UTCFn.GetAuxCtlVer()}({UECfgs.CBit})位";
				client2_textBox.Text = "";
				client3_textBox.Text = Forms.UF_Solvepr.TOK;
				client_pictureBox.Image = Resources.testing_client_1;
				ok_client_pictureBox.Image = Resources.ok;
				client_label.ForeColor = MainForm_Utils.GetOKColor();
			}
			// Must run after CheckKeyDriver, which sets CurrentCert. CheckCrypt reads it without a
			// null check.
			if (blnKey)
			{
				bool locked = false;
				// CheckCrypt overwrites subname, so afterwards it holds the certificate subject or
				// the remaining-days warning.
				if (!CheckCrypt(out CurrentMsg_Crypt, out subname, out ctype, out locked))
				{
					UC_CheckIng.PrNO++;
					// A check that fails with an empty message still counts in PrNO but leaves the
					// text boxes at their designer defaults. A missing PIN does this.
					if (!string.IsNullOrEmpty(CurrentMsg_Crypt))
					{
						crypt2_textBox.Text = Forms.UF_Solvepr.TNOK;
						crypt1_textBox.Text = CurrentMsg_Crypt;
						crypt3_textBox.Text = Forms.UF_Solvepr.TINFO;
					}
				}
				else
				{
					crypt2_textBox.Text = Forms.UF_Solvepr.CRYPTOK;
					crypt1_textBox.Text = subname;
					crypt3_textBox.Text = Forms.UF_Solvepr.TOK;
				}
			}
			else
			{
				// Without a key the signature check is skipped, so the key and the signature count
				// as two problems.
				UC_CheckIng.PrNO += 2;
			}
		}

		/// <summary>
		/// Returns true only when exactly one key is found, its process runs, a CSP name exists,
		/// the hardware info code is "0" and the certificate has a non-empty subject. It also sets
		/// CurrentCert and the key's OK visuals.
		/// </summary>
		private bool CheckKeyDriver(out string msg, out string keyids, out string sname, out string cspname, out int oType)
		{
			// Assigning every out value first leaves them defined on each return path, including
			// the catch.
			msg = "";
			keyids = "";
			sname = "";
			cspname = "";
			oType = 0;
			Service service = new Service();
			UTCServices utcservices = new UTCServices();
			string result = string.Empty;
			try
			{
				List<string> keyType = utcservices.GetKeyType();
				// Several keys are rejected before the empty case, and an empty list falls through
				// to the next test.
				if (keyType.Count > 1)
				{
					msg = "检测到了多把电子钥匙";
					// Sets the field directly, not an out value. The key and signature help
					// dialogs both receive it.
					ctype = 2;
					return false;
				}
				if (keyType == null || keyType.Count <= 0)
				{
					msg = "未读取到电子钥匙，请检查电子钥匙是否插好";
					return false;
				}
				npName = keyType[0];
				// If the key process is not running, the method starts it and waits 300 ms. It
				// then checks exactly once more, so a slower start is reported as a failure.
				bool blnKeyProcess = MainForm_Utils.IsKeyProcessRuning(npName);
				if (!blnKeyProcess)
				{
					MainForm_Utils.RunKeyProcess(npName);
					Thread.Sleep(300);
					blnKeyProcess = MainForm_Utils.IsKeyProcessRuning(npName);
				}
				if (!blnKeyProcess)
				{
					msg = "电子钥匙进程未启动，请修复后重新启动签章客户端";
					npName = keyType[0];
					if (npName == "ngp11v211.dll" && File.Exists(Environment.SystemDirectory + "\\ngp11v211.dll"))
					{
						// oType tells the help dialog which repair applies: 1 for this library
						// found in the system directory, 2 for a missing CSP name.
						oType = 1;
					}
					return false;
				}
				result = service.GetKeyHWInfos();
				cspname = UC_CHKey_Utils.GetCSP();
				if (string.IsNullOrEmpty(cspname))
				{
					msg = "获取钥匙信息失败，需要重新重启签章客户端";
					oType = 2;
					return false;
				}
				// The reply is JSON with Code, Message and Result. Result holds a nested JSON
				// object with the model and serialnumber fields.
				UtcResult result2 = JsonUtil.Deserialize<UtcResult>(result);
				if (result2.Code != "0")
				{
					msg = result2.Message;
					return false;
				}
				HWInfo obj = JsonUtil.Deserialize<HWInfo>(result2.Result.ToString());
				// Set before the certificate steps, so Load can show the id even when those steps
				// fail.
				keyids = obj.model + "：" + obj.serialnumber;
				if (result2.Code == "0")
				{
					CurrentCert = UTCert.GetX509CertByPkcs();
					if (CurrentCert == null)
					{
						msg = "未检测到证书信息";
						return false;
					}
					// An empty subject skips the if and reaches the final return false with msg
					// still empty.
					sname = CurrentCert.Subject;
					if (!string.IsNullOrEmpty(sname))
					{
						key_pictureBox.Image = Resources.testing_data_1;
						ok_key_pictureBox.Image = Resources.ok;
						key_label.ForeColor = MainForm_Utils.GetOKColor();
						// On success msg holds the result code "0", not a description.
						msg = result2.Code;
						return true;
					}
				}
				else
				{
					msg = result2.Message;
				}
			}
			catch (Exception ex2)
			{
				msg = ex2.Message;
			}
			return false;
		}

		private bool CheckClientForECP20(out string msg, out string digit, out string version)
		{
			msg = string.Empty;
			UAEKey uAEKey = new UAEKey();
			digit = string.Empty;
			version = string.Empty;
			try
			{
				// A code of "0" means the version data was returned. Any other code reports its
				// Message.
				UtcResult result = JsonUtil.Deserialize<UtcResult>(uAEKey.GetVerType());
				string code = result.Code;
				if (code == "0")
				{
					Dictionary<string, string> dictionary = JsonUtil.Deserialize<Dictionary<string, string>>(result.Result.ToString());
					// TryGetValue sets the out value to null when the key is missing. Load
					// replaces a null or empty version with its placeholder.
					dictionary.TryGetValue("Digit", out digit);
					dictionary.TryGetValue("Version", out version);
					if (UC_CHKey_Utils.IsECP20Client(version))
					{
						client_pictureBox.Image = Resources.testing_client_1;
						ok_client_pictureBox.Image = Resources.ok;
						client_label.ForeColor = MainForm_Utils.GetOKColor();
						msg = code;
						return true;
					}
					// The version was read but is not an ECP20 client. msg stays empty, so Load
					// shows an empty client message unless it substitutes the no-version text.
					return false;
				}
				msg = result.Message;
			}
			catch (Exception ex2)
			{
				msg = ex2.Message;
			}
			return false;
		}

		/// <summary>
		/// Fails if the certificate has expired, the key is still locked after the login dialog, or
		/// no PIN is stored. Otherwise it signs a test message and passes only on result code "0".
		/// </summary>
		private bool CheckCrypt(out string msg, out string subname, out int cType, out bool locked)
		{
			// Read up front so the early returns still report the lock state.
			locked = Device_Login.Locked;
			msg = string.Empty;
			subname = string.Empty;
			string result = string.Empty;
			cType = 0;
			UtcResult result2;
			try
			{
				UTCCrypt.UTCCrypt uTCCrypt = new UTCCrypt.UTCCrypt();
				// Expiry and the current time are compared as whole Unix seconds. The certificate
				// counts as expired only when NotAfter is strictly earlier.
				int num = UTConvert.ToUnixTime(CurrentCert.NotAfter);
				int num2 = UTConvert.ToUnixTime(DateTime.Now);
				if (num < num2)
				{
					msg = "证书已经过期";
					crypt2_textBox.ForeColor = Color.Red;
					cType = 1;
					return false;
				}
				subname = CurrentCert.Subject;
				// 30 days is 2,592,000 seconds. With 1,000,000 seconds left, integer division
				// gives 11 days.
				int num3 = 60 * 60 * 24 * 30;
				int num4 = num - num2;
				if (num4 < num3 && num4 >= 0)
				{
					// Inside the warning window the subject is replaced by the remaining-days
					// text, which Load shows on success.
					int num5 = num4 / 60 / 60 / 24;
					subname = "证书有效期仅剩 " + num5.ToString() + " 天";
					crypt2_textBox.ForeColor = Color.FromArgb(255, 171, 0);
				}
				// The login dialog receives blnLocked: true. Afterwards the static
				// Device_Login.Locked is read again, because the dialog may change it.
				Device_Login device_Login = new Device_Login(blnLocked: true);
				// A modal dialog, so Load blocks here until the user closes it.
				device_Login.ShowDialog();
				locked = Device_Login.Locked;
				if (locked)
				{
					msg = "电子钥匙锁定，需要解锁";
					cType = 3;
					return false;
				}
				if (UC_CHKeyInfos.UC_KeyInfo == null || string.IsNullOrEmpty(UC_CHKeyInfos.UC_KeyInfo.KeyPin))
				{
					return false;
				}
				Globals.logger.Error("签名证书DN：" + subname);
				// Signs the fixed text "test" with the library's SHA1 constant. The JSON reply is
				// parsed after the try.
				result = uTCCrypt.SignMsg("test", subname, UTCCrypt.UTCCrypt.SHA1);
			}
			catch (Exception ex2)
			{
				msg = ex2.Message;
				// Any exception message containing "UID" becomes the driver reinstall hint. Every
				// other exception text is passed through unchanged.
				if (ex2.Message.Contains("UID"))
				{
					msg = "电子钥匙驱动异常，请重新安装电子钥匙驱动";
				}
				return false;
			}
			// Parsing happens outside the try, so a reply that cannot be deserialized throws out
			// of CheckCrypt into Load.
			result2 = JsonUtil.Deserialize<UtcResult>(result);
			if (result2.Code == "0")
			{
				crypt_pictureBox.Image = Resources.testing_client_1;
				ok_crypt_pictureBox.Image = Resources.ok;
				crypt_label.ForeColor = MainForm_Utils.GetOKColor();
				msg = result2.Code;
				return true;
			}
			msg = result2.Message;
			return false;
		}

		private void key_label_Click(object sender, EventArgs e)
		{
			// Modal help for the key item, built from the key message and both problem codes.
			Forms.UF_Solvepr uF_Solvepr = new Forms.UF_Solvepr(CheckType.Driver_Key, CurrentMsg_Key, otype, ctype);
			uF_Solvepr.ShowDialog();
		}

		private void client_label_Click(object sender, EventArgs e)
		{
			// Outside ECP20 mode, clicking the client item does nothing.
			if (bECP20)
			{
				// The client dialog receives the raw digit and version strings instead of otype
				// and ctype.
				Forms.UF_Solvepr uF_Solvepr = new Forms.UF_Solvepr(CheckType.Driver_Client, CurrentMsg_Client, CurrentDigit, CurrentVer, IsSpacePro: false);
				uF_Solvepr.ShowDialog();
			}
		}

		private void crypt_label_Click(object sender, EventArgs e)
		{
			// Uses the same otype and ctype as the key dialog but passes the signature message.
			Forms.UF_Solvepr uF_Solvepr = new Forms.UF_Solvepr(CheckType.Driver_Sign, CurrentMsg_Crypt, otype, ctype);
			uF_Solvepr.ShowDialog();
		}

		private void key1_textBox_MouseHover(object sender, EventArgs e)
		{
			// The text boxes are 140 to 150 pixels wide and single-line, so long ids and messages
			// are read through this tip. The msg1 icons reuse the first-row handlers.
			MainForm_Utils.TipShow(key1_textBox, key1_textBox.Text);
		}

		private void key2_textBox_MouseHover(object sender, EventArgs e)
		{
			MainForm_Utils.TipShow(key2_textBox, key2_textBox.Text);
		}

		private void key3_textBox_MouseHover(object sender, EventArgs e)
		{
			MainForm_Utils.TipShow(key3_textBox, key3_textBox.Text);
		}

		private void client1_textBox_MouseHover(object sender, EventArgs e)
		{
			MainForm_Utils.TipShow(client1_textBox, client1_textBox.Text);
		}

		private void client2_textBox_MouseHover(object sender, EventArgs e)
		{
			MainForm_Utils.TipShow(client2_textBox, client2_textBox.Text);
		}

		private void client3_textBox_MouseHover(object sender, EventArgs e)
		{
			MainForm_Utils.TipShow(client3_textBox, client3_textBox.Text);
		}

		private void crypt1_textBox_MouseHover(object sender, EventArgs e)
		{
			MainForm_Utils.TipShow(crypt1_textBox, crypt1_textBox.Text);
		}

		private void crypt2_textBox_MouseHover(object sender, EventArgs e)
		{
			MainForm_Utils.TipShow(crypt2_textBox, crypt2_textBox.Text);
		}

		private void crypt3_textBox_MouseHover(object sender, EventArgs e)
		{
			MainForm_Utils.TipShow(crypt3_textBox, crypt3_textBox.Text);
		}

		private void drivers_tableLayoutPanel_Paint(object sender, PaintEventArgs e)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds three columns: key, client and signature. Each column has a picture and a
		/// clickable label in all_tableLayoutPanel, plus a panel of three text rows. The middle row
		/// of each column (key2, client2, crypt2) is created hidden and 5 pixels tall, so only the
		/// first and third rows show text. Labels start amber and turn to the OK colour when their
		/// check passes.
		/// </summary>
		private void InitializeComponent()
		{
			this.drivers_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.pic_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.title_pictureBox = new System.Windows.Forms.PictureBox();
			this.tit_label = new System.Windows.Forms.Label();
			this.all_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.s1_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.c1_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.homo_crypt_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.crypt_label = new System.Windows.Forms.Label();
			this.homo_key_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.key_label = new System.Windows.Forms.Label();
			this.homo_client_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.client_label = new System.Windows.Forms.Label();
			this.crypt_pictureBox = new System.Windows.Forms.PictureBox();
			this.client_pictureBox = new System.Windows.Forms.PictureBox();
			this.key_pictureBox = new System.Windows.Forms.PictureBox();
			this.k_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.key3_textBox = new System.Windows.Forms.TextBox();
			this.ok_key_pictureBox = new System.Windows.Forms.PictureBox();
			this.key2_textBox = new System.Windows.Forms.TextBox();
			this.msg1_key_pictureBox = new System.Windows.Forms.PictureBox();
			this.key1_textBox = new System.Windows.Forms.TextBox();
			this.c_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.client3_textBox = new System.Windows.Forms.TextBox();
			this.ok_client_pictureBox = new System.Windows.Forms.PictureBox();
			this.client2_textBox = new System.Windows.Forms.TextBox();
			this.client1_textBox = new System.Windows.Forms.TextBox();
			this.msg1_client_pictureBox = new System.Windows.Forms.PictureBox();
			this.s_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.crypt3_textBox = new System.Windows.Forms.TextBox();
			this.ok_crypt_pictureBox = new System.Windows.Forms.PictureBox();
			this.crypt2_textBox = new System.Windows.Forms.TextBox();
			this.crypt1_textBox = new System.Windows.Forms.TextBox();
			this.msg1_crypt_pictureBox = new System.Windows.Forms.PictureBox();
			this.k1_tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.line_pictureBox = new System.Windows.Forms.PictureBox();
			this.drivers_tableLayoutPanel.SuspendLayout();
			this.pic_tableLayoutPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.title_pictureBox)).BeginInit();
			this.all_tableLayoutPanel.SuspendLayout();
			this.homo_crypt_tableLayoutPanel.SuspendLayout();
			this.homo_key_tableLayoutPanel.SuspendLayout();
			this.homo_client_tableLayoutPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.crypt_pictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.client_pictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.key_pictureBox)).BeginInit();
			this.k_tableLayoutPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ok_key_pictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.msg1_key_pictureBox)).BeginInit();
			this.c_tableLayoutPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ok_client_pictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.msg1_client_pictureBox)).BeginInit();
			this.s_tableLayoutPanel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.ok_crypt_pictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.msg1_crypt_pictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.line_pictureBox)).BeginInit();
			base.SuspendLayout();
			this.drivers_tableLayoutPanel.ColumnCount = 3;
			this.drivers_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 14f));
			this.drivers_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
			this.drivers_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 14f));
			this.drivers_tableLayoutPanel.Controls.Add(this.pic_tableLayoutPanel, 1, 1);
			this.drivers_tableLayoutPanel.Controls.Add(this.all_tableLayoutPanel, 1, 3);
			this.drivers_tableLayoutPanel.Controls.Add(this.line_pictureBox, 1, 5);
			this.drivers_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.drivers_tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
			this.drivers_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
			this.drivers_tableLayoutPanel.Name = "drivers_tableLayoutPanel";
			this.drivers_tableLayoutPanel.RowCount = 6;
			this.drivers_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10f));
			this.drivers_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20f));
			this.drivers_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20f));
			this.drivers_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 110f));
			this.drivers_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 10f));
			this.drivers_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 2f));
			this.drivers_tableLayoutPanel.Size = new System.Drawing.Size(878, 172);
			this.drivers_tableLayoutPanel.TabIndex = 3;
			this.drivers_tableLayoutPanel.Paint += new System.Windows.Forms.PaintEventHandler(drivers_tableLayoutPanel_Paint);
			this.pic_tableLayoutPanel.ColumnCount = 2;
			this.pic_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20f));
			this.pic_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
			this.pic_tableLayoutPanel.Controls.Add(this.title_pictureBox, 0, 0);
			this.pic_tableLayoutPanel.Controls.Add(this.tit_label, 1, 0);
			this.pic_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.pic_tableLayoutPanel.Location = new System.Drawing.Point(14, 10);
			this.pic_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
			this.pic_tableLayoutPanel.Name = "pic_tableLayoutPanel";
			this.pic_tableLayoutPanel.RowCount = 1;
			this.pic_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100f));
			this.pic_tableLayoutPanel.Size = new System.Drawing.Size(850, 20);
			this.pic_tableLayoutPanel.TabIndex = 0;
			this.title_pictureBox.Image = TalreRex.Properties.Resources.椭圆_33;
			this.title_pictureBox.Location = new System.Drawing.Point(0, 0);
			this.title_pictureBox.Margin = new System.Windows.Forms.Padding(0);
			this.title_pictureBox.Name = "title_pictureBox";
			this.title_pictureBox.Size = new System.Drawing.Size(20, 20);
			this.title_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.title_pictureBox.TabIndex = 0;
			this.title_pictureBox.TabStop = false;
			this.tit_label.AutoSize = true;
			this.tit_label.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tit_label.Font = new System.Drawing.Font("黑体", 13f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, 134);
			this.tit_label.Location = new System.Drawing.Point(20, 0);
			this.tit_label.Margin = new System.Windows.Forms.Padding(0);
			this.tit_label.Name = "tit_label";
			this.tit_label.Size = new System.Drawing.Size(830, 20);
			this.tit_label.TabIndex = 1;
			this.tit_label.Text = "电子签章组件检测  -  共3项";
			this.tit_label.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			this.all_tableLayoutPanel.ColumnCount = 6;
			this.all_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 110f));
			this.all_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 170f));
			this.all_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 110f));
			this.all_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 170f));
			this.all_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 110f));
			this.all_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 180f));
			this.all_tableLayoutPanel.Controls.Add(this.s1_tableLayoutPanel, 5, 1);
			this.all_tableLayoutPanel.Controls.Add(this.c1_tableLayoutPanel, 3, 1);
			this.all_tableLayoutPanel.Controls.Add(this.homo_crypt_tableLayoutPanel, 4, 1);
			this.all_tableLayoutPanel.Controls.Add(this.homo_key_tableLayoutPanel, 0, 1);
			this.all_tableLayoutPanel.Controls.Add(this.homo_client_tableLayoutPanel, 2, 1);
			this.all_tableLayoutPanel.Controls.Add(this.crypt_pictureBox, 4, 0);
			this.all_tableLayoutPanel.Controls.Add(this.client_pictureBox, 2, 0);
			this.all_tableLayoutPanel.Controls.Add(this.key_pictureBox, 0, 0);
			this.all_tableLayoutPanel.Controls.Add(this.k_tableLayoutPanel, 1, 0);
			this.all_tableLayoutPanel.Controls.Add(this.c_tableLayoutPanel, 3, 0);
			this.all_tableLayoutPanel.Controls.Add(this.s_tableLayoutPanel, 5, 0);
			this.all_tableLayoutPanel.Controls.Add(this.k1_tableLayoutPanel, 1, 1);
			this.all_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.all_tableLayoutPanel.Location = new System.Drawing.Point(14, 50);
			this.all_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
			this.all_tableLayoutPanel.Name = "all_tableLayoutPanel";
			this.all_tableLayoutPanel.RowCount = 2;
			this.all_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 80f));
			this.all_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30f));
			this.all_tableLayoutPanel.Size = new System.Drawing.Size(850, 110);
			this.all_tableLayoutPanel.TabIndex = 1;
			this.s1_tableLayoutPanel.ColumnCount = 2;
			this.s1_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30f));
			this.s1_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
			this.s1_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.s1_tableLayoutPanel.Location = new System.Drawing.Point(670, 80);
			this.s1_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
			this.s1_tableLayoutPanel.Name = "s1_tableLayoutPanel";
			this.s1_tableLayoutPanel.RowCount = 1;
			this.s1_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100f));
			this.s1_tableLayoutPanel.Size = new System.Drawing.Size(180, 30);
			this.s1_tableLayoutPanel.TabIndex = 14;
			this.c1_tableLayoutPanel.ColumnCount = 2;
			this.c1_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30f));
			this.c1_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
			this.c1_tableLayoutPanel.Location = new System.Drawing.Point(390, 80);
			this.c1_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
			this.c1_tableLayoutPanel.Name = "c1_tableLayoutPanel";
			this.c1_tableLayoutPanel.RowCount = 1;
			this.c1_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100f));
			this.c1_tableLayoutPanel.Size = new System.Drawing.Size(170, 30);
			this.c1_tableLayoutPanel.TabIndex = 13;
			this.homo_crypt_tableLayoutPanel.ColumnCount = 3;
			this.homo_crypt_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20f));
			this.homo_crypt_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
			this.homo_crypt_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20f));
			this.homo_crypt_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20f));
			this.homo_crypt_tableLayoutPanel.Controls.Add(this.crypt_label, 1, 0);
			this.homo_crypt_tableLayoutPanel.Location = new System.Drawing.Point(560, 80);
			this.homo_crypt_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
			this.homo_crypt_tableLayoutPanel.Name = "homo_crypt_tableLayoutPanel";
			this.homo_crypt_tableLayoutPanel.RowCount = 1;
			this.homo_crypt_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100f));
			this.homo_crypt_tableLayoutPanel.Size = new System.Drawing.Size(110, 30);
			this.homo_crypt_tableLayoutPanel.TabIndex = 8;
			this.crypt_label.AutoSize = true;
			this.crypt_label.Dock = System.Windows.Forms.DockStyle.Fill;
			this.crypt_label.Font = new System.Drawing.Font("黑体", 13f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, 134);
			this.crypt_label.ForeColor = System.Drawing.Color.FromArgb(255, 171, 0);
			this.crypt_label.Location = new System.Drawing.Point(20, 0);
			this.crypt_label.Margin = new System.Windows.Forms.Padding(0);
			this.crypt_label.Name = "crypt_label";
			this.crypt_label.Size = new System.Drawing.Size(70, 30);
			this.crypt_label.TabIndex = 2;
			this.crypt_label.Text = "数字签名";
			this.crypt_label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.crypt_label.Click += new System.EventHandler(crypt_label_Click);
			this.homo_key_tableLayoutPanel.ColumnCount = 3;
			this.homo_key_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20f));
			this.homo_key_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
			this.homo_key_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20f));
			this.homo_key_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 20f));
			this.homo_key_tableLayoutPanel.Controls.Add(this.key_label, 1, 0);
			this.homo_key_tableLayoutPanel.Location = new System.Drawing.Point(0, 80);
			this.homo_key_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
			this.homo_key_tableLayoutPanel.Name = "homo_key_tableLayoutPanel";
			this.homo_key_tableLayoutPanel.RowCount = 1;
			this.homo_key_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100f));
			this.homo_key_tableLayoutPanel.Size = new System.Drawing.Size(110, 30);
			this.homo_key_tableLayoutPanel.TabIndex = 7;
			this.key_label.AutoSize = true;
			this.key_label.Dock = System.Windows.Forms.DockStyle.Fill;
			this.key_label.Font = new System.Drawing.Font("黑体", 13f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, 134);
			this.key_label.ForeColor = System.Drawing.Color.FromArgb(255, 171, 0);
			this.key_label.Location = new System.Drawing.Point(20, 0);
			this.key_label.Margin = new System.Windows.Forms.Padding(0);
			this.key_label.Name = "key_label";
			this.key_label.Size = new System.Drawing.Size(70, 30);
			this.key_label.TabIndex = 2;
			this.key_label.Text = "电子钥匙";
			this.key_label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.key_label.Click += new System.EventHandler(key_label_Click);
			this.homo_client_tableLayoutPanel.ColumnCount = 3;
			this.homo_client_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 10f));
			this.homo_client_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
			this.homo_client_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 10f));
			this.homo_client_tableLayoutPanel.Controls.Add(this.client_label, 1, 0);
			this.homo_client_tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.homo_client_tableLayoutPanel.Location = new System.Drawing.Point(280, 80);
			this.homo_client_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
			this.homo_client_tableLayoutPanel.Name = "homo_client_tableLayoutPanel";
			this.homo_client_tableLayoutPanel.RowCount = 1;
			this.homo_client_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100f));
			this.homo_client_tableLayoutPanel.Size = new System.Drawing.Size(110, 30);
			this.homo_client_tableLayoutPanel.TabIndex = 6;
			this.client_label.AutoSize = true;
			this.client_label.Dock = System.Windows.Forms.DockStyle.Fill;
			this.client_label.Font = new System.Drawing.Font("黑体", 13f, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel, 134);
			this.client_label.ForeColor = System.Drawing.Color.FromArgb(255, 171, 0);
			this.client_label.Location = new System.Drawing.Point(10, 0);
			this.client_label.Margin = new System.Windows.Forms.Padding(0);
			this.client_label.Name = "client_label";
			this.client_label.Size = new System.Drawing.Size(90, 30);
			this.client_label.TabIndex = 2;
			this.client_label.Text = "签章客户端";
			this.client_label.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.client_label.Click += new System.EventHandler(client_label_Click);
			this.crypt_pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.crypt_pictureBox.Image = TalreRex.Properties.Resources.testing_client_2;
			this.crypt_pictureBox.Location = new System.Drawing.Point(580, 5);
			this.crypt_pictureBox.Margin = new System.Windows.Forms.Padding(20, 5, 20, 5);
			this.crypt_pictureBox.Name = "crypt_pictureBox";
			this.crypt_pictureBox.Size = new System.Drawing.Size(70, 70);
			this.crypt_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.crypt_pictureBox.TabIndex = 4;
			this.crypt_pictureBox.TabStop = false;
			this.crypt_pictureBox.Click += new System.EventHandler(crypt_label_Click);
			this.client_pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.client_pictureBox.Image = TalreRex.Properties.Resources.testing_client_2;
			this.client_pictureBox.Location = new System.Drawing.Point(300, 5);
			this.client_pictureBox.Margin = new System.Windows.Forms.Padding(20, 5, 20, 5);
			this.client_pictureBox.Name = "client_pictureBox";
			this.client_pictureBox.Size = new System.Drawing.Size(70, 70);
			this.client_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.client_pictureBox.TabIndex = 2;
			this.client_pictureBox.TabStop = false;
			this.client_pictureBox.Click += new System.EventHandler(client_label_Click);
			this.key_pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.key_pictureBox.Image = TalreRex.Properties.Resources.testing_data_2;
			this.key_pictureBox.Location = new System.Drawing.Point(20, 5);
			this.key_pictureBox.Margin = new System.Windows.Forms.Padding(20, 5, 20, 5);
			this.key_pictureBox.Name = "key_pictureBox";
			this.key_pictureBox.Size = new System.Drawing.Size(70, 70);
			this.key_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
			this.key_pictureBox.TabIndex = 0;
			this.key_pictureBox.TabStop = false;
			this.key_pictureBox.Click += new System.EventHandler(key_label_Click);
			this.k_tableLayoutPanel.ColumnCount = 2;
			this.k_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30f));
			this.k_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
			this.k_tableLayoutPanel.Controls.Add(this.key3_textBox, 1, 2);
			this.k_tableLayoutPanel.Controls.Add(this.ok_key_pictureBox, 0, 2);
			this.k_tableLayoutPanel.Controls.Add(this.key2_textBox, 3, 1);
			this.k_tableLayoutPanel.Controls.Add(this.msg1_key_pictureBox, 0, 0);
			this.k_tableLayoutPanel.Controls.Add(this.key1_textBox, 1, 0);
			this.k_tableLayoutPanel.Location = new System.Drawing.Point(110, 0);
			this.k_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
			this.k_tableLayoutPanel.Name = "k_tableLayoutPanel";
			this.k_tableLayoutPanel.RowCount = 3;
			this.k_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 45f));
			this.k_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5f));
			this.k_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30f));
			this.k_tableLayoutPanel.Size = new System.Drawing.Size(170, 80);
			this.k_tableLayoutPanel.TabIndex = 9;
			this.key3_textBox.BackColor = System.Drawing.Color.White;
			this.key3_textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.key3_textBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.key3_textBox.Location = new System.Drawing.Point(30, 59);
			this.key3_textBox.Margin = new System.Windows.Forms.Padding(0, 9, 0, 0);
			this.key3_textBox.Name = "key3_textBox";
			this.key3_textBox.ReadOnly = true;
			this.key3_textBox.Size = new System.Drawing.Size(140, 15);
			this.key3_textBox.TabIndex = 11;
			this.key3_textBox.Text = "尚未检测";
			this.key3_textBox.Click += new System.EventHandler(key_label_Click);
			this.key3_textBox.MouseHover += new System.EventHandler(key3_textBox_MouseHover);
			this.ok_key_pictureBox.Image = TalreRex.Properties.Resources.ask;
			this.ok_key_pictureBox.Location = new System.Drawing.Point(0, 50);
			this.ok_key_pictureBox.Margin = new System.Windows.Forms.Padding(0);
			this.ok_key_pictureBox.Name = "ok_key_pictureBox";
			this.ok_key_pictureBox.Size = new System.Drawing.Size(30, 30);
			this.ok_key_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.ok_key_pictureBox.TabIndex = 10;
			this.ok_key_pictureBox.TabStop = false;
			this.key2_textBox.BackColor = System.Drawing.Color.White;
			this.key2_textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.key2_textBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.key2_textBox.Location = new System.Drawing.Point(30, 45);
			this.key2_textBox.Margin = new System.Windows.Forms.Padding(0);
			this.key2_textBox.Multiline = true;
			this.key2_textBox.Name = "key2_textBox";
			this.key2_textBox.ReadOnly = true;
			this.key2_textBox.Size = new System.Drawing.Size(140, 5);
			this.key2_textBox.TabIndex = 9;
			this.key2_textBox.Visible = false;
			this.key2_textBox.MouseHover += new System.EventHandler(key2_textBox_MouseHover);
			this.msg1_key_pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.msg1_key_pictureBox.Image = TalreRex.Properties.Resources.msg;
			this.msg1_key_pictureBox.Location = new System.Drawing.Point(0, 0);
			this.msg1_key_pictureBox.Margin = new System.Windows.Forms.Padding(0);
			this.msg1_key_pictureBox.Name = "msg1_key_pictureBox";
			this.msg1_key_pictureBox.Size = new System.Drawing.Size(30, 45);
			this.msg1_key_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.msg1_key_pictureBox.TabIndex = 6;
			this.msg1_key_pictureBox.TabStop = false;
			this.msg1_key_pictureBox.MouseHover += new System.EventHandler(key1_textBox_MouseHover);
			this.key1_textBox.BackColor = System.Drawing.Color.White;
			this.key1_textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.key1_textBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.key1_textBox.Location = new System.Drawing.Point(30, 15);
			this.key1_textBox.Margin = new System.Windows.Forms.Padding(0, 15, 0, 0);
			this.key1_textBox.Name = "key1_textBox";
			this.key1_textBox.ReadOnly = true;
			this.key1_textBox.Size = new System.Drawing.Size(140, 15);
			this.key1_textBox.TabIndex = 8;
			this.key1_textBox.MouseHover += new System.EventHandler(key1_textBox_MouseHover);
			this.c_tableLayoutPanel.ColumnCount = 2;
			this.c_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30f));
			this.c_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
			this.c_tableLayoutPanel.Controls.Add(this.client3_textBox, 1, 2);
			this.c_tableLayoutPanel.Controls.Add(this.ok_client_pictureBox, 0, 2);
			this.c_tableLayoutPanel.Controls.Add(this.client2_textBox, 4, 1);
			this.c_tableLayoutPanel.Controls.Add(this.client1_textBox, 1, 0);
			this.c_tableLayoutPanel.Controls.Add(this.msg1_client_pictureBox, 0, 0);
			this.c_tableLayoutPanel.Location = new System.Drawing.Point(390, 0);
			this.c_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
			this.c_tableLayoutPanel.Name = "c_tableLayoutPanel";
			this.c_tableLayoutPanel.RowCount = 3;
			this.c_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 45f));
			this.c_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5f));
			this.c_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30f));
			this.c_tableLayoutPanel.Size = new System.Drawing.Size(170, 80);
			this.c_tableLayoutPanel.TabIndex = 10;
			this.client3_textBox.BackColor = System.Drawing.Color.White;
			this.client3_textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.client3_textBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.client3_textBox.Location = new System.Drawing.Point(30, 59);
			this.client3_textBox.Margin = new System.Windows.Forms.Padding(0, 9, 0, 0);
			this.client3_textBox.Name = "client3_textBox";
			this.client3_textBox.ReadOnly = true;
			this.client3_textBox.Size = new System.Drawing.Size(140, 15);
			this.client3_textBox.TabIndex = 12;
			this.client3_textBox.Text = "尚未检测";
			this.client3_textBox.Click += new System.EventHandler(client_label_Click);
			this.client3_textBox.MouseHover += new System.EventHandler(client3_textBox_MouseHover);
			this.ok_client_pictureBox.Image = TalreRex.Properties.Resources.ask;
			this.ok_client_pictureBox.Location = new System.Drawing.Point(0, 50);
			this.ok_client_pictureBox.Margin = new System.Windows.Forms.Padding(0);
			this.ok_client_pictureBox.Name = "ok_client_pictureBox";
			this.ok_client_pictureBox.Size = new System.Drawing.Size(30, 30);
			this.ok_client_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.ok_client_pictureBox.TabIndex = 11;
			this.ok_client_pictureBox.TabStop = false;
			this.client2_textBox.BackColor = System.Drawing.Color.White;
			this.client2_textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.client2_textBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.client2_textBox.Location = new System.Drawing.Point(30, 45);
			this.client2_textBox.Margin = new System.Windows.Forms.Padding(0);
			this.client2_textBox.Multiline = true;
			this.client2_textBox.Name = "client2_textBox";
			this.client2_textBox.ReadOnly = true;
			this.client2_textBox.Size = new System.Drawing.Size(140, 5);
			this.client2_textBox.TabIndex = 10;
			this.client2_textBox.Visible = false;
			this.client2_textBox.MouseHover += new System.EventHandler(client2_textBox_MouseHover);
			this.client1_textBox.BackColor = System.Drawing.Color.White;
			this.client1_textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.client1_textBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.client1_textBox.Location = new System.Drawing.Point(30, 15);
			this.client1_textBox.Margin = new System.Windows.Forms.Padding(0, 15, 0, 0);
			this.client1_textBox.Name = "client1_textBox";
			this.client1_textBox.ReadOnly = true;
			this.client1_textBox.Size = new System.Drawing.Size(140, 15);
			this.client1_textBox.TabIndex = 9;
			this.client1_textBox.MouseHover += new System.EventHandler(client1_textBox_MouseHover);
			this.msg1_client_pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.msg1_client_pictureBox.Image = TalreRex.Properties.Resources.msg;
			this.msg1_client_pictureBox.Location = new System.Drawing.Point(0, 0);
			this.msg1_client_pictureBox.Margin = new System.Windows.Forms.Padding(0);
			this.msg1_client_pictureBox.Name = "msg1_client_pictureBox";
			this.msg1_client_pictureBox.Size = new System.Drawing.Size(30, 45);
			this.msg1_client_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.msg1_client_pictureBox.TabIndex = 7;
			this.msg1_client_pictureBox.TabStop = false;
			this.msg1_client_pictureBox.MouseHover += new System.EventHandler(client1_textBox_MouseHover);
			this.s_tableLayoutPanel.ColumnCount = 2;
			this.s_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30f));
			this.s_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
			this.s_tableLayoutPanel.Controls.Add(this.crypt3_textBox, 1, 2);
			this.s_tableLayoutPanel.Controls.Add(this.ok_crypt_pictureBox, 0, 2);
			this.s_tableLayoutPanel.Controls.Add(this.crypt2_textBox, 4, 1);
			this.s_tableLayoutPanel.Controls.Add(this.crypt1_textBox, 1, 0);
			this.s_tableLayoutPanel.Controls.Add(this.msg1_crypt_pictureBox, 0, 0);
			this.s_tableLayoutPanel.Location = new System.Drawing.Point(670, 0);
			this.s_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
			this.s_tableLayoutPanel.Name = "s_tableLayoutPanel";
			this.s_tableLayoutPanel.RowCount = 3;
			this.s_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 45f));
			this.s_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 5f));
			this.s_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30f));
			this.s_tableLayoutPanel.Size = new System.Drawing.Size(180, 80);
			this.s_tableLayoutPanel.TabIndex = 11;
			this.crypt3_textBox.BackColor = System.Drawing.Color.White;
			this.crypt3_textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.crypt3_textBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.crypt3_textBox.Location = new System.Drawing.Point(30, 59);
			this.crypt3_textBox.Margin = new System.Windows.Forms.Padding(0, 9, 0, 0);
			this.crypt3_textBox.Name = "crypt3_textBox";
			this.crypt3_textBox.ReadOnly = true;
			this.crypt3_textBox.Size = new System.Drawing.Size(150, 15);
			this.crypt3_textBox.TabIndex = 13;
			this.crypt3_textBox.Text = "尚未检测";
			this.crypt3_textBox.Click += new System.EventHandler(crypt_label_Click);
			this.crypt3_textBox.MouseHover += new System.EventHandler(crypt3_textBox_MouseHover);
			this.ok_crypt_pictureBox.Image = TalreRex.Properties.Resources.ask;
			this.ok_crypt_pictureBox.Location = new System.Drawing.Point(0, 50);
			this.ok_crypt_pictureBox.Margin = new System.Windows.Forms.Padding(0);
			this.ok_crypt_pictureBox.Name = "ok_crypt_pictureBox";
			this.ok_crypt_pictureBox.Size = new System.Drawing.Size(30, 30);
			this.ok_crypt_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.ok_crypt_pictureBox.TabIndex = 12;
			this.ok_crypt_pictureBox.TabStop = false;
			this.crypt2_textBox.BackColor = System.Drawing.Color.White;
			this.crypt2_textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.crypt2_textBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.crypt2_textBox.Location = new System.Drawing.Point(30, 45);
			this.crypt2_textBox.Margin = new System.Windows.Forms.Padding(0);
			this.crypt2_textBox.Multiline = true;
			this.crypt2_textBox.Name = "crypt2_textBox";
			this.crypt2_textBox.ReadOnly = true;
			this.crypt2_textBox.Size = new System.Drawing.Size(150, 5);
			this.crypt2_textBox.TabIndex = 11;
			this.crypt2_textBox.Text = "未检测证书";
			this.crypt2_textBox.Visible = false;
			this.crypt2_textBox.MouseHover += new System.EventHandler(crypt2_textBox_MouseHover);
			this.crypt1_textBox.BackColor = System.Drawing.Color.White;
			this.crypt1_textBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.crypt1_textBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.crypt1_textBox.Location = new System.Drawing.Point(30, 15);
			this.crypt1_textBox.Margin = new System.Windows.Forms.Padding(0, 15, 0, 0);
			this.crypt1_textBox.Name = "crypt1_textBox";
			this.crypt1_textBox.ReadOnly = true;
			this.crypt1_textBox.Size = new System.Drawing.Size(150, 15);
			this.crypt1_textBox.TabIndex = 10;
			this.crypt1_textBox.Text = "未检测签名";
			this.crypt1_textBox.MouseHover += new System.EventHandler(crypt1_textBox_MouseHover);
			this.msg1_crypt_pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.msg1_crypt_pictureBox.Image = TalreRex.Properties.Resources.msg;
			this.msg1_crypt_pictureBox.Location = new System.Drawing.Point(0, 0);
			this.msg1_crypt_pictureBox.Margin = new System.Windows.Forms.Padding(0);
			this.msg1_crypt_pictureBox.Name = "msg1_crypt_pictureBox";
			this.msg1_crypt_pictureBox.Size = new System.Drawing.Size(30, 45);
			this.msg1_crypt_pictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
			this.msg1_crypt_pictureBox.TabIndex = 8;
			this.msg1_crypt_pictureBox.TabStop = false;
			this.msg1_crypt_pictureBox.MouseHover += new System.EventHandler(crypt1_textBox_MouseHover);
			this.k1_tableLayoutPanel.ColumnCount = 2;
			this.k1_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 30f));
			this.k1_tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100f));
			this.k1_tableLayoutPanel.Location = new System.Drawing.Point(110, 80);
			this.k1_tableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
			this.k1_tableLayoutPanel.Name = "k1_tableLayoutPanel";
			this.k1_tableLayoutPanel.RowCount = 1;
			this.k1_tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100f));
			this.k1_tableLayoutPanel.Size = new System.Drawing.Size(170, 30);
			this.k1_tableLayoutPanel.TabIndex = 12;
			this.line_pictureBox.BackgroundImage = TalreRex.Properties.Resources.line_all;
			this.line_pictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
			this.line_pictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.line_pictureBox.Location = new System.Drawing.Point(14, 170);
			this.line_pictureBox.Margin = new System.Windows.Forms.Padding(0);
			this.line_pictureBox.Name = "line_pictureBox";
			this.line_pictureBox.Size = new System.Drawing.Size(850, 2);
			this.line_pictureBox.TabIndex = 2;
			this.line_pictureBox.TabStop = false;
			base.AutoScaleDimensions = new System.Drawing.SizeF(7f, 13f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.Controls.Add(this.drivers_tableLayoutPanel);
			this.Font = new System.Drawing.Font("黑体", 13f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, 134);
			base.Margin = new System.Windows.Forms.Padding(0);
			base.Name = "UC_CheckIng_Drivers";
			base.Size = new System.Drawing.Size(878, 172);
			base.Load += new System.EventHandler(UC_CheckIng_Drivers_Load);
			this.drivers_tableLayoutPanel.ResumeLayout(false);
			this.pic_tableLayoutPanel.ResumeLayout(false);
			this.pic_tableLayoutPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.title_pictureBox)).EndInit();
			this.all_tableLayoutPanel.ResumeLayout(false);
			this.homo_crypt_tableLayoutPanel.ResumeLayout(false);
			this.homo_crypt_tableLayoutPanel.PerformLayout();
			this.homo_key_tableLayoutPanel.ResumeLayout(false);
			this.homo_key_tableLayoutPanel.PerformLayout();
			this.homo_client_tableLayoutPanel.ResumeLayout(false);
			this.homo_client_tableLayoutPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.crypt_pictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.client_pictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.key_pictureBox)).EndInit();
			this.k_tableLayoutPanel.ResumeLayout(false);
			this.k_tableLayoutPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.ok_key_pictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.msg1_key_pictureBox)).EndInit();
			this.c_tableLayoutPanel.ResumeLayout(false);
			this.c_tableLayoutPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.ok_client_pictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.msg1_client_pictureBox)).EndInit();
			this.s_tableLayoutPanel.ResumeLayout(false);
			this.s_tableLayoutPanel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.ok_crypt_pictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.msg1_crypt_pictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.line_pictureBox)).EndInit();
			base.ResumeLayout(false);
		}
	}
}
