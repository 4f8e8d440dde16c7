/*
 * Ties the install steps together: InstallInit and InstalllClean bracket the work, the Create
 * methods hand out the IDevice, IPrinter and IPrinterDriver objects, and install or removal
 * reports progress through InstallNotify and its outcome as an InstallResult.
 */
using belsatra.Models.Interfaces.Types;
using System.Collections.Generic;

namespace belsatra.Models.Interfaces
{
    public interface IInstall
    {
        void InstallInit();

        void InstalllClean();

        IDevice CreateDevice();

        IPrinter CreatePrinter();

        IPrinterDriver CreatePrinterDeriver();

        bool RemovePrinter(IPrinter printer, string printerName, DeviceInstallType type);

        InstallResult RemoveIppPrinter(IPrinter printer, IDevice device, DeviceInstallType type, string deviceName, InstallNotify notify);

        /// <summary>
        /// printerName and userAbort are ref, so the caller gets back the printer's name and
        /// whether the user stopped.
        /// </summary>
        InstallResult InstallPrinter(InstallInformation infor, DeviceInstallType type, InstallNotify notify, ref string printerName, bool installDevice, int checkTimeOut, StopPrinterLoop onStopPrinterLoop, ref bool userAbort);

        string GetPrinterName(string deviceName, string _instanceid);

        List<string> GetWsdPrinterName(string uuid);

        bool RemovePrinterForUi(string printerName);
    }
}
