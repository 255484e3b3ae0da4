using System;

namespace IXVEVO.Utility
{
	/// <summary>
	/// Marks a [NonSerialized] field that SerializationUtil still copies when an object is cloned
	/// (StreamingContextStates.Clone).
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class CloneableAttribute : Attribute
	{
	}
}
