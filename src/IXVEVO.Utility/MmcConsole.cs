/*
 * Shows message boxes and dialogs through an MMC snap-in's console, marshalling onto the snap-in's
 * thread when called from another thread. Initialize stores the snap-in and the default caption;
 * until it runs, ShowMessageBox and ShowDialog use plain Windows Forms calls. ShowHelpTopic and
 * Show need Initialize, because they use the snap-in directly. Dialogs from worker threads are
 * shown one at a time under a shared lock. Failures fall back to Windows Forms or, for message
 * boxes, to logging and the console.
 */
using System;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using Microsoft.ManagementConsole.Advanced;
using System.Threading;

namespace IXVEVO.Utility
{
    /// <summary>
    /// A call without parameters that returns a value, run on the snap-in's thread.
    /// </summary>
    public delegate object FunctionInvoker();

    public static class MmcConsole
    {
        /// <summary>
        /// Set once Initialize runs; it selects the MMC path over plain Windows Forms.
        /// </summary>
        private static bool m_bInitialized = false;
        private static NamespaceSnapInBase m_snapIn;
        /// <summary>
        /// Caption used by the ShowMessageBox overloads that take none.
        /// </summary>
        private static string m_title;
        private static object m_lock = new object();

        /// <summary>
        /// A later call replaces the stored snap-in and title.
        /// </summary>
        public static void Initialize(NamespaceSnapInBase snapIn, string title)
        {
            m_snapIn = snapIn;
            m_title = title;

            m_bInitialized = true;
        }

        /// <summary>
        /// Keeps the dialogs of worker threads one at a time. The snap-in's thread gets a lock of its own:
        /// a worker that holds the shared one waits in Invoke for that thread, which must not wait for it.
        /// </summary>
        private static object DialogLock
        {
            // A fresh object each time means the lock never blocks on the snap-in thread; with no
            // snap-in, every caller shares m_lock.
            get { return (m_snapIn == null || m_snapIn.InvokeRequired) ? m_lock : new object(); }
        }

        public static void ShowHelpTopic(string helpTopic)
        {
            m_snapIn.ShowHelpTopic(helpTopic);
        }

        /// <summary>
        /// Where an argument is omitted, the overloads use m_title for the caption, OK for the
        /// buttons and Button1 as the default button.
        /// </summary>
        public static DialogResult ShowMessageBox(string text, MessageBoxIcon icon)
        {
            return ShowMessageBox(text, m_title, icon, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult ShowMessageBox(string text, string caption, MessageBoxIcon icon)
        {
            return ShowMessageBox(text, caption, icon, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult ShowMessageBox(string text, string caption, MessageBoxIcon icon, MessageBoxButtons buttons)
        {
            return ShowMessageBox(text, caption, icon, buttons, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult ShowMessageBox(string text, MessageBoxIcon icon, MessageBoxButtons buttons)
        {
            return ShowMessageBox(text, m_title, icon, buttons, MessageBoxDefaultButton.Button1);
        }

        public static DialogResult ShowMessageBox(string text, MessageBoxIcon icon, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton)
        {
            return ShowMessageBox(text, m_title, icon, buttons, defaultButton);
        }

        /// <summary>
        /// Tries the MMC console first and retries while it reports itself busy. It then falls back
        /// to MessageBox.Show, invoked on the snap-in's thread when there is a snap-in. Failures
        /// inside are logged and answered with DialogResult.OK rather than thrown.
        /// </summary>
        public static DialogResult ShowMessageBox(string text, string caption, MessageBoxIcon icon, MessageBoxButtons buttons, MessageBoxDefaultButton defaultButton)
        {
            // Use a local to force multiple immediate callers to assign identical delegates
            FunctionInvoker safeMmcShow = null;

            lock (DialogLock)
            {
                try
                {
                    if (m_bInitialized)
                    {
                        // Use a local to force multiple immediate callers to assign identical delegates
                        FunctionInvoker safeMMCModalDialog = null;

                        MessageBoxParameters prms = new MessageBoxParameters();
                        prms.Caption = caption;
                        prms.Text = text;
                        prms.Icon = icon;
                        prms.Buttons = buttons;
                        prms.DefaultButton = defaultButton;

                        // Allows up to 60 attempts with a one-second sleep after each busy error,
                        // so about a minute of waiting before the fallback.
                        int tryCount = 60;

                        while (tryCount-- > 0)
                        {
                            try
                            {
                                if (m_snapIn.InvokeRequired)
                                {
                                    // Built once and reused on later passes through the retry
                                    // loop.
                                    if (safeMMCModalDialog == null)
                                    {
                                        safeMMCModalDialog = delegate()
                                            {
                                                return m_snapIn.Console.ShowDialog(prms);
                                            };
                                    }

                                    FunctionInvoker cb = safeMMCModalDialog;

                                    // Invoke blocks this worker until the snap-in thread has shown
                                    // and closed the dialog, then returns its result as an object.
                                    return (DialogResult)m_snapIn.Invoke(cb);
                                }
                                else
                                {
                                    return m_snapIn.Console.ShowDialog(prms);
                                }
                            }
                            catch (InvalidOperationException e)
                            {
                                // Only an InvalidOperationException whose Source is MMCEx is
                                // retried. Any other one leaves the loop for the Windows Forms
                                // fallback, and other exception types go to the outer catch.
                                if (e.Source.Equals("MMCEx", StringComparison.InvariantCulture))
                                {
                                    Thread.Sleep(1000);
                                    //keep trying
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // Fall back if we don't have a MMC console, or the snapin doesn't exist
                    if (m_snapIn != null && m_snapIn.InvokeRequired)
                    {
                        // Reached when Initialize was not called or the console gave up; with a
                        // snap-in present, the plain message box is still shown from the snap-in's
                        // thread.
                        if (safeMmcShow == null)
                        {
                            safeMmcShow = delegate()
                            {
                                return MessageBox.Show(text, caption, buttons, icon, defaultButton);
                            };
                        }

                        FunctionInvoker cb = safeMmcShow;

                        return (DialogResult)m_snapIn.Invoke(cb);
                    }
                    else
                    {
                        // With no snap-in, or when already on its thread, the box is shown
                        // directly.
                        return MessageBox.Show(text, caption, buttons, icon, defaultButton);
                    }
                }
                catch (Exception e)
                {
                    LogManager.Log(LoggingLevel.Informational,
                        string.Format("The following message was intended for a message box but could not be shown:\n\n{0}\n{1}", caption, text), e);

                    Console.WriteLine(caption + Environment.NewLine + text);

                    // Since we never want to prompt for action in this case, just go on through.
                    return DialogResult.OK;
                }
            }
        }

        /// <summary>
        /// Opens dlg modeless in the console, or brings it forward if it is already visible; it
        /// calls the snap-in directly, without Invoke.
        /// </summary>
        public static void Show(Form dlg)
        {
            if (!dlg.Visible)
            {
                m_snapIn.Console.Show(dlg);
            }
            else
            {
                dlg.Focus();
            }
        }

        /// <summary>
        /// Shows dlg modally through the console, marshalled in the same way as ShowMessageBox. If
        /// that throws, or Initialize was never called, dlg.ShowDialog runs on the calling thread
        /// instead. A failure there is logged and returns DialogResult.None.
        /// </summary>
        public static DialogResult ShowDialog(Form dlg)
        {
            FunctionInvoker safeMMCModalDialog = null;

            lock (DialogLock)
            {
                if (m_bInitialized)
                {
                    try
                    {
                        if (m_snapIn.InvokeRequired)
                        {
                            if (safeMMCModalDialog == null)
                            {
                                safeMMCModalDialog = delegate()
                                    {
                                        return m_snapIn.Console.ShowDialog(dlg);
                                    };
                            }

                            FunctionInvoker cb = safeMMCModalDialog;

                            return (DialogResult)m_snapIn.Invoke(cb);
                        }
                        else
                        {
                            return m_snapIn.Console.ShowDialog(dlg);
                        }
                    }
                    catch (Exception e)
                    {
                        // The exception is only logged, so the Windows Forms attempt below still
                        // runs.
                        LogManager.Log(LoggingLevel.Tracing, e);
                    }
                }

                try
                {
                    return dlg.ShowDialog();
                }
                catch (Exception e)
                {
                    LogManager.Log(LoggingLevel.Tracing, e);
                    return DialogResult.None;
                }
            }
        }
    }
}
