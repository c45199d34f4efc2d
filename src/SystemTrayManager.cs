/*
 * Keeps a WPF window alive in the notification area instead of letting it minimize or close.
 * Minimizing or closing the window hides it and shows a tray icon. A left click on the icon
 * restores and focuses the window, and a right click shuts the application down. The isClosing
 * flag, set only by that right click, decides whether the window's Closing event goes ahead or is
 * cancelled and turned into a hide.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;

namespace SwatLauncher
{
    public class SystemTrayManager
    {
        private NotifyIcon notifyIcon;
        private System.Windows.Window managedWindow;
        /// <summary>
        /// While false, every close request becomes a hide; once true, the close started by
        /// Shutdown goes through.
        /// </summary>
        private bool isClosing = false;

        public SystemTrayManager(System.Windows.Window window)
        {
            managedWindow = window;
            InitializeNotifyIcon();

            managedWindow.StateChanged += ManagedWindow_StateChanged;
            managedWindow.Closing += ManagedWindow_Closing;
        }

        public void MinimizeToTray()
        {
            HideToTray();
        }

        private void InitializeNotifyIcon()
        {
            // The icon starts hidden and is visible only while the window is in the tray; its
            // tooltip copies the window title at construction time.
            notifyIcon = new NotifyIcon
            {
                Icon = new Icon(Application.GetResourceStream(new Uri("pack://application:,,,/computer_ico.ico")).Stream),
                Visible = false,
                Text = managedWindow.Title
            };

            notifyIcon.MouseClick += NotifyIcon_MouseClick;
        }

        private void HideToTray()
        {
            managedWindow.Hide();
            notifyIcon.Visible = true;
        }

        private void ShowWindowFromTray()
        {
            // Queued on the window's dispatcher, so the restore runs as a separate UI work item
            // after the click handler returns.
            managedWindow.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                managedWindow.Visibility = Visibility.Visible;
                // Leaves the Minimized state that sent the window to the tray.
                managedWindow.WindowState = WindowState.Normal;
                managedWindow.Show();
                managedWindow.Activate();
                notifyIcon.Visible = false;

                // Ensure it gains focus
                managedWindow.Topmost = true;
                // Turning Topmost on and then off lifts the window above other windows without
                // pinning it there.
                managedWindow.Topmost = false;
            }));
        }

        private void NotifyIcon_MouseClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                ShowWindowFromTray();
            }
            else if (e.Button == MouseButtons.Right)
            {
                isClosing = true;
                Application.Current.Shutdown(); // Ensure full exit
            }
        }

        private void ManagedWindow_StateChanged(object sender, EventArgs e)
        {
            if (managedWindow.WindowState == WindowState.Minimized)
            {
                HideToTray();
            }
        }

        private void ManagedWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!isClosing)
            {
                // Cancelling keeps the window object alive, so the tray icon can show it again
                // later.
                e.Cancel = true;
                HideToTray();
            }
        }

        public void Dispose()
        {
            notifyIcon.Dispose();
        }
    }
}
