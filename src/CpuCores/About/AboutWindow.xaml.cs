/*
 * Shows the about dialog bound to the shared settings' Internal object, puts the software version
 * into a label once the window has loaded, and saves the settings whenever the window closes.
 */
using System.ComponentModel;
using System.Windows;
using CpuCores.Config;

namespace CpuCores.About
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow
    {
        private ConfigManager ConfigManager { get; set; }

        public AboutWindow()
        {
            ConfigManager = ConfigManager.getInstance();
            // XAML bindings resolve against ConfigManager.Internal, the same object that the save
            // on closing writes out.
            DataContext = ConfigManager.Internal;
            InitializeComponent();
        }

        private void window_loaded(object sender, RoutedEventArgs e)
        {
            VersionLabel.Content = "v" + ConfigManager.Internal.SoftwareVersion;
        }

        private void on_closing(object sender, CancelEventArgs e)
        {
            ConfigManager.Save();
        }

        private void close_button_click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
