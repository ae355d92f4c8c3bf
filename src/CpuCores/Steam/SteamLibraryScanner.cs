/*
 * Locates Steam's install folder from the registry and stores it in the shared settings. A
 * background thread then turns each installed game of each library into a GameInfo, using icon and
 * header images from Steam's library cache. Games are queued as they are found. Two volatile flags
 * let the UI thread poll progress without locks, and IsScanComplete ends up true even when the
 * scan fails.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace CpuCores.Steam
{
    /// <summary>
    /// Finds the Steam folder, then lists the installed games of every library on a background
    /// thread into GameQueue, which MainWindow.backgroundWork drains.
    /// </summary>
    public class SteamLibraryScanner
    {
        /// <summary>
        /// Volatile, so the UI thread sees the scan thread's writes without locking.
        /// </summary>
        private volatile bool hasSteamGames = false;
        private volatile bool isScanComplete = false;

        public ConcurrentQueue<GameInfo> GameQueue { get; } = new ConcurrentQueue<GameInfo>();
        public bool HasSteamGames { get { return hasSteamGames; } }
        public bool IsScanComplete { get { return isScanComplete; } }

        public SteamLibraryScanner(MainWindow mainWindow)
        {
            string steamPath = FindSteamPath();
            // Stored before the thread starts; it is null when neither registry key yields a path.
            mainWindow.ConfigManager.steampath = steamPath;

            Thread thread = new Thread(() => Scan(steamPath));
            // A background thread doesn't keep the process alive if the app exits mid-scan.
            thread.IsBackground = true;
            thread.Start();
        }

        private static string FindSteamPath()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Valve\Steam"))
                {
                    // The current user's SteamPath wins; the machine key's InstallPath is tried
                    // only when that value is missing or not a string.
                    if (key != null && key.GetValue("SteamPath") is string)
                        return (string)key.GetValue("SteamPath");
                }
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Valve\Steam"))
                {
                    if (key != null)
                        return key.GetValue("InstallPath") as string;
                }
            }
            catch { }
            return null;
        }

        private void Scan(string steamPath)
        {
            try
            {
                if (string.IsNullOrEmpty(steamPath))
                    return;

                foreach (SteamLibrary library in SteamGameLocationSerializer.EnumerateLibraries(steamPath))
                {
                    foreach (SteamGameLocation game in library.games)
                    {
                        string cache = Path.Combine(steamPath, "appcache", "librarycache");
                        string icon = Path.Combine(cache, game.AppId + "_icon.jpg");
                        string header = Path.Combine(cache, game.AppId + "_header.jpg");
                        // Falls back to the install folder name, then to the AppID; a manifest
                        // with no name at ...\common\Foo shows "Foo".
                        string name = !string.IsNullOrEmpty(game.Name) ? game.Name : Path.GetFileName(game.Location);

                        GameInfo gameInfo = new GameInfo()
                        {
                            AppID = game.AppId,
                            DisplayName = !string.IsNullOrEmpty(name) ? name : game.AppId,
                            InstallLocation = game.Location,
                            ImageLocation = File.Exists(icon) ? icon : "",
                            LargeImageLocation = File.Exists(header) ? header : ""
                        };
                        gameInfo.OriginalDisplayname = gameInfo.DisplayName;
                        gameInfo.OriginalImageLocation = gameInfo.ImageLocation;
                        gameInfo.OriginalLargeImageLocation = gameInfo.LargeImageLocation;

                        GameQueue.Enqueue(gameInfo);
                        // Set after Enqueue, so a reader that sees true knows a game was already
                        // queued.
                        hasSteamGames = true;
                    }
                }
            }
            catch { }
            finally
            {
                // A return inside try still runs finally, so a missing Steam path or an exception
                // also marks the scan complete.
                isScanComplete = true;
            }
        }
    }
}
