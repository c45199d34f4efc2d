/*
 * Checks that the build embeds the compiled main window and the tray icon in the program's
 * g.resources, where WPF pack URIs are resolved.
 */
using System.Collections;
using System.Linq;
using System.Resources;
using Xunit;

namespace SwatLauncher.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void ProgramHoldsStartWindowAndTrayIcon()
        {
            // App.xaml opens MainWindow.xaml, and SystemTrayManager and CustomMessageBox load the icon by pack URI.
            using (var reader = new ResourceReader(typeof(ADScanner).Assembly.GetManifestResourceStream("SwatLauncher.g.resources")))
            {
                var names = reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key).ToList();
                // WPF stores compiled XAML as BAML under a lower-cased name.
                Assert.Contains("mainwindow.baml", names);
                Assert.Contains("computer_ico.ico", names);
            }
        }
    }
}
