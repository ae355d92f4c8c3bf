/*
 * Keeps the single shared configuration object, keyed by the operating system's serial number read
 * from WMI. Construction reads that serial first, then loads the stored settings with it together
 * with the hyperthreading details, and Save writes them back under the same key. The game-list
 * methods all follow the same steps: read a list from Internal, change it, assign it back, then
 * save. Steam games are matched by AppID and non-Steam games by DisplayName. It also queries WMI
 * for the total physical core count.
 */
using CpuCores.Services;
using CpuCores.Steam;
using System;
using System.Collections.Generic;
using System.Linq;
using CpuCores.Utility.WindowsTaskScheduler;
using CpuCores.XAML;
using System.Management;
using System.Threading;
using Encryption;

namespace CpuCores.Config
{
    public class ConfigManager
    {
        /// <summary>
        /// Created lazily on the first getInstance call and reused for every later call.
        /// </summary>
        private static ConfigManager configManager = null;
        public string wpid;
        public string steampath;
        public String[] ExclusionArray;
        public Thread ProcessBackgroundThread;
        public UInt64 steamUserId = 0;

        private int[] _NonSteamProcessIds;
        public int[] NonSteamProcessIds { get { return _NonSteamProcessIds; } set { _NonSteamProcessIds = value; } }
       
        private ConfigManager()
        {
            NonSteamProcessIds = new int[] { };
            // The serial must be read before Internal.Load, since the stored settings are loaded
            // under that key; the HyperThreadingInformation argument triggers its first, cached
            // lookup.
            wpid = getSerial();
            Internal = Internal.Load(wpid, HyperThreadingInformation);
            ExclusionArray = ExclusionDefaults.GetNames();
        }        
        /// <summary>
        /// Nullable so that null can mean "not looked up yet"; the first read of the property fills
        /// it and later reads reuse the cached value.
        /// </summary>
        private HyperThreadingInformation? _HyperThreadingInformation = null;
        public HyperThreadingInformation HyperThreadingInformation { get {
                if (_HyperThreadingInformation == null)
                    _HyperThreadingInformation = HyperThreading.GetHyperThreadingInformation();
                return _HyperThreadingInformation.Value;
            } private set { } }
        /// <summary>
        /// getInstance
        /// </summary>
        public static ConfigManager getInstance()
        {
            if (configManager == null)
            {
                configManager = new ConfigManager();
            }
            return configManager;
        }
        
        /// <summary>
        /// Internal Manager
        /// </summary>
        private Internal _Internal;
        /// <summary>
        /// Internal manager
        /// </summary>
        public Internal Internal { get { return _Internal; } set { _Internal = value; } }

        public void Save()
        {
            Internal.Save(wpid);
        }
        private static string getSerial()
        {
            string serial = null;
            try {
                // Takes the SerialNumber property of the first Win32_OperatingSystem instance; the
                // result is null when the query returns nothing and "NOT_FOUND" when the query
                // throws.
                serial = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_OperatingSystem")
                    .Get()
                    .Cast<ManagementObject>()
                    .SelectMany(managementObject => managementObject.Properties.Cast<PropertyData>(), (managementObject, propertyData) => new
                    {
                        managementObject,
                        propertyData
                    })
                    .Where(entry => entry.propertyData.Name == "SerialNumber")
                    .Select(entry => (String)entry.propertyData.Value)
                    .FirstOrDefault();
            } catch { serial = "NOT_FOUND"; }

            return serial;
        }

        internal bool IsOverrideEnabled()
        {
            // Always returns false.
            return false;
        }

        internal int GetCoreCount()
        {
            int cores = 0;
            try
            {
                // Adds NumberOfCores over every Win32_Processor instance, so two sockets with 8
                // cores each give 16. If a failure occurs, the sum reached so far is returned,
                // which is 0 when the query itself fails.
                foreach (var item in new ManagementObjectSearcher("Select NumberOfCores from Win32_Processor").Get())
                {
                    cores += int.Parse(item["NumberOfCores"].ToString());
                }
            }
            catch { }
            return cores;
        }

        internal void AddNonSteamGame(Steam.GameInfo gameInfo)
        {

            var list = Internal.NonSteamGameList;
            list.Add(gameInfo.ToSerializable());
            // The changed list is assigned back to the property, so the change goes through its
            // setter before saving.
            Internal.NonSteamGameList = list;
            Save();
        }

        internal void RemoveNonSteamGame(GameInfo gameInfo)
        {
            var list = Internal.NonSteamGameList;
            // Non-Steam entries have no AppID to match on, so the first entry with the same
            // DisplayName is removed.
            var sa = list.FirstOrDefault(serializableApplication => serializableApplication.DisplayName == gameInfo.DisplayName);
            if (sa != null)
            {
                list.Remove(sa);
                Internal.NonSteamGameList = list;
                
            };
            // Saves even when no matching entry was found.
            Save();
        }
        internal void AddSteamGame(GameInfo gameInfo)
        {

            var list = Internal.SteamGameList;
            list.Add(gameInfo.ToSerializable());
            Internal.SteamGameList = list;
            Save();
        }
        internal void RemoveSteamGame(GameInfo gameInfo)
        {
            var list = Internal.SteamGameList;
            var sa = list.FirstOrDefault(serializableApplication => serializableApplication.AppID == gameInfo.AppID);
            if (sa != null)
            {
                list.Remove(sa);
                Internal.SteamGameList = list;
            };
            Save();
        }

        internal void SetSteamGameFavorite (string gameId, bool favorite)
        {
            var list = Internal.SteamGameList;
            var sa = list.FirstOrDefault(serializableApplication => serializableApplication.AppID == gameId);
            if (sa != null)
            {
                // Changes the stored entry in place, then assigns the list back and saves it.
                sa.Favorite = favorite;
                Internal.SteamGameList = list;
            };
            
            Save();
        }

        internal void UpdateStoredGame(GameInfo gameInfo)
        {
            // Looks in the Steam list by AppID first, then in the non-Steam list by DisplayName. A
            // match is replaced by a fresh copy appended at the end of its list. If nothing
            // matches, nothing is saved.
            var list = Internal.SteamGameList;
            var sa = list.FirstOrDefault(serializableApplication => serializableApplication.AppID == gameInfo.AppID);
            if (sa != null)
            {
                list.Remove(sa);
                list.Add(gameInfo.ToSerializable());
                Internal.SteamGameList = list;
                Save();
                return;
            };
            list = Internal.NonSteamGameList;
            sa = Internal.NonSteamGameList.FirstOrDefault(serializableApplication => serializableApplication.DisplayName == gameInfo.DisplayName);
            if (sa != null)
            {
                list.Remove(sa);
                list.Add(gameInfo.ToSerializable());
                Internal.NonSteamGameList = list;
                Save();
            };
        }
    }
}
