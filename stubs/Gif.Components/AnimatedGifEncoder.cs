// Stand-in for the outside library Gif.Components (AnimatedGifEncoder), written from its callers
// (001 UTCInk): they add one frame and want it written as a GIF file with a transparent colour.
// Only the members they call; the frame is encoded by System.Drawing's GIF encoder.
using System.Collections.Generic;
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
            using (Bitmap bmp = new Bitmap(frames[0]))
            {
                if (transparent.HasValue) bmp.MakeTransparent(transparent.Value);
                bmp.Save(file, ImageFormat.Gif);
            }
            return true;
        }
    }
}
