namespace belsatra.Models.Interfaces.Types
{
    /// <summary>
    /// A model that is set up through its own app instead.
    /// </summary>
    public class NotSuport2DownApp
    {
        public string ModelName { get; set; }

        public string AppUrl { get; set; }
    }
}
