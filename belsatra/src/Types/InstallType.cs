namespace belsatra.Types
{
    /// <summary>
    /// How the wizard reaches the printer: a USB queue, a network (WSD) queue, or the printer's
    /// wired or wireless network set over USB.
    /// </summary>
    public enum InstallType
    {
        USB,
        WSD,
        Wired,
        DistributionNetwork
    }
}
