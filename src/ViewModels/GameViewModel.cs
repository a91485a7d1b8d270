/*
 * Connects a game service to the 64 squares the view draws and to the user's clicks. Service
 * notifications drive the grid: a board change updates square images in place, a GameStarted
 * change rebuilds every square, and LobbyClosed raises OnMenuReturn. Clicks work in two steps: the
 * first selects a square and marks its legal targets, and the second moves there if the move is
 * valid, otherwise selecting the new square. The restart and menu commands forward to the service.
 */
using Chess;
using ChessFrontEnd.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;

namespace ChessFrontEnd.ViewModels
{
    public class GameViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        private ObservableCollection<FieldPiece> fieldPieces;
        /// <summary>
        /// Origin of the pending move, or null while nothing is selected.
        /// </summary>
        private Position? selectedCoord;

        public IGameService GameService { get; set; }

        public ObservableCollection<FieldPiece> FieldPieces
        {
            get => fieldPieces;
            set
            {
                fieldPieces = value;
                OnPropertyChanged(nameof(FieldPieces));
            }
        }
        /// <summary>
        /// Raised for LobbyClosed and after StopGame; MenuPage uses it to restore its buttons and
        /// GamePage to navigate back.
        /// </summary>
        public event Action OnMenuReturn;



        public ParameterCommand SelectPieceCommand { get; set; }
        public RelayCommand RestartCommand { get; set; }
        public RelayCommand MenuCommand { get; set; }

        public GameViewModel(IGameService gameService)
        {
            GameService = gameService;


            GameService.PropertyChanged += (object? obj, System.ComponentModel.PropertyChangedEventArgs e) =>
            {
                if (e.PropertyName == nameof(GameService.ChessBoard))
                {
                    // Board changes come from moves and engine replies; only images change, so the
                    // existing squares are reused.
                    CheckPieces();
                }
                else if(e.PropertyName == nameof(GameService.GameStarted))
                {
                    // Also raised on restart and at game end, so the squares are rebuilt from
                    // whatever board is current.
                    FieldPieces = new ObservableCollection<FieldPiece>(GetPieces());
                }
                else if(e.PropertyName == nameof(GameService.LobbyClosed))
                {
                    OnMenuReturn?.Invoke();
                }
            };
            RestartCommand = new RelayCommand(GameService.RestartGame);
            MenuCommand = new RelayCommand(() => {
                GameService.StopGame(() => {
                    OnMenuReturn?.Invoke();
                });
            });


            SelectPieceCommand = new ParameterCommand((object obj) =>
            {
                if (obj is not string pos)
                    return;

                try
                {
                    // Bad text throws ArgumentException here, before the selection changes, and
                    // the catch below clears the selection.
                    Position currPos = new(pos);

                    if (selectedCoord == null)
                    {
                        this.selectedCoord = new Position(pos);
                        MarkPossibleMoves();
                    }
                    else
                    {
                        // For example, with e2 selected, a click on e4 builds the move e2 to e4;
                        // if it is valid it is passed on and the selection cleared, otherwise e4
                        // becomes the new selection.
                        Move move = new(selectedCoord.Value, currPos);
                        if (GameService.ChessBoard.IsValidMove(move))
                        {
                            // The service applies its own checks, such as game state and turn, but
                            // the selection is cleared either way.
                            GameService.MakeMove(move);
                            this.selectedCoord = null;

                            foreach (FieldPiece f in FieldPieces)
                                f.Marked = false;
                        }
                        else
                        {
                            this.selectedCoord = new Position(pos);
                            MarkPossibleMoves();
                        }
                    }
                }
                catch (ArgumentException)
                {
                    selectedCoord = null;
                    ResetMarkings();
                }
                catch (ChessPieceNotFoundException)
                {
                    // The missing-piece case is treated as choosing the clicked square afresh.
                    this.selectedCoord = new Position(pos);
                    MarkPossibleMoves();
                }
            });
        }

        #region Update Front End

        private void CheckPieces()
        {
            // Returns early before the first GameStarted rebuild, while there are no squares yet.
            if (FieldPieces == null || FieldPieces.Count == 0)
                return;

            foreach (FieldPiece fp in FieldPieces)
            {
                Piece? p = GameService.ChessBoard[fp.Pos];

                if(p == null)
                {
                    fp.ImagePath = string.Empty;
                }
                else
                {
                    // IsDark is only cleared here, when a non-black piece stands on a square
                    // flagged for a black one; only GetPieces sets it.
                    if(fp.IsDark && p.Color != PieceColor.Black)
                    {
                        fp.IsDark = false;
                    }

                    // Uses the same path format as GetPieces, and the comparison avoids change
                    // notifications for squares whose image stays the same.
                    string imagePath = $"/Assets/Pieces/{p.Type}_{p.Color}.png";
                    if (fp.ImagePath != imagePath)
                    {
                        fp.ImagePath = imagePath;
                    }
                }
            }
        }

        private void MarkPossibleMoves()
        {
            // No targets are marked when nothing is selected, when White is to move and the
            // service is not master, or when Black is to move, the service is master and the game
            // is not offline. As a result AIService marks only on White's turn, while
            // OfflineService marks for both colours.
            if (selectedCoord == null || (GameService.ChessBoard.Turn == PieceColor.White && !GameService.IsMaster) || (GameService.ChessBoard.Turn == PieceColor.Black && GameService.IsMaster && GameService is not OfflineService))
            {
                ResetMarkings();
                return;
            }

            try
            {
                // Each square's mark is set from membership in the target set, so squares outside
                // it lose earlier marks.
                HashSet<string> positions = GameService.ChessBoard.Moves(selectedCoord.Value, false).Select((Move m) => m.NewPosition.ToString()).ToHashSet();
                foreach (FieldPiece fp in FieldPieces)
                    fp.Marked = positions.Contains(fp.Pos);
            }
            catch (ChessPieceNotFoundException)
            {
                ResetMarkings();
            }
        }

        private void ResetMarkings()
        {
            foreach (FieldPiece f in FieldPieces)
                f.Marked = false;
        }

        private List<FieldPiece> GetPieces()
        {
            List<FieldPiece> fieldPieces = new();
            // Rows run from 7 down to 0 and columns from 0 to 7, so the list holds 64 squares, top
            // row first: index 0 is column 0, row 7, and index 63 is column 7, row 0.
            for (int row = 7; row >= 0; row--)
            {
                for (int column = 0; column < 8; column++)
                {
                    Piece? piece = GameService.ChessBoard[column, row];

                    if (piece == null)
                    {
                        fieldPieces.Add(new FieldPiece(column, row, false, string.Empty));
                    }
                    else
                    {
                        // IsDark is true for squares that hold a black piece.
                        fieldPieces.Add(new FieldPiece(column, row, piece.Color == PieceColor.Black, $"/Assets/Pieces/{piece.Type}_{piece.Color}.png"));
                    }
                }
            }

            return fieldPieces;
        }
        #endregion


        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
