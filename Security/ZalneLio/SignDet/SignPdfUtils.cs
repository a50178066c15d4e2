using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using iTextSharp.text.pdf;

namespace ZalneLio.SignDet
{
    /// <summary>Reads a document to sign (keyword positions) and stages the files of two-phase signing.</summary>
    public partial class SignPdfUtils
    {
        /// <summary>
        /// Every occurrence of keyword: list entries {x + devX, y + devY, page}, x from the page's left
        /// edge and y from its top (the keyword's centre); x, y and page are those of the last one.
        /// </summary>
        public static void GetPDFPositions(byte[] pdf, string keyword, float devX, float devY, out float x, out float y, out int page, out List<float[]> positions)
        {
            x = 0; y = 0; page = -1;
            positions = new List<float[]>();
            using (PdfReader reader = new PdfReader(pdf))
            {
                foreach (float[] found in Pridevio.Cores.ZalneLio.findAllKeyStringPosition(reader, keyword))
                {
                    page = (int)found[0];
                    x = found[1] + devX;
                    y = found[2] + devY;
                    positions.Add(new float[] { x, y, page });
                }
            }
            if (page < 0)
            {
                throw new Exception("keyword not found: " + keyword);
            }
        }

        /// <summary>Positions as texts "x,y,page".</summary>
        public static List<string> ConvertToListStr(List<float[]> positions)
        {
            return positions.ConvertAll(p => string.Join(",", Array.ConvertAll(p, f => f.ToString(System.Globalization.CultureInfo.InvariantCulture))));
        }

        /// <summary>Reverses ConvertToListStr of its JSON.</summary>
        public static List<float[]> ConvertToListFloat(string positions)
        {
            return Pridevio.Utils.JsonUtil.Deserialize<List<string>>(positions).ConvertAll(p =>
                Array.ConvertAll(p.Split(','), f => float.Parse(f, System.Globalization.CultureInfo.InvariantCulture)));
        }

        /// <summary>Appends text to the file.</summary>
        public static void WriteUTCInfo(string path, string text)
        {
            File.AppendAllText(path, text);
        }

        public static void WriteStreamTofile(byte[] bytes, string path)
        {
            File.WriteAllBytes(path, bytes);
        }

        /// <summary>The rest of the stream; a seekable stream is put back at its start.</summary>
        public static byte[] StreamToBytes(Stream stream)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                if (stream.CanSeek)
                {
                    stream.Position = 0;
                }
                return ms.ToArray();
            }
        }

        public static string FileNameis(string path)
        {
            return Path.GetFileName(path);
        }

        public static void DeleteFile(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
    }
}
