using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IXVEVO.Utility.Tests
{
    /// <summary>
    /// Points this test run at its own Windows-like machine before any test touches it: a Mono registry
    /// in a temporary folder (MONO_REGISTRY_PATH), the stand-ins of stubs/ on PATH, and a %windir% that
    /// holds dirquota.exe and nfsshare.exe under both spellings of their paths (see the README).
    /// </summary>
    public static class TestMachine
    {
        public static readonly string RepoRoot;
        public static readonly string Root;

        static TestMachine()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the output folder to the first ancestor holding stubs. If none does,
            // dir reaches the root, GetDirectoryName returns null and Path.Combine throws.
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
            {
                dir = Path.GetDirectoryName(dir);
            }
            RepoRoot = dir;
            string stubs = Path.Combine(RepoRoot, "stubs");
            Root = NewFolder();

            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
            // Prepended so the stubs are found before any real program of the same name.
            Environment.SetEnvironmentVariable("PATH", stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

            string windir = Path.Combine(Root, "windir");
            Directory.CreateDirectory(Path.Combine(windir, "system32"));
            foreach (string tool in new string[] { "dirquota.exe", "nfsshare.exe" })
            {
                Run("ln", "-s", Path.Combine(stubs, tool), Path.Combine(windir, "system32", tool));
                // On Unix the backslashes stay part of the file name, so this makes a second link
                // named "system32\tool" directly in windir, which is what a path built with
                // Windows separators resolves to.
                Run("ln", "-s", Path.Combine(stubs, tool), windir + "\\system32\\" + tool);
            }
            Environment.SetEnvironmentVariable("windir", windir);
        }

        /// <summary>
        /// A new empty folder under the system's temporary folder.
        /// </summary>
        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "ixvevo-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Runs a program to its end and returns its exit code.
        /// </summary>
        public static int Run(string program, params string[] args)
        {
            // Each argument is quoted so a path with spaces stays one argument.
            ProcessStartInfo info = new ProcessStartInfo(program, string.Join(" ", Array.ConvertAll(args, a => "\"" + a + "\"")));
            info.UseShellExecute = false;
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
