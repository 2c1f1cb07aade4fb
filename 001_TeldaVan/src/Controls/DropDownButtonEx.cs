/*
 * Toggle button that owns a popup and keeps its checked state in step with it. A click flips the
 * popup open or shut. The popup's Opened and Closed events update IsChecked and are re-raised as
 * bubbling routed events. Content set through DropDownContent becomes the popup's child. A close
 * that comes less than 500 ms after PreventedClose is undone by reopening, and then no Closed
 * event is raised.
 */
using System;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace TeldaVan.Controls
{
    /// <summary>
    /// Toggle button with a drop-down popup. A click inside the popup that closes it (e.g. a
    /// calendar capturing the mouse) stamps PreventedClose, and a close right after it is undone.
    /// </summary>
    public class DropDownButtonEx : ToggleButton
    {
        /// <summary>
        /// StaysOpen false lets a click outside the popup close it, which then runs popupClosed.
        /// </summary>
        readonly Popup _popup = new Popup { StaysOpen = false };

        public static readonly DependencyProperty DropDownContentProperty =
            DependencyProperty.Register("DropDownContent", typeof(UIElement), typeof(DropDownButtonEx),
                new PropertyMetadata(null, (d, e) => ((DropDownButtonEx)d)._popup.Child = (UIElement)e.NewValue));

        public static readonly RoutedEvent OpenedEvent = EventManager.RegisterRoutedEvent("Opened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButtonEx));
        public static readonly RoutedEvent ClosedEvent = EventManager.RegisterRoutedEvent("Closed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButtonEx));

        public DropDownButtonEx()
        {
            _popup.PlacementTarget = this;
            // Adding the popup as a logical child puts it in the button's logical tree.
            AddLogicalChild(_popup);
            _popup.Opened += (s, e) => { IsChecked = true; RaiseEvent(new RoutedEventArgs(OpenedEvent)); };
            _popup.Closed += popupClosed;
        }

        public UIElement DropDownContent
        {
            get { return (UIElement)GetValue(DropDownContentProperty); }
            set { SetValue(DropDownContentProperty, value); }
        }

        public bool IsOpen
        {
            get { return _popup.IsOpen; }
            set { _popup.IsOpen = value; }
        }

        public DateTime PreventedClose { get; set; }

        public event RoutedEventHandler Opened
        {
            add { AddHandler(OpenedEvent, value); }
            remove { RemoveHandler(OpenedEvent, value); }
        }

        public event RoutedEventHandler Closed
        {
            add { AddHandler(ClosedEvent, value); }
            remove { RemoveHandler(ClosedEvent, value); }
        }

        protected override void OnClick()
        {
            IsOpen = !IsOpen;
            // IsChecked is taken from the popup's actual state instead of being toggled on its
            // own.
            IsChecked = IsOpen;
        }

        void popupClosed(object sender, EventArgs e)
        {
            // Example: PreventedClose set 200 ms before the close gives 200 < 500, so the popup
            // reopens and stays checked; the default PreventedClose lies far in the past and never
            // matches.
            if ((DateTime.Now - PreventedClose).TotalMilliseconds < 500)
            {
                IsOpen = true;
                return;
            }
            IsChecked = false;
            RaiseEvent(new RoutedEventArgs(ClosedEvent));
        }
    }
}
