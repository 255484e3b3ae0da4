using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using BrivoRix;
using Microsoft.Win32;
using Xunit;

namespace IXVEVO.Utility.Tests
{
    /// <summary>
    /// Runs the update window on kits in a temporary working folder, with msiexec, xcopy, sc and net
    /// from stubs/ acting on the test run's own registry.
    /// </summary>
    public class ObtaDorTests : IDisposable
    {
        /// <summary>
        /// Registry.SetValue and GetValue take this full path with its hive name and open the key
        /// themselves, so no RegistryKey is kept open by the tests.
        /// </summary>
        private const string QuickRestoreKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Wow6432Node\\MellaDor\\StorageWorks\\QuickRestore";
        /// <summary>
        /// This has no hive name because StoredValue maps it under LocalMachine itself. It ends in
        /// a backslash so a service name can be appended directly.
        /// </summary>
        private const string ServicesKey = "SYSTEM\\CurrentControlSet\\Services\\";
        private readonly string m_OldDirectory = Environment.CurrentDirectory;

        public ObtaDorTests()
        {
            // The window reads SWUpdate.xml and the packages by relative name, so every test
            // writes its kit into a fresh folder of its own.
            Environment.CurrentDirectory = TestMachine.NewFolder();
        }

        public void Dispose()
        {
            // The current directory is process-wide, so it is put back for whatever runs after
            // this test.
            Environment.CurrentDirectory = m_OldDirectory;
        }

        /// <summary>
        /// Controls[name] gives null for a name not on the form, so a renamed control fails here
        /// with a NullReferenceException.
        /// </summary>
        private static string Text(Form form, string control)
        {
            return form.Controls[control].Text;
        }

        /// <summary>
        /// A value of HKLM as the stand-ins left it. It is read from the store itself: Mono keeps the keys
        /// that this process has opened in memory, and does not see what another process writes to them.
        /// </summary>
        private static string StoredValue(string keyPath, string name)
        {
            // For example, ServicesKey + "Svc" maps to
            // LocalMachine/system/currentcontrolset/services/svc/values.xml, because the store
            // keeps key names lowercased.
            string file = Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"), "LocalMachine", keyPath.ToLowerInvariant().Replace('\\', '/'), "values.xml");
            // Single throws if the value is absent or listed twice, so a missing value fails the
            // test instead of reading as null.
            return XDocument.Load(file).Root.Elements("value").Single(v => (string)v.Attribute("name") == name).Value;
        }

        private static void WriteKit(string kitver, string prever, string processes, string components)
        {
            // The arguments go in unescaped, so processes and components must already be XML
            // fragments. An empty argument gives an empty element.
            File.WriteAllText("SWUpdate.xml", "<SWUpdate><version><kitver>" + kitver + "</kitver><prever>" + prever
                + "</prever></version><Processes>" + processes + "</Processes>" + components + "</SWUpdate>");
        }

        [Fact]
        public void WholeUpdateInstallsThePackagesAndRecordsTheKitVersion()
        {
            foreach (string file in Directory.GetFiles(Path.Combine(TestMachine.RepoRoot, "src", "ObtaDor", "Kit")))
            {
                File.Copy(file, Path.GetFileName(file));
            }
            // an E5000 at version 1.0 with the 1.0 packages of its components installed and its agent running
            Registry.SetValue(QuickRestoreKey, "QRVersion", "1.0");
            foreach (string package in new string[] { "E5000Agent.msi", "E5000Help.msi" })
            {
                // Each 1.1 package is rewritten into a 1.0 one so that an older version is
                // installed for the update to replace.
                File.WriteAllText("old-" + package, File.ReadAllText(package).Replace("ProductVersion=1.1", "ProductVersion=1.0"));
                Assert.Equal(0, TestMachine.Run("msiexec.exe", "/i", "old-" + package, "/quiet"));
            }
            Assert.Equal(0, TestMachine.Run("net.exe", "start", "/y", "E5000Agent"));

            using (ObtaDorUI form = new ObtaDorUI())
            {
                Assert.Equal("Update Version: 1.1", Text(form, "version"));
                form.UpdateComponents();

                Assert.Equal("E5000 Update Completed Successfully.", Text(form, "actionLabel"));
                Assert.Contains("E5000 Management Agent Updated Successfully", Text(form, "richTextBox1"));
                Assert.Contains("E5000 Help Files Updated Successfully", Text(form, "richTextBox1"));
            }
            // QRVersion is written by the form in this process, so Registry.GetValue sees it.
            // Values written by the child processes are read through StoredValue.
            Assert.Equal("1.1", Registry.GetValue(QuickRestoreKey, "QRVersion", null));
            Assert.True(File.Exists(Path.Combine("Packages", "E5000Help.msi")));
            Assert.Equal("1.1", StoredValue("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{8A3E6F10-5C2B-4D6E-9F1A-E5000A000001}", "DisplayVersion"));
            Assert.Equal("1.1", StoredValue("Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\{8A3E6F10-5C2B-4D6E-9F1A-E5000A000002}", "DisplayVersion"));
            Assert.Equal("Running", StoredValue(ServicesKey + "E5000Agent", "State"));
        }

        [Fact]
        public void CheckVersionRefusesAPreviousVersionMismatchAndAKitAlreadyApplied()
        {
            Registry.SetValue(QuickRestoreKey, "QRVersion", "0.9");
            WriteKit("1.1", "1.0", "", "");
            using (ObtaDorUI form = new ObtaDorUI())
            {
                // This is refused on construction: 0.9 is installed but the kit requires 1.0.
                Assert.Equal("E5000 Update will not be attempted.", Text(form, "actionLabel"));
                Assert.Contains("Version must be 1.0 for this update to proceed.", Text(form, "richTextBox1"));
            }

            Registry.SetValue(QuickRestoreKey, "QRVersion", "1.1");
            // An empty prever together with an installed version equal to kitver counts as already
            // applied.
            WriteKit("1.1", "", "", "");
            using (ObtaDorUI form = new ObtaDorUI())
            {
                Assert.False(form.CheckVersion());
                Assert.Contains("This upgrade has already been applied.", Text(form, "richTextBox1"));
            }

            File.Delete("SWUpdate.xml");
            // Each case builds a new form because the kit is read when the form is constructed.
            using (ObtaDorUI form = new ObtaDorUI())
            {
                Assert.Equal("E5000 Update Process Failed!  File SWUpdate.xml does not exist.", Text(form, "richTextBox1"));
            }
        }

        [Fact]
        public void AFailedInstallStartsTheStoppedServicesAgainAndShowsTheInstallFailure()
        {
            File.WriteAllText("Monitor.msi", "ProductCode={8A3E6F10-5C2B-4D6E-9F1A-E5000A0000F1}\nProductName=E5000 Monitor\nService=E5000Monitor\n");
            // This file has none of the keys the package reader expects, so installing it fails.
            File.WriteAllText("Broken.msi", "not a package\n");
            Registry.SetValue(QuickRestoreKey, "QRVersion", "1.0");
            Assert.Equal(0, TestMachine.Run("msiexec.exe", "/i", "Monitor.msi", "/quiet"));
            Assert.Equal(0, TestMachine.Run("net.exe", "start", "/y", "E5000Monitor"));
            // stopservices names the running service. After the failed install it must be running
            // again, with no start error shown.
            WriteKit("1.1", "1.0", "", "<component><compname>E5000 Broken Monitor</compname><actioninfo>false</actioninfo>"
                + "<msiname>Broken.msi</msiname><msicopypath>Packages/</msicopypath><uninstallname></uninstallname>"
                + "<disableservice>false</disableservice><stopservices>E5000Monitor</stopservices></component>");

            using (ObtaDorUI form = new ObtaDorUI())
            {
                form.GetComponents();

                Assert.Contains("Install Operation Failed!", Text(form, "richTextBox1"));
                Assert.DoesNotContain("Start Service Operation Failed", Text(form, "richTextBox1"));
            }
            Assert.Equal("Running", StoredValue(ServicesKey + "E5000Monitor", "State"));
            // A failed component leaves the recorded version unchanged.
            Assert.Equal("1.0", Registry.GetValue(QuickRestoreKey, "QRVersion", null));

            // and so after the component's old version was uninstalled
            File.WriteAllText("Tools.msi", "ProductCode={8A3E6F10-5C2B-4D6E-9F1A-E5000A0000F2}\nProductName=E5000 Monitor Tools\n");
            Assert.Equal(0, TestMachine.Run("msiexec.exe", "/i", "Tools.msi", "/quiet"));
            // uninstallname holds the msiexec arguments that remove the old product before the
            // install. The service must come back even though the removal succeeded and only the
            // install failed.
            WriteKit("1.1", "1.0", "", "<component><compname>E5000 Broken Monitor Tools</compname><actioninfo>false</actioninfo>"
                + "<msiname>Broken.msi</msiname><msicopypath>Packages/</msicopypath><uninstallname>/x {8A3E6F10-5C2B-4D6E-9F1A-E5000A0000F2}</uninstallname>"
                + "<disableservice>false</disableservice><stopservices>E5000Monitor</stopservices></component>");

            using (ObtaDorUI form = new ObtaDorUI())
            {
                form.GetComponents();

                Assert.Contains("Install Operation Failed!", Text(form, "richTextBox1"));
            }
            Assert.Equal("Running", StoredValue(ServicesKey + "E5000Monitor", "State"));
        }

        [Fact]
        public void AFirmwareKitKeepsTheRecordedVersionAndSendsTheUserToTheSystemManager()
        {
            Registry.SetValue(QuickRestoreKey, "QRVersion", "1.0");
            // A kitver ending in FW leaves QRVersion at 1.0 and sends the user to the system
            // manager.
            WriteKit("1.1FW", "1.0", "", "");
            using (ObtaDorUI form = new ObtaDorUI())
            {
                form.GetComponents();

                Assert.Equal("E5000 Update Completed Successfully.", Text(form, "actionLabel"));
                Assert.Contains("Please start the E5000 System Manager to complete the Firmware Upgrade Process!", Text(form, "richTextBox1"));
            }
            Assert.Equal("1.0", Registry.GetValue(QuickRestoreKey, "QRVersion", null));
        }

        [Fact]
        public void ARunningListedProcessIsReportedAndOneMarkedKillIsEnded()
        {
            // The copies run under the names listed in the kit, so they are found by process name.
            File.Copy("/bin/sleep", "e5kwait");
            File.Copy("/bin/sleep", "e5kkill");
            TestMachine.Run("chmod", "+x", "e5kwait", "e5kkill");
            Registry.SetValue(QuickRestoreKey, "QRVersion", "1.0");
            WriteKit("1.1", "1.0", "<Process Name=\"e5kwait\" /><Process Name=\"e5kkill\" Action=\"kill\" />", "");

            using (Process waiting = Process.Start(Path.GetFullPath("e5kwait"), "600"))
            using (Process killed = Process.Start(Path.GetFullPath("e5kkill"), "600"))
            using (ObtaDorUI form = new ObtaDorUI())
            {
                try
                {
                    // Only e5kwait counts as outstanding. e5kkill is ended rather than reported.
                    Assert.Equal(1, form.CheckOutstanding());

                    Assert.Contains("Process Name: e5kwait", Text(form, "richTextBox1"));
                    Assert.DoesNotContain("e5kkill", Text(form, "richTextBox1"));
                    Assert.True(killed.WaitForExit(5000));
                    Assert.False(waiting.HasExited);
                }
                finally
                {
                    // This runs even when an assertion fails, so no 600-second sleep is left
                    // running.
                    waiting.Kill();
                }
            }
        }

        [Fact]
        public void ClosingTheWindowIsRefusedWhileAnUpdateMayRun()
        {
            Registry.SetValue(QuickRestoreKey, "QRVersion", "1.0");
            WriteKit("1.1", "1.0", "", "");
            using (ObtaDorUI form = new ObtaDorUI())
            {
                // Close disposes a shown modeless form. So IsDisposed false with Visible true
                // means the close was cancelled.
                form.Show();
                form.Close();

                Assert.False(form.IsDisposed);
                Assert.True(form.Visible);
            }
        }
    }
}
