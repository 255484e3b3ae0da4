/*
 * Holds a host's display name, identifier, GPT support flag and localhost flag, with equality
 * keyed on the Guid. Two hosts are equal when their ids match, and when both ids are empty their
 * names must match as well. GetHashCode follows the same rule, so equal hosts hash alike, and ==
 * routes through Equals with null handling.
 */
using System;
using System.ServiceProcess;

namespace IXVEVO.Utility
{
	/// <summary>
	/// The basic object to hold Host info.
	/// </summary>
	[Serializable]
	public class HostInfo
	{
		#region Fields

		string m_Name;		//user friendly name
		Guid m_Id;			//must be set in the constructor and never changed
		bool m_IsLocalhost;
        bool m_SupportsGpt;


		#endregion

		#region Constructors

		public HostInfo(string name, Guid id, bool supportsGpt)
		{
			this.m_Name = name;
			this.m_Id = id;
            this.m_IsLocalhost = false;
            this.m_SupportsGpt = supportsGpt;
		}

		#endregion

		#region Properties

		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		public Guid Id
		{
			get { return m_Id; }
		}

        public bool SupportsGpt
        {
            get { return m_SupportsGpt; }
            set { m_SupportsGpt = value; }
        }

		public bool IsLocalhost
		{
			get { return m_IsLocalhost; }
			set { m_IsLocalhost = value; }
		}

		#endregion

		#region Methods

		public override String ToString()
		{
			return m_Name;
		}

		override public bool Equals(object obj)
		{
			if (obj != null)
			{
				HostInfo refObj = obj as HostInfo;
				if ((object)refObj == null)
					return false;
				Guid id = refObj.Id;
				// Example: two hosts with Guid.Empty named "A" and "B" are unequal, while two
				// hosts with the same non-empty id are equal whatever their names.
				return id.Equals(this.Id) && (id != Guid.Empty || string.Equals(refObj.Name, this.Name));
			}
			return false;
		}

		override public int GetHashCode()
		{
			int code;
			if (m_Id != Guid.Empty)
				code = m_Id.GetHashCode();
			else
				code = (m_Name != null ? m_Name.GetHashCode() : 0);

			return code;
		}

		#endregion

		#region Public Static Methods

		public static bool operator ==(HostInfo a, HostInfo b)
		{
			// Two nulls compare equal; a null on only one side gives false.
			if (((object)a) != null)
				return a.Equals(b);

			else if (((object)b) == null)
				return true;

			else return false;
		}

		public static bool operator !=(HostInfo a, HostInfo b)
		{
			return !(a == b);
		}

		#endregion
	}
}
