/*
 * Sequential layout that mirrors the Win32 LASTINPUTINFO struct; callers set cbSize to the
 * struct's size.
 */
using System.Runtime.InteropServices;

namespace PrideNix.DesktopApp.Core.Utils
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct LASTINPUTINFO
    {
        public uint cbSize;
        public uint dwTime;
    }
}
