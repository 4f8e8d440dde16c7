using belsatra.ViewModels.Common;

namespace belsatra.ViewModels
{
    /// <summary>
    /// View model of the page that asks for the printer's USB cable; its install type says what
    /// follows.
    /// </summary>
    public class PageUsbConnectModel : ViewModelBase
    {
    }
}
