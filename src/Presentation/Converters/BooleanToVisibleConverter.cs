/*
 * Maps true to Visible and false to Collapsed. The reverse maps Visible to true and both Hidden
 * and Collapsed to false. Values of any other type pass through unchanged.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Shared.Presentation.Converters
{
    public class BooleanToVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                var boolValue = (bool)value;
                return boolValue ? Visibility.Visible : Visibility.Collapsed;
            }

            // Non-bool input, including null, is returned as is instead of being converted.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is Visibility)
            {
                var visible = (Visibility)value;
                // Hidden counts as not visible, so it converts back to false just like Collapsed.
                return visible == Visibility.Visible;
            }

            return value;
        }
    }
}
