/*
 * Stops the Windows service named vds, the Virtual Disk Service, from either a static or an
 * instance method. Each call builds a fresh WindowsServiceManager and calls Stop on it.
 */
#region Using Directives

using System.Management;
using System.Security.Principal;
using System.Resources;
using Microsoft.Win32;

#endregion

namespace IXVEVO.Utility
{
    public class StopVds
    {
        public static void Static_Stop()
        {
            WindowsServiceManager wsm = new WindowsServiceManager("Virtual Disk Service", "vds");
            wsm.Stop();
        }
	
	    public void Stop()
        {
            WindowsServiceManager wsm = new WindowsServiceManager("Virtual Disk Service", "vds");
            wsm.Stop();
        }
    }
}
