/*
 * Binding converter that inverts a boolean in both directions.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace RENBERA.PDFSignerPlus.WPFHelpers.Converters
{
    public class NegBoolConverter : IValueConverter
    {
        /// <summary>
        /// True becomes false and false becomes true. Non-bool values, including null, give null
        /// rather than a bool.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                return !((bool)value);
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool)
            {
                return !((bool)value);
            }
            return null;
        }
    }
}
