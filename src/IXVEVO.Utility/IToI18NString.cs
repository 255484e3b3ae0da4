using System;

namespace IXVEVO.Utility
{
	/// <summary>
	/// Implemented by values that describe themselves with a localizable text.
	/// </summary>
	public interface IToI18NString
	{
		/// <summary>
		/// Gets the text that describes this value.
		/// </summary>
		I18NString ToI18NString();
	}
}
