/*
 * Checks three rules the key library rests on: the data cipher gives the plain bytes back only
 * under the key that sealed them, HandleException splits an error text into a Code and a Message,
 * and codeStr turns a code into its text.
 */
using System;
using System.Text;
using Newtonsoft.Json.Linq;
using Pridevio.Utils;
using TorbeRio;
using Xunit;

namespace Security.Tests
{
    // The rules every key job rests on: the key's data cipher, the error envelope, the code texts.
    public class PrivedorRulesTests
    {
        [Fact]
        public void KeyDataCipherRoundTripsOnlyWithItsKey()
        {
            byte[] data = Encoding.UTF8.GetBytes("[{\"sealID\":\"11\",\"sealName\":\"测试章\"}]");
            string key = "0123456789ABCDEF\0" + UTCKEYTAG.utckey;
            string cipher = PRIDEVIOEnDe.PRIDEVIOEncryptString(data, key);

            Assert.Equal(data, PRIDEVIOEnDe.PRIDEVIODecryptString(cipher, key));
            // The cipher text must be more than the Base64 of the plain bytes.
            Assert.NotEqual(Convert.ToBase64String(data), cipher);
            byte[] other = null;
            // A wrong key may throw, which leaves other null, or give other bytes; either way it
            // must not give the data back.
            try { other = PRIDEVIOEnDe.PRIDEVIODecryptString(cipher, "FEDCBA9876543210" + UTCKEYTAG.utckey); } catch { }
            Assert.False(other != null && Convert.ToBase64String(other) == Convert.ToBase64String(data));
        }

        [Fact]
        public void HandleExceptionSplitsCodeAndMessage()
        {
            Return ret;
            // The exception text is the code, then the marker PRIDEVIOError, then the message; the
            // returned JSON carries the two parts as Code and Message.
            string json = new PRIDEVIOServices().HandleException(new Exception("E0x03000012PRIDEVIOError钥匙密码错误"), out ret);
            JObject o = JObject.Parse(json);
            Assert.Equal("E0x03000012", (string)o["Code"]);
            Assert.Equal("钥匙密码错误", (string)o["Message"]);

            // A text without the marker gets the general code 0x03000000, with no leading E, and
            // keeps the whole text as its Message.
            new PRIDEVIOServices().HandleException(new Exception("磁盘已满"), out ret);
            Assert.Equal("0x03000000", ret.Code);
            Assert.Equal("磁盘已满", ret.Message);
        }

        [Fact]
        public void CodeTextFollowsTheCode()
        {
            Return ret = UTCENUM.codeStr(UTCENUM.DES(CODECLA.E0x03000004));
            Assert.Equal("E0x03000004", ret.Code);
            Assert.StartsWith("证书过期", ret.Message);
            // A code with no known text gives a Return whose Code is null.
            Assert.Null(UTCENUM.codeStr("E0x0399").Code);
        }
    }
}
