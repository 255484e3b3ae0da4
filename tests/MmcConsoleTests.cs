using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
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
        /// <summary>
        /// Records the topic so the test can see the request reached the snap-in.
        /// </summary>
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
            // The snap-in is created on the thread that runs the message loop, so its Invoke runs
            // code there.
            ManualResetEvent ready = new ManualResetEvent(false);
            Thread thread = new Thread(() =>
            {
                snapIn = new TestSnapIn();
                ready.Set();
                Application.Run();
            });
            // Background, so the never-ending loop does not keep the test process alive.
            thread.IsBackground = true;
            // WinForms dialogs need a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            // Read by tests only after SnapIn.Value, which the field initializer below forces
            // before any test runs.
            SnapInThread = thread;
            return snapIn;
        });
        private static Thread SnapInThread;

        private readonly TestSnapIn m_SnapIn = SnapIn.Value;

        public MmcConsoleTests()
        {
            // Called for every test because one test clears MmcConsole's static fields.
            MmcConsole.Initialize(m_SnapIn, "Storage");
        }

        /// <summary>
        /// Presses a button of each of the next dialogs that open on the snap-in's thread, the last opened
        /// first, as its user would.
        /// </summary>
        private void PressWhenShown(string button, Action<Form> check, int dialogs = 1)
        {
            // The timer is created on the snap-in's thread, so its ticks run there while the modal
            // dialog pumps messages.
            m_SnapIn.Invoke(new MethodInvoker(() =>
            {
                List<Form> pressed = new List<Form>();
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
                timer.Interval = 100;
                timer.Tick += (sender, e) =>
                {
                    // The pressed list keeps a dialog that is still closing from being pressed
                    // twice.
                    Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && !pressed.Contains(f));
                    if (dialog != null)
                    {
                        pressed.Add(dialog);
                        if (pressed.Count == dialogs)
                        {
                            timer.Stop();
                        }
                        check(dialog);
                        // "&" is removed because mnemonics are marked with it in button text.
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
            // Shown on the snap-in's thread although the test thread asked for it.
            Assert.Same(SnapInThread, shownOn);
            // Without a caption the title given to Initialize is used.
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
        public void BeforeInitializeAPlainMessageBoxIsShownAndAnswered()
        {
            // as before Initialize: no snap-in
            foreach (string field in new[] { "m_bInitialized", "m_snapIn" })
            {
                // Resetting private static fields by reflection; the next test's constructor
                // initializes again.
                FieldInfo info = typeof(MmcConsole).GetField(field, BindingFlags.NonPublic | BindingFlags.Static);
                info.SetValue(null, info.FieldType == typeof(bool) ? (object)false : null);
            }
            string caption = null;
            PressWhenShown("No", dialog => caption = dialog.Text);

            FunctionInvoker show = () => MmcConsole.ShowMessageBox("Delete the share?", "Shares", MessageBoxIcon.Question, MessageBoxButtons.YesNo);
            // A plain message box shows on the calling thread, so it is called on the snap-in's
            // thread, where the timer ticks.
            Assert.Equal(DialogResult.No, m_SnapIn.Invoke(show));
            Assert.Equal("Shares", caption);
        }

        [Fact]
        public void TheSnapInsThreadShowsAMessageBoxWhileAWorkerWaitsForItsOwn()
        {
            DialogResult fromWorker = DialogResult.None;
            DialogResult fromSnapIn = DialogResult.None;
            // Two dialogs: the worker's and the snap-in's, the later opened pressed first.
            PressWhenShown("OK", dialog => { }, 2);
            Thread worker = new Thread(() => fromWorker = MmcConsole.ShowMessageBox("Quota applied.", MessageBoxIcon.Information));
            Thread caller = new Thread(() => m_SnapIn.Invoke(new MethodInvoker(() =>
            {
                worker.Start();
                Thread.Sleep(500); // the worker shows its message box through this thread
                fromSnapIn = MmcConsole.ShowMessageBox("Share deleted.", MessageBoxIcon.Information);
            })));
            worker.IsBackground = caller.IsBackground = true;
            caller.Start();

            // Timeouts make a deadlock fail the test instead of hanging it.
            Assert.True(caller.Join(20000));
            Assert.True(worker.Join(20000));
            Assert.Equal(DialogResult.OK, fromSnapIn);
            Assert.Equal(DialogResult.OK, fromWorker);
        }

        [Fact]
        public void HelpTopicsGoToTheSnapIn()
        {
            MmcConsole.ShowHelpTopic("quotas.htm");

            Assert.Equal("quotas.htm", m_SnapIn.HelpTopic);
        }
    }
}
