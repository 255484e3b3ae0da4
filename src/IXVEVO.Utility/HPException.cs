using System;
using System.Runtime.Serialization;
using System.Xml;

namespace IXVEVO.Utility
{
	/// <summary>
	/// I18N enabled extension of ApplicationException
	/// </summary>
	[Serializable]
	public class HPException : System.ApplicationException
	{
		public HPException()
		{}


		public HPException(string unlocalizedText)
			: base(unlocalizedText) {}

		public HPException(string unlocalizedText, System.Exception innerException)
			: base(unlocalizedText, innerException) {}


		 /// <summary>
		 /// The base message stays empty. Message and IsMessageLocalizable read the I18NString
		 /// instead, and ToXml stores it as a child element.
		 /// </summary>
		 public HPException(I18NString message)
			: base(string.Empty)
		{
			m_LocalizableMessage = message;
		}

		public HPException(I18NString message, System.Exception innerException)
			: base(string.Empty, innerException)
		{
			m_LocalizableMessage = message;
		}

		#region Serialization Related Items

		protected HPException(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The key must match the one written in GetObjectData, or deserialization throws.
			m_LocalizableMessage = (I18NString) info.GetValue("m_LocalizableMessage", typeof(I18NString));
		}

		/// <summary>
		/// Called during the serialization process to convert the exception
		/// to an object suitable for serialization. We can't just rely on
		/// serialization attributes as we need to hand out our own object for
		/// the I18NString object.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("m_LocalizableMessage", m_LocalizableMessage, typeof(I18NString));
		}
		#endregion


		/// <summary>
		/// Retrieves the message for this exception.
		/// </summary>
		public override string Message
		{
			get
			{
				// Exceptions built from plain text have no I18NString, so they fall back to the
				// base text.
				if (m_LocalizableMessage == null)
					return base.Message;
				else
					return LocalizableMessage.ToString();
			}
		}

		/// <summary>
		/// Determines if this instance of HPException represents a localized
		/// message or a non-localized message.
		/// </summary>
		public bool IsMessageLocalizable
		{
			get
			{
				return ((m_LocalizableMessage != null) && (m_LocalizableMessage.IsLocalizable));
			}
		}

		/// <summary>
		/// Gets the localizable I18NString message that this exception instance holds or null.
		/// </summary>
		public I18NString LocalizableMessage
		{
			get
			{
				return m_LocalizableMessage;
			}
		}

		/// <summary>
		/// Serializes the exception as an XML element.
		/// </summary>
		/// <param name="containerDoc">The containing XmlDocument.</param>
		/// <param name="entryName">The name to give this exception when it
		/// is created in the document.</param>
		/// <returns>The newly formulated Element representing this instance.</returns>
		public XmlElement ToXml(XmlDocument containerDoc, string entryName)
		{
			XmlElement exceptionElement = containerDoc.CreateElement(entryName);

			exceptionElement.SetAttribute("HelpLink", HelpLink);
			exceptionElement.SetAttribute("HResult", HResult.ToString());
			// base.Message skips the override. For a localizable exception this writes an empty
			// string, and the text travels in the LocalizableMessage child.
			exceptionElement.SetAttribute("Message", base.Message);
			exceptionElement.SetAttribute("Source", Source);
			exceptionElement.SetAttribute("StackTrace", StackTrace);

			if (Data != null)
			{
				foreach (System.Collections.DictionaryEntry entry in Data)
				{
					XmlElement dataEntry = containerDoc.CreateElement("DataEntry");
					dataEntry.SetAttribute("Key", entry.Key.ToString());
					dataEntry.SetAttribute("Value", (entry.Value != null) ? entry.Value.ToString() : string.Empty);
					exceptionElement.AppendChild(dataEntry);
				}
			}

			if (m_LocalizableMessage != null)
			{
				XmlElement localizableMessageElement = m_LocalizableMessage.ToXml(containerDoc, "LocalizableMessage");
				exceptionElement.AppendChild(localizableMessageElement);
			}

			// Only HPException inner exceptions are written. Any other inner exception is dropped
			// from the XML.
			if (InnerException is HPException)
			{
				XmlElement innerExceptionElement = ((HPException) InnerException).ToXml(containerDoc, "InnerException");
				exceptionElement.AppendChild(innerExceptionElement);
			}

			return exceptionElement;
		}

		/// <summary>
		/// Deserializes the exception from an XML element.
		/// </summary>
		/// <param name="element">The element to retreive the exception from.</param>
		/// <returns>The newly instantiated HPException with the restored state.</returns>
		public static HPException FromXml(XmlElement element)
		{
			HPException innerException = null;
			XmlNodeList innerExceptionElementList = element.GetElementsByTagName("InnerException");

			// The search covers all descendants in document order, so the first match is the
			// direct child. Deeper levels are rebuilt by the recursive call.
			foreach (XmlElement innerExceptionElement in innerExceptionElementList)
			{
				innerException = HPException.FromXml(innerExceptionElement);
				break;
			}

			HPException exception =
				new HPException(element.GetAttribute("Message"), innerException);
			exception.HelpLink = element.GetAttribute("HelpLink");
			// A missing or non-numeric HResult attribute makes int.Parse throw.
			exception.HResult= int.Parse(element.GetAttribute("HResult"));
			exception.Source = element.GetAttribute("Source");

			XmlNodeList dataEntryElementList = element.SelectNodes("DataEntry");

			foreach (XmlElement dataEntryElement in dataEntryElementList)
			{
				string key = dataEntryElement.GetAttribute("Key");
				// If a key appears twice, the first entry wins.
				if (!exception.Data.Contains(key))
				{
					exception.Data.Add(key, dataEntryElement.GetAttribute("Value"));
				}
			}

			XmlNodeList localizableMessageElementList = element.SelectNodes("LocalizableMessage");

			foreach (XmlElement localizableMessageElement in localizableMessageElementList)
			{
				exception.m_LocalizableMessage = I18NString.FromXml(localizableMessageElement);
				break;
			}

			// The stack trace cannot be set on a new exception, so it is kept in Data. An entry
			// already keyed "StackTrace" takes precedence.
			if (!exception.Data.Contains("StackTrace"))
			{
				exception.Data.Add("StackTrace", element.GetAttribute("StackTrace"));
			}

			return exception;
		}

		private I18NString m_LocalizableMessage;
	}
}
