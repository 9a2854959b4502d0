/*
 * Precomputes the default facet ranges for modification time and size. Each range is a two-element
 * array holding its start and end. The dates are fixed once, at type initialization, relative to
 * DateTime.Today, so a process keeps the dates from the day the type was first used.
 */
using System;

namespace DM2WebLib
{
    /// <summary>
    /// Stores default facet range
    /// </summary>
    public class DefaultFacetRange
    {
        private const long maxSizeKB = 9007199254740992;
        // by default it is 1 MB
        private static readonly int SizeStartRange = 1048576;
        public static DateTime[] MTM_RANGE1;
        public static DateTime[] MTM_RANGE2;
        public static DateTime[] MTM_RANGE3;
        public static DateTime[] MTM_RANGE4;
        public static DateTime[] MTM_RANGE5;
        public static String[] SIZE_RANGE1;
        public static String[] SIZE_RANGE2;
        public static String[] SIZE_RANGE3;
        public static String[] SIZE_RANGE4;
        static DefaultFacetRange()
        {
            // Starts yesterday at 00:00:00 and ends today at 00:00:00 minus one second, which
            // covers exactly yesterday.
            MTM_RANGE1 = new DateTime[] { DateTime.Today.AddDays(-1), DateTime.Today.AddSeconds(-1) };
            // Today minus 6 days through today at 23:59:59 covers seven calendar days, including
            // today.
            MTM_RANGE2 = new DateTime[] { DateTime.Today.Date.AddDays(-6), DateTime.Today.AddDays(1).AddSeconds(-1) };
            MTM_RANGE3 = new DateTime[] { DateTime.Today.Date.AddDays(-29), DateTime.Today.AddDays(1).AddSeconds(-1) };
            MTM_RANGE4 = new DateTime[] { DateTime.Today.Date.AddDays(-364), DateTime.Today.AddDays(1).AddSeconds(-1) };
            // The end is today + 1 day − 1 s − 365 days, which is the day before MTM_RANGE4
            // starts, at 23:59:59. The two ranges therefore meet without overlap.
            MTM_RANGE5 = new DateTime[] { new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc), DateTime.Today.AddDays(1).AddSeconds(-1).AddDays(-365) };

            SIZE_RANGE1 = new String[] { "0", SizeStartRange.ToString() };
            // Adjacent size ranges share their boundary value. For example, SIZE_RANGE1 ends and
            // SIZE_RANGE2 starts at "1048576", and SIZE_RANGE2 ends at "5242880".
            SIZE_RANGE2 = new String[] { SizeStartRange.ToString(), (SizeStartRange * 5).ToString() };
            SIZE_RANGE3 = new String[] { (SizeStartRange * 5).ToString(), (SizeStartRange * 10).ToString() };
            SIZE_RANGE4 = new String[] { (SizeStartRange * 10).ToString(), maxSizeKB.ToString() };
        }
    }
}
