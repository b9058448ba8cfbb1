/*
 * Changes a folder's access list and looks up the names of local built-in groups through WMI.
 * AllowFolderPermission reads the folder's current security, adds one allow rule and writes the
 * result back, returning false on failure. The two group properties query Win32_Group by a
 * well-known SID and return the first Name found, or an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Management;

namespace Utils
{
    public class IOSecurity
    {
        public static bool AllowFolderPermission(string folderName, string identity)
        {
            try
            {
                DirectoryInfo dInfo = new DirectoryInfo(folderName);
                // The existing rules are read first and the new rule is added to them, so nothing
                // already granted is lost when the security is written back.
                DirectorySecurity dSecurity = dInfo.GetAccessControl();

                // identity: [\DOMAIN\]userName
                dSecurity.AddAccessRule(new FileSystemAccessRule(identity, FileSystemRights.Write, InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));

                // Until this call, the added rule exists only in memory.
                dInfo.SetAccessControl(dSecurity);
                
                return true;
            }
            catch (Exception ex)
            {
                // Any failure gives false, for example a missing folder, an identity that does not
                // resolve, or no right to change the folder's security.
                return false;
            }
        }

        public static string GetLocalMachineAdministratosGroup
        {
            get
            {
                // Matching by SID finds the group even where its name is localized.
                SelectQuery query = new SelectQuery("SELECT * FROM Win32_Group Where SID = 'S-1-5-32-544'");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
                List<object> groups = new List<object>();
                foreach (ManagementObject group in searcher.Get())
                {
                    groups.Add(group["Name"]);
                }

                return (groups != null && groups.Count > 0) ? groups[0].ToString() : "";
            }
        }

        public static string GetLocalMachineUsersGroup
        {
            get
            {
                SelectQuery query = new SelectQuery("SELECT * FROM Win32_Group Where SID = 'S-1-5-32-545'");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(query);
                List<object> groups = new List<object>();
                foreach (ManagementObject group in searcher.Get())
                {
                    groups.Add(group["Name"]);
                }

                // Returns an empty string when the query finds no group.
                return (groups != null && groups.Count > 0) ? groups[0].ToString() : "";
            }
        }

    }
}
