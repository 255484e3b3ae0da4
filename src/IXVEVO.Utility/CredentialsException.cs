using System;
using System.Runtime.Serialization;

namespace IXVEVO.Utility
{
	/// <summary>
	/// HPException class that addresses Credentials classes
	/// </summary>
	[Serializable]
	public class CredentialsException : HPException
	{
		/// <summary>
		/// Not set by any constructor, so this stays null until the setter is used or a serialized
		/// copy is read back.
		/// </summary>
		private string m_CredentialsLookupKey;
		private I18NString m_DisplayName;

		/// <summary>
		/// The error code returned in the HPException when authentication
		/// fails due to a bad username/password combination.
		/// </summary>
		public static readonly I18NString badPasswordOrUserName =
			(I18NString) "An invalid username/password was specified.";

		/// <summary>
		/// The error code returned in the HPException when a username/password
		/// is required.
		/// </summary>
		public static readonly I18NString usernameOrPasswordRequired =
			(I18NString) "A username/password is required.";

		/// <summary>
		/// The error code returned in the HPException when authentication
		/// fails due to insufficient rights.
		/// </summary>
		public static readonly I18NString insufficientRights =
			(I18NString) "The specified user has insufficient access rights.";

		/// <summary>
		/// The error code returned in the HPException when authentication
		/// fails due to a bad username/password or insufficient rights.
		/// </summary>
		public static readonly I18NString badPasswordOrUserNameOrInsufficientRights =
			(I18NString) "An invalid username/password was specified and/or the specified user has insufficient access rights.";


		/// <overloads>Initializes a new instance of the <see cref="CredentialsException"/>
		/// class.</overloads>
		/// <summary>
		/// See the official .NET Framework Class Library documentation.
		/// </summary>
		public CredentialsException(string message) : base(message) {}


		/// <summary>
		/// See the official .NET Framework Class Library documentation.
		/// </summary>
		public CredentialsException(string message, Exception innerException) : base(message, innerException) {}


		/// <summary>
		/// Initializes a new instance of the <see cref="CredentialsException"/>
		/// class.
		/// </summary>
		/// <param name="message">The message.</param>
		public CredentialsException(I18NString message) : base(message) {}


		/// <summary>
		/// Initializes a new instance of the <see cref="CredentialsException"/>
		/// class.
		/// </summary>
		/// <param name="message">The message.</param>
		/// <param name="innerException">The inner exception.</param>
		public CredentialsException(I18NString message, Exception innerException) : base(message, innerException) {}

		#region Serialization Related Items


		/// <summary>
		/// Initializes a new instance of the <see cref="CredentialsException"/>
		/// class.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <param name="context">The context.</param>
		protected CredentialsException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// The key names read here must match the ones written in GetObjectData, or
			// deserializing throws or loses the value.
			m_CredentialsLookupKey = (string) info.GetValue("m_CredentialsLookupKey", typeof(string));
			// A null display name round-trips as null, since GetObjectData writes whatever the
			// field holds.
			m_DisplayName = (I18NString) info.GetValue("m_DisplayName", typeof(I18NString));
		}


		/// <summary>
		/// See the official .NET Framework Class Library documentation.
		/// </summary>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The base class writes its own state first, so the message and inner exception
			// survive alongside these two fields.
			base.GetObjectData(info, context);
			// Adding a field to this class means adding it here and in the serialization
			// constructor under the same name.
			info.AddValue("m_CredentialsLookupKey", m_CredentialsLookupKey, typeof(string));
			info.AddValue("m_DisplayName", m_DisplayName, typeof(I18NString));
		}
		#endregion


		#region Accessors/Mutators


		/// <summary>
		/// Gets or sets the credentials lookup key.
		/// </summary>
		/// <value>The credentials lookup key.</value>
		public string CredentialsLookupKey
		{
			// Lets a handler see which stored credentials failed, since no constructor takes this
			// key.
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
		/// Gets or sets the display name.
		/// </summary>
		/// <value>The display name.</value>
		public I18NString DisplayName
		{
			get
			{
				return m_DisplayName;
			}
			set
			{
				m_DisplayName = value;
			}
		}
		#endregion
	}
}
