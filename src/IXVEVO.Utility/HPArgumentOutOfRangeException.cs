using System;
using System.Runtime.Serialization;

namespace IXVEVO.Utility
{
	/// <summary>
	/// Exception thrown when a function is called with an unexpected value
	/// that is outside of the range the function can safely perform under.
	/// </summary>
	[Serializable]
	public class HPArgumentOutOfRangeException : HPException
	{
        /// <summary>
        /// Unlike the argument and null-argument exceptions, this one can be thrown without any
        /// message.
        /// </summary>
        public HPArgumentOutOfRangeException()
            : base()
        {
        }

        public HPArgumentOutOfRangeException(string unlocalizedText)
            : base(unlocalizedText)
        {
        }

        public HPArgumentOutOfRangeException(string unlocalizedText, Exception innerException)
            : base(unlocalizedText, innerException)
        {
        }

        public HPArgumentOutOfRangeException(I18NString message)
            : base(message)
        {
        }

        public HPArgumentOutOfRangeException(I18NString message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Deserialization rebuilds the exception through this constructor; without it, serialized
        /// instances of this type cannot be restored.
        /// </summary>
        protected HPArgumentOutOfRangeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
