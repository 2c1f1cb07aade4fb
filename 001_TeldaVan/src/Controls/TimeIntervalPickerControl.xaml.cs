/*
 * Code-behind for a drop-down time interval picker that mirrors a TimeIntervalEditorModel held in
 * DataContext. Edits in the calendars, time pickers and predefined list are pushed into the model
 * through its setters. Messenger messages flow the other way, reloading the controls from the
 * model or closing the drop-down. Opening and closing the drop-down also notify the model. Every
 * handler casts DataContext to that model, so it must be set to one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TeldaVan.Core.DialogModels;
using TeldaVan.Core.Messages;
using TeldaVan.Core.Utility;
using GalaSoft.MvvmLight.Messaging;
using Xceed.Wpf.Toolkit;

namespace TeldaVan.Controls
{
    public partial class TimeIntervalPickerControl : UserControl
    {
        public TimeIntervalPickerControl()
        {
            InitializeComponent();
            Messenger.Default.Register<CloseTimeIntervalDropDown>(this, HandleClose);
            Messenger.Default.Register<ReloadTimeIntervalDropDown>(this, HandleReload);
        }

        private void HandleReload(ReloadTimeIntervalDropDown obj)
        {
            // Messages reach every picker, and the object cast forces a reference comparison, so
            // only the picker bound to the sending model reacts.
            if((object)obj.Model != DataContext)
                return;

            var vm = (TimeIntervalEditorModel) DataContext;
            // Setting these controls in code can raise their change handlers below, which write
            // the same values back into the model.
            lbxPredefined.SelectedIndex = vm.SelectedIntervalTypeIndex;

            calendarFrom.SelectedDate = vm.DateFrom;
            // DisplayDate is set too, so the calendar shows the month of the selected date.
            calendarFrom.DisplayDate = vm.DateFrom;
            fromTime.Value = vm.DateFrom;

            calendarTo.SelectedDate = vm.DateTo;
            calendarTo.DisplayDate = vm.DateTo;
            toTime.Value = vm.DateTo;
        }

        private void HandleClose(CloseTimeIntervalDropDown obj)
        {
            if ((object)obj.Model != DataContext)
                return;

            dropDown.IsOpen = false;
        }

        private void dropDownClosed(object sender, RoutedEventArgs e)
        {
            var vm = (TimeIntervalEditorModel) DataContext;
            vm.Closed();
        }

        private void previewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var obj = e.OriginalSource as DependencyObject;
            // Only clicks whose source lies under one of the two calendars record the current
            // time; other clicks leave PreventedClose unchanged.
            if (obj.HasParent(calendarFrom) || obj.HasParent(calendarTo))
            {
                dropDown.PreventedClose = System.DateTime.Now;
            }
        }

        private void toDateChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = (TimeIntervalEditorModel) DataContext;
            // A cleared selection is ignored, so the model keeps its previous date.
            if(calendarTo.SelectedDate != null)
                vm.SetDateTo(calendarTo.SelectedDate.Value);
        }

        private void fromDateChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = (TimeIntervalEditorModel) DataContext;
            if(calendarFrom.SelectedDate != null)
                vm.SetDateFrom(calendarFrom.SelectedDate.Value);
        }

        private void fromTimeChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var vm = (TimeIntervalEditorModel) DataContext;
            // The time picker's value is nullable, and an empty field leaves the model's time
            // unchanged.
            if (fromTime.Value != null)
                vm.SetTimeFrom(fromTime.Value.Value);
        }
        
        private void toTimeChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var vm = (TimeIntervalEditorModel) DataContext;
            if (toTime.Value != null)
                vm.SetTimeTo(toTime.Value.Value);
        }

        private void dropDownOpened(object sender, RoutedEventArgs e)
        {
            var vm = (TimeIntervalEditorModel)DataContext;
            vm.Opened();
        }

        private void lbxChanged(object sender, SelectionChangedEventArgs e)
        {
            var vm = (TimeIntervalEditorModel)DataContext;
            // SelectedIndex is -1 when nothing is selected, and that value is passed to the model
            // as is.
            vm.SelectedIntervalTypeIndex = lbxPredefined.SelectedIndex;
        }
    }
}
