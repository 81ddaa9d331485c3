/*
 * A binding converter that negates bool values in both directions, so one converter serves one-way
 * and two-way bindings alike.
 */
using System;
using System.Globalization;

namespace VelmeRen.Converters
{
    class InvertBooleanConverter : Microsoft.Maui.Controls.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool boolValue)
            {
                return !boolValue;
            }
            // Values that are not bool, including null, are passed through unchanged.
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is bool boolValue)
            {
                return !boolValue;
            }
            return value;
        }
    }
}
