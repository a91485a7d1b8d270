/*
 * Lets the user pick a game type from buttons whose Tag holds a number. It builds the matching
 * game service and its GameViewModel, and shows a loading overlay while the service starts. A
 * successful start navigates to GamePage. The Cancel button or a closed lobby re-enables the
 * button and hides the overlay.
 */
using ChessFrontEnd.ViewModels;
using System.Windows;
using System.Windows.Controls;
using ChessFrontEnd.Models;

namespace ChessFrontEnd.View
{
    /// <summary>
    /// Interaction logic for MenuPage.xaml
    /// </summary>
    public partial class MenuPage : Page
    {
        /// <summary>
        /// The Cancel handler for the current choice, kept so it can be removed before a new one is
        /// attached, which stops handlers from piling up on the button.
        /// </summary>
        private RoutedEventHandler? cancelHandler;

        public MenuPage()
        {
            InitializeComponent();
        }

        private void ChooseGame(object sender, RoutedEventArgs e)
        {
            if(sender is not Button btn)
            {
                return;
            }
            // A button without a string Tag counts as 0, the offline game; a Tag that is not a
            // number does nothing.
            var option = btn.Tag as string ?? "0";

            if(int.TryParse(option, out var gameType))
            {
                // Tag 1 joins the typed lobby, or any lobby when the lobby box is empty; tag 2
                // creates one; any other number throws.
                IGameService gameService = gameType switch
                {
                    0 => new OfflineService(),
                    1 => new OnlineService(
                            NameInput.Text,
                            string.IsNullOrEmpty(LobbyIDInput.Text) ? "JoinAnyLobby" : "JoinLobby",
                            LobbyIDInput.Text
                            ),
                    2 => new OnlineService(NameInput.Text, "CreateLobby", ""),
                    3 => new AIService(),
                    _ => throw new System.Exception($"Game Service {gameType} does not exits!")
                };

                EnableLoadingScreen(gameService.LoadingInfo, btn, gameService);

                // The view model subscribes to the service before StartGame, so it sees
                // GameStarted and builds the squares before GamePage appears.
                var viewModel = new GameViewModel(gameService);
                // A start that fails closes the lobby, which gives the menu back as Cancel does.
                viewModel.OnMenuReturn += () => { btn.IsEnabled = true; LoadingScreen.Visibility = Visibility.Hidden; };
                gameService.StartGame(() => NavigationService.Navigate(new GamePage(viewModel)));
            }
        }

        private void EnableLoadingScreen(string text, Button btn, IGameService gameService)
        {
            btn.IsEnabled = false;
            LoadingScreenText.Text = text;

            if (cancelHandler != null)
                CancelButton.Click -= cancelHandler;
            cancelHandler = (object obj, RoutedEventArgs e) =>
            {
                DisableLoadingScreen(btn, gameService);
            };
            CancelButton.Click += cancelHandler;

            LoadingScreen.Visibility = Visibility.Visible;
        }

        private void DisableLoadingScreen(Button btn, IGameService gameService)
        {
            // The overlay is restored only through the service's callback, after its own cancel
            // work is done.
            gameService.CancelGame(() => {
                btn.IsEnabled = true;
                LoadingScreen.Visibility = Visibility.Hidden;
            });
        }
    }
}
