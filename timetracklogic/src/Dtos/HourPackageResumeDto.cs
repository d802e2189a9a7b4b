/*
 * Holds one stored hour package row of an employee: its date, minutes, state flags and type.
 */
using System;

namespace time.track.logic.Dtos
{
    public class HourPackageResumeDto
    {
        public Guid IdHoursPackageResume { get; set; }

        public Guid IdEmployee { get; set; }

        public DateTime Date { get; set; }

        public int Day { get; set; }

        public int Month { get; set; }

        public int Year { get; set; }

        /// <summary>
        /// A decimal, but cut to whole minutes when summed into the balance.
        /// </summary>
        public decimal Total { get; set; }

        /// <summary>
        /// Counted in place of Total whenever Manual is set.
        /// </summary>
        public decimal TotalManual { get; set; }

        public bool Manual { get; set; }

        public bool Approved { get; set; }

        /// <summary>
        /// The period resume leaves a locked row unchanged.
        /// </summary>
        public bool Locked { get; set; }

        public bool JustificationByEmployee { get; set; }

        public Guid IdTypeHourPackageReal { get; set; }

        public bool IsNew { get; set; }
    }
}
