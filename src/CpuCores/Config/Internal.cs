/*
 * Holds the user's settings as one XML-serializable object that the base class stores encrypted
 * under a fixed file name. Load asks the base class to decrypt and deserialize that file; when the
 * result is null or anything throws, it returns defaults with per-core arrays sized to the logical
 * core count. Arrays are what gets serialized, and the list properties marked XmlIgnore copy to
 * and from them. The core index lists and the version string are worked out on every read and have
 * empty setters, so values read back from the file are dropped.
 */
using CpuCores.Config;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CpuCores.Config
{
    [Serializable]
    public class Internal : PersistableObject
    {
        /// <summary>
        /// Bare file name; getFullPath in the base class puts it in the CPUCores folder under the
        /// roaming application data folder.
        /// </summary>
        private static readonly string SettingsFileName = "cpucores.data";

        /// <summary>
        /// Both flag arrays get one all-false entry per logical core, so index i stands for logical
        /// core i. Load falls back to this when no saved settings come back.
        /// </summary>
        public Internal(HyperThreadingInformation hyperThreadingInformation)
            : this()
        {
            CoreOverride = new bool[hyperThreadingInformation.LogicalCores];
            StreamCores = new bool[hyperThreadingInformation.LogicalCores];
        }
        /// <summary>
        /// XmlSerializer runs this before applying the saved elements, so these values are what any
        /// setting absent from the file ends up with. The per-core arrays stay null here and must
        /// be assigned before SelectedCoresOverride or StreamSelectedCores is read.
        /// </summary>
        public Internal()
        {
            DisableHyperThreading = false;
            DisableAboutWindowOnLaunch = false;
            NonGameProcessCoreShift = true;
            SetGamePriority = true;
            SteamGameCoreShift = false;
            CoreOverrideToggle = false;
            LimitWebbrowsers = false;
            RunInBackground = false;
            StreamSupport = false;
            StreamSevereConstraint = false;
            CoreOverride = null;
            StreamCores = null;
            StreamSelectedCores = new int[] { };
            SelectedCoresOverride = new int[] { };
            _ProcessWhiteList = new string[] { "someprogram" };
            StreamProcessName = "obs";
            MetroThemeBase = "Dark (Default)";
            MetroThemeAccent = "Steel (Default)";
            SpecialTheme = "None";
            _Culture = "NOT_SET";
            LocationTop = -1;
            LocationLeft = -1;
            LocationWidth = -1;
            LocationHeight = -1;
            _SteamLaunchSettings = new SteamLaunchSetting[] { };
            _ProbeDetectionList = new string[] { };
            _SteamGameList = new SerializableApplication[] { };
            _NonSteamGameList = new SerializableApplication[] { };
            AutoStartProbeDetection = false;
            StartupTab = "List";
            StartOnBoot = false;
            ServiceManagement = true;
        }

        public bool DisableHyperThreading { get; set; }
        public bool DisableAboutWindowOnLaunch { get; set; }
        public bool SteamGameCoreShift { get; set; }
        public bool SetGamePriority { get; set; }
        public bool NonGameProcessCoreShift { get; set; }
        public bool CoreOverrideToggle { get; set; }
        public bool LimitWebbrowsers { get; set; }
        public bool RunInBackground { get; set; }
        public bool StreamSupport { get; set; }
        public bool StreamSevereConstraint { get; set; }


        public string SoftwareVersion
        {
            get
            {
                Version vers = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                return vers.Major + "." + vers.Minor + "." + vers.Build;
            }
            set { }
        }
        public DateTime LastAuthentication { get; set; }
        public string Username { get; set; }
        public string LicenseKey { get; set; }
        public bool IsLoaded { get; set; }
        public string[] userLibraryPaths { get; set; }
        public bool[] CoreOverride { get; set; }
        /// <summary>
        /// Turns the flag array into the indexes that are set: CoreOverride {false, true, true,
        /// false} yields {1, 2}.
        /// </summary>
        public int[] SelectedCoresOverride
        {
            get
            {
                List<int> selectedCores = new List<int>();
                for (int i = 0; i < CoreOverride.Length; i++)
                {
                    if (CoreOverride[i])
                    {
                        selectedCores.Add(i);
                    }
                }
                return selectedCores.ToArray();
            }
            set { }

        }

        public bool[] StreamCores { get; set; }
        /// <summary>
        /// Same flag-to-index conversion as SelectedCoresOverride, applied to StreamCores.
        /// </summary>
        public int[] StreamSelectedCores
        {
            get
            {
                List<int> selectedCores = new List<int>();
                for (int i = 0; i < StreamCores.Length; i++)
                {
                    if (StreamCores[i])
                    {
                        selectedCores.Add(i);
                    }
                }
                return selectedCores.ToArray();
            }
            set { }
        }

        public string StreamProcessName { get; set; }

        /// <summary>
        /// Serialized backing array for ProcessWhiteList. The list getters in this class return new
        /// copies, so adding to a returned list changes nothing until it is assigned back through
        /// the setter.
        /// </summary>
        public string[] _ProcessWhiteList { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public List<string> ProcessWhiteList
        {
            get { return _ProcessWhiteList.ToList(); }
            set { _ProcessWhiteList = value.ToArray(); }
        }

        public string MetroThemeBase { get; set; }
        public string MetroThemeAccent { get; set; }
        public string SpecialTheme { get; set; }


        public string _Culture { get; set; }

        /// <summary>
        /// Returns a supported language code and caches it in _Culture, so a later save stores the
        /// resolved code. A stored code is kept only if it matches the list exactly, case included;
        /// anything else, NOT_SET among them, is replaced from the current UI culture.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string Culture
        {
            get
            {
                string returnValue = "NOT_SET";
                if (_Culture != "NOT_SET")
                {
                    returnValue = _Culture;
                }

                if (returnValue == "NOT_SET" || !(new string[] { "AR", "BG", "CS", "DA", "DE", "EL", "EN", "ES", "FI", "FR", "HU", "IT", "JA", "KO", "NL", "NO", "PL", "RO", "RU", "SV", "TH", "TR", "UK", "ZH", "PT-PT", "PT-BR" }).Contains(returnValue))
                {


                    // First two letters of the UI culture name, upper-cased: "de-AT" gives "DE".
                    // This list has plain "PT" where the first list has the two Portuguese
                    // variants, which the next branch splits.
                    string autoCalc = System.Globalization.CultureInfo.CurrentUICulture.Name.Substring(0, 2).ToUpper();
                    if ((new string[] { "AR", "BG", "CS", "DA", "DE", "EL", "EN", "ES", "FI", "FR", "HU", "IT", "JA", "KO", "NL", "NO", "PL", "RO", "RU", "SV", "TH", "TR", "UK", "ZH", "PT" }).Contains(autoCalc))
                    {

                        if (autoCalc == "PT")
                        {
                            string cult = System.Globalization.CultureInfo.CurrentUICulture.Name.ToUpper();

                            // The full name decides the variant: "pt-BR" gives "PT-BR", and any
                            // other Portuguese culture, such as "pt-AO", gives "PT-PT".
                            if (cult == "PT-BR")
                            {
                                autoCalc = "PT-BR";
                            }
                            else
                            {
                                autoCalc = "PT-PT"; // default if we don't know better is PT-PT
                            }
                        }
                        _Culture = autoCalc;
                        returnValue = autoCalc;
                    }
                    else
                    {
                        // A UI language outside the list, for example "fa-IR", falls back to
                        // English.
                        _Culture = "EN";
                        returnValue = "EN";
                    }
                }


                return returnValue;
            }
            set { _Culture = value; }
        }

        public SteamLaunchSetting[] _SteamLaunchSettings { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public List<SteamLaunchSetting> SteamLaunchSettings
        {
            get { return _SteamLaunchSettings.ToList(); }
            set { _SteamLaunchSettings = value.ToArray(); }
        }

        public double LocationTop { get; set; }
        public double LocationLeft { get; set; }
        public double LocationWidth { get; set; }
        public double LocationHeight { get; set; }

        public string[] _ProbeDetectionList { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public List<string> ProbeDetectionList
        {
            get { return _ProbeDetectionList.ToList(); }
            set { _ProbeDetectionList = value.ToArray(); }
        }

        public SerializableApplication[] _SteamGameList { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public List<SerializableApplication> SteamGameList
        {
            get { return _SteamGameList.ToList(); }
            set { _SteamGameList = value.ToArray(); }
        }

        public SerializableApplication[] _NonSteamGameList { get; set; }
        [System.Xml.Serialization.XmlIgnore]
        public List<SerializableApplication> NonSteamGameList
        {
            get { return _NonSteamGameList.ToList(); }
            set { _NonSteamGameList = value.ToArray(); }
        }

        public bool AutoStartProbeDetection { get; set; }
        public string StartupTab { get; set; }

        public bool StartOnBoot { get; set; }
        public bool ServiceManagement { get; set; }


        /// <summary>
        /// Any failure yields defaults rather than an error. A missing file or a wrong key decrypts
        /// to no bytes, and deserializing the empty text throws inside LoadEncrypted, which then
        /// returns null.
        /// </summary>
        public static Internal Load(string key, HyperThreadingInformation hyperThreadingInformation)
        {
            Internal tempIternal = null;
            try
            {
                tempIternal = LoadEncrypted<Internal>(SettingsFileName, key);
            }
            catch
            {
            }
            if (tempIternal == null)
            {
                tempIternal = new Internal(hyperThreadingInformation);
            }
            return tempIternal;
        }

        /// <summary>
        /// Failures are caught in the base class and never reach the caller; Load reads the file
        /// back only with the same key.
        /// </summary>
        public void Save(string key)
        {
            SaveEncrypted<Internal>(SettingsFileName, key);
        }

    }
}
