using System.Windows;

namespace DallaVel
{
    /// <summary>
    /// The program's start: App.xaml holds the ViewModelLocator and opens MainWindow.
    /// </summary>
    public partial class App : Application
    {
    }
}
