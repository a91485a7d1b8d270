/*
 * Connects the game to a SignalR lobby hub and mirrors the server's state as bindable properties.
 * StartGame builds the connection, registers the server-message handlers, connects, and then sends
 * the join or create request chosen in the constructor. From then on the server drives all state
 * through those handlers, which replace the board, flags or names on the UI thread and raise
 * PropertyChanged. MakeMove, RestartGame and StopGame only send requests and wait for the server's
 * replies. Each catch block stops the connection, shows the error, closes the lobby flag and calls
 * the stop callback that StopGame stored.
 */
using Chess;
using Microsoft.AspNetCore.SignalR.Client;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;

namespace ChessFrontEnd.Models
{
    public class OnlineService : IGameService
    {
        private string gameID;
        /// <summary>
        /// Setters raise PropertyChanged under the property's own name through CallerMemberName, so
        /// bindings refresh on every assignment, even when the value is unchanged.
        /// </summary>
        public string GameID
        {
            get { return gameID; }
            set
            {
                gameID = value;
                OnPropertyChanged();
            }
        }

        private ChessBoard chessBoard;
        public ChessBoard ChessBoard
        {
            get { return chessBoard; }
            set
            {
                chessBoard = value;
                OnPropertyChanged();
            }
        }

        private bool gameStarted;
        public bool GameStarted
        {
            get { return gameStarted; }
            set
            {
                gameStarted = value;
                OnPropertyChanged();
            }
        }

        private bool lobbyClosed;
        public bool LobbyClosed
        {
            get { return lobbyClosed; }
            set
            {
                lobbyClosed = value;
                OnPropertyChanged();
            }
        }

        private bool isMaster;
        public bool IsMaster
        {
            get { return isMaster; }
            set
            {
                isMaster = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Computed on each read from the current board, so it has no notification of its own; the
        /// GameUpdate and RestartGame handlers raise it by name after replacing the board.
        /// </summary>
        public string GameInfo
        {
            get
            {
                return GetGameInfo();
            }
        }

        public string LoadingInfo
        {
            get
            {
                return "Joining Lobby...";
            }
        }

        /// <summary>
        /// Neither name has a setter. Only the GetName handler writes these fields, and it then
        /// raises notifications for both properties by hand.
        /// </summary>
        private string playerWhiteName;
        public string PlayerWhiteName
        {
            get { return playerWhiteName; }
        }

        private string playerBlackName;
        public string PlayerBlackName
        {
            get { return playerBlackName; }
        }

        /// <summary>
        /// Set once by the constructor and read by StartGame: startMethod picks the hub method,
        /// joinLobbyID is sent only for "JoinLobby", and name goes with every join request.
        /// </summary>
        private string joinLobbyID;
        private string startMethod;
        private string name;

        /// <summary>
        /// OnGameStarted runs when the server sends StartGame. OnGameStopped, stored by StopGame,
        /// runs from the catch blocks. Both stay null until those methods are called, which is why
        /// they are invoked with null-conditional calls.
        /// </summary>
        private Action OnGameStarted;
        private Action OnGameStopped;
        /// <summary>
        /// Only stores settings; no connection is made until StartGame. With the default arguments,
        /// the player joins any open lobby under the name "Player".
        /// </summary>
        public OnlineService(string name = "Player", string startMethod = "JoinAnyLobby", string joinLobbyID = "")
        {
            GameID = string.Empty;
            ChessBoard = null;
            GameStarted = false;
            LobbyClosed = false;

            this.joinLobbyID = joinLobbyID;
            this.startMethod = startMethod;
            this.name = name;
        }

        /// <summary>
        /// Created anew by each StartGame call; the other methods use it without a null check, so
        /// StartGame must run first.
        /// </summary>
        private HubConnection hubConnection;
        /// <summary>
        /// Registers one handler per server message name. Each handler runs off the UI thread, so
        /// it marshals its work onto the WPF dispatcher before touching bound properties or showing
        /// a message box.
        /// </summary>
        private async Task AddHubEvents()
        {
            // The server sends the board as FEN, the lobby ID and whether this client is the host;
            // only the host gets a message box showing the ID.
            hubConnection.On<string, string, bool>("JoinedLobby", (fen, lobbyID, master) =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ChessBoard = ChessBoard.LoadFromFen(fen);
                    gameID = lobbyID;
                    IsMaster = master;
                    if (IsMaster)
                    {
                        MessageBox.Show("LobbyID: " + lobbyID);
                    }
                });
            });

            // A refused join only sets LobbyClosed; unlike the LobbyClosed message, no text is
            // shown.
            hubConnection.On("FailedToJoinLobby", () =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    LobbyClosed = true;
                });
            });

            hubConnection.On("StartGame", () =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    GameStarted = true;
                    OnGameStarted?.Invoke();
                });
            });

            // Each update replaces the whole board from the FEN, so the displayed position is
            // whatever the server last sent; GameInfo is raised by hand because it is computed.
            hubConnection.On<string>("GameUpdate", (fen) =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ChessBoard = ChessBoard.LoadFromFen(fen);
                    OnPropertyChanged(nameof(GameInfo));
                });
            });

            hubConnection.On<string>("RestartGame", (fen) =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    ChessBoard = ChessBoard.LoadFromFen(fen);
                    OnPropertyChanged(nameof(GameInfo));
                });
            });

            // Sets the flag and then tells the user with a message box.
            hubConnection.On("LobbyClosed", () =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    LobbyClosed = true;
                    MessageBox.Show("Lobby closed! Returning to Main Menu!");
                });
            });

            hubConnection.On<string, string>("GetName", (whiteName, blackName) =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    playerWhiteName = whiteName;
                    playerBlackName = blackName;

                    OnPropertyChanged(nameof(PlayerWhiteName));
                    OnPropertyChanged(nameof(PlayerBlackName));
                });
            });
        }

        /// <summary>
        /// Checks the end-game state first. Any result gives fixed text, and only checkmate names
        /// the winning side; an end-game type not listed falls through to "Game over.". With no
        /// end-game state, it reports ChessBoard.Turn followed by "'s turn!".
        /// </summary>
        private string GetGameInfo()
        {
            if (ChessBoard.EndGame != null)
            {
                switch (ChessBoard.EndGame.EndgameType)
                {
                    case EndgameType.Checkmate:
                        return $"Checkmate! {ChessBoard.EndGame.WonSide} wins.";
                    case EndgameType.Stalemate:
                        return "Draw by stalemate.";
                    case EndgameType.FiftyMoveRule:
                        return "Draw by 50-move rule.";
                    case EndgameType.Repetition:
                        return "Draw by threefold repetition.";
                    case EndgameType.InsufficientMaterial:
                        return "Draw due to insufficient mating material.";
                    default:
                        return "Game over.";
                }
            }
            return $"{ChessBoard.Turn}'s turn!";
        }
        /// <summary>
        /// Sends only the two positions as strings; the local board does not change here, only when
        /// the server's GameUpdate arrives. Because the method is async void, its exceptions cannot
        /// reach the caller, so they are handled here.
        /// </summary>
        public async void MakeMove(Move move)
        {
            try
            {
                await hubConnection.SendAsync("MakeMove", move.OriginalPosition.ToString(), move.NewPosition.ToString());
            }
            catch (Exception ex)
            {
                // Stopping first means no further server messages arrive while the error box is
                // open.
                await hubConnection.StopAsync();
                MessageBox.Show("An error occured! " + ex.Message);

                // The notification gives the menu back even when StopGame has set no callback.
                LobbyClosed = true;
                OnGameStopped?.Invoke();
            }
        }

        /// <summary>
        /// Asks the server to restart; the new starting position arrives through the RestartGame
        /// handler.
        /// </summary>
        public async void RestartGame()
        {
            try
            {
                await hubConnection.SendAsync("RestartGame");
            }
            catch (Exception ex)
            {
                await hubConnection.StopAsync();
                MessageBox.Show("An error occured! " + ex.Message);

                LobbyClosed = true;
                OnGameStopped?.Invoke();
            }
        }

        /// <summary>
        /// Ends the connection without sending LeaveLobby, then closes the lobby flag and runs the
        /// passed callback; this callback is not stored.
        /// </summary>
        public async void CancelGame(Action OnGameCanceled)
        {
            await hubConnection.StopAsync();
            LobbyClosed = true;
            OnGameCanceled?.Invoke();

        }

        /// <summary>
        /// The callback is stored before connecting because the server's StartGame message can
        /// arrive any time after the join request.
        /// </summary>
        public async void StartGame(Action OnGameStarted)
        {
            this.OnGameStarted = OnGameStarted;

            try
            {
                hubConnection = new HubConnectionBuilder()
                    .WithUrl(Environment.GetEnvironmentVariable("CHESS_LOBBY_HUB") ?? "https://lobby.example/lobbyhub")
                    .WithAutomaticReconnect()
                    .Build();

                // Handlers are registered before StartAsync so that no message sent right after
                // connecting goes unhandled.
                await AddHubEvents();
                await hubConnection.StartAsync();

                // For "JoinLobby" the lobby ID goes first, then the name. Any other value throws
                // and lands in the catch below, which ends the connection and closes the lobby.
                switch (startMethod)
                {
                    case "JoinAnyLobby":
                    case "CreateLobby":
                        await hubConnection.SendAsync(startMethod, name);
                        break;
                    case "JoinLobby":
                        await hubConnection.SendAsync(startMethod, joinLobbyID, name);
                        break;
                    default:
                        throw new InvalidOperationException("Method doesn't exist!");
                }
            }
            catch (Exception ex)
            {
                await hubConnection.StopAsync();
                MessageBox.Show("An error occured! " + ex.Message);

                LobbyClosed = true;
                OnGameStopped?.Invoke();
            }
        }

        /// <summary>
        /// Stores the callback so later failures in other methods can run it, then asks the server
        /// to leave; on success nothing else happens here.
        /// </summary>
        public async void StopGame(Action OnGameStopped)
        {
            this.OnGameStopped = OnGameStopped;
            try
            {
                await hubConnection.SendAsync("LeaveLobby");
            }
            catch (Exception ex)
            {
                await hubConnection.StopAsync();
                MessageBox.Show("An error occured! " + ex.Message);

                // This invokes the parameter, which is the same callback just stored in the field.
                lobbyClosed = true;
                OnGameStopped?.Invoke();
            }
        }


        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name, so setters call this with no
        /// argument; handlers pass nameof for computed or read-only properties.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
