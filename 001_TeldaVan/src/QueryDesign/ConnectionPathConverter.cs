/*
 * Copies a list of points, in order, into a WPF PointCollection for binding. The static
 * constructor creates the shared Instance once, so bindings can reference a single converter
 * without declaring their own.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace TeldaVan.QueryDesign 
{
    [ValueConversion(typeof(List<Point>), typeof(PathSegmentCollection))]
    public class ConnectionPathConverter : IValueConverter
    {        
        static ConnectionPathConverter()
        {
            Instance = new ConnectionPathConverter();
        }

        public static ConnectionPathConverter Instance { get; private set; }

        public object Convert(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // A null value passes this cast but throws at the foreach, and any other non-list type
            // fails the cast itself.
            List<Point> points = (List<Point>)value;
            PointCollection resObj = new PointCollection();
            foreach (Point p in points)
            {
                resObj.Add(p);
            }
            return resObj;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            // Binding back is not supported.
            throw new NotSupportedException();
        }
    }
}
