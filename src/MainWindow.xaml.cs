using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DallaVel.ViewModel;

namespace DallaVel
{
    /// <summary>
    /// The main window, bound to ViewModelLocator.Main. It writes the chart's PNG when
    /// MainViewModel raises Export at a report's end.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            ((MainViewModel)DataContext).Export += MainViewModel_Export;
        }

        /// <summary>
        /// Renders the chart element at its current size and saves it as PNG under the file name
        /// given.
        /// </summary>
        private void MainViewModel_Export(object sender, string fileName)
        {
            var bitmap = new RenderTargetBitmap((int)Chart.ActualWidth, (int)Chart.ActualHeight, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(Chart);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));

            using (FileStream stream = File.Create(fileName))
            {
                encoder.Save(stream);
            }
        }
    }
}
