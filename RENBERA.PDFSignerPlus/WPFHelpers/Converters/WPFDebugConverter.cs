/*
 * Debugging aids for bindings: a converter that calls Debugger.Break on every conversion and
 * passes the value through unchanged, plus a markup extension that supplies its single shared
 * instance to XAML.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace RENBERA.PDFSignerPlus.WPFHelpers.Converters
{
    public class WPFDebugConverter : IValueConverter
    {
        /// <summary>
        /// The private constructor makes the static Instance the only instance of the converter.
        /// </summary>
        private WPFDebugConverter()
        {
        }

        public static WPFDebugConverter Instance = new WPFDebugConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Debugger.Break();
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Debugger.Break();
            return value;
        }
    }
    public class DebugExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returns the shared instance, so every XAML use of this extension gets the same
            // converter.
            return WPFDebugConverter.Instance;
        }
    }
}
