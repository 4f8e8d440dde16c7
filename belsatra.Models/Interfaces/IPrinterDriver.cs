/*
 * A memberless interface; PrinterDriver implements it, also without members.
 */
namespace belsatra.Models.Interfaces
{
    public interface IPrinterDriver
    {
    }
}
