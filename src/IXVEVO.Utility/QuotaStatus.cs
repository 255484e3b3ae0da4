using System;

namespace IXVEVO.Utility
{
	/// <summary>
	/// The state of a directory quota.
	/// </summary>
	public enum QuotaStatus
	{
		/// <summary>
		/// Enabled is the zero value, so an unset QuotaStatus reads as Enabled.
		/// </summary>
		Enabled,
		Disabled,
		Rebuilding
	}

	/// <summary>
	/// Whether a directory quota refuses writes past its limit (Hard) or only warns (Soft).
	/// </summary>
	public enum QuotaType
	{
		Hard,
		Soft
	}
}
