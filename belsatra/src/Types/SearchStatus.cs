namespace belsatra.Types
{
    /// <summary>
    /// State of the network printer search.
    /// </summary>
    public enum SearchStatus
    {
        Normal,
        Searching,
        SearchNoData,
        SearchOk
    }
}
