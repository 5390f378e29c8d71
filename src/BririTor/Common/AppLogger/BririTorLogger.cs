using System.Diagnostics;

namespace BririTor.Common.AppLogger
{
    /// <summary>
    /// Writes the program's log through System.Diagnostics tracing, so App.config's listeners
    /// decide where it goes.
    /// </summary>
    public static class BririTorLogger
    {
        private static readonly TraceSource traceSource = new TraceSource("BririTor", SourceLevels.All);

        public static void Log(string message, TraceEventType eventType)
        {
            traceSource.TraceEvent(eventType, 0, message);
        }
    }
}
