/*
 * Writes a hardware and operating-system summary to the log at Informational level. It queries the
 * WMI classes for the computer system, the BIOS and the processor in turn, and then reads
 * Environment.OSVersion. On the normal path, each query object and each returned instance is
 * disposed once its properties are logged. The two host-name methods only pass through to
 * DnsUtilities.
 */
using System;
using System.Management;

namespace IXVEVO.Utility
{
	/// <summary>
	/// Dump computer system information to the log file.
	/// </summary>
	public static class SystemDetails
	{
		public static void LogInfo()
		{
			ManagementClass mClassCS = new ManagementClass("Win32_ComputerSystem");
			ManagementObjectCollection mNameOCCS = mClassCS.GetInstances();
			foreach(ManagementObject mo in mNameOCCS)
			{
				// The format left-aligns the label in 22 characters so the values line up. For
				// example, "Computer.Name" (13 characters) is followed by nine spaces and then ":
				// " and the value. These three reads are unguarded, so a null property value makes
				// ToString throw out of LogInfo.
				LogManager.Log( LoggingLevel.Informational, string.Format( "{0,-22}: {1}", "Computer.Name", mo.Properties["Name"].Value.ToString()));

				LogManager.Log( LoggingLevel.Informational, string.Format( "{0,-22}: {1}", "Computer.Manufacturer", mo.Properties["Manufacturer"].Value.ToString()));

				LogManager.Log( LoggingLevel.Informational, string.Format( "{0,-22}: {1}", "Computer.Model", mo.Properties["Model"].Value.ToString()));
				mo.Dispose();
			}
			mNameOCCS.Dispose();
			mClassCS.Dispose();

			ManagementClass mClassBios = new ManagementClass("Win32_BIOS");
			ManagementObjectCollection moc = mClassBios.GetInstances();
			foreach(ManagementObject mo in moc)
			{
				// Value is passed without ToString, so a null serial number formats as an empty
				// string instead of throwing.
				LogManager.Log( LoggingLevel.Informational, string.Format( "{0,-22}: {1}", "BIOS.SerialNumber", mo.Properties["SerialNumber"].Value));
				mo.Dispose();
			}
			moc.Dispose();
			mClassBios.Dispose();

			ManagementClass mClassCPU = new ManagementClass("Win32_Processor");
			ManagementObjectCollection mNameOCCPU = mClassCPU.GetInstances();
			foreach(ManagementObject mo in mNameOCCPU)
			{
				// Each processor property is guarded on its own. A missing or null value drops
				// only its own line, and the other lines are still logged.
				try
				{
					LogManager.Log( LoggingLevel.Informational, string.Format( "{0,-22}: {1}", "uP.AddressWidth", mo.Properties["AddressWidth"].Value.ToString()));
				}
				catch {} // not important

				try
				{
					LogManager.Log( LoggingLevel.Informational, string.Format( "{0,-22}: {1}", "uP.Name", mo.Properties["Name"].Value.ToString()));
				}
				catch {} // not important

				try
				{
					LogManager.Log( LoggingLevel.Informational, string.Format( "{0,-22}: {1}", "uP.ProcessorId", mo.Properties["ProcessorId"].Value.ToString()));
				}
				catch {} // not important
				mo.Dispose();
			}
			mNameOCCPU.Dispose();
			mClassCPU.Dispose();

			LogManager.Log( LoggingLevel.Informational, string.Format( "{0,-22}: {1}", "OS.Version", Environment.OSVersion.ToString()));
		}

		public static string GetLocalHostName()
		{
			return DnsUtilities.LocalHostName();
		}

		public static string GetRemoteHostName(string hostname)
		{
			return DnsUtilities.ResolveFQDN(hostname);
		}
	}

}
