/*
 * Names twelve intervals: yesterday, today and tomorrow, plus last, this and next for week, month
 * and year.
 */
namespace TeldaVan.Core.Utility {
    public enum PredefinedTimeInterval{
            Today,
            Yesterday,
            Tomorrow,
            ThisWeek,
            LastWeek,
            NextWeek,
            ThisMonth,
            LastMonth,
            NextMonth,
            ThisYear,
            LastYear,
            NextYear
        }
}
