using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using CpuCores.Config;

namespace CpuCores
{
    public static class IconExtractor
    {
        /// <summary>
        /// Saves the executable's icon as icons\name.png in the program's application data folder
        /// and returns that path; a file that can't be read gives an empty path.
        /// </summary>
        public static string ExtractIconToCache(string exePath, string name)
        {
            try
            {
                string iconPath = PersistableObject.getFullPath(Path.Combine("icons", name + ".png"));
                Directory.CreateDirectory(Path.GetDirectoryName(iconPath));
                using (Icon icon = Icon.ExtractAssociatedIcon(exePath))
                using (Bitmap bitmap = icon.ToBitmap())
                {
                    bitmap.Save(iconPath, ImageFormat.Png);
                }
                return iconPath;
            }
            catch
            {
                return "";
            }
        }
    }
}
