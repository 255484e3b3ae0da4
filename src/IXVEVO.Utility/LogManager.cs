/*
 * Routes log messages to whatever handlers are subscribed to a static event, and writes to the
 * console when there are none. Every Log overload funnels into the three-argument Log, which wraps
 * level, text and exception in LogEventArgs and raises the event held in the static m_LogEvent.
 * UseDefaultLoggingHandler installs either a FileLogger or a LocalEventLogger as the subscriber,
 * after disposing and removing earlier handlers whose declaring type is in this namespace.
 * ClearLogEventHandlers disposes those handlers and drops every subscriber. Each logger filters by
 * comparing an event's level with the threshold it was built with.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.IO;

namespace IXVEVO.Utility
{
    public class LogManager
    {
        /// <summary>
        /// Process-wide store of subscribers; its Delegates count decides whether Log raises the
        /// event or falls back to the console.
        /// </summary>
        private static SafeEvent m_LogEvent = new SafeEvent("LogEvent");

        /// <summary>
        /// Level used by the overloads that take no level, so a plain Log(text) call arrives as
        /// Tracing.
        /// </summary>
        private const LoggingLevel m_DefaultLevel = LoggingLevel.Tracing;

        #region Log

        /// <summary>
        /// The main entry point for writing to the output stream
        /// </summary>
        public static void Log(LoggingLevel level, string messageText, Exception exception)
        {
            try
            {
                // Building the args inside the try means a failure here, or in any handler during
                // Raise, is printed to the console instead of reaching the caller.
                LogEventArgs eventArgs = new LogEventArgs(level, messageText, exception);
                if (m_LogEvent.Delegates.Count > 0)
                {
                    // event is not null, so raise it
                    m_LogEvent.Raise(null, eventArgs);
                }
                else
                {
                    // event is null, so there are no event handlers, so log to default, the console
                    Console.Write(eventArgs.ToString());
                }
            }
            catch (Exception e)
            {
                // Writes straight to the console rather than calling Log again, which could fail
                // the same way and recurse.
                Console.WriteLine("LogManager exception:");
                Console.WriteLine(e.ToString());
            }
        }
        public static void Log(string messageText, Exception exception)
        {
            Log(m_DefaultLevel, messageText, exception);
        }

        public static void Log(LoggingLevel level, string messageText)
        {
            Log(level, messageText, (Exception)null);
        }

        /// <summary>
        /// Appends the caller's stack, up to stackFrameCount frames, to the message before logging
        /// it. Each frame becomes a line such as ' [1] Ns.Type.Method(a,b) @ file.cs:42', and the
        /// file part appears only when the frame reports a file name. A stackFrameCount of 0 logs
        /// the bare text, while a negative count never matches and prints every frame.
        /// </summary>
        public static void Log(LoggingLevel level, string messageText, int stackFrameCount)
        {
            StringBuilder sb = new StringBuilder(messageText);

            // Skipping one frame leaves this method out, so frame [1] is whoever called Log.
            StackTrace stackTrace = new StackTrace(1, true);
            StackFrame[] stackFrames = stackTrace.GetFrames();
            int count = 0;
            foreach (StackFrame stackFrame in stackFrames)
            {
                // count is incremented before the frame is printed, so labels start at 1. With
                // stackFrameCount 2, frames [1] and [2] are written and the third iteration
                // breaks.
                if (count++ == stackFrameCount)
                {
                    break;
                }

                MethodBase methodBase = stackFrame.GetMethod();

                sb.AppendFormat("{0} [{1}] {2}.{3}(", Environment.NewLine, count, methodBase.DeclaringType.FullName, methodBase.Name);
                ParameterInfo[] paramInfo = methodBase.GetParameters();
                int i = 0;
                foreach (ParameterInfo info in paramInfo)
                {
                    // A comma follows every parameter but the last: for three parameters i is 0, 1
                    // and 2, and only 0 and 1 are below Length-1, giving 'a,b,c'.
                    sb.AppendFormat("{0}{1}", info.Name, i++ < paramInfo.Length - 1 ? "," : string.Empty);
                }
                sb.Append(')');

                // include file name and line number if the debugging symbols are available
                string fileName = stackFrame.GetFileName();
                
                if (string.IsNullOrEmpty(fileName) == false)
                {
                    sb.AppendFormat(" @ {0}:{1}", fileName, stackFrame.GetFileLineNumber());
                }
            }

            Log(level, sb.ToString(), (Exception)null);
        }

        public static void Log(LoggingLevel level, Exception exception)
        {
            Log(level, null, exception);
        }

        public static void Log(string messageText)
        {
            Log(m_DefaultLevel, messageText, (Exception)null);
        }

        public static void Log(Exception exception)
        {
            Log(m_DefaultLevel, null, exception);
        }

        /// <summary>
        /// Logs the calling method's name and, when paramValues has exactly one value per declared
        /// parameter, each parameter as 'name = value'. Values are paired with parameters by
        /// position only, so callers must pass their arguments in declaration order. Every message
        /// from here, including the failure report, goes out at Tracing level.
        /// </summary>
        public static void LogMethodInfo(params object[] paramValues)
        {
            try
            {
                // We allow only MethodInfo through here, and not PropertyInfo,
                // because we typically get values by going through the Fields/Properties 
                // using reflection for a read-only custom property dialog
                StringBuilder sb = new StringBuilder();

                // Frame 1 is the method that called LogMethodInfo; false skips the file and line
                // lookup, since only the method and its parameters are read.
                StackFrame stackFrame = new StackFrame(1, false);
                MethodBase methodBase = stackFrame.GetMethod();
                ParameterInfo[] paramInfo = methodBase.GetParameters();

                int i = 0;
                
                sb.AppendFormat("{0}->{1}()", methodBase.DeclaringType.Name, methodBase.Name);
                
                // On a count mismatch, such as two values for a three-parameter method, the method
                // name is still logged but no values, because pairing by position would mislabel
                // them.
                if (paramInfo.Length != paramValues.Length)
                {
                    sb.Append(" (Cannot show parameter values, since values given doesn't match the number of parameters)");
                    
                    Log(LoggingLevel.Tracing, sb.ToString());
                    return;
                }
                
                foreach (ParameterInfo info in paramInfo)
                {
                    object value = paramValues[i++];
                    string valueString;

                    if (value == null)
                    {
                        valueString = "<null>";
                    }
                    else if (value is IEnumerable && !(value is string)) // list all the contents
                    {
                        // Collections other than strings are expanded one level; an int list of 1
                        // and 2 gives "{ '1' '2' }", and null elements print as <null>.
                        StringBuilder sbList = new StringBuilder("{ ");

                        // all bets are off if the IEnumerable is not flat
                        foreach (object valueObj in (value as IEnumerable))
                        {
                            sbList.AppendFormat("'{0}' ", valueObj ?? "<null>");
                        }

                        sbList.Append("}");
                        valueString = sbList.ToString();

                    }
                    else
                    {
                        // Other values show both value and runtime type, so 5 becomes "'5'
                        // (System.Int32)".
                        valueString = string.Format("'{0}' ({1})", value, value.GetType());
                    }

                    sb.AppendFormat("{0}   {1} = {2}", Environment.NewLine, info.Name, valueString);
                }

                Log(LoggingLevel.Tracing, sb.ToString());
            }
            catch (Exception e)
            {
                // Failures in reflection or formatting, including a ToString or an enumeration
                // that throws, are logged instead of propagating into the traced method.
                Log(LoggingLevel.Tracing, "LogManager.LogMethodInfo() failed", e);
            }
        }
        #endregion
        
        #region LogEvent
        /// <summary>
        /// The custom accessors store handlers in m_LogEvent, so += subscriptions are the ones Log
        /// counts and raises.
        /// </summary>
        public static event LogEventHandler LogEvent
        {
            add
            {
                m_LogEvent.Add(value);
            }
            remove
            {
                m_LogEvent.Remove(value);
            }
        }

        /// <summary>
        /// Disposes the IDisposable handlers declared in this namespace, such as a FileLogger's
        /// writer or a LocalEventLogger's EventLog. It then removes every handler, foreign ones
        /// included, so later Log calls fall back to the console.
        /// </summary>
        public static void ClearLogEventHandlers()
        {
            foreach (Delegate currentDelegate in m_LogEvent.Delegates)
            {
                // shut down our own handlers, as UseDefaultLoggingHandler does
                if (currentDelegate.Method.DeclaringType.Namespace == "IXVEVO.Utility" && currentDelegate.Target is IDisposable)
                {
                    ((IDisposable)currentDelegate.Target).Dispose();
                }
            }
            m_LogEvent.Clear();
        }
        #endregion LogEvent

        public static string ExceptionToString(Exception ex)
        {
            if (ex == null)
            {
                return string.Empty;
            }

            // Placeholder {3} is the newline, giving the type, the message, a blank line, 'Stack
            // Trace:' and then the trace.
            string message = string.Format("{0}{3}{1}{3}{3}Stack Trace:{3}{2}", ex.GetType().ToString(), ex.Message, ex.StackTrace, Environment.NewLine);
            if (ex.InnerException != null)
            {
                // Inner exceptions are rendered by recursion, so each level of the chain gets its
                // own 'Inner Exception:' block, nested in order.
                message += string.Format("{1}{1}Inner Exception: {0}", ExceptionToString(ex.InnerException), Environment.NewLine);
            }

            return message;
        }

        /// <summary>
        /// Maps a level onto the three Windows event log entry types: Error and Critical become
        /// Error, Warning becomes Warning, and every other level, including any unlisted value,
        /// becomes Information.
        /// </summary>
        public static EventLogEntryType GetEventLogEntryType(LoggingLevel level)
        {
            switch (level)
            {
                case LoggingLevel.Error:
                case LoggingLevel.Critical:
                    return EventLogEntryType.Error;
                
                case LoggingLevel.Warning:
                    return EventLogEntryType.Warning;

                case LoggingLevel.DetailedTracing:
                case LoggingLevel.Tracing:
                case LoggingLevel.Informational:
                    return EventLogEntryType.Information;
                
                default:
                    return EventLogEntryType.Information;
            }
        }

        /// <summary>
        /// Replaces this namespace's own handlers with a single default logger. Tracing or None
        /// writes to the file at traceLogPath, and any other level writes to the Windows event log
        /// under the appTitle source. Handlers declared outside the namespace stay subscribed.
        /// </summary>
        public static void UseDefaultLoggingHandler(LoggingLevel logLevel, string traceLogPath, string appTitle)
        {
            // The loop runs over a copy because Remove is called on m_LogEvent for matching
            // delegates inside it.
            ArrayList delegateList = new ArrayList(m_LogEvent.Delegates);
            foreach (Delegate currentDelegate in delegateList)
            {
                // Matching is done on the namespace of the handler method's declaring type, so a
                // ConsoleLogger handler is removed too, though it is not disposed.
                if (currentDelegate.Method.DeclaringType.Namespace == "IXVEVO.Utility")
                {
                    // It's our delegate, so shut it down
                    if (currentDelegate.Target is IDisposable)
                    {
                        ((IDisposable)currentDelegate.Target).Dispose();
                    }

                    m_LogEvent.Remove(currentDelegate);
                }
            }

            // The chosen level also becomes the new logger's threshold.
            if (logLevel == LoggingLevel.Tracing || logLevel == LoggingLevel.None)
            {
                FileLogger fileLogger = new FileLogger(traceLogPath, logLevel);
                LogEvent += new LogEventHandler(fileLogger.OnLogEvent);
            }
            else
            {
                LocalEventLogger eventLogger = new LocalEventLogger(appTitle, logLevel);
                LogEvent += new LogEventHandler(eventLogger.OnLogEvent);
            }
        }
    }

    /// <summary>
    /// Writes events at or above its threshold to the Windows event log, using appName as the entry
    /// source; Dispose releases the EventLog.
    /// </summary>
    public class LocalEventLogger : IDisposable
    {
        private EventLog m_EventLog;
        private LoggingLevel m_ThresholdLevel;

        public LocalEventLogger(string appName, LoggingLevel thresholdLevel)
        {
            m_EventLog = new EventLog();
            m_EventLog.Source = appName;
            m_ThresholdLevel = thresholdLevel;
        }

        public void OnLogEvent(object sender, LogEventArgs e)
        {
            if (e.LoggingLevel >= m_ThresholdLevel)
            {
                // Event ID and category are both 0. Raw data, the UTF-8 bytes of the whole
                // formatted event, is attached only when an exception is present, while the entry
                // text is the message alone.
                m_EventLog.WriteEntry(e.Message, GetLogEntryType(e.LoggingLevel), 0, 0, e.Exception == null ? null : Encoding.UTF8.GetBytes(e.ToString()));
            }
        }

        /// <summary>
        /// Same mapping as LogManager.GetEventLogEntryType, with the Information levels left to the
        /// default case.
        /// </summary>
        private EventLogEntryType GetLogEntryType(LoggingLevel loglevel)
        {
            switch (loglevel)
            {
                case LoggingLevel.Error:
                case LoggingLevel.Critical:
                    return EventLogEntryType.Error;
                
                case LoggingLevel.Warning:
                    return EventLogEntryType.Warning;

                default:
                    return EventLogEntryType.Information;
            }
        }
        #region IDisposable Members

        public void Dispose()
        {
            m_EventLog.Dispose();
        }

        #endregion
    }


    /// <summary>
    /// Appends events at or above its threshold to a text file; the writer stays open for the
    /// logger's lifetime and is closed by Dispose.
    /// </summary>
    public class FileLogger : IDisposable
    {
        private StreamWriter m_Writer;
        private LoggingLevel m_ThresholdLevel;

        public FileLogger(string filename, LoggingLevel thresholdLevel)
        {
            // true opens the file in append mode, so each run adds below earlier logs, separated
            // by the banner written next.
            m_Writer = new StreamWriter(filename, true);
            m_ThresholdLevel = thresholdLevel;

            m_Writer.WriteLine();
            m_Writer.WriteLine();
            m_Writer.WriteLine("================================================================================");
            m_Writer.WriteLine("===================            Logging Started             =====================");
            m_Writer.WriteLine("================================================================================");
            m_Writer.Flush();
        }

        public void OnLogEvent(object sender, LogEventArgs e)
        {
            if (e.LoggingLevel >= m_ThresholdLevel)
            {
                m_Writer.Write(e.ToString());
                // Flushing after every entry keeps the file current even if the process ends
                // without Dispose.
                m_Writer.Flush();            
            }
        }

        #region IDisposable Members
        public void Dispose()
        {
            m_Writer.Dispose();
        }
        #endregion
    }


    /// <summary>
    /// Console handler with a level filter. It holds no resources, so the namespace's clearing
    /// routines remove it without disposing it.
    /// </summary>
    public class ConsoleLogger
    {
        private LoggingLevel m_ThresholdLevel;

        public ConsoleLogger(LoggingLevel thresholdLevel)
        {
            m_ThresholdLevel = thresholdLevel;
        }

        public void OnLogEvent(object sender, LogEventArgs e)
        {
            if (e.LoggingLevel >= m_ThresholdLevel)
            {
                Console.Write(e.ToString());
            }
        }
    }
}
