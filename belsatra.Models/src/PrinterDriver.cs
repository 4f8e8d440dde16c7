/*
 * Empty class that satisfies the memberless IPrinterDriver interface.
 */
using belsatra.Models.Interfaces;

namespace belsatra.Models
{
    public class PrinterDriver : IPrinterDriver
    {
    }
}
