// Stand-in for System.Diagnostics.Eventing.Reader, which Mono lacks (see EventLogReader.cs).
namespace System.Diagnostics.Eventing.Reader
{
    public class EventLogQuery
    {
        /// <summary>
        /// Only channel names (PathType.LogName) are read.
        /// </summary>
        public EventLogQuery(string path, PathType pathType)
        {
            Path = path;
        }

        internal string Path { get; }
    }
}
