using System.Windows;

namespace DallaVel
{
    /// <summary>
    /// The main window, bound to ViewModelLocator.Main.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
