/*
 * Runs a two-player game on one board with no network, offering the same members as AIService so
 * GameViewModel and MenuPage treat both alike. StartGame only sets GameStarted, which makes
 * GameViewModel build the squares, and then runs the navigation callback. MakeMove accepts moves
 * for either colour and applies them in place. A finished game clears GameStarted until
 * RestartGame sets it again. StopGame sets LobbyClosed, which GameViewModel also turns into a menu
 * return.
 */
using Chess;
using System;
using System.Runtime.CompilerServices;
using System.Windows;

namespace ChessFrontEnd.Models
{
    public class OfflineService : IGameService, System.ComponentModel.INotifyPropertyChanged
    {
        #region Observables
        private string gameID;
        private ChessBoard chessBoard;
        private bool gameStarted;
        private bool lobbyClosed;
        private bool isMaster;

        public string GameID
        {
            get => gameID;
            set
            {
                gameID = value;
                OnPropertyChanged(nameof(GameID));
            }
        }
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
        /// Kept true; together with the OfflineService check in GameViewModel.MarkPossibleMoves,
        /// this lets targets be marked for both colours.
        /// </summary>
        public bool IsMaster
        {
            get => isMaster; set
            {
                isMaster = value; OnPropertyChanged(nameof(IsMaster));
            }
        }
        #endregion
        #region Game Info
        public string PlayerWhiteName => "Player A";

        public string PlayerBlackName => "Player B";

        public string LoadingInfo => "Loading Game ...";

        public string GameInfo => GetGameInfo();
        #endregion
        public OfflineService()
        {
            this.GameID = Guid.NewGuid().ToString().Substring(0, 8).ToLower();
            this.ChessBoard = new ChessBoard();
            this.GameStarted = false;
            this.LobbyClosed = false;
            this.IsMaster = true;
        }

        /// <summary>
        /// Returns the end-game reason once the library reports an end state, and otherwise names
        /// the side to move.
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
        public void MakeMove(Move move)
        {
            if (ChessBoard[move.OriginalPosition] is null)
                return;

            // Unlike AIService, no turn check is made here; moves before StartGame or after a
            // finished game are dropped.
            if (!ChessBoard.IsValidMove(move) || !GameStarted)
                return;

            // Move changes the board in place, so the setter does not fire and the ChessBoard
            // notification is raised by hand to refresh the squares.
            ChessBoard.Move(move);
            OnPropertyChanged(nameof(ChessBoard));
            OnPropertyChanged(nameof(GameInfo));

            // Clearing GameStarted blocks further moves and makes GameViewModel rebuild the
            // squares from the final position.
            if(ChessBoard.EndGame is not null)
                GameStarted = false;
        }

        public void CancelGame(Action OnGameCanceled)
        {
            // Nothing needs tearing down offline, so cancelling only runs the callback.
            OnGameCanceled?.Invoke();
        }

        /// <summary>
        /// The board is replaced and GameStarted set again, so moves are allowed after a finished
        /// game.
        /// </summary>
        public void RestartGame()
        {
            // GameID is kept, since nothing here is keyed by it.
            this.ChessBoard = new ChessBoard();
            this.GameStarted = true;
            OnPropertyChanged(nameof(GameInfo));
        }
        #endregion

        public void StartGame(Action OnGameStarted)
        {
            GameStarted = true;
            OnGameStarted?.Invoke();
            // GameInfo is raised so the status text shows the side to move from the start.
            OnPropertyChanged(nameof(GameInfo));
        }

        public void StopGame(Action OnGameStopped)
        {
            // LobbyClosed is set before the callback, so GameViewModel raises OnMenuReturn from
            // the notification first.
            LobbyClosed = true;
            OnGameStopped?.Invoke();
        }

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
