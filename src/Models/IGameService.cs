namespace ChessFrontEnd.Models
{
    using Chess;
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Interface representing a chess game service.
    /// </summary>
    public interface IGameService : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the unique identifier for the current game.
        /// </summary>
        string GameID { get; set; }

        /// <summary>
        /// Gets or sets the chess board for the current game.
        /// </summary>
        ChessBoard ChessBoard { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the game has started.
        /// </summary>
        bool GameStarted { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the lobby is closed.
        /// </summary>
        bool LobbyClosed { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the current user is the game master (host).
        /// </summary>
        bool IsMaster { get; set; }

        /// <summary>
        /// Gets information about the current game state.
        /// </summary>
        string GameInfo { get; }

        /// <summary>
        /// Gets information used during the loading/joining phase.
        /// </summary>
        string LoadingInfo { get; }

        /// <summary>
        /// Gets the name of the player playing white.
        /// </summary>
        string PlayerWhiteName { get; }

        /// <summary>
        /// Gets the name of the player playing black.
        /// </summary>
        string PlayerBlackName { get; }

        /// <summary>
        /// Starts the chess game.
        /// </summary>
        /// <param name="OnGameStarted">Callback triggered when the game starts.</param>
        void StartGame(Action OnGameStarted);

        /// <summary>
        /// Stops the chess game.
        /// </summary>
        /// <param name="OnGameStopped">Callback triggered when the game stops.</param>
        void StopGame(Action OnGameStopped);

        /// <summary>
        /// Cancels the chess game.
        /// </summary>
        /// <param name="OnGameCanceled">Callback triggered when the game is canceled.</param>
        void CancelGame(Action OnGameCanceled);

        /// <summary>
        /// Makes a move on the chess board.
        /// </summary>
        /// <param name="move">The move to make.</param>
        void MakeMove(Move move);

        /// <summary>
        /// Restarts the current game.
        /// </summary>
        void RestartGame();
    }
}
