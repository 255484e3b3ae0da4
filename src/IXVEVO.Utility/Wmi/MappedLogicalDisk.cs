using System;
using System.Collections.Generic;
using System.Management;

namespace IXVEVO.Utility.Wmi
{
	/// <summary>
	/// A network drive mapped on this computer (WMI class Win32_MappedLogicalDisk).
	/// </summary>
	public class MappedLogicalDisk
	{
		private string m_Name;

		private MappedLogicalDisk(ManagementObject mo)
		{
			m_Name = (string) mo.Properties["Name"].Value;
		}

		/// <summary>
		/// The drive name, such as "Z:".
		/// </summary>
		public string Name
		{
			get { return m_Name; }
		}

		/// <summary>
		/// Reads the mapped drives from WMI.
		/// </summary>
		public static ICollection<MappedLogicalDisk> GetInstances()
		{
			List<MappedLogicalDisk> disks = new List<MappedLogicalDisk>();

			using (ManagementClass mClass = new ManagementClass("Win32_MappedLogicalDisk"))
			using (ManagementObjectCollection instances = mClass.GetInstances())
			{
				foreach (ManagementObject mo in instances)
				{
					disks.Add(new MappedLogicalDisk(mo));
					// The constructor copies the name into a string, so each WMI object can be
					// released as soon as its wrapper is built.
					mo.Dispose();
				}
			}

			return disks;
		}
	}
}
