/*
 * Checks the Office/WPS environment. WpsIsInstall reads the WPS registry entries. IsECP20Sig runs
 * a real sign-and-verify round on a throwaway .docx in the temp folder, using the seal cached for
 * the current key and the PIN kept by UC_KeyInfo. It reports only success or failure and logs the
 * reason.
 */
using System;
using System.IO;
using DocumentFormat.OpenXml.Packaging;
using Microsoft.Win32;
using Pridevio.Entities;
using Pridevio.Utils;
using TalreRex.Controls;
using ZalneLio;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace TalreRex.UEnvironment.OFFICEWPS
{
    /// <summary>
    /// Office/WPS 环境：WPS 是否安装；ECP2.0 试签 (Word 文档用钥匙的印章盖章签名，再验证)
    /// </summary>
    public class EV_OFFICE_WPS
    {
        /// <summary>
        /// WPS 注册了其自动化程序 KWps.Application 即已安装；版本为其当前版本名
        /// </summary>
        public bool WpsIsInstall(out string version)
        {
            // The version is the default value of CurVer, empty when that key is missing, and it
            // is set even when the method returns false.
            version = Convert.ToString(Registry.GetValue(@"HKEY_CLASSES_ROOT\KWps.Application\CurVer", "", ""));
            return Registry.ClassesRoot.OpenSubKey("KWps.Application") != null;
        }

        /// <summary>
        /// 试签：新建一个 Word 文档，以缓存的印章 (ZalneLioSetCache+钥匙号) 和钥匙密码盖章签名，验证通过即可用
        /// </summary>
        public static bool IsECP20Sig()
        {
            // A GUID in the name keeps repeated runs from sharing one file.
            string file = Path.Combine(Path.GetTempPath(), "ECP20Sig_" + Guid.NewGuid().ToString("N") + ".docx");
            try
            {
                // If nothing is cached, param is null and the SealData access below throws, which
                // the catch turns into false.
                ZalneLioParam param = (ZalneLioParam)CacheUtil.Get("ZalneLioSetCache" + UtcEUkey.KeyId);
                using (WordprocessingDocument doc = WordprocessingDocument.Create(file, DocumentFormat.OpenXml.WordprocessingDocumentType.Document))
                {
                    // The using block closes the package, so the file is complete on disk before
                    // SignSeal is called.
                    doc.AddMainDocumentPart().Document = new W.Document(new W.Body(new W.Paragraph(new W.Run(new W.Text("ECP2.0签署检测")))));
                }
                UTCOffice office = new UTCOffice();
                Return ret = office.SignSeal(file, 1, param.SealData, 100, 100, 150, 150, UC_CHKeyInfos.UC_KeyInfo.KeyPin, true);
                if (ret.Code != "0")
                {
                    Globals.logger.Error("ECP2.0试签：" + ret.Message);
                    return false;
                }
                return office.VerifySeal(file).Code == "0";
            }
            catch (Exception ex)
            {
                Globals.logger.Error("ECP2.0试签：" + ex);
                return false;
            }
            finally
            {
                // Runs on every path, so the temp file is removed whether signing passed, failed
                // or threw.
                File.Delete(file);
            }
        }
    }
}
