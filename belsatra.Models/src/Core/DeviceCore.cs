/*
 * P/Invoke bindings to the native DeviceCore library, all Cdecl with strings passed as UTF-16.
 * Only the container-id lookup has a managed wrapper, which turns the native buffer-and-length
 * call into a plain string.
 */
using belsatra.Models.Interfaces;
using belsatra.Models.Interfaces.Types;
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace belsatra.Models.Core
{
    public static class DeviceCore
    {
        [DllImport("DeviceCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern SystemOsBit GetOsBit();

        /// <summary>
        /// A bool return with no MarshalAs is read as a 4-byte Win32 BOOL, so the native functions
        /// return int-sized values here.
        /// </summary>
        [DllImport("DeviceCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern bool InstallDeviceDriver(string infPath);

        [DllImport("DeviceCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern bool UnInstallDeviceDriver(string infPath, bool forceDel);

        [DllImport("DeviceCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern RDExit RemoveDevice(string vid, string pid, string address_interface);

        [DllImport("DeviceCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern RDExit RemoveDeviceUseDeviceId(string deviceId);

        [DllImport("DeviceCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern uint ScanDevices(IntPtr parameter);

        /// <summary>
        /// infor points to a WSD_PNP_INFOR_1 record, which the native side fills.
        /// </summary>
        [DllImport("DeviceCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern bool GetWsdPnpInfor1(string printerIp, IntPtr infor);

        /// <summary>
        /// Writes the container id into buffer (at most size characters, terminated) and returns
        /// its length, or 0 when there is none.
        /// </summary>
        [DllImport("DeviceCore", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        private static extern int GetContainerIdByDeviceInstanceFace(string deviceInstanceFace, StringBuilder buffer, int size);

        /// <summary>
        /// Public overload with the same name; the three-argument private extern is chosen by its
        /// argument count.
        /// </summary>
        public static string GetContainerIdByDeviceInstanceFace(string deviceInstanceFace)
        {
            // 128 characters, the ContainerId size in the native records; the whole capacity is
            // passed on as the size limit.
            StringBuilder buffer = new StringBuilder(128);
            int ret = GetContainerIdByDeviceInstanceFace(deviceInstanceFace, buffer, buffer.Capacity);
            // A returned length of, say, 38 gives the buffer's text; 0 or a negative value gives
            // string.Empty, never null.
            return ret > 0 ? buffer.ToString() : string.Empty;
        }
    }
}
