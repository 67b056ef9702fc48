using System.Runtime.InteropServices;

namespace ElleLix.HistClient.UI
{
    /// <summary>
    /// Durations of the time range picker. 1-16 are counted back from now, 17-32 are the same
    /// spans counted back from a given end, 33-36 are calendar-aligned ranges.
    /// </summary>
    [ComVisible(true)]
    public enum aaTimeRangeEnumeration
    {
        Custom = 0,
        OneMinute = 1,
        FiveMinutes,
        TenMinutes,
        FifteenMinutes,
        ThirtyMinutes,
        OneHour,
        TwoHours,
        FourHours,
        EightHours,
        TwelveHours,
        OneDay,
        TwoDays,
        OneWeek,
        TwoWeeks,
        OneMonth,
        ThreeMonths = 16,
        LastMinute = 17,
        Last5Minutes,
        Last10Minutes,
        Last15Minutes,
        Last30Minutes,
        LastHour,
        Last2Hours,
        Last4Hours,
        Last8Hours,
        Last12Hours,
        LastDay,
        Last2Days,
        LastWeek,
        Last2Weeks,
        LastMonth,
        Last3Months = 32,
        Yesterday = 33,
        CurrentDay = 34,
        PreviousHour = 35,
        CurrentHour = 36,
        CustomDuration = 37
    }
}
