// Stand-in for MahApps.Metro's theme manager (the package registry here does not serve
// MahApps.Metro): the light and dark base themes, the accents that CpuCores offers, and the
// brushes that its windows use.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace MahApps.Metro
{
    public class AppTheme
    {
        public AppTheme(string name, Color background, Color text)
        {
            Name = name;
            Background = background;
            Text = text;
        }

        public string Name { get; private set; }
        public Color Background { get; private set; }
        public Color Text { get; private set; }
    }

    public class Accent
    {
        public Accent(string name, Color color)
        {
            Name = name;
            Color = color;
        }

        public string Name { get; private set; }
        public Color Color { get; private set; }
    }

    public static class ThemeManager
    {
        public static readonly IEnumerable<AppTheme> AppThemes = new[]
        {
            new AppTheme("BaseLight", Colors.White, Colors.Black),
            new AppTheme("BaseDark", Color.FromRgb(0x25, 0x25, 0x25), Colors.White)
        };

        public static readonly IEnumerable<Accent> Accents = new Dictionary<string, uint>
        {
            { "Steel", 0x647687 }, { "Red", 0xE51400 }, { "Green", 0x60A917 }, { "Blue", 0x1BA1E2 },
            { "Purple", 0x6459DF }, { "Orange", 0xFA6800 }, { "Lime", 0xA4C400 }, { "Emerald", 0x008A00 },
            { "Teal", 0x00ABA9 }, { "Cyan", 0x1BA1E2 }, { "Cobalt", 0x0050EF }, { "Indigo", 0x6A00FF },
            { "Violet", 0xAA00FF }, { "Pink", 0xF472D0 }, { "Magenta", 0xD80073 }, { "Crimson", 0xA20025 },
            { "Amber", 0xF0A30A }, { "Yellow", 0xE3C800 }, { "Brown", 0x825A2C }, { "Olive", 0x6D8764 },
            { "Mauve", 0x76608A }, { "Taupe", 0x87794E }, { "Sienna", 0xA0522D }
        }.Select(pair => new Accent(pair.Key, Color.FromRgb((byte)(pair.Value >> 16), (byte)(pair.Value >> 8), (byte)pair.Value))).ToList();

        /// <summary>
        /// Puts the accent's and the theme's brushes into the application's resources, where
        /// DynamicResource and SetResourceReference pick them up at once.
        /// </summary>
        public static void ChangeAppStyle(Application application, Accent accent, AppTheme theme)
        {
            application.Resources["AccentColorBrush3"] = new SolidColorBrush(Color.FromArgb(0x66, accent.Color.R, accent.Color.G, accent.Color.B));
            application.Resources["TextBrush"] = new SolidColorBrush(theme.Text);
            application.Resources["WindowBackgroundBrush"] = new SolidColorBrush(theme.Background);
        }
    }
}
