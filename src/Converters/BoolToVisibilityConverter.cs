/*
 * Maps a bound value to a Visibility: an int form type of 4 or a false bool collapses the element,
 * and any other value leaves it visible. ConvertBack throws, so this converter works only in
 * one-way bindings.
 */
using System;
using System.Windows.Data;
using System.Windows;

namespace ActivityTimerApp.Converters
{
    public class BoolToVisibilityConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            //if value is null then startGui should be showing, i.e. it should be visible
            if (value is int)
            {
                int formType = (int)value;
                if (formType == 4)
                    return Visibility.Collapsed;
            }
            if (value is bool)
            {
                bool isStopped = (bool)value;
                if (!isStopped)
                    return Visibility.Collapsed;
            }

            // Reached for null, for types other than int and bool, for any int but 4, and for
            // true.
            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
