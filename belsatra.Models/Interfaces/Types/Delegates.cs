namespace belsatra.Models.Interfaces.Types
{
    /// <summary>
    /// Returns false to stop the search.
    /// </summary>
    public delegate bool WsdCallback(WSD_PNP_INFOR infor);

    /// <summary>
    /// Returns false to stop the search.
    /// </summary>
    public delegate bool UsbCallback(USB_PNP_INFOR infor);

    public delegate void DeviceInforCallback(DEVICE_INFOR infor);

    public delegate void PrinterInforCallback(PRINTER_INFOR infor);

    public delegate void IppPrinterInforCallback(IPP_PRINTER_INFOR infor);

    /// <summary>
    /// Called at each install stage. Returns false to abort the install.
    /// </summary>
    public delegate bool InstallNotify(InstallProcess process);

    /// <summary>
    /// Called with a printer's name before that printer is removed.
    /// </summary>
    public delegate void StopPrinterLoop(string printerName);
}
