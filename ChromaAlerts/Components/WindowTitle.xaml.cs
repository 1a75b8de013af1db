/*
 * Custom title bar that drives its host window's minimize, maximize, restore and close, and keeps
 * a system tray icon in step with the window state. On Loaded it finds the host window, sets its
 * border style, subscribes to StateChanged, syncs the maximize/restore buttons and builds the tray
 * icon and its menu. Each later state change decides, using AppSettings.Default.MinimizeToTray,
 * whether the window sits in the taskbar or only in the tray. The NotifyIcon field is shared by
 * the state handler and the tray click and menu handlers. Every method looks up the host with
 * Window.GetWindow and does nothing when the control has no window.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using MessageBox = System.Windows.MessageBox;
using System.Drawing;
using System.Windows.Resources;
using ChromaAlerts.Properties;
using System.Windows.Threading;
using ContextMenu = System.Windows.Forms.ContextMenu;
using UserControl = System.Windows.Controls.UserControl;

namespace ChromaAlerts.Components
{
    /// <summary>
    /// Interaction logic for WindowTitle.xaml
    /// </summary>
    public partial class WindowTitle : UserControl
    {

        /// <summary>
        ///     Notification Icon
        /// </summary>
        private NotifyIcon ni = new NotifyIcon();

        /// <summary>
        ///     Initialize Controls
        /// </summary>
        public WindowTitle()
        {
            InitializeComponent();
        }

        /// <summary>
        ///     Win State Changed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Win_StateChanged(object sender, EventArgs e)
        {
            // Buttons are synced before the tray logic; CheckButtons does its own window lookup.
            CheckButtons();

            var win = Window.GetWindow(this);
            if (win == null) return;

            // If window was minimized, and it should be minimized to tray
            if ((win.WindowState == WindowState.Minimized) && AppSettings.Default.MinimizeToTray) {
                // Hiding the window and its taskbar entry leaves the tray icon as the only way
                // back, through its click handler or its Show menu item.
                ni.Visible = true;
                win.ShowInTaskbar = false;
                win.Visibility = Visibility.Hidden;
            } else {
                // Any other state, or a minimize while MinimizeToTray is off, shows the window and
                // its taskbar entry and hides the tray icon.
                win.Visibility = Visibility.Visible;

                ni.Visible = false;
                win.ShowInTaskbar = true;
            }
        }

        /// <summary>
        ///     Initialize Tray Icon
        /// </summary>
        /// <param name="win"></param>
        private void InitializeNotificationIcon(Window win)
        {
            // Set icon
            var sri = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/Logos/favicon.ico"));
            // The icon image is set only when a resource stream is returned.
            if (sri != null) {
                Stream iconStream = sri.Stream;
                ni.Icon = new Icon(iconStream);
            }

            // Clicking shows the window and sets it to Normal; that state change runs
            // Win_StateChanged, which makes the window visible again and hides the tray icon.
            ni.Click +=
                delegate (object sender2, EventArgs args)
                {
                    win.Show();
                    win.WindowState = WindowState.Normal;
                };

            // Create context menu
            ni.ContextMenu = new ContextMenu();
            // Only the state is set here; Win_StateChanged then restores visibility and the
            // taskbar entry.
            ni.ContextMenu.MenuItems.Add("Show", (sender, e) => {
                win.WindowState = WindowState.Normal;
            });

            ni.ContextMenu.MenuItems.Add("Exit", (sender, e) => {
                // Closing does not change the state, so the icon is hidden here.
                ni.Visible = false;
                win.Close();
            });

            // Hide icon
            ni.Visible = false;
            // Starts in the same layout as the non-tray branch of Win_StateChanged: tray icon
            // hidden, window visible and in the taskbar.
            win.Show();

            win.ShowInTaskbar = true;
            win.Visibility = Visibility.Visible;
        }

        #region EventHandlers

        /// <summary>
        ///     Restore window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            Restore();
        }

        /// <summary>
        ///     Maximize Window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnMaximize_Click(object sender, RoutedEventArgs e)
        {
            Maximize();
        }

        /// <summary>
        ///     Minimize Window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            var win = Window.GetWindow(this);
            if (win == null) return;

            // Setting the state raises StateChanged, so the tray handling happens in
            // Win_StateChanged, not here.
            win.WindowState = WindowState.Minimized;
        }

        /// <summary>
        ///     Close Window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            var win = Window.GetWindow(this);
            if (win == null) return;
            
            win.Close();
        }
        #endregion

        #region Toggles

        /// <summary>
        ///     Maximize Window
        /// </summary>
        private void Maximize()
        {
            var win = Window.GetWindow(this);
            if (win == null) return;

            // CheckButtons runs here as well, so the Restore button appears and Maximize is
            // collapsed.
            win.WindowState = WindowState.Maximized;
            CheckButtons();
        }

        /// <summary>
        ///     Restore window
        /// </summary>
        private void Restore()
        {
            var win = Window.GetWindow(this);
            if (win == null) return;

            // Restore also turns on the resize grip; Maximize does not change ResizeMode.
            win.ResizeMode = ResizeMode.CanResizeWithGrip;

            win.WindowState = WindowState.Normal;

            // Sets the buttons directly to the same layout that CheckButtons gives for a
            // non-maximized window.
            btnRestore.Visibility = Visibility.Collapsed;
            btnMaximize.Visibility = Visibility.Visible;
        }

        /// <summary>
        ///     Show/hide buttons depending on window state
        /// </summary>
        private void CheckButtons()
        {
            var win = Window.GetWindow(this);
            if (win == null) return;

            // Only Maximized shows Restore; Normal and Minimized both show Maximize.
            if (win.WindowState == WindowState.Maximized) {
                btnRestore.Visibility = Visibility.Visible;
                btnMaximize.Visibility = Visibility.Collapsed;
            } else {
                btnRestore.Visibility = Visibility.Collapsed;
                btnMaximize.Visibility = Visibility.Visible;
            }
        }
        #endregion

        private void WindowTitle_OnLoaded(object sender, RoutedEventArgs e)
        {
            var win = Window.GetWindow(this);
            if (win == null) return;

            win.WindowStyle = WindowStyle.SingleBorderWindow;
            // From here on, every state change of the host window updates the buttons and the tray
            // icon.
            win.StateChanged += Win_StateChanged;

            CheckButtons();

            // Runs last, after the subscription, and shows the window in the taskbar with the tray
            // icon hidden.
            InitializeNotificationIcon(win);
        }
    }
}
