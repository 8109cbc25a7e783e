using System;
using System.Runtime.InteropServices;

namespace PrideNix.DesktopApp.Core.Utils
{
    /// <summary>
    /// Find how long the user has been away from their desk
    /// </summary>
    public class IdleTimeFinder
    {
        /// <summary>
        /// Get the Last input time in milliseconds
        /// </summary>
        [DllImport("User32.dll")]
        private static extern bool GetLastInputInfo(ref LASTINPUTINFO plii);
        /// <summary>
        /// Get the last Win32 error code
        /// </summary>
        [DllImport("Kernel32.dll")]
        private static extern uint GetLastError();

        /// <summary>
        /// Get the user idle time
        /// </summary>
        public static TimeSpan GetIdleTime()
        {
            LASTINPUTINFO lastInput = new LASTINPUTINFO();
            // GetLastInputInfo needs cbSize set to the struct size, here 8 bytes, before the call.
            lastInput.cbSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf(lastInput);
            GetLastInputInfo(ref lastInput);

            // Both values are unsigned millisecond tick counts, so the subtraction still gives the
            // right gap after TickCount wraps around (about every 49.7 days): 5 - 4294967291 wraps
            // to 10 ms.
            return TimeSpan.FromMilliseconds((uint)Environment.TickCount - lastInput.dwTime);
        }
        /// <summary>
        /// get the Last Input time in milli seconds
        /// </summary>
        public static TimeSpan GetLastInputTime()
        {
            LASTINPUTINFO lastInput = new LASTINPUTINFO();
            lastInput.cbSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf(lastInput);
            if (!GetLastInputInfo(ref lastInput))
            {
                // The exception message holds only the numeric Win32 error code.
                throw new Exception(GetLastError().ToString());
            }
            else
            {
                // dwTime is the tick count at the last input, measured from system start, not an
                // idle duration.
                return TimeSpan.FromMilliseconds(lastInput.dwTime);
            }
        }
    }

}
