/*
 * Holds an employee's current balance in minutes, one row per employee.
 */
using System;

namespace time.track.logic.Dtos
{
    public class HoursPackageDto
    {
        public Guid IdEmployee { get; set; }

        public int Total { get; set; }
    }
}
