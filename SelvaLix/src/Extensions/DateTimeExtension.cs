/*
 * Extension methods that give the absolute distance between two dates, in calendar months or in
 * fractional days.
 */
using System;

namespace SelvaLix.Extensions
{
    public static class DateTimeExtension
    {
        public static int MonthDifference(this DateTime lValue, DateTime rValue)
        {
            // Only the year and month fields count, not the days. Example: month 3 of year N
            // against month 11 of year N-1 gives |(3-11)+12| = 4.
            return Math.Abs((lValue.Month - rValue.Month) + 12 * (lValue.Year - rValue.Year));
        }

        public static double DayDifference(this DateTime lValue, DateTime rValue)
        {
            if (lValue > rValue)
                return (lValue - rValue).TotalDays;
            else
                return (rValue - lValue).TotalDays;
        }
    }
}
