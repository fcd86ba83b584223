using System;
using System.Globalization;
using System.Windows.Data;

namespace Dorvoza
{
    /// <summary>
    /// Shows a layer's Boundary in lists with its display text from Layer.GetBoundaryDisplay.
    /// </summary>
    public class BoundaryDisplayConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Layer.GetBoundaryDisplay((Boundary)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
