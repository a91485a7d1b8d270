/*
 * Shows a running game bound to the given view model; when that is a GameViewModel, its
 * menu-return event sends this page's frame to a new MenuPage.
 */
using ChessFrontEnd.ViewModels;
using System.Windows.Controls;

namespace ChessFrontEnd.View
{
    /// <summary>
    /// Interaction logic for GamePage.xaml
    /// </summary>
    public partial class GamePage : Page
    {
        public GamePage(object DataContext)
        {
            InitializeComponent();
            this.DataContext = DataContext;

            if(DataContext is GameViewModel vm)
            {
                vm.OnMenuReturn += () => NavigationService.Navigate(new  MenuPage());
            }
        }
    }
}
