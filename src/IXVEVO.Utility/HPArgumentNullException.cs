using System;
using System.Runtime.Serialization;

namespace IXVEVO.Utility
{
	/// <summary>
	/// Exception thrown when a function is called with a null argument that
	/// should not be null.
	/// </summary>
	[Serializable]
	public class HPArgumentNullException : HPException
	{
        /// <summary>
        /// No parameterless constructor is declared, so callers must always pass a message.
        /// </summary>
        public HPArgumentNullException(string unlocalizedText)
            : base(unlocalizedText)
        {
        }

        public HPArgumentNullException(string unlocalizedText, Exception innerException)
            : base(unlocalizedText, innerException)
        {
        }

        public HPArgumentNullException(I18NString message)
            : base(message)
        {
        }

        public HPArgumentNullException(I18NString message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// The serialization runtime calls this constructor when restoring an instance; it stays
        /// protected so derived types can chain to it.
        /// </summary>
        protected HPArgumentNullException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
