// Stand-in for the Xceed WPF toolkit's time picker (not available): a plain text box editing the time of Value as HH:mm:ss.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A plain text box, unlike Xceed's TimePicker, which has a drop-down list of times. Here the
    /// time is typed and is only taken when focus leaves.
    /// </summary>
    public class TimePicker : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DateTime?), typeof(TimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((TimePicker)d).OnValueChanged(e)));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(TimePicker));

        public DateTime? Value
        {
            get => (DateTime?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add => AddHandler(ValueChangedEvent, value);
            remove => RemoveHandler(ValueChangedEvent, value);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            if (TimeSpan.TryParse(Text, out var time) && time >= TimeSpan.Zero && time < TimeSpan.FromDays(1))
                Value = (Value ?? DateTime.Today).Date + time;
            else
                Text = Value?.ToString("HH:mm:ss") ?? "";
        }

        void OnValueChanged(DependencyPropertyChangedEventArgs e)
        {
            Text = Value?.ToString("HH:mm:ss") ?? "";
            RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }
    }
}
