namespace CpuCores.Config
{
    using System;

    /// <summary>
    /// Holds launch options for one Steam app, keyed by its AppID string.
    /// </summary>
    [Serializable]
    public class SteamLaunchSetting
    {
        public SteamLaunchSetting()
        {
        }

        public string AppID { get; set; }

        public string LaunchOptions { get; set; }
    }
}
