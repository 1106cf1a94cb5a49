using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CalsaRen.Plugin.Views
{
    // Optional wheel-to-zoom for an image-like element (attached behavior, applied in XAML).
    //
    // Zoom works by scaling a MatrixTransform on the element itself, NOT a ScaleTransform
    // inside a ScrollViewer: SimHub lays user-control content out with Infinity bounds, and
    // ScrollViewer.Viewport falls back to the *extent* in that case — so viewport tracking
    // no-ops and a scrolled viewport can never come back.
    public static class WheelZoom
    {
        /// <summary>
        /// Zoom stays within 1..MaxZoom; 1 is unzoomed, and zooming out never goes below it.
        /// </summary>
        public const double MaxZoom = 3.0;
        /// <summary>
        /// Each 120-unit wheel notch multiplies the zoom by 1.2: 1 → 1.2 → 1.44; six notches reach
        /// about 2.99, and the seventh clamps at 3.0.
        /// </summary>
        private const double StepPerNotch = 1.2;

        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.RegisterAttached(
            "IsEnabled", typeof(bool), typeof(WheelZoom),
            new PropertyMetadata(false, OnIsEnabledChanged));

        public static bool GetIsEnabled(DependencyObject element)
        {
            return (bool)element.GetValue(IsEnabledProperty);
        }

        public static void SetIsEnabled(DependencyObject element, bool value)
        {
            element.SetValue(IsEnabledProperty, value);
        }

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a Border is supported; on other elements the property has no effect.
            var border = d as Border;
            if (border == null)
            {
                return;
            }
            if ((bool)e.NewValue)
            {
                // Clip the zoomed child to the image's own bounds so it can't bleed onto the
                // table card, and scale with high quality — a magnified crop is where the
                // small preview assets' pixel grid would otherwise show.
                border.ClipToBounds = true;
                RenderOptions.SetBitmapScalingMode(border, BitmapScalingMode.HighQuality);
                if (border.Background == null)
                {
                    // Hit testing (and so the wheel event) needs something to land on.
                    border.Background = Brushes.Transparent;
                }
                border.MouseWheel += OnMouseWheel;
                border.MouseLeftButtonDown += OnMouseLeftButtonDown;
            }
            else
            {
                border.MouseWheel -= OnMouseWheel;
                border.MouseLeftButtonDown -= OnMouseLeftButtonDown;
                Reset(border);
            }
        }

        private static void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var border = (Border)sender;
            var child = border.Child;
            // Before layout the size is zero, which would make the pan limits meaningless.
            if (child == null || border.ActualWidth <= 0 || border.ActualHeight <= 0)
            {
                return;
            }
            var transform = GetTransform(child);
            var m = transform.Matrix;
            // M11 can be read as the zoom because only uniform scale matrices are ever written.
            double current = m.M11; // Zoom is kept uniform.
            double target = Clamp(current * Math.Pow(StepPerNotch, e.Delta / 120.0), 1.0, MaxZoom);
            // Already at a limit: the event is still marked handled, so the wheel doesn't scroll a
            // parent.
            if (Math.Abs(target - current) < 0.0001)
            {
                e.Handled = true;
                return;
            }
            // Keep the point under the cursor stationary.
            var cursor = e.GetPosition(border);
            double ratio = target / current;
            // Example: cursor x 100, offset 0, zoom 1 → 1.2 gives offset 100 − 100·1.2 = −20, so
            // the point under the cursor stays at 100.
            double offsetX = cursor.X - (cursor.X - m.OffsetX) * ratio;
            double offsetY = cursor.Y - (cursor.Y - m.OffsetY) * ratio;
            // Never pan past the content edges.
            double width = border.ActualWidth;
            double height = border.ActualHeight;
            // The offset range is [width − target·width, 0]. At width 200 and zoom 2 that is
            // −200..0, and back at zoom 1 the offset is forced to 0.
            offsetX = Clamp(offsetX, width - target * width, 0);
            offsetY = Clamp(offsetY, height - target * height, 0);
            transform.Matrix = new Matrix(target, 0, 0, target, offsetX, offsetY);
            e.Handled = true;
        }

        private static void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a double-click resets the zoom; single clicks pass through unhandled.
            if (e.ClickCount == 2)
            {
                Reset((Border)sender);
                e.Handled = true;
            }
        }

        private static void Reset(Border border)
        {
            // Only a MatrixTransform that a zoom set is reset; any other RenderTransform, and the
            // frozen identity an unzoomed element holds, is left alone.
            if (border.Child != null && border.Child.RenderTransform is MatrixTransform transform && !transform.IsFrozen)
            {
                transform.Matrix = Matrix.Identity;
            }
        }

        private static MatrixTransform GetTransform(UIElement child)
        {
            // A frozen transform can't be changed, so it is replaced. Origin 0,0 matches offsets
            // computed from the top-left corner.
            if (child.RenderTransform is MatrixTransform existing && !existing.IsFrozen)
            {
                return existing;
            }
            var fresh = new MatrixTransform(Matrix.Identity);
            child.RenderTransformOrigin = new Point(0, 0);
            child.RenderTransform = fresh;
            return fresh;
        }

        private static double Clamp(double value, double min, double max)
        {
            return Math.Max(min, Math.Min(max, value));
        }
    }
}
