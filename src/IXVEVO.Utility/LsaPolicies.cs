/*
 * Grants a user right or privilege to an account, or strips the account's rights, through the
 * local security authority API called by P/Invoke. SetRight resolves the account name to a SID
 * with two LookupAccountName calls, then opens the policy with every access flag. It passes a
 * one-element LSA_UNICODE_STRING array to LsaAddAccountRights or LsaRemoveAccountRights. NTSTATUS
 * results are turned into Win32 codes, and the SID, policy handle and string buffer are released
 * on the paths that obtained them. Any nonzero code ends in an HPException.
 */
using System; 
using System.Runtime.InteropServices; 
using System.Text; 

namespace IXVEVO.Utility
{ 
    public class LsaPolicies 
    { 
        /// <summary>
        /// Access flags for LsaOpenPolicy; together they fill bits 0 through 12, which is 0x1FFF,
        /// and SetRight ORs all of them into its access mask.
        /// </summary>
        private enum LSA_AccessPolicy : long
        {
            POLICY_VIEW_LOCAL_INFORMATION = 0x00000001L,
            POLICY_VIEW_AUDIT_INFORMATION = 0x00000002L,
            POLICY_GET_PRIVATE_INFORMATION = 0x00000004L,
            POLICY_TRUST_ADMIN = 0x00000008L,
            POLICY_CREATE_ACCOUNT = 0x00000010L,
            POLICY_CREATE_SECRET = 0x00000020L,
            POLICY_CREATE_PRIVILEGE = 0x00000040L,
            POLICY_SET_DEFAULT_QUOTA_LIMITS = 0x00000080L,
            POLICY_SET_AUDIT_REQUIREMENTS = 0x00000100L,
            POLICY_AUDIT_LOG_ADMIN = 0x00000200L,
            POLICY_SERVER_ADMIN = 0x00000400L,
            POLICY_LOOKUP_NAMES = 0x00000800L,
            POLICY_NOTIFICATION = 0x00001000L
        } 

        /// <summary>
        /// Counted UTF-16 string in the layout LSA expects. Length and MaximumLength are in bytes,
        /// and Buffer need not be null-terminated. A zeroed instance, with a null Buffer, is what
        /// SetRight passes as the system name.
        /// </summary>
        private struct LSA_UNICODE_STRING 
        { 
            public UInt16 Length; 
            public UInt16 MaximumLength; 
            public IntPtr Buffer; 
        } 

        /// <summary>
        /// LsaOpenPolicy requires this structure but uses none of its contents, so SetRight passes
        /// it zeroed.
        /// </summary>
        private struct LSA_OBJECT_ATTRIBUTES 
        { // Object attributes 
            public int Length; 
            public IntPtr RootDirectory; 
            public LSA_UNICODE_STRING ObjectName; 
            public uint Attributes; 
            public IntPtr SecurityDescriptor; // Points to type SECURITY_DESCRIPTOR 
            public IntPtr SecurityQualityOfService; // Points to type SECURITY_QUALITY_OF_SERVICE 
        } 

        [DllImport("advapi32.dll")] 
        private static extern uint LsaOpenPolicy( ref LSA_UNICODE_STRING SystemName,ref LSA_OBJECT_ATTRIBUTES ObjectAttributes, int DesiredAccess,out IntPtr PolicyHandle ); 

        [DllImport("advapi32.dll", SetLastError=true)] 
        private static extern uint LsaAddAccountRights(IntPtr PolicyHandle,IntPtr AccountSid,LSA_UNICODE_STRING[] UserRights,uint CountOfRights); 

        [DllImport("advapi32.dll", SetLastError=true)] 
        private static extern uint LsaRemoveAccountRights(IntPtr PolicyHandle,IntPtr AccountSid,bool AllRights,LSA_UNICODE_STRING[] UserRights,uint CountOfRights); 

        [DllImport("advapi32", CharSet=CharSet.Unicode)] 
        public static extern void FreeSid(IntPtr pSid);

        /// <summary>
        /// Called once with zero sizes to learn the buffer sizes, then again to fill the buffers.
        /// SetLastError lets GetLastWin32Error report why the second call failed.
        /// </summary>
        [DllImport("advapi32.dll", CharSet=CharSet.Auto, SetLastError=true)] 
        static extern bool LookupAccountName( string lpSystemName, string lpAccountName,IntPtr psid, ref Int32  cbsid, 
           StringBuilder domainName, ref Int32 cbdomainLength, ref Int32 use ) ; 

        [DllImport("advapi32.dll")] 
        static extern bool IsValidSid(IntPtr pSid); 

        [DllImport("advapi32.dll")] 
        static extern uint LsaClose(IntPtr ObjectHandle); 
        [DllImport("kernel32.dll")] 
        static extern int GetLastError(); 

        [DllImport("advapi32.dll")] 
        static extern uint LsaNtStatusToWinError(uint status); 
         
        /// <summary>
        /// Resolves accountName to a SID and adds privilegeName to it. When bRemoveAllRights is
        /// true, the remove call gets AllRights set, which takes away every right the account holds
        /// rather than only privilegeName. Failures are recorded as a Win32 code and message and
        /// thrown once at the end, after unmanaged memory is freed.
        /// </summary>
        public static void SetRight(String accountName , String privilegeName , bool bRemoveAllRights) 
        {
            long winErrorCode = 0;
            string errorMessage = "";

            IntPtr sid = IntPtr.Zero; 
            Int32 cbSid = 0; 
            StringBuilder referencedDomainName = new StringBuilder(); 
            Int32 cbReferencedDomainName = 0; 
            Int32 peUse = 0; 
    
             //First call is to get the Size for the buffer 
            LookupAccountName(String.Empty, accountName, sid, ref cbSid, referencedDomainName, ref cbReferencedDomainName, ref peUse); 

            // cbReferencedDomainName and cbSid now hold the sizes reported by the first call. The
            // SID buffer is unmanaged because the API writes it through a raw pointer.
            referencedDomainName = new StringBuilder(cbReferencedDomainName); 
            sid = Marshal.AllocHGlobal(cbSid); 
            bool bretVal = LookupAccountName(String.Empty, accountName, sid, ref cbSid, referencedDomainName, ref cbReferencedDomainName, ref peUse); 

            if (!bretVal) 
            {
                // Marshal's copy of the last error is read because the import sets SetLastError.
                winErrorCode = Marshal.GetLastWin32Error(); 
                errorMessage = String.Format("LookupAccountName failed: {0}", winErrorCode);
                Marshal.FreeHGlobal(sid);
            }
            else
            { 
                LSA_UNICODE_STRING systemName = new LSA_UNICODE_STRING();
                // All thirteen flags ORed together give 0x1FFF, so the one handle may add or
                // remove rights.
                const int POLICY_ALL_ACCESS = ((int)LSA_AccessPolicy.POLICY_VIEW_LOCAL_INFORMATION 
                    | (int)LSA_AccessPolicy.POLICY_VIEW_AUDIT_INFORMATION 
                    | (int)LSA_AccessPolicy.POLICY_GET_PRIVATE_INFORMATION 
                    | (int)LSA_AccessPolicy.POLICY_TRUST_ADMIN 
                    | (int)LSA_AccessPolicy.POLICY_CREATE_ACCOUNT 
                    | (int)LSA_AccessPolicy.POLICY_CREATE_SECRET 
                    | (int)LSA_AccessPolicy.POLICY_CREATE_PRIVILEGE 
                    | (int)LSA_AccessPolicy.POLICY_SET_DEFAULT_QUOTA_LIMITS 
                    | (int)LSA_AccessPolicy.POLICY_SET_AUDIT_REQUIREMENTS 
                    | (int)LSA_AccessPolicy.POLICY_AUDIT_LOG_ADMIN 
                    | (int)LSA_AccessPolicy.POLICY_SERVER_ADMIN 
                    | (int)LSA_AccessPolicy.POLICY_LOOKUP_NAMES 
                    | (int)LSA_AccessPolicy.POLICY_NOTIFICATION);

                IntPtr policyHandle = IntPtr.Zero;

                LSA_OBJECT_ATTRIBUTES objectAttributes = new LSA_OBJECT_ATTRIBUTES();
                objectAttributes.Length = 0;
                objectAttributes.RootDirectory = IntPtr.Zero;
                objectAttributes.Attributes = 0;
                objectAttributes.SecurityDescriptor = IntPtr.Zero;
                objectAttributes.SecurityQualityOfService = IntPtr.Zero;

                
                // The zeroed systemName opens the policy of the local machine.
                UInt32 resultPolicy = LsaOpenPolicy(ref systemName, ref objectAttributes, POLICY_ALL_ACCESS, out policyHandle);             
		// LSA returns NTSTATUS values; the conversion gives 0 on success, which the checks below
		// rely on.
		winErrorCode = LsaNtStatusToWinError(resultPolicy);
    
                if (winErrorCode != 0) 
                { 
                    errorMessage = String.Format("OpenPolicy failed: {0}", winErrorCode);
                } 
                else 
                { 
                    LSA_UNICODE_STRING[] userRights = new LSA_UNICODE_STRING[1]; 
                    userRights[0] = new LSA_UNICODE_STRING(); 

                    // The name is copied into unmanaged UTF-16 memory, which is freed after the
                    // rights call.
                    userRights[0].Buffer = Marshal.StringToHGlobalUni(privilegeName); 
                    // Length counts bytes without a terminator and MaximumLength counts them with
                    // one, so a 19-character name gives 38 and 40.
                    userRights[0].Length = (UInt16)(privilegeName.Length * UnicodeEncoding.CharSize); 
                    userRights[0].MaximumLength = (UInt16)((privilegeName.Length + 1) * UnicodeEncoding.CharSize); 
                    uint retVal;

                    if ( bRemoveAllRights == true )
                    {   
                        retVal = LsaRemoveAccountRights(policyHandle,sid,true,userRights,1);
                    }
                    else
                    {
                        retVal = LsaAddAccountRights(policyHandle, sid, userRights, 1);
                    }
                 
		    winErrorCode = LsaNtStatusToWinError(retVal);
                    if (winErrorCode != 0)
                    {
                        errorMessage = String.Format("LsaAddAccountRights failed: {0}", winErrorCode);
                    }
                    // The handle is closed and the string freed whether the rights call succeeded
                    // or not.
                    LsaClose(policyHandle);
                    Marshal.FreeHGlobal(userRights[0].Buffer);
                } 
                Marshal.FreeHGlobal(sid);
            }
            // winErrorCode stays 0 only when every step succeeded.
            if (winErrorCode != 0)
            {
                throw new HPException(errorMessage);
            }
        } 
    } 
} 
