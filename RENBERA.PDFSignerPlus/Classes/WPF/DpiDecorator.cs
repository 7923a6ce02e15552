using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RENBERA.PDFSignerPlus.Classes.WPF {
    /// <summary>
    /// Wraps around the default decorator and scales the presenter
    /// to exactly match up to physical pixels.
    /// </summary>
    public class DpiDecorator : Decorator {
        /// <summary>
        /// Default ctor
        /// </summary>
        public DpiDecorator() {
            this.Loaded += new RoutedEventHandler((s, e) => {
                // Runs in Loaded because the visual must be attached to a presentation source
                // first. Before that, FromVisual has no source to return.
                Matrix m = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice;
                // Cancels the device scaling. At 150% scaling M11 is 1.5, so the scale is 1/1.5 ≈
                // 0.667.
                ScaleTransform dpiTransform = new ScaleTransform(1 / m.M11, 1 / m.M22);
                if (dpiTransform.CanFreeze) {
                    dpiTransform.Freeze();
                }
                LayoutTransform = dpiTransform;
            });
        }
    }
}
