/*
 * Negates boolean values in both directions. Any value that is not a bool passes through
 * unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Shared.Presentation.Converters
{
    public class InvertedBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                var booleanValue = (bool)value;
                return !booleanValue;
            }

            // Null or any non-bool is returned untouched.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                var booleanValue = (bool)value;
                return !booleanValue;
            }

            return value;
        }
    }
}
