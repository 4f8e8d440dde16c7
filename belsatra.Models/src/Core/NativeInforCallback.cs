using System;
using System.Runtime.InteropServices;

namespace belsatra.Models.Core
{
    /// <summary>
    /// Called by a native search or enumeration once per record; infor points to the record, and
    /// parameter is the value the caller passed in. Returning false asks the native side to stop.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate bool NativeInforCallback(IntPtr infor, IntPtr parameter);
}
