namespace SalesFollowUp.Application.Common;

public static class DateRanges
{
    /// <summary>Monday of the week the given date falls in.</summary>
    public static DateTime StartOfWeek(DateTime date)
    {
        // This shifts the Sunday-based DayOfWeek so that Monday is 0. Sunday (0) becomes 6, so a
        // Sunday is placed in the week that began six days earlier.
        var daysSinceMonday = ((int)date.DayOfWeek + 6) % 7;
        return date.Date.AddDays(-daysSinceMonday);
    }
}
