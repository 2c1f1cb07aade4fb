// Stand-in for the maker's DbShell driver library (not available): XML property persistence, encodings, geometry and small extensions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using DbShell.Driver.Common.Structure;

namespace DbShell.Driver.Common.Utility
{
    [AttributeUsage(AttributeTargets.Property)]
    public class XmlElemAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class XmlSubElemAttribute : Attribute
    {
        public XmlSubElemAttribute()
        {
        }

        public XmlSubElemAttribute(string elementName)
        {
            ElementName = elementName;
        }

        public string ElementName { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class XmlThisAttribute : Attribute
    {
    }

    public static class XmlTool
    {
        public static XmlDocument CreateDocument(string rootName)
        {
            var doc = new XmlDocument();
            doc.AppendChild(doc.CreateElement(rootName));
            return doc;
        }

        public static XmlElement AddChild(XmlElement parent, string name) => (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement(name));

        public static XmlElement FindElement(XmlElement parent, string name) => parent.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.Name == name);

        public static void SaveProperties(object obj, XmlElement element) => SavePropertiesCore(obj, element);

        public static void LoadProperties(object obj, XmlElement element) => LoadPropertiesCore(obj, element);

        public static void SaveProperties(object obj, string fileName)
        {
            var doc = CreateDocument(obj.GetType().Name);
            SavePropertiesCore(obj, doc.DocumentElement);
            doc.Save(fileName);
        }

        public static void LoadProperties(object obj, string fileName)
        {
            var doc = new XmlDocument();
            doc.Load(fileName);
            LoadPropertiesCore(obj, doc.DocumentElement);
        }

        private static IEnumerable<PropertyInfo> GetProperties(Type type)
        {
            var names = new HashSet<string>();
            for (var t = type; t != null; t = t.BaseType)
                foreach (var prop in t.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                    if (names.Add(prop.Name))
                        yield return prop;
        }

        public static void SavePropertiesCore(object obj, XmlElement element)
        {
            foreach (var prop in GetProperties(obj.GetType()))
            {
                if (prop.GetIndexParameters().Length > 0)
                    continue;
                if (prop.IsDefined(typeof(XmlElemAttribute), true))
                {
                    var value = prop.GetValue(obj, null);
                    if (value != null)
                        element.SetAttribute(prop.Name, ToXmlString(value));
                }
                var sub = (XmlSubElemAttribute)prop.GetCustomAttributes(typeof(XmlSubElemAttribute), true).FirstOrDefault();
                if (sub != null)
                {
                    var value = prop.GetValue(obj, null);
                    if (value != null)
                        SavePropertiesCore(value, AddChild(element, sub.ElementName ?? prop.Name));
                }
                if (prop.IsDefined(typeof(XmlThisAttribute), true))
                {
                    var value = prop.GetValue(obj, null);
                    if (value != null)
                        SavePropertiesCore(value, element);
                }
            }
        }

        public static void LoadPropertiesCore(object obj, XmlElement element)
        {
            foreach (var prop in GetProperties(obj.GetType()))
            {
                if (prop.GetIndexParameters().Length > 0)
                    continue;
                if (prop.IsDefined(typeof(XmlElemAttribute), true) && element.HasAttribute(prop.Name))
                    prop.SetValue(obj, FromXmlString(element.GetAttribute(prop.Name), prop.PropertyType), null);
                var sub = (XmlSubElemAttribute)prop.GetCustomAttributes(typeof(XmlSubElemAttribute), true).FirstOrDefault();
                if (sub != null)
                {
                    var child = FindElement(element, sub.ElementName ?? prop.Name);
                    if (child != null)
                        LoadPropertiesCore(GetOrCreate(obj, prop), child);
                }
                if (prop.IsDefined(typeof(XmlThisAttribute), true))
                    LoadPropertiesCore(GetOrCreate(obj, prop), element);
            }
        }

        private static object GetOrCreate(object obj, PropertyInfo prop)
        {
            var value = prop.GetValue(obj, null);
            if (value == null)
            {
                value = Activator.CreateInstance(prop.PropertyType, true);
                prop.SetValue(obj, value, null);
            }
            return value;
        }

        private static string ToXmlString(object value)
        {
            switch (value)
            {
                case double d: return d.ToString("R", CultureInfo.InvariantCulture);
                case bool b: return b ? "true" : "false";
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        private static object FromXmlString(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(NameWithSchema))
                return NameWithSchema.Parse(text);
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }

    public static class EncodingTypeConverter
    {
        public static List<string> WebNames { get; } = Encoding.GetEncodings().Select(e => e.Name).OrderBy(n => n).ToList();

        public static Encoding EncodingFromWebName(string name) => Encoding.GetEncoding(name);
    }

    public class Point2D
    {
        public Point2D()
        {
        }

        public Point2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; set; }
        public double Y { get; set; }

        public static Vector2D operator -(Point2D a, Point2D b) => new Vector2D(a.X - b.X, a.Y - b.Y);

        public static Point2D operator +(Point2D a, Vector2D v) => new Point2D(a.X + v.X, a.Y + v.Y);
    }

    public class Vector2D
    {
        public Vector2D(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double X { get; }
        public double Y { get; }
        public double Length => Math.Sqrt(X * X + Y * Y);
        public Vector2D NormalVector => new Vector2D(-Y, X);

        public static double AngleBetween(Vector2D a, Vector2D b) =>
            Math.Acos(Math.Min(1.0, Math.Abs(a.X * b.X + a.Y * b.Y) / (a.Length * b.Length)));

        public static Vector2D operator *(Vector2D v, double k) => new Vector2D(v.X * k, v.Y * k);

        public static Vector2D operator /(Vector2D v, double k) => new Vector2D(v.X / k, v.Y / k);
    }

    public class Line2D
    {
        public Line2D(Point2D point, Vector2D direction)
        {
            Point = point;
            Direction = direction;
        }

        public Point2D Point { get; }
        public Vector2D Direction { get; }

        public Point2D ComPoint(Line2D other)
        {
            double cross = Direction.X * other.Direction.Y - Direction.Y * other.Direction.X;
            if (Math.Abs(cross) < 1e-9)
                return null;
            var d = other.Point - Point;
            double t = (d.X * other.Direction.Y - d.Y * other.Direction.X) / cross;
            return Point + Direction * t;
        }
    }

    public class Interval
    {
        public Interval(double begin, double end)
        {
            Begin = begin;
            End = end;
        }

        public double Begin { get; }
        public double End { get; }
    }

    public static class UtilityExtensions
    {
        public static List<T> Sorted<T>(this IEnumerable<T> items)
        {
            var res = items.ToList();
            res.Sort();
            return res;
        }

        public static string CreateDelimitedText(this IEnumerable<string> items, string delimiter) => string.Join(delimiter, items);

        public static string SafeToString(this object value) => value == null || value == DBNull.Value ? null : Convert.ToString(value, CultureInfo.InvariantCulture);

        public static T MinKey<T>(this IEnumerable<T> items, Func<T, double> key) => items.OrderBy(key).First();

        public static void SortByKey<T, K>(this List<T> list, Func<T, K> key)
        {
            var sorted = list.OrderBy(key).ToList();
            list.Clear();
            list.AddRange(sorted);
        }
    }
}
