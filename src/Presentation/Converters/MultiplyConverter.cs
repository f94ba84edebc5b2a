/*
 * Multiplies the double inputs of a multi-binding. Inputs that are not doubles, such as null, ints
 * or unset values, are skipped.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Shared.Presentation.Converters
{
    public class MultiplyConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            double result = 1.0;
            // OfType keeps only boxed doubles. For example, {2.0, 0.5, "x"} gives 1.0, and an
            // input with no doubles also gives 1.0.
            foreach (double value in values.OfType<double>())
                result *= value;

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // One-way only. Converting back always throws.
            throw new NotImplementedException();
        }
    }
}
