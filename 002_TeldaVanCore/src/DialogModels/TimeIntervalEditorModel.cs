/*
 * Holds an inclusive DateFrom/DateTo pair; a whole-day range ends one second before midnight.
 * Choosing a predefined interval computes the range from today and asks the drop-down to reload
 * and close. The date and time setters each change one part of a bound. Closed clears the
 * selection and hands the range to the filter.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using GalaSoft.MvvmLight.Messaging;
using TeldaVan.Core.Filtering;
using TeldaVan.Core.Messages;
using TeldaVan.Core.Utility;

namespace TeldaVan.Core.DialogModels
{
    // Date and time interval of a date column filter; a predefined interval or the calendars set
    // it, and closing the picker applies it to the filter.
    public class TimeIntervalEditorModel : ViewModelBase
    {
        /// <summary>
        /// -1 means no predefined interval is selected.
        /// </summary>
        int _selectedIntervalTypeIndex = -1;

        public TimeIntervalEditorModel(ColumnFilterModel filter)
        {
            Filter = filter;
            DateFrom = DateTime.Today;
            // Starts as today, from 00:00:00 to 23:59:59.
            DateTo = DateTime.Today.AddDays(1).AddSeconds(-1);
        }

        public ColumnFilterModel Filter { get; }
        // "Today" … "Next year", in PredefinedTimeInterval order: an item's index is its SelectedIntervalTypeIndex.
        public string[] PredefinedIntervals { get; } = Enum.GetNames(typeof(PredefinedTimeInterval))
            .Select(x => Regex.Replace(x, "\\B[A-Z]", m => " " + m.Value.ToLowerInvariant())).ToArray();
        public DateTime DateFrom { get; private set; }
        public DateTime DateTo { get; private set; }

        public int SelectedIntervalTypeIndex
        {
            get { return _selectedIntervalTypeIndex; }
            set
            {
                // Selecting the same index again does nothing. A negative value only clears the
                // selection.
                if (_selectedIntervalTypeIndex == value) return;
                _selectedIntervalTypeIndex = value;
                if (value < 0) return;
                SetInterval((PredefinedTimeInterval)value);
                Messenger.Default.Send(new ReloadTimeIntervalDropDown { Model = this });
                Messenger.Default.Send(new CloseTimeIntervalDropDown { Model = this });
            }
        }

        void SetInterval(PredefinedTimeInterval interval)
        {
            var today = DateTime.Today;
            // Monday of this week. DayOfWeek counts Sunday as 0, so (d + 6) % 7 is the number of
            // days since Monday; a Sunday gives 6 and goes back to the preceding Monday.
            var week = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
            var month = new DateTime(today.Year, today.Month, 1);
            var year = new DateTime(today.Year, 1, 1);
            switch (interval)
            {
                // Every range is passed as a start and an exclusive end, a whole number of days,
                // weeks, months or years apart.
                case PredefinedTimeInterval.Today: SetRange(today, today.AddDays(1)); break;
                case PredefinedTimeInterval.Yesterday: SetRange(today.AddDays(-1), today); break;
                case PredefinedTimeInterval.Tomorrow: SetRange(today.AddDays(1), today.AddDays(2)); break;
                case PredefinedTimeInterval.ThisWeek: SetRange(week, week.AddDays(7)); break;
                case PredefinedTimeInterval.LastWeek: SetRange(week.AddDays(-7), week); break;
                case PredefinedTimeInterval.NextWeek: SetRange(week.AddDays(7), week.AddDays(14)); break;
                case PredefinedTimeInterval.ThisMonth: SetRange(month, month.AddMonths(1)); break;
                case PredefinedTimeInterval.LastMonth: SetRange(month.AddMonths(-1), month); break;
                case PredefinedTimeInterval.NextMonth: SetRange(month.AddMonths(1), month.AddMonths(2)); break;
                case PredefinedTimeInterval.ThisYear: SetRange(year, year.AddYears(1)); break;
                case PredefinedTimeInterval.LastYear: SetRange(year.AddYears(-1), year); break;
                case PredefinedTimeInterval.NextYear: SetRange(year.AddYears(1), year.AddYears(2)); break;
            }
        }

        void SetRange(DateTime from, DateTime toExclusive)
        {
            DateFrom = from;
            // The stored end is one second before the exclusive bound: ThisMonth in March gives 1
            // March 00:00:00 to 31 March 23:59:59.
            DateTo = toExclusive.AddSeconds(-1);
        }

        /// <summary>
        /// Date setters keep the current time of day, and time setters keep the current date.
        /// </summary>
        public void SetDateFrom(DateTime value) => DateFrom = value.Date + DateFrom.TimeOfDay;
        public void SetDateTo(DateTime value) => DateTo = value.Date + DateTo.TimeOfDay;
        public void SetTimeFrom(DateTime value) => DateFrom = DateFrom.Date + value.TimeOfDay;
        public void SetTimeTo(DateTime value) => DateTo = DateTo.Date + value.TimeOfDay;

        public void Opened() => Messenger.Default.Send(new ReloadTimeIntervalDropDown { Model = this });

        public void Closed()
        {
            // The field is reset directly, without the setter's messages, so the same interval can
            // be picked again next time.
            _selectedIntervalTypeIndex = -1;
            // With no filter, nothing is applied.
            Filter?.SetInterval(DateFrom, DateTo);
        }
    }
}
