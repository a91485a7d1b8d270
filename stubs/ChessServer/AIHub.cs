// Stand-in for the game's server: the AI hub answers a position with one random legal move.
using Chess;
using Microsoft.AspNetCore.SignalR;

namespace ChessServer
{
    public class AIHub : Hub
    {
        /// <summary>
        /// Plays one legal move for the side to move, unless the game is over, and sends the new
        /// position back to the caller with the game's ID.
        /// </summary>
        public async Task MakeAIMove(string gameID, string fen)
        {
            ChessBoard board = ChessBoard.LoadFromFen(fen);
            if (board.EndGame is not null)
                return;

            Move[] moves = Enumerable.Range(0, 64)
                .Select(i => new Position((short)(i % 8), (short)(i / 8)))
                .Where(p => board[p]?.Color == board.Turn)
                .SelectMany(p => board.Moves(p, false))
                .ToArray();
            board.Move(moves[Random.Shared.Next(moves.Length)]);

            await Clients.Caller.SendAsync("OnAIMove", gameID, board.ToFen());
        }
    }
}
