namespace HyperVEventCollection
{
    /// <summary>
    /// A channel to collect from, the provider whose events count in it, and the name written as
    /// the source of its rows.
    /// </summary>
    public class EventSource
    {
        public EventSource(string channel, string provider, string displayName)
        {
            Channel = channel;
            Provider = provider;
            DisplayName = displayName;
        }

        public string Channel { get; }
        public string Provider { get; }
        public string DisplayName { get; }
    }
}
