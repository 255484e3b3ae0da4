using System;
using System.Runtime.Serialization;

namespace IXVEVO.Utility
{
	/// <summary>
	/// Thrown when a condition is detected that would be returned to the user. 
	/// </summary>
	[Serializable]
	public class HPUnsupportedException : HPException
	{
		/// <summary>
		/// Constructs an HPUnsupportedException.
		/// </summary>
		public HPUnsupportedException()
		{}


		/// <summary>
		/// Constructs an HPUnsupportedException with the specified message.
		/// </summary>
		/// <param name="unlocalizedText">The message to put in the exception message.</param>
		public HPUnsupportedException(string unlocalizedText)
			: base(unlocalizedText) {}


		/// <summary>
		/// Constructs an HPUnsupportedException with the specified message and inner exception.
		/// </summary>
		/// <param name="unlocalizedText">The message to put in the exception message.</param>
		/// <param name="innerException">The inner exception that caused this to be thrown</param>
		public HPUnsupportedException(string unlocalizedText, Exception innerException)
			: base(unlocalizedText, innerException) {}


		/// <summary>
		/// Constructs an HPUnsupportedException with the specified I18NString as the message.
		/// </summary>
		public HPUnsupportedException(I18NString message)
			: base(message) {}


		/// <summary>
		/// Constructs an HPUnsupportedException with the specified I18NString as the message and inner exception.
		/// </summary>
		public HPUnsupportedException(I18NString message, Exception innerException)
			: base(message, innerException) {}


		/// <summary>
		/// Required for serialization.
		/// </summary>
		/// <param name="info">Serialize info.</param>
		/// <param name="context">Serialize context.</param>
		protected HPUnsupportedException(SerializationInfo info, StreamingContext context)
			: base(info, context) {}
	}
}
