using belsatra.ViewModels.Common;
using CommonStylesLib.BaseControls;

namespace belsatra.ViewModels
{
    /// <summary>
    /// View model of the diagnosis page that asks for the printer's USB cable to be unplugged.
    /// </summary>
    public class PageWaitUsbDisConnectModel : ViewModelBase
    {
        /// <summary>
        /// The page shown, set by the page itself.
        /// </summary>
        public TemplatedPage page = null;

        /// <summary>
        /// The model tag of the printer to diagnose, VID_PID (e.g. 302C_1011).
        /// </summary>
        private string type;

        public PageWaitUsbDisConnectModel(string type)
        {
            this.type = type;
        }
    }
}
