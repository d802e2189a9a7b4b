/*
 * Holds one absence: its time as separate hours and minutes, and its reason id.
 */
using System;

namespace time.track.logic.Dtos
{
    public class AbsenceDto
    {
        public Guid IdAbsence { get; set; }

        public int Hours { get; set; }

        public int Minutes { get; set; }

        /// <summary>
        /// UpdateAbsencesInfo compares this with fixed reason ids, and Core may change it.
        /// </summary>
        public Guid Reason { get; set; }
    }
}
