/*
 * Edits the list of Steam library folders kept in the config. Each path is shown as a "count,
 * path" entry, where count is the number of appmanifest files under path\steamapps. The add and
 * remove buttons change that shared collection. On closing, the count prefix is stripped, and the
 * paths are written back and saved.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CpuCores.Config;
using MessageBox = System.Windows.MessageBox;

namespace CpuCores.Steam
{
    /// <summary>
    /// Interaction logic for SteamConfig.xaml
    /// </summary>
    public partial class SteamConfig 
    {
        /// <summary>
        /// Backs LibraryList. Each item is the display string "count, path", which is the only form
        /// in which paths are held until the window closes.
        /// </summary>
        private ObservableCollection<string> observableCollection;
        private ConfigManager ConfigManager { get; set; }

        public SteamConfig()
        {
            ConfigManager = ConfigManager.getInstance();
            InitializeComponent();
        }

        private void window_loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                string[] paths = ConfigManager.Internal.userLibraryPaths;
                observableCollection = new ObservableCollection<string>();
                foreach (string path in paths)
                {
                    try
                    {
                        // A missing or unreadable steamapps folder throws here. The path is then
                        // kept with a count of 0 rather than dropped.
                        int files = System.IO.Directory.GetFiles(Path.Combine(path, "steamapps"), "appmanifest*").Count();
                        observableCollection.Add(files + ", " + path);
                    }
                    catch
                    {
                        observableCollection.Add("0, " + path);
                    }
                }
            }
            catch
            {
                // If reading the stored paths fails altogether, the window starts with an empty
                // list.
                observableCollection = new ObservableCollection<string>();
            }
            LibraryList.ItemsSource = observableCollection;
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void on_closing(object sender, CancelEventArgs e)
        {
            var paths = new List<string>();
            foreach (var info in observableCollection)
            {
                // Keeps everything after the first space, so "3, d:\steam lib" gives "d:\steam
                // lib". Paths containing spaces survive because the first space is the one after
                // the comma.
                paths.Add(info.Substring(info.IndexOf(" ") + 1));
            }
            // This runs on every close, including the cancel button, so additions and removals are
            // saved either way.
            ConfigManager.Internal.userLibraryPaths = paths.ToArray();
            ConfigManager.Save();
        }

        private void add_button_click(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "Select a Steam Library folder, containing appmanifest files."
            };
            
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                AddLocationIfValid(dialog.SelectedPath);
            }
        }

        private void AddLocationIfValid(string path)
        {
            if (Directory.Exists(path))
            {
                // The path is lowercased and, if it contains steamapps, cut back to the part
                // before it. For example, "d:\steam\steamapps\common" becomes "d:\steam\", so the
                // count below looks in d:\steam\steamapps.
                path = path.ToLower();
                if (path.Contains("steamapps"))
                {
                    path = path.Substring(0, (path.IndexOf("steamapps")));
                }
                try
                {
                    int files = System.IO.Directory.GetFiles(Path.Combine(path, "steamapps"), "appmanifest*").Count();
                    observableCollection.Add(files + ", " + path);
                }
                catch
                {
                    observableCollection.Add("0, " + path);
                }
            }
        }

        private void remove_button_click(object sender, RoutedEventArgs e)
        {
            // Entries are plain strings, so Remove deletes the first entry equal to the selected
            // text.
            observableCollection.Remove((string)LibraryList.SelectedItem);
        }

        private void listview_selection_changed(object sender, SelectionChangedEventArgs e)
        {
            RemoveButton.IsEnabled = LibraryList.SelectedItem != null;
        }




    }
}
