namespace belsatra.Models.Interfaces
{
    /// <summary>
    /// Result of an install or removal step. The second names are aliases of the first, so a value
    /// set under one name is read under the other.
    /// </summary>
    public enum RDExit
    {
        RD_OK = 0,
        RD_REBOOT = 1,
        RD_ERROR = 2,
        RD_USAGE = 3,
        RD_USER_ABORT = 4,
        RESTART_ADD = 5,

        USER_OK = RD_OK,
        USER_OK_REBOOT = RD_REBOOT,
        Failed = RD_ERROR,
        RDE_FAILED = RD_ERROR,
        Romved = RD_ERROR,
        USER_CANCEL = RD_USER_ABORT,
        USER_ERR_REBOOT = RD_USAGE,
    }
}
