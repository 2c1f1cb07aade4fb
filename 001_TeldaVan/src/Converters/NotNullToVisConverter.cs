/*
 * Maps a bound value to a WPF visibility: any non-null value shows the element, and null hides it
 * while keeping its layout space.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace TeldaVan.Converters
{
    public class NotNullToVisConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value != null ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way binding is supported, since every visibility maps back to null.
            return null;
        }
    }
}
