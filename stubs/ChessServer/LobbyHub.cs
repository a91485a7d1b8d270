// Stand-in for the game's server: the lobby hub seats two players, White being the lobby's
// creator, checks their moves and sends the position to both.
using Chess;
using Microsoft.AspNetCore.SignalR;

namespace ChessServer
{
    public class Lobby
    {
        public string ID { get; } = Guid.NewGuid().ToString()[..6];
        public ChessBoard Board { get; set; } = new();
        public required string WhiteID { get; init; }
        public required string WhiteName { get; init; }
        public string? BlackID { get; set; }
        public string BlackName { get; set; } = string.Empty;

        public string[] PlayerIDs => BlackID is null ? new[] { WhiteID } : new[] { WhiteID, BlackID };
    }

    public class LobbyHub : Hub
    {
        // Every open lobby; each access is locked on the list.
        private static readonly List<Lobby> lobbies = new();

        public async Task CreateLobby(string name)
        {
            Lobby lobby = new() { WhiteID = Context.ConnectionId, WhiteName = name };
            lock (lobbies)
                lobbies.Add(lobby);
            await Clients.Caller.SendAsync("JoinedLobby", lobby.Board.ToFen(), lobby.ID, true);
        }

        public Task JoinLobby(string lobbyID, string name) => Join(lobby => lobby.ID == lobbyID, name);

        public Task JoinAnyLobby(string name) => Join(lobby => true, name);

        /// <summary>
        /// Seats the caller as Black in the first lobby that fits and still waits for a second
        /// player, then starts the game for both.
        /// </summary>
        private async Task Join(Func<Lobby, bool> fits, string name)
        {
            Lobby? lobby;
            lock (lobbies)
            {
                lobby = lobbies.FirstOrDefault(l => l.BlackID is null && l.WhiteID != Context.ConnectionId && fits(l));
                if (lobby is not null)
                {
                    lobby.BlackID = Context.ConnectionId;
                    lobby.BlackName = name;
                }
            }

            if (lobby is null)
            {
                await Clients.Caller.SendAsync("FailedToJoinLobby");
                return;
            }

            await Clients.Caller.SendAsync("JoinedLobby", lobby.Board.ToFen(), lobby.ID, false);
            await Clients.Clients(lobby.PlayerIDs).SendAsync("GetName", lobby.WhiteName, lobby.BlackName);
            await Clients.Clients(lobby.PlayerIDs).SendAsync("StartGame");
        }

        /// <summary>
        /// Applies the move when it is legal and the caller's colour is to move, and sends the new
        /// position to both players; other moves are ignored.
        /// </summary>
        public async Task MakeMove(string from, string to)
        {
            Lobby? lobby;
            string fen;
            lock (lobbies)
            {
                lobby = CallersLobby();
                if (lobby?.BlackID is null)
                    return;
                PieceColor color = lobby.WhiteID == Context.ConnectionId ? PieceColor.White : PieceColor.Black;
                if (lobby.Board.Turn != color)
                    return;
                try
                {
                    // Move throws ArgumentException for an illegal move, as Position does for a bad square.
                    lobby.Board.Move(new Move(new Position(from), new Position(to)));
                }
                catch (Exception e) when (e is ArgumentException or ChessPieceNotFoundException)
                {
                    return;
                }
                fen = lobby.Board.ToFen();
            }
            await Clients.Clients(lobby.PlayerIDs).SendAsync("GameUpdate", fen);
        }

        public async Task RestartGame()
        {
            Lobby? lobby;
            string fen;
            lock (lobbies)
            {
                lobby = CallersLobby();
                if (lobby is null)
                    return;
                lobby.Board = new ChessBoard();
                fen = lobby.Board.ToFen();
            }
            await Clients.Clients(lobby.PlayerIDs).SendAsync("RestartGame", fen);
        }

        public Task LeaveLobby() => CloseLobby();

        /// <summary>
        /// A player whose connection stops without leaving, as Cancel does, closes the lobby too.
        /// </summary>
        public override Task OnDisconnectedAsync(Exception? exception) => CloseLobby();

        /// <summary>
        /// Closes the caller's lobby: every player still in it, the caller included, gets
        /// LobbyClosed.
        /// </summary>
        private async Task CloseLobby()
        {
            Lobby? lobby;
            lock (lobbies)
            {
                lobby = CallersLobby();
                if (lobby is not null)
                    lobbies.Remove(lobby);
            }
            string[] players = lobby?.PlayerIDs ?? new[] { Context.ConnectionId };
            await Clients.Clients(players).SendAsync("LobbyClosed");
        }

        private Lobby? CallersLobby() =>
            lobbies.FirstOrDefault(l => l.WhiteID == Context.ConnectionId || l.BlackID == Context.ConnectionId);
    }
}
