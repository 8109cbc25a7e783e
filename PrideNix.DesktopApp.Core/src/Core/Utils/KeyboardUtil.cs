using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Input;

namespace PrideNix.DesktopApp.Core.Utils
{
    /// <summary>
    /// Turns a pressed key into the character it types on the current keyboard layout.
    /// </summary>
    public static class KeyboardUtil
    {
        private const uint MAPVK_VK_TO_VSC = 0;

        [DllImport("user32.dll")]
        private static extern int ToUnicode(uint virtualKey, uint scanCode, byte[] keyState, [Out, MarshalAs(UnmanagedType.LPWStr, SizeParamIndex = 4)] StringBuilder buffer, int bufferSize, uint flags);

        [DllImport("user32.dll")]
        private static extern bool GetKeyboardState(byte[] keyState);

        [DllImport("user32.dll")]
        private static extern uint MapVirtualKey(uint code, uint mapType);

        /// <summary>
        /// '\0' when the key types no character (a dead key, a function key).
        /// </summary>
        public static char GetCharFromKey(Key key)
        {
            var virtualKey = (uint)KeyInterop.VirtualKeyFromKey(key);
            var keyState = new byte[256];
            GetKeyboardState(keyState);
            var buffer = new StringBuilder(2);
            var result = ToUnicode(virtualKey, MapVirtualKey(virtualKey, MAPVK_VK_TO_VSC), keyState, buffer, buffer.Capacity, 0);
            return result > 0 ? buffer[0] : '\0';
        }
    }
}
