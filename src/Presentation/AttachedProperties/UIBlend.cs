/*
 * Declares an attached double property, Alpha, that any element can carry, with a default of 0.0.
 * The code here only stores and reads the value.
 */
using System.Windows;

namespace Shared.Presentation.AttachedProperties
{
    public class UIBlend
    {
        public static readonly DependencyProperty AlphaProperty = DependencyProperty.RegisterAttached("Alpha", typeof(double), typeof(UIBlend), new PropertyMetadata(0.0));

        public static double GetAlpha(DependencyObject dependency) => (double)dependency.GetValue(AlphaProperty);
        public static void SetAlpha(DependencyObject dependency, double value) => dependency.SetValue(AlphaProperty, value);
    }
}
