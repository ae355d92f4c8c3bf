namespace Encryption
{
    /// <summary>
    /// The name lists of AssignProcessesToBuckets: process names in lowercase without ".exe".
    /// </summary>
    internal static class ExcludedProcessNames
    {
        /// <summary>
        /// System processes that a game leans on; they get above-normal priority.
        /// </summary>
        public static string[] GetNames()
        {
            return new string[] { "audiodg", "dwm", "csrss", "nvdisplay.container", "atiesrxx", "atieclxx" };
        }
    }

    internal static class SevereProcessNames
    {
        /// <summary>
        /// Heavy background work: indexing, updates, telemetry and cloud sync; it is lowered.
        /// </summary>
        public static string[] GetNames()
        {
            return new string[] { "searchindexer", "searchprotocolhost", "searchfilterhost", "tiworker", "trustedinstaller", "wuauclt", "musnotification", "compattelrunner", "onedrive", "dropbox", "googledrivesync" };
        }
    }

    internal static class WebBrowserPrefixes
    {
        public static string[] GetNames()
        {
            return new string[] { "chrome", "firefox", "msedge", "opera", "iexplore", "brave", "vivaldi" };
        }
    }

    /// <summary>
    /// Processes that are never confined, the program's own among them.
    /// </summary>
    internal static class ExclusionDefaults
    {
        private const string DefaultNames = "system,idle,smss,csrss,wininit,services,lsass,winlogon,cpucores,cpucore-launcher";

        public static string[] GetNames()
        {
            return DefaultNames.Split(',');
        }
    }
}
