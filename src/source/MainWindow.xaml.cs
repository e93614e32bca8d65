/*
 * Builds the main window and sets a new MainViewModel as its data context, which starts the
 * simulation.
 */
using System.Timers;
using System.Windows;

namespace RALRANO
{
    /// <summary>
    ///     Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = new ViewModel.MainViewModel();
        }
    }
}
