/*
 * Models one entry of the game lists for data binding. Property setters raise PropertyChanged, and
 * four commands route buttons to launching, favoriting, the launch-options dialog and removal.
 * ToSerializable and FromSerializable copy the same ten fields to and from the settings form.
 * Launch reads its Steam path and launch options from the shared ConfigManager, and ToggleFavorite
 * writes back through it.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Input;
using CpuCores.Config;
using Encryption;

namespace CpuCores.Steam
{
    /// <summary>
    /// A Steam game (with an AppID) or a program (without) in the game lists. No WPF type stands
    /// in its fields or signatures, so the list logic loads where WPF does not.
    /// </summary>
    public class GameInfo : INotifyPropertyChanged
    {
        private string displayName;
        private string imageLocation;
        private string largeImageLocation;
        private bool favorite;
        /// <summary>
        /// Backing field of hiddenByFilter, which GameList.HideByFilter sets.
        /// </summary>
        private bool hiddenByFilterValue;

        public GameInfo()
        {
            // Each command ignores its parameter and calls one member of this instance.
            LaunchCommand = new RelayCommand(_ => Launch());
            FavoriteCommand = new RelayCommand(_ => ToggleFavorite());
            OptionsCommand = new RelayCommand(_ => OpenOptions());
            RemoveCommand = new RelayCommand(_ => RemoveProgram());
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string AppID { get; set; }
        public string InstallLocation { get; set; }
        public string FilePath { get; set; }
        public bool ShowAsBlock { get; set; }
        public bool InstallationVerified { get; set; }
        /// <summary>
        /// SteamLibraryScanner sets these to the name and images it found; this class only copies
        /// them to and from the settings form.
        /// </summary>
        public string OriginalDisplayname { get; set; }
        public string OriginalImageLocation { get; set; }
        public string OriginalLargeImageLocation { get; set; }

        public ICommand LaunchCommand { get; private set; }
        public ICommand FavoriteCommand { get; private set; }
        public ICommand OptionsCommand { get; private set; }
        public ICommand RemoveCommand { get; private set; }

        public string DisplayName
        {
            get { return displayName; }
            // FullDisplayName just returns DisplayName, so it is notified too; without that, bound
            // views would keep showing the old text.
            set { displayName = value; OnPropertyChanged("DisplayName"); OnPropertyChanged("FullDisplayName"); }
        }

        public string FullDisplayName
        {
            get { return DisplayName; }
        }

        public string ImageLocation
        {
            get { return imageLocation; }
            set { imageLocation = value; OnPropertyChanged("ImageLocation"); }
        }

        public string LargeImageLocation
        {
            get { return largeImageLocation; }
            set { largeImageLocation = value; OnPropertyChanged("LargeImageLocation"); }
        }

        public bool Favorite
        {
            get { return favorite; }
            set { favorite = value; OnPropertyChanged("Favorite"); }
        }

        /// <summary>
        /// The string passed to OnPropertyChanged must match the property name exactly, lowercase h
        /// included, or bindings miss the change.
        /// </summary>
        public bool hiddenByFilter
        {
            get { return hiddenByFilterValue; }
            set { hiddenByFilterValue = value; OnPropertyChanged("hiddenByFilter"); }
        }

        public SerializableApplication ToSerializable()
        {
            // ShowAsBlock, InstallationVerified and hiddenByFilter are not copied, so after
            // FromSerializable they come back at their defaults.
            return new SerializableApplication()
            {
                AppID = AppID,
                DisplayName = DisplayName,
                ImageLocation = ImageLocation,
                LargeImageLocation = LargeImageLocation,
                FilePath = FilePath,
                InstallLocation = InstallLocation,
                Favorite = Favorite,
                OriginalDisplayname = OriginalDisplayname,
                OriginalImageLocation = OriginalImageLocation,
                OriginalLargeImageLocation = OriginalLargeImageLocation
            };
        }

        public static GameInfo FromSerializable(SerializableApplication serializableApplication)
        {
            // The object initializer runs the setters, but no PropertyChanged handler can be
            // attached yet, so nothing is notified.
            return new GameInfo()
            {
                AppID = serializableApplication.AppID,
                DisplayName = serializableApplication.DisplayName,
                ImageLocation = serializableApplication.ImageLocation,
                LargeImageLocation = serializableApplication.LargeImageLocation,
                FilePath = serializableApplication.FilePath,
                InstallLocation = serializableApplication.InstallLocation,
                Favorite = serializableApplication.Favorite,
                OriginalDisplayname = serializableApplication.OriginalDisplayname,
                OriginalImageLocation = serializableApplication.OriginalImageLocation,
                OriginalLargeImageLocation = serializableApplication.OriginalLargeImageLocation
            };
        }

        /// <summary>
        /// A Steam game starts through steam.exe with its stored launch options, a program from its
        /// own folder; the isolation then follows the processes under InstallLocation.
        /// </summary>
        public void Launch()
        {
            ProcessStartInfo startInfo;
            if (!string.IsNullOrEmpty(AppID))
            {
                ConfigManager configManager = ConfigManager.getInstance();
                // Uses the launch options stored for this AppID, if any; for example, AppID 440
                // with options "-novid" gives "-applaunch 440 -novid".
                SteamLaunchSetting launchSetting = configManager.Internal.SteamLaunchSettings.FirstOrDefault(_ => _.AppID == AppID);
                string arguments = "-applaunch " + AppID + (launchSetting != null ? " " + launchSetting.LaunchOptions : "");
                // Trim drops the trailing space left when the stored options are empty; steampath
                // is the folder SteamLibraryScanner stored at startup.
                startInfo = new ProcessStartInfo(Path.Combine(configManager.steampath, "steam.exe"), arguments.Trim());
            }
            else
            {
                // InstallLocation as the working directory makes relative paths in the program
                // resolve against its own folder.
                startInfo = new ProcessStartInfo(FilePath) { WorkingDirectory = InstallLocation };
            }
            new ProcessLauncher(InstallLocation, startInfo, null);
        }

        private void ToggleFavorite()
        {
            Favorite = !Favorite;
            // The flag is flipped first, so the settings store the new value under AppID.
            ConfigManager.getInstance().SetSteamGameFavorite(AppID, Favorite);
        }

        private void OpenOptions()
        {
            SteamLaunchOptions dialog = new SteamLaunchOptions(this);
            // Owner keeps the modal dialog above the main window.
            dialog.Owner = System.Windows.Application.Current.MainWindow;
            dialog.ShowDialog();
        }

        private void RemoveProgram()
        {
            ((MainWindow)System.Windows.Application.Current.MainWindow).RemoveNonSteamGame(this);
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Copying to a local prevents a NullReferenceException if the last subscriber is
            // removed on another thread between the check and the call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
