/*
 * Shows a modal, borderless message dialog styled by the application's RoundedWindowStyle resource
 * and returns a standard MessageBoxResult. Show builds a transparent window that hosts a new
 * instance of this control, fills in the title and message, and relabels or hides the two buttons
 * according to the button set. The button handlers set the host window's DialogResult, and Show
 * maps the value returned by ShowDialog to a MessageBoxResult.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SwatLauncher
{
    public partial class CustomMessageBox : UserControl
    {
        /// <summary>
        /// Loaded once and shared by every instance, so each dialog reuses the same bitmap instead
        /// of decoding the icon again.
        /// </summary>
        private static readonly ImageSource DefaultIcon = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/SwatLauncher;component/computer_ico.ico"));

        public CustomMessageBox()
        {
            InitializeComponent();
            IconImage.Source = DefaultIcon;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult on a window opened with ShowDialog ends the modal loop; Show
            // reads true as OK, or as Yes for the YesNo set.
            Window.GetWindow(this).DialogResult = true;
            Window.GetWindow(this).Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // False is read by Show as Cancel, or as No for the YesNo set.
            Window.GetWindow(this).DialogResult = false;
            Window.GetWindow(this).Close();
        }

        public static MessageBoxResult Show(string message, string title = "", MessageBoxButton buttons = MessageBoxButton.OK)
        {
            Window customMessageBox = new Window
            {
                Title = title,
                Content = new CustomMessageBox(),
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                WindowStyle = WindowStyle.None,
                AllowsTransparency = true,
                Background = System.Windows.Media.Brushes.Transparent,
                ResizeMode = ResizeMode.NoResize,
                Style = (Style)Application.Current.Resources["RoundedWindowStyle"]
            };

            // The content was created in the initializer just above, so this cast always succeeds.
            var content = (CustomMessageBox)customMessageBox.Content;
            content.TitleTextBlock.Text = title;
            content.MessageTextBlock.Text = message;

            switch (buttons)
            {
                case MessageBoxButton.OKCancel:
                    content.OkButton.Content = "OK";
                    content.CancelButton.Content = "Cancel";
                    content.CancelButton.Visibility = Visibility.Visible;
                    break;
                case MessageBoxButton.YesNo:
                    content.OkButton.Content = "Yes";
                    content.CancelButton.Content = "No";
                    content.CancelButton.Visibility = Visibility.Visible;
                    break;
                // Any other button set, YesNoCancel included, gets a single OK button with Cancel
                // collapsed, so such a dialog can only return OK or None.
                default:
                    content.OkButton.Content = "OK";
                    content.CancelButton.Visibility = Visibility.Collapsed;
                    break;
            }

            // Blocks until the window closes and yields true, false, or null when it closes
            // without a DialogResult.
            var result = customMessageBox.ShowDialog();

            if (result == true)
            {
                return buttons == MessageBoxButton.YesNo ? MessageBoxResult.Yes : MessageBoxResult.OK;
            }
            else if (result == false)
            {
                return buttons == MessageBoxButton.YesNo ? MessageBoxResult.No : MessageBoxResult.Cancel;
            }

            // Reached only when ShowDialog returned null.
            return MessageBoxResult.None;
        }
    }
}
