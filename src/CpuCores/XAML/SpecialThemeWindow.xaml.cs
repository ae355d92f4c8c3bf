/*
 * Shows a themed window that keeps itself framed around its owner window. A background thread
 * wakes every 50 ms and marshals onto the UI thread. There it copies the owner's position and
 * size, widened by the offset fields, or minimizes itself when the owner is not in the Normal
 * state. Closing the window stops that loop. Opening it with the Halloween theme also records that
 * theme's achievement id.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.ComponentModel;

namespace CpuCores.XAML
{
    public partial class SpecialThemeWindow : Window
    {
        internal volatile int topOffset = 90;
        internal volatile int bottomOffset;
        internal volatile int leftOffset = 68;
        internal volatile int widthOffset = 100;
        /// <summary>
        /// The theme names the constructor's switch recognizes; any other string is accepted but
        /// does nothing extra.
        /// </summary>
        public static string[] ValidThemeStrings = new string[] {
            "None",
            "Halloween"
        };
        
        /// <summary>
        /// Volatile so the worker loop sees the stop request written by the UI thread's close
        /// handlers.
        /// </summary>
        private volatile bool _Stop = false;
        private Thread _Thread;
        private string _Theme;
        private string Theme { get { return _Theme; } set { _Theme = value; } }
        public SpecialThemeWindow(string theme)
        {
            Theme = theme;
            InitializeComponent();
            _Thread = new Thread(ThreadProc);
            // The thread starts after InitializeComponent, so the loop never touches an
            // uninitialized window. Owner must be set before its first tick, because the loop
            // dereferences it without a null check.
            _Thread.Start();
            try
            {
                switch (Theme)
                {
                    case "Halloween":
                        Encryption.AchievementUnlocker.addAchievement("CPUCORES_ACHIEVEMENT_THEME_HALLOWEEN");
                        break;
                    case "None":
                        break;
                }
            }
            catch { }

        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _Stop = true;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            _Stop = true;
            _Thread.Abort();
        }

        private void ThreadProc()
        {
            while (!_Stop)
            {
                // Invoke runs on the UI thread and waits for it to finish, since window geometry
                // can only be read and set there.
                this.Dispatcher.Invoke(() =>
                {
                    Window parent = this.Owner;
                    if (parent.WindowState == WindowState.Normal)
                    {
                        WindowState = WindowState.Normal;
                        // With owner Top 200, Left 300, Width 800, Height 600 and bottomOffset 0,
                        // this gives Top 110, Left 232, Width 968 and Height 690. The frame
                        // extends 90 above, 68 to the left and 32 past the owner's right edge.
                        Top = parent.Top - topOffset;
                        Left = parent.Left - leftOffset;
                        Width = parent.Width + leftOffset + widthOffset;
                        Height = parent.Height + topOffset + bottomOffset;

                    }
                    else
                    {
                        // A maximized owner also counts as not Normal, so the frame hides in that
                        // case too.
                        WindowState = WindowState.Minimized;
                    }
                });
                Thread.Sleep(50);
            }
        }
    }
}
