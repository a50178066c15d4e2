// Stand-in for the outside library Gif.Components (AnimatedGifEncoder), written from its callers
// (ZalneLio.UTCInk): they add one frame and want it written as a GIF file with a transparent colour.
// Only the members they call; the frame is encoded by System.Drawing's GIF encoder, and the transparent
// colour is marked as GIF89a does it (a graphic control extension naming its palette entry): libgdiplus
// writes the pixels of a MakeTransparent bitmap black.
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace Gif.Components
{
    public class AnimatedGifEncoder
    {
        private readonly List<Image> frames = new List<Image>();
        private string file;
        private Color? transparent;

        public void SetRepeat(int iter) { }

        public void SetDelay(int ms) { }

        public void SetTransparent(Color c) { transparent = c; }

        public bool Start(string path)
        {
            file = path;
            return true;
        }

        public bool AddFrame(Image im)
        {
            if (im == null || file == null) return false;
            frames.Add(im);
            return true;
        }

        // Writes the frame; the callers add exactly one.
        public bool Finish()
        {
            if (frames.Count == 0) return false;
            byte[] gif;
            using (Bitmap bmp = new Bitmap(frames[0]))
            using (MemoryStream ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Gif);
                gif = ms.ToArray();
            }
            // Header (6), screen descriptor (7), global colour table when flag 0x80 is set.
            if (transparent.HasValue && (gif[10] & 0x80) != 0)
            {
                int colours = 2 << (gif[10] & 7), best = 0, bestDistance = int.MaxValue;
                for (int i = 0; i < colours; i++)
                {
                    Color c = transparent.Value;
                    int dr = gif[13 + 3 * i] - c.R, dg = gif[14 + 3 * i] - c.G, db = gif[15 + 3 * i] - c.B;
                    if (dr * dr + dg * dg + db * db < bestDistance) { bestDistance = dr * dr + dg * dg + db * db; best = i; }
                }
                int at = 13 + 3 * colours;
                byte[] marked = new byte[gif.Length + 8];
                System.Array.Copy(gif, marked, at);
                System.Array.Copy(new byte[] { 0x21, 0xF9, 4, 1, 0, 0, (byte)best, 0 }, 0, marked, at, 8);
                System.Array.Copy(gif, at, marked, at + 8, gif.Length - at);
                System.Text.Encoding.ASCII.GetBytes("GIF89a").CopyTo(marked, 0);
                gif = marked;
            }
            File.WriteAllBytes(file, gif);
            return true;
        }
    }
}
