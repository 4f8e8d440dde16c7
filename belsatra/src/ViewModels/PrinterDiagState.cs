namespace belsatra.ViewModels
{
    /// <summary>
    /// State of the diagnosis page: before it starts, while removing, and its result.
    /// </summary>
    public enum PrinterDiagState
    {
        Unknown,
        Processing,
        OK,
        NG
    }
}
