/*
 * Picks a square's background from a bound row and column: an even sum gives the green shade and
 * an odd sum the light one. For example, row 0, column 0 sums to 0 and is green, while row 0,
 * column 1 is light.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace ChessFrontEnd.Models
{
    public class GridToChessColorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Inputs that are missing or not ints fall back to transparent, here and at the end.
            if (values.Length != 2 || values[0] == null || values[1] == null)
                return Brushes.Transparent;

            if (values[0] is int row && values[1] is int col)
            {
                if ((row + col) % 2 == 0)
                {
                    return new SolidColorBrush(Color.FromRgb(118, 150, 86));
                }
                else
                {
                    return new SolidColorBrush(Color.FromRgb(238, 238, 210));
                }
            }

            return Brushes.Transparent;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
