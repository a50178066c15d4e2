/*
 * Drives TalreRex's WeChat windows through their own classes against the sign-in service the
 * environment points to: the bind-device QR, the QR_Brow sign-in that fills OAuth and QRResult,
 * the exchange of a sign-in code for a token, the seal picker that sets ZalneLio_RS.SelectSeal,
 * and the mini-program QR window. No page loads in the browser here, so SignInRedirect fetches the
 * sign-in page's redirect itself, and Raise hands that URL to the browser's protected event
 * methods. These tests share static state (UtcEUkey, OAuth, QRResult), so the sign-in test logs
 * out first and the bind test reads the key id through FirstPage.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Pridevio.Entities;
using TalreRex;
using TalreRex.Controls;
using TalreRex.Forms;
using TalreRex.Utils.WxUtil;
using Xunit;

namespace Security.Tests
{
    // TalreRex's bind-device QR, WeChat sign-in (QR_Brow on the stand-in sign-in service), seal picker and
    // mini-program QR window.
    public partial class TalreRexTests
    {
        /// <summary>
        /// Looks up a non-public instance method by name on the control's runtime type, which also
        /// finds inherited protected raisers such as OnClick or OnNavigating, and calls it with e
        /// as its only argument.
        /// </summary>
        static void Raise(Control c, string method, object e) =>
            c.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new[] { e });

        // The browser's part (Mono's WebBrowser loads no page here): the sign-in page QR_Brow opens redirects
        // to redirect_uri?code=..&state=..; its Location is the URL the browser would navigate to.
        static Uri SignInRedirect()
        {
            var settings = PriveDor.PriveDor.Default;
            // The URL is built from the WXQR prefix and Rildirec_Url in the settings; the appid
            // and state are fixed literals.
            var request = (HttpWebRequest)WebRequest.Create(settings.WXQR + "appid=YOUR_WX_APP_ID&redirect_uri=" + settings.Rildirec_Url + "&response_type=code&scope=snsapi_login&state=STATE");
            // If the redirect were followed, the Location header that carries the code would be
            // lost.
            request.AllowAutoRedirect = false;
            using (var response = (HttpWebResponse)request.GetResponse())
                return new Uri(response.Headers["Location"]);
        }

        [Fact]
        public void BindDeviceShowsTheQrOfThePluggedKey()
        {
            // The key page reads the plugged key's id.
            Assert.Equal("UC_Hkey", FirstPage());
            // The bind window is opened only after a key id has been read.
            Assert.False(string.IsNullOrEmpty(UtcEUkey.KeyId));
            using (var bind = new BindDevice())
            {
                bind.Show();
                Assert.True(Page(bind, "QR_PicBox").Visible);
                Assert.NotNull(((PictureBox)Page(bind, "QR_PicBox")).Image);
                Assert.Equal("微信扫码绑定您的电子钥匙，后续服务更便捷", Page(bind, "tip_label").Text);
            }
        }

        [Fact]
        public void WeChatSignInShowsTheAvatarAndExitClearsIt()
        {
            LogOut();
            using (var main = new UTC_MainForm())
            {
                // The main window is needed here only for its avatar, so its key page's watchers
                // are stopped at once.
                StopWatching(main);
                var app = new Login_APP();
                app.Show();
                var brow = new QR_Brow(app);
                brow.Show();
                var browser = (WebBrowser)Page(brow, "webBrowser1");
                Uri redirect = SignInRedirect();
                // Navigating and then DocumentCompleted on the redirect URL, in that order, play
                // out the browser reaching redirect_uri with the code; QR_Brow is then expected to
                // close itself and Login_APP.
                Raise(browser, "OnNavigating", new WebBrowserNavigatingEventArgs(redirect, ""));
                Raise(browser, "OnDocumentCompleted", new WebBrowserDocumentCompletedEventArgs(redirect));
                Assert.True(brow.IsDisposed && app.IsDisposed);
                Assert.Equal(OAuth.L_AuthToken.access_token, QRResult.accessToken);
                Assert.EndsWith("/wx/avatar.png", OAuth.L_AuthUser.headimgurl);

                var avatar = (PictureBox)Page(main, "UserLogIn_PicBox");
                // Called directly as the event handler with no sender; it loads the signed-in
                // user's avatar into UserLogIn_PicBox.
                main.MyLoginWX(null, EventArgs.Empty);
                Assert.Equal(64, avatar.Image.Width);   // the stand-in user's avatar
                // The avatar menu's 退出 item signs out: it clears OAuth.L_AuthUser and puts back an
                // image of a different width.
                avatar.ContextMenuStrip.Items.Cast<ToolStripItem>().First(i => i.Text == "退出").PerformClick();
                Assert.Null(OAuth.L_AuthUser);
                Assert.NotEqual(64, avatar.Image.Width);
                Assert.Equal("1", TalreRex.Entities.UC_Daemon_Info.UserLogined);
            }
        }

        [Fact]
        public void ASignInCodeGivesOneTokenAndTheTokenGivesTheUser()
        {
            // Takes the value after '=' in the query part that holds "code=": for
            // "?code=abc&state=STATE" the part is "?code=abc" and the code is "abc".
            string code = SignInRedirect().Query.Split('&').First(p => p.Contains("code=")).Split('=')[1];
            var oauth = new OAuth_Token();
            OAuth_Token token = oauth.Get_token(code);
            Assert.Equal("o6_stand-in-unionid-0001", oauth.Get_UserInfo(token.access_token, token.openid).unionid);
            // A used code gives no token, and no token gives no user (QR_Brow then stays open).
            OAuth_Token again = oauth.Get_token(code);
            Assert.Null(again.access_token);
            Assert.Null(oauth.Get_UserInfo(again.access_token, again.openid).unionid);
        }

        [Fact]
        public void SealsShowsTheSealsAndAClickChoosesOne()
        {
            string dir = Path.Combine(StandInKey.RepoRoot, "stubs", "StandInServer", "data", "111");
            string seal = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(dir, "seal.png")));
            string sign = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(dir, "sign.png")));
            // Each key is an image's Base64; the test expects the second entry, sign, to be shown
            // in pictureBox2.
            var seals = new Seals(new Dictionary<string, UC_inter_Seal> { { seal, new UC_inter_Seal() }, { sign, new UC_inter_Seal() } });
            seals.Show();
            Assert.NotNull(((PictureBox)Page(seals, "pictureBox1")).Image);
            Assert.NotNull(((PictureBox)Page(seals, "pictureBox2")).Image);
            // Clicking an image stores its Base64 in ZalneLio_RS.SelectSeal and closes the picker.
            Raise(Page(seals, "pictureBox2"), "OnClick", EventArgs.Empty);
            Assert.True(seals.IsDisposed);
            Assert.Equal(sign, ZalneLio_RS.SelectSeal);
        }

        [Fact]
        public void QrWxAppShowsItsImageAndClosingClearsTheQrResult()
        {
            // A token is set first so that closing the window can be seen to clear it.
            QRResult.accessToken = "token";
            var image = new Bitmap(10, 10);
            var window = new QR_WxApp(image);
            window.Show();
            Assert.Same(image, ((PictureBox)Page(window, "WX_pictureBox")).Image);
            ((Button)Page(window, "alter")).PerformClick();
            Assert.True(window.IsDisposed);
            Assert.Null(QRResult.accessToken);
        }
    }
}
