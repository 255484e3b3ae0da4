using System;
using System.Collections.Generic;
using System.Xml;

namespace IXVEVO.Utility
{
	/// <summary>
	/// Stores username/password combinations.
	/// </summary>
	[Serializable]
	public class Credentials
	{
		/// <summary>
		/// Equality and hashing use only the lookup key, compared case-insensitively; username and
		/// password take no part.
		/// </summary>
		private string m_CredentialsLookupKey;
		private string m_username;
		private string m_password;

		/// <summary>
		/// Sets the username.
		/// </summary>
		/// <param name="credentialsLookupKey">The name.</param>
		/// <param name="username">The username.</param>
		/// <param name="password">The password.</param>
		public Credentials(string credentialsLookupKey, string username, string password)
		{
			m_CredentialsLookupKey = credentialsLookupKey;
			m_username = username;
			m_password = password;
		}


		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string CredentialsLookupKey
		{
			get
			{
				return m_CredentialsLookupKey;
			}
			set
			{
				m_CredentialsLookupKey = value;
			}
		}


		/// <summary>
		/// Gets or sets the username.
		/// </summary>
		/// <value>The username.</value>
		public string Username
		{
			get
			{
				return m_username;
			}
			set
			{
				m_username = value;
			}
		}


		/// <summary>
		/// Gets or sets the password.
		/// </summary>
		/// <value>The password.</value>
		public string Password
		{
			get
			{
				return m_password;
			}
			set
			{
				m_password = value;
			}
		}


		/// <summary>
		/// Centralizes the logic to set the Credentials in one place to avoid
		/// duplication.
		/// </summary>
		/// <param name="credentials">The store credentials to retreive the values from.</param>
		public void SetCredentials(Credentials credentials)
		{
			// Copies all three values, the lookup key included, so this object then equals the
			// source.
			Username = credentials.Username;
			Password = credentials.Password;
			CredentialsLookupKey = credentials.CredentialsLookupKey;
		}


		/// <summary>
		/// Transforms these credentials to an XML representation.
		/// </summary>
		/// <param name="containerDoc">The document in which to create the nodes.</param>
		/// <returns>An XmlElement for these credentials.</returns>
		public virtual XmlElement ToXml(XmlDocument containerDoc)
		{
			// These attribute names must match the ones FromXml reads.
			XmlElement element = containerDoc.CreateElement("Credentials");
			element.SetAttribute("CredentialsLookupKey", CredentialsLookupKey);
			element.SetAttribute("Username", Username);
			element.SetAttribute("Password", Password);

			return element;
		}


		/// <summary>
		/// Retrieves the credentials from the specified element.
		/// </summary>
		/// <param name="entry">The element to look for the entries in.</param>
		/// <param name="credentialsLookupKey">The entry to appropriately retrieve.</param>
		/// <returns>The credentials that match the given name or an exception.</returns>
		public static Credentials FromXml(XmlElement entry, string credentialsLookupKey)
		{
			// GetElementsByTagName searches all descendants, not only direct children. The first
			// element whose key matches, ignoring case, wins, and a missing attribute reads as an
			// empty string.
			XmlNodeList credentialsElementList = entry.GetElementsByTagName("Credentials");
			foreach (XmlElement credentialsElement in credentialsElementList)
			{
				string thisLookupKey = credentialsElement.GetAttribute("CredentialsLookupKey");

				if (thisLookupKey.ToUpperInvariant() == credentialsLookupKey.ToUpperInvariant())
				{
					// The key is taken from the XML, so its casing may differ from the one asked
					// for.
					return new Credentials(
						thisLookupKey,
						credentialsElement.GetAttribute("Username"),
						credentialsElement.GetAttribute("Password"));
				}
			}

			throw new HPException(String.Format("No entry found in XML matching CredentialsLookupKey '{0}'.", credentialsLookupKey));
		}


		/// <summary>
		/// Retrieves all credentials from the specified element.
		/// </summary>
		static public IList<Credentials> FromXml(XmlElement entry)
		{
			// Elements with duplicate keys are all returned, in document order.
			IList<Credentials> credentialsEntries = new List<Credentials>();

			XmlNodeList credentialsElementList = entry.GetElementsByTagName("Credentials");
			foreach (XmlElement credentialsElement in credentialsElementList)
			{
				credentialsEntries.Add(
					new Credentials(
						credentialsElement.GetAttribute("CredentialsLookupKey"),
						credentialsElement.GetAttribute("Username"),
						credentialsElement.GetAttribute("Password")));
			}

			return credentialsEntries;
		}


		/// <summary>
		/// See the official .NET Framework Class Library documentation.
		/// </summary>
		public override bool Equals(object obj)
		{
			// Both keys must be non-null, since ToUpperInvariant is called on each.
			return obj is Credentials && CredentialsLookupKey.ToUpperInvariant().Equals(
				((Credentials) obj).CredentialsLookupKey.ToUpperInvariant());
		}


		/// <summary>
		/// See the official .NET Framework Class Library documentation.
		/// </summary>
		public override int GetHashCode()
		{
			// Must agree with Equals: keys that differ only in case give the same hash.
			return m_CredentialsLookupKey.ToUpperInvariant().GetHashCode();
		}
	}
}
