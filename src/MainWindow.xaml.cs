/*
 * Hosts the app's single window, whose MainView frame starts on the menu page once the XAML is
 * loaded.
 */
using ChessFrontEnd.View;
using System.Windows;

namespace ChessFrontEnd
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            MainView.Navigate(new MenuPage());
        }
    }
}
