/*
 * Shows the hosts from hosts.csv in a list sorted by name. Double-clicking a host starts a Remote
 * Desktop session and then sends the window to the tray. The other buttons edit the list, add
 * servers found by a domain scan, or set the launcher's stored credential. Every read and write of
 * the file goes through ManageHostsWindow.ParseCsvLine and FormatCsvLine, and each action that can
 * change the file ends with LoadHosts, so the list matches the file again. The first time a host
 * is opened without a credential entry of its own, the launcher's entry is copied to it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using CredentialManagement;
using SwatLauncher.Helpers;

namespace SwatLauncher
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The host list beside the exe, in the format that ManageHostsWindow reads and writes.
        /// </summary>
        private readonly string _csvPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "hosts.csv");

        /// <summary>
        /// The launcher's own entry. Creating it loads the CredentialManagement assembly, where
        /// CredentialInputWindow and ManageHostsWindow find the Credential type by name.
        /// </summary>
        private readonly Credential _launcherCredential = new Credential { Target = "SwatLauncher" };
        /// <summary>
        /// Built in the constructor with this window and disposed when the window closes; its
        /// MinimizeToTray is handed to the close animation after a connection starts.
        /// </summary>
        private readonly SystemTrayManager _systemTrayManager;

        public MainWindow()
        {
            InitializeComponent();
            _systemTrayManager = new SystemTrayManager(this);
            WindowPlacementManager.SetupWindowPlacement(this, "MainWindowPlacement");
            // The first show and each restore from the tray animate the window in, which also
            // undoes the close animation.
            IsVisibleChanged += (sender, e) =>
            {
                if (IsVisible)
                {
                    WindowAnimationHelper.AnimateWindowOpen(this);
                }
            };
            Closed += (sender, e) => _systemTrayManager.Dispose();
            LoadHosts();
        }

        /// <summary>
        /// Clears the list before refilling it, so repeated calls after edits never duplicate
        /// items; a missing file leaves the list empty.
        /// </summary>
        private void LoadHosts()
        {
            HostsListBox.Items.Clear();
            if (!File.Exists(_csvPath)) return;

            // Lines with fewer than two fields are skipped, and rows are ordered by their trimmed
            // host name.
            var hosts = File.ReadLines(_csvPath)
                            .Select(ManageHostsWindow.ParseCsvLine)
                            .Where(parts => parts.Length >= 2)
                            .OrderBy(parts => parts[0].Trim());

            foreach (var parts in hosts)
            {
                // Items read like "SRV1 | File server", a form that the double-click handler
                // splits on '|' to get the host back.
                HostsListBox.Items.Add($"{parts[0].Trim()} | {parts[1].Trim()}");
            }
        }

        private void HostsListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (HostsListBox.SelectedItem == null) return;

            // For "SRV1 | File server", the split gives "SRV1 " and Trim gives "SRV1".
            string hostname = HostsListBox.SelectedItem.ToString().Split('|')[0].Trim();
            // Remote Desktop signs in with the host's own entry, else with the launcher's.
            var hostCredential = new Credential { Target = "TERMSRV/" + hostname };
            // An existing host entry is left as it is, and the launcher entry is read only when
            // the host has none; if neither exists, mstsc starts with no stored entry.
            if (!hostCredential.Load() && _launcherCredential.Load())
            {
                hostCredential.Username = _launcherCredential.Username;
                hostCredential.Password = _launcherCredential.Password;
                hostCredential.PersistanceType = PersistanceType.LocalComputer;
                hostCredential.Save();
            }

            // mstsc runs on its own and is not waited for; the launcher goes on to hide itself.
            Process.Start("mstsc.exe", "/v:" + hostname);
            WindowAnimationHelper.AnimateWindowClose(this, _systemTrayManager.MinimizeToTray);
        }

        private void ManageHostsButton_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog blocks until the dialog closes, so the reload below sees whatever it
            // saved, whatever the dialog result.
            new ManageHostsWindow(_csvPath) { Owner = this }.ShowDialog();
            LoadHosts();
        }

        private void ScanDomainButton_Click(object sender, RoutedEventArgs e)
        {
            var domainWindow = new DomainInputWindow { Owner = this };
            // Cancel or closing the dialog gives false or null, and nothing is scanned.
            if (domainWindow.ShowDialog() != true) return;

            List<(string DisplayName, string Description)> servers;
            try
            {
                servers = new ADScanner().ScanDomainForServers(domainWindow.DomainName);
            }
            catch (Exception ex)
            {
                // Any scan failure is only shown, and the file is not touched.
                CustomMessageBox.Show(ex.Message, "Error", MessageBoxButton.OK);
                return;
            }

            // Host names already in the file are compared case-insensitively, so a stored "srv1"
            // keeps a scanned "SRV1" out.
            var knownHosts = new HashSet<string>(File.Exists(_csvPath) ? File.ReadLines(_csvPath).Select(line => ManageHostsWindow.ParseCsvLine(line)[0].Trim()) : Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
            int added = 0;
            // Opens in append mode, which creates the file if it does not exist.
            using (StreamWriter writer = new StreamWriter(_csvPath, true))
            {
                foreach (var server in servers)
                {
                    // For example, " srv3.corp " is stored as "SRV3.CORP". HashSet.Add returns
                    // false for names already in the file and for repeats within the scan, so each
                    // name is written once.
                    string hostname = server.DisplayName.Trim().ToUpper();
                    if (knownHosts.Add(hostname))
                    {
                        writer.WriteLine(ManageHostsWindow.FormatCsvLine(hostname, server.Description));
                        added++;
                    }
                }
            }

            // Counts only new lines: three scanned servers, one already listed, gives "2 servers
            // added."
            CustomMessageBox.Show($"{added} servers added.", "Domain Scan", MessageBoxButton.OK);
            // Runs after the writer is disposed, so the appended lines are on disk when the file
            // is read back.
            LoadHosts();
        }

        private void CredentialsButton_Click(object sender, RoutedEventArgs e)
        {
            var inputWindow = new CredentialInputWindow { Owner = this };
            // The stored entry changes only when the dialog is confirmed and it reports a change.
            if (inputWindow.ShowDialog() == true && inputWindow.CredentialsChanged)
            {
                _launcherCredential.Username = inputWindow.Username;
                _launcherCredential.Password = inputWindow.Password;
                _launcherCredential.PersistanceType = PersistanceType.LocalComputer;
                if (!_launcherCredential.Save())
                {
                    CustomMessageBox.Show("Failed to save credentials.", "Error", MessageBoxButton.OK);
                }
            }
        }
    }
}
