/*
 * Extension helpers that treat DateTime.MinValue as the empty value and compare two DateTime
 * values down to whole milliseconds.
 */
namespace TaldeLix.Utils.Extensions;

public static class DateTimeExtension
{
    public static bool IsNullOrEmpty(this DateTime dateTime) => dateTime == DateTime.MinValue;
    public static bool IsNullOrEmpty(this DateTime? dateTime) => dateTime == null || dateTime == DateTime.MinValue;

    public static bool IsEqualSqlDateTime2(this DateTime dtSource, DateTime dateTime)
    {
        // && binds tighter than ||, so this is exact equality OR (same Kind AND equal fields down
        // to milliseconds). Sub-millisecond ticks are ignored, e.g. 10:00:00.1234 and
        // 10:00:00.1239 match.
        return dtSource == dateTime
               || dtSource.Kind == dateTime.Kind
               && dtSource.Millisecond == dateTime.Millisecond
               && dtSource.Hour == dateTime.Hour
               && dtSource.Second == dateTime.Second
               && dtSource.Minute == dateTime.Minute
               && dtSource.Day == dateTime.Day
               && dtSource.Month == dateTime.Month
               && dtSource.Year == dateTime.Year;
    }
}
