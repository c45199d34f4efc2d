/*
 * Modal prompt that collects a domain name, showing gray placeholder text while the box is empty
 * and switching the single action button between Scan and Cancel as the text changes. Clicking the
 * button stores the trimmed text in DomainName and closes the dialog with true only for real
 * input, otherwise with false.
 */
using System.Windows;
using System.Windows.Input;

namespace SwatLauncher
{
    public partial class DomainInputWindow : Window
    {
        /// <summary>
        /// Also serves as the empty marker, so text equal to this string counts as no input in
        /// every check below.
        /// </summary>
        private const string DomainPlaceholder = "Enter Domain to Scan";

        public string DomainName { get; private set; }

        public DomainInputWindow()
        {
            InitializeComponent();

            this.MouseDown += Window_MouseDown;

            DomainTextBox.GotFocus += DomainTextBox_GotFocus;
            DomainTextBox.LostFocus += DomainTextBox_LostFocus;
            DomainTextBox.TextChanged += DomainTextBox_TextChanged;
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is down, so other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

        private void DomainTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (DomainTextBox.Text == DomainPlaceholder)
            {
                DomainTextBox.Text = string.Empty;
                DomainTextBox.Foreground = System.Windows.Media.Brushes.White;
            }
        }

        private void DomainTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(DomainTextBox.Text))
            {
                DomainTextBox.Text = DomainPlaceholder;
                DomainTextBox.Foreground = System.Windows.Media.Brushes.Gray;
                ScanButton.Content = "Cancel";
            }
        }

        private void DomainTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            ScanButton.Content = (DomainTextBox.Text != DomainPlaceholder && !string.IsNullOrWhiteSpace(DomainTextBox.Text)) ? "Scan" : "Cancel";
        }

        private void ScanButton_Click(object sender, RoutedEventArgs e)
        {
            DomainName = DomainTextBox.Text.Trim();
            // Whitespace-only text or the untouched placeholder gives false, so a true result
            // means DomainName is non-empty and not the placeholder.
            DialogResult = DomainName != DomainPlaceholder && !string.IsNullOrWhiteSpace(DomainName);
        }
    }
}
