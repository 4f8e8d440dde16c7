/*
 * Result of an install or removal: the RDExit outcome, a numeric Code, and the InstallProcess
 * stage that was reached.
 */
using belsatra.Models.Interfaces;

namespace belsatra.Models.Interfaces.Types
{
    public class InstallResult
    {
        public InstallResult(RDExit exit, int code, InstallProcess process)
        {
            Exit = exit;
            Code = code;
            Process = process;
        }

        public RDExit Exit { get; set; }

        public int Code { get; set; }

        public InstallProcess Process { get; set; }
    }
}
