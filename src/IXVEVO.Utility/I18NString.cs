using System;
using System.Globalization;
using System.Xml;

namespace IXVEVO.Utility
{
	/// <summary>
	/// A text shown to the user that may carry format arguments. Texts written in the
	/// code are localizable; texts that come from the system are not.
	/// </summary>
	[Serializable]
	public class I18NString
	{
		private string m_Text;
		private object[] m_Arguments;
		private bool m_IsLocalizable;

		/// <summary>
		/// The empty text.
		/// </summary>
		public static readonly I18NString Empty = new I18NString(string.Empty, null, true);

		private I18NString(string text, object[] arguments, bool isLocalizable)
		{
			m_Text = text;
			m_Arguments = arguments;
			m_IsLocalizable = isLocalizable;
		}


		/// <summary>
		/// Gets whether the text was written in the code, and so can be translated.
		/// </summary>
		public bool IsLocalizable
		{
			get { return m_IsLocalizable; }
		}


		/// <summary>
		/// Makes a localizable text from a text written in the code.
		/// </summary>
		static public implicit operator I18NString(string text)
		{
			// A null string converts to null, not to Empty.
			return (text == null) ? null : new I18NString(text, null, true);
		}


		/// <summary>
		/// Makes a text that is not localizable, such as one that came from the system.
		/// </summary>
		public static I18NString FromNativeString(string text)
		{
			return new I18NString(text, null, false);
		}


		/// <summary>
		/// Makes a text from a format and its arguments, as String.Format does.
		/// </summary>
		/// <param name="format">The format text.</param>
		/// <param name="args">The arguments; I18NString arguments render through their own ToString().</param>
		public static I18NString Format(I18NString format, params object[] args)
		{
			// The format is rendered first, so arguments it already carries are filled in before
			// the new ones are stored. Localizability follows the format alone.
			return new I18NString(format.ToString(), args, format.m_IsLocalizable);
		}


		/// <summary>
		/// Gets the text with its arguments filled in.
		/// </summary>
		public override string ToString()
		{
			if (m_Arguments == null)
			{
				return m_Text;
			}
			// Only texts with arguments go through string.Format, so braces in a plain text stay
			// literal. A placeholder without a matching argument throws FormatException.
			return string.Format(m_Text, m_Arguments);
		}


		/// <summary>
		/// Serializes the text as an XML element.
		/// </summary>
		/// <param name="containerDoc">The containing XmlDocument.</param>
		/// <param name="entryName">The name of the element to create.</param>
		public XmlElement ToXml(XmlDocument containerDoc, string entryName)
		{
			XmlElement element = containerDoc.CreateElement(entryName);
			element.SetAttribute("Text", m_Text);
			element.SetAttribute("IsLocalizable", m_IsLocalizable.ToString());

			if (m_Arguments != null)
			{
				foreach (object argument in m_Arguments)
				{
					XmlElement argumentElement;
					if (argument is I18NString)
					{
						argumentElement = ((I18NString) argument).ToXml(containerDoc, "Argument");
						argumentElement.SetAttribute("Type", "I18NString");
					}
					else
					{
						argumentElement = containerDoc.CreateElement("Argument");
						// A null argument gets no Type attribute, and FromXml reads it back as
						// null.
						if (argument != null)
						{
							// Enums and other non-primitive values are stored as strings, so
							// FromXml returns them as strings, not as the original type.
							TypeCode typeCode = (argument is Enum) ? TypeCode.String : Convert.GetTypeCode(argument);
							argumentElement.SetAttribute("Type", (typeCode == TypeCode.Object ? TypeCode.String : typeCode).ToString());
							// Invariant culture keeps numbers and dates parseable on machines with
							// other cultures.
							argumentElement.SetAttribute("Value", Convert.ToString(argument, CultureInfo.InvariantCulture));
						}
					}
					element.AppendChild(argumentElement);
				}
			}

			return element;
		}


		/// <summary>
		/// Deserializes a text from an XML element written by ToXml.
		/// </summary>
		public static I18NString FromXml(XmlElement element)
		{
			object[] arguments = null;
			XmlNodeList argumentElements = element.SelectNodes("Argument");

			// With no Argument children, arguments stay null, so ToString returns the text
			// unformatted.
			if (argumentElements.Count > 0)
			{
				arguments = new object[argumentElements.Count];
				for (int i = 0; i < arguments.Length; i++)
				{
					XmlElement argumentElement = (XmlElement) argumentElements[i];
					string type = argumentElement.GetAttribute("Type");
					if (type == "I18NString")
					{
						arguments[i] = FromXml(argumentElement);
					}
					else if (type.Length > 0)
					{
						arguments[i] = Convert.ChangeType(argumentElement.GetAttribute("Value"), (TypeCode) Enum.Parse(typeof(TypeCode), type), CultureInfo.InvariantCulture);
					}
				}
			}

			// IsLocalizable must parse as a bool, or bool.Parse throws.
			return new I18NString(element.GetAttribute("Text"), arguments, bool.Parse(element.GetAttribute("IsLocalizable")));
		}
	}
}
