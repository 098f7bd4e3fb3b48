/*
 * Truncates a time to the start of its hour: 14:37:52.9 becomes 14:00:00.
 */
using System;

namespace JALDETIX.Win.Common
{
    public static class DateTimeExtensions
    {
        public static DateTime ToYearMonthDayHour(this DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, 0, 0);
        }
    }
}
