// Stand-in for the outside chess rules library that src/ uses: a board with the full rules of
// chess (legal moves, castling, en passant, promotion to a queen, the end of the game) and FEN.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Chess
{
    public class ChessBoard
    {
        private const string StartFen = "rnbqkbnr/pppppppp/8/8/8/8/PPPPPPPP/RNBQKBNR w KQkq - 0 1";
        private const string FenLetters = "PNBRQK";

        private static readonly (int X, int Y)[] Straight = { (1, 0), (-1, 0), (0, 1), (0, -1) };
        private static readonly (int X, int Y)[] Diagonal = { (1, 1), (1, -1), (-1, 1), (-1, -1) };
        private static readonly (int X, int Y)[] AllDirections = Straight.Concat(Diagonal).ToArray();
        private static readonly (int X, int Y)[] KnightJumps = { (1, 2), (2, 1), (2, -1), (1, -2), (-1, -2), (-2, -1), (-2, 1), (-1, 2) };

        // A move from or to one of these squares takes away the castling rights named beside it.
        private static readonly Dictionary<string, string> CastlingSquares = new()
        {
            ["e1"] = "KQ", ["h1"] = "K", ["a1"] = "Q", ["e8"] = "kq", ["h8"] = "k", ["a8"] = "q",
        };

        private readonly Piece?[,] squares = new Piece?[8, 8];
        private readonly Dictionary<string, int> seenPositions = new();
        private string castling;
        private Position? enPassant;
        private int halfmoveClock;
        private int fullmoveNumber;

        public PieceColor Turn { get; private set; }

        /// <summary>
        /// Null while the game goes on.
        /// </summary>
        public EndGameInfo? EndGame { get; private set; }

        public Piece? this[Position position] => squares[position.X, position.Y];
        public Piece? this[string position] => this[new Position(position)];
        public Piece? this[int x, int y] => squares[x, y];

        /// <summary>
        /// The standard start position, White to move.
        /// </summary>
        public ChessBoard() : this(StartFen) { }

        private ChessBoard(string fen)
        {
            string[] fields = fen.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string[] ranks = fields.Length == 6 ? fields[0].Split('/') : Array.Empty<string>();
            if (ranks.Length != 8)
                throw InvalidFen(fen);

            for (int rank = 0; rank < 8; rank++)
            {
                int x = 0;
                foreach (char c in ranks[7 - rank])
                {
                    if (c is >= '1' and <= '8')
                        x += c - '0';
                    else if (x < 8 && FenLetters.Contains(char.ToUpper(c)))
                        squares[x++, rank] = new Piece((PieceType)FenLetters.IndexOf(char.ToUpper(c)), char.IsUpper(c) ? PieceColor.White : PieceColor.Black);
                    else
                        throw InvalidFen(fen);
                }
                if (x != 8)
                    throw InvalidFen(fen);
            }

            Turn = fields[1] switch { "w" => PieceColor.White, "b" => PieceColor.Black, _ => throw InvalidFen(fen) };
            castling = fields[2] == "-" ? string.Empty : fields[2];
            if (castling.Any(c => !"KQkq".Contains(c)))
                throw InvalidFen(fen);
            enPassant = fields[3] == "-" ? null : new Position(fields[3]);
            if (!int.TryParse(fields[4], out halfmoveClock) || !int.TryParse(fields[5], out fullmoveNumber))
                throw InvalidFen(fen);
            if (Squares().Count(p => this[p] is { Type: PieceType.King, Color: PieceColor.White }) != 1
                || Squares().Count(p => this[p] is { Type: PieceType.King, Color: PieceColor.Black }) != 1)
                throw InvalidFen(fen);

            RecordPosition();
        }

        /// <summary>
        /// Loads a position from all six FEN fields; EndGame is set when that position ends the game.
        /// </summary>
        public static ChessBoard LoadFromFen(string fen) => new(fen);

        public string ToFen()
        {
            StringBuilder placement = new();
            for (int rank = 7; rank >= 0; rank--)
            {
                int empty = 0;
                for (int x = 0; x < 8; x++)
                {
                    Piece? piece = squares[x, rank];
                    if (piece is null)
                    {
                        empty++;
                        continue;
                    }
                    if (empty > 0)
                        placement.Append(empty);
                    empty = 0;
                    char letter = FenLetters[(int)piece.Type];
                    placement.Append(piece.Color == PieceColor.White ? letter : char.ToLower(letter));
                }
                if (empty > 0)
                    placement.Append(empty);
                if (rank > 0)
                    placement.Append('/');
            }

            string turn = Turn == PieceColor.White ? "w" : "b";
            string rights = castling.Length == 0 ? "-" : castling;
            return $"{placement} {turn} {rights} {enPassant?.ToString() ?? "-"} {halfmoveClock} {fullmoveNumber}";
        }

        /// <summary>
        /// True when the piece on the origin square belongs to the side to move, the game goes on
        /// and the move is legal; an empty origin square throws ChessPieceNotFoundException.
        /// </summary>
        public bool IsValidMove(Move move) => Moves(move.OriginalPosition, false).Any(m => m.NewPosition == move.NewPosition);

        /// <summary>
        /// The legal moves of the piece on a square: none for the side not to move, or once the game
        /// is over. The flag is kept for the callers' signature and changes nothing.
        /// </summary>
        public Move[] Moves(Position position, bool flag)
        {
            Piece piece = this[position] ?? throw new ChessPieceNotFoundException(position);
            if (piece.Color != Turn || EndGame is not null)
                return Array.Empty<Move>();
            return LegalTargets(position).Select(target => new Move(position, target)).ToArray();
        }

        public void Move(Move move)
        {
            if (!IsValidMove(move))
                throw new ArgumentException($"{move.OriginalPosition} to {move.NewPosition} is not a legal move.", nameof(move));

            Position from = move.OriginalPosition, to = move.NewPosition;
            Piece piece = this[from]!;
            bool capture = this[to] is not null || (piece.Type == PieceType.Pawn && to == enPassant);

            Apply(squares, from, to, enPassant);

            enPassant = piece.Type == PieceType.Pawn && Math.Abs(to.Y - from.Y) == 2 ? new Position(from.X, (short)((from.Y + to.Y) / 2)) : null;
            foreach (Position square in new[] { from, to })
                if (CastlingSquares.TryGetValue(square.ToString(), out string? lost))
                    castling = string.Concat(castling.Where(c => !lost.Contains(c)));
            halfmoveClock = piece.Type == PieceType.Pawn || capture ? 0 : halfmoveClock + 1;
            if (Turn == PieceColor.Black)
                fullmoveNumber++;
            Turn = Opponent(Turn);

            RecordPosition();
        }

        /// <summary>
        /// Counts the position just reached for threefold repetition and sets EndGame when it ends
        /// the game.
        /// </summary>
        private void RecordPosition()
        {
            string key = string.Join(' ', ToFen().Split(' ').Take(4));
            seenPositions[key] = seenPositions.GetValueOrDefault(key) + 1;

            List<Piece> others = Squares().Select(p => this[p]).OfType<Piece>().Where(p => p.Type != PieceType.King).ToList();

            if (!Squares().Any(p => this[p]?.Color == Turn && LegalTargets(p).Any()))
                EndGame = IsAttacked(squares, KingOf(squares, Turn), Opponent(Turn))
                    ? new EndGameInfo(EndgameType.Checkmate, Opponent(Turn))
                    : new EndGameInfo(EndgameType.Stalemate, null);
            else if (halfmoveClock >= 100)
                EndGame = new EndGameInfo(EndgameType.FiftyMoveRule, null);
            else if (seenPositions[key] >= 3)
                EndGame = new EndGameInfo(EndgameType.Repetition, null);
            else if (others.Count == 0 || (others.Count == 1 && others[0].Type is PieceType.Bishop or PieceType.Knight))
                EndGame = new EndGameInfo(EndgameType.InsufficientMaterial, null);
        }

        /// <summary>
        /// Target squares of the piece on a square that do not leave its own king attacked.
        /// </summary>
        private IEnumerable<Position> LegalTargets(Position from)
        {
            PieceColor color = this[from]!.Color;
            return Targets(from).Where(to =>
            {
                Piece?[,] after = (Piece?[,])squares.Clone();
                Apply(after, from, to, enPassant);
                return !IsAttacked(after, KingOf(after, color), Opponent(color));
            });
        }

        private IEnumerable<Position> Targets(Position from) => this[from]!.Type switch
        {
            PieceType.Pawn => PawnTargets(from),
            PieceType.Knight => Reach(from, KnightJumps, 1),
            PieceType.Bishop => Reach(from, Diagonal, 7),
            PieceType.Rook => Reach(from, Straight, 7),
            PieceType.Queen => Reach(from, AllDirections, 7),
            _ => Reach(from, AllDirections, 1).Concat(CastlingTargets(from)),
        };

        private IEnumerable<Position> PawnTargets(Position from)
        {
            PieceColor color = this[from]!.Color;
            int x = from.X, y = from.Y, forward = color == PieceColor.White ? 1 : -1;
            if (OnBoard(x, y + forward) && squares[x, y + forward] is null)
            {
                yield return At(x, y + forward);
                bool onStartRank = y == (color == PieceColor.White ? 1 : 6);
                if (onStartRank && squares[x, y + 2 * forward] is null)
                    yield return At(x, y + 2 * forward);
            }
            foreach (int side in new[] { -1, 1 })
                if (OnBoard(x + side, y + forward)
                    && (squares[x + side, y + forward]?.Color == Opponent(color) || At(x + side, y + forward) == enPassant))
                    yield return At(x + side, y + forward);
        }

        /// <summary>
        /// Castling: the king has not left its square, the rook stands in its corner, the squares
        /// between are empty, and the king neither stands in nor crosses check.
        /// </summary>
        private IEnumerable<Position> CastlingTargets(Position from)
        {
            PieceColor color = this[from]!.Color;
            int x = from.X, home = color == PieceColor.White ? 0 : 7;
            string rights = color == PieceColor.White ? "KQ" : "kq";
            foreach ((char right, int rookX, int kingX) in new[] { (rights[0], 7, 6), (rights[1], 0, 2) })
            {
                int step = Math.Sign(rookX - x);
                if (x == 4 && from.Y == home && castling.Contains(right)
                    && squares[rookX, home] is { Type: PieceType.Rook } rook && rook.Color == color
                    && Enumerable.Range(1, Math.Abs(rookX - x) - 1).All(i => squares[x + i * step, home] is null)
                    && !IsAttacked(squares, from, Opponent(color))
                    && !IsAttacked(squares, At(x + step, home), Opponent(color)))
                    yield return At(kingX, home);
            }
        }

        /// <summary>
        /// Squares reached from a square along each direction, up to a number of steps, stopping at
        /// the first piece and taking it when it is the other side's.
        /// </summary>
        private IEnumerable<Position> Reach(Position from, (int X, int Y)[] directions, int steps)
        {
            PieceColor color = this[from]!.Color;
            foreach ((int dx, int dy) in directions)
            {
                for (int i = 1, x = from.X + dx, y = from.Y + dy; i <= steps && OnBoard(x, y); i++, x += dx, y += dy)
                {
                    if (squares[x, y]?.Color == color)
                        break;
                    yield return At(x, y);
                    if (squares[x, y] is not null)
                        break;
                }
            }
        }

        /// <summary>
        /// Moves a piece on the given squares, with the en passant capture, the castling rook and
        /// the promotion to a queen that the move brings.
        /// </summary>
        private static void Apply(Piece?[,] board, Position from, Position to, Position? enPassant)
        {
            Piece piece = board[from.X, from.Y]!;
            if (piece.Type == PieceType.Pawn && to == enPassant)
                board[to.X, from.Y] = null;
            if (piece.Type == PieceType.King && Math.Abs(to.X - from.X) == 2)
            {
                int rookX = to.X > from.X ? 7 : 0;
                board[(from.X + to.X) / 2, from.Y] = board[rookX, from.Y];
                board[rookX, from.Y] = null;
            }
            board[to.X, to.Y] = piece.Type == PieceType.Pawn && to.Y is 0 or 7 ? new Piece(PieceType.Queen, piece.Color) : piece;
            board[from.X, from.Y] = null;
        }

        private static bool IsAttacked(Piece?[,] board, Position square, PieceColor by)
        {
            bool IsPiece(int x, int y, params PieceType[] types) =>
                OnBoard(x, y) && board[x, y] is Piece p && p.Color == by && types.Contains(p.Type);

            int pawnRow = square.Y - (by == PieceColor.White ? 1 : -1);
            if (IsPiece(square.X - 1, pawnRow, PieceType.Pawn) || IsPiece(square.X + 1, pawnRow, PieceType.Pawn))
                return true;
            if (KnightJumps.Any(j => IsPiece(square.X + j.X, square.Y + j.Y, PieceType.Knight)))
                return true;

            foreach ((int dx, int dy) in AllDirections)
            {
                PieceType slider = dx == 0 || dy == 0 ? PieceType.Rook : PieceType.Bishop;
                int x = square.X + dx, y = square.Y + dy;
                if (IsPiece(x, y, PieceType.King))
                    return true;
                while (OnBoard(x, y) && board[x, y] is null)
                {
                    x += dx;
                    y += dy;
                }
                if (IsPiece(x, y, slider, PieceType.Queen))
                    return true;
            }
            return false;
        }

        private static Position KingOf(Piece?[,] board, PieceColor color) =>
            Squares().First(p => board[p.X, p.Y] is { Type: PieceType.King } king && king.Color == color);

        private static IEnumerable<Position> Squares() =>
            Enumerable.Range(0, 64).Select(i => At(i % 8, i / 8));

        private static Position At(int x, int y) => new((short)x, (short)y);

        private static bool OnBoard(int x, int y) => x is >= 0 and < 8 && y is >= 0 and < 8;

        private static PieceColor Opponent(PieceColor color) =>
            color == PieceColor.White ? PieceColor.Black : PieceColor.White;

        private static ArgumentException InvalidFen(string fen) => new($"'{fen}' is not a valid FEN.", nameof(fen));
    }
}
