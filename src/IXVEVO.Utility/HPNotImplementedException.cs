/*
 * An HPException subtype for an operation that has no working code path. Its constructors mirror
 * the base class: no message, unlocalized text or an I18NString, each optionally with an inner
 * exception. A protected serialization constructor lets the [Serializable] type be rebuilt when it
 * is deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace IXVEVO.Utility
{
	/// <summary>
	/// Exception thrown when an operation is called that currently doesn't have
	/// a valid implementation code path.
	/// </summary>
	[Serializable]
	public class HPNotImplementedException : HPException
	{
        public HPNotImplementedException()
            : base()
        {
        }

        public HPNotImplementedException(string unlocalizedText)
            : base(unlocalizedText)
        {
        }

        public HPNotImplementedException(string unlocalizedText, Exception innerException)
            : base(unlocalizedText, innerException)
        {
        }

        public HPNotImplementedException(I18NString message)
            : base(message)
        {
        }

        public HPNotImplementedException(I18NString message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected HPNotImplementedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
