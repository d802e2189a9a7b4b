/*
 * Holds one employee's work totals for a date as TimeSpan values, plus holiday and vacancy flags,
 * without computing anything.
 */
using System;

namespace time.track.logic.Dtos
{
    public class WorkResumeDto
    {
        public Guid IdWorkResume { get; set; }

        public Guid IdEmployee { get; set; }

        public DateTime Date { get; set; }

        public TimeSpan FullEfectiveWorkHoursTimeSpan { get; set; }

        public TimeSpan MinWorkHoursTimeSpan { get; set; }

        public TimeSpan ExtraHoursTimeSpan { get; set; }

        public TimeSpan ExtraNightTimeSpan { get; set; }

        /// <summary>
        /// A separate string from ExtraHoursTimeSpan; nothing here keeps the two in step.
        /// </summary>
        public string ExtraHoursToDisplay { get; set; }

        public TimeSpan AbsencesTimeSpan { get; set; }

        public bool IsHoliday { get; set; }

        public bool IsOnVacancies { get; set; }
    }
}
