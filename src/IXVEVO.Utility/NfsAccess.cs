using System;

namespace IXVEVO.Utility
{
    /// <summary>
    /// The access that an NFS share gives to a host.
    /// </summary>
    public enum NfsAccess
    {
        /// <summary>
        /// First member, so an unset NfsAccess means no access.
        /// </summary>
        NoAccess,
        ReadOnly,
        ReadWrite
    }

    /// <summary>
    /// The encoding of the file names that an NFS share gives to a host.
    /// </summary>
    public enum NfsEncoding
    {
        Ansi
    }
}
