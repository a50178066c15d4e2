using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Pridevio.Entities;
using Pridevio.Utils.NLog;
using TorbeRio;

namespace Pridevio.Utils
{
    /// <summary>
    /// Conversions of the key service: error codes to results (UtcResult, TorbeRio.Return or their
    /// JSON), results between the two envelopes, Unix times, and seal image handling on Base64
    /// text.
    /// </summary>
    static class UTConvert
    {
        private static NLogger logger = NLogger.GetInstance();

        /// <summary>
        /// 一天的秒数
        /// </summary>
        public const int DayBySecond = 86400;

        /// <summary>
        /// Separator of the coded exception text "&lt;code&gt;PRIDEVIOError&lt;message&gt;".
        /// </summary>
        private const string ErrorSeparator = "PRIDEVIOError";

        #region 错误码
        /// <summary>
        /// The code text of an error: the member name without its leading "E", always starting
        /// "0x". E0x03000012 gives "0x03000012" and E03300006 gives "0x03300006".
        /// </summary>
        private static string ToCodeText(UtcErrs.ErrCode code)
        {
            string name = code.ToString().Substring(1);
            return name.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? name : "0x" + name;
        }

        /// <summary>
        /// A non-empty msg replaces the code's Description; otherwise the Description is the
        /// message.
        /// </summary>
        private static string ToMessage(UtcErrs.ErrCode code, string msg)
        {
            return string.IsNullOrEmpty(msg) ? UTCENUM.DES(code) : msg;
        }

        /// <summary>
        /// 错误结果
        /// </summary>
        public static UtcResult ToErrRet(UtcErrs.ErrCode code, string msg = "")
        {
            return new UtcResult
            {
                Code = ToCodeText(code),
                Message = ToMessage(code, msg)
            };
        }

        /// <summary>
        /// 错误结果(TorbeRio.Return)
        /// </summary>
        public static TorbeRio.Return ToFormatRet(UtcErrs.ErrCode code, string msg = "")
        {
            return new TorbeRio.Return
            {
                Code = ToCodeText(code),
                Message = ToMessage(code, msg)
            };
        }

        /// <summary>
        /// Same Code, Message and Result in the UtcResult envelope. Null gives null.
        /// </summary>
        public static UtcResult ToFormatRet(this TorbeRio.Return ret)
        {
            if (ret == null)
            {
                return null;
            }
            return new UtcResult { Code = ret.Code, Message = ret.Message, Result = ret.Result };
        }

        /// <summary>
        /// Same Code, Message and Result in the TorbeRio.Return envelope. Null gives null.
        /// </summary>
        public static TorbeRio.Return ToFormatRet(this UtcResult ret)
        {
            if (ret == null)
            {
                return null;
            }
            return new TorbeRio.Return { Code = ret.Code, Message = ret.Message, Result = ret.Result };
        }

        /// <summary>
        /// 成功结果: Code "0" with result as Result. UTConvert.ToSuccessRet("success") puts the
        /// text in Result, not in Message.
        /// </summary>
        public static UtcResult ToSuccessRet(this object result, string msg = "")
        {
            return new UtcResult
            {
                Code = "0",
                Message = msg,
                Result = result
            };
        }

        public static string ToErrJson(UtcErrs.ErrCode code, string msg = "")
        {
            return JsonConvert.SerializeObject(ToErrRet(code, msg));
        }

        /// <summary>
        /// Indented JSON, for the log.
        /// </summary>
        public static string ToFormattedJson(object obj)
        {
            return JsonConvert.SerializeObject(obj, Formatting.Indented);
        }

        /// <summary>
        /// JSON of a success Return (Code "0") carrying result.
        /// </summary>
        public static string JsonResult(object result)
        {
            return JsonConvert.SerializeObject(new TorbeRio.Return { Code = "0", Result = result });
        }

        /// <summary>
        /// 错误码统一处理: a message "&lt;code&gt;PRIDEVIOError&lt;text&gt;" gives Code and Message from
        /// its two parts; any other exception gives E0x03000000 with the exception's message.
        /// </summary>
        public static TorbeRio.Return HandleExceptionBase(Exception excep)
        {
            string str = excep == null ? null : excep.Message;
            if (!string.IsNullOrEmpty(str) && str.Contains(ErrorSeparator))
            {
                string[] parts = str.Split(new string[] { ErrorSeparator }, StringSplitOptions.None);
                TorbeRio.Return ret = new TorbeRio.Return
                {
                    Code = parts[0],
                    Message = parts[1]
                };
                logger.Error(JsonConvert.SerializeObject(ret));
                return ret;
            }
            logger.Error(excep == null ? "HandleExceptionBase(null)" : excep.ToString());
            return ToFormatRet(UtcErrs.ErrCode.E0x03000000, str);
        }

        /// <summary>
        /// JSON of HandleExceptionBase.
        /// </summary>
        public static string HandleException(Exception excep)
        {
            return JsonConvert.SerializeObject(HandleExceptionBase(excep));
        }
        #endregion

        #region 时间
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Unix seconds of now.
        /// </summary>
        public static int ToUnixTime()
        {
            return ToUnixTime(DateTime.Now);
        }

        /// <summary>
        /// Unix seconds of a date-time text such as "2024-01-31 08:00:00", read as local time.
        /// Text that is no date throws FormatException.
        /// </summary>
        public static int ToUnixTime(string time)
        {
            return ToUnixTime(DateTime.Parse(time, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Unix seconds; a time of unspecified kind (as from X509Certificate2.NotAfter) counts as
        /// local.
        /// </summary>
        public static int ToUnixTime(DateTime time)
        {
            return (int)(time.ToUniversalTime() - UnixEpoch).TotalSeconds;
        }

        /// <summary>
        /// "yyyy{sep}MM{sep}dd HH:mm:ss", e.g. with "/" 2024/01/31 08:00:00.
        /// </summary>
        public static string FormatTime(DateTime time, string sep)
        {
            return time.ToString("yyyy'" + sep + "'MM'" + sep + "'dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Splits on sep, dropping empty pieces; null text gives an empty array.
        /// </summary>
        public static string[] ToArray(string s, string sep)
        {
            if (string.IsNullOrEmpty(s))
            {
                return new string[0];
            }
            return s.Split(new string[] { sep }, StringSplitOptions.RemoveEmptyEntries);
        }
        #endregion

        #region json
        public static Dictionary<TKey, TValue> DeserializeStrToDictionary<TKey, TValue>(string json)
        {
            return JsonConvert.DeserializeObject<Dictionary<TKey, TValue>>(json);
        }

        public static List<Dictionary<TKey, TValue>> DeserializeStrToDictionaryList<TKey, TValue>(string json)
        {
            return JsonConvert.DeserializeObject<List<Dictionary<TKey, TValue>>>(json);
        }
        #endregion

        #region 图片
        /// <summary>
        /// Decodes a Base64 image into a Bitmap that no longer depends on the decoding stream.
        /// </summary>
        public static Bitmap Base64ToBitmap(string base64)
        {
            using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(base64)))
            using (Bitmap decoded = new Bitmap(ms))
            {
                return new Bitmap(decoded);
            }
        }

        /// <summary>
        /// Base64 of the image as PNG, which keeps transparency.
        /// </summary>
        public static string GetBase64FromImage(Bitmap bmp)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Png);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        /// <summary>
        /// A copy of the image in the stream scaled to xPercent and yPercent of its size. The
        /// stream is read from its start and left open, so it can be zoomed again.
        /// </summary>
        public static Bitmap ZoomBitMap(Stream stream, int xPercent, int yPercent)
        {
            if (stream.CanSeek)
            {
                stream.Position = 0;
            }
            using (Image source = Image.FromStream(stream))
            {
                int width = Math.Max(1, source.Width * xPercent / 100);
                int height = Math.Max(1, source.Height * yPercent / 100);
                Bitmap zoomed = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(zoomed))
                {
                    g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    g.SmoothingMode = SmoothingMode.HighQuality;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    g.Clear(Color.Transparent);
                    g.DrawImage(source, new Rectangle(0, 0, width, height));
                }
                return zoomed;
            }
        }

        /// <summary>
        /// 印章透明处理: near-white pixels (each of R, G and B at least 200) become transparent.
        /// Returns the PNG as Base64.
        /// </summary>
        public static string TransportPic(string base64)
        {
            using (Bitmap bmp = ToTransparent(base64))
            {
                return GetBase64FromImage(bmp);
            }
        }

        /// <summary>
        /// 安全印章(带水印): the transparent seal with a diagonal line texture over the seal's own
        /// pixels: every pixel on the lines is lightened halfway to white, so an image taken from
        /// this call can be told from the plain seal. Returns the PNG as Base64.
        /// </summary>
        public static string CommonWaterSeal(string base64)
        {
            using (Bitmap bmp = ToTransparent(base64))
            {
                for (int x = 0; x < bmp.Width; x++)
                {
                    for (int y = 0; y < bmp.Height; y++)
                    {
                        if ((x + y) % 6 != 0)
                        {
                            continue;
                        }
                        Color c = bmp.GetPixel(x, y);
                        if (c.A == 0)
                        {
                            continue;
                        }
                        bmp.SetPixel(x, y, Color.FromArgb(c.A, (c.R + 255) / 2, (c.G + 255) / 2, (c.B + 255) / 2));
                    }
                }
                return GetBase64FromImage(bmp);
            }
        }

        private static Bitmap ToTransparent(string base64)
        {
            Bitmap bmp;
            using (Bitmap decoded = Base64ToBitmap(base64))
            {
                bmp = new Bitmap(decoded.Width, decoded.Height, PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.DrawImage(decoded, new Rectangle(0, 0, decoded.Width, decoded.Height));
                }
            }
            for (int x = 0; x < bmp.Width; x++)
            {
                for (int y = 0; y < bmp.Height; y++)
                {
                    Color c = bmp.GetPixel(x, y);
                    if (c.R >= 200 && c.G >= 200 && c.B >= 200)
                    {
                        bmp.SetPixel(x, y, Color.Transparent);
                    }
                }
            }
            return bmp;
        }

        /// <summary>
        /// 试用版水印: "试用版" drawn in translucent grey across the middle of a copy of the image.
        /// Returns the PNG as Base64.
        /// </summary>
        public static string AndStrToPic(Bitmap bmp)
        {
            using (Bitmap marked = new Bitmap(bmp.Width, bmp.Height, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(marked))
                {
                    g.DrawImage(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height));
                    DrawText(g, "试用版", new RectangleF(0, 0, bmp.Width, bmp.Height), bmp.Height / 5f,
                        Color.FromArgb(160, 128, 128, 128), StringAlignment.Center);
                }
                return GetBase64FromImage(marked);
            }
        }

        /// <summary>
        /// 印章加时间: the current time in format drawn in red on a copy of the seal. position 0
        /// puts it at the top, 1 in the middle, anything else at the bottom. Returns the PNG as
        /// Base64.
        /// </summary>
        public static string AddStrToPic(string base64, string format, int position)
        {
            string text = DateTime.Now.ToString(format);
            using (Bitmap seal = Base64ToBitmap(base64))
            using (Bitmap marked = new Bitmap(seal.Width, seal.Height, PixelFormat.Format32bppArgb))
            {
                using (Graphics g = Graphics.FromImage(marked))
                {
                    g.DrawImage(seal, new Rectangle(0, 0, seal.Width, seal.Height));
                    StringAlignment line = position == 0 ? StringAlignment.Near
                        : position == 1 ? StringAlignment.Center : StringAlignment.Far;
                    DrawText(g, text, new RectangleF(0, 0, seal.Width, seal.Height), seal.Height / 10f,
                        Color.Red, line);
                }
                return GetBase64FromImage(marked);
            }
        }

        private static void DrawText(Graphics g, string text, RectangleF area, float size, Color color, StringAlignment line)
        {
            g.TextRenderingHint = TextRenderingHint.AntiAlias;
            using (Font font = new Font(FontFamily.GenericSansSerif, Math.Max(6f, size), FontStyle.Bold, GraphicsUnit.Pixel))
            using (Brush brush = new SolidBrush(color))
            using (StringFormat sf = new StringFormat { Alignment = StringAlignment.Center, LineAlignment = line })
            {
                g.DrawString(text, font, brush, area, sf);
            }
        }
        #endregion
    }
}
