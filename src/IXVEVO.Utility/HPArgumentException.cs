/*
 * An HPException subtype for an argument whose value cannot be used. It offers plain-text and
 * I18NString constructors, each with or without an inner exception, plus a protected serialization
 * constructor, and every one passes straight through to the base.
 */
using System;
using System.Runtime.Serialization;

namespace IXVEVO.Utility
{
	/// <summary>
	/// Exception thrown when a function is called with an unexpected
	/// value type.
	/// </summary>
	[Serializable]
	public class HPArgumentException : HPException
	{
        public HPArgumentException(string unlocalizedText)
            : base(unlocalizedText)
        {
        }

        public HPArgumentException(string unlocalizedText, Exception innerException)
            : base(unlocalizedText, innerException)
        {
        }

        public HPArgumentException(I18NString message)
            : base(message)
        {
        }

        public HPArgumentException(I18NString message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected HPArgumentException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
