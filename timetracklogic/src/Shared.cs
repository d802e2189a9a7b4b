/*
 * Static helpers share one class logger: day-end and day-code calculations on DateTime, a fixed
 * minimum date, and fixed Guid identifiers as read-only fields.
 */
using System;
using log4net;

namespace time.track.utils
{
    public static class Shared
    {
        public static readonly ILog Log = LogManager.GetLogger(typeof(Shared));

        public static class SharedUtils
        {
            /// <summary>
            /// Strips the time, moves to the next midnight and steps back one second, so any time
            /// that day gives 23:59:59; moments after that second, such as 23:59:59.5, fall past
            /// it.
            /// </summary>
            public static DateTime GetEndDay(DateTime date)
            {
                return date.Date.AddDays(1).AddSeconds(-1);
            }

            /// <summary>
            /// The day code: "1" Sunday to "7" Saturday, or "8" for a holiday.
            /// </summary>
            public static string GetDayOhWeek(bool isHoliday, DateTime date)
            {
                // DayOfWeek runs from 0 (Sunday) to 6, so Wednesday (3) gives "4"; a holiday
                // ignores the date.
                return isHoliday ? "8" : ((int)date.DayOfWeek + 1).ToString();
            }

            public static DateTime GetMinimunDate()
            {
                return new DateTime(1900, 1, 1);
            }
        }

        /// <summary>
        /// Each Guid is parsed once when the type is first used.
        /// </summary>
        public static class Oids
        {
            public static readonly Guid idReasonsFault = new Guid("4f1c2a10-0001-4000-8000-000000000001");
            public static readonly Guid idReasonsLate = new Guid("4f1c2a10-0002-4000-8000-000000000002");
            public static readonly Guid idReasonsEarlyExit = new Guid("4f1c2a10-0003-4000-8000-000000000003");
            public static readonly Guid idReasonsHoursBalance = new Guid("4f1c2a10-0004-4000-8000-000000000004");
            public static readonly Guid idTypeHoursPackageRealPackageHours = new Guid("4f1c2a10-0005-4000-8000-000000000005");
        }
    }
}
