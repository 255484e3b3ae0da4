// STAND-IN for the Microsoft Management Console 3.0 SDK (Microsoft.ManagementConsole.dll), which no
// package registry serves and which only runs inside mmc.exe on Windows. It holds only what
// IXVEVO.Utility.MmcConsole calls. The MMC host is not rebuilt: a snap-in derived from this class runs
// its dialogs as plain WinForms dialogs on the thread that created the snap-in.
using System;
using System.Windows.Forms;
using Microsoft.ManagementConsole.Advanced;

namespace Microsoft.ManagementConsole
{
    /// <summary>
    /// Base class of a snap-in that owns a namespace in the console.
    /// </summary>
    public abstract class NamespaceSnapInBase
    {
        private readonly Control m_SnapInThread = new Control();
        private readonly SnapInConsole m_Console = new SnapInConsole();

        /// <summary>
        /// Binds the snap-in to the thread that creates it, which must run a message loop.
        /// </summary>
        protected NamespaceSnapInBase()
        {
            m_SnapInThread.CreateControl();
        }

        /// <summary>
        /// Gets the console that shows the snap-in's dialogs.
        /// </summary>
        public SnapInConsole Console
        {
            get { return m_Console; }
        }

        /// <summary>
        /// True when the caller is not on the snap-in's thread and must go through Invoke.
        /// </summary>
        public bool InvokeRequired
        {
            get { return m_SnapInThread.InvokeRequired; }
        }

        /// <summary>
        /// Runs the delegate on the snap-in's thread and returns its result.
        /// </summary>
        public object Invoke(Delegate method)
        {
            return m_SnapInThread.Invoke(method);
        }

        /// <summary>
        /// Shows a topic of the snap-in's help.
        /// </summary>
        public virtual void ShowHelpTopic(string helpTopic)
        {
            Help.ShowHelp(null, helpTopic);
        }
    }
}

namespace Microsoft.ManagementConsole.Advanced
{
    /// <summary>
    /// The console side of a snap-in: shows message boxes and forms as its dialogs.
    /// </summary>
    public class SnapInConsole
    {
        public DialogResult ShowDialog(MessageBoxParameters parameters)
        {
            return MessageBox.Show(parameters.Text, parameters.Caption, parameters.Buttons, parameters.Icon, parameters.DefaultButton);
        }

        public DialogResult ShowDialog(Form form)
        {
            return form.ShowDialog();
        }

        public void Show(Form form)
        {
            form.Show();
        }
    }

    /// <summary>
    /// What a console message box shows.
    /// </summary>
    public class MessageBoxParameters
    {
        public string Caption;
        public string Text;
        public MessageBoxIcon Icon;
        public MessageBoxButtons Buttons;
        public MessageBoxDefaultButton DefaultButton;
    }
}
