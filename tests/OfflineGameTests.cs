/*
 * Plays offline games through the view model the way the pages do, then checks the squares it
 * marks, the piece images it shows and the status line the service reports. The constructor starts
 * each game from the start position with White to move, and Load swaps in another board when a
 * test needs one. Moves go in through SelectPieceCommand one square at a time: a first click on a
 * piece of the side to move is expected to mark its targets, and a second click on a marked square
 * plays the move. Marked and Image read the view model's field list back by square name.
 */
using System.Linq;
using Chess;
using ChessFrontEnd.Models;
using ChessFrontEnd.ViewModels;
using Xunit;

namespace ChessFrontEnd.Tests
{
    /// <summary>
    /// Drives an offline game as the menu and game pages do: OfflineService, GameViewModel, then
    /// clicks on squares through SelectPieceCommand.
    /// </summary>
    public class OfflineGameTests
    {
        private readonly OfflineService service = new();
        private readonly GameViewModel viewModel;

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own service, view
        /// model and freshly started game.
        /// </summary>
        public OfflineGameTests()
        {
            viewModel = new GameViewModel(service);
            service.StartGame(() => { });
        }

        /// <summary>
        /// Each square is one SelectPieceCommand call, in order, so a move is written as its origin
        /// followed by its target.
        /// </summary>
        private void Click(params string[] squares)
        {
            foreach (string square in squares)
                viewModel.SelectPieceCommand.Execute(square);
        }

        /// <summary>
        /// Sorted, so the expected arrays in the tests are written alphabetically and don't depend
        /// on the order of FieldPieces.
        /// </summary>
        private string[] Marked() => viewModel.FieldPieces.Where(f => f.Marked).Select(f => f.Pos).OrderBy(p => p).ToArray();

        /// <summary>
        /// Single throws unless exactly one field carries the square's name; an empty square is
        /// expected to show an empty path.
        /// </summary>
        private string Image(string square) => viewModel.FieldPieces.Single(f => f.Pos == square).ImagePath;

        /// <summary>
        /// Replaces the board directly, with no clicks; later asserts expect GameInfo to match the
        /// new board.
        /// </summary>
        private void Load(string fen) => service.ChessBoard = ChessBoard.LoadFromFen(fen);

        [Fact]
        public void FirstClickMarksMovesAndSecondClickMoves()
        {
            Assert.Equal("White's turn!", service.GameInfo);
            Click("e2");
            // On its start rank, with e3 and e4 both empty, the pawn is offered both the one-step
            // and the two-step move.
            Assert.Equal(new[] { "e3", "e4" }, Marked());

            Click("e4");

            Assert.Empty(Marked());
            Assert.Equal("/Assets/Pieces/Pawn_White.png", Image("e4"));
            Assert.Equal(string.Empty, Image("e2"));
            Assert.Equal("Black's turn!", service.GameInfo);
        }

        [Fact]
        public void CheckmateEndsTheGameAndBlocksMoves()
        {
            // f3, e5, g4 and Qh4 give mate in two moves.
            Click("f2", "f3", "e7", "e5", "g2", "g4", "d8", "h4");
            Assert.Equal("Checkmate! Black wins.", service.GameInfo);

            // Once the game is over, a click on a White piece is expected to mark nothing, and the
            // following click on e4 to move nothing.
            Click("e2");
            Assert.Empty(Marked());
            Click("e4");
            Assert.Equal("/Assets/Pieces/Pawn_White.png", Image("e2"));
        }

        [Fact]
        public void RestartAfterCheckmateGivesAPlayableBoard()
        {
            Click("f2", "f3", "e7", "e5", "g2", "g4", "d8", "h4");

            viewModel.RestartCommand.Execute(null);
            Assert.Equal("White's turn!", service.GameInfo);
            // h4 held Black's mating queen, so an empty h4 shows the board was rebuilt.
            Assert.Equal(string.Empty, Image("h4"));
            Click("e2", "e4");

            Assert.Equal("/Assets/Pieces/Pawn_White.png", Image("e4"));
            Assert.Equal("Black's turn!", service.GameInfo);
        }

        [Fact]
        public void MenuReturnsToTheMenu()
        {
            bool returned = false;
            viewModel.OnMenuReturn += () => returned = true;

            viewModel.MenuCommand.Execute(null);

            Assert.True(returned);
        }

        [Fact]
        public void ClicksOnEmptySquaresTheSameSquareOrTheWrongSideMoveNothing()
        {
            // An empty square selects nothing to move; the next click on a piece selects it.
            Click("e4");
            Assert.Empty(Marked());
            Click("e2");
            Assert.Equal(new[] { "e3", "e4" }, Marked());

            // A second click on the selected square deselects it.
            Click("e2");
            Assert.Empty(Marked());
            // After the deselect, this is a first click on an empty square, so the pawn stays on
            // e2.
            Click("e4");
            Assert.Equal("/Assets/Pieces/Pawn_White.png", Image("e2"));

            // Black cannot move while White is to move.
            Click("e7", "e5");
            Assert.Empty(Marked());
            Assert.Equal("/Assets/Pieces/Pawn_Black.png", Image("e7"));
            Assert.Equal("White's turn!", service.GameInfo);
        }

        [Fact]
        public void CastlingMovesTheRook()
        {
            // Both sides keep every castling right and nothing stands between the kings and rooks.
            Load("r3k2r/8/8/8/8/8/8/R3K2R w KQkq - 0 1");
            Click("e1");
            // The five single steps plus g1 and c1 for castling on either side.
            Assert.Equal(new[] { "c1", "d1", "d2", "e2", "f1", "f2", "g1" }, Marked());

            // White castles short, then Black castles long; each rook lands on the square the king
            // crossed.
            Click("g1", "e8", "c8");

            Assert.Equal("/Assets/Pieces/King_White.png", Image("g1"));
            Assert.Equal("/Assets/Pieces/Rook_White.png", Image("f1"));
            Assert.Equal(string.Empty, Image("h1"));
            Assert.Equal("/Assets/Pieces/King_Black.png", Image("c8"));
            Assert.Equal("/Assets/Pieces/Rook_Black.png", Image("d8"));
            Assert.Equal(string.Empty, Image("a8"));
        }

        [Fact]
        public void MovesThatLeaveTheKingAttackedAreNotOffered()
        {
            // The knight is pinned to its king; the king may neither step onto nor castle across
            // the file of the rook on f8.
            Load("k3rr2/8/8/8/8/8/4N3/4K2R w K - 0 1");
            Click("e2");
            Assert.Empty(Marked());
            Click("e1");
            // Any knight move opens the e-file to the rook on e8, f1 and f2 lie on the f8 rook's
            // file, and e2 holds the king's own knight, so only d1 and d2 remain.
            Assert.Equal(new[] { "d1", "d2" }, Marked());
        }

        [Fact]
        public void EnPassantTakesThePawnThatPassed()
        {
            // Black's d7 to d5 passes d6 right beside the White pawn on e5, so that pawn is
            // offered both d6, en passant, and e6.
            Click("e2", "e4", "a7", "a6", "e4", "e5", "d7", "d5", "e5");
            Assert.Equal(new[] { "d6", "e6" }, Marked());

            Click("d6");

            Assert.Equal("/Assets/Pieces/Pawn_White.png", Image("d6"));
            Assert.Equal(string.Empty, Image("d5"));
        }

        [Fact]
        public void PawnOnTheLastRankBecomesAQueen()
        {
            Load("4k3/P7/8/8/8/8/8/4K3 w - - 0 1");
            // No piece is chosen for the promotion; the test expects a queen.
            Click("a7", "a8");

            Assert.Equal("/Assets/Pieces/Queen_White.png", Image("a8"));
        }

        /// <summary>
        /// Each position is already over when it is loaded: a back-rank mate, a stalemated king on
        /// h8, a halfmove clock of 100, and a lone bishop.
        /// </summary>
        [Theory]
        [InlineData("R5k1/5ppp/8/8/8/8/8/4K3 b - - 0 1", "Checkmate! White wins.")]
        [InlineData("7k/5Q2/6K1/8/8/8/8/8 b - - 0 1", "Draw by stalemate.")]
        [InlineData("4k3/8/8/8/8/8/8/R3K3 w - - 100 80", "Draw by 50-move rule.")]
        [InlineData("4k3/8/8/8/8/8/8/2B1K3 w - - 0 1", "Draw due to insufficient mating material.")]
        public void LoadedPositionThatEndsTheGameIsReported(string fen, string info)
        {
            Load(fen);

            Assert.Equal(info, service.GameInfo);
            // The board must give back the loaded FEN unchanged, clocks included.
            Assert.Equal(fen, service.ChessBoard.ToFen());
        }

        [Fact]
        public void ThirdRepetitionIsADraw()
        {
            // Both knights go out and back, so the start position occurs for the second time and
            // the game goes on.
            Click("g1", "f3", "g8", "f6", "f3", "g1", "f6", "g8");
            Assert.Equal("White's turn!", service.GameInfo);

            // The same round trip again brings the start position a third time, which ends the
            // game in a draw.
            Click("g1", "f3", "g8", "f6", "f3", "g1", "f6", "g8");

            Assert.Equal("Draw by threefold repetition.", service.GameInfo);
        }
    }
}
