using CpuCores.Config;
using System.ServiceProcess;

namespace CpuCores.Services
{
    public static class ServiceNames
    {
        /// <summary>
        /// Windows services that may stop while a game runs.
        /// </summary>
        public static string[] GetNames()
        {
            return new string[] { "wuauserv", "WSearch", "SysMain", "DiagTrack", "BITS" };
        }
    }

    public class ServiceManagement
    {
        /// <summary>
        /// With the Service management setting on, stops each named service that runs and can
        /// stop; a service that is missing or refuses is skipped.
        /// </summary>
        public ServiceManagement(string[] serviceNames)
        {
            if (!ConfigManager.getInstance().Internal.ServiceManagement)
                return;

            foreach (string serviceName in serviceNames)
            {
                try
                {
                    using (ServiceController service = new ServiceController(serviceName))
                    {
                        if (service.Status == ServiceControllerStatus.Running && service.CanStop)
                            service.Stop();
                    }
                }
                catch { }
            }
        }
    }
}
