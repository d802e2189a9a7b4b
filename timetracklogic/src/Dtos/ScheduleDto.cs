/*
 * Carries one employee's schedule flags for a given date as a plain data holder with no checks.
 */
using System;

namespace time.track.logic.Dtos
{
    public class ScheduleDto
    {
        public Guid IdEmployee { get; set; }

        public DateTime Date { get; set; }

        public bool EmployeeHasSchedule { get; set; }

        public bool MonthIsento { get; set; }

        public bool WeekSchedule { get; set; }
    }
}
