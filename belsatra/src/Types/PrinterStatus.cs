namespace belsatra.Types
{
    /// <summary>
    /// A printer's state, as the "State" of its status JSON names it.
    /// </summary>
    public enum PrinterStatus
    {
        IDLE,
        SLEEP,
        ERROR,
        OFFLINE
    }
}
