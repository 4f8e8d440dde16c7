/*
 * Binds the native InstallCore library's global setup, which takes an opaque pointer argument, and
 * its cleanup, which takes none.
 */
using System;
using System.Runtime.InteropServices;

namespace belsatra.Models.Core
{
    public static class InstallCore
    {
        [DllImport("InstallCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void HGlobalInit(IntPtr parameter);

        [DllImport("InstallCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void HGlobalClean();
    }
}
