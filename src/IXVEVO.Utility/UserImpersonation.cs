/*
 * Runs code under another Windows account in two ways. An instance impersonates a user on the
 * current thread from construction until Dispose. The static CreateProcessAsUser launches a
 * program under a user's credentials instead. The constructor logs the user on interactively,
 * duplicates the token at impersonation level and starts impersonation through WindowsIdentity,
 * keeping only the resulting context; it closes both raw token handles before returning. The
 * static method uses token-based process creation when the caller is Local System and
 * CreateProcessWithLogonW otherwise. It can wait for the child and return its exit code, and it
 * closes every handle it opened in its finally block.
 */
using System;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

using System.IO;
using System.Security.AccessControl;

namespace IXVEVO.Utility
{
	/// <summary>
	/// This class allows impersonation of an existing Windows user that may not (Will not normally) be the
	/// user currently running the thread.
	/// <p>
	/// Example Use of UserImpersonation:
	/// <code>
	/// using(new UserImpersonation(@"domainname\user", "password"))
	/// {
	///		// do whatever you want as user.
	/// }
	/// </code>
	/// </p>
	/// </summary>

	[SuppressMessage("Microsoft.Design", "CA1060", Justification="Refactoring only.")]
	public class UserImpersonation: IDisposable
	{
		#region Enumerations

		/// <summary>
		/// This enum holds both the provider value 0 and the logon-type values. Both LogonUser
		/// calls in this class pass LOGON32_LOGON_INTERACTIVE with LOGON32_PROVIDER_DEFAULT.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1707", Justification="Matches MSFT API.")]
		[SuppressMessage("Microsoft.Design", "CA1008", Justification="Matches MSFT API.")]
		private enum LogonTypes : int
		{
			LOGON32_PROVIDER_DEFAULT = 0,
			LOGON32_LOGON_INTERACTIVE = 2,
			LOGON32_LOGON_NETWORK = 3,
			LOGON32_LOGON_BATCH = 4,
			LOGON32_LOGON_SERVICE = 5,
			LOGON32_LOGON_UNLOCK = 7,
			LOGON32_LOGON_NETWORK_CLEARTEXT = 8,
			LOGON32_LOGON_NEW_CREDENTIALS = 9,
		}

		[SuppressMessage("Microsoft.Naming", "CA1707", Justification="Matches MSFT API.")]
		[SuppressMessage("Microsoft.Design", "CA1008", Justification="Matches MSFT API.")]
		private enum SECURITY_IMPERSONATION_LEVEL : int
		{
			SecurityAnonymous = 0,
			SecurityIdentification = 1,
			SecurityImpersonation = 2,
			SecurityDelegation = 3,
		}

		/// <summary>
		/// Uses the same numbering as SECURITY_IMPERSONATION_LEVEL through implicit values 0 to 3.
		/// CreateProcessAsUser casts SecurityIdentification from this enum, which gives 1.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1707", Justification="Matches MSFT API.")]
		[SuppressMessage("Microsoft.Design", "CA1008", Justification="Matches MSFT API.")]
		private enum SecurityImpersonationLevel : int
		{
			SecurityAnonymous,
			SecurityIdentification,
			SecurityImpersonation,
			SecurityDelegation,
		}

		/// <summary>
		/// Composite rights OR the shared 0x00020000 bit with specific bits. For example,
		/// TOKEN_READ is 0x00020000 | 0x00000008 = 0x00020008.
		/// </summary>
		[Flags, SuppressMessage("Microsoft.Naming", "CA1712", Justification="Matches MSFT API.")]
		private enum TOKEN_ACCESS : uint
		{
			TOKEN_ASSIGN_PRIMARY    = 0x00000001,
			TOKEN_DUPLICATE         = 0x00000002,
			TOKEN_IMPERSONATE       = 0x00000004,
			TOKEN_QUERY             = 0x00000008,
			TOKEN_QUERY_SOURCE      = 0x00000010,
			TOKEN_ADJUST_PRIVILEGES = 0x00000020,
			TOKEN_ADJUST_GROUPS     = 0x00000040,
			TOKEN_ADJUST_DEFAULT    = 0x00000080,
			TOKEN_ADJUST_SESSIONID  = 0x00000100,
			TOKEN_READ              = 0x00020000 | TOKEN_QUERY,
			TOKEN_WRITE             = 0x00020000 | TOKEN_ADJUST_PRIVILEGES | TOKEN_ADJUST_GROUPS | TOKEN_ADJUST_DEFAULT,
			TOKEN_EXECUTE           = 0x00020000
		}

		/// <summary>
		/// TokenImpersonation takes the implicit value 2. TokenPrimary is what the static method
		/// requests from DuplicateTokenEx, because the Win32 CreateProcessAsUser needs a primary
		/// token.
		/// </summary>
		[SuppressMessage("Microsoft.Naming", "CA1707", Justification="Matches MSFT API.")]
		[SuppressMessage("Microsoft.Design", "CA1008", Justification="Matches MSFT API.")]
		private enum TOKEN_TYPE : int
		{
			TokenPrimary = 1,
			TokenImpersonation
		}

		#endregion Enumerations

		#region DLLImports

		/// <summary>
		/// SetLastError=true lets Marshal.GetLastWin32Error read the failure code after a false
		/// return. On success, phToken receives a handle that the caller must close.
		/// </summary>
		[DllImport("advapi32.dll", SetLastError=true)]
		private static extern bool LogonUser(string lpszUsername,
			string lpszDomain,
			string lpszPassword,
			int dwLogonType,
			int dwLogonProvider,
			ref IntPtr phToken);

		[DllImport("advapi32.dll", SetLastError=true)]
		private static extern bool DuplicateToken(IntPtr ExistingTokenHandle,
			int SECURITY_IMPERSONATION_LEVEL,
			ref IntPtr DuplicateTokenHandle);

		[DllImport("advapi32.dll", SetLastError=true)]
		private static extern bool DuplicateTokenEx(
			IntPtr hExistingToken,
			int dwDesiredAccess,
			ref SECURITY_ATTRIBUTES lpThreadAttributes,
			int ImpersonationLevel,
			int dwTokenType,
			ref IntPtr phNewToken);

		/// <summary>
		/// This extern shares its name with the public static method, but its parameter list
		/// differs. Calls that pass a token IntPtr therefore bind here, and strings are marshalled
		/// as ANSI.
		/// </summary>
		[DllImport("advapi32.dll", 
			 SetLastError=true, 
			 CharSet=CharSet.Ansi, 
			 CallingConvention=CallingConvention.StdCall)]
		private static extern bool CreateProcessAsUser(
			IntPtr hToken,
			string lpApplicationName,
			string lpCommandLine,
			ref SECURITY_ATTRIBUTES lpProcessAttributes,
			ref SECURITY_ATTRIBUTES lpThreadAttributes,
			bool bInheritHandle,
			int dwCreationFlags,
			IntPtr lpEnvrionment,
			string lpCurrentDirectory, 
			ref STARTUPINFO lpStartupInfo,
			ref PROCESS_INFORMATION lpProcessInformation);

		/// <summary>
		/// cb must hold the marshalled size of this struct before it is passed. The fields follow
		/// the native order because the layout is Sequential.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		private struct STARTUPINFO 
		{
			public Int32 cb; 
			[SuppressMessage("Microsoft.Design", "CA1051", Justification="Matches MSFT API.")]
			public String lpReserved;
			[SuppressMessage("Microsoft.Design", "CA1051", Justification="Matches MSFT API.")]
			public String lpDesktop;
			[SuppressMessage("Microsoft.Design", "CA1051", Justification="Matches MSFT API.")]
			public String lpTitle; 
			public Int32 dwX; 
			public Int32 dwY; 
			public Int32 dwXSize; 
			public Int32 dwYSize; 
			public Int32 dwXCountChars; 
			public Int32 dwYCountChars; 
			public Int32 dwFillAttribute; 
			public Int32 dwFlags; 
			public Int16 wShowWindow; 
			public Int16 cbReserved2; 
			public IntPtr lpReserved2; 
			public IntPtr hStdInput; 
			public IntPtr hStdOutput; 
			public IntPtr hStdError; 
		}

		/// <summary>
		/// Takes the user name, domain and password and performs the logon itself, so the
		/// non-Local-System path needs no token.
		/// </summary>
		[DllImport("advapi32.dll", CharSet=CharSet.Unicode, SetLastError=true)]
		private static extern bool CreateProcessWithLogonW(
			string lpUsername,
			string lpDomain,
			string lpPassword,
			int dwLogonFlags,
			string lpApplicationName,
			string lpCommandLine,
			int dwCreationFlags,
			IntPtr lpEnvironment,
			string lpCurrentDirectory, 
			ref STARTUPINFO lpStartupInfo,
			ref PROCESS_INFORMATION lpProcessInformation);

		/// <summary>
		/// LOGON_WITH_PROFILE and CREATE_DEFAULT_ERROR_MODE are the logon and creation flags that
		/// the static method passes to CreateProcessWithLogonW.
		/// </summary>
		private const int LOGON_WITH_PROFILE = 0x00000001;
		private const int CREATE_DEFAULT_ERROR_MODE = 0x04000000;
		private const int PROCESS_QUERY_INFORMATION = 0x00000400;

		[DllImport("kernel32.dll", SetLastError=true)]
		private static extern bool GetExitCodeProcess(IntPtr hProcess, out uint lpExitCode);

		[DllImport("kernel32.dll", SetLastError=true)]
		private static extern bool CloseHandle(IntPtr hObject);

		[DllImport("advapi32.dll", SetLastError=true, CharSet=CharSet.Ansi)]
		private static extern bool ImpersonateLoggedOnUser(IntPtr hToken);

		[DllImport("kernel32.dll")]
		private static extern int GetLastError();

		[DllImport("kernel32.dll", SetLastError=true)]
		private static extern IntPtr OpenProcess(
			int dwDesiredAccess,
			bool bInheritHandle,
			int dwProcessId);
		
		[DllImport("advapi32.dll")]
		private static extern bool OpenProcessToken(
			IntPtr ProcessHandle,
			TOKEN_ACCESS DesiredAccess,
			out IntPtr TokenHandle);

		/// <summary>
		/// Used with INFINITE (-1), so it blocks until the child process handle is signalled.
		/// </summary>
		[DllImport("kernel32", SetLastError=true, ExactSpelling=true)]
		private static extern Int32 WaitForSingleObject(IntPtr handle, Int32 milliseconds);

		/// <summary>
		/// Length must be set to the marshalled size. A zero lpSecurityDescriptor gives the default
		/// security, and bInheritHandle left false makes the handle non-inheritable.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)] 
		private struct SECURITY_ATTRIBUTES
		{ 
			public int Length; 
			public IntPtr lpSecurityDescriptor; 
			public bool bInheritHandle; 
		} 

		/// <summary>
		/// Filled by both process-creation calls. The caller owns hProcess and hThread and must
		/// close them.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)] 
		private struct PROCESS_INFORMATION 
		{ 
			public IntPtr hProcess; 
			public IntPtr hThread; 
			public int dwProcessID; 
			public int dwThreadID; 
		}

		private const int GENERIC_ALL_ACCESS = 268435456;
		private const int INFINITE = -1;

		#endregion DLLImports

		#region Object

		/// <summary>
		/// Set only when the constructor completes. If construction throws, no instance exists, so
		/// nothing is left to undo.
		/// </summary>
		private WindowsImpersonationContext m_Context;
		/// <summary>
		/// {0} receives the API name and {1} the code from Marshal.GetLastWin32Error. For example,
		/// a DuplicateToken failure reads "Command 'DuplicateToken' failed with error code
		/// '&lt;code&gt;'".
		/// </summary>
		private static readonly I18NString BasicErrorFormat = (I18NString)"Command '{0}' failed with error code '{1}'";

		#endregion Object

		#region Construction

		/// <overloads>UserImpersonation Constructor</overloads>
		/// <summary>
		/// UserImpersonation Constructor
		/// </summary>
		/// <param name="credentials">Credentials object containing valid Username and Password for the impersonated user.</param>
		public UserImpersonation(Credentials credentials):this(credentials.Username,credentials.Password)
		{
		}

		/// <summary>
		///  UserImpersonation Constructor
		/// </summary>
		/// <param name="username">Username of user to be impersonated.</param>
		/// <param name="password">Password of of user (Local or Domain), to be impersonated.</param>
		public UserImpersonation(string username, string password)
		{
			LogManager.Log(LoggingLevel.Tracing, "In the UserImpersonation method.");

			IntPtr newToken = IntPtr.Zero;
			IntPtr tokenHandle = IntPtr.Zero;

			string domain;
			string[] temp;
			
			if (username.IndexOf("\\") > 0)
			{
				temp = username.Split('\\');
				domain = temp[0];
				username = temp[1];
			}
			else
			{
				domain = String.Empty;
			}
			bool returnValue = true;


			try
			{
				// The interactive logon yields a token. DuplicateToken then makes a copy at
				// SecurityImpersonation level, and WindowsIdentity is built from that copy.
				returnValue = LogonUser(username, 
					domain, 
					password, 
					(int)LogonTypes.LOGON32_LOGON_INTERACTIVE, 
					(int)LogonTypes.LOGON32_PROVIDER_DEFAULT, 
					ref newToken);

				if(!returnValue)
				{
					// The code is read immediately after the failed call so that no other call can
					// replace the thread's last error first.
					int ret = Marshal.GetLastWin32Error();
					throw new CredentialsException(I18NString.Format(BasicErrorFormat, "LogonUser", ret));
				}

				returnValue = DuplicateToken(newToken, (int)SECURITY_IMPERSONATION_LEVEL.SecurityImpersonation, ref tokenHandle);

				if(!returnValue)
				{
					int ret = Marshal.GetLastWin32Error();
					// Closing newToken and zeroing it keeps the finally block from closing the
					// same handle a second time.
					CloseHandle(newToken);
					newToken = IntPtr.Zero;
					throw new CredentialsException(I18NString.Format(BasicErrorFormat, "DuplicateToken", ret));
				}

				// Impersonation stays in effect after newId is disposed and both handles are
				// closed in finally. It ends only when Dispose calls Undo on m_Context.
				WindowsIdentity newId = new WindowsIdentity(tokenHandle);
				m_Context = newId.Impersonate();
				newId.Dispose();

				LogManager.Log(LoggingLevel.Tracing, string.Format("Successfully impersonated: '{0}'", username));
			}
			catch(Exception ex)
			{
				LogManager.Log(LoggingLevel.Tracing, "UserImpersonation threw an exception", ex);
				// A bare throw rethrows with the original stack after the Tracing log entry.
				throw;
			}
			finally
			{
				// Runs on success and failure alike. A zero check skips any handle that was never
				// obtained or was already closed.
				if (newToken != IntPtr.Zero)
				{
					CloseHandle(newToken);
				}
				if (tokenHandle != IntPtr.Zero)
				{
					CloseHandle(tokenHandle);
				}
			}
		}

		/// <summary>
		/// Constructor for a user with an empty password.
		/// </summary>
		/// <param name="username">Username of user to be impersonated.</param>
		public UserImpersonation(string username) : this(username, string.Empty)
		{
		}
		#endregion Construction

		#region Methods
		/// <summary>
		/// CreateProcessAsUser will call an application as the given user.
		/// The process is the full path to the executable and commandLine holds its arguments.
		/// </summary>
		/// <param name="username">username of user to log call the process differently with.</param>
		/// <param name="domain">domain of said user.</param>
		/// <param name="password">password for said user.</param>
		/// <param name="process">Full path to executable</param>
		/// <param name="commandLine">Command-line arguments.</param>
		/// <param name="wait">true if process is to be waited for.</param>
		/// <returns>Exit code of the process if waited for, otherwise 0.</returns>

		[SuppressMessage("Microsoft.Security", "CA2102", Justification="Code reviewed.")]
		public static uint CreateProcessAsUser(string username, string domain, string password, string process, string commandLine, bool wait)
		{
			PROCESS_INFORMATION pi = new PROCESS_INFORMATION();
			uint ret = 0;

			IntPtr newToken = IntPtr.Zero;
			IntPtr dToken = IntPtr.Zero;

			try
			{
				STARTUPINFO si = new STARTUPINFO();
				// A blank desktop name is passed along with the size that the Win32 call checks.
				si.cb = Marshal.SizeOf(si);
				si.lpDesktop = string.Empty;

				WindowsIdentity wInfo;
				wInfo = WindowsIdentity.GetCurrent();

				// This code can only be run under Local System account since it sets up a inheritance token.
				// Only local system services can get such a token.

				if (wInfo != null && wInfo.User.IsWellKnown(WellKnownSidType.LocalSystemSid))
				{
					// On the Local System path, the user is logged on, the token is duplicated as
					// a primary token, and the process is created under it.
					bool success = LogonUser(username, 
					domain, 
					password, 
					(int)LogonTypes.LOGON32_LOGON_INTERACTIVE, 
					(int)LogonTypes.LOGON32_PROVIDER_DEFAULT, 
					ref newToken);

					if(!success)
					{
						int error = Marshal.GetLastWin32Error();
						throw new CredentialsException(I18NString.Format((I18NString)"Command '{0}' failed with error code '{1}'.  Make sure this user has 'log on locally' permissions.", "LogonUser", error));
					}

					SECURITY_ATTRIBUTES saAttr = new SECURITY_ATTRIBUTES();
					saAttr.Length = Marshal.SizeOf(saAttr);

					// The same saAttr is reused for the token here and later for both process and
					// thread attributes. Its Length is already set.
					success = DuplicateTokenEx(newToken, GENERIC_ALL_ACCESS, ref saAttr, 
						(int)SecurityImpersonationLevel.SecurityIdentification, 
						(int)TOKEN_TYPE.TokenPrimary, ref dToken);

					if(!success)
					{
						int error = Marshal.GetLastWin32Error();
						throw new CredentialsException(I18NString.Format(BasicErrorFormat,"DuplicateTokenEx", error));
					}


					// Because lpApplicationName carries the full path, the command line leads with
					// the quoted file name only. For example, process "C:\Tools\run.exe" with
					// commandLine "-x" gives "\"run.exe\" -x" and the working directory
					// "C:\Tools".
					string ownExecName = Path.GetFileName(process);					
					string appCmd = string.Format("\"{0}\" {1}", ownExecName, commandLine);

					success = CreateProcessAsUser(dToken, 
						process, 
						appCmd, 
						ref saAttr, 
						ref saAttr, 
						false, 
						0, 
						IntPtr.Zero, 
						Path.GetDirectoryName(process),
						ref si, 
						ref pi); 

					if(!success)
					{
						int error = Marshal.GetLastWin32Error();
						// A process-creation failure raises HPException instead of
						// CredentialsException. The finally block still closes both tokens.
						throw new HPException(I18NString.Format(BasicErrorFormat, "CreateProcessAsUser", error));
					}
				}
				else
				{
					// Just sanity: The command line should look like this: "[path]\[exename]" [arg1] [arg2] ...

					string cmdLine = null;
					// lpApplicationName is null on this path, so the full path must lead the
					// command line, quoted to survive spaces. For example, "C:\Program
					// Files\a.exe" with "-v" gives "\"C:\Program Files\a.exe\" -v", and empty
					// arguments give only the quoted path.
					if(!String.IsNullOrEmpty(commandLine))
					{
						cmdLine = string.Format("\"{0}\" {1}", process, commandLine);
					}
					else
					{
						cmdLine = "\"" + process + "\"";
					}

					bool success = CreateProcessWithLogonW(username, 
						domain, 
						password, 
						LOGON_WITH_PROFILE, 
						null, 
						cmdLine, 
						CREATE_DEFAULT_ERROR_MODE, 
						IntPtr.Zero, 
						Path.GetDirectoryName(process),
						ref si, 
						ref pi); 

					if( !success )
					{
						int error = Marshal.GetLastWin32Error();
						// Error 1326 is reported as a CredentialsException with the predefined
						// message. Any other code becomes an HPException that carries the code.
						if(error == 1326)
						{
							// have to do mapping because HP_Utility can't depend on anything else.
							//  performed just to get a more friendly exception.
							throw new CredentialsException(CredentialsException.badPasswordOrUserName);
						}
						throw new HPException(I18NString.Format(BasicErrorFormat, "CreateProcessWithLogonW", error));
					}
				}

				// Wait for the shelled application to finish and exit code
				if (wait)
				{
					// There is no timeout, so the caller blocks until the child exits. The exit
					// code is read only afterwards, and when wait is false, ret stays 0.
					WaitForSingleObject(pi.hProcess, INFINITE);
					if(!GetExitCodeProcess(pi.hProcess, out ret))
					{
						int error = Marshal.GetLastWin32Error();
						throw new HPException(I18NString.Format(BasicErrorFormat, "GetExitCodeProcess", error));
					}
				}
			}
			finally
			{
				// Reached on every path, including exceptions thrown above. Process, thread and
				// both token handles are closed only when they were actually obtained.
				if (pi.hProcess != IntPtr.Zero)
				{
					CloseHandle(pi.hProcess);
				}
				if (pi.hThread != IntPtr.Zero)
				{
					CloseHandle(pi.hThread);
				}
				if (dToken !=  IntPtr.Zero)
				{
					CloseHandle(dToken);
				}
				if (newToken != IntPtr.Zero)
				{
					CloseHandle(newToken);
				}
			}
			return ret;
		}

		/// <summary>
		/// Allows us to parse out domainname\username into pieces.  Note, expects domainname\username,
		/// does not work with user@host.
		/// </summary>
		/// <param name="fullUsername">in: domain\username</param>
		/// <param name="username">username will result rom the parse.</param>
		/// <param name="domain">domain will result from the parse.</param>
		public static void ExtractDomain(string fullUsername, out string username, out string domain)
		{
 
			if(fullUsername.Contains("\\"))
			{
				username = fullUsername.Substring(fullUsername.IndexOf("\\") + 1);
				domain = fullUsername.Substring(0,fullUsername.IndexOf("\\"));
			}
			else
			{
				username = fullUsername;
				domain = string.Empty;
			}

		}

		/// <summary>
		/// Undoes the security impersonation.
		/// </summary>
		public void Dispose()
		{
			// Reverts the thread to the identity it had before the constructor started
			// impersonating. An instance with no context does nothing.
			if (m_Context != null)
			{
				m_Context.Undo();
				LogManager.Log(LoggingLevel.Tracing, "Stopped impersonation");
			}
		}
		#endregion Methods
	}
}
