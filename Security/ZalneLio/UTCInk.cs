/*
 * Decodes a text-encoded ink record into strokes of points and pressures, works out the bounding
 * box of all points, and renders the strokes into a GIF. StreamIn must run first. It checks the
 * 11-character prefix and hands the rest to UTCEnDe to be turned into bytes. It then parses a
 * 12-byte little-endian header followed by stroke records and stores the box in the Tmp fields.
 * Both draw overloads read that shared state, paint every stroke onto a white bitmap sized from
 * the requested width, and pass it to AnimatedGifEncoder: one returns the file bytes, the other
 * writes to a given path.
 */
using System;
using System.IO;
using System.Drawing;
using System.Collections;
using UTCEnDe = TorbeRio.PRIDEVIOEnDe;

namespace ZalneLio
{
    /// <summary>
    /// Holds parsed strokes and their bounding box between a StreamIn call and later draw calls;
    /// nothing is reset, so a second StreamIn appends to the stroke list.
    /// </summary>
    public class UTCInk
    {
        /// <summary>
        /// ZYCStroke objects in the order they were read; both draw overloads paint all of them.
        /// </summary>
        private ArrayList list = new ArrayList();

        /// <summary>
        /// Extents from the container header; they are only stored here, since the bounding box and
        /// drawing use each stroke's own extents.
        /// </summary>
        private int m_nXExtent = 0;
        private int m_nYExtent = 0;

        /// <summary>
        /// Bounding box in scaled ink units: TmpX and TmpY are the smallest X and Y, and TmpWidth
        /// and TmpHeight are the spans. They stay zero until StreamIn finds a point, and draw
        /// refuses to render while the width is zero.
        /// </summary>
        private int TmpX = 0;
        private int TmpY = 0;
        private int TmpWidth = 0;
        private int TmpHeight = 0;

        /// <summary>
        /// Returns false on an unknown prefix, a decoded payload of 12 bytes or fewer, or a stroke
        /// count of zero or less. Otherwise it parses strokes until the count or the data runs out,
        /// and returns true even if fewer strokes were read.
        /// </summary>
        public bool StreamIn(String ink)
        {
            // Only the first 11 characters are compared; everything after them is the encoded
            // payload.
            if (!(ink.Substring(0, 11).ToString().Equals("UTCInk Data") || ink.Substring(0, 11).ToString().Equals("ZYCInk Data")))
            {
                return false;
            }

            byte[] bRawData = UTCEnDe.UTCDecryptToBytes(ink.Substring(11));
            if (bRawData.Length <= 12)
            {
                return false;
            }

            // Each 4-byte field is copied here and converted by byte2int; after the first read,
            // nOffset points at the start of the field most recently read, so every later read
            // first advances it by 4.
            byte[] bBuffer = new byte[4];
            int nOffset = 0;

            //读结构体中stroke的数量
            Array.Copy(bRawData, nOffset, bBuffer, 0, 4);
            int nNumStrokes = byte2int(bBuffer);

            //读结构体坐标系统的XEXTENT
            nOffset += 4;
            Array.Copy(bRawData, nOffset, bBuffer, 0, 4);
            m_nXExtent = byte2int(bBuffer);

            //读结构体坐标系统的YEXTENT
            nOffset += 4;
            Array.Copy(bRawData, nOffset, bBuffer, 0, 4);
            m_nYExtent = byte2int(bBuffer);

            if (nNumStrokes <= 0)
            {
                return false;
            }
            //获取笔迹数据
            for (int i = 0; i < nNumStrokes; i++)
            {
                ZYCStroke pStroke = new ZYCStroke();
                // Steps past the last field read: YEXTENT for the first stroke, landing on 12, or
                // else the previous stroke's final field. Example: a two-point stroke at 12
                // returns 40, its last pressure field, so the next stroke starts at 12 + 40 + 4 =
                // 56, right after that stroke's 44 bytes.
                nOffset += 4;
                if (bRawData.Length - nOffset <= 0)
                {
                    break;
                }
                // The stroke parser gets a copy of everything left, so its offsets are relative to
                // the stroke's start.
                byte[] str = new byte[bRawData.Length - nOffset];
                Array.Copy(bRawData, nOffset, str, 0, str.Length);
                nOffset += pStroke.StreamIn(str);
                
                list.Add(pStroke);
            }

            // Going by the comparisons below, maxX ends up holding the smallest scaled X and minX
            // the largest; minY and maxY hold what their names say.
            int maxX = 0, minY = 0, minX = 0, maxY = 0;
            // All four bounds are seeded from the first point found, so a box with no points does
            // not pull toward zero.
            bool bFirstPoint = true;
            UTCInk.POINT tmpPoint = new POINT();
            for (int i = 0; i < nNumStrokes; i++)
            {
                // Guards against strokes missing because the data ran out before nNumStrokes were
                // read.
                if (list.Count <= i)
                {
                    break;
                }
                ZYCStroke pStroke=(ZYCStroke)list[i];
                if (pStroke == null)
                {
                    break;
                }
                // m_nNumPoints is the count from the stroke header, while m_pPoints may hold fewer
                // if parsing stopped early, hence the Count check.
                for (int j = 0; j < pStroke.m_nNumPoints; j++)
                {
                    if(pStroke.m_pPoints.Count<=j){
                        break;
                    }
                    tmpPoint.x = ((UTCInk.POINT)(pStroke.m_pPoints[j])).x;
                    tmpPoint.y = ((UTCInk.POINT)(pStroke.m_pPoints[j])).y;
                    // Scales to ink units with the stroke's own extent: x = 500 with XExtent 2000
                    // gives 1000. DrawStroke uses the same formula, so the box matches the drawn
                    // points.
                    tmpPoint.x = tmpPoint.x * pStroke.m_nXExtent / 1000;
                    tmpPoint.y = tmpPoint.y * pStroke.m_nYExtent / 1000;
                    if (bFirstPoint)
                    {
                        maxX = tmpPoint.x;
                        minX = tmpPoint.x;
                    }
                    else
                    {
                        if (maxX > tmpPoint.x)
                        {
                            maxX = tmpPoint.x;
                        }
                        if (minX < tmpPoint.x)
                        {
                            minX = tmpPoint.x;
                        }
                    }
                    if (bFirstPoint)
                    {
                        minY = tmpPoint.y;
                        maxY = tmpPoint.y;
                        bFirstPoint = false;
                    }
                    else
                    {
                        if (minY > tmpPoint.y)
                        {
                            minY = tmpPoint.y;
                        }
                        if (maxY < tmpPoint.y)
                        {
                            maxY = tmpPoint.y;
                        }
                    }
                }
            }
            // Example: X ranging 100..500 and Y 50..150 gives TmpX 100, TmpY 50, TmpWidth 400,
            // TmpHeight 100.
            TmpX = maxX;
            TmpY = minY;
            TmpWidth = minX-maxX;
            TmpHeight = maxY-minY;
            return true;
        }

        /// <summary>
        /// Returns the GIF bytes, or null when no stroke was parsed, the box is empty in either
        /// direction, or the derived height rounds down to zero.
        /// </summary>
        public byte[] draw(int width)
        {
            if (0 >= list.Count)
            {
                return null;
            }
            if (TmpWidth <= 0 || TmpHeight <= 0)
            {
                return null;
            }
            // Keeps the box's aspect ratio: width 200 with a 400 by 100 box gives height 50.
            int height = width * TmpHeight / TmpWidth;
            if (width <= 0 || height <= 0)
            {
                return null;
            }
            // This white fill is later set as the GIF's transparent colour, so only stroke pixels
            // stay visible.
            SolidBrush ppp = new SolidBrush(Color.White);
            Bitmap img = new Bitmap(width, height);
            Graphics gPhoto = Graphics.FromImage(img);
            gPhoto.FillRectangle(ppp, 0, 0, width, height);
            for (int i = 0; i < list.Count; i++)
            {

                
                ((ZYCStroke)list[i]).DrawStroke(gPhoto, width, height, TmpWidth, TmpHeight, TmpX, TmpY);
                
            }
            // Drawing ends here so the bitmap is complete before it is encoded.
            gPhoto.Dispose();

            // The encoder writes to a file, so a temporary path is used; its bytes are read back
            // and the file deleted.
            string giff = UTCEnDe.createTempFile("gif");
            Gif.Components.AnimatedGifEncoder f = new Gif.Components.AnimatedGifEncoder();
            f.SetRepeat(0);//-1:不循环,0:总是循环
            f.Start(giff);
            f.SetDelay(0);
            f.SetTransparent(Color.White);
            f.AddFrame(img);
            if (f.Finish())
            {
                byte[] data = UTCEnDe.readfile(giff);
                File.Delete(giff);
                return data;
            }
            return null;
        }

        /// <summary>
        /// Renders the same way as the other overload, but writes to the given path and returns the
        /// encoder's Finish result. Only TmpWidth is checked before the division, and a zero height
        /// is caught by the check below.
        /// </summary>
        public bool draw(int width, string gif)
        {
            if (0 >= list.Count)
            {
                return false;
            }
            if (TmpWidth <= 0)
            {
                return false;
            }
            int height = width * TmpHeight / TmpWidth;
            if (width <= 0 || height <= 0)
            {
                return false;
            }
            SolidBrush ppp = new SolidBrush(Color.White);
            Bitmap img = new Bitmap(width, height);
            Graphics gPhoto = Graphics.FromImage(img);
            gPhoto.FillRectangle(ppp, 0, 0, width, height);
            for (int i = 0; i < list.Count; i++)
            {

                
                ((ZYCStroke)list[i]).DrawStroke(gPhoto, width, height, TmpWidth, TmpHeight, TmpX, TmpY);
                
            }
            gPhoto.Dispose();

            Gif.Components.AnimatedGifEncoder f = new Gif.Components.AnimatedGifEncoder();
            f.SetRepeat(0);//-1:不循环,0:总是循环
            f.Start(gif);
            f.SetDelay(0);
            f.SetTransparent(Color.White);
            f.AddFrame(img);
            return f.Finish();
            
        }

        /// <summary>
        /// Little-endian: bytes 0x10, 0x27, 0, 0 give 10000. Only the first four bytes are read.
        /// </summary>
        public int byte2int(byte[] b)
        {
            return b[0] | b[1] << 8 | b[2] << 16 | b[3] << 24;
        }

        /// <summary>
        /// A class rather than a struct, so stored points are shared references; readers copy
        /// coordinates out instead of changing the stored ones.
        /// </summary>
        private class POINT
        {
            public int x;
            public int y;
        }


        /// <summary>
        /// Parses one stroke record and draws it as connected line segments. The record holds the
        /// point count, colour, width and two extents, then all x/y pairs, then one pressure per
        /// point.
        /// </summary>
        private class ZYCStroke
        {
            private const int INK_X = 1000;
            private const int INK_Y = 1000;

            /// <summary>
            /// Holds -1 until StreamIn reads the header; afterwards it holds the declared count,
            /// which can exceed the points actually parsed.
            /// </summary>
            public int m_nNumPoints = -1;
            public int m_nColor;
            public int m_nWidth;
            public ArrayList m_pPressures = new ArrayList();
            public ArrayList m_pPoints = new ArrayList();
            public int m_nXExtent;
            public int m_nYExtent;
            public int byte2int(byte[] b)
            {
                return b[0] | b[1] << 8 | b[2] << 16 | b[3] << 24;
            }
           
            /// <summary>
            /// Returns the offset of the last field read, relative to b; the caller adds 4 to move
            /// past it. An out-of-range copy is caught, and the method still returns the points,
            /// pressures and offset reached so far.
            /// </summary>
            public int StreamIn(byte[] b)
            {
                byte[] bBuffer = new byte[4];
                int nOffset = 0;

                try
                {
                    Array.Copy(b, nOffset, bBuffer, 0, 4);
                    m_nNumPoints = byte2int(bBuffer);

                    nOffset += 4;
                    Array.Copy(b, nOffset, bBuffer, 0, 4);
                    m_nColor = byte2int(bBuffer);

                    nOffset += 4;
                    Array.Copy(b, nOffset, bBuffer, 0, 4);
                    m_nWidth = byte2int(bBuffer);

                    nOffset += 4;
                    Array.Copy(b, nOffset, bBuffer, 0, 4);
                    m_nXExtent = byte2int(bBuffer);

                    nOffset += 4;
                    Array.Copy(b, nOffset, bBuffer, 0, 4);
                    m_nYExtent = byte2int(bBuffer);

                    // A stroke with no points returns 0 after its five header fields are set.
                    if (m_nNumPoints <= 0)
                    {
                        return 0;
                    }
                    for (int i = 0; i < m_nNumPoints; i++)
                    {
                        POINT point = new POINT();
                        nOffset += 4;
                        Array.Copy(b, nOffset, bBuffer, 0, 4);
                        point.x = byte2int(bBuffer);

                        nOffset += 4;
                        Array.Copy(b, nOffset, bBuffer, 0, 4);
                        point.y = byte2int(bBuffer);

                        m_pPoints.Add(point);
                    }
                    // Pressures come after all coordinate pairs rather than being interleaved with
                    // them.
                    for (int i = 0; i < m_nNumPoints; i++)
                    {
                        nOffset += 4;
                        Array.Copy(b, nOffset, bBuffer, 0, 4);
                        int press = byte2int(bBuffer);
                        m_pPressures.Add(press);
                    }
                }
                catch (System.Exception e)
                {
                    e.ToString();
                }
                return nOffset;
            }

            /// <summary>
            /// TmpThisW and TmpThisH are the bitmap size, and the other Tmp arguments are the
            /// bounding box from UTCInk.StreamIn.
            /// </summary>
            public bool DrawStroke(Graphics g2d, int TmpThisW, int TmpThisH, int TmpWidth, int TmpHeight, int TmpX, int TmpY)
            {
                // These flags are fixed, so the pressure-based width and the first positioning
                // branch below are the ones that run.
                bool bUseVitcePressure = true;
                bool b_old_source = true;
                bool b_need_to_adjust_xy = true;
                int nInputPenToCoordsScale = 100;

                int nColor = m_nColor;
                int nOldWidth = m_nWidth;
                int nPressure;
                int nNumPoints = m_nNumPoints;
                int i;
                int nInkWidth = m_nXExtent;
                int nInkHeight = m_nYExtent;
                POINT p1 = new POINT(), p2 = new POINT();
                int TmpPicWidthScale = 0, TmpPicHeightScale = 0;
                // Uniform scale in percent: the smaller of the horizontal and vertical ratios, so
                // the drawing fits both ways. A 200 by 50 bitmap and a 400 by 100 box give 50 for
                // both.
                int TmpScale = 100;
                if (TmpWidth > 0 && TmpHeight > 0)
                {
                    TmpPicWidthScale = TmpThisW * 100 / TmpWidth;
                    TmpPicHeightScale = TmpThisH * 100 / TmpHeight;
                    TmpScale = TmpPicWidthScale < TmpPicHeightScale ? TmpPicWidthScale : TmpPicHeightScale;
                }
                // Starts at 1 because each segment joins point i-1 to point i, so a one-point
                // stroke draws nothing.
                for (i = 1; i < nNumPoints; i++)
                {
                    if (m_pPoints.Count <= i)
                    {
                        break;
                    }
                    // Pressure i sets the width of the segment ending at point i; a missing or
                    // zero pressure falls back to the stroke's stored width.
                    if (m_pPressures.Count <= i)
                    {
                        nPressure = 0;
                    }
                    else
                    {
                        nPressure = (int)m_pPressures[i];
                    }
                    if (nPressure == 0 || bUseVitcePressure == false)
                    {
                        nOldWidth = m_nWidth;
                    }
                    else
                    {
                        // Example: pressure 1024 gives 1024 * 3 / 512 = 6, which TmpScale 50 then
                        // reduces to 3.
                        nOldWidth = max(1, (nPressure * 3 / 512));
                        if (b_old_source)
                        {
                            nOldWidth = nOldWidth * TmpScale / 100;
                        }
                        else
                        {
                            nOldWidth = nOldWidth * nInputPenToCoordsScale / 100;
                        }
                    }

                    // Coordinates are copied into the reused p1 and p2, so the stored points stay
                    // unchanged.
                    p1.x = ((POINT)m_pPoints[i - 1]).x;
                    p1.y = ((POINT)m_pPoints[i - 1]).y;
                    p2.x = ((POINT)m_pPoints[i]).x;
                    p2.y = ((POINT)m_pPoints[i]).y;

                    // adjust positions and sizes
                    if (b_old_source)
                    {
                        // Uses the same ink-unit formula as the bounding box, then shifts so the
                        // box's top-left corner lands at the origin.
                        p1.x = p1.x * nInkWidth / INK_X - TmpX; p1.y = p1.y * nInkHeight / INK_Y - TmpY;
                        p2.x = p2.x * nInkWidth / INK_X - TmpX; p2.y = p2.y * nInkHeight / INK_Y - TmpY;
                        // A scale of 100 is skipped since it changes nothing; a scale of 0 is
                        // skipped as well.
                        if (TmpScale > 0 && TmpScale != 100)
                        {
                            p1.x = p1.x * TmpScale / 100;
                            p1.y = p1.y * TmpScale / 100;
                            p2.x = p2.x * TmpScale / 100;
                            p2.y = p2.y * TmpScale / 100;
                        }
                    }
                    else
                    {
                        if (b_need_to_adjust_xy)
                        {
                            p1.x = p1.x * nInkWidth / INK_X - TmpX; p1.y = p1.y * nInkHeight / INK_Y - TmpY;
                            p2.x = p2.x * nInkWidth / INK_X - TmpX; p2.y = p2.y * nInkHeight / INK_Y - TmpY;
                        }
                        else
                        {
                            p1.x = p1.x * nInkWidth / INK_X; p1.y = p1.y * nInkHeight / INK_Y;
                            p2.x = p2.x * nInkWidth / INK_X; p2.y = p2.y * nInkHeight / INK_Y;
                        }
                        if (nInputPenToCoordsScale > 0 && nInputPenToCoordsScale != 100)
                        {
                            p1.x = p1.x * nInputPenToCoordsScale / 100;
                            p1.y = p1.y * nInputPenToCoordsScale / 100;
                            p2.x = p2.x * nInputPenToCoordsScale / 100;
                            p2.y = p2.y * nInputPenToCoordsScale / 100;
                        }
                        else
                        {
                            nInputPenToCoordsScale = 100;
                        }
                    }

                    // Scaling can drive the width to 0, so it is raised to at least 1.
                    if (nOldWidth <= 1)
                    {
                        nOldWidth = 1;
                    }
                    // The colour's lowest byte becomes red, the next green and the third blue;
                    // alpha is always 255.
                    Pen testPen = new Pen(Color.FromArgb(255, (nColor & 0xFF), (nColor & 0xFF00) >> 8, (nColor & 0xFF0000) >> 16));
                    testPen.Width = nOldWidth;
                    g2d.DrawLine(testPen, p1.x, p1.y, p2.x, p2.y);
                }
                return true;
            }
            private int max(int x, int y)
            {
                if (x > y)
                {
                    return x;
                }
                else
                {
                    return y;
                }
            }
        }
    }
}
