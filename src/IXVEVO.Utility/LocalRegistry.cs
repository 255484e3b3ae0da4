/*
 * Checks whether a registry subkey can be opened under a fixed root key handle by calling the
 * native RegOpenKeyEx with a fixed access mask, closing the handle if one was opened and reporting
 * whether the open succeeded.
 */
namespace IXVEVO.Utility {
   using System;
   using System.Security;
   using System.Runtime.InteropServices;

   /// <summary>
   /// Utility class to read local system properties from the registry
   /// </summary>
   public class LocalRegistry {
      [DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Auto)]
      private static extern int RegOpenKeyEx(IntPtr hKey, string lpSubKey, Int32 ulOptions,
         Int32 samDesired, out IntPtr hkResult);

      [DllImport("advapi32.dll")]
      private static extern int RegCloseKey(System.IntPtr hKey);

      public static bool DoesHklmRegistryKeyExist(string subKey) {
         // unchecked lets the constant, which is above int.MaxValue, wrap to a negative int so it
         // fits the IntPtr constructor.
         IntPtr hklm = new IntPtr(unchecked((int)0x80000002));
         IntPtr hRegKey = IntPtr.Zero;

         Int32 rc = RegOpenKeyEx(hklm, subKey, 0, 131353, out hRegKey);

         // Success needs a zero return code and a handle that is neither zero nor -1; the handle
         // is closed only in that case, since otherwise no usable handle exists.
         Boolean returned = ((rc == 0 && hRegKey != IntPtr.Zero && hRegKey != new IntPtr(-1)));
         if (returned) RegCloseKey(hRegKey);
         return returned;
      }
   }
}
