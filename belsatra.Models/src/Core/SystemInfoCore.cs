/*
 * Native queries: network connectivity from SystemInfoCore, and milliseconds since boot from
 * kernel32, whose 64-bit count does not wrap.
 */
using System.Runtime.InteropServices;

namespace belsatra.Models.Core
{
    public static class SystemInfoCore
    {
        [DllImport("SystemInfoCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern bool checkNetIsConnected();

        [DllImport("kernel32")]
        public static extern ulong GetTickCount64();
    }
}
