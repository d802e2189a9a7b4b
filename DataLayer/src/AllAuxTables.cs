/*
 * Groups device, department and employee data tables with hour-package reason settings in one
 * settable holder.
 */
namespace DataLayer
{
    using System.Collections.Generic;
    using System.Data;
    using time.track.logic.Dtos;

    public class AllAuxTables
    {
        /// <summary>
        /// Parameters run devices, departments, employees, so callers must pass them in that order.
        /// </summary>
        public AllAuxTables(DataTable devices, DataTable departments, DataTable employees)
        {
            Departments = departments;
            Devices = devices;
            Employees = employees;
        }

        public DataTable Departments { get; set; }

        public DataTable Devices { get; set; }

        public DataTable Employees { get; set; }

        /// <summary>
        /// The constructor never sets this, so it stays null until assigned.
        /// </summary>
        public List<HourPackageReasonConfigurationDto> HourPackageReasonConfigurations { get; set; }
    }
}
