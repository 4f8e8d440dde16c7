/*
 * Declares the device operations the installer uses. WSD and USB searches report through callbacks
 * and stop on a ManualResetEvent or a timeout. It also covers driver install and uninstall, device
 * removal, enumeration of printers, WSD devices, scanners or any device class by GUID, and USB
 * notifications sent to a window.
 */
using belsatra.Models.Interfaces.Types;
using System;
using System.Threading;

namespace belsatra.Models.Interfaces
{
    public interface IDevice
    {
        SystemOsBit OsBit { get; }

        bool SearchWsdPrinter(WsdCallback wsdcallback, ManualResetEvent to_end, int millisecondsTimeout);

        bool SearchUsbInformation(UsbCallback callback, ManualResetEvent to_end, int millisecondsTimeout, bool ShowNotPresent);

        bool InstallDeviceDriver(DeviceInformation deviceInf);

        bool UnInstallDeviceDriver(DeviceInformation deviceInf, bool forceDel);

        RDExit RemoveDevice(string vid, string pid, string address_interface);

        uint ScanDevices();

        bool EnumPrinterDevice(DeviceInforCallback _callInfor);

        bool EnumWSDPrintDevice(DeviceInforCallback _callInfor);

        bool EnumWSDPrintSystemDevice(DeviceInforCallback _callInfor);

        bool EnumDevice(string guid, DeviceInforCallback _callInfor);

        bool EnumScanner(DeviceInforCallback _callInfor);

        /// <summary>
        /// The int it returns is the id that UnRegisterUsbNotify takes to end this registration.
        /// </summary>
        int RegisterUsbNotify(IntPtr hwnd, uint msgid);

        void UnRegisterUsbNotify(int id);

        RDExit RemoveDeviceByDeviceId(string id);

        bool GetWsdPnpInfor1(string printerIp, ref WSD_PNP_INFOR_1 infor);

        string GetContainerIdByDeviceInstanceFace(string DeviceInstanceFace);
    }
}
