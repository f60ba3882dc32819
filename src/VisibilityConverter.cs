/*
 * Converts a bound bool to Visible when true and Collapsed when false, and maps back so only
 * Visible becomes true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Data;

namespace NewtonCradle
{
    /// <summary>
    /// Converts a bool to a Visibility value and back.
    /// </summary>
    public class VisibilityConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a bool; null or any other type makes the cast throw.
            Visibility val = ((bool)value ? Visibility.Visible : Visibility.Collapsed);
            return val;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Collapsed, or any value other than Visible, converts back to false.
            bool val = ((Visibility)value == Visibility.Visible);
            return val;
        }
        #endregion
    }
}
