using System.Windows;

namespace SwatLauncher
{
    public partial class App : Application
    {
    }
}
