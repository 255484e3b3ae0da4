using System;
using System.IO;
using Xunit;

namespace IXVEVO.Utility.Tests
{
    public class FileUtilTests
    {
        private static readonly string Sep = Path.DirectorySeparatorChar.ToString();

        [Fact]
        public void SizesOfFilesAndFolders()
        {
            string folder = TestMachine.NewFolder();
            File.WriteAllBytes(Path.Combine(folder, "a.log"), new byte[100]);
            File.WriteAllBytes(Path.Combine(folder, "b.txt"), new byte[20]);
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllBytes(Path.Combine(folder, "sub", "c.log"), new byte[3]);

            // A pattern search stays in the top folder: c.log in sub is not counted, only a.log's
            // 100 bytes.
            Assert.Equal(100, FileUtil.DirSize(folder, "*.log"));
            // Without a pattern subfolders count: 100 + 20 + 3 = 123.
            Assert.Equal(123, FileUtil.DirSize(new DirectoryInfo(folder)));
            Assert.Equal(20, FileUtil.FileSize(Path.Combine(folder, "b.txt")));
            // A missing file or folder has size 0 rather than throwing.
            Assert.Equal(0, FileUtil.FileSize(Path.Combine(folder, "missing")));
            Assert.Equal(0, FileUtil.DirSize(Path.Combine(folder, "missing"), "*"));
        }

        [Fact]
        public void PathsAreNormalizedComparedAndAssembled()
        {
            // Only letters and digits are kept.
            Assert.Equal("DataVolume01", FileUtil.ComputeDirectory("Data Volume #01!"));
            // The comparison ignores case and a trailing separator.
            Assert.True(FileUtil.PathsEqual(Sep + "data" + Sep + "Vol", Sep + "DATA" + Sep + "vol" + Sep));
            Assert.True(FileUtil.IsRootPath("C:" + Sep));
            Assert.False(FileUtil.IsRootPath("C:" + Sep + "data"));
            Assert.Equal(Sep + "data" + Sep + "vol" + Sep, FileUtil.AssemblePath(Sep + "data" + Sep, "vol", true));
            // A separator on both sides is not doubled; the last argument says whether to end with
            // one.
            Assert.Equal(Sep + "data" + Sep + "vol", FileUtil.AssemblePath(Sep + "data", Sep + "vol", false));
        }

        [Fact]
        public void AvailableBytesRejectsAPathWithoutADriveLetter()
        {
            Assert.Throws<HPArgumentException>(() => FileUtil.AvailableBytes("/data"));
        }
    }
}
