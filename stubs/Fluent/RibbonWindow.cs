// Stand-in for the Fluent ribbon library (not available): only the members this program uses, as plain WPF classes.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Fluent
{
    public class RibbonWindow : Window
    {
    }

    public class Ribbon : Control
    {
        public static RibbonLocalization Localization { get; } = new RibbonLocalization();
    }

    public class RibbonLocalization
    {
        public CultureInfo Culture { get; set; }
    }

    public class Backstage : ContentControl
    {
        public bool IsOpen
        {
            get => Visibility == Visibility.Visible;
            set => Visibility = value ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
