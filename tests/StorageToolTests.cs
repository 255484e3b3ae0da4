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
        }

        [Fact]
        public void AQuotaBlockThatIsRejectedIsSkippedAndTheNextIsRead()
        {
            // dirquota shows the usage of an empty folder in bytes, which the parser does not take
            string empty = TestMachine.NewFolder();
            string used = TestMachine.NewFolder();
            File.WriteAllBytes(Path.Combine(used, "data.bin"), new byte[5000]);
            foreach (string folder in new[] { empty, used })
            {
                DirQuota quota = new DirQuota(folder);
                quota.Limit = (Capacity)"10 MB";
                quota.ApplyQuota();
            }

            Assert.Null(Listed(empty));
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
            Assert.Contains("options = rw anon=yes anonuid=500 anongid=-2 root", details.StandardOut);

            NfsShare.DeleteShare("exports");
            Assert.DoesNotContain(NfsShare.GetInstances(), s => s.Name == "exports");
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
            sleeper.Run(500);
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10));
            int? exitCode = null;
            while (exitCode == null && watch.Elapsed < TimeSpan.FromSeconds(10))
            {
                try
                {
                    exitCode = sleeper.ExitCode;
                }
                catch (InvalidOperationException)
                {
                    Thread.Sleep(100); // killed, and not yet reaped
                }
            }
            Assert.NotEqual(0, exitCode);

            Assert.Throws<HPException>(() => new ProcessOutput("/no/such/program"));
        }
    }
}
