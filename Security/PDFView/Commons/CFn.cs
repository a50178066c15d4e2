/*
 * Static helpers for the viewer. They read the [PDFView] INI settings to choose the sign flow and
 * the certificate and seal source, ask the key through privedor.Service for its id and seals, and
 * provide small image, tooltip and certificate helpers. Each key query parses a JSON reply and
 * treats Code "0" as success. GetSealFromSealForm needs PDFEntity.UKeyPin, which PinForm sets
 * after a successful login.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Pridevio.Entities;
using Pridevio.Utils;

namespace PDFView.Commons
{
    /// <summary>The viewer's helpers.</summary>
    internal static class CFn
    {
        /// <summary>INI [PDFView] SignFlow=Once gives the one-shot flow.</summary>
        internal static Enums.SignFlow CheckSignFlow()
        {
            return PRIDEVIOFn.ReadUtcekaciIniValue("PDFView", "SignFlow") == "Once" ? Enums.SignFlow.Once : Enums.SignFlow.Default;
        }

        /// <summary>INI [PDFView] SignSrc=Server or KeyServer; otherwise the key alone.</summary>
        internal static Enums.SignSrc CheckCertAndSealSource()
        {
            Enums.SignSrc src;
            // A missing or unparseable value, or Default, falls back to UKey. For example,
            // "KeyServer" gives KeyServer, and an empty value gives UKey.
            if (Enum.TryParse(PRIDEVIOFn.ReadUtcekaciIniValue("PDFView", "SignSrc"), out src) && src != Enums.SignSrc.Default)
                return src;
            return Enums.SignSrc.UKey;
        }

        internal static Bitmap Base64StringToImg(string base64)
        {
            // Bitmap needs its source stream for the image's lifetime, so the stream is not
            // disposed here.
            return new Bitmap(new MemoryStream(Convert.FromBase64String(base64)));
        }

        /// <summary>The library's message, as the status bar shows it.</summary>
        internal static string ConvertToVernacular(string message)
        {
            return "签章失败：" + message;
        }

        /// <summary>The inserted key's id (its serial), "" when there is none.</summary>
        internal static string GetUKeyId()
        {
            try
            {
                JObject r = JObject.Parse(new privedor.Service().GetKeyID());
                // Any Code other than "0" gives "", the same as an exception, so no key and a
                // failed query look alike.
                return (string)r["Code"] == "0" ? (string)r["Result"] : "";
            }
            catch (Exception ex)
            {
                Global.logger.Error(ex);
                return "";
            }
        }

        /// <summary>The seals on the key, read with the PIN of PinForm.</summary>
        internal static List<UtcESeal> GetSealFromSealForm()
        {
            List<UtcESeal> seals = new List<UtcESeal>();
            JObject r = JObject.Parse(new privedor.Service().GetAllSealWithOutLouOut(PDFEntity.UKeyPin));
            // A non-zero Code gives an empty list, not an error.
            if ((string)r["Code"] != "0")
                return seals;
            JToken result = r["Result"];
            // Result may be the array itself or a JSON string holding it; a string is parsed once
            // more.
            if (result.Type == JTokenType.String)
                result = JToken.Parse((string)result);
            foreach (JToken item in result)
            {
                seals.Add(new UtcESeal
                {
                    Id = ((string)item["id"] ?? "").Replace("\0", ""),
                    Name = (string)item["name"],
                    Value = (string)item["value"]
                });
            }
            return seals;
        }

        internal static void TipShow(Control control, string text)
        {
            new ToolTip().SetToolTip(control, text);
        }

        /// <summary>A certificate within its validity period.</summary>
        internal static bool ValidX509Cert(X509Certificate2 cert)
        {
            // Uses local time against both bounds, inclusive; a null certificate gives false.
            return cert != null && DateTime.Now >= cert.NotBefore && DateTime.Now <= cert.NotAfter;
        }
    }
}
