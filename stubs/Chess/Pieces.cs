// Stand-in for the outside chess rules library that src/ uses: the squares, moves, pieces and
// results that ChessBoard hands to its callers.
using System;

namespace Chess
{
    public enum PieceColor { White, Black }

    public enum PieceType { Pawn, Knight, Bishop, Rook, Queen, King }

    public enum EndgameType { Checkmate, Stalemate, FiftyMoveRule, Repetition, InsufficientMaterial }

    /// <summary>
    /// A square: X is the file (0 to 7 for a to h), Y the rank (0 to 7 for 1 to 8).
    /// </summary>
    public readonly record struct Position
    {
        public short X { get; }
        public short Y { get; }

        public Position(short x, short y)
        {
            if (x is < 0 or > 7 || y is < 0 or > 7)
                throw new ArgumentOutOfRangeException(nameof(x), $"({x}, {y}) is not on the board.");
            X = x;
            Y = y;
        }

        /// <summary>
        /// Reads a square such as "e4"; text that names no square throws ArgumentException.
        /// </summary>
        public Position(string square)
        {
            if (square is not { Length: 2 } || square[0] is < 'a' or > 'h' || square[1] is < '1' or > '8')
                throw new ArgumentException($"'{square}' names no square.", nameof(square));
            X = (short)(square[0] - 'a');
            Y = (short)(square[1] - '1');
        }

        public override string ToString() => $"{(char)('a' + X)}{Y + 1}";
    }

    public class Move
    {
        public Position OriginalPosition { get; }
        public Position NewPosition { get; }

        public Move(Position originalPosition, Position newPosition)
        {
            if (originalPosition == newPosition)
                throw new ArgumentException($"A move from {originalPosition} must leave that square.");
            OriginalPosition = originalPosition;
            NewPosition = newPosition;
        }
    }

    public class Piece
    {
        public PieceType Type { get; }
        public PieceColor Color { get; }

        internal Piece(PieceType type, PieceColor color)
        {
            Type = type;
            Color = color;
        }
    }

    /// <summary>
    /// How a game ended; WonSide is null for a draw.
    /// </summary>
    public class EndGameInfo
    {
        public EndgameType EndgameType { get; }
        public PieceColor? WonSide { get; }

        internal EndGameInfo(EndgameType endgameType, PieceColor? wonSide)
        {
            EndgameType = endgameType;
            WonSide = wonSide;
        }
    }

    /// <summary>
    /// Thrown when a move or a move list is asked for from an empty square.
    /// </summary>
    public class ChessPieceNotFoundException : Exception
    {
        public ChessPieceNotFoundException(Position position)
            : base($"There is no piece on {position}.") { }
    }
}
