// Stand-in for System.Diagnostics.Eventing.Reader, which Mono lacks (see EventLogReader.cs).
namespace System.Diagnostics.Eventing.Reader
{
    public enum PathType
    {
        LogName = 1
    }
}
