using System.Windows.Controls;

// ReSharper disable CheckNamespace
namespace IXVEVO.Utility
// ReSharper restore CheckNamespace
{
	/// <summary>
	/// Carries no message or data; only its type tells callers what went wrong.
	/// </summary>
	public class StringNotInArrayException : HPException
	{
		public StringNotInArrayException() {}
	}
}
