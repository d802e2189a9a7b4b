/*
 * Holds a holiday date. An empty employee id makes VerifyHolidays apply it to every employee.
 */
using System;

namespace time.track.logic.Dtos
{
    public class HolidayDto
    {
        public DateTime Date { get; set; }

        public Guid IdEmployee { get; set; }
    }
}
