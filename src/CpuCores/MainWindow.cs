/*
 * Runs the main settings window of a tool that sets CPU core affinity and priority for games and
 * other processes, and keeps every option in ConfigManager.Internal. The constructor loads the
 * saved game lists, the language and the theme, then builds the UI only when checkRegistration
 * passes; otherwise it closes the window. A delegate that re-invokes itself moves games from
 * SteamLibraryScanner.GameQueue into GamesList on the UI thread, while separate threads rebuild
 * the process tab and poll running processes for names in ScanList. ProcessRunning,
 * ProbeScanRunning and scanThread are shared by the isolation, scanning and tab-styling code.
 * ShouldEnableUI stays false until the settings controls are filled, so selection handlers that
 * fire during setup do not write back to config. On close, saveStateAndRestoreProcesses saves the
 * window bounds and config, stops the worker threads, and resets the affinity and priority of
 * every process it can reach.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using MahApps.Metro;
using MahApps.Metro.Controls;
using System.Threading.Tasks;
using System.Reflection;
using CpuCores.XAML;
using CpuCores.Config;
using CpuCores.Authenticate;
using CpuCores.About;
using CpuCores.Steam;
using System.IO;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using Encryption;

namespace CpuCores
{

    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Read in setIsolationState, where it is one of the conditions that decide whether
        /// priorityGameCheckBox is enabled while isolation is off.
        /// </summary>
        private bool firstLoad = true;
        /// <summary>
        /// Flipped by CollapseToggleSettings; true means the settings dock panel is squeezed to a
        /// fixed 16-unit height.
        /// </summary>
        private bool TEMP_Collapse_Settings_Panel = false;
        /// <summary>
        /// Tray icon created in createNotifyIconBehaviour and disposed as the last step of
        /// saveStateAndRestoreProcesses.
        /// </summary>
        private System.Windows.Forms.NotifyIcon notifyIcon;

        /// <summary>
        /// Volatile so that threads other than the UI thread read the latest value;
        /// setIsolationState sets it and StopIsolation clears it, and ToggleScanning stops the
        /// probe scan while it is true.
        /// </summary>
        public volatile bool ProcessRunning = false;
        /// <summary>
        /// True from the moment ToggleScanning starts scanThread until it aborts it;
        /// ChangeActiveTab reads it to give the scan tab its own background.
        /// </summary>
        public volatile bool ProbeScanRunning = false;

        /// <summary>
        /// Merged once into the application resources in the constructor; a language change only
        /// swaps its Source, so every resource lookup that goes through the merged dictionaries
        /// picks up the new texts.
        /// </summary>
        private ResourceDictionary localizationResourceDictionary = new ResourceDictionary();

        // set once the window has been initialized
        private bool ShouldEnableUI = false;

        /// <summary>
        /// Static, so one overlay window is shared at class level; applyTheme closes the previous
        /// one before it creates a replacement.
        /// </summary>
        private static XAML.SpecialThemeWindow specialThemeWindow;

        /// <summary>
        /// Probe-scan worker running ScanForProcesses; null means no scan is active, and
        /// ToggleScanning decides whether to start or stop based on that null check.
        /// </summary>
        private Thread scanThread = null;

        /// <summary>
        /// Set only in the branch of loadHyperThreadingAndAMDInfo that matches the processor name
        /// string; loadCoreSelectStackPanel uses it to pick the label suffix for odd cores.
        /// </summary>
        private bool processorIsAMD = false;

        /// <summary>
        /// Wraps backgroundWork so BeginInvoke can run it on a thread-pool thread; backgroundWork
        /// calls BeginInvoke on this same delegate to schedule its next round.
        /// </summary>
        private RefreshDelegate BackgroundWorkerLoadGames;

        /// <summary>
        /// Singleton instance assigned first in the constructor; almost every handler reads or
        /// writes its Internal settings.
        /// </summary>
        private ConfigManager configManager;
        /// <summary>
        /// Steam games shown in both the list and the grid views; update_list_visibilities and
        /// sortGames replace the whole object with a freshly sorted copy.
        /// </summary>
        private GameList gamesList;
        /// <summary>
        /// Bound list for the process tab, only changed on the UI thread through Dispatcher.Invoke
        /// from updateProcessTab.
        /// </summary>
        private ProcessList processList;
        /// <summary>
        /// Held for a whole updateProcessTab run so that overlapping refreshes run one after
        /// another.
        /// </summary>
        private readonly object processTabLock = new object();
        /// <summary>
        /// Executables added by hand through Button_Select_Program_Click, sorted by display name
        /// when loaded.
        /// </summary>
        private GameList nonSteamGameList;

        // app ids which are already shown in the games list
        ConcurrentBag<String> AlreadyLoadedAppIds = new ConcurrentBag<string>();
        
        /// <summary>
        /// A height of 16 leaves only a strip of the panel visible; ClearValue removes that local
        /// value so layout sizes the panel again. The list items are refreshed afterwards so they
        /// are re-measured for the new available space.
        /// </summary>
        private void CollapseToggleSettings(object sender, MouseButtonEventArgs e)
        {
            TEMP_Collapse_Settings_Panel = !TEMP_Collapse_Settings_Panel;

            if (TEMP_Collapse_Settings_Panel)
                this.settingsDockPanel.Height = 16;
            else
                this.settingsDockPanel.ClearValue(HeightProperty);

            gamesListBox.Items.Refresh();
        }

        /// <summary>
        /// Uses the first CheckBox that FindChildren returns under the clicked Grid and flips it
        /// only when it is enabled. First throws if the grid holds no CheckBox. IsChecked is a
        /// bool?, and negating null gives null.
        /// </summary>
        private void ToggleChildCheckBox(object sender, MouseButtonEventArgs e)
        {
            if (((Grid)sender).FindChildren<CheckBox>(false).First().IsEnabled)
                ((Grid)sender).FindChildren<CheckBox>(false).First().IsChecked = !((Grid)sender).FindChildren<CheckBox>(false).First().IsChecked;
        }


        /// <summary>
        /// Plain wrapper over the configManager field, which the constructor fills from
        /// ConfigManager.getInstance().
        /// </summary>
        public ConfigManager ConfigManager
        {
            get { return configManager; }
            set { configManager = value; }
        }

        /// <summary>
        /// Built in the constructor with this window; backgroundWork reads its GameQueue,
        /// IsScanComplete and HasSteamGames to decide whether to keep polling.
        /// </summary>
        SteamLibraryScanner steamLibraryScanner;


        // list of found steam games
        public GameList GamesList
        {
            get { return gamesList; }
            set { gamesList = value; }
        }

        /// <summary>
        /// Wraps processList, which updateProcessTab clears and refills on the UI thread.
        /// </summary>
        public ProcessList ProcessList
        {
            get { return processList; }
            set { processList = value; }
        }

        /// <summary>
        /// Process names without the .exe extension, seeded from ProbeDetectionList; every add or
        /// delete copies the collection back into config and saves it.
        /// </summary>
        public ObservableCollection<string> ScanList { get; set; }
        /// <summary>
        /// Keyed by logical core index 0 to LogicalCores-1 and built by loadCoreSelectStackPanel;
        /// Core_Override_Update_Checked reads every key.
        /// </summary>
        private Dictionary<int, CheckBox> CoreOverrideCheckboxes { get; set; }
        /// <summary>
        /// Same indexing as CoreOverrideCheckboxes, for the stream-core panel.
        /// </summary>
        private Dictionary<int, CheckBox> TwitchCheckboxes { get; set; }

        /// <summary>
        /// Wraps nonSteamGameList, which Button_Select_Program_Click adds to and RemoveNonSteamGame
        /// removes from.
        /// </summary>
        public GameList NonSteamGameList
        {
            get { return nonSteamGameList; }
            set { nonSteamGameList = value; }
        }

        /// <summary>
        /// Set to true in both the first and the second branch of loadHyperThreadingAndAMDInfo, so
        /// it means the hyper-threading option is usable. setIsolationState requires it before
        /// enabling the hyper-threading checkbox.
        /// </summary>
        public bool ProcessorIsIntel { get; set; }

        /// <summary>
        /// The order matters here: config, lists, localization and theme are ready before
        /// InitializeComponent builds the XAML that binds to them, and processor detection must run
        /// before the core checkboxes are created.
        /// </summary>
        public MainWindow()
        {
            // Must come first, because every list and setting below is read from
            // ConfigManager.Internal.
            ConfigManager = ConfigManager.getInstance();

            // bind the user interface to this window
            DataContext = this;

            // Favorites come first, then games are ordered alphabetically by DisplayName;
            // update_list_visibilities and sortGames repeat the same ordering whenever they
            // rebuild the list.
            this.GamesList = new GameList(ConfigManager.Internal.SteamGameList.Select(serializableApplication => GameInfo.FromSerializable(serializableApplication)).OrderByDescending((GameInfo gameInfo) => gameInfo.Favorite).ThenBy((GameInfo gameInfo) => gameInfo.DisplayName).ToList(), GameListType.Steam, true);
            this.ProcessList = new ProcessList();
            // A copy of the saved list; edits to ScanList are written back by replacing
            // ProbeDetectionList with ScanList.ToList().
            this.ScanList = new ObservableCollection<string>(ConfigManager.Internal.ProbeDetectionList);
 
            // list if exe file app infos
            this.NonSteamGameList = new GameList(ConfigManager.Internal.NonSteamGameList.Select(serializableApplication => GameInfo.FromSerializable(serializableApplication)).OrderBy(_ => _.DisplayName).ToList(), GameListType.NonSteam, true);

            this.steamLibraryScanner = new SteamLibraryScanner(this);

            // The culture code forms the resource path; for example, Culture "DE" loads
            // /Resources/Localization-DE.xaml.
            localizationResourceDictionary.Source = new Uri(@"/Resources/Localization-" + ConfigManager.Internal.Culture + ".xaml", UriKind.Relative);

            System.Windows.Application.Current.Resources.MergedDictionaries.Add(localizationResourceDictionary);

            // At this point ShouldEnableUI is still false, so applyTheme only sets the MahApps
            // accent and base theme and does not open a special theme window yet.
            this.applyTheme(ConfigManager);

            // When the check fails, no UI is built and the window is closed right away.
            if (this.checkRegistration())
            {
                this.InitializeComponent();

                createNotifyIconBehaviour();

                // Saved bounds below zero are skipped by setWindowBounds, so the XAML defaults
                // stay in place for any value that was never saved.
                this.setWindowBounds(ConfigManager.Internal.LocationTop, ConfigManager.Internal.LocationLeft, ConfigManager.Internal.LocationHeight, ConfigManager.Internal.LocationWidth);

                /**
                 * Load and show the UI
                 */

                this.loadStartupTab();
                

                // The window is shown before the games load, so the list fills in while the window
                // is already visible.
                this.Show();



                /**
                 * Load games in the background
                 */

                BackgroundWorkerLoadGames = new RefreshDelegate(backgroundWork);
                // Starts the first round of backgroundWork on a pool thread; later rounds are
                // scheduled by backgroundWork itself.
                BackgroundWorkerLoadGames.BeginInvoke(null, null);

                /**
                 * Settings and processor information
                 */
                initializeSettingsInterface();
                // Runs before loadCoreSelectStackPanel because it sets processorIsAMD, which
                // chooses the label text for odd cores.
                loadHyperThreadingAndAMDInfo();
                // Creates the per-core checkboxes; the CheckBoxCoreOverride and
                // CheckBoxTwitchToggle setters loop over the dictionaries this fills.
                loadCoreSelectStackPanel();
                
                // From here on, the selection-changed handlers persist their values and applyTheme
                // may open a special theme window.
                this.ShouldEnableUI = true;

                // Applied again now that ShouldEnableUI is true, so a configured special theme
                // window is opened this time.
                applyTheme(ConfigManager);

                // if we are opened using the custom url schema
                if(!String.IsNullOrWhiteSpace(((CpuCores.App)System.Windows.Application.Current).StartAppId))
                {
                    // check if the game is known
                    GameInfo gameInfo = GamesList.FirstOrDefault(_ => _.AppID == ((CpuCores.App)System.Windows.Application.Current).StartAppId.Trim());

                    // run it with the specified settings
                    if (gameInfo != null)
                        gameInfo.Launch();
                }
            }
            else
            {
                this.Close();
            }
        }

        /**
         * Manage Tab
         */

        private void loadStartupTab()
        {
            // Default entry point used at startup; ToggleScanning calls the other overload with
            // false.
            loadStartupTab(true);
        }

        /// <summary>
        /// Maps the saved StartupTab string to a tab; "List" and any unknown value fall to the
        /// default list view. Every tab change writes StartupTab, so calling this later (as
        /// ToggleScanning does) re-selects the tab the user is on and repaints its highlight.
        /// </summary>
        private void loadStartupTab(bool enableTabSwitching = true)
        {
            switch(ConfigManager.Internal.StartupTab)
            {
                // A null panel makes ChangeActiveTab change only the tab highlight, so the games
                // panel visibility stays as it is.
                case "Grid":
                    changeActiveTab_App_View_TabDisplay(true, enableTabSwitching);
                    this.ChangeActiveTab(this.gamesViewTabGrid, null);
                    break;
                case "Scan":
                    changeActiveTab_Scan(null, null, enableTabSwitching);
                    break;
                case "Process":
                    changeActiveTab_Process(null, null, enableTabSwitching);
                    break;
                case "Run":
                    changeActiveTab_App_Run(null, null, enableTabSwitching);
                    break;
                default:
                    changeActiveTab_App_View_TabDisplay(false, enableTabSwitching);
                    this.ChangeActiveTab(this.gamesViewTabGrid, null);
                    break;
            }
        }

        /// <summary>
        /// Any value below zero counts as not set and keeps the current bound; for example, top -1
        /// leaves Top unchanged. A saved position that is truly negative, such as a window on a
        /// screen to the left of the primary one, is therefore skipped as well.
        /// </summary>
        private void setWindowBounds(double top = -1, double left = -1, double height = -1, double width = -1)
        {
            if(top >= 0)
                this.Top = top;
            if(left >= 0)
                this.Left = left;
            if(height >= 0)
                this.Height = height;
            if(width >= 0)
                this.Width = width;
        }

        /// <summary>
        /// Creates the tray icon and its menu. Show and Reset Position bring the window back to
        /// Normal state, Minimize to tray hides it, and Exit ends the application.
        /// </summary>
        private void createNotifyIconBehaviour()
        {
            this.notifyIcon = new System.Windows.Forms.NotifyIcon();
            this.notifyIcon.Icon = ResourceIcons.ccicon5;
            this.notifyIcon.Visible = true;
            this.notifyIcon.Text = "CPUCores";

            // A plain click on the icon restores the window, even after "Minimize to tray" has
            // hidden it.
            this.notifyIcon.Click += (sender, e) =>
            {
                this.Show();
                this.WindowState = WindowState.Normal;
            };

            System.Windows.Forms.ContextMenu nIcon_ContextMenu = new System.Windows.Forms.ContextMenu();
            nIcon_ContextMenu.MenuItems.Add("&Show").Click += (sender2, e2) =>
            {
                this.Show();
                this.WindowState = WindowState.Normal;
            };

            nIcon_ContextMenu.MenuItems.Add("&Minimize to tray").Click += (sender2, e2) =>
            {
                this.WindowState = WindowState.Minimized;
                this.Hide();
            };

            nIcon_ContextMenu.MenuItems.Add("&Reset Position").Click += (sender2, e2) =>
            {
                // Centres the window in the work area; for example, a work area 1920 wide starting
                // at 0 and a window 800 wide give Left = (1920 - 800) / 2 + 0 = 560.
                this.Left = ((SystemParameters.WorkArea.Width - this.Width) / 2) + SystemParameters.WorkArea.Left;
                this.Top = ((SystemParameters.WorkArea.Height - this.Height) / 2) + SystemParameters.WorkArea.Top;

                this.Show();
                this.WindowState = WindowState.Normal;
            };

            nIcon_ContextMenu.MenuItems.Add("E&xit").Click += (sender2, e2) =>
            {
                // Isolation is stopped before closing, so its UI state and the scan are reset
                // before saveStateAndRestoreProcesses resets affinity and priority.
                if (this.ProcessRunning)
                {
                    this.StopIsolation();
                }
                this.Close();
                // Saves the state and resets every reachable process to all cores and Normal
                // priority after the window is closed.
                this.saveStateAndRestoreProcesses();
            };

            this.notifyIcon.ContextMenu = nIcon_ContextMenu;
        }

        /// <summary>
        /// Fills the settings flyout from config while ShouldEnableUI is still false, so the
        /// selection changes made here do not write back. It finishes by starting the probe scan or
        /// setting the scan status label.
        /// </summary>
        private void initializeSettingsInterface()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            this.versionLabel.Content = "v" + version.Major + "." + version.Minor + "." + version.Build;

            // For a processor with 2 physical and 2 logical cores, the core-override label
            // switches to a separate resource text.
            if (ConfigManager.HyperThreadingInformation.LogicalCores == 2 && ConfigManager.HyperThreadingInformation.PhysicalCores == 2)
            {
                this.coreOverrideOffLabel.SetResourceReference(ContentProperty, "TEXT_SETTINGS_MANAGE_GAMES_2_CORES");
            }

            // Selects the combo item whose text equals the saved accent; ForEach leaves the last
            // match selected, and nothing is selected when no item matches.
            accentComboBox.Items.Cast<ComboBoxItem>().Where((comboBoxItem) => (string)comboBoxItem.Content == ConfigManager.Internal.MetroThemeAccent).ToList().ForEach((comboBoxItem) => accentComboBox.SelectedItem = comboBoxItem);
            baseThemeComboBox.Items.Cast<ComboBoxItem>().Where((comboBoxItem) => (string)comboBoxItem.Content == ConfigManager.Internal.MetroThemeBase).ToList().ForEach((comboBoxItem) => baseThemeComboBox.SelectedItem = comboBoxItem);

            foreach(KeyValuePair<string, string> keyValuePair in getAvailableCultures())
            {
                ComboBoxItem comboBoxItem = new ComboBoxItem();
                comboBoxItem.Content = keyValuePair.Key;

                languageComboBox.Items.Add(comboBoxItem);
            }
            // Finds the index of the saved culture code in the list. KeyValuePair compares by
            // value, so IndexOf works on a freshly built list. First throws if the saved Culture
            // is not in the list. Setting SelectedIndex fires ComboBox_Language_SelectionChanged,
            // which only reloads the resources here.
            languageComboBox.SelectedIndex = getAvailableCultures().IndexOf(getAvailableCultures().First(availableCulture => availableCulture.Value == ConfigManager.Internal.Culture));

            // Adds one item per valid special theme name and selects the one saved in config; the
            // selection handler ignores this while ShouldEnableUI is false.
            foreach (string validThemeString in XAML.SpecialThemeWindow.ValidThemeStrings)
            {
                ComboBoxItem comboBoxItem = new ComboBoxItem();
                comboBoxItem.Content = validThemeString;
                this.specialThemeComboBox.Items.Add(comboBoxItem);

                if (validThemeString == ConfigManager.Internal.SpecialTheme)
                    this.specialThemeComboBox.SelectedItem = comboBoxItem;
            }

            // Manual accent and base theme choices are editable only while no special theme is
            // active.
            bool specialThemeIsOff = ConfigManager.Internal.SpecialTheme == "None";
            this.themeApplyButton.IsEnabled = specialThemeIsOff;
            this.accentComboBox.IsEnabled = specialThemeIsOff;
            this.baseThemeComboBox.IsEnabled = specialThemeIsOff;

            if (ConfigManager.Internal.AutoStartProbeDetection)
            {
                // ToggleScanning(false) starts the scan thread because scanThread is still null at
                // this point.
                this.ToggleScanning(false);
            }
            else
            {
                this.setScanningContentPausedFoundScanning();
            }
        }

        /// <summary>
        /// Reads the registry description of processor 0 and takes one of three paths. A match in
        /// Identifier enables the hyper-threading option. Otherwise, a match in the name string
        /// switches the wording to SMT and sets both flags. Any other processor has the option
        /// turned off in config and its checkbox disabled. If the key or either value is missing,
        /// the cast or ToLower throws.
        /// </summary>
        private void loadHyperThreadingAndAMDInfo()
        {
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine)
            using (Microsoft.Win32.RegistryKey processor = key.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0"))
            {
                // Both strings are lowercased, so the Contains checks below are case-insensitive.
                string PROCESSOR_IDENTIFIER = ((string)processor.GetValue("Identifier")).ToLower();
                string PROCESSOR_IDENTIFIER_STRING = ((string)processor.GetValue("ProcessorNameString")).ToLower();

                if (PROCESSOR_IDENTIFIER.Contains("intel"))
                {
                    this.hyperThreadingLabel.Content = (string)FindResource("TEXT_SETTINGS_HYPERTHREADING_LABEL") + " (Intel CPU)";
                    this.ProcessorIsIntel = true;
                }
                else
                {
                    if(PROCESSOR_IDENTIFIER_STRING.Contains("ryzen"))
                    {
                        this.hyperThreadingLabel.Content = ((string)FindResource("TEXT_SETTINGS_HYPERTHREADING_LABEL") + " (AMD Ryzen CPU)").Replace("hyper-threading", (string)FindResource("TEXT_SETTINGS_HYPERTHREADING_LABEL_RYZEN"));
                        
                        // Renames the physical-core label suffix; the leading space in " HT" keeps
                        // the replace from touching other occurrences of those letters inside
                        // words.
                        this.coreLabelPhysical.Content = ((string)coreLabelPhysical.Content).Replace(" HT", " SMT");

                        // Set to true here as well, so the hyper-threading checkbox stays
                        // available for this processor family.
                        this.ProcessorIsIntel = true;

                        this.processorIsAMD = true;
                    }
                    else
                    {
                        this.hyperThreadingLabel.Content = (string)FindResource("TEXT_SETTINGS_HYPERTHREADING_LABEL") + " (AMD CPU: Option Disabled)";

                        // Writes false into config through the property, so a previously saved
                        // true value does not survive on this processor.
                        this.CheckBoxDisableHyperThreading = false;
                        this.disableHyperThreadingCheckBox.IsEnabled = false;
                        this.disableHyperThreadingCheckBox.IsChecked = false;
                        this.ProcessorIsIntel = false;
                    }
                }
            }
        }

        /// <summary>
        /// Builds one core-override checkbox and one stream-core checkbox for each logical core,
        /// after resizing the saved config arrays to the current core count.
        /// </summary>
        private void loadCoreSelectStackPanel()
        {
            // if none of the checkbox was manually enabled -> disable the control
            this.disableHyperThreadingCheckBox.IsEnabled = !this.ConfigManager.Internal.CoreOverrideToggle;
            // Core override and these two options exclude each other; the CheckBoxCoreOverride
            // setter applies the same six lines when the toggle changes.
            this.priorityGameCheckBox.IsEnabled = !this.ConfigManager.Internal.CoreOverrideToggle;
            this.coreOverrideOffLabel.Visibility = this.ConfigManager.Internal.CoreOverrideToggle ? Visibility.Collapsed : Visibility.Visible;
            this.coreOverrideOnLabel.Visibility = !this.ConfigManager.Internal.CoreOverrideToggle ? Visibility.Collapsed : Visibility.Visible;
            this.coreLabelPhysical.Visibility = this.ConfigManager.Internal.CoreOverrideToggle ? Visibility.Collapsed : Visibility.Visible;
            this.coreLabelLogical.Visibility = !this.ConfigManager.Internal.CoreOverrideToggle ? Visibility.Collapsed : Visibility.Visible;

            // A saved array of the wrong length is replaced by an all-false array; for example, a
            // config saved on a 4-thread machine and opened on 8 threads loses its selection and
            // starts from new bool[8].
            if(this.ConfigManager.Internal.CoreOverride == null || this.ConfigManager.Internal.CoreOverride.Length != this.ConfigManager.HyperThreadingInformation.LogicalCores)
                this.ConfigManager.Internal.CoreOverride = new bool[this.ConfigManager.HyperThreadingInformation.LogicalCores];

            if (this.ConfigManager.Internal.StreamCores == null || this.ConfigManager.Internal.StreamCores.Length != this.ConfigManager.HyperThreadingInformation.LogicalCores)
                this.ConfigManager.Internal.StreamCores = new bool[this.ConfigManager.HyperThreadingInformation.LogicalCores];

            // With hyper-threading, odd indexes are labelled as hyper-threaded cores, so cores 0
            // to 7 are shown as 0, 1 HT, 2, 3 HT and so on.
            bool hyperThreaded = ConfigManager.HyperThreadingInformation.HyperThreading;

            // initialize the dictionary
            this.CoreOverrideCheckboxes = new Dictionary<int, CheckBox>();
            this.TwitchCheckboxes = new Dictionary<int, CheckBox>();

            string hyperThreadedString = this.processorIsAMD ? (string)FindResource("TEXT_FLYOUT_CHECKBOX_CORE_HYPERTHREADED_RYZEN") : (string)FindResource("TEXT_FLYOUT_CHECKBOX_CORE_HYPERTHREADED");

            // for each logical core
            for (int i = 0; i < ConfigManager.HyperThreadingInformation.LogicalCores; ++i)
            {
                // create a checkbox
                CheckBox checkBox = new CheckBox();
                // IsChecked is set before the Checked and Unchecked handlers are attached, so
                // building the boxes does not rewrite the config array.
                checkBox.Name = "Core_Override_" + i;
                checkBox.IsChecked = this.ConfigManager.Internal.CoreOverride[i];
                checkBox.Content = "Core " + i + (hyperThreaded && i % 2 == 1 ? " " + hyperThreadedString : "");
                checkBox.Margin = new System.Windows.Thickness(20, 0, 0, 10);
                Binding binding = new Binding();
                // The binding source is the bool value at this moment, not the property, so it
                // does not track later changes; the CheckBoxCoreOverride setter assigns IsEnabled
                // directly instead.
                binding.Source = this.CheckBoxCoreOverride;
                BindingOperations.SetBinding(checkBox, System.Windows.UIElement.IsEnabledProperty, binding);

                checkBox.Checked += this.Core_Override_Update_Checked;
                checkBox.Unchecked += this.Core_Override_Update_Checked;

                this.CoreOverrideCheckboxes.Add(i, checkBox);

                this.coreOverridePanel.Children.Add(checkBox);


                CheckBox checkBox2 = new CheckBox();
                checkBox2.Name = "Twitch_Core_" + i;
                checkBox2.IsChecked = this.ConfigManager.Internal.StreamCores[i];
                checkBox2.Content = "Core " + i + (hyperThreaded && i % 2 == 1 ? " " + hyperThreadedString : "");
                checkBox2.Margin = new System.Windows.Thickness(20, 0, 0, 10);

                // Core 0, and core 1 when hyper-threading is on, are never offered for stream use;
                // CheckBoxTwitchToggle skips the same indexes. For example, with 8 hyper-threaded
                // logical cores, only cores 2 to 7 follow the toggle.
                if (i == 0 || (i == 1 && ConfigManager.HyperThreadingInformation.HyperThreading))
                    checkBox2.IsEnabled = false;
                else
                {
                    Binding binding2 = new Binding();
                    binding2.Source = this.CheckBoxTwitchToggle;
                    BindingOperations.SetBinding(checkBox2, System.Windows.UIElement.IsEnabledProperty, binding2);
                }

                checkBox2.Checked += this.Twitch_Core_Update_Checked;
                checkBox2.Unchecked += this.Twitch_Core_Update_Checked;

                this.TwitchCheckboxes.Add(i, checkBox2);


                this.twitchCorePanel.Children.Add(checkBox2);
            }
        }

        /// <summary>
        /// Any single change rewrites the whole StreamCores array from all checkboxes; an
        /// indeterminate (null) state is stored as false.
        /// </summary>
        private void Twitch_Core_Update_Checked(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < ConfigManager.HyperThreadingInformation.LogicalCores; ++i)
            {
                this.ConfigManager.Internal.StreamCores[i] = this.TwitchCheckboxes[i].IsChecked.GetValueOrDefault() && this.TwitchCheckboxes[i].IsChecked.HasValue;
            }
        }

        /// <summary>
        /// Same full rewrite for CoreOverride; because it loops to LogicalCores, it depends on the
        /// dictionary holding every index, which loadCoreSelectStackPanel provides.
        /// </summary>
        private void Core_Override_Update_Checked(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < ConfigManager.HyperThreadingInformation.LogicalCores; ++i)
            {
                this.ConfigManager.Internal.CoreOverride[i] = this.CoreOverrideCheckboxes[i].IsChecked.GetValueOrDefault() && this.CoreOverrideCheckboxes[i].IsChecked.HasValue;
            }
        }


        // check if the user registered the software
        private bool checkRegistration()
        {
            bool validated = false;

            if (ConfigManager.IsOverrideEnabled())
            {
                validated = true;
                int days = ConfigManager.GetCoreCount();
                AchievementUnlocker.Unlock(days);

                return true;
            }
            if (!validated)
            {
                Authenticate.RegistrationWindow registrationWindow = new RegistrationWindow(this);

                bool valid = registrationWindow.isValid();
                registrationWindow.Close();
                return valid;
            }
            return false;
        }

        /**
         * About Window Dialog
         */

        // show the about window on startup
        internal void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // show the about window
            if (!ConfigManager.Internal.DisableAboutWindowOnLaunch)
            {
                // The one-second delay runs on the thread pool, so the dialog must be opened
                // through Dispatcher.Invoke; the about window is modal and owned by this window.
                Task.Delay(1000).ContinueWith(t => this.Dispatcher.Invoke(() =>
                        this.openAboutWindow()
                ));
            }
        }

        /**
         * Background thread to load games only after the system is ready
         */
        private void backgroundWork()
        {
            // Seeds the known ids from the games loaded from config, so queued games that are
            // already listed only get marked as verified instead of being added twice.
            if (AlreadyLoadedAppIds.IsEmpty)
                foreach (var gameInfo in GamesList)
                    AlreadyLoadedAppIds.Add(gameInfo.AppID);


            // A finished scan that found no games ends the loop without removing anything, so
            // games loaded from config stay listed.
            if (steamLibraryScanner.IsScanComplete && !steamLibraryScanner.HasSteamGames)
                return;

            // BeginInvoke does not wait, so the count check below may still see an item that this
            // pending dequeue is about to take; the loop then just runs one extra round.
            this.Dispatcher.BeginInvoke((Action)(() => searchForMoreGames()));

            if (steamLibraryScanner.GameQueue.Count <= 0 && steamLibraryScanner.IsScanComplete)
            {
                // Only runs once the queue is drained and the scan is complete, so every game
                // found in this session has had a chance to be marked verified.
                update_remove_unverified_games_Show_Games();
                return;
            }

            // Rebuilds and re-sorts the whole list each round; this is the step that makes newly
            // dequeued games appear in sorted order.
            update_list_visibilities();

            Thread.Sleep(50);
            BackgroundWorkerLoadGames.BeginInvoke(null, null); // call me again to check the gamesList Queue for new Games
        }

        // add new aquired games to the ui
        private void searchForMoreGames()
        {
            GameInfo info_out;

            if (steamLibraryScanner.GameQueue.TryDequeue(out info_out))
            {
                // if the game is in the xml file
                if (!AlreadyLoadedAppIds.Contains(info_out.AppID))
                {
                    AlreadyLoadedAppIds.Add(info_out.AppID);


                    info_out.InstallationVerified = true;
                    this.GamesList.Add(info_out);


                    // update search count message
                    this.gamesCountLabel.Content =  GamesList.Count(_ => !_.hiddenByFilter).ToString() + " of " + GamesList.Count.ToString() + " shown";
                }
                else
                {
                    // Looks the entry up again in GamesList, because info_out is a new object from
                    // the scanner and not the one shown in the list.
                    GameInfo gameInfo = GamesList.FirstOrDefault(_ => _.AppID == info_out.AppID);
                    gameInfo.InstallationVerified = true;
                }
            }
        }

        // remove games, which are no more installed
        private void update_remove_unverified_games_Show_Games()
        {
            // Invoke blocks the pool thread until the UI work is done, so the list is final before
            // backgroundWork returns.
            this.Dispatcher.Invoke((Action)(() =>
            {
                // ToList takes a snapshot first, because removing items from the list while
                // enumerating it would throw.
                foreach (GameInfo gameInfo in this.GamesList.Where((GameInfo gameInfo) => !gameInfo.InstallationVerified).ToList())
                {
                    this.GamesList.RemoveItem(gameInfo);
                }

                // Already on the UI thread here, so the Dispatcher.Invoke inside
                // update_list_visibilities runs its body directly.
                update_list_visibilities();
            }));
        }

        /// <summary>
        /// Same rebuild as sortGames, but marshalled to the UI thread so it can be called from
        /// backgroundWork.
        /// </summary>
        private void update_list_visibilities()
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                this.GamesList = new GameList(this.GamesList.OrderByDescending((GameInfo gameInfo) => gameInfo.Favorite).ThenBy((GameInfo gameInfo) => gameInfo.DisplayName).ToList(), GameListType.Steam, true);

                // Setting ItemsSource to null first makes both list boxes fully rebind to the new
                // GamesList object.
                this.gamesListBox.ItemsSource = null;
                this.gamesListBox.ItemsSource = this.GamesList;

                this.gamesGridListBox.ItemsSource = null;
                this.gamesGridListBox.ItemsSource = this.GamesList;
            }));
        }

        /// <summary>
        /// Hides entries by the search text and fills the localized count message, which holds two
        /// '#' placeholders.
        /// </summary>
        private void update_search_filter(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            this.GamesList.HideByFilter(this.searchTextBox.Text);

            string message = (string)System.Windows.Application.Current.FindResource("TEXT_FILTER_MESSAGE");

            int firstIndex = message.IndexOf('#'),
                secondIndex = message.IndexOf('#', firstIndex + 1);

            // Replaces the first '#' with the visible count and the second with the total; for
            // example, "# of # shown" with 3 of 10 visible becomes "3 of 10 shown". If the text
            // holds fewer than two '#', Substring throws.
            message = message.Substring(0, firstIndex) + this.GamesList.Where((GameInfo gameInfo) => !gameInfo.hiddenByFilter).Count().ToString() + message.Substring(firstIndex + 1, secondIndex - firstIndex - 1) + this.GamesList.Count.ToString() + message.Substring(secondIndex + 1);

            this.gamesCountLabel.Content = message;
        }

        /**
         * Navigation Bar Methods
         */

        private void changeActiveTab_App_View_TabDisplay(bool grid, bool enableTabSwitching = true)
        {
            // Only one of the two list boxes is visible at a time, and the choice is saved as the
            // startup tab.
            this.gamesListBox.Visibility = grid ? Visibility.Collapsed : Visibility.Visible;
            this.gamesGridListBox.Visibility = grid ? Visibility.Visible : Visibility.Collapsed;

            this.ConfigManager.Internal.StartupTab = grid ? "Grid" : "List";
        }

        /// <summary>
        /// Rebuilds GamesList with favorites first and then by DisplayName, and rebinds both views;
        /// it must run on the UI thread.
        /// </summary>
        private void sortGames()
        {
            this.GamesList = new GameList(this.GamesList.OrderByDescending((GameInfo gameInfo) => gameInfo.Favorite).ThenBy((GameInfo gameInfo) => gameInfo.DisplayName).ToList(), GameListType.Steam, true);

            this.gamesListBox.ItemsSource = null;
            this.gamesListBox.ItemsSource = this.GamesList;

            this.gamesGridListBox.ItemsSource = null;
            this.gamesGridListBox.ItemsSource = this.GamesList;
        }

        private void ToggleButton_App_View_Click(object sender, RoutedEventArgs e)
        {
            changeActiveTab_App_View(sender, e);

        }

        /// <summary>
        /// Re-sorts each time the games tab is opened and saves "List" or "Grid" depending on which
        /// list box is currently visible.
        /// </summary>
        private void changeActiveTab_App_View(object sender, RoutedEventArgs e, bool enableTabSwitching = true)
        {
            this.ChangeActiveTab(this.gamesViewTabGrid, this.listViewPanel);
            this.sortGames();
            this.ConfigManager.Internal.StartupTab = this.gamesListBox.Visibility == System.Windows.Visibility.Visible ? "List" : "Grid";
        }

        private void ToggleButton_App_Run_Click(object sender, RoutedEventArgs e)
        {
            changeActiveTab_App_Run(sender, e);
        }

        private void changeActiveTab_App_Run(object sender, RoutedEventArgs e, bool enableTabSwitching = true)
        {
            this.ChangeActiveTab(this.runTabGrid, this.runPanel);

            this.ConfigManager.Internal.StartupTab = "Run";
        }

        private void ToggleButton_Process_Click(object sender, RoutedEventArgs e)
        {
            changeActiveTab_Process(sender, e);
        }

        /// <summary>
        /// Re-reads the running processes every time the process tab is opened.
        /// </summary>
        private void changeActiveTab_Process(object sender, RoutedEventArgs e, bool enableTabSwitching = true)
        {
            this.ChangeActiveTab(this.processTabGrid, this.processPanel);

            this.ConfigManager.Internal.StartupTab = "Process";

            this.refreshProcessTab();
        }

        private void ToggleButton_Scan_Click(object sender, RoutedEventArgs e)
        {
            changeActiveTab_Scan(sender, e);
        }

        private void changeActiveTab_Scan(object sender, RoutedEventArgs e, bool enableTabSwitching = true)
        {
            this.ChangeActiveTab(this.scanTabGrid, this.scanPanel);

            this.ConfigManager.Internal.StartupTab = "Scan";
        }

        /**
         * Change active tab styling
         */

        public void ChangeActiveTab(Grid button, UIElement tab)
        {
            this.gamesViewTabGrid.Background = System.Windows.Media.Brushes.Transparent;
            this.runTabGrid.Background = System.Windows.Media.Brushes.Transparent;
            this.processTabGrid.Background = System.Windows.Media.Brushes.Transparent;
            this.scanTabGrid.Background = System.Windows.Media.Brushes.Transparent;

            button.SetResourceReference(Panel.BackgroundProperty, "AccentColorBrush3");

            // restore scan color
            if(this.ProbeScanRunning)
                this.scanTabGrid.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 0, 191, 0));

            if (tab != null)
            {
                this.listViewPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.runPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.processPanel.Visibility = System.Windows.Visibility.Collapsed;
                this.scanPanel.Visibility = System.Windows.Visibility.Collapsed;
                tab.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /**
         * Show Runtime Programm
         */

        private void refreshProcessTab()
        {
            // One refresh at a time, so two never clear and fill the list together.
            Thread th = new Thread(delegate () { lock (this.processTabLock) this.updateProcessTab(); });
            th.IsBackground = true;
            th.Start();
        }

        /// <summary>
        /// Runs in three phases: clear the list and show the loading panel, group the running
        /// processes by name off the UI thread, then resolve owner and icon per group and add each
        /// one to the bound list as soon as it is ready.
        /// </summary>
        private void updateProcessTab()
        {
            this.Dispatcher.Invoke((Action)(() => // remove all List Items
            {
                this.ProcessList.Clear();
                this.loadingPanel.Visibility = Visibility.Visible;
            }));


            // A snapshot of processes; any that exit or deny access while being read are skipped
            // by the empty catch blocks.
            Process[] procs = Process.GetProcesses();
            string[] filter = { "SYSTEM", "SERVICE" }; // processes of these owners are not listed
            var processes = new ProcessList();

            foreach (Process process in procs)
            {
                try
                {
                    bool show = true;

                    // do not display processes related to cpucores
                    if (process.ProcessName.ToLower() == "cpucores" || process.ProcessName.ToLower() == "cpucore-launcher")
                        show = false;

                    if (show)
                    {
                        // merge multiple processes of the same type
                        if (processes.Where(_ => _.ProcessName.ToLower() == process.ProcessName.ToLower()).Count() > 0)
                        {
                            processes.Where(_ => _.ProcessName.ToLower() == process.ProcessName.ToLower()).First().Ids.Add(process.Id);
                        }
                        else
                        {
                            var processesObject = new ProcessListObject(process);
                            processes.Add(processesObject);
                        }
                    }
                }
                catch
                {
                    // empty on purpose
                }
            }

            // Sorted before any item reaches the UI, so the list fills in alphabetical order.
            processes = new ProcessList(processes.OrderBy(_ => _.DisplayName).ToList());

            this.Dispatcher.Invoke((Action)(() =>
            {
                // The loading panel is hidden before owners and icons are resolved, because
                // entries are added one by one from here on.
                this.loadingPanel.Visibility = Visibility.Collapsed;
            }));


            foreach (var processListObject in processes)
            {
                try
                {
                    // get the owner and skip him, so we do not get error messages
                    string owner = ProcessOwnerLookup.GetProcessOwner(processListObject.Ids.FirstOrDefault());
                    
                    bool show = true;
                    foreach (string filteredProcess in filter)
                    {
                        // Case-sensitive substring match against both filter words; a null owner
                        // throws, and the catch drops that entry.
                        if (owner.Contains(filteredProcess))
                        {
                            show = false;
                        }
                    }

                    if (show)
                    {
                        // The icon is extracted on this background thread, so the UI thread only
                        // has to add the finished object.
                        processListObject.Icon = IconExtractor.ExtractIconToCache(processListObject.Path, processListObject.ProcessName);

                        this.Dispatcher.Invoke((Action)(() =>
                        {
                            this.ProcessList.Add(processListObject);
                        }));
                    }
                }
                catch
                {
                    // empty on purpose
                }
            }
        }

        /**
         * Change howto play games list and nonsteam game list
         */

        private void ToggleButton_App_View_Grid_Click(object sender, RoutedEventArgs e)
        {
            changeActiveTab_App_View_TabDisplay(true);
        }

        private void ToggleButton_App_View_List_Click(object sender, RoutedEventArgs e)
        {
            changeActiveTab_App_View_TabDisplay(false);
        }

        /**
         * Dialog Section
         */

        private void Label_Click_AboutWindow(object sender, MouseButtonEventArgs e)
        {
            this.openAboutWindow();
        }

        /// <summary>
        /// Modal and owned by this window, so it blocks until the dialog closes.
        /// </summary>
        private void openAboutWindow()
        {
            About.AboutWindow dialog = new CpuCores.About.AboutWindow();
            dialog.Owner = this;
            dialog.ShowDialog();
        }

        private void MainWindow_OnClosing(object sender, CancelEventArgs e)
        {
            saveStateAndRestoreProcesses();
        }

        /// <summary>
        /// Saves the window bounds and config, stops the background threads, and resets every
        /// reachable process. In Minimized state the saved bounds are left as they were; in
        /// Maximized state RestoreBounds is saved, so the next start opens at the normal size.
        /// </summary>
        private void saveStateAndRestoreProcesses()
        {
            // Minimized, Normal or Maximized
            if (this.WindowState == System.Windows.WindowState.Normal)
            {
                ConfigManager.Internal.LocationTop = this.Top;
                ConfigManager.Internal.LocationLeft = this.Left;
                ConfigManager.Internal.LocationHeight = this.Height;
                ConfigManager.Internal.LocationWidth = this.Width;
            }
            else if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                ConfigManager.Internal.LocationTop = this.RestoreBounds.Top;
                ConfigManager.Internal.LocationLeft = this.RestoreBounds.Left;
                ConfigManager.Internal.LocationHeight = this.RestoreBounds.Height;
                ConfigManager.Internal.LocationWidth = this.RestoreBounds.Width;
            }

            // Save Settings
            ConfigManager.Save();

            if (scanThread != null)
            {
                // Aborts the probe scan so it cannot launch a new isolation while processes are
                // being reset.
                scanThread.Abort();
                scanThread = null;
            }

            ((CpuCores.App)System.Windows.Application.Current).ExitProcessThread = true;

            // Only a thread whose state is exactly Running is aborted; a thread that is sleeping
            // or waiting at that moment is in a different state and is not aborted here.
            if (ConfigManager.ProcessBackgroundThread != null && ConfigManager.ProcessBackgroundThread.ThreadState == System.Threading.ThreadState.Running)
                ConfigManager.ProcessBackgroundThread.Abort();

            // Undo any changes peformed by CPUCores
            IntPtr mask = AffinityMaskCalculator.GetAllCoresMask(ConfigManager.HyperThreadingInformation);

            // Every process gets the all-cores mask and Normal priority, whatever its earlier
            // settings were. Each step has its own try, so if setting the affinity is denied, the
            // priority is still set.
            foreach (Process process in Process.GetProcesses())
            {
                try
                {
                    process.ProcessorAffinity = mask;
                }
                catch
                {
                    // empty on purposely
                }

                try
                {
                    process.PriorityClass = ProcessPriorityClass.Normal;
                }
                catch
                {
                    // empty on purposely
                }
            }

            // Removes the tray icon; this is the last step.
            this.notifyIcon.Dispose();
        }
        /// <summary>
        /// The undo call ends in StopIsolation, which can start the scan thread through
        /// ToggleScanning(false). ToggleScanning(true) then stops it again, so this button always
        /// leaves probe scanning off.
        /// </summary>
        private void Button_Click_Undo_Isolate_OS(object sender, RoutedEventArgs e)
        {
            this.Button_Undo_Isolate_Non_Steam_Games();

            this.ToggleScanning(true);
        }

        /// <summary>
        /// Unchecks the run-in-background option, resets every reachable process to all cores and
        /// Normal priority, raises ExitProcessThread and returns the UI to the idle state.
        /// </summary>
        private void Button_Undo_Isolate_Non_Steam_Games()
        {
            // reset state in UI
            this.runInBackgroundCheckBox.IsChecked = false;

            // Undo isolation
            IntPtr mask = AffinityMaskCalculator.GetAllCoresMask(ConfigManager.HyperThreadingInformation);

            foreach (Process process in Process.GetProcesses())
            {
                try
                {
                    process.ProcessorAffinity = mask;
                }
                catch
                {
                    // empty on purposely
                }

                try
                {
                    process.PriorityClass = ProcessPriorityClass.Normal;
                }
                catch
                {
                    // empty on purposely
                }
            }

            // stop the process management thread
            ((CpuCores.App)System.Windows.Application.Current).ExitProcessThread = true;

            this.StopIsolation();
        }

        /// <summary>
        /// Re-enables the controls, clears ProcessRunning, asks WPF to re-query command states, and
        /// then resumes probe scanning if no scan thread exists.
        /// </summary>
        internal void StopIsolation()
        {
            this.setIsolationState(false);

            this.ProcessRunning = false;

            // refresh label color
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();

            // Starts the scan when scanThread is null; if the thread exists, it is stopped only
            // when ScanList is empty, because ProcessRunning is already false.
            this.ToggleScanning(false);
        }

        internal void StartIsolation()
        {
            this.setIsolationState(true);
        }

        /// <summary>
        /// Disables the settings that cannot change during isolation and updates the status
        /// rectangle. The hyper-threading checkbox also needs ProcessorIsIntel and core override
        /// off, and the priority checkbox needs firstLoad and core override off.
        /// </summary>
        private void setIsolationState(bool isRunning)
        {
            this.selectProgramButton.IsEnabled = !isRunning;
            this.disableHyperThreadingCheckBox.IsEnabled = !isRunning && this.ProcessorIsIntel && !this.CheckBoxCoreOverride;
            this.serviceManagementCheckBox.IsEnabled = !isRunning;
            this.manageSteamGamesCheckBox.IsEnabled = !isRunning;
            this.nonGameShiftCheckBox.IsEnabled = !isRunning;
            this.priorityGameCheckBox.IsEnabled = !isRunning && this.firstLoad && !this.CheckBoxCoreOverride;
            this.processStartButton.IsEnabled = !isRunning;
            this.ProcessRunning = isRunning;

            SolidColorBrush RED_COLOR = (SolidColorBrush)new BrushConverter().ConvertFrom("#FFA90E00");
            SolidColorBrush GREEN_COLOR = (SolidColorBrush)new BrushConverter().ConvertFrom("#FF477D11");

            // Chooses the contrast brush for the running state: GREEN_COLOR for an accent in this
            // list, RED_COLOR for any other accent.
            bool colorIsDefault = new string[] { "Crimson", "Magenta", "Orange", "Pink", "Red", "Violet" }.Contains(this.ConfigManager.Internal.MetroThemeAccent);

            if (isRunning)
                this.osIsolateRectangle.Fill = colorIsDefault ? GREEN_COLOR : RED_COLOR;
            else
                this.osIsolateRectangle.SetResourceReference(System.Windows.Shapes.Shape.FillProperty, "TextBrush");

            this.setScanningContentPausedFoundScanning();
        }

        private void Button_Reset_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // File.Delete does not throw for a missing file, so the message also appears when
                // nothing was deleted; a missing directory throws and no message is shown.
                File.Delete(Path.Combine(ConfigManager.steampath, "config", "config.vdf"));
                System.Windows.MessageBox.Show((string)System.Windows.Application.Current.FindResource("TEXT_POPUP_STEAM_RESET"), (string)System.Windows.Application.Current.FindResource("TITLE_POPUP_STEAM_RESET"));
            }
            catch { }
        }

        /// <summary>
        /// Open File Dialog to custom add an exe file to the application launch list
        /// </summary>
        private void Button_Select_Program_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "Executable Files (.exe)|*.exe";
            openFileDialog.FilterIndex = 1;
            openFileDialog.Multiselect = false;
            openFileDialog.CheckFileExists = true;
            openFileDialog.AddExtension = true;
            openFileDialog.AutoUpgradeEnabled = true;
            openFileDialog.Title = "Select Game";

            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string[] selectedFiles = openFileDialog.FileNames;

                if (selectedFiles.Length > 0)
                {
                    if (File.Exists(selectedFiles[0]))
                    {
                        FileInfo fileInfo = new FileInfo(selectedFiles[0]);
                        
                        var gameInfo = new GameInfo()
                        {
                            AppID = string.Empty,
                            DisplayName = Path.GetFileNameWithoutExtension(selectedFiles[0]),
                            LargeImageLocation = IconExtractor.ExtractIconToCache(selectedFiles[0], Path.GetFileNameWithoutExtension(selectedFiles[0])),
                            InstallLocation = Path.GetDirectoryName(selectedFiles[0]),
                            FilePath = fileInfo.FullName,
                            ShowAsBlock = true
                        };

                        // Records the starting name and image in the Original fields before the
                        // entry is added to the list.
                        gameInfo.OriginalDisplayname = gameInfo.FullDisplayName;
                        gameInfo.OriginalLargeImageLocation = gameInfo.OriginalImageLocation = gameInfo.LargeImageLocation;

                        this.NonSteamGameList.Add(gameInfo);
                    }
                }
            }
        }


        private void Button_Click_Steam_Config(object sender, RoutedEventArgs e)
        {
            Steam.SteamConfig dialog = new CpuCores.Steam.SteamConfig();
            dialog.Owner = this;
            dialog.ShowDialog();
        }

        private void Button_Whitelist_Config_Click(object sender, RoutedEventArgs e)
        {
            Steam.WhitelistConfig dialog = new Steam.WhitelistConfig();
            dialog.Owner = this;
            dialog.ShowDialog();
        }


        /**
         * Open Advanced Section Flyout
         */

        private void Button_Open_Advanced_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the first flyout declared on the window; if that item is not a Flyout, the
            // click does nothing.
            Flyout advancedFlyout = this.Flyouts.Items[0] as Flyout;

            if (advancedFlyout == null)
                return;

            advancedFlyout.IsOpen = !advancedFlyout.IsOpen;
        }

        // enable buttons when processes are selected
        private void ProcessList_Selection_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Counts process ids, not list entries; for example, two selected entries with 3 and 1
            // ids give 4, which replaces '#' in the label text.
            int amount = ((System.Windows.Controls.ListBox)sender).SelectedItems.Cast<ProcessListObject>().Sum((ProcessListObject processListObject) => processListObject.Ids.Count);

            string labelTemplate = (string)System.Windows.Application.Current.FindResource("TEXT_BTN_PROCESS_LABEL");
            labelTemplate = labelTemplate.Replace("#", amount.ToString());

            this.processSelectionLabel.Content = labelTemplate;
        }

        private void Button_Process_Start_Click(object sender, RoutedEventArgs e)
        {
            // Collects the ids of all selected entries into one array and passes it as the third
            // argument to a new ProcessLauncher.
            List<ProcessListObject> processListObjects = this.processListBox.SelectedItems.Cast<ProcessListObject>().ToList();

            List <int> processIDs = new List<int>();
            foreach(ProcessListObject processListObject in processListObjects)
            {
                processIDs.AddRange(processListObject.Ids);
            }

            new ProcessLauncher("", null, processIDs.ToArray());
        }

        private void Button_Process_Refresh_Click(object sender, RoutedEventArgs e)
        {
            this.refreshProcessTab();
        }

        private void RunInBackground_Handler(object sender, RoutedEventArgs e)
        {
            // Checked starts a ProcessLauncher with no process ids; unchecked (or indeterminate)
            // undoes the isolation.
            if (((CheckBox)sender).IsChecked.GetValueOrDefault() && ((CheckBox)sender).IsChecked.HasValue)
            {
                new ProcessLauncher("", null, null);
            }
            else
                Button_Undo_Isolate_Non_Steam_Games();
        }

        private void StartOnBoot_Handler(object sender, RoutedEventArgs e)
        {
            // Checked writes the autostart entry; any other state deletes it.
            if (((CheckBox)sender).IsChecked.GetValueOrDefault() && ((CheckBox)sender).IsChecked.HasValue)
                this.StartOnBootMethod(false);
            else
                this.StartOnBootMethod(true);
        }

        /// <summary>
        /// Adds or removes a value named "CPUCores" under the current user's Run key, pointing at
        /// this assembly's location. DeleteValue with false does not throw if the value is absent,
        /// and any other failure, such as a missing key giving null, is swallowed.
        /// </summary>
        private void StartOnBootMethod(bool delete)
        {
            try
            {
                RegistryKey key = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);

                if (delete)
                {
                    key.DeleteValue("CPUCores", false);
                }
                else
                {
                    key.SetValue("CPUCores", Assembly.GetExecutingAssembly().Location);
                }
                key.Close();
            }
            catch { }
        }

        /***********
         * Getter and Setter
         */

        // initialize settings page
        public bool CheckBoxDisableHyperThreading
        {
            get { return ConfigManager.Internal.DisableHyperThreading; }
            set { ConfigManager.Internal.DisableHyperThreading = value; }
        }

        public bool CheckBoxPriorityGame
        {
            get { return ConfigManager.Internal.SetGamePriority; }
            set { ConfigManager.Internal.SetGamePriority = value; }
        }

        public bool CheckBoxNonGameProcessCoreShift
        {
            get { return ConfigManager.Internal.NonGameProcessCoreShift; }
            set { ConfigManager.Internal.NonGameProcessCoreShift = value; }
        }

        public bool CheckBoxServiceManagement
        {
            get { return ConfigManager.Internal.ServiceManagement; }
            set { ConfigManager.Internal.ServiceManagement = value; }
        }

        public bool CheckBoxManageSteamGames
        {
            get { return ConfigManager.Internal.SteamGameCoreShift; }
            set { ConfigManager.Internal.SteamGameCoreShift = value; }
        }

        public bool CheckBoxCoreOverride
        {
            get { return ConfigManager.Internal.CoreOverrideToggle; }
            // Besides storing the toggle, it enables or disables every per-core checkbox and
            // repeats the label and option changes that loadCoreSelectStackPanel makes at startup.
            set
            {
                ConfigManager.Internal.CoreOverrideToggle = value;

                foreach (KeyValuePair<int, CheckBox> keyValuePair in this.CoreOverrideCheckboxes)
                {
                    keyValuePair.Value.IsEnabled = this.ConfigManager.Internal.CoreOverrideToggle;
                }

                // if none of the checkbox was manually enabled -> disable the control
                this.disableHyperThreadingCheckBox.IsEnabled = !this.ConfigManager.Internal.CoreOverrideToggle;
                this.priorityGameCheckBox.IsEnabled = !this.ConfigManager.Internal.CoreOverrideToggle;
                this.coreOverrideOffLabel.Visibility = this.ConfigManager.Internal.CoreOverrideToggle ? Visibility.Collapsed : Visibility.Visible;
                this.coreOverrideOnLabel.Visibility = !this.ConfigManager.Internal.CoreOverrideToggle ? Visibility.Collapsed : Visibility.Visible;
                this.coreLabelPhysical.Visibility = this.ConfigManager.Internal.CoreOverrideToggle ? Visibility.Collapsed : Visibility.Visible;
                this.coreLabelLogical.Visibility = !this.ConfigManager.Internal.CoreOverrideToggle ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public bool CheckBoxCoreOverrideReversed
        {
            // A read-only negation for bindings; the setter ignores any value written to it.
            get { return !CheckBoxCoreOverride; }
            set
            {
            }
        }

        public bool CheckBoxLimitWebbrowsers
        {
            get { return ConfigManager.Internal.LimitWebbrowsers; }
            set { ConfigManager.Internal.LimitWebbrowsers = value; }
        }

        public bool CheckBoxProbeDetectionOnStartup
        {
            get { return ConfigManager.Internal.AutoStartProbeDetection; }
            set { ConfigManager.Internal.AutoStartProbeDetection = value; }
        }

        public bool CheckBoxRunInBackground
        {
            get { return ConfigManager.Internal.RunInBackground; }
            set { ConfigManager.Internal.RunInBackground = value; }
        }

        public bool CheckBoxStartOnBoot
        {
            get { return ConfigManager.Internal.StartOnBoot; }
            set { ConfigManager.Internal.StartOnBoot = value; }
        }

        public bool CheckBoxTwitchToggle
        {
            get { return ConfigManager.Internal.StreamSupport; }
            // Applies the toggle to every stream-core checkbox except core 0, and core 1 when
            // hyper-threading is on, which loadCoreSelectStackPanel created disabled.
            set
            {
                ConfigManager.Internal.StreamSupport = value;

                foreach (KeyValuePair<int, CheckBox> keyValuePair in this.TwitchCheckboxes)
                {
                    if (keyValuePair.Key == 0 || (keyValuePair.Key == 1 && ConfigManager.HyperThreadingInformation.HyperThreading)) // no need for HT 2 cores
                        continue;
                    else
                        keyValuePair.Value.IsEnabled = ConfigManager.Internal.StreamSupport;
                }
            }
        }

        public bool CheckBoxTwitchSevere
        {
            get { return ConfigManager.Internal.StreamSevereConstraint; }
            set { ConfigManager.Internal.StreamSevereConstraint = value; }
        }

        public string TextBoxStreamProcessName
        {
            // The config stores the name without an extension and the getter always shows ".exe";
            // for example, "stream.exe" is stored as "stream", "my.app.exe" as "my.app", and
            // "name.txt" is shown back as "name.exe".
            get { return ConfigManager.Internal.StreamProcessName + ".exe"; }
            set
            {
                int extensionIndex = value.LastIndexOf('.');
                ConfigManager.Internal.StreamProcessName = extensionIndex >= 0 ? value.Substring(0, extensionIndex) : value;
            }
        }

        // Theme selection
        private void Button_Theme_Apply_Click(object sender, RoutedEventArgs e)
        {
            // save configure settings
            ConfigManager.Internal.MetroThemeAccent = (string)((ComboBoxItem)accentComboBox.SelectedValue).Content;
            // Both combo boxes need a selection, because a null SelectedValue makes the cast chain
            // throw.
            ConfigManager.Internal.MetroThemeBase = (string)((ComboBoxItem)baseThemeComboBox.SelectedValue).Content;

            applyTheme(ConfigManager);
        }

        /// <summary>
        /// Turns the configured names into a MahApps accent and base theme. A valid special theme
        /// forces the default steel accent and dark base, and once the UI is enabled it replaces
        /// the overlay window. The value "None" closes any overlay instead.
        /// </summary>
        private void applyTheme(ConfigManager configManager)
        {
            // fill source variables
            string accent = configManager.Internal.MetroThemeAccent;
            string theme = configManager.Internal.MetroThemeBase;

            // check
            if (configManager.Internal.SpecialTheme != "None")
            {
                if (XAML.SpecialThemeWindow.ValidThemeStrings.Contains(configManager.Internal.SpecialTheme))
                {
                    accent = "Steel (Default)";
                    theme = "Dark (Default)";

                    // create new userinterface 
                    if (ShouldEnableUI)
                    {
                        if (specialThemeWindow != null)
                            specialThemeWindow.Close();

                        specialThemeWindow = new XAML.SpecialThemeWindow(configManager.Internal.SpecialTheme);

                        if (this.WindowState == System.Windows.WindowState.Normal)
                        {
                            // Places the overlay around the main window using its offsets; for
                            // example, Top 100 with topOffset 20 gives 80, and Width 800 with
                            // leftOffset 20 and widthOffset 20 gives 840.
                            specialThemeWindow.Top = this.Top - specialThemeWindow.topOffset;
                            specialThemeWindow.Left = this.Left - specialThemeWindow.leftOffset;
                            specialThemeWindow.Width = this.Width + specialThemeWindow.leftOffset + specialThemeWindow.widthOffset;
                            specialThemeWindow.Height = this.Height + specialThemeWindow.topOffset + specialThemeWindow.bottomOffset;
                        }
                        else
                        {
                            // When the main window is minimized or maximized, the overlay starts
                            // minimized instead of being positioned.
                            specialThemeWindow.WindowState = WindowState.Minimized;
                        }

                        specialThemeWindow.Owner = this;
                        specialThemeWindow.Show();
                    }
                }
            }
            else
            {
                if (specialThemeWindow != null)
                    specialThemeWindow.Close();
            }


            // MahApps stuff
            string accentS = accent.Equals("Steel (Default)") ? "Steel" : accent;
            string themeS = theme.Equals("Dark (Default)") ? "BaseDark" : "BaseLight";

            AppTheme appTheme = MahApps.Metro.ThemeManager.AppThemes.First(appThemes => appThemes.Name == themeS);
            Accent appAccent = MahApps.Metro.ThemeManager.Accents.First(accents => accents.Name == accentS);

            MahApps.Metro.ThemeManager.ChangeAppStyle(System.Windows.Application.Current, appAccent, appTheme);
        }

        private void ComboBox_SpecialTheme_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Handles only changes after startup; setup-time selections and any exception from the
            // cast chain or applyTheme are ignored.
            if (ShouldEnableUI)
            {
                try
                {
                    string comboBoxSelectedAccent = (string)((ComboBoxItem)((ComboBox)sender).SelectedItem).Content;
                    ConfigManager.Internal.SpecialTheme = comboBoxSelectedAccent;
                    this.applyTheme(ConfigManager);

                    bool specialThemeIsOff = comboBoxSelectedAccent == "None";
                    this.themeApplyButton.IsEnabled = specialThemeIsOff;
                    this.accentComboBox.IsEnabled = specialThemeIsOff;
                    this.baseThemeComboBox.IsEnabled = specialThemeIsOff;
                }
                catch
                {
                    // this exception gets triggered on initialization -> disable the check for this class member
                }
            }
        }

        private void ComboBox_Language_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reloads the texts at once, even during setup, but saves the culture code only after
            // the UI is enabled.
            List<KeyValuePair<string, string>> kvp = getAvailableCultures();

            // Maps the shown language name back to its code; First throws if the text is not one
            // of the listed names.
            string selectedCultureKey = kvp.First(_ => _.Key == (string)((ComboBoxItem)((ComboBox)sender).SelectedItem).Content).Value;

            localizationResourceDictionary.Source = new Uri(@"/Resources/Localization-" + selectedCultureKey + ".xaml", UriKind.Relative);

            if (ShouldEnableUI)
            {
                ConfigManager.Internal.Culture = selectedCultureKey;
            }
        }

        /// <summary>
        /// Pairs a display name with the culture code used in the localization file name; the combo
        /// items are added in this order, which the index lookup in initializeSettingsInterface
        /// depends on.
        /// </summary>
        private List<KeyValuePair<String, String>> getAvailableCultures()
        {
            return new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>("English", "EN"),
                new KeyValuePair<string, string>("Deutsch (German)", "DE"),
                new KeyValuePair<string, string>("русский (Russian)", "RU"),
                new KeyValuePair<string, string>("français (French)", "FR"),
                new KeyValuePair<string, string>("Polskie (Polish)", "PL"),
                new KeyValuePair<string, string>("한국어 (Korean)", "KO"),
                new KeyValuePair<string, string>("中文 (Chinese)", "ZH"),
                new KeyValuePair<string, string>("العربية (Arabic)", "AR"),
                new KeyValuePair<string, string>("български (Bulgarian)", "BG"),
                new KeyValuePair<string, string>("český (Czech)", "CS"),
                new KeyValuePair<string, string>("dansk (Danish)", "DA"),
                new KeyValuePair<string, string>("ελληνικά (Greek)", "EL"),
                new KeyValuePair<string, string>("Español (Spanish)", "ES"),
                new KeyValuePair<string, string>("suomalainen (Finnish)", "FI"),
                new KeyValuePair<string, string>("italiano (Italian)", "IT"),
                new KeyValuePair<string, string>("Magyar (Hungarian)", "HU"),
                new KeyValuePair<string, string>("日本語 (Japanese)", "JA"),
                new KeyValuePair<string, string>("Nederlands (Dutch)", "NL"),
                new KeyValuePair<string, string>("norsk (Norwegian)", "NO"),
                new KeyValuePair<string, string>("Română (Romanian)", "RO"),
                new KeyValuePair<string, string>("svensk (Swedish)", "SV"),
                new KeyValuePair<string, string>("ไทย (Thai)", "TH"),
                new KeyValuePair<string, string>("Türk (Turkish)", "TR"),
                new KeyValuePair<string, string>("український (Ukrainian)", "UK"),
                new KeyValuePair<string, string>("Português (Portuguese)", "PT-PT"),
                new KeyValuePair<string, string>("Português - Brasil (Portuguese - Brazil)", "PT-BR")
            };
        }

        private void Button_Scan_Toggle_Click(object sender, RoutedEventArgs e)
        {
            // Stops the scan while it runs; otherwise ToggleScanning(false) starts it.
            if (this.ProbeScanRunning)
                ToggleScanning(true);
            else
                ToggleScanning(false);
        }

        private void ScanList_Selection_Changed(object sender, SelectionChangedEventArgs e)
        {
            // The delete button is shown only while a scan entry is selected.
            this.scanDeleteButton.Visibility = ((ListBox)sender).SelectedIndex != -1 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Button_Scan_Find_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openDlg = new Microsoft.Win32.OpenFileDialog();
            openDlg.Multiselect = false;
            openDlg.DefaultExt = ".exe";
            openDlg.Filter = "Executable Files (*.exe)|*.exe";

            bool? result = openDlg.ShowDialog();

            if (result == true && !String.IsNullOrWhiteSpace(openDlg.FileName))
            {
                // Stored without the extension because Process.ProcessName, which ScanForProcesses
                // compares against, has none.
                string shortName = Path.GetFileNameWithoutExtension(openDlg.FileName);

                // Duplicates are ignored; a new name is copied into config and saved at once.
                if (!this.ScanList.Contains(shortName))
                {
                    this.ScanList.Add(shortName);

                    this.ConfigManager.Internal.ProbeDetectionList = this.ScanList.ToList();

                    this.ConfigManager.Save();
                }
            }

            // Runs even when the dialog is cancelled, so it starts a scan if none is running.
            ToggleScanning(false);
        }

        // set the content paused/found/scanning on the right side of the status bar
        private void setScanningContentPausedFoundScanning()
        {
            if(this.ScanList.Count > 0)
            {
                if(this.ProcessRunning)
                {
                    this.scanStatusLabel.Content = (string)System.Windows.Application.Current.FindResource("TEXT_LABEL_SCAN_PAUSED_FOUND");
                }
                else if(this.ProbeScanRunning)
                {
                    this.scanStatusLabel.Content = (string)System.Windows.Application.Current.FindResource("TEXT_LABEL_SCAN_RUNNING");
                }
                else
                {
                    this.scanStatusLabel.Content = (string)System.Windows.Application.Current.FindResource("TEXT_LABEL_SCAN_PAUSED");
                }
            }
            else
            {
                this.scanStatusLabel.Content = "";
            }
        }

        private void Button_Scan_Add_Click(object sender, RoutedEventArgs e)
        {
            // Starts the scan if it is not running; a running scan is stopped only when ScanList
            // is empty or isolation is active.
            ToggleScanning(false);
        }

        private void Button_Scan_Delete_Click(object sender, RoutedEventArgs e)
        {
            string selectedName = (string)this.scanListBox.SelectedItem;

            if (!String.IsNullOrWhiteSpace(selectedName))
            {
                // Removes the selected name and saves the list at once; the following
                // ToggleScanning(false) stops the scan if the list is now empty.
                this.ScanList.Remove(selectedName);

                this.ConfigManager.Internal.ProbeDetectionList = this.ScanList.ToList();

                this.ConfigManager.Save();
            }

            ToggleScanning(false);
        }

        /**
         * Process Scaning for non start related processes
         */
        private void ToggleScanning(bool killThreadOnly = false)
        {
            if (this.scanThread != null && (killThreadOnly || this.ScanList.Count == 0 || this.ProcessRunning))
            {
                this.scanToggleButton.Content = (string)System.Windows.Application.Current.FindResource("TEXT_BTN_SCAN_START"); 
                this.scanThread.Abort();
                this.scanThread = null;

                this.ProbeScanRunning = false;

                // Re-selecting the current tab repaints its background now that ProbeScanRunning
                // has changed.
                this.loadStartupTab(false);
            }
            else if (this.scanThread == null)
            {
                this.scanToggleButton.Content = (string)System.Windows.Application.Current.FindResource("TEXT_BTN_SCAN_PAUSE");
                this.ProbeScanRunning = true;
                this.scanThread = new Thread(ScanForProcesses);
                this.scanThread.Start();

                this.loadStartupTab(false);
            }

            setScanningContentPausedFoundScanning();
        }

        /// <summary>
        /// Every 5 seconds, compares each running process name, case-sensitively and without
        /// extension, against ScanList. On a match it hands that process id to a new
        /// ProcessLauncher on the UI thread, then calls ToggleScanning(true), which aborts this
        /// thread and clears scanThread.
        /// </summary>
        private void ScanForProcesses()
        {
            while (Thread.CurrentThread.ThreadState == System.Threading.ThreadState.Running)
            {
                Process[] procs = Process.GetProcesses();

                foreach (Process process in procs)
                {
                    try
                    {
                        string name = process.ProcessName;

                        // ScanList is read from this thread while the UI thread may change it; if
                        // an exception occurs during that read, the empty catch skips that
                        // process.
                        if (this.ScanList.Contains(name))
                        {
                            this.Dispatcher.Invoke((Action)(() => // only in main thread
                            {
                                new ProcessLauncher("", null, new int[] { process.Id });

                                this.ToggleScanning(true);

                            }));
                        }
                    }
                    catch { }
                }

                // The fixed pause keeps the poll at one process snapshot every 5 seconds.
                Thread.Sleep(5000);
            }
        }

        internal void RemoveNonSteamGame(GameInfo gameInfo)
        {
            // Removes the entry only if it is in the list; any other entry is left untouched.
            if (this.NonSteamGameList.Contains(gameInfo))
            {
                this.NonSteamGameList.RemoveItem(gameInfo);
            }
        }

        /// <summary>
        /// A parameterless delegate, so its BeginInvoke can run backgroundWork asynchronously.
        /// </summary>
        private delegate void RefreshDelegate();
    }
}
