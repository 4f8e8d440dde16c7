using belsatra.Models.Interfaces.Types;

namespace belsatra.Models.Interfaces
{
    public interface IPrinter
    {
        /// <summary>
        /// Enumerates the installed printers that use the driver driverName; an empty name
        /// enumerates every printer.
        /// </summary>
        bool EnumPrinter(string driverName, PrinterInforCallback _callInfor);

        bool EnumIppPrinter(IppPrinterInforCallback _callInfor);

        bool GetPrinter(string printerName, ref PRINTER_PROPERTY property);

        bool SetPrinter(string printerName, PRINTER_PROPERTY property);

        bool ClearAllNoPrintJobs(string printerName);

        bool RemovePrinter(string printerName);

        bool RemoveWsdPrinter(string printerName);

        /// <summary>
        /// Returns 0 when the printer was added, non-zero otherwise.
        /// </summary>
        uint AddWsdPrinter(string globalIdentity);

        /// <summary>
        /// Returns 0 when the printer was added, non-zero otherwise.
        /// </summary>
        uint AddWsdDirectPrinter(string ip);

        string GetWsdPortGlobalIdentity(string portName);
    }
}
