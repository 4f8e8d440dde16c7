using belsatra.Models.Interfaces.Types;

namespace belsatra.Models
{
    public static class SystemInfo
    {
        /// <summary>
        /// The name of the first installed printer whose DevIdOrUUID is that container id, both
        /// compared in the form GetWsdLowerUuid gives. Returns "" when there is none.
        /// </summary>
        public static string GetPrinterNameByContainerId(string containerId)
        {
            if (string.IsNullOrEmpty(containerId))
            {
                return string.Empty;
            }
            string _id = Install.GetWsdLowerUuid(containerId);
            string printerName = string.Empty;
            new Printer().EnumPrinter("", delegate (PRINTER_INFOR _infor)
            {
                if (string.IsNullOrEmpty(printerName) && _id == Install.GetWsdLowerUuid(_infor.DevIdOrUUID))
                {
                    printerName = _infor.PrinterName;
                }
            });
            return printerName;
        }
    }
}
