/*
 * Lets the user keep a CSV list of hosts, each line a hostname and notes, shown sorted in a list
 * box as "HOSTNAME | notes" strings. Add, update and delete append to or rewrite the file at
 * _csvPath, then reload the list with LoadHosts, reset the text boxes to grey placeholders with
 * ClearFields and resize the window. Selected entries are turned back into a hostname by splitting
 * the displayed string at '|', and file lines are matched on their first field, ignoring case.
 * Holding Shift for one second switches the delete button to removing the whole file. A
 * credentials button stores a username and password for the selected host through a Credential
 * type found by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using SwatLauncher.Helpers;

namespace SwatLauncher
{
    public partial class ManageHostsWindow : System.Windows.Window
    {
        /// <summary>
        /// Path of the host CSV, with each line written by FormatCsvLine; the file may not exist
        /// yet.
        /// </summary>
        private readonly string _csvPath;

        /// <summary>
        /// True from a Shift key-down until key-up or deactivation; together with a stopped
        /// _shiftTimer it means Shift has been held a full second and the delete button acts on the
        /// whole CSV.
        /// </summary>
        private bool _isShiftKeyPressed;
        /// <summary>
        /// Runs while Shift has been held for less than ShiftHoldDuration; it fires once, because
        /// ShiftTimer_Tick stops it.
        /// </summary>
        private DispatcherTimer _shiftTimer;
        private const double ShiftHoldDuration = 1.0; // 1 second

        public ManageHostsWindow(string csvPath)
        {
            // InitializeComponent must run before LoadHosts, which fills HostsListBox.
            InitializeComponent();
            _csvPath = csvPath;
            LoadHosts();
            this.KeyDown += ManageHostsWindow_KeyDown;
            this.KeyUp += ManageHostsWindow_KeyUp;
            this.StateChanged += Window_StateChanged;
            _shiftTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(ShiftHoldDuration)
            };
            _shiftTimer.Tick += ShiftTimer_Tick;
            // Key-up never arrives while another window, such as a confirmation box, has focus,
            // so leaving this window ends the Shift hold as well.
            this.Deactivated += (s, e) => { _isShiftKeyPressed = false; _shiftTimer.Stop(); UpdateDeleteButtonAppearance(); };
        }

        /// <summary>
        /// Pads the window by 8 on every side while maximized and removes the padding otherwise,
        /// then re-applies the height limits.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                this.BorderThickness = new Thickness(8);
            }
            else
            {
                this.BorderThickness = new Thickness(0);
            }
            AdjustWindowSize();
        }

        private void DeleteHostButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Shift held for at least a second (flag set, timer already stopped) turns the click
            // into deleting the whole file; a shorter hold still deletes only the selected host.
            if (_isShiftKeyPressed && !_shiftTimer.IsEnabled)
            {
                DeleteCsv();
            }
            else
            {
                DeleteSelectedHost();
            }
        }

        /// <summary>
        /// Refreshing on hover lets the button show the current Shift mode when the pointer reaches
        /// it.
        /// </summary>
        private void DeleteHostButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            UpdateDeleteButtonAppearance();
        }

        private void DeleteHostButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            UpdateDeleteButtonAppearance();
        }

        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            HostnameTextBox.Focus();  // Set focus to HostnameTextBox
            AdjustWindowSize();
        }

        private void AddHostButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Hostnames are stored in upper case, so "web01" is saved as WEB01.
            string hostname = HostnameTextBox.Text.Trim().ToUpper();
            string notes = NotesTextBox.Text.Trim();
            // The grey placeholder counts as no notes.
            if (notes == "Notes")
            {
                notes = string.Empty;
            }

            // The placeholder text is rejected in any case, so a host named "hostname" cannot be
            // added.
            if (string.IsNullOrEmpty(hostname) || hostname.Equals("hostname", StringComparison.OrdinalIgnoreCase))
            {
                CustomMessageBox.Show("Hostname is required.", "Error", MessageBoxButton.OK);
                return;
            }

            string newLine = FormatCsvLine(hostname, notes);
            // Opening with append set to true creates the file if it is missing; a hostname
            // already in the file is appended as a further line.
            using (StreamWriter writer = new StreamWriter(_csvPath, true))
            {
                writer.WriteLine(newLine);
            }

            // Reloading rebuilds the list from the file, so the new host appears in sorted
            // position.
            LoadHosts();
            ClearFields();
            AdjustWindowSize();
        }

        private void UpdateHostButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            if (HostsListBox.SelectedItem == null)
            {
                CustomMessageBox.Show("Select a host to update.", "Error", MessageBoxButton.OK);
                return;
            }

            // The old hostname is the text before the first '|' of the displayed "HOSTNAME |
            // notes" string.
            string oldHostname = HostsListBox.SelectedItem.ToString().Split('|')[0].Trim();
            string newHostname = HostnameTextBox.Text.Trim().ToUpper();
            string newNotes = NotesTextBox.Text.Trim();
            if (newNotes == "Notes")
            {
                newNotes = string.Empty;
            }

            if (string.IsNullOrEmpty(newHostname) || newHostname.Equals("hostname", StringComparison.OrdinalIgnoreCase))
            {
                CustomMessageBox.Show("Hostname is required.", "Error", MessageBoxButton.OK);
                return;
            }

            // Only the first line whose first field matches the old hostname, ignoring case, is
            // replaced; later matching lines stay. If none matches, the file is written back
            // unchanged and no message is shown.
            var lines = File.ReadAllLines(_csvPath).ToList();
            for (int i = 0; i < lines.Count; i++)
            {
                var parts = ParseCsvLine(lines[i]);
                if (parts.Length >= 2 && parts[0].Trim().Equals(oldHostname, StringComparison.OrdinalIgnoreCase))
                {
                    lines[i] = FormatCsvLine(newHostname, newNotes);
                    break;
                }
            }

            File.WriteAllLines(_csvPath, lines);
            LoadHosts();
            ClearFields();
            AdjustWindowSize();
        }

        private void HostsListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Items built by LoadHosts contain " | ", so index 1 exists below. A null selection
            // resets both boxes to placeholders.
            if (HostsListBox.SelectedItem != null)
            {
                // Splits at the first '|' only, so a '|' inside the notes stays in NotesTextBox.
                var selectedHost = HostsListBox.SelectedItem.ToString().Split(new[] { '|' }, 2);
                HostnameTextBox.Text = selectedHost[0].Trim();
                NotesTextBox.Text = selectedHost[1].Trim();

                // White marks real text; grey, set by ClearFields, marks a placeholder.
                HostnameTextBox.Foreground = Brushes.White;
                NotesTextBox.Foreground = Brushes.White;
            }
            else
            {
                ClearFields();
            }
        }


        private void TextBox_GotFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.TextBox textBox)
            {
                // The check is on exact text, so notes typed as exactly "Notes" are cleared here
                // and saved as empty by add and update.
                if (textBox.Text == "Hostname" || textBox.Text == "Notes")
                {
                    textBox.Text = string.Empty;
                    textBox.Foreground = Brushes.White;
                }
            }
        }

        private void TextBox_LostFocus(object sender, System.Windows.RoutedEventArgs e)
        {
            // Do nothing here to avoid reverting text to placeholder
        }

        private void ManageCredentials_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // With nothing selected the click does nothing and shows no message.
            if (HostsListBox.SelectedItem != null)
            {
                string selectedHost = HostsListBox.SelectedItem.ToString().Split('|')[0].Trim();
                ManageHostCredentials(selectedHost);
            }
        }

        private void DeleteSelectedHost()
        {
            if (HostsListBox.SelectedItem == null)
            {
                CustomMessageBox.Show("Select a host to delete.", "Error", MessageBoxButton.OK);
                return;
            }

            string selectedHost = HostsListBox.SelectedItem.ToString().Split('|')[0].Trim();
            var result = CustomMessageBox.Show($"Are you sure you want to delete the host '{selectedHost}'?", "Confirm Delete", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                try
                {
                    var lines = File.ReadAllLines(_csvPath).ToList();
                    int initialCount = lines.Count;
                    // Removes every line whose first field equals the hostname ignoring case, so
                    // duplicate lines go together; ParseCsvLine returns at least one field, so
                    // index 0 exists. The count difference tells whether anything matched.
                    lines.RemoveAll(line => ParseCsvLine(line)[0].Trim().Equals(selectedHost, StringComparison.OrdinalIgnoreCase));
                    int linesRemoved = initialCount - lines.Count;

                    if (linesRemoved > 0)
                    {
                        // The file is rewritten only when at least one line was removed.
                        File.WriteAllLines(_csvPath, lines);
                        LoadHosts();
                        ClearFields();
                        AdjustWindowSize();
                        CustomMessageBox.Show($"Host '{selectedHost}' has been deleted.", "Host Deleted", MessageBoxButton.OK);
                    }
                    else
                    {
                        CustomMessageBox.Show($"Failed to delete host '{selectedHost}'. Host not found.", "Error", MessageBoxButton.OK);
                    }
                }
                catch (Exception ex)
                {
                    CustomMessageBox.Show($"An error occurred while deleting the host: {ex.Message}", "Error", MessageBoxButton.OK);
                }
            }
        }

        private void DeleteCsv()
        {
            var result = CustomMessageBox.Show($"Are you sure you want to delete the entire CSV file?", "Confirm Delete", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.Yes)
            {
                try
                {
                    // If the file is already gone, the list is left as it is.
                    if (File.Exists(_csvPath))
                    {
                        File.Delete(_csvPath);
                        // The list is emptied directly, since LoadHosts would find no file anyway.
                        HostsListBox.Items.Clear();
                        ClearFields();
                        AdjustWindowSize();
                        CustomMessageBox.Show($"CSV file has been deleted.", "File Deleted", MessageBoxButton.OK);
                    }
                    else
                    {
                        CustomMessageBox.Show("CSV file not found. It may have been already deleted.", "File Not Found", MessageBoxButton.OK);
                    }
                }
                catch (Exception ex)
                {
                    CustomMessageBox.Show($"An error occurred while deleting the CSV file: {ex.Message}", "Error", MessageBoxButton.OK);
                }
            }
        }

        private void ManageHostsWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                // Auto-repeat sends KeyDown again while Shift stays down; this check keeps those
                // repeats from restarting the one-second timer.
                if (!_isShiftKeyPressed)
                {
                    _isShiftKeyPressed = true;
                    _shiftTimer.Start();
                }
            }
        }

        private void ManageHostsWindow_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                // Releasing either Shift key ends the hold, even before the second has passed, and
                // returns the button to host mode.
                _isShiftKeyPressed = false;
                _shiftTimer.Stop();
                UpdateDeleteButtonAppearance();
            }
        }

        /// <summary>
        /// Fires one second after Shift went down; stopping the timer is what makes the Delete CSV
        /// mode visible and active.
        /// </summary>
        private void ShiftTimer_Tick(object sender, EventArgs e)
        {
            _shiftTimer.Stop();
            UpdateDeleteButtonAppearance();
        }

        /// <summary>
        /// searchTerm filters on hostname or notes by case-insensitive substring; the calls in this
        /// class pass none, so all hosts are shown.
        /// </summary>
        private void LoadHosts(string searchTerm = "")
        {
            HostsListBox.Items.Clear();
            // A missing file leaves the list empty.
            if (!File.Exists(_csvPath)) return;

            // Lines with fewer than two fields are skipped, and the result is sorted by hostname
            // with the default culture-aware string comparison.
            var hosts = File.ReadLines(_csvPath)
                            .Select(line => ParseCsvLine(line))
                            .Where(parts => parts.Length >= 2)
                            .Select(parts => new { Hostname = parts[0].Trim(), Notes = parts[1].Trim() })
                            .Where(host => string.IsNullOrEmpty(searchTerm) ||
                                           host.Hostname.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0 ||
                                           host.Notes.IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0)
                            .OrderBy(host => host.Hostname);

            foreach (var host in hosts)
            {
                // Each item is a plain string that the selection, update, delete and credential
                // handlers split at '|'.
                HostsListBox.Items.Add($"{host.Hostname} | {host.Notes}");
            }

            // Queued at Background priority so it runs after layout has measured the new items and
            // ExtentWidth and ViewportWidth are current. The offset centres the content: an extent
            // of 400 in a viewport of 300 gives 50.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                var scrollViewer = UIHelper.GetScrollViewer(HostsListBox);
                if (scrollViewer != null)
                {
                    double horizontalOffset = (scrollViewer.ExtentWidth - scrollViewer.ViewportWidth) / 2;
                    scrollViewer.ScrollToHorizontalOffset(horizontalOffset);
                }
            }), DispatcherPriority.Background);

            AdjustWindowSize();
        }

        /// <summary>
        /// Placeholders are real text shown in grey; TextBox_GotFocus and the add and update
        /// handlers recognise them by their exact text.
        /// </summary>
        private void ClearFields()
        {
            HostnameTextBox.Text = "Hostname";
            NotesTextBox.Text = "Notes";
            HostnameTextBox.Foreground = Brushes.Gray;
            NotesTextBox.Foreground = Brushes.Gray;
        }

        /// <summary>
        /// Credentials are saved only if the dialog returns true; cancelling stores nothing.
        /// </summary>
        private void ManageHostCredentials(string hostname)
        {
            var inputWindow = new CredentialInputWindow(hostname);
            if (inputWindow.ShowDialog() == true)
            {
                SaveHostCredentials(hostname, inputWindow.Username, inputWindow.Password);
            }
        }

        private void SaveHostCredentials(string hostname, string username, string password)
        {
            // Searches every loaded assembly for the first type whose simple name is Credential,
            // in any namespace, and uses it through dynamic, so its members are bound at run time.
            var credType = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.Name == "Credential");

            if (credType != null)
            {
                dynamic credential = Activator.CreateInstance(credType);
                // The target name is the hostname prefixed with TERMSRV/, for example
                // TERMSRV/WEB01.
                credential.Target = "TERMSRV/" + hostname;
                credential.Username = username;
                credential.Password = password;
                // PersistanceType takes a value of that type's own enum, chosen by
                // GetLocalMachinePersistenceType.
                credential.PersistanceType = GetLocalMachinePersistenceType(credType);

                if (credential.Save())
                {
                    CustomMessageBox.Show($"Credentials for {hostname} saved successfully.", "Success", MessageBoxButton.OK);
                }
                else
                {
                    CustomMessageBox.Show($"Failed to save credentials for {hostname}.", "Error", MessageBoxButton.OK);
                }
            }
            else
            {
                CustomMessageBox.Show("CredentialManagement assembly could not be loaded.", "Error", MessageBoxButton.OK);
            }
        }

        private void UpdateDeleteButtonAppearance()
        {
            // Uses the same condition as DeleteHostButton_Click, so the label matches what a click
            // would do.
            if (_isShiftKeyPressed && !_shiftTimer.IsEnabled)
            {
                DeleteHostButton.Content = "Delete CSV";
                DeleteHostButton.Background = Brushes.DarkRed;
                DeleteHostButton.Foreground = Brushes.White;
            }
            else
            {
                DeleteHostButton.Content = "Delete Host";
                // ClearValue drops the local brushes, so the button falls back to its style or
                // default colours.
                DeleteHostButton.ClearValue(Control.BackgroundProperty);
                DeleteHostButton.ClearValue(Control.ForegroundProperty);
            }
        }

        /// <summary>
        /// This is a minimal parser. A quote switches quoting on or off and is dropped, and commas
        /// inside quotes are kept. An escaped double quote ("") inside quotes is kept as a literal
        /// quote. An empty line gives a one-element array.
        /// </summary>
        internal static string[] ParseCsvLine(string line)
        {
            List<string> values = new List<string>();
            bool inQuotes = false;
            string value = string.Empty;
            // previous holds the last character read. For "a""b" the steps are: open, a, close,
            // then the second quote follows a quote, so it adds a literal quote and reopens, then
            // b, close, giving a"b.
            char previous = '\0';

            foreach (char c in line)
            {
                if (c == '"' && inQuotes)
                {
                    inQuotes = false;
                }
                else if (c == '"' && !inQuotes)
                {
                    // A quote right after a closing quote is the second half of an escaped "".
                    if (previous == '"')
                    {
                        value += c;
                    }
                    inQuotes = true;
                }
                else if (c == ',' && !inQuotes)
                {
                    values.Add(value);
                    value = string.Empty;
                }
                else
                {
                    value += c;
                }
                previous = c;
            }
            // The last field is added after the loop, so "A," gives two fields, A and an empty
            // one.
            values.Add(value);
            return values.ToArray();
        }

        /// <summary>
        /// Notes are quoted so that commas inside them survive ParseCsvLine, and a quote inside
        /// them is doubled. For example, notes of "lab, rack 2" are written as HOST1,"lab, rack 2".
        /// </summary>
        internal static string FormatCsvLine(string hostname, string notes)
        {
            return $"{hostname},\"{notes.Replace("\"", "\"\"")}\"";
        }

        private void AdjustWindowSize()
        {
            // Heights are fixed estimates: 25 per list item and 180 for the rest of the window.
            double listBoxItemHeight = 25;
            double maxScreenHeight = SystemParameters.WorkArea.Height * 0.9;
            double minWindowHeight = 300;
            double baseWindowHeight = 180;

            double listBoxContentHeight = HostsListBox.Items.Count * listBoxItemHeight;
            // The list may grow to 90% of the work area less the fixed part: a work area 1000 high
            // gives a window limit of 900 and a list limit of 720.
            double maxListBoxHeight = Math.Max(0, maxScreenHeight - baseWindowHeight);
            HostsListBox.MaxHeight = maxListBoxHeight;

            MinHeight = minWindowHeight;
            MaxHeight = maxScreenHeight;

            // The height is set only while it is below 300; then 10 hosts give min(180 + 250, 900)
            // = 430. At 300 or more it is left to the user within MinHeight and MaxHeight.
            if (Height < minWindowHeight)
            {
                Height = Math.Min(baseWindowHeight + listBoxContentHeight, maxScreenHeight);
            }
        }

        private object GetLocalMachinePersistenceType(Type credentialType)
        {
            // Reads the enum type of the PersistanceType property of the found Credential type.
            var persistenceTypeEnum = credentialType.GetProperty("PersistanceType").PropertyType;
            // Picks the member named LocalComputer, ignoring case. Boxed enum values are never
            // null, so the fallback is used only when no name matches, and it is the first value
            // Enum.GetValues returns.
            return Enum.GetValues(persistenceTypeEnum)
                       .Cast<object>()
                       .FirstOrDefault(v => v.ToString().Equals("LocalComputer", StringComparison.OrdinalIgnoreCase)) ?? Enum.GetValues(persistenceTypeEnum).GetValue(0);
        }
    }
}
