using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Management;
using IXVEVO.Utility.Wmi;
using System.ServiceProcess;
using System.Windows.Forms;

namespace IXVEVO.Utility
{
	public class FileUtil
	{
        /// <summary>
        /// This overload does not recurse into subdirectories. Any failure yields 0 or a partial
        /// sum with no signal to the caller.
        /// </summary>
        public static long DirSize(string dir, string filter)
        {
            long retVal = 0;

            try
            {
                DirectoryInfo di = new DirectoryInfo(dir);
                FileInfo[] fileinfo = di.GetFiles(filter);
                foreach (FileInfo fi in fileinfo)
                {
                    try { retVal = retVal + fi.Length; }
                    catch { }
                }
            }
            catch { }

            return retVal;
        }

        /// <summary>
        /// A 0 result cannot be told apart from a missing or unreadable file.
        /// </summary>
        public static long FileSize(string file)
        {
            try
            {
                FileInfo fi = new FileInfo(file);
                return fi.Length;
            }
            catch { }

            return 0;
        }

        /// <summary>
        /// Returns the sum of the file sizes of all files within the specified directory and its subdirs.
        /// </summary>
        /// <param name="dirInfo">Contains information about the directory.</param>
        /// <returns></returns>
        public static long DirSize(DirectoryInfo dirInfo)
		{
			long dirSize = 0;
            try
            {
                // If listing files or subdirectories fails, the sum gathered so far is logged and
                // returned, so the result can be partial.
                foreach (FileInfo file in dirInfo.GetFiles())
                {
                    try
                    {
                        dirSize += file.Length;
                    }
                    catch
                    {
                    }
                }
                foreach (DirectoryInfo subDir in dirInfo.GetDirectories())
                {
                    // Each subdirectory handles its own failures, so one unreadable branch does
                    // not discard sizes already counted.
                    dirSize += DirSize(subDir);
                }
            }
            catch (Exception e)
            {
                LogManager.Log(LoggingLevel.Tracing, String.Format("Failed getting size information for the directory '{0}': {1}", dirInfo.FullName, e));
                return dirSize;
            }

			return dirSize;
		}

        public static long AvailableBytes(string path)
        {
            string driveLetter = "";

            // Only the drive letter is used. A null path, or one shorter than two characters,
            // throws from Substring before the format check, and UNC paths are rejected.
            if (path.Substring(1, 1) == ":")
            {
                driveLetter = path.Substring(0, 1);
            }
            else
            {
                throw new HPArgumentException(string.Format("Path ({0}) not formatted correctly", path));
            }

            if (!Directory.Exists(driveLetter + ":\\"))
                throw new HPException("No drive info");

            using (System.Management.ManagementObject driveInfo = new System.Management.ManagementObject("Win32_LogicalDisk.DeviceID=\"" + driveLetter + ":\""))
            {
                // FreeSpace comes back as a boxed ulong, so it must be unboxed as ulong before
                // narrowing to long.
                return (long)((ulong)driveInfo.Properties["FreeSpace"].Value);
            }
        }

        public static string ComputeDirectory(string DirToCompute)
        {
            // Parses all non-alphanumeric characters out of a directory name.

            string pattern = "[^0-9a-zA-Z]+"; //Searching for anything that is not between 0-9 or a-z or A-Z

            // For example, "My Dir-1" becomes "MyDir1". Input with no letters or digits gives an
            // empty string.
            return Regex.Replace(DirToCompute, pattern, "");
        }

        public static string GetNextAvailableDriveLetter()
		{
            // A and B are never offered; the search starts at C and returns the first free letter
            // in alphabetical order.
            char[] letters = new char[]{ 'C', 'D', 'E', 'F', 'G', 'H', 'I', 'J', 'K', 'L', 'M', 'N', 'O', 'P', 'Q', 'R', 'S', 'T', 'U', 'V', 'W', 'X', 'Y', 'Z' };
            
            IList unavailableLetters = new ArrayList(Directory.GetLogicalDrives());
            foreach (MappedLogicalDisk mappedDrive in MappedLogicalDisk.GetInstances())
            {
                string name = mappedDrive.Name;
                // Only names with a colon in the second position are recorded, because the loop
                // below compares just the first character of each entry.
                if (name.Length > 1 && name[1] == ':')
                {
                    unavailableLetters.Add(name);
                }
            }

            foreach (char letter in letters)
            {
                bool found = false;
                foreach (string unavailable in unavailableLetters)
                {
                    // Entries look like "C:\" or "z:", so upper-casing the first character matches
                    // both forms.
                    if (letter == unavailable.ToUpper()[0])
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    return String.Format("{0}:\\", letter);
                }
            }
            // An empty string means every letter from C to Z is taken, so callers must check for
            // it before use.
            return String.Empty;
		}

        /// <summary>
		/// Create a directory to be used as a mount point for a SAN 
		/// Volume.  The directory is created in a place that is 
		/// nicely shareable.  The calling application needs to also create
		/// any needed shares.
		/// </summary>
		/// <param name="dirName">The final pathname component of the directory to create.</param>
		/// <returns></returns>
		public static string CreateDirectoryForVolumeMount(string dirName)
		{
			// The base folder sits at the root of the system drive, for example "C:\Data Volumes".
			string currentSystemDrive = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
            string currentDataVolumesFolder = currentSystemDrive + "Data Volumes";

			if (!Directory.Exists(currentDataVolumesFolder)) 
				Directory.CreateDirectory(currentDataVolumesFolder);

			int dupVal = 2;
			string sPathToCreate = String.Format("{0}{1}{2}", currentDataVolumesFolder, Path.DirectorySeparatorChar, dirName);

            // Name collisions get a numeric suffix starting at 2, giving "Foo", then "Foo 2", "Foo
            // 3" and so on.
            while (Directory.Exists(sPathToCreate))
            {
                sPathToCreate = String.Format("{0}{1}{2} {3}", currentDataVolumesFolder, Path.DirectorySeparatorChar, dirName, dupVal++.ToString());
            }
	
			// The returned path always ends with a separator.
			currentDataVolumesFolder = String.Format("{0}{1}", sPathToCreate, Path.DirectorySeparatorChar);

			try
			{
				Directory.CreateDirectory(currentDataVolumesFolder);
			}
			catch (Exception e)
			{
				throw new HPException((I18NString)"Failure during directory creation for volume mount point.", e);
			}

			return currentDataVolumesFolder;
		}

        /// <summary>
        /// Normalizes two paths then compares them for equality.  Normalization ensures that differences
        /// in trailing slashes do not cause false results.  For example:
        ///     PathsEqual(@"C:\IXVEVO\Applied_Storage_Solution", @"C:\IXVEVO\Applied_Storage_Solution\");
        /// 
        /// In this example, since the paths are identical except for a trailing backslash, this
        /// function will return true because of the normalization.
        /// </summary>
        /// <param name="path1">The first path to compare.</param>
        /// <param name="path2">The second path to compare.</param>
        /// <returns>true if the paths are equivalent, false otherwise.</returns>
        public static bool PathsEqual(string path1, string path2)
        {
            // The comparison ignores case but does not resolve "." or ".." segments.
            return NormalizePath(path1).Equals(NormalizePath(path2), StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// This function does not use System.IO.Path.GetPathRoot() because that function returns the current drive
        /// when it is passed a root directory path with no drive letter.
        /// 
        /// Example: Path.GetPathRoot(@"\Temp\Folder"); ---> @"Z:\"
        /// 
        /// This class defines a different meaning for a root path, which is:
        ///     *) A drive letter followed by a colon, without a slash.  Example: @"C:"
        /// </summary>
        public static bool IsRootPath(string path)
        {
            string normalized = NormalizePath(path);
            // "C:\" normalizes to "C:" and counts as a root, while "\" normalizes to "" and does
            // not.
            return normalized.Length == 2 && normalized.EndsWith(@":");
        }

        /// <summary>
        /// Normalizes the path by removing any trailing slashes.
        /// </summary>
        /// <param name="path">The path to normalize.</param>
        /// <returns>The normalized path.</returns>
        public static string NormalizePath(string path)
        {
            // Only the platform separator is trimmed, not the alternate one, and every trailing
            // copy is removed, so "C:\\" becomes "C:".
            return path.TrimEnd(new char[] { Path.DirectorySeparatorChar });
        }

        /// <summary>
        /// Assemble two paths together to form a valid directory path.  The first path is not checked for a leading slash and
        /// the final path is guaranteed to not have a leading slash.
        /// </summary>
        /// <param name="startPath">The beginning segment of the directory path.</param>
        /// <param name="endPath">The end segment of the directory path.</param>
        /// <param name="endWithSeparator">Whether or not the resulting path should end with a slash.</param>
        /// <returns>A valid directory path.</returns>
        public static string AssemblePath(string startPath, string endPath, bool endWithSeparator)
        {
            string separator = Path.DirectorySeparatorChar + "";
            string endingSeparator = String.Empty;

            if (endWithSeparator && !endPath.EndsWith(separator))
            {
                endingSeparator = separator;
            }

            string normalizedStart = NormalizePath(startPath);
            // For example, ("C:\A\", "B", true) gives "C:\A\B\". A leading separator on endPath is
            // kept, and no second one is added.
            if (endPath.StartsWith(separator))
            {
                return normalizedStart + endPath + endingSeparator;
            }
            else
            {
                return normalizedStart + separator + endPath + endingSeparator;
            }
        }
    }
}
