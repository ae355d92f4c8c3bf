using System.Management;

namespace CpuCores
{
    public static class ProcessOwnerLookup
    {
        /// <summary>
        /// The owner of a process as DOMAIN\user, through WMI; empty when WMI gives none.
        /// </summary>
        public static string GetProcessOwner(int processId)
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Process WHERE ProcessId = " + processId))
            {
                foreach (ManagementObject process in searcher.Get())
                {
                    object[] owner = new object[2];
                    if (System.Convert.ToInt32(process.InvokeMethod("GetOwner", owner)) == 0)
                        return owner[1] + "\\" + owner[0];
                }
            }
            return "";
        }
    }
}
