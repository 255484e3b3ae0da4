using System;

namespace IXVEVO.Utility
{
    /// <summary>
    /// Handles an entry written through LogManager.
    /// </summary>
    public delegate void LogEventHandler(object sender, LogEventArgs e);

    /// <summary>
    /// One entry written through LogManager.
    /// </summary>
    public class LogEventArgs : EventArgs
    {
        private DateTime m_Time;
        private LoggingLevel m_LoggingLevel;
        private string m_Message;
        private Exception m_Exception;

        public LogEventArgs(LoggingLevel level, string message, Exception exception)
        {
            // The time is taken when the entry is created, not when a handler writes it.
            m_Time = DateTime.Now;
            m_LoggingLevel = level;
            m_Message = message;
            m_Exception = exception;
        }

        public LoggingLevel LoggingLevel
        {
            get { return m_LoggingLevel; }
        }

        public string Message
        {
            get { return m_Message; }
        }

        public Exception Exception
        {
            get { return m_Exception; }
        }

        /// <summary>
        /// The whole entry as it is written to a log: time, level, message and exception, ending with a new line.
        /// </summary>
        public override string ToString()
        {
            // The entry shows the time to milliseconds and the level in brackets. It already ends
            // with a new line, so writers use Write rather than WriteLine.
            string entry = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}{3}", m_Time, m_LoggingLevel, m_Message, Environment.NewLine);
            if (m_Exception != null)
            {
                // The exception follows on its own lines, including inner exceptions recursively.
                entry += LogManager.ExceptionToString(m_Exception) + Environment.NewLine;
            }
            return entry;
        }
    }
}
