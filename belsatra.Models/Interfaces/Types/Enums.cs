/*
 * Enumerations shared by the install code: the OS bit width, the install stages and the connection
 * a printer is installed over.
 */
namespace belsatra.Models.Interfaces.Types
{
    public enum SystemOsBit
    {
        /// <summary>
        /// The values are the bit widths themselves, 32 or 64, so the native GetOsBit result maps
        /// straight onto them.
        /// </summary>
        x86Bit = 32,
        x64Bit = 64,
    }

    /// <summary>
    /// Install stages in the order Install reports them. The PAPP_ names are aliases that the
    /// progress page reads.
    /// </summary>
    public enum InstallProcess
    {
        INSTALLSTART = 0,
        INSTALLSTART_PREPARE = 1,
        REMOVEIPPPRINTER_STOPPING = 2,
        REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE = 3,
        REMOVEUSBPRINTER_STOPPING_PRINTSUPPORT = 4,
        INSTALLSTART_INSTALLINGDRIVER = 5,
        ADDPRINTER_STOPPING_SCANDEVICE = 6,
        CHECKADDPRINTER_STOPPING_FINDPRINTER = 7,
        FINSIH_STOPPING_FINDPRINTER = 8,
        INSTALLEND = 9,

        /// <summary>
        /// Each alias shares its stage's value, so PAPP_InstallDriver and
        /// INSTALLSTART_INSTALLINGDRIVER are both 5 and compare equal.
        /// </summary>
        PAPP_CheckIppPrinter = INSTALLSTART_PREPARE,
        PAPP_RemoveIppPrinter = REMOVEIPPPRINTER_STOPPING,
        PAPP_RemoveWsdUsbPrinter = REMOVEUSBPRINTER_STOPPING_COMPOSITE_DEVICE,
        PAPP_RemoveDeviceForUsb = REMOVEUSBPRINTER_STOPPING_PRINTSUPPORT,
        PAPP_InstallDriver = INSTALLSTART_INSTALLINGDRIVER,
        PAPP_AddWsdUsbPrinter = ADDPRINTER_STOPPING_SCANDEVICE,
        PAPP_CheckPrinter = CHECKADDPRINTER_STOPPING_FINDPRINTER,
        PAPP_ApplyPrinterSettings = FINSIH_STOPPING_FINDPRINTER,
    }

    public enum DeviceInstallType
    {
        TYPE_USB = 0,
        TYPE_WSD = 1,
        TYPE_WSD_DIRECT = 2,
        Un_Known = 3,

        /// <summary>
        /// Short aliases with the same values: USB is 0, WSD 1, WSD_Direct 2; Un_Known has no
        /// alias.
        /// </summary>
        USB = TYPE_USB,
        WSD = TYPE_WSD,
        WSD_Direct = TYPE_WSD_DIRECT,
    }
}
