/*
 * Serializable description of an NFS share's security, read by NfsShare.CreateShare.
 * NfsShareSecurity keeps the anonymous-access settings itself and the host settings in a list of
 * NfsHostAccess. init seeds that list with one read-only, ANSI, non-root entry with an empty host
 * name. The AllowRootAccess and HostAccess properties read and write that first entry.
 */
using System;
using System.Collections.Generic;

namespace IXVEVO.Utility
{
    /// <summary>
    /// Settings for one host entry; NfsShareSecurity reads and writes only the entry at index 0.
    /// </summary>
    [Serializable]
    public class NfsHostAccess
    {
        private string m_hostName;
        public string HostName
        {
            get { return m_hostName; }
            set { m_hostName = value; }
        }
        private NfsAccess m_access;
        public NfsAccess Access
        {
            get { return m_access; }
            set { m_access = value; }
        }
        private NfsEncoding m_encoding;
        public NfsEncoding Encoding
        {
            get { return m_encoding; }
            set { m_encoding = value; }
        }
        private bool m_allowRootAccess;
        public bool AllowRootAccess
        {
            get { return m_allowRootAccess; }
            set { m_allowRootAccess = value; }
        }
    }

    [Serializable]
    public class NfsShareSecurity
    {   
        public NfsShareSecurity()
        {
            init();
        }

        /// <summary>
        /// init runs first, so entry 0 exists before hostAccess is written into it.
        /// </summary>
        public NfsShareSecurity(bool allowAnonAccess, NfsAccess hostAccess)
        {
            init();
            m_allowAnonAccess = allowAnonAccess;
            m_hostAccess[0].Access = hostAccess;
        }

        private void init()
        {
            m_allowAnonAccess = false;
            // Both ids default to -2; CreateShare emits them as anonuid and anongid only when
            // anonymous access is on.
            m_anonGroupId = -2;
            m_anonUserId = -2;
            m_hostAccess = new List<NfsHostAccess>();

            NfsHostAccess hostAccess1 = new NfsHostAccess();
            hostAccess1.AllowRootAccess = false;
            hostAccess1.Access = NfsAccess.ReadOnly;
            hostAccess1.Encoding = NfsEncoding.Ansi;
            hostAccess1.HostName = String.Empty;

            m_hostAccess.Add(hostAccess1);
        }

        private bool m_allowAnonAccess;
        private long m_anonUserId;
        private long m_anonGroupId;

        /// <summary>
        /// Only init assigns this list and nothing here removes from it, so index 0 is always
        /// present after construction.
        /// </summary>
        private IList<NfsHostAccess> m_hostAccess;

        public bool AllowAnonAccess
        {
            get { return m_allowAnonAccess; }
            set { m_allowAnonAccess = value; }
        }

        public long AnonGroupId
        {
            get { return m_anonGroupId; }
            set { m_anonGroupId = value; }
        }

        public long AnonUserId
        {
            get { return m_anonUserId; }
            set { m_anonUserId = value; }
        }

        public bool AllowRootAccess
        {
           get { return (m_hostAccess[0].AllowRootAccess);}
           set { m_hostAccess[0].AllowRootAccess = value; }
        }

        public NfsAccess HostAccess
        {
            get { return (m_hostAccess[0].Access); }
            set { m_hostAccess[0].Access = value; }
        }
    }
}
