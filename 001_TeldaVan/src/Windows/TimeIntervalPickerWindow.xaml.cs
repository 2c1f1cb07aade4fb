/*
 * Dialog that edits a TimeIntervalEditorModel held in DataContext. Each change to a calendar, a
 * time picker or the predefined list is pushed into the model through its setters. In the other
 * direction, a ReloadTimeIntervalDropDown message for this window's model copies the model's index
 * and dates back into the controls. OK sets DialogResult to true; Cancel just closes.
 */
using TeldaVan.Core.DialogModels;
using GalaSoft.MvvmLight.Messaging;
using System.Windows;
using System.Windows.Controls;

namespace TeldaVan.Windows
{
  /// <summary>
  /// Interaction logic for TimeIntervalPickerWindow.xaml
  /// </summary>
  public partial class TimeIntervalPickerWindow : Window
  {
    public TimeIntervalPickerWindow()
    {
      InitializeComponent();

      // The default messenger delivers to every registered picker, so HandleReload filters by
      // model.
      Messenger.Default.Register<Core.Messages.ReloadTimeIntervalDropDown>(this, HandleReload);
    }

    private void HandleReload(Core.Messages.ReloadTimeIntervalDropDown obj)
    {
        // Reference comparison: only a message whose Model is this window's own DataContext is
        // applied, so several open pickers do not overwrite each other.
        if (obj.Model != DataContext)
            return;

        var model = (TimeIntervalEditorModel)DataContext;
        // Setting these controls can raise the change handlers below, which write the same values
        // back into the model.
        lbxPredefined.SelectedIndex = model.SelectedIntervalTypeIndex;

        calendarFrom.SelectedDate = model.DateFrom;
        // DisplayDate is set as well so the calendar scrolls to the new date's month, not only
        // marks it.
        calendarFrom.DisplayDate = model.DateFrom;
        fromTime.Value = model.DateFrom;

        calendarTo.SelectedDate = model.DateTo;
        calendarTo.DisplayDate = model.DateTo;
        toTime.Value = model.DateTo;
    }

    private void toDateChanged(object sender, SelectionChangedEventArgs e)
    {
        var model = (TimeIntervalEditorModel)DataContext;
        // A cleared selection leaves the model's end date unchanged.
        if (calendarTo.SelectedDate != null)
            model.SetDateTo(calendarTo.SelectedDate.Value);
    }

    private void fromDateChanged(object sender, SelectionChangedEventArgs e)
    {
        var model = (TimeIntervalEditorModel)DataContext;
        if (calendarFrom.SelectedDate != null)
            model.SetDateFrom(calendarFrom.SelectedDate.Value);
    }

    private void fromTimeChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
      var model = (TimeIntervalEditorModel)DataContext;
      // A null time value leaves the model's start time unchanged.
      if (fromTime.Value != null)
        model.SetTimeFrom(fromTime.Value.Value);
    }

    private void toTimeChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
    {
        var model = (TimeIntervalEditorModel)DataContext;
        if (toTime.Value != null)
          model.SetTimeTo(toTime.Value.Value);
    }

    private void lbxChanged(object sender, SelectionChangedEventArgs e)
    {
        var model = (TimeIntervalEditorModel)DataContext;
        // SelectedIndex is -1 when nothing is selected, and that value is passed to the model as
        // it is.
        model.SelectedIntervalTypeIndex = lbxPredefined.SelectedIndex;
    }

    private void cancelClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void okClick(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }
  }
}
