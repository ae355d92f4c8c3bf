using System;
using System.ServiceProcess;

namespace CpuCores.Utility.WindowsTaskScheduler
{
    public static class WmiChecker
    {
        /// <summary>
        /// True when the WMI service runs. A stopped service is started and given a short while;
        /// that works only with elevation, as in the /wmionly copy. False when it can't be had.
        /// </summary>
        public static bool IsServiceRunning()
        {
            try
            {
                using (ServiceController service = new ServiceController("Winmgmt"))
                {
                    if (service.Status == ServiceControllerStatus.Stopped)
                    {
                        service.Start();
                        service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
                    }
                    return service.Status == ServiceControllerStatus.Running;
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
