/*
 * WPF value converter that inverts a bool in both directions; a null input gives false rather than
 * true, and a value that is not a bool fails the cast.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace FiveInfoPluginNS
{
    [ValueConversion(typeof(bool), typeof(bool))]
    public class BoolToBoolNegCnvrt : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return false;

            bool val = (bool)value;
            return !val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return false;
            
            bool val = (bool)value;
            return !val;
        }
    }
}
