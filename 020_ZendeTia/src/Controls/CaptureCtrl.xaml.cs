using System;
using System.Windows;
using System.Windows.Data;

namespace ZendeTia.Controls
{
    [ValueConversion(typeof(CaptureCommunicator.enum_ConnectionStatus), typeof(System.Windows.Visibility))]
    public class ConnectionStatusToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The busy indicator shows only while a connection is pending; every other state, and
            // null, hides it.
            if (value == null)
                return Visibility.Hidden;

            CaptureCommunicator.enum_ConnectionStatus connectionStatus 
                = (CaptureCommunicator.enum_ConnectionStatus)value;

            if (connectionStatus == CaptureCommunicator.enum_ConnectionStatus.Pending)
                return Visibility.Visible;

            return Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public class MultiBoolAndConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Non-bool inputs, including unset values, are skipped. With no bool inputs the result
            // is true; otherwise it is false as soon as one input is false.
            bool? valueAnd = true;
            for (int i = 0; i < values.Length; i++)
            {
                bool? currentValue = values[i] as bool?;
                if (currentValue != null)
                {
                    bool? op1 = valueAnd;
                    bool? op2 = currentValue;

                    // Since valueAnd is never null here, this works out to valueAnd &&
                    // currentValue.
                    valueAnd = op1.GetValueOrDefault() || (!op2.GetValueOrDefault() && !op1.HasValue) ? op2 : op1;
                }
            }

            return valueAnd.Value;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
