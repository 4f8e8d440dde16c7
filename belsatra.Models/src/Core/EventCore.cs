using System;
using System.Runtime.InteropServices;

namespace belsatra.Models.Core
{
    /// <summary>
    /// A native event that a running search polls to know it has to stop.
    /// </summary>
    public static class EventCore
    {
        [DllImport("EventCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern IntPtr CreateEventX(IntPtr attributes);

        [DllImport("EventCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void SetEventX(IntPtr hevent);

        [DllImport("EventCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void CloseEventX(IntPtr hevent);
    }
}
