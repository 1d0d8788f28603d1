using System;
using System.Runtime.InteropServices;

namespace MineTra.General
{
    internal static class NativeMethods
    {
        public const int HWND_BROADCAST = 0xffff;

        // A constant, not RegisterWindowMessage: the splash reads it for every message, also where there is no user32
        public const int WM_SHOWME = 0x8000 + 0x0B01;

        [DllImport("user32")]
        public static extern bool PostMessage(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam);
    }
}
