/*
 * Negates a boolean in both binding directions, so a control can bind to the opposite of a bool
 * property; a null value gives false rather than true.
 */
using System;
using System.Windows.Data;

namespace ReplacePluginNS
{
  [ValueConversion(typeof(bool), typeof(bool))]
  public class BoolToBoolNegCnvrt : IValueConverter
  {
    #region IValueConverter Members

    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value == null)
      {
        return false;
      }

      // A value that is not a bool throws InvalidCastException here.
      bool v = (bool)value;
      return !v;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      if (value == null)
      {
        return false;
      }

      bool v = (bool)value;
      return !v;
    }

    #endregion
  }
}
