using System;
using System.Globalization;
using System.Windows.Data;

namespace DALSAFEN.Windows.Converter
{
    //------------------------------------------------------------------------------------------
    // Passes the bound values on as one object[], for commands that take several parameters
    // (e.g. project and backup).
    public class ValuesToArrayMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A copy, because the binding reuses its values array.
            return values.Clone();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
