using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.ManagementConsole;
using Xunit;

namespace IXVEVO.Utility.Tests
{
    /// <summary>
    /// MmcConsole with a snap-in that runs on its own thread, as MMC runs one, through the MMC stand-in.
    /// </summary>
    public class MmcConsoleTests
    {
        private class TestSnapIn : NamespaceSnapInBase
        {
            public string HelpTopic;

            public override void ShowHelpTopic(string helpTopic)
            {
                HelpTopic = helpTopic;
            }
        }

        // One snap-in thread serves every test: Mono's WinForms does not take a second UI thread
        // after the first has ended.
        private static readonly Lazy<TestSnapIn> SnapIn = new Lazy<TestSnapIn>(() =>
        {
            TestSnapIn snapIn = null;
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                snapIn = new TestSnapIn();
                ready.Set();
                Application.Run();
            });
            thread.IsBackground = true;
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            SnapInThread = thread;
            return snapIn;
        });
        private static Thread SnapInThread;

        private readonly TestSnapIn m_SnapIn = SnapIn.Value;

        public MmcConsoleTests()
        {
            MmcConsole.Initialize(m_SnapIn, "Storage");
        }

        /// <summary>
        /// Presses a button of the first dialog that opens on the snap-in's thread, as its user would.
        /// </summary>
        private void PressWhenShown(string button, Action<Form> check)
        {
            m_SnapIn.Invoke(new MethodInvoker(() =>
            {
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                timer.Interval = 100;
                timer.Tick += (sender, e) =>
                {
                    Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
                    if (dialog != null)
                    {
                        timer.Stop();
                        check(dialog);
                        dialog.Controls.OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
                    }
                };
                timer.Start();
            }));
        }

        [Fact]
        public void MessageBoxesAndDialogsAreShownByTheSnapInsConsole()
        {
            Thread shownOn = null;
            string caption = null;
            PressWhenShown("No", dialog => { shownOn = Thread.CurrentThread; caption = dialog.Text; });

            Assert.Equal(DialogResult.No, MmcConsole.ShowMessageBox("Delete the share?", MessageBoxIcon.Question, MessageBoxButtons.YesNo));
            Assert.Same(SnapInThread, shownOn);
            Assert.Equal("Storage", caption);

            Form form = new Form();
            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            form.Controls.Add(ok);
            shownOn = null;
            PressWhenShown("OK", dialog => shownOn = Thread.CurrentThread);

            Assert.Equal(DialogResult.OK, MmcConsole.ShowDialog(form));
            Assert.Same(SnapInThread, shownOn);
        }

        [Fact]
        public void HelpTopicsGoToTheSnapIn()
        {
            MmcConsole.ShowHelpTopic("quotas.htm");

            Assert.Equal("quotas.htm", m_SnapIn.HelpTopic);
        }
    }
}
