/*
 * Declares an attached property that holds a Style for gamepad focus visuals, and an adorner that
 * draws a Control with that Style over the full bounds of an element. The adorner is clipped and
 * ignores hit testing, so it shows focus without taking input from the element under it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Shared.Presentation.Input
{
 
    public static class GamepadNavigationStyle
    {
        /// <summary>
        /// Registered with no change callback, so setting the property does not by itself display
        /// anything.
        /// </summary>
        public static readonly DependencyProperty GamepadFocusVisualStyleProperty =
        DependencyProperty.RegisterAttached("GamepadFocusVisualStyle", typeof(Style), typeof(GamepadNavigationStyle), new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        public static Style GetGamepadFocusVisualStyle(DependencyObject element) => (Style)element.GetValue(GamepadFocusVisualStyleProperty);
        public static void SetGamepadFocusVisualStyle(DependencyObject element, Style value) => element.SetValue(GamepadFocusVisualStyleProperty, value);
        public static void ClearGamepadFocusVisualStyle(DependencyObject element) => element.ClearValue(GamepadFocusVisualStyleProperty);

        
        public sealed class FocusVisualAdorner : Adorner
        {
            private readonly UIElement m_AdornerChild;

            public FocusVisualAdorner(UIElement adornedElement, Style focusVisualStyle)
            : base(adornedElement)
            {
                // A bare Control takes all of its look from the Style, typically through its
                // template.
                m_AdornerChild = new Control() { Style = focusVisualStyle };
                IsClipEnabled = true;
                // With hit testing off, mouse input passes through to the adorned element.
                IsHitTestVisible = false;
                IsEnabled = false;
                // Registers the child in the visual tree. VisualChildrenCount and GetVisualChild
                // must expose exactly this one child.
                AddVisualChild(m_AdornerChild);
            }

            protected override int VisualChildrenCount => 1;

            protected override Size MeasureOverride(Size constraint)
            {
                // Ignores the constraint and sizes to the adorned element's render size, so the
                // overlay matches the element exactly.
                Size renderSize = AdornedElement.RenderSize;
                ((UIElement)GetVisualChild(0)).Measure(renderSize);
                return renderSize;
            }

            protected override Size ArrangeOverride(Size size)
            {
                // The child is placed at the origin with the arranged size, covering the adorned
                // element.
                Size result = base.ArrangeOverride(size);
                ((UIElement)GetVisualChild(0)).Arrange(new Rect(new Point(), result));
                return result;
            }

            protected override Visual GetVisualChild(int index)
            {
                if (index == 0)
                    return m_AdornerChild;
                // Only index 0 exists. Any other index throws.
                throw new ArgumentOutOfRangeException(nameof(index), index, string.Empty);
            }
        }
    }
}
