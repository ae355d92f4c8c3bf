using System;
using System.Windows;
using CpuCores.Config;
using SteamClient;

namespace CpuCores.Authenticate
{
    /// <summary>
    /// Interaction logic for RegistrationWindow.xaml
    /// </summary>
    public partial class RegistrationWindow
    {
        private bool registered = false;
        private ConfigManager ConfigManager { get; set; }

        /// <summary>
        /// The main window has not been shown yet, so it does not own this dialog.
        /// </summary>
        public RegistrationWindow(MainWindow mainWindow)
        {
            ConfigManager = mainWindow.ConfigManager;
            InitializeComponent();
        }

        /// <summary>
        /// True at once when the signed-in Steam user owns this program; otherwise the dialog is
        /// shown and its outcome returned.
        /// </summary>
        public bool isValid()
        {
            registered = checkOwnership();
            if (!registered)
            {
                ShowDialog();
            }
            return registered;
        }

        private bool checkOwnership()
        {
            if (!SteamSession.OwnsApp(App.SteamID))
                return false;

            ConfigManager.steamUserId = SteamSession.UserId;
            ConfigManager.Internal.Username = SteamSession.UserName;
            ConfigManager.Internal.LastAuthentication = DateTime.Now;
            ConfigManager.Save();
            return true;
        }

        private void retry_button_click(object sender, RoutedEventArgs e)
        {
            registered = checkOwnership();
            if (registered)
                Close();
        }

        private void close_button_click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
