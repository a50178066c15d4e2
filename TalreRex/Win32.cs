/*
 * Exposes the user32 AnimateWindow call and its flag values, used to show or hide a window with an
 * animation.
 */
using System;
using System.Runtime.InteropServices;

namespace TalreRex
{
    public class Win32
    {
        public const int AW_HOR_POSITIVE = 0x00000001;
        public const int AW_HOR_NEGATIVE = 0x00000002;
        public const int AW_VER_POSITIVE = 0x00000004;
        public const int AW_VER_NEGATIVE = 0x00000008;
        public const int AW_CENTER = 0x00000010;
        public const int AW_HIDE = 0x00010000;
        public const int AW_ACTIVATE = 0x00020000;
        public const int AW_SLIDE = 0x00040000;
        public const int AW_BLEND = 0x00080000;
        /// <summary>
        /// dwTime is the animation length in milliseconds and dwFlags is an OR of the AW_ values;
        /// e.g. AW_SLIDE | AW_VER_NEGATIVE gives 0x00040008.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "AnimateWindow", CharSet = CharSet.Auto)]
        public static extern bool AnimateWindow(IntPtr hwnd, int dwTime, int dwFlags);
    }

}
