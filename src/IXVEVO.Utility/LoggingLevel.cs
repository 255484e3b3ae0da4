using System;

namespace IXVEVO.Utility
{
    /// <summary>
    /// The importance of a log entry, in ascending order. A logger keeps the entries at or above
    /// its threshold; None as a threshold keeps them all.
    /// </summary>
    public enum LoggingLevel
    {
        None,
        DetailedTracing,
        Tracing,
        Informational,
        Warning,
        Error,
        Critical
    }
}
