/*
 * Lets the user edit one game's Steam launch options, display name and image. Loading fills the
 * boxes from the given GameInfo and from the stored launch setting with the same AppID. Apply
 * writes the edited values into the config and that GameInfo, then passes the game to
 * UpdateStoredGame. Revert restores the game's original name and images through the same call.
 * Both apply and revert close the window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using CpuCores.Config;
using System.IO;
using Microsoft.Win32;

namespace CpuCores.Steam
{
    /// <summary>
    /// Interaction logic for SteamLaunchOptions.xaml
    /// </summary>
    public partial class SteamLaunchOptions 
    {
        private GameInfo GameInfo { get; set; }
        private ConfigManager ConfigManager { get; set; }

        public SteamLaunchOptions(GameInfo gi)
        {
            GameInfo = gi;
            ConfigManager = ConfigManager.getInstance();
            InitializeComponent();
        }

        private void window_loaded(object sender, RoutedEventArgs e)
        {
            try
            {
              // Shows the stored options for this AppID. The box stays empty when there is no
              // match or when the lookup throws.
              LaunchOptionsBox.Text = ConfigManager.Internal.SteamLaunchSettings.Any(_ => _.AppID == this.GameInfo.AppID) ? ConfigManager.Internal.SteamLaunchSettings.First(_=> _.AppID == this.GameInfo.AppID).LaunchOptions : "";
            }
            catch
            {
               LaunchOptionsBox.Text = "";
            }
            DisplayNameBox.Text = GameInfo.FullDisplayName;
            // The image box always starts empty. A blank box on apply leaves the current images
            // unchanged.
            ImageBox.Text = "";
            // Without an AppID there is nothing to key launch options on. These fields are locked,
            // and apply skips them as well.
            if (GameInfo.AppID == String.Empty)
            {
                LaunchOptionsBox.IsEnabled = false;
                DisplayNameBox.IsEnabled = false;
            }
        }

        private void apply_button_click(object sender, RoutedEventArgs e)
        {
            if (GameInfo.AppID != String.Empty)
            {
                // An existing entry is overwritten even when the trimmed text is empty. A new
                // entry is created only for non-blank text.
                if (ConfigManager.Internal.SteamLaunchSettings.Any(_ => _.AppID == this.GameInfo.AppID))
                {
                    ConfigManager.Internal.SteamLaunchSettings.First(_ => _.AppID == this.GameInfo.AppID).LaunchOptions = LaunchOptionsBox.Text.Trim();
                }
                else if (!string.IsNullOrWhiteSpace(LaunchOptionsBox.Text))
                {
                    // The settings are copied into a new list, extended, and assigned back, rather
                    // than added to in place.
                    List<SteamLaunchSetting> sls = new List<SteamLaunchSetting>(ConfigManager.Internal.SteamLaunchSettings);
                    sls.Add(new SteamLaunchSetting()
                                {
                                    AppID = this.GameInfo.AppID,
                                    LaunchOptions = LaunchOptionsBox.Text.Trim()
                                });
                    ConfigManager.Internal.SteamLaunchSettings = sls;
                }
                this.GameInfo.DisplayName = DisplayNameBox.Text;
            }

            if (!string.IsNullOrWhiteSpace(ImageBox.Text))
            {
                try
                {
                    // Only an existing file is taken, and that one path becomes both the normal
                    // and the large image.
                    if (File.Exists(ImageBox.Text))
                    {
                        this.GameInfo.ImageLocation = this.GameInfo.LargeImageLocation = ImageBox.Text;
                    }
                }
                catch (Exception)
                {
                }
            }

            // Runs even for a game without an AppID, so an image change still reaches the stored
            // game.
            ConfigManager.UpdateStoredGame(this.GameInfo);
            this.Close();
        }

        private void on_closing(object sender, CancelEventArgs e)
        {
        }

        private void image_button_click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.DefaultExt = ".png";
            dialog.Filter = "All image files|*.jpg;*.jpeg;*.png;*.gif|PNG Files (*.png)|*.png|JPG Files (*.jpg)|*.jpeg;*.jpg|GIF Files (*.gif)|*.gif";

            if (dialog.ShowDialog() == true)
            {
                ImageBox.Text = dialog.FileName;
            }
        }

        private void revert_button_click(object sender, RoutedEventArgs e)
        {
            // Each original is restored only when it is non-blank. Launch options and any
            // unapplied edits in the boxes are left untouched.
            if (!string.IsNullOrWhiteSpace(GameInfo.OriginalDisplayname))
            {
                GameInfo.DisplayName = GameInfo.OriginalDisplayname;
            }
            if (!string.IsNullOrWhiteSpace(GameInfo.OriginalImageLocation))
            {
                GameInfo.ImageLocation = GameInfo.OriginalImageLocation;
            }
            if (!string.IsNullOrWhiteSpace(GameInfo.OriginalLargeImageLocation))
            {
                GameInfo.LargeImageLocation = GameInfo.OriginalLargeImageLocation;
            }


            ConfigManager.UpdateStoredGame(GameInfo);
            this.Close();
        }
    }
}
