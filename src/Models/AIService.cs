/*
 * Runs a game in which the local user plays White and a remote engine plays Black through a
 * SignalR hub. StartGame builds the connection, registers the OnAIMove handler and starts it, and
 * setting GameStarted then lets GameViewModel build the board. Each accepted user move is applied
 * locally, and the resulting FEN is sent together with GameID. The engine's reply arrives as a FEN
 * that replaces the whole board on the UI thread. Errors stop the hub, show a message and set
 * LobbyClosed, which GameViewModel turns into a return to the menu.
 */
using Chess;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.AspNetCore.SignalR.Client;

namespace ChessFrontEnd.Models
{
    public class AIService : IGameService, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Assigned only in StopGame; the error paths call it through ?. so they do nothing extra
        /// while it is unset.
        /// </summary>
        Action? OnGameStopped;

        #region Observables
        private string gameID;
        private ChessBoard chessBoard;
        private bool gameStarted;
        private bool lobbyClosed;
        private bool isMaster;

        /// <summary>
        /// Ties engine replies to the current game: OnAIMove drops any reply whose lobby id differs
        /// from this value.
        /// </summary>
        public string GameID
        {
            get => gameID;
            set
            {
                gameID = value;
                OnPropertyChanged(nameof(GameID));
            }
        }
        /// <summary>
        /// Replaced wholesale by each engine reply, but changed in place by MakeMove, which
        /// therefore raises the notification itself.
        /// </summary>
        public ChessBoard ChessBoard
        {
            get => chessBoard; set
            {
                chessBoard = value; OnPropertyChanged(nameof(ChessBoard));
            }
        }
        public bool GameStarted
        {
            get => gameStarted; set
            {
                gameStarted = value; OnPropertyChanged(nameof(GameStarted));
            }
        }
        public bool LobbyClosed
        {
            get => lobbyClosed; set
            {
                lobbyClosed = value; OnPropertyChanged(nameof(LobbyClosed));
            }
        }
        /// <summary>
        /// Always true here; GameViewModel uses it so that move targets are marked only while White
        /// is to move.
        /// </summary>
        public bool IsMaster
        {
            get => isMaster; set
            {
                isMaster = value; OnPropertyChanged(nameof(IsMaster));
            }
        } 
        /// <summary>
        /// Recomputed on each read, so the view sees a new value only when a method raises
        /// PropertyChanged for GameInfo.
        /// </summary>
        public string GameInfo => GetGameInfo();
        #endregion

        //Game Info
        public string LoadingInfo => "Connecting to AI...";

        public string PlayerWhiteName => "You";

        public string PlayerBlackName => "AI";


        private HubConnection hubConnection;

        public AIService()
        {
            // The first eight characters of a Guid string, lowercased, are eight hex digits,
            // because the first hyphen sits at index 8.
            GameID = Guid.NewGuid().ToString().Substring(0, 8).ToLower();
            ChessBoard = new ChessBoard();
            GameStarted = false;
            LobbyClosed = false;
            IsMaster = true;
        }

        #region SignalR
        private async Task AddHubEvents()
        {
            // The handler is registered before StartAsync, so no reply can arrive unhandled.
            // SignalR calls it off the UI thread, which is why the board swap goes through the
            // dispatcher.
            hubConnection.On<string, string>("OnAIMove", async (lobbyID, fen) =>
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // Replies for an earlier GameID are ignored, such as one still in flight when
                    // RestartGame issued a new id.
                    if (lobbyID != GameID)
                        return;

                    // Assigning the property raises ChessBoard, which makes GameViewModel refresh
                    // the square images.
                    ChessBoard = ChessBoard.LoadFromFen(fen);
                    OnPropertyChanged(nameof(GameInfo));
                })
                );
            });
        }
        #endregion

        /// <summary>
        /// Returns the end-game reason once the library reports an end state, and otherwise the
        /// side to move, using the library's text for that colour.
        /// </summary>
        private string GetGameInfo()
        {
            if (ChessBoard.EndGame != null)
            {
                return ChessBoard.EndGame.EndgameType switch
                {
                    EndgameType.Checkmate => $"Checkmate! {ChessBoard.EndGame.WonSide} wins.",
                    EndgameType.Stalemate => "Draw by stalemate.",
                    EndgameType.FiftyMoveRule => "Draw by 50-move rule.",
                    EndgameType.Repetition => "Draw by threefold repetition.",
                    EndgameType.InsufficientMaterial => "Draw due to insufficient mating material.",
                    _ => "Game over.",
                };
            }

            return $"{ChessBoard.Turn}'s turn!";
        }

        #region Methods
        public async void CancelGame(Action OnGameCanceled)
        {
            // The hub is stopped before LobbyClosed is set, so the menu comes back only after the
            // connection is down.
            await hubConnection.StopAsync();
            LobbyClosed = true;
            OnGameCanceled?.Invoke();
        }

        public async void MakeMove(Move move)
        {
            try
            {
                // A click on an empty origin square is dropped before any validation.
                if (ChessBoard[move.OriginalPosition] is null)
                    return;

                // The user plays White only; Black's moves come from the engine.
                if (!ChessBoard.IsValidMove(move) || !GameStarted || ChessBoard.Turn != PieceColor.White)
                    return;

                // Move changes the existing board object, so the setter never runs and both
                // notifications below are raised by hand.
                ChessBoard.Move(move);
                OnPropertyChanged(nameof(ChessBoard));
                OnPropertyChanged(nameof(GameInfo));

                // A finished game clears GameStarted, which blocks further moves and makes
                // GameViewModel rebuild the squares; otherwise the new position goes to the
                // engine, keyed by GameID.
                if (ChessBoard.EndGame is not null)
                    GameStarted = false;
                else
                    await hubConnection.SendAsync("MakeAIMove", GameID, ChessBoard.ToFen());
            }
            catch(Exception e)
            {
                // Any failure, sending included, tears down the connection and sets LobbyClosed,
                // which sends the user back to the menu.
                await hubConnection.StopAsync();
                MessageBox.Show("An error occured! " + e.Message);
                LobbyClosed = true;
                OnGameStopped?.Invoke();
            }
        }


        public void RestartGame()
        {
            // A fresh id makes OnAIMove discard engine replies that belong to the game being
            // replaced.
            this.GameID = Guid.NewGuid().ToString().Substring(0, 8).ToLower();
            this.ChessBoard = new ChessBoard();
            // Setting GameStarted makes GameViewModel rebuild every square from the new board.
            this.GameStarted = true;
            OnPropertyChanged(nameof(GameInfo));
        }

        public async void StartGame(Action OnGameStarted)
        {
            try
            {
                // The hub address comes from the CHESS_AI_HUB environment variable, with a
                // built-in default when the variable is unset.
                hubConnection = new HubConnectionBuilder()
                               .WithUrl(Environment.GetEnvironmentVariable("CHESS_AI_HUB") ?? "https://chess-backend.example/aihub")
                               .WithAutomaticReconnect()
                               .Build();

                await AddHubEvents();
                await hubConnection.StartAsync();

                // GameStarted is set before the callback, so GameViewModel has built FieldPieces
                // by the time GamePage is shown.
                GameStarted = true;
                OnGameStarted?.Invoke();
            }
            catch (Exception e)
            {
                await hubConnection.StopAsync();
                MessageBox.Show("An error occured! " + e.Message);
                // Setting LobbyClosed lets MenuPage hide its loading screen through
                // GameViewModel.OnMenuReturn.
                LobbyClosed = true;
                OnGameStopped?.Invoke();
            }
        }

        public async void StopGame(Action OnGameStopped)
        {
            // Stores the callback so the error paths of MakeMove and StartGame can reach it later.
            this.OnGameStopped = OnGameStopped;

            try
            {
                await hubConnection.StopAsync();
                OnGameStopped?.Invoke();
            }
            catch (Exception e)
            {
                await hubConnection.StopAsync();
                MessageBox.Show("An error occured! " + e.Message);
                lobbyClosed = true;
                OnGameStopped?.Invoke();
            }
        }
        #endregion

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

    }
}
