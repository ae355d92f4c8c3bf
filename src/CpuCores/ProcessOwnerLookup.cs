using System;
using System.Management;

namespace CpuCores
{
    public static class ProcessOwnerLookup
    {
        /// <summary>
        /// The owner of a process as DOMAIN\user, through WMI's Win32_Process.GetOwner; empty when
        /// WMI gives none. A process that has ended throws.
        /// </summary>
        public static string GetProcessOwner(int processId)
        {
            using (ManagementObject process = new ManagementObject("Win32_Process.Handle='" + processId + "'"))
            {
                object[] owner = new object[2];
                if (Convert.ToInt32(process.InvokeMethod("GetOwner", owner)) == 0)
                    return owner[1] + "\\" + owner[0];
            }
            return "";
        }
    }
}
