using System;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;

namespace IXVEVO.Utility
{
	/// <summary>
	/// Defines utilities for dealing with DNS information.
	/// </summary>
	public static class DnsUtilities
	{
		/// <summary>
		/// Null means not resolved yet; once set, the name is kept for the life of the process.
		/// </summary>
		private static string m_LocalHostName = null;

		/// <summary>
		/// Gets a fully qualified host name for the LocalMachine.
		/// </summary>
		public static string LocalHostName()
		{
			if (m_LocalHostName == null)
			{
				m_LocalHostName = ResolveFQDN(Environment.MachineName).ToUpper();
			}

			LogManager.Log(LoggingLevel.DetailedTracing, String.Format("Retreived the local host name '{0}'", m_LocalHostName));

			return m_LocalHostName;
		}

		/// <summary>
		/// Resolves a Fully-Qualified Domain Name (FQDN).
		/// If the hostname can not be resolved, the original name is returned.
		/// If the original name is already Fully-qualified, the original name is returned.
		/// </summary>
		/// <param name="hostNameOrIPV4Address">A hostname or an IPv4 address to resolve to an FQDN.</param>
		/// <returns>An FQDN or the original name if unable to resolve.</returns>
		public static string ResolveFQDN(string hostNameOrIPV4Address)
		{
			string fqdn = hostNameOrIPV4Address;

			LogManager.Log(LoggingLevel.DetailedTracing, String.Format("Attempting to resolve '{0}'", hostNameOrIPV4Address));

			if (hostNameOrIPV4Address.Equals("localhost", StringComparison.CurrentCultureIgnoreCase)
			    || hostNameOrIPV4Address.Equals("127.0.0.1"))
			{
				fqdn = LocalHostName();
			}
			else
			{
				try
				{
					fqdn = System.Net.Dns.GetHostEntry(hostNameOrIPV4Address).HostName;
					// A result without a dot counts as unresolved and the input is kept, e.g.
					// "srv01" returning "srv01".
					if (!fqdn.Contains("."))
					{
						LogManager.Log(LoggingLevel.Tracing, String.Format("Could not resolve '{0}' to a FQDN.  DNS and/or DHCP may not be configured correctly or '{0}' is not in the same DNS domain.", hostNameOrIPV4Address));
						fqdn = hostNameOrIPV4Address;
					}
				}
				catch
				{
					LogManager.Log(LoggingLevel.Tracing, String.Format("Could not resolve '{0}' to a FQDN.  DNS and/or DHCP may not be configured correctly or '{0}' is not in the same DNS domain.", hostNameOrIPV4Address));
				}
			}
			LogManager.Log(LoggingLevel.DetailedTracing, String.Format("Resolved '{0}' to '{1}'", hostNameOrIPV4Address, fqdn));

			// The result is always uppercased, e.g. "srv01.corp" becomes "SRV01.CORP".
			return fqdn.ToUpper();
		}

		/// <summary>
		/// Resolves a hostname or IPv4 address to a list of IPv4 address.
		/// </summary>
		/// <param name="hostNameOrIPV4Address">A hostname or an IPv4 address to resolve.</param>
		/// <returns>A list of IPv4 address sorted in the order that the system
		/// would prefer to communicate with them or an empty list if unable to
		/// resolve.</returns>
		public static List<string> ResolveToIPAddressList(string hostNameOrIPV4Address)
		{
			LogManager.Log(LoggingLevel.DetailedTracing, String.Format("Attempting to resolve '{0}' to an address list.", hostNameOrIPV4Address));

			if (hostNameOrIPV4Address.Equals("localhost", StringComparison.CurrentCultureIgnoreCase)
			    || hostNameOrIPV4Address.Equals("127.0.0.1", StringComparison.CurrentCulture))
			{
				hostNameOrIPV4Address = LocalHostName();
			}

			List<string> results = new List<string>();
			IPAddress[] addresses = null;

			try
			{
				// Addresses keep the order DNS returned and may include IPv6 entries.
				addresses = Dns.GetHostEntry(hostNameOrIPV4Address).AddressList;

				for (int i = 0; i < addresses.Length; i++)
				{
					results.Add(addresses[i].ToString());
				}
			}
			catch
			{}

			LogManager.Log(LoggingLevel.DetailedTracing, String.Format("Resolved '{0}' to '{1}' addresses.", hostNameOrIPV4Address, results.Count));

			return results;
		}

		/// <summary>
		/// Determines if two hostnames are truly aliases for the same computer.
		/// </summary>
		/// <param name="host1">The hostname or IPv4 address of the first host</param>
		/// <param name="host2">The hostname or IPv4 address of the second host</param>
		/// <returns>True if the hosts are the same host or false otherwise.</returns>
		public static bool TheseAreTheSameHost(string host1, string host2)
		{
			LogManager.Log(LoggingLevel.DetailedTracing, string.Format("Determining if '{0}' and '{1}' are the same host.", host1, host2));

			bool areTheSame = false;

			// Equal names match without any DNS lookup.
			if (host1.Equals(host2, StringComparison.CurrentCultureIgnoreCase))
			{
				areTheSame = true;
			}
			else
			{
				List<string> addresses1 = DnsUtilities.ResolveToIPAddressList(host1);
				List<string> addresses2 = DnsUtilities.ResolveToIPAddressList(host2);

				// Covers one argument being an address that the other name resolves to.
				if (addresses1.Contains(host2) ||
				    addresses2.Contains(host1))
				{
					areTheSame = true;
				}
				else
				{
					// Any shared address counts; if neither name resolves, the hosts are reported
					// as different.
					foreach (string addr1 in addresses1)
					{
						if (addresses2.Contains(addr1))
						{
							areTheSame = true;
							break;
						}
					}
				}
			}

			LogManager.Log(LoggingLevel.DetailedTracing, areTheSame ? "They are." : "They are not.");

			return areTheSame;
		}
	}
}
