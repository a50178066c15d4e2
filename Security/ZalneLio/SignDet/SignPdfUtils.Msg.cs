using System.Collections.Generic;
using Pridevio.Utils;
using ZalneLio.FormList;
using ZalneLio.Utils;

namespace ZalneLio.SignDet
{
    /// <summary>
    /// The PC's side of phone signing: each message from the phone (a UEntitys) is answered by the PagUtils
    /// builder of its round; what a round needs of the one before (which channel key is which file) is kept
    /// between the messages.
    /// </summary>
    public partial class SignPdfUtils
    {
        private static SortedList<string, string> relates = new SortedList<string, string>();
        private readonly Delegate_Display display;

        public SignPdfUtils()
        {
        }

        public SignPdfUtils(Delegate_Display display)
        {
            this.display = display;
        }

        private void Display(string message)
        {
            if (display != null)
                display(message);
        }

        /// <summary>Seal rounds: start -> getsealinfo; setsealinfo (the seal) -> getsealdata (digests); setsealdata (signatures) -> files written.</summary>
        public string GetOnMsg_SigFile(WS_Login wc, string body, List<SortedList<string, string>> allfiles)
        {
            UEntitys tity = JsonUtil.Deserialize<UEntitys>(body);
            switch (tity?.msgType)
            {
                case UTPEConst.Start:
                    Display("手机已连接，获取印章");
                    return PagUtils.WS_GetSealinfo(tity);
                case UTPEConst.SetSealInfo:
                    Display("生成文件摘要");
                    return PagUtils.WS_GetPDFAndOfficeDigest(tity, allfiles, out relates);
                case UTPEConst.SetSealData:
                    Display("合成签署文件");
                    return PagUtils.WS_GeneralPDFOrOffice(tity, relates);
            }
            return string.Empty;
        }

        /// <summary>The same rounds for Office files at one page and position.</summary>
        public string GetOnMsg_Office(WS_Login wc, string summary, string body, List<string> offices, int pageNo, int x, int y)
        {
            UEntitys tity = JsonUtil.Deserialize<UEntitys>(body);
            switch (tity?.msgType)
            {
                case UTPEConst.Start:
                    return PagUtils.WS_GetSealinfo(tity);
                case UTPEConst.SetSealInfo:
                    UTSealByApp.Seal = tity.body.ToString();
                    return PagUtils.WS_GetOfficesDigest(tity, offices, pageNo, x, y, "", "", out relates);
                case UTPEConst.SetSealData:
                    return PagUtils.WS_GeneralPDFOrOffice(tity, relates);
            }
            return string.Empty;
        }

        /// <summary>Certificate rounds: start -> getdn; setdn (the phone's certificate) -> getdigest (file hashes); setdigest (signatures) -> files signed and enveloped, or another hash round.</summary>
        public static string GetOnMsg_SignFile(WS_Login wc, string body, List<string> pdfs, string endname, string certbase64)
        {
            UEntitys tity = JsonUtil.Deserialize<UEntitys>(body);
            switch (tity?.msgType)
            {
                case UTPEConst.Start:
                    return PagUtils.WS_GetCertinfo(tity);
                case UTPEConst.SetDn:
                    WS_SIG.MainCert = System.Convert.FromBase64String(tity.body.ToString());
                    return PagUtils.WS_GetFileDigestSign(tity.body.ToString(), pdfs, tity, out relates);
                case UTPEConst.SetDigest:
                    SortedList<string, string> next;
                    string reply = PagUtils.WS_GeneralSignFile(wc, tity, endname, certbase64, relates, out next);
                    if (next.Count > 0)
                        relates = next;
                    return reply;
            }
            return string.Empty;
        }
    }
}
