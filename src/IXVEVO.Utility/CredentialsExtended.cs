using System;

namespace IXVEVO.Utility
{
	/// <summary>
	/// Stores username/password combinations together with the host and
	/// application they belong to.
	/// </summary>
	[Serializable]
	public class CredentialsExtended : Credentials
	{
		/// <summary>
		/// The numbers are set explicitly; renumbering changes the value of every member after the
		/// change.
		/// </summary>
		public enum ApplicationType
		{
			SqlServer = 0,

			Exchange = 1,

			Replication = 2
		}

		/// <summary>
		/// NotRequired is zero, so a default-initialized state reads as NotRequired rather than
		/// Unknown.
		/// </summary>
		public enum CredentialsState
		{
			NotRequired = 0,

			OK = 1,

			NotSet = 2,

			Failed = 3,

			Unknown = 4
		}

		private HostInfo m_HostWithWhichCredentialsAreAssociated;
		private ApplicationType m_ApplicationType;
		private CredentialsState m_CredentialsState;
		private string m_Detail;
		private I18NString m_DisplayName;

		/// <summary>
		/// Sets the username.
		/// </summary>
		public CredentialsExtended( string credentialsLookupKey, string username, string password, HostInfo hostWithWhichCredentialsAreAssociated, ApplicationType type, CredentialsState state, I18NString displayName)
			: base( credentialsLookupKey, username, password )
		{
			m_HostWithWhichCredentialsAreAssociated = hostWithWhichCredentialsAreAssociated;
			m_ApplicationType = type;
			m_CredentialsState = state;
			// Detail always starts null; only the setter fills it.
			m_Detail = null;
			m_DisplayName = displayName;
		}

		/// <summary>
		/// credentials must not be null; its key, username and password are read once here, at
		/// construction.
		/// </summary>
		public CredentialsExtended( Credentials credentials, HostInfo hostWithWhichCredentialsAreAssociated, ApplicationType type, CredentialsState state, I18NString displayName )
			: base( credentials.CredentialsLookupKey, credentials.Username, credentials.Password )
		{			
			m_HostWithWhichCredentialsAreAssociated = hostWithWhichCredentialsAreAssociated;
			m_ApplicationType = type;
			m_CredentialsState = state;
			m_Detail = null;
			m_DisplayName = displayName;
		}


		/// <summary>
		/// Gets or sets the host.
		/// </summary>
		/// <value>The host.</value>
		public HostInfo HostWithWhichCredentialsAreAssociated
		{
			get	{ return m_HostWithWhichCredentialsAreAssociated; }
			set	{ m_HostWithWhichCredentialsAreAssociated = value; }
		}


		/// <summary>
		/// Gets or sets the application.
		/// </summary>
		/// <value>The application.</value>
		public ApplicationType Type
		{
			get	{ return m_ApplicationType; }
			set { m_ApplicationType = value; }
		}

		/// <summary>
		/// Gets or sets the State.
		/// </summary>
		/// <value>The state.</value>
		public CredentialsState State
		{
			get	{ return m_CredentialsState; }
			set { m_CredentialsState = value; }
		}

		/// <summary>
		/// Gets or sets the detail.
		/// </summary>
		/// <value>The detail.</value>
		public string Detail
		{
			get	{ return m_Detail; }
			set { m_Detail = value; }
		}

		/// <summary>
		/// Gets or sets the display name.
		/// </summary>
		/// <value>The display name.</value>
		public I18NString DisplayName
		{
			get { return m_DisplayName; }
			set { m_DisplayName = value; }
		}
	}
}
