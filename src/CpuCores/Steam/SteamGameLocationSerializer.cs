/*
 * Finds Steam library folders and the games installed in each one. The first library is always the
 * given Steam directory. More libraries come from the baseinstallfolder entries in
 * config\config.vdf, then from user-added paths in the configuration, with duplicate paths
 * skipped. Each library's SteamApps folder is then scanned for .acf manifests. Each manifest that
 * parses becomes an entry holding the app id, install path and display name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using CpuCores.Config;
using CpuCores.Steam;
using System.Linq;

namespace CpuCores.Steam
{
    public class SteamGameLocation
    {
        public string AppId;
        public string Name;
        public string Location;
    }
    public class SteamLibrary
    {
        public string Location;
        public List<SteamGameLocation> games = new List<SteamGameLocation>();
    }
    public class SteamGameLocationSerializer
    {
        /// <summary>
        /// EnumerateLibraries
        /// </summary>
        public static List<SteamLibrary> EnumerateLibraries(string steamdir)
        {
            // Ensures a trailing backslash, so "config\\config.vdf" and the library path can be
            // appended directly.
            if (!steamdir.EndsWith("\\"))
            {
                steamdir += "\\";
            }
            var libraries = getGameLibraries(steamdir);
            foreach (var library in libraries)
            {
                try
                {
                    // A library whose SteamApps folder is missing throws here; it keeps the empty
                    // games list it started with.
                    library.games = getGameLocations(library.Location);
                }
                catch { }
            }
            return libraries;
        }

        /// <summary>
        /// Steam Library Locations
        /// </summary>
        public static List<SteamLibrary> getGameLibraries(string steamdir)
        {
            List<SteamLibrary> ret = new List<SteamLibrary>();
            ret.Add(new SteamLibrary() { Location = steamdir });
            try
            {
                var doc = SteamConfigSerializer.SerializeFile(steamdir + "config\\config.vdf");
                var childs = getBaseInstallFolders(doc);
                foreach (var child in childs)
                {
                    ret.Add(new SteamLibrary() { Location = child.Value });
                }
            }
            catch { }
       
            try
            {
                var config = ConfigManager.getInstance();
                foreach (string path in config.Internal.userLibraryPaths)
                {
                    bool already_added = false;
                    foreach (SteamLibrary lib in ret)
                    {
                        // Compares full paths with trailing separators removed, ignoring case, so
                        // "D:\Games\Steam\" and "d:\games\steam" count as the same library. Uri
                        // needs an absolute path; an exception ends the processing of the
                        // remaining user paths.
                        if (Path.GetFullPath(new Uri(lib.Location).LocalPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).ToUpperInvariant() == Path.GetFullPath(new Uri(path).LocalPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar).ToUpperInvariant())
                        {
                            already_added = true;
                            break;
                        };

                    }
                    if (!already_added)
                    {
                        ret.Add(new SteamLibrary() {
                            Location = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                        });
                    }
                };
            }
            catch { } // If it doesn't work, that's okay.
            return ret;
        }

        private static IEnumerable<Node> getBaseInstallFolders(Node doc)
        {
            try
            {
                // The First calls run inside the try, so a missing software/valve/steam node gives
                // an empty result. The Where runs later and matches any key containing
                // "baseinstallfolder", such as "baseinstallfolder_1".
                return
                    doc
                    .Childeren.First(v => v.Name == "software")
                    .Childeren.First(v => v.Name == "valve")
                    .Childeren.First(v => v.Name == "steam")
                    .Childeren.Where(v => v.Name.Contains("baseinstallfolder"));
            }
            catch
            {
                return new List<Node>();
            }
        }

        /// <summary>
        /// Retrieves the location of the games within this Steam Library
        /// Throws DirectoryNotFoundException if the SteamApps folder does not exist.
        /// </summary>
        /// <param name="librarydir"></param>
        public static List<SteamGameLocation> getGameLocations(string librarydir)
        {
            List<SteamGameLocation> ret = new List<SteamGameLocation>();

            if (!librarydir.EndsWith("\\")) { librarydir += "\\"; }
            // For library "D:\Lib" this gives "D:\Lib\SteamApps\", and manifests are read only
            // from that folder, not from its subfolders.
            string SteamLibraryDir = librarydir + "SteamApps\\";
            DirectoryInfo di = new DirectoryInfo(SteamLibraryDir);
            if(!di.Exists) { 
                throw new DirectoryNotFoundException(SteamLibraryDir); 
            }
            FileInfo[] manifests = di.GetFiles("*.acf", SearchOption.TopDirectoryOnly);
            
            foreach (FileInfo fi in manifests)
            {
                // Install locations are resolved under SteamApps\common\; manifests that can't be
                // parsed come back null and are skipped.
                SteamGameLocation lc = getSGL(fi, SteamLibraryDir + "common\\");
                if (lc != null)
                {
                    ret.Add(lc);
                }
            }
            return ret;
        }
        public static SteamGameLocation getSGL(FileInfo fi, string basedir)
        {
            SteamGameLocation ret = new SteamGameLocation();
            Node doc = null;
            try
            {
                doc = SteamConfigSerializer.SerializeFile(fi.FullName);
            }
            catch { return null; };
            // Node names are compared in lowercase, so the root must be "appstate"; any other root
            // means the file is not an app manifest.
            if (doc.Name != "AppState".ToLower())
            {
                return null;
            }
            Node gameid = null;
            try
            {
                gameid = doc.Childeren.First(v => v.Name == "appid");
            }
            catch { return null; }
            ret.AppId = gameid.Value;

            try
            {
                Node installdir = doc.Childeren.First(v => v.Name == "installdir");
                // With installdir "Foo", the location becomes basedir + "Foo", such as
                // "D:\Lib\SteamApps\common\Foo"; a missing installdir gives an empty string.
                ret.Location = basedir + installdir.Value;
            }
            catch
            {
                ret.Location = string.Empty;
            }
            try
            {
                // The name is taken from userconfig/name; when either node is missing, Name stays
                // null and the entry is still returned.
                Node userconfig = doc.Childeren.First(v => v.Name == "userconfig");
                Node name = userconfig.Childeren.First(v => v.Name == "name");
                ret.Name = name.Value;
            }
            catch { }
            return ret;
        }
    }
}
