using System;

namespace IXVEVO.Utility
{
	/// <summary>
	/// An object that stands on a path of the file system.
	/// </summary>
	public interface IPathname
	{
		/// <summary>
		/// The path of the object.
		/// </summary>
		string Path { get; }
	}
}
