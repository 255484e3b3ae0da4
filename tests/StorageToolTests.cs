using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace IXVEVO.Utility.Tests
{
    /// <summary>
    /// DirQuota and NfsShare run dirquota.exe and nfsshare.exe from stubs/, reached through %windir%.
    /// </summary>
    public class StorageToolTests
    {
        // set up before DirQuota and NfsShare first read %windir%
        private readonly string m_Windir = Path.Combine(TestMachine.Root, "windir");

        private static DirQuota Listed(string path)
        {
            return DirQuota.Quotas.SingleOrDefault(q => q.Path == path);
        }

        [Fact]
        public void AQuotaIsAddedModifiedAndReadBack()
        {
            Assert.True(DirQuota.IsDirQuotaAvailable);
            string folder = TestMachine.NewFolder();
            File.WriteAllBytes(Path.Combine(folder, "data.bin"), new byte[10000]);

            DirQuota quota = new DirQuota(folder);
            quota.Limit = (Capacity)"100 MB";
            quota.Type = QuotaType.Hard;
            quota.ApplyQuota();
            // The thresholds are added with the tool itself. Only 85 comes back as a warning
            // threshold, never 100.
            Assert.Equal(0, TestMachine.Run(Path.Combine(m_Windir, "system32", "dirquota.exe"), "Quota", "Modify", "/Path:" + folder, "/Add-Threshold:85", "/Add-Threshold:100"));

            DirQuota listed = Listed(folder);
            Assert.Equal((Capacity)"100 MB", listed.Limit);
            Assert.Equal(QuotaType.Hard, listed.Type);
            Assert.Equal(QuotaStatus.Enabled, listed.Status);
            Assert.Equal(new short[] { 85 }, listed.WarningThresholds);
            Assert.True(listed.Used > Capacity.FromKilobytes(9) && listed.Used < Capacity.FromKilobytes(64));

            quota.Limit = Capacity.FromKilobytes(1536);
            quota.Type = QuotaType.Soft;
            quota.ApplyQuota();

            listed = Listed(folder);
            Assert.Equal((Capacity)"1.5 MB", listed.Limit);
            Assert.Equal(QuotaType.Soft, listed.Type);
            Assert.Equal(new short[] { 85 }, listed.WarningThresholds);

            // a path that ends in a backslash, as a drive root does
            string root = TestMachine.NewFolder() + "\\";
            Directory.CreateDirectory(root);
            DirQuota rootQuota = new DirQuota(root);
            rootQuota.Limit = (Capacity)"1 GB";
            rootQuota.ApplyQuota();
            Assert.Equal((Capacity)"1 GB", Listed(root).Limit);

            // a capacity shown in bytes reads back
            Assert.Equal(new Capacity(512), (Capacity)new Capacity(512).ToI18NString(Capacity.StorageUnits.Bytes, 0, true).ToString());
        }

        [Fact]
        public void AQuotaOnAnEmptyFolderIsListedAndModifiedAndARejectedBlockIsSkipped()
        {
            // dirquota shows the usage of an empty folder, and a limit under 1 KB, in bytes
            string zero = TestMachine.NewFolder();
            string empty = TestMachine.NewFolder();
            string used = TestMachine.NewFolder();
            File.WriteAllBytes(Path.Combine(used, "data.bin"), new byte[5000]);
            foreach (string folder in new[] { zero, empty, used })
            {
                DirQuota quota = new DirQuota(folder);
                quota.Limit = (folder == zero) ? new Capacity(0) : (Capacity)"10 MB";
                quota.ApplyQuota();
            }

            // The empty folder's usage, shown in bytes, parses to zero.
            Assert.Equal(new Capacity(0), Listed(empty).Used);
            DirQuota again = new DirQuota(empty);
            again.Limit = (Capacity)"20 MB";
            again.ApplyQuota();
            Assert.Equal((Capacity)"20 MB", Listed(empty).Limit);

            Assert.Null(Listed(zero));
            Assert.Equal((Capacity)"10 MB", Listed(used).Limit);
        }

        [Fact]
        public void AFailedToolRaisesHPException()
        {
            DirQuota missing = new DirQuota(Path.Combine(TestMachine.Root, "no-such-folder"));
            missing.Limit = (Capacity)"1 GB";
            Assert.Throws<HPException>(() => missing.ApplyQuota());

            Assert.Throws<HPException>(() => NfsShare.DeleteShare("no-such-share"));
            Assert.Throws<HPException>(() => new NfsShare("lost", Path.Combine(TestMachine.Root, "no-such-folder"), new NfsShareSecurity()).CreateShare());
        }

        [Fact]
        public void AShareIsCreatedWithAnonymousAndRootAccessListedAndDeleted()
        {
            Assert.True(NfsShare.IsNfsShareAvailable);
            string folder = TestMachine.NewFolder();
            NfsShareSecurity security = new NfsShareSecurity(true, NfsAccess.ReadWrite);
            security.AllowRootAccess = true;
            security.AnonUserId = 500;

            new NfsShare("exports", folder + Path.DirectorySeparatorChar, security).CreateShare();

            NfsShare listed = NfsShare.GetInstances().Single(s => s.Name == "exports");
            Assert.Equal(folder, listed.Path);
            ProcessOutput details = new ProcessOutput(Path.Combine(m_Windir, "system32", "nfsshare.exe"), "exports");
            details.Run(10000);
            // anongid is not set here, so -2 is what the share shows for it.
            Assert.Contains("options = rw anon=yes anonuid=500 anongid=-2 root", details.StandardOut);

            NfsShare.DeleteShare("exports");
            Assert.DoesNotContain(NfsShare.GetInstances(), s => s.Name == "exports");
        }

        private static int? ExitCodeWithin(ProcessOutput process, TimeSpan timeout)
        {
            // ExitCode throws InvalidOperationException while the process runs. This polls every
            // 100 ms and returns null if the process has not ended by timeout.
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.Elapsed < timeout)
            {
                try
                {
                    return process.ExitCode;
                }
                catch (InvalidOperationException)
                {
                    Thread.Sleep(100); // still running
                }
            }
            return null;
        }

        [Fact]
        public void ProcessOutputCapturesOutputAndEndsAProcessPastItsTimeout()
        {
            ProcessOutput echo = new ProcessOutput("/bin/sh", "-c \"echo out; echo err >&2; exit 3\"");
            echo.Run(10000);
            Assert.Equal("out", echo.StandardOut.Trim());
            Assert.Equal("err", echo.StandardError.Trim());
            Assert.Equal(3, echo.ExitCode);

            Stopwatch watch = Stopwatch.StartNew();
            ProcessOutput sleeper = new ProcessOutput("/bin/sleep", "30");
            // This must return well before the 30-second sleep would end.
            sleeper.Run(500);
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10));
            Assert.NotEqual(0, ExitCodeWithin(sleeper, TimeSpan.FromSeconds(10))); // killed, and reaped a little later

            // started without a wait, a process that writes more than a pipe holds ends, and its output is kept
            ProcessOutput counter = new ProcessOutput("/usr/bin/seq", "1 40000");
            counter.Run();
            Assert.Equal(0, ExitCodeWithin(counter, TimeSpan.FromSeconds(10)));
            watch.Restart();
            // Output can still be arriving after exit. The newline on both sides ensures the whole
            // last line has been read.
            while (!counter.StandardOut.Contains(Environment.NewLine + "40000" + Environment.NewLine) && watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                Thread.Sleep(100);
            }
            Assert.Equal(Enumerable.Range(1, 40000).Select(i => i.ToString()), counter.StandardOut.Trim().Split(new[] { Environment.NewLine }, StringSplitOptions.None));

            // A missing program fails in the constructor. A file that exists but cannot run fails
            // only in Run.
            Assert.Throws<HPException>(() => new ProcessOutput("/no/such/program"));
            // a file that is there but cannot be run is named in the error
            string notAProgram = Path.Combine(TestMachine.NewFolder(), "notes.txt");
            File.WriteAllText(notAProgram, "not a program");
            HPException notRun = Assert.Throws<HPException>(() => new ProcessOutput(notAProgram).Run(1000));
            Assert.Contains("'" + notAProgram + "'", notRun.Message);
        }
    }
}
