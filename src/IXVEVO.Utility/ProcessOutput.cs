/*
 * Starts an executable with no shell and no window, with standard output and error redirected, and
 * gathers every line of both streams into two StringBuilders through asynchronous read events. The
 * constructor checks the file and prepares StartInfo; one of the Run methods then creates the
 * builders, subscribes the handlers and starts the process. Run(int) blocks until exit or timeout
 * and kills the process on timeout. Run() returns as soon as reading has begun, so the caller must
 * wait for exit before reading ExitCode or the complete text. The handlers and the StandardOut and
 * StandardError getters lock the same object, so the text can be read while it is still arriving.
 */
namespace IXVEVO.Utility {
   using System;
   using System.IO;
   using System.Text;
   using System.Diagnostics;

   /// <summary>
   /// This class is a container for stdout, stderr, and 
   /// exit code of a process.
   /// </summary>
   public class ProcessOutput {

      // ------------------------- static fields --------------------------
      static readonly I18NString ProcessExecutionErrorFormat = "Error executing process '{0}'.";

      // ------------------------- instance fields --------------------------
      Process m_process;
      /// <summary>
      /// These builders stay null until Run, so the output properties return empty text before any
      /// run.
      /// </summary>
      StringBuilder m_stdOut;
      StringBuilder m_stdErr;

      // ------------------------- constructor(s) --------------------------
      public ProcessOutput(string processPath) {
         // The check comes before the Process is built, so a missing path yields no instance at
         // all.
         if (!File.Exists(processPath)) {
            throw new HPException(I18NString.Format("{0} does not exist.", processPath));
         }
         m_process = new Process();
         m_process.StartInfo.FileName = processPath;
         // Process requires UseShellExecute to be false when any stream is redirected.
         m_process.StartInfo.UseShellExecute = false;
         m_process.StartInfo.RedirectStandardOutput = true;
         m_process.StartInfo.RedirectStandardError = true;
         m_process.StartInfo.CreateNoWindow = true;
      }

      /// <summary>
      /// Options go to StartInfo.Arguments as one command-line string.
      /// </summary>
      public ProcessOutput(string processPath, string options)
         : this(processPath) {
         m_process.StartInfo.Arguments = options;
      }

      // ------------------------- public method(s) --------------------------
      public void Run(int timeout) {
         // The handlers are subscribed and the builders created before Start, so no line can
         // arrive while a builder is still null.
         m_process.OutputDataReceived += OutputHandler;
         m_process.ErrorDataReceived += ErrorHandler;
         m_stdOut = new StringBuilder("");
         m_stdErr = new StringBuilder("");

         // A failure to start, for example a file that is not executable, is rethrown as
         // HPException with the original kept as inner exception.
         try {
             m_process.Start();
          }
         catch (Exception e) {
            throw new HPException(I18NString.Format(ProcessExecutionErrorFormat, m_process.StartInfo.FileName), e);
          }
          m_process.BeginOutputReadLine();
         m_process.BeginErrorReadLine();

         // WaitForExit(timeout) returns false when the time runs out, and a timeout of -1 waits
         // without limit; for instance, with 5000 the call gives up after five seconds.
         if (m_process.WaitForExit(timeout)) {
            m_process.WaitForExit(); // returns only when the output handlers have had all the output
         }
         // Only reached with a running process after a timeout; the text gathered so far stays
         // readable.
         if (!m_process.HasExited) {
            LogManager.Log(LoggingLevel.Error,
               string.Format("Process '{0}' timed out in {1} milliseconds", m_process, timeout));
            try {
               // Kill can throw if the process ends between the check and the call, so such an
               // exception is ignored.
               m_process.Kill();
            }
            catch (Exception) {}
         }
      }

      /// <summary>
      /// Returns without waiting, so the builders keep growing afterwards and ExitCode throws
      /// InvalidOperationException until the process has exited.
      /// </summary>
      public void Run() {
         m_process.OutputDataReceived += OutputHandler;
         m_process.ErrorDataReceived += ErrorHandler;
         m_stdOut = new StringBuilder("");
         m_stdErr = new StringBuilder("");

         try {
            m_process.Start();
         }
         catch (Exception e) {
            throw new HPException(I18NString.Format(ProcessExecutionErrorFormat, m_process.StartInfo.FileName), e);
         }
         m_process.BeginOutputReadLine(); // the output is read as it comes, so the process never waits on a full pipe
         m_process.BeginErrorReadLine();
      }

      // ------------------------- public properties --------------------------
      public string StandardOut {
         get { lock (this) { return (m_stdOut != null ? m_stdOut.ToString() : string.Empty); } }
      }
      public string StandardError {
         get { lock (this) { return (m_stdErr != null ? m_stdErr.ToString() : string.Empty); } }
      }

      /// <summary>
      /// Passes straight through to Process, so it is only valid after the process has exited.
      /// </summary>
      public int ExitCode {
         get { return m_process.ExitCode; }
      }

      /// <summary>
      /// StartInfo is read when the process starts, so a new encoding must be set before Run; only
      /// standard output is affected, not standard error.
      /// </summary>
      public Encoding StandardOutputEncoding {
         get { return m_process.StartInfo.StandardOutputEncoding; }
         set { m_process.StartInfo.StandardOutputEncoding = value; }
      }
      // ------------------------- private method(s) --------------------------
      private void OutputHandler(Object sendingProcess, DataReceivedEventArgs outLine) {
         lock (this) { // the output comes on other threads while the caller may read it
            // At end of stream Data is null; Append(null) adds nothing, so the text ends with one
            // extra line break.
            m_stdOut.Append(outLine.Data);
            m_stdOut.Append(Environment.NewLine);
         }
      }

      /// <summary>
      /// Mirrors OutputHandler for standard error, under the same lock.
      /// </summary>
      private void ErrorHandler(Object sendingProcess, DataReceivedEventArgs errLine) {
         lock (this) {
            m_stdErr.Append(errLine.Data);
            m_stdErr.Append(Environment.NewLine);
         }
      }
   }
}
