/*
 * Value converter that negates a bound number in both directions, so a value converted and then
 * converted back returns unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace RENBERA.PDFSignerPlus.WPFHelpers.Converters
{
    public class MinusConverter : IValueConverter
    {
        /// <summary>
        /// Handles only boxed int, double and float, for example 5 becomes -5. Any other type,
        /// including null, long or decimal, yields null. In the default unchecked context,
        /// int.MinValue negates to itself.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int)
            {
                return -((int)value);
            }
            if (value is double)
            {
                return -((double)value);
            }
            if (value is float)
            {
                return -((float)value);
            }
            return null;
        }

        /// <summary>
        /// Uses the same negation as Convert, because negating twice gives back the original value.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is int)
            {
                return -((int)value);
            }
            if (value is double)
            {
                return -((double)value);
            }
            if (value is float)
            {
                return -((float)value);
            }
            return null;
        }
    }
}
