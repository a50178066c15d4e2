/*
 * Dialog that asks for the hardware key's password and then either seals PDF files or signs and
 * encrypts files with that key; a second tab shows a QR code. The six-argument constructor stores
 * page, position, reason and location and draws a QR code of type "seal". The three-argument
 * constructor stores endname and a Base64 certificate and draws type "cert". On OK,
 * ok_button_Click decides from those fields which KeyUtils call to make, and it sets AllResult to
 * "True" on success for the caller to read after the form closes. FormClosing clears the inputs
 * and the shared static MainCert.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ZalneLio.Utils;
using Pridevio.Utils;

namespace ZalneLio.FormList
{
    public partial class WS_SIG : Form
    {
        /// <summary>
        /// Passed on to KeyUtils; when sealing, each element becomes the PdfOrOffpath of one seal
        /// request.
        /// </summary>
        List<string> pdfbytes;
        /// <summary>
        /// Stays 0 unless the sealing constructor received a page number. Only a positive value
        /// turns on sealing in ok_button_Click.
        /// </summary>
        int pagenumber = 0;
        float xpos = 0;
        float ypos = 0;
        string strr = string.Empty;
        string strl = string.Empty;

        string encStrbase64 = string.Empty;
        string endex = string.Empty;

        /// <summary>
        /// Static, so it is shared by every instance and cleared when any WS_SIG closes.
        /// </summary>
        internal static byte[] MainCert;

        /// <summary>
        /// 窗体移动,设置鼠标偏移量
        /// </summary>
        private Point mouseOff;

        /// <summary>
        /// 窗体移动,鼠标左键按下标志位
        /// </summary>
        private bool leftFlag;

        /// <summary>
        /// 窗体移动,鼠标左键按下事件:更改鼠标偏移量
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bdevice_label_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Stores the negated click point inside the label. The label sits at the form's
                // origin, so adding this to the screen cursor position keeps the grabbed point
                // under the cursor. For example, a click at (10,5) with the cursor at screen
                // (300,200) puts the form at (290,195).
                mouseOff = new Point(-e.X, -e.Y);//得到变量的值
                leftFlag = true;                  //点击左键按下时标注为true;
            }
        }

        /// <summary>
        /// 窗体移动,鼠标移动事件:实时更改窗体位置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bdevice_label_MouseMove(object sender, MouseEventArgs e)
        {
            if (leftFlag)
            {
                // MousePosition is in screen coordinates, the same space as a top-level form's
                // Location.
                Point mouseSet = Control.MousePosition;
                mouseSet.Offset(mouseOff.X, mouseOff.Y);  //设置移动后的位置
                Location = mouseSet;
            }
        }

        /// <summary>
        /// 窗体移动,鼠标离开事件:重绘控件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bdevice_label_MouseUp(object sender, MouseEventArgs e)
        {
            if (leftFlag)
            {
                leftFlag = false;//释放鼠标后标注为false;
                this.Refresh();//刷新出窗体
            }
        }

        /// <summary>
        /// Empty unless an operation succeeded, in which case it holds result.ToString(), which is
        /// "True".
        /// </summary>
        internal string AllResult = string.Empty;

        public WS_SIG()
        {
            InitializeComponent();
            Control.CheckForIllegalCrossThreadCalls=false;
        }
        /// <summary>
        /// 天翼CA签署
        /// </summary>
        /// <param name="pdfstreams"></param>
        /// <param name="pageNo"></param>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="strReason"></param>
        /// <param name="strLocation"></param>
        public WS_SIG(List<string> pdfstreams, int pageNo, float x, float y, string strReason, string strLocation)
        {
            InitializeComponent();
            Control.CheckForIllegalCrossThreadCalls = false;
            pdfbytes = pdfstreams;
            pagenumber = pageNo;
            xpos = x;
            ypos = y;
            strr = strReason;
            strl = strLocation;
            // Runs after the fields are set. The QR code is drawn once, during construction.
            WSLoad();
        }

        /// <summary>
        /// 通用加密
        /// </summary>
        /// <param name="pdfstreams"></param>
        /// <param name="endname"></param>
        /// <param name="certbase64"></param>
        public WS_SIG(List<string> pdfstreams,string endname,string certbase64)
        {
            InitializeComponent();
            Control.CheckForIllegalCrossThreadCalls = false;
            pdfbytes = pdfstreams;
            encStrbase64 = certbase64;
            endex = endname;
            WSLoad_Sigfile();
        }
        #region 关闭窗体

        /// <summary>
        /// Bound to both the cancel button and the title-bar close image.
        /// </summary>
        private void close_Click(object sender, EventArgs e)
        {
            Close();
            this.Dispose();
        }
        #endregion

        /// <summary>
        /// 置顶
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PopTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Setting TopMost off and back on re-asserts top-most order on each 2000 ms tick.
                // Exceptions are swallowed so the timer keeps firing.
                this.TopMost = false;
                this.TopMost = true;//窗口置顶
                this.BringToFront();//顶层显示 调用BringToFront方法
            }
            catch (Exception)
            { }
        }

        #region 刷新二维码
        private void Refeh(string type, out string channelid)
        {
            try
            {
                // A missing cache entry makes ToString throw. The catch treats that as empty, and
                // a new UUID is then stored under the same key so later calls reuse it.
                channelid = CacheUtil.Get("channelid").ToString();
            }
            catch
            {
                channelid = "";
            }
            if (string.IsNullOrEmpty(channelid))
            {
                channelid = PRIDEVIOFn.NewUuidString();
                CacheUtil.Set("channelid", channelid, 2);
            }

            // For example, with channel id abc and type seal, the payload is the configured qrurl
            // followed by ?cid=abc&type=seal.
            string qrurldata = Properties.Settings.Default.qrurl
               + "?cid=" + channelid
               + "&type=" + type;
            // The box width (170) is passed as the image size so the code fills the square cell.
            string qrimgsize = QR_pictureBox.Width.ToString();
            string imgsizeStr = qrimgsize;
            string imgsizeStr2 = "704214";
            string imgsizeStr3 = "1";
            Image img = UTCFn.GetQRCodeBase64(imgsizeStr, imgsizeStr2, imgsizeStr3, qrurldata);
            QR_pictureBox.Image = img;
        }
        #endregion

        #region 刷新二维码
        private void read_button_Click(object sender, EventArgs e)
        {
            string channelid = string.Empty;
        }
        #endregion

        #region 初始化
        private void WSLoad()
        {
            string channelid = string.Empty;
            Refeh("seal", out channelid);
        }
        private void WSLoad_Sigfile()
        {
            string channelid = string.Empty;
            Refeh("cert", out channelid);
        }
        #endregion

        #region 确定签署
        private void ok_button_Click(object sender, EventArgs e)
        {
            tip_textBox.Text = string.Empty;
            // An empty password stops before any key access, and the reason is shown in
            // tip_textBox.
            if(string.IsNullOrEmpty(pwd_textBox.Text))
            {
                tip_textBox.Text="密码为空";
                return;
            }
            // If any KeyUtils call throws, the empty catch leaves the form open with its last
            // status text and AllResult unchanged.
            try
            {
                bool result = false;
                // Sealing runs only when the six-argument constructor supplied a positive page
                // number.
                if (pagenumber > 0)
                {
                    tip_textBox.Text = "签署中...";
                    // Each file is sealed with the key's seal at the page, position, reason and location given.
                    result = KeyUtils.SealByKey(pwd_textBox.Text, KeyUtils.GetSeal(pwd_textBox.Text), KeyUtils.GetCertDn(), pdfbytes.ConvertAll(f => new SortedList<string, string> {
                        { "PdfOrOffpath", f }, { "PageNo", pagenumber.ToString() }, { "XPos", xpos.ToString() }, { "YPos", ypos.ToString() }, { "SignReason", strr }, { "SignLocation", strl } }));
                }
                // Only the encryption constructor sets both fields.
                if(!string.IsNullOrEmpty(encStrbase64)&&!string.IsNullOrEmpty(endex))
                {
                    tip_textBox.Text = "加密提交中";
                    // Receives the typed password, every file entry, endex and the Base64
                    // certificate in one call.
                    result = KeyUtils.SignEncSignByKey(pwd_textBox.Text, pdfbytes, endex, encStrbase64, false);
                }
                // When neither branch ran, result is still false and the form reports failure.
                if (result)
                {
                    tip_textBox.Text = "操作完成";
                    AllResult = result.ToString();
                    System.Threading.Thread.Sleep(1000);
                }
                else
                {
                    AllResult = string.Empty;
                    tip_textBox.Text = "操作失败";
                    System.Threading.Thread.Sleep(1000);
                }
                // Close raises FormClosing, which clears the inputs but leaves AllResult as set
                // here.
                Close();
            }
            catch { }
        }
        #endregion

        private void WS_SIG_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Resets the page, position, text and certificate fields and MainCert. pdfbytes and
            // AllResult are left untouched.
            pagenumber = 0;
            xpos = 0;
            ypos = 0;
            strr = string.Empty;
            strl = string.Empty;

            encStrbase64 = string.Empty;
            endex = string.Empty;
            MainCert = null;
        }
    }
}
