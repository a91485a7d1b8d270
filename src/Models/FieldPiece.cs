/*
 * Represents one board square as the view sees it: its column and row, whether it is flagged dark,
 * the image of any piece on it, and whether it is marked as a move target. Each setter raises
 * PropertyChanged, so GameViewModel can change a square in place and the bound control redraws.
 */
using Chess;
using System.Runtime.CompilerServices;

namespace ChessFrontEnd.Models
{
    public class FieldPiece : System.ComponentModel.INotifyPropertyChanged
    {
        private int col;
        private int row;
        private bool isDark;
        private string imagePath;
        private bool marked;

        public int Col
        {
            get => col;
            set
            {
                col = value;
                OnPropertyChanged(nameof(Col));
            }
        }
        public int Row
        {
            get => row;
            set
            {
                row = value;
                OnPropertyChanged(nameof(Row));
            }
        }
        public bool IsDark
        {
            get => isDark;
            set
            {
                isDark = value;
                OnPropertyChanged(nameof(IsDark));
            }
        }
        public string ImagePath
        {
            get => imagePath;
            set
            {
                imagePath = value;
                OnPropertyChanged(nameof(ImagePath));
            }
        }

        public bool Marked
        {
            get => marked;
            set
            {
                marked = value;
                OnPropertyChanged(nameof(Marked));
            }
        }

        /// <summary>
        /// The square's text from the library's Position. GameViewModel uses it both to index the
        /// board and to match move targets, so it must stay in the library's notation.
        /// </summary>
        public string Pos => new Position((short)Col, (short)Row).ToString();

        public FieldPiece(int col, int row, bool isDark, string imagePath)
        {
            Col = col;
            Row = row;
            IsDark = isDark;
            ImagePath = imagePath;
            Marked = false;
        }

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
