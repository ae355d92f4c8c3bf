using System;

namespace CpuCores.Config
{
    
    /// <summary>
    /// One entry in the Steam or non-Steam game lists. XmlSerializer needs the public parameterless
    /// constructor and the settable properties to round-trip it.
    /// </summary>
    [Serializable]
    public class SerializableApplication
    {
        public SerializableApplication()
        {
        }

        public string AppID { get; set; }

        public string DisplayName { get; set; }

        public string ImageLocation { get; set; }

        public string LargeImageLocation { get; set; }

        public string FilePath { get; set; }

        public string InstallLocation { get; set; }

        public bool Favorite { get; set; }

        public string OriginalDisplayname { get; set; }

        public string OriginalImageLocation { get; set; }

        public string OriginalLargeImageLocation { get; set; }
    }
}
