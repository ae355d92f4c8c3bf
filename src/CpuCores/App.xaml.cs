/*
 * Starts the app by reading the command-line switches and making sure the WMI service is running
 * before normal startup continues. When WMI is down, the app relaunches its own executable
 * elevated with /wmionly and waits for it. That copy only reports WMI status through its exit
 * code, then quits. An unhandled exception on the UI dispatcher is marked handled, so the app
 * keeps running instead of being torn down.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Reflection;
using CpuCores.Utility.WindowsTaskScheduler;
using Encryption;

namespace CpuCores
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public const uint SteamID = 384300;
        /// <summary>
        /// Holds the game id passed after /startgame; it stays empty when that switch is absent or
        /// has no usable value.
        /// </summary>
        public String StartAppId = "";
        /// <summary>
        /// Marked volatile so a loop on another thread that polls this flag sees a write made on
        /// the UI thread.
        /// </summary>
        public volatile bool ExitProcessThread = false;

        private void App_Startup(object sender, StartupEventArgs e)
        {
            bool onlyWMICheck = false;
            // Switches are matched case-insensitively, and every switch in the list is examined,
            // so /wmionly and /startgame can appear together.
            for (int i = 0; i != e.Args.Length; ++i)
            {
                if (e.Args[i].ToLower() == "/wmionly")
                {
                    onlyWMICheck = true;
                }
                if (e.Args[i].ToLower() == "/startgame")
                {
                    // Guards the read of the next argument: for args ["/startgame","570"], i is 0
                    // and Length 2 >= 0+2, so StartAppId becomes "570"; a trailing "/startgame"
                    // with nothing after it is ignored.
                    if ((e.Args.Length >= i + 2) && (!string.IsNullOrWhiteSpace(e.Args[i + 1])))
                    {
                        StartAppId = e.Args[i + 1];
                    };
                }
            };
            if (!onlyWMICheck)
            {
                bool wmiRunning = WmiChecker.IsServiceRunning();
                if (!wmiRunning)
                {
                    MessageBox.Show("CPUCores requires Microsoft Windows Management Instrumentation (WMI) service to be running. To enable it, CPUCores will now try and start it for you. Please accept the UAC prompt when shown.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    bool wmiSuccessfullyStarted = false;
                    try
                    {
                        // The "runas" verb asks Windows for elevation and only works through the
                        // shell, which is why UseShellExecute is true; the child runs this same
                        // executable with /wmionly.
                        ProcessStartInfo procInfo = new ProcessStartInfo();
                        procInfo.FileName = Assembly.GetExecutingAssembly().Location;
                        procInfo.Verb = "runas";
                        procInfo.Arguments = "/wmionly";
                        procInfo.UseShellExecute = true;
                        Process cProc = new Process();
                        cProc.StartInfo = procInfo;
                        cProc.Start();
                        // Blocks startup until the elevated copy exits, because its exit code (0
                        // means WMI is running) decides whether to continue.
                        cProc.WaitForExit();
                        int exitCode = cProc.ExitCode;
                        if (exitCode == 0)
                            wmiSuccessfullyStarted = true;
                    }
                    catch  { }
                    if (!wmiSuccessfullyStarted)
                    {
                        MessageBox.Show("CPUCores could not start Microsoft Windows Management Instrumentation (WMI) service. Please start it manually and restart CPUCores.", "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        Environment.Exit(1);
                    };
                    
                };
            }
            else
            {
                // In /wmionly mode no window is shown: the process exits with 0 when WMI is
                // running and 1 when it is not, which the parent reads.
                Environment.Exit(WmiChecker.IsServiceRunning() ? 0 : 1);
            };
        }

        private void Application_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
        }
    }
}
