/*
 * Shows a draggable dialog that edits the username and password stored under one credential
 * target, either `TERMSRV/<hostname>` or `SwatLauncher`. On opening, it looks up a type named
 * Credential by reflection and prefills the fields from it. One action button changes its label
 * and action with the input: Cancel, Save Creds, Continue, or Delete Creds after Shift is held for
 * the hold duration. The caller reads Username, Password and CredentialsChanged once DialogResult
 * is true.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace SwatLauncher
{
    public partial class CredentialInputWindow : Window
    {
        public string Username { get; private set; }
        public string Password { get; private set; }
        /// <summary>
        /// Computed once, at the moment the dialog is accepted; it is not updated afterwards.
        /// </summary>
        public bool CredentialsChanged { get; private set; }

        private const string UsernamePlaceholder = "Username";
        private const string PasswordPlaceholderText = "Password";
        /// <summary>
        /// Both stay null when nothing was loaded or after a delete, so any valid input then counts
        /// as changed.
        /// </summary>
        private string originalUsername;
        private string originalPassword;
        private string credentialTarget;
        private bool isShiftPressed;
        private DispatcherTimer shiftTimer;
        private const double ShiftHoldDuration = 1.0; // 1 second

        public CredentialInputWindow(string hostname = null)
        {
            InitializeComponent();
            this.MouseDown += Window_MouseDown;
            // UpdateButtonContent runs inside this call before shiftTimer exists; that works only
            // because isShiftPressed is still false, so the timer check short-circuits.
            LoadExistingCredentials(hostname);
            shiftTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(ShiftHoldDuration) };
            shiftTimer.Tick += ShiftTimer_Tick;
            // Key-up never arrives while another window has focus, so leaving this window ends the
            // Shift hold as well.
            Deactivated += (s, e) => { isShiftPressed = false; shiftTimer.Stop(); UpdateButtonContent(); };
            Title = hostname != null ? $"Enter RDP Credentials for {hostname}" : "Enter RDP Credentials";
        }

        /// <summary>
        /// A single tick marks the hold as complete: stopping the timer makes `isShiftPressed
        /// &amp;&amp; !shiftTimer.IsEnabled` true, which is the delete-mode test.
        /// </summary>
        private void ShiftTimer_Tick(object sender, EventArgs e)
        {
            shiftTimer.Stop();
            UpdateButtonContent(); // Now change the button content
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                DragMove();
            }
        }

        private void UsernameTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // The placeholder is stored as real text, so only that exact string is cleared; typed
            // text is left alone.
            if (UsernameTextBox.Text == UsernamePlaceholder)
            {
                UsernameTextBox.Text = string.Empty;
                UsernameTextBox.Foreground = Brushes.White;
            }
        }

        private void UsernameTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            // Whitespace-only input is replaced by the placeholder, which IsInputValid then
            // rejects.
            if (string.IsNullOrWhiteSpace(UsernameTextBox.Text))
            {
                UsernameTextBox.Text = UsernamePlaceholder;
                UsernameTextBox.Foreground = Brushes.Gray;
            }
            // Username edits only refresh the button here; password edits refresh it on every
            // keystroke.
            UpdateButtonContent();
        }

        private void PasswordBox_GotFocus(object sender, RoutedEventArgs e)
        {
            PasswordPlaceholder.Visibility = Visibility.Collapsed;
        }

        private void PasswordBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(PasswordBox.Password))
            {
                PasswordPlaceholder.Visibility = Visibility.Visible;
            }
            UpdateButtonContent();
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            UpdateButtonContent();
        }

        private void ActionButton_Click(object sender, RoutedEventArgs e)
        {
            // This repeats the delete-mode test from UpdateButtonContent, so a click does whatever
            // the label currently shows.
            if (isShiftPressed && !shiftTimer.IsEnabled)
            {
                DeleteCredentials();
            }
            else
            {
                if (IsInputValid())
                {
                    Username = UsernameTextBox.Text;
                    Password = PasswordBox.Password;
                    // Must be read before DialogResult is set, because setting it closes the
                    // window.
                    CredentialsChanged = HasCredentialsChanged();
                    DialogResult = true;
                }
                else
                {
                    DialogResult = false; // This will close the window and indicate cancellation
                }
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                // Auto-repeat sends more KeyDown events while Shift is held; this guard keeps
                // those from restarting the timer, so the hold is timed from the first press.
                if (!isShiftPressed)
                {
                    isShiftPressed = true;
                    shiftTimer.Start();
                }
            }
        }

        private void Window_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                // A release before the tick stops the timer early, and the button never enters
                // delete mode.
                isShiftPressed = false;
                shiftTimer.Stop();
                UpdateButtonContent(); // Update button content when Shift is released
            }
        }

        private void LoadExistingCredentials(string hostname = null)
        {
            // Use dynamic to access the Credential class
            var credentialType = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.Name == "Credential");

            if (credentialType != null)
            {
                dynamic credential = Activator.CreateInstance(credentialType);
                // The chosen target is saved so DeleteCredentials acts on the same entry.
                credentialTarget = hostname != null ? $"TERMSRV/{hostname}" : "SwatLauncher";
                credential.Target = credentialTarget;

                // If Load returns false, the fields keep their placeholders and the originals stay
                // null.
                if (credential.Load())
                {
                    originalUsername = credential.Username;
                    originalPassword = credential.Password;

                    UsernameTextBox.Text = originalUsername;
                    UsernameTextBox.Foreground = Brushes.White;

                    PasswordBox.Password = originalPassword;
                    PasswordPlaceholder.Visibility = Visibility.Collapsed;
                }
            }

            UpdateButtonContent();
        }

        private void UpdateButtonContent()
        {
            // Checked first, so delete mode overrides the input state; for example, a dialog whose
            // input would show Continue still shows Delete Creds once Shift has been held.
            if (isShiftPressed && !shiftTimer.IsEnabled)
            {
                // Shift has been held for `ShiftHoldDuration`
                ActionButton.Content = "Delete Creds";
                ActionButton.Background = new SolidColorBrush(Colors.DarkRed);
                ActionButton.Foreground = Brushes.White;
            }
            else if (!IsInputValid())
            {
                ActionButton.Content = "Cancel";
                ActionButton.ClearValue(Button.BackgroundProperty);
                ActionButton.ClearValue(Button.ForegroundProperty);
            }
            else if (HasCredentialsChanged())
            {
                ActionButton.Content = "Save Creds";
                ActionButton.ClearValue(Button.BackgroundProperty);
                ActionButton.ClearValue(Button.ForegroundProperty);
            }
            else
            {
                ActionButton.Content = "Continue";
                ActionButton.ClearValue(Button.BackgroundProperty);
                ActionButton.ClearValue(Button.ForegroundProperty);
            }
        }

        /// <summary>
        /// A username equal to the placeholder text is treated as empty. A password made only of
        /// whitespace is also rejected.
        /// </summary>
        private bool IsInputValid()
        {
            return !string.IsNullOrWhiteSpace(UsernameTextBox.Text) && UsernameTextBox.Text != UsernamePlaceholder &&
                   !string.IsNullOrWhiteSpace(PasswordBox.Password);
        }

        /// <summary>
        /// Compares the raw field text against the loaded values. For example, with nothing loaded
        /// the originals are null, so a valid pair such as "bob"/"x" gives true and the button
        /// shows Save Creds.
        /// </summary>
        private bool HasCredentialsChanged()
        {
            return UsernameTextBox.Text != originalUsername || PasswordBox.Password != originalPassword;
        }

        private void DeleteCredentials()
        {
            // Use dynamic to access the Credential class
            var credentialType = AppDomain.CurrentDomain.GetAssemblies()
                .SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.Name == "Credential");

            if (credentialType != null)
            {
                dynamic credential = Activator.CreateInstance(credentialType);
                // Deletes the entry that LoadExistingCredentials loaded.
                credential.Target = credentialTarget;

                // The fields and originals are reset only when Delete returns true; on failure
                // they keep their current values.
                if (credential.Delete())
                {
                    CustomMessageBox.Show("Credentials deleted successfully.", "Credentials Deleted", MessageBoxButton.OK);
                    // The placeholder is restored, so the input becomes invalid and the button
                    // will read Cancel after the refresh below.
                    UsernameTextBox.Text = UsernamePlaceholder;
                    UsernameTextBox.Foreground = Brushes.Gray;
                    PasswordBox.Clear();
                    PasswordPlaceholder.Visibility = Visibility.Visible;
                    originalUsername = null;
                    originalPassword = null;
                }
                else
                {
                    CustomMessageBox.Show("Failed to delete credentials.", "Error", MessageBoxButton.OK);
                }
            }
            else
            {
                CustomMessageBox.Show("CredentialManagement assembly could not be loaded.", "Error", MessageBoxButton.OK);
            }

            // Cleared on every path so the button leaves delete mode right away, even though Shift
            // may still be physically held.
            isShiftPressed = false;
            UpdateButtonContent();
        }
    }
}
