/*
 * Runs a background job that sorts running processes into CPU-affinity and priority groups while a
 * game runs, then returns every process to all cores at normal priority once the game's processes
 * are gone. The constructor starts RunProcessManagement on a new thread, which it stores in
 * ConfigManager. RunProcessManagement takes a snapshot of processes, builds five ProcessBucket
 * groups from configuration, sorts names with AssignProcessesToBuckets and applies each bucket.
 * When a launch or preserved ids are given, it watches for new processes for two minutes and then
 * polls until no game-bucket process remains. App.ExitProcessThread is the shared stop flag.
 */
namespace Encryption
{
    using CpuCores;
    using CpuCores.Config;
    using CpuCores.Services;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Management;
    using System.Threading;
    using System.Windows;

    internal class ProcessLauncher
    {
        public ProcessLauncher(string gamePath = "", ProcessStartInfo launchInfo = null, int[] preservedIds = null)
        {
            ((App) Application.Current).ExitProcessThread = false;
            // The thread is stored on the shared ConfigManager so other code can reach it; the
            // flag is cleared first so the new thread does not stop at once.
            ConfigManager configManager = ConfigManager.getInstance();
            configManager.ProcessBackgroundThread = new Thread(() => RunProcessManagement(gamePath, launchInfo, preservedIds));
            configManager.ProcessBackgroundThread.Start();
        }

        public void RunProcessManagement(string gamePath, ProcessStartInfo launchInfo, int[] preservedIds)
        {
            ConfigManager configManager = ConfigManager.getInstance();
            ServiceManagement serviceManagement = new ServiceManagement(ServiceNames.GetNames());
            // Pairs of process id and name; this list is consumed by AssignProcessesToBuckets,
            // which removes every entry it handles.
            List<KeyValuePair<int, string>> runningProcesses = new List<KeyValuePair<int, string>>();
            // Ids already seen, so the watch loop classifies only processes that appear later.
            List<int> existingProcesses = new List<int>();
            foreach (Process process in Process.GetProcesses())
            {
                // A process can exit or deny access between enumeration and reading its name; such
                // processes are skipped.
                try
                {
                    runningProcesses.Add(new KeyValuePair<int, string>(process.Id, process.ProcessName));
                    existingProcesses.Add(process.Id);
                }
                catch
                {
                }
            }
            // The affinity choice has priority order: user-selected cores when the override is on
            // and non-empty, else the shifted game mask when SteamGameCoreShift is set, else the
            // standard game mask. Hyper-threading use is passed as the inverse of
            // DisableHyperThreading.
            ProcessBucket gameProcessBucket = new ProcessBucket {
                AffinityMask = (!configManager.Internal.CoreOverrideToggle || (configManager.Internal.SelectedCoresOverride.Length <= 0)) ? (configManager.Internal.SteamGameCoreShift ? AffinityMaskCalculator.GetShiftedMask(true, configManager.HyperThreadingInformation, !configManager.Internal.DisableHyperThreading) : AffinityMaskCalculator.GetGameMask(configManager.HyperThreadingInformation, !configManager.Internal.DisableHyperThreading)) : AffinityMaskCalculator.FromSelectedCores(configManager.Internal.SelectedCoresOverride),
                PriorityClass = configManager.Internal.SetGamePriority ? ProcessPriorityClass.AboveNormal : ProcessPriorityClass.Normal
            };
            // The streaming process uses the user's selected cores if any are listed, otherwise
            // every core.
            ProcessBucket streamCoresBucket = new ProcessBucket {
                AffinityMask = (configManager.Internal.StreamSelectedCores.Length > 0) ? AffinityMaskCalculator.FromSelectedCores(configManager.Internal.StreamSelectedCores) : AffinityMaskCalculator.GetAllCoresMask(configManager.HyperThreadingInformation)
            };
            ProcessBucket greyProcessBucket = new ProcessBucket {
                AffinityMask = configManager.Internal.NonGameProcessCoreShift ? AffinityMaskCalculator.GetShiftedMask(false, configManager.HyperThreadingInformation, !configManager.Internal.DisableHyperThreading) : AffinityMaskCalculator.GetAllCoresMask(configManager.HyperThreadingInformation)
            };
            // The raised and lowered buckets only change priority; no affinity mask is set on
            // them.
            ProcessBucket raisedProcessBucket = new ProcessBucket {
                PriorityClass = ProcessPriorityClass.AboveNormal
            };
            ProcessBucket loweredProcessBucket = new ProcessBucket {
                PriorityClass = ProcessPriorityClass.BelowNormal
            };
            // MainWindow is a WPF object owned by the UI thread, so it must be reached through the
            // dispatcher from this background thread.
            Application.Current.Dispatcher.Invoke(delegate {
                ((MainWindow) Application.Current.MainWindow).StartIsolation();
            });
            if (launchInfo != null)
            {
                // Disposing the Process object releases this side's handle only; the launched
                // program keeps running.
                using (Process launched = new Process())
                {
                    launched.StartInfo = launchInfo;
                    try
                    {
                        launched.Start();
                        try
                        {
                            // The newly started process gets the streaming bucket's mask; a
                            // failure here is ignored, so the launch still counts.
                            launched.ProcessorAffinity = streamCoresBucket.AffinityMask;
                        }
                        catch
                        {
                        }
                        // The launched id joins the game bucket, which the later wait loop
                        // watches. It also joins existingProcesses so the rescan does not classify
                        // it again.
                        gameProcessBucket.Ids.Add(launched.Id);
                        existingProcesses.Add(launched.Id);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            if (preservedIds != null)
            {
                gameProcessBucket.Ids.AddRange(preservedIds);
                // Preserved ids are removed from the snapshot so the name rules cannot also place
                // them in other buckets.
                runningProcesses.RemoveAll(kv => preservedIds.Contains(kv.Key));
            }
            AssignProcessesToBuckets(configManager, runningProcesses, ref gameProcessBucket, ref streamCoresBucket, ref greyProcessBucket, ref raisedProcessBucket, ref loweredProcessBucket);
            gameProcessBucket.ApplySettings();
            streamCoresBucket.ApplySettings();
            greyProcessBucket.ApplySettings();
            raisedProcessBucket.ApplySettings();
            loweredProcessBucket.ApplySettings();
            // The watch phase runs only when a game was launched here or ids were handed over.
            if ((launchInfo != null) || (preservedIds != null))
            {
                try
                {
                    // 480 passes of 250 ms give about two minutes. A pass with i a multiple of 12
                    // rescans, about once every three seconds.
                    for (int i = 0; (i < (120 * 4)) && !((App) Application.Current).ExitProcessThread; i++)
                    {
                        if ((i % 12) == 0)
                        {
                            try
                            {
                                List<KeyValuePair<int, string>> processList = new List<KeyValuePair<int, string>>();
                                foreach (Process newProcess in from p in Process.GetProcesses()
                                    where !existingProcesses.Contains(p.Id)
                                    select p)
                                {
                                    // A process that exits before its name is read is skipped, and
                                    // the rest of the pass goes on.
                                    string processName;
                                    try
                                    {
                                        processName = newProcess.ProcessName;
                                    }
                                    catch
                                    {
                                        continue;
                                    }
                                    try
                                    {
                                        // A new process whose affinity already equals the game
                                        // mask gets the "!steam" prefix, which the first rule in
                                        // AssignProcessesToBuckets sends to the game bucket.
                                        if (newProcess.ProcessorAffinity == gameProcessBucket.AffinityMask)
                                        {
                                            processName = "!steam" + processName;
                                        }
                                    }
                                    catch
                                    {
                                    }
                                    // A process whose executable path contains the game path is
                                    // tagged the same way; a name may get the prefix twice, which
                                    // still matches.
                                    if (MatchesGamePath(newProcess, gamePath))
                                    {
                                        processName = "!steam" + processName;
                                    }
                                    processList.Add(new KeyValuePair<int, string>(newProcess.Id, processName));
                                    existingProcesses.Add(newProcess.Id);
                                }
                                AssignProcessesToBuckets(configManager, processList, ref gameProcessBucket, ref streamCoresBucket, ref greyProcessBucket, ref raisedProcessBucket, ref loweredProcessBucket);
                            }
                            catch
                            {
                            }
                            // The stop flag is checked both before and after reapplying, so a stop
                            // request skips the remaining work in that pass.
                            if (((App) Application.Current).ExitProcessThread)
                            {
                                break;
                            }
                            gameProcessBucket.ApplySettings();
                            streamCoresBucket.ApplySettings();
                            greyProcessBucket.ApplySettings();
                            raisedProcessBucket.ApplySettings();
                            loweredProcessBucket.ApplySettings();
                            if (((App) Application.Current).ExitProcessThread)
                            {
                                break;
                            }
                        }
                        Thread.Sleep(250);
                    }
                }
                catch
                {
                }
            }
            // Second phase: waits while any game-bucket id is still running, then restores all
            // processes and ends.
            bool finished = false;
            int activeChecks = 0;
            try
            {
                while (!finished && !((App) Application.Current).ExitProcessThread)
                {
                    // Any live process whose id is in the game bucket keeps the loop going. Names
                    // containing "steam" were placed there too, so their processes also hold it
                    // open.
                    if (Process.GetProcesses().Any(p => gameProcessBucket.Ids.Contains(p.Id)))
                    {
                        activeChecks++;
                        // On the 120th live check, about 30 seconds in, every bucket is reapplied
                        // once; later checks do not reapply.
                        if (activeChecks == 120)
                        {
                            gameProcessBucket.ApplySettings();
                            streamCoresBucket.ApplySettings();
                            greyProcessBucket.ApplySettings();
                            raisedProcessBucket.ApplySettings();
                            loweredProcessBucket.ApplySettings();
                        }
                        Thread.Sleep(250);
                        continue;
                    }
                    // Restoration: every process is put back on all cores at Normal priority, each
                    // change tried separately so one refusal does not stop the rest.
                    IntPtr allCores = AffinityMaskCalculator.GetAllCoresMask(configManager.HyperThreadingInformation);
                    foreach (Process process in Process.GetProcesses())
                    {
                        try
                        {
                            process.ProcessorAffinity = allCores;
                        }
                        catch
                        {
                        }
                        try
                        {
                            process.PriorityClass = ProcessPriorityClass.Normal;
                        }
                        catch
                        {
                        }
                    }
                    Application.Current.Dispatcher.Invoke(delegate {
                        ((MainWindow) Application.Current.MainWindow).StopIsolation();
                    });
                    finished = true;
                }
            }
            catch
            {
                // If the wait phase throws, processes are restored the same way, but StopIsolation
                // is not called before the thread is aborted.
                IntPtr allCores = AffinityMaskCalculator.GetAllCoresMask(configManager.HyperThreadingInformation);
                foreach (Process process in Process.GetProcesses())
                {
                    try
                    {
                        process.ProcessorAffinity = allCores;
                    }
                    catch
                    {
                    }
                    try
                    {
                        process.PriorityClass = ProcessPriorityClass.Normal;
                    }
                    catch
                    {
                    }
                }
                Thread.CurrentThread.Abort();
            }
        }

        /// <summary>
        /// Returns true when the process executable path contains gamePath, compared in lower case.
        /// An empty gamePath always gives false.
        /// </summary>
        private bool MatchesGamePath(Process process, string gamePath)
        {
            bool pathRead = false;
            bool matches = false;
            if (gamePath != "")
            {
                try
                {
                    // MainModule can throw for processes this one cannot open. pathRead stays
                    // false in that case, which triggers the WMI lookup below.
                    if (process.MainModule.FileName.ToLower().Contains(gamePath.ToLower()))
                    {
                        matches = true;
                    }
                    pathRead = true;
                }
                catch
                {
                }
                if (!pathRead)
                {
                    try
                    {
                        // The query lists every process; the match on ProcessId is done on the
                        // client side in the Where filter.
                        string queryString = "SELECT ProcessId, ExecutablePath, CommandLine FROM Win32_Process";
                        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(queryString))
                        {
                            using (ManagementObjectCollection results = searcher.Get())
                            {
                                using (IEnumerator<string> enumerator = results.Cast<ManagementObject>().Where(delegate (ManagementObject managementObject) {
                                            return process.Id == ((uint) managementObject["ProcessId"]);
                                        }).Select(delegate (ManagementObject managementObject) {
                                            return (string) managementObject["ExecutablePath"];
                                        }).GetEnumerator())
                                {
                                    while (enumerator.MoveNext())
                                    {
                                        // A null ExecutablePath throws here; the outer catch then
                                        // ends the lookup with matches still false.
                                        if (enumerator.Current.ToLower().Contains(gamePath.ToLower()))
                                        {
                                            matches = true;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return matches;
        }

        /// <summary>
        /// Applies name rules in a fixed order, removing each matched entry so later rules see only
        /// what is left. By the end the caller's list is empty.
        /// </summary>
        private static void AssignProcessesToBuckets(ConfigManager configManager, List<KeyValuePair<int, string>> processes, ref ProcessBucket gameProcessBucket, ref ProcessBucket streamCoresBucket, ref ProcessBucket greyProcessBucket, ref ProcessBucket raisedProcessBucket, ref ProcessBucket loweredProcessBucket)
        {
            // Iterates over a copy because removing from a List while enumerating that same list
            // throws.
            foreach (KeyValuePair<int, string> entry in processes.ToList())
            {
                // Names containing "steam" in any case, including the "!steam"-tagged ones, go to
                // the game bucket.
                if (entry.Value.ToLower().StartsWith("!steam"))
                {
                    gameProcessBucket.Ids.Add(entry.Key);
                    processes.Remove(entry);
                }
                else if (entry.Value.ToLower().Contains("steam"))
                {
                    gameProcessBucket.Ids.Add(entry.Key);
                    processes.Remove(entry);
                }
            }
            if (configManager.Internal.StreamSupport)
            {
                foreach (KeyValuePair<int, string> streamEntry in processes.ToList())
                {
                    // Matching uses the configured stream process name as a case-insensitive
                    // substring; with severe constraint on, the match also gets lowered priority.
                    if (streamEntry.Value.ToLower().Contains(configManager.Internal.StreamProcessName.ToLower()))
                    {
                        streamCoresBucket.Ids.Add(streamEntry.Key);
                        if (configManager.Internal.StreamSevereConstraint)
                        {
                            loweredProcessBucket.Ids.Add(streamEntry.Key);
                        }
                        processes.Remove(streamEntry);
                    }
                }
            }
            string[] excludedNames = ExcludedProcessNames.GetNames();
            string[] severeNames = SevereProcessNames.GetNames();
            string[] browserPrefixes = WebBrowserPrefixes.GetNames();
            // Built-in exclusions plus the user's whitelist; lookups use the lower-cased process
            // name, so entries match only when stored in lower case.
            string[] whiteList = ExclusionDefaults.GetNames().Concat(configManager.Internal.ProcessWhiteList).ToArray();
            foreach (KeyValuePair<int, string> excludedEntry in processes.ToList())
            {
                // Listed names are matched exactly after lower-casing. Matches get raised priority
                // and, unless whitelisted, the grey affinity too.
                if (excludedNames.Contains(excludedEntry.Value.ToLower()))
                {
                    raisedProcessBucket.Ids.Add(excludedEntry.Key);
                    if (!whiteList.Contains(excludedEntry.Value.ToLower()))
                    {
                        greyProcessBucket.Ids.Add(excludedEntry.Key);
                    }
                    processes.Remove(excludedEntry);
                }
            }
            foreach (KeyValuePair<int, string> severeEntry in processes.ToList())
            {
                if (severeNames.Contains(severeEntry.Value.ToLower()))
                {
                    loweredProcessBucket.Ids.Add(severeEntry.Key);
                    if (!whiteList.Contains(severeEntry.Value.ToLower()))
                    {
                        greyProcessBucket.Ids.Add(severeEntry.Key);
                    }
                    processes.Remove(severeEntry);
                }
                // The browser-prefix check runs for every remaining entry, whether or not it
                // matched a severe name. Prefix matches are not removed, so they also reach the
                // grey rule below.
                if (configManager.Internal.LimitWebbrowsers)
                {
                    foreach (string prefix in browserPrefixes)
                    {
                        if (severeEntry.Value.ToLower().StartsWith(prefix))
                        {
                            loweredProcessBucket.Ids.Add(severeEntry.Key);
                        }
                    }
                }
            }
            // Whatever is left gets the grey affinity unless whitelisted, and every entry is
            // removed either way.
            foreach (KeyValuePair<int, string> remainingEntry in processes.ToList())
            {
                if (!whiteList.Contains(remainingEntry.Value.ToLower()))
                {
                    greyProcessBucket.Ids.Add(remainingEntry.Key);
                }
                processes.Remove(remainingEntry);
            }
        }
    }
}
