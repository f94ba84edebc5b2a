using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Shared.Presentation.Converters
{
    public class EnableResizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only CanResize and CanResizeWithGrip yield true. A null or non-ResizeMode value
            // throws on the cast.
            var mode = (ResizeMode)value;
            return mode == ResizeMode.CanResize || mode == ResizeMode.CanResizeWithGrip;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
