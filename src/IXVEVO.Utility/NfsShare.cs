/*
 * Manages NFS shares by running the nfsshare.exe tool, taken from %windir%\msnfs when present and
 * otherwise from system32. GetInstances runs the tool without arguments and turns each 'name =
 * path' line of its output into an NfsShare. CreateShare builds an option string from the share's
 * NfsShareSecurity, name and path, and DeleteShare passes a name with /delete. Every command runs
 * through ProcessOutput with the same timeout, and a nonzero exit code from create or delete
 * raises an HPException.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.IO;

using IXVEVO.Utility;

namespace IXVEVO.Utility
{
    public class NfsShare : IPathname
    {
        #region = member data =
        /// <summary>
        /// Both paths are expanded once when the type loads; the msnfs path is checked first
        /// wherever the tool is run.
        /// </summary>
        private static readonly string NFSSHARE_PATH = Environment.ExpandEnvironmentVariables( @"%windir%\msnfs\nfsshare.exe" );
        private static readonly string NFSSHARE_SYSTEM32_PATH = Environment.ExpandEnvironmentVariables(@"%windir%\system32\nfsshare.exe");
        private static readonly string STR_NFS_ACCESS_READ_ONLY = "ro";
        private static readonly string STR_NFS_ACCESS_READ_WRITE = "rw";
        private static readonly string STR_NFS_ACCESS_NO_ACCESS = "na";
        private static readonly string STR_NFS_ALLOW_ANON_ACCESS = "anon=yes";
        private static readonly string STR_NFS_ALLOW_ROOT_ACCESS = "root";
        /// <summary>
        /// Every create command starts with this option flag, followed by the access and security
        /// words.
        /// </summary>
        private static readonly string STR_NFS_CREATE_SHARE_OPTIONS = "-o";
        private static readonly string STR_NFS_ANON_UID = "anonuid=";
        private static readonly string STR_NFS_ANON_GID = "anongid=";
        private const int NFSSHARE_TIMEOUT = 120000;

        private string m_name;
        private string m_path;
        private NfsShareSecurity m_security;
        #endregion

        /// <summary>
        /// Used only by GetInstances, which fills in the name and path from the tool's output.
        /// </summary>
        private NfsShare()
        {
            init();
        }

        public NfsShare(string name, string path, NfsShareSecurity nfsSecurity)
        {
            init();

            m_name = name;
            m_path = path;
            m_security = nfsSecurity;
        }

        /// <summary>
        /// Default security is no anonymous access and read-only host access, as set up by
        /// NfsShareSecurity.
        /// </summary>
        private void init()
        {
            m_security = new NfsShareSecurity(false, NfsAccess.ReadOnly);
        }

        public string Name
        {
            get
            {
                return m_name;
            }
        }

        public string Path
        {
            get
            {
                return m_path;
            }
        }

        /// <summary>
        /// True when either known location holds the executable. The other members assume one does
        /// and run the system32 path whenever the msnfs one is absent.
        /// </summary>
        public static bool IsNfsShareAvailable
        {
            get
            {
                if (File.Exists(NFSSHARE_PATH))
                {
                    return true;
                }
                if (File.Exists(NFSSHARE_SYSTEM32_PATH))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// The listing gives only names and paths, so each returned share keeps the default
        /// security from init rather than the share's own settings. Lines with no '=' or with
        /// nothing after it are logged and skipped.
        /// </summary>
        public static ICollection<NfsShare> GetInstances()
        {
            ProcessOutput outprocess;
            if (File.Exists(NFSSHARE_PATH))
            {
                outprocess = new ProcessOutput(NFSSHARE_PATH);
            }
            else
            {
                outprocess = new ProcessOutput(NFSSHARE_SYSTEM32_PATH);
            }
            outprocess.Run(NFSSHARE_TIMEOUT);
            StringReader nfsShareOutput = new StringReader(outprocess.StandardOut);

            List<NfsShare> nfsShares = new List<NfsShare>();


            string nfsShareLine = String.Empty;
            while (nfsShareOutput.Peek() >= 0)
            {
                nfsShareLine = nfsShareOutput.ReadLine();

                // Blank lines are skipped without logging; a line of spaces passes this test but
                // is dropped later for having no path.
                if (nfsShareLine != String.Empty)
                {
                    NfsShare currentNfsShare = new NfsShare();
                    try
                    {
                        // Splits at the first '=': 'docs = C:\Shares\docs' gives the name 'docs'
                        // and the path 'C:\Shares\docs' after trimming.
                        currentNfsShare.m_name = ReadNfsShareName(nfsShareLine);

                        String path = ReadNfsSharePath(nfsShareLine);
                        if (String.IsNullOrEmpty(path))
                        {
                            LogManager.Log(LoggingLevel.Tracing, new HPException("Invalid line from nfsshare.exe.  The path was empty."));
                            continue;
                        }
                        else
                        {
                            currentNfsShare.m_path = path;
                        }
                        nfsShares.Add(currentNfsShare);
                    }
                    catch (StringNotInArrayException) {}
                }
            }
            return (nfsShares);
        }

        /// <summary>
        /// Builds the arguments in this order: -o, the access word, the anonymous options, the root
        /// option, then "name"="path". For ReadWrite access, anonymous access with ids -2, root
        /// allowed, name data and path C:\data\, the result is -o rw anon=yes anonuid=-2 anongid=-2
        /// root "data"="C:\data".
        /// </summary>
        public void CreateShare()
        {
            StringBuilder sb = new StringBuilder(STR_NFS_CREATE_SHARE_OPTIONS);

            // An access value outside the three cases adds no access word.
            switch (m_security.HostAccess)
            {
                case NfsAccess.NoAccess:
                    sb.Append(String.Format(" {0}", STR_NFS_ACCESS_NO_ACCESS));
                    break;
                case NfsAccess.ReadOnly:
                    sb.Append(String.Format(" {0}", STR_NFS_ACCESS_READ_ONLY));
                    break;
                case NfsAccess.ReadWrite:
                    sb.Append(String.Format(" {0}", STR_NFS_ACCESS_READ_WRITE));
                    break;
            }

            if (m_security.AllowAnonAccess)
            {
                sb.Append(String.Format(" {0}", STR_NFS_ALLOW_ANON_ACCESS));
                sb.Append(String.Format(" {0}{1}", STR_NFS_ANON_UID, m_security.AnonUserId));
                sb.Append(String.Format(" {0}{1}", STR_NFS_ANON_GID, m_security.AnonGroupId));
            }

            if (m_security.AllowRootAccess)
            {
                sb.Append(String.Format(" {0}", STR_NFS_ALLOW_ROOT_ACCESS));
            }

            // The path loses its trailing separators and any quotes, so a drive root such as D:\
            // is passed as D:.
            sb.Append(string.Format(" \"{0}\"=\"{1}\"", EscapeArgument(m_name), EscapeArgument(m_path.TrimEnd(new char[] { System.IO.Path.DirectorySeparatorChar }))));

            ProcessOutput outprocess;
            if (File.Exists(NFSSHARE_PATH))
            {
                outprocess = new ProcessOutput(NFSSHARE_PATH, sb.ToString());
            }
            else
            {
                outprocess = new ProcessOutput(NFSSHARE_SYSTEM32_PATH, sb.ToString());
            }

            outprocess.Run(NFSSHARE_TIMEOUT);

            // The exit code is the only failure signal checked; the tool's output is not read.
            if (outprocess.ExitCode != 0)
            {
                throw new HPException(I18NString.Format("Failed to create NFS share on path '{0}'", Path));
            }

        }

        /// <summary>
        /// Arguments take the form "name" /delete, with the name passed through EscapeArgument.
        /// </summary>
        public static void DeleteShare(string name)
        {
            string deleteShareArguments = string.Format("\"{0}\" /delete", EscapeArgument(name));

            ProcessOutput outprocess;
            if (File.Exists(NFSSHARE_PATH))
            {
                outprocess = new ProcessOutput(NFSSHARE_PATH, deleteShareArguments);
            }
            else
            {
                outprocess = new ProcessOutput(NFSSHARE_SYSTEM32_PATH, deleteShareArguments);
            }

            outprocess.Run(NFSSHARE_TIMEOUT);

            if (outprocess.ExitCode != 0)
            {
                throw new HPException(I18NString.Format("Failed to delete NFS share '{0}'", name));
            }
        }

        /// <summary>
        /// Removes every double quote and any trailing backslashes, so my"share\ becomes myshare.
        /// Inside a quoted argument, a quote would end the argument early and a final backslash
        /// would escape the closing quote. Null passes through unchanged.
        /// </summary>
        private static string EscapeArgument(string value)
        {
            if (value == null)
            {
                return value;
            }
            return value.Replace("\"", string.Empty).TrimEnd('\\');
        }
  
        /// <summary>
        /// Both overloads return String.Empty at end of input instead of null, so an empty result
        /// can mean either a blank line or the end.
        /// </summary>
        private static string ReadLine(StreamReader stream)
        {
            string output = String.Empty;
            if (!stream.EndOfStream)
            {
                output = stream.ReadLine();
            }
            return (output);
        }
        private static string ReadLine(StringReader str)
        {
            string output = String.Empty;
            if (str.Peek() >= 0)
            {
                output = str.ReadLine();
            }
            return (output);
        }

        private static string ReadNfsShareName(string line)
        {
            int seperatorIndex = line.IndexOf('=');

            if (seperatorIndex < 0)
            {
                return String.Empty;
            }
            else
            {
                return line.Substring(0,seperatorIndex).Trim();
            }
        }

        /// <summary>
        /// A missing '=', or one in the last position, yields String.Empty, which GetInstances
        /// treats as an invalid line; any later '=' stays part of the path.
        /// </summary>
        private static string ReadNfsSharePath(string line)
        {
            int seperatorIndex = line.IndexOf('=');
            if (seperatorIndex < 0 || seperatorIndex == line.Length - 1)
            {
                return String.Empty;
            }
            else
            {
                return line.Substring(seperatorIndex+1).Trim();
            }
        }

        /// <summary>
        /// Throws StringNotInArrayException when str matches no element. The log shows only the
        /// first element as the expected value, and an empty array throws without logging.
        /// </summary>
        private static void AssertStringArrayContains(string str, string[] array)
        {
            if (!StringArrayContains(str, array))
            {
                if (array.Length > 0)
                {
                    LogLineMismatch(string.Format("\"{0}\"", array[0]), str);
                }

                throw new StringNotInArrayException();
            }
        }
        /// <summary>
        /// Compares case-insensitively under the current culture; an empty array gives false.
        /// </summary>
        private static bool StringArrayContains(string str, string[] array)
        {
            foreach (String element in array)
            {
                if (element.Equals(str, StringComparison.CurrentCultureIgnoreCase) == true)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Wraps the mismatch in an HPException so that it is logged with exception formatting at
        /// Tracing level.
        /// </summary>
        private static void LogLineMismatch(string expected, string actual)
        {
            LogManager.Log(LoggingLevel.Tracing, new HPException(String.Format("Invalid line from nfsshare.exe.  Expected {0}, got \"{1}\"", expected, actual)));
        }
    }
}
