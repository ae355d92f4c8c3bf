using System.Drawing;
using System.IO;

namespace CpuCores
{
    internal static class ResourceIcons
    {
        /// <summary>
        /// The tray icon, embedded in the assembly as ccicon5.ico.
        /// </summary>
        public static Icon ccicon5
        {
            get
            {
                using (Stream stream = typeof(ResourceIcons).Assembly.GetManifestResourceStream("ccicon5.ico"))
                {
                    return new Icon(stream);
                }
            }
        }
    }
}
