/*
 * Identifies an employee by id, with a name for display.
 */
using System;

namespace time.track.logic.Dtos
{
    public class EmployeeDto
    {
        public Guid IdEmployees { get; set; }

        public string Name { get; set; }
    }
}
