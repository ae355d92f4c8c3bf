/*
 * Edits the process whitelist. On load the window copies ConfigManager.Internal.ProcessWhiteList
 * into an observable collection. The add and remove buttons change only that copy, and closing
 * writes it back and saves.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CpuCores.Config;

namespace CpuCores.Steam
{
    /// <summary>
    /// Interaction logic for WhitelistConfig.xaml
    /// </summary>
    public partial class WhitelistConfig
    {
        private ObservableCollection<string> observableCollection;
        private ConfigManager ConfigManager { get; set; }

        public WhitelistConfig()
        {
            ConfigManager = ConfigManager.getInstance();
            InitializeComponent();
        }

        private void window_loaded(object sender, RoutedEventArgs e)
        {
            observableCollection = new ObservableCollection<string>(ConfigManager.Internal.ProcessWhiteList);
            WhitelistList.ItemsSource = observableCollection;
        }

        /// <summary>
        /// Closing always saves.
        /// </summary>
        private void on_closing(object sender, CancelEventArgs e)
        {
            ConfigManager.Internal.ProcessWhiteList = observableCollection.ToList();
            ConfigManager.Save();
        }

        /// <summary>
        /// Names are kept in lowercase without ".exe", as ProcessLauncher compares them.
        /// </summary>
        private void add_button_click(object sender, RoutedEventArgs e)
        {
            // " Game.EXE " becomes "game.exe" and then "game"; a full path such as
            // c:\games\game.exe also ends as "game", since the folder is dropped with the
            // extension.
            string name = NameBox.Text.Trim().ToLower();
            if (name.EndsWith(".exe"))
            {
                name = Path.GetFileNameWithoutExtension(name);
            }
            // Empty or duplicate names are ignored, but the box is still cleared.
            if (!string.IsNullOrWhiteSpace(name) && !observableCollection.Contains(name))
            {
                observableCollection.Add(name);
            }
            NameBox.Text = "";
        }

        private void remove_button_click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, Remove(null) finds no item and changes nothing.
            observableCollection.Remove((string)WhitelistList.SelectedItem);
        }

        private void listview_selection_changed(object sender, SelectionChangedEventArgs e)
        {
            // Keeping the button disabled without a selection means a click normally has an item
            // to remove.
            RemoveButton.IsEnabled = WhitelistList.SelectedItem != null;
        }
    }
}
