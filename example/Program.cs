/*
 * Runs a small demonstration of the hour package against the in-memory Database. Main wires a Core
 * to that Database with the hour package switched on and one reason configuration. It then feeds
 * days for two employees through ResumeDay and finally prints each employee's stored day rows and
 * balance. ResumeDay adds the work resume and any absence to the shared Database before calling
 * Core.ResumePackageHours, because Core's period sums read work resumes from there. Both employees
 * share EmployeeParameters and the one Core.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataLayer;
using time.track.logic;
using time.track.logic.Dtos;
using static time.track.utils.Shared;

namespace time.track.example
{
    public static class Program
    {
        /// <summary>
        /// New on each run; it ties the reason configuration built in Main to the absence on Ana's
        /// holiday.
        /// </summary>
        private static readonly Guid IdReasonTraining = Guid.NewGuid();
        private static readonly Database Database = new Database();
        private static readonly EmployeeParametersDto EmployeeParameters = new EmployeeParametersDto()
        {
            HoursPackage = true,
            HoursPackageAutomaticallyApproved = true,
            HourPackageUseAutomaticallyDelays = true,
            HourPackageDayToUse = "234568",
            HourPackageDayToUseNegative = "23456",
            HourPackageDaysToUseNumberOfMinutesToAccumulateForEachExtraHours = ""
        };
        /// <summary>
        /// Main sets this first; ResumeDay uses it, so Main must build it before the first
        /// ResumeDay call.
        /// </summary>
        private static Core _core;

        public static void Main()
        {
            var auxiliarTables = new AllAuxTables(null, null, null)
            {
                HourPackageReasonConfigurations = new List<HourPackageReasonConfigurationDto>() { new HourPackageReasonConfigurationDto() { IdReasons = IdReasonTraining, NumberMinutes = 60 } }
            };
            _core = new Core(new Logic()
            {
                Parameters = new Parameters() { ParametersDto = new ParametersDto() { UseHourPackage = true } },
                Database = Database,
                AuxiliarTables = auxiliarTables
            });

            var ana = new EmployeeDto() { IdEmployees = Guid.NewGuid(), Name = "Ana" };
            var daily = new ScheduleDto() { EmployeeHasSchedule = true };
            // 510 minutes worked against 480 expected gives 30 extra minutes, and the next day
            // gives 570 - 480 = 90.
            ResumeDay(ana, daily, new DateTime(2026, 3, 2), 510, 480);
            ResumeDay(ana, daily, new DateTime(2026, 3, 3), 570, 480);
            // 435 against 480 leaves the extra time at zero. The 45 missing minutes are a late
            // absence that Core may draw from the balance.
            ResumeDay(ana, daily, new DateTime(2026, 3, 4), 435, 480, false, Oids.idReasonsLate, 45);
            ResumeDay(ana, daily, new DateTime(2026, 3, 5), 480, 480);
            ResumeDay(ana, daily, new DateTime(2026, 3, 6), 240, 0, true, IdReasonTraining, 60);

            var rui = new EmployeeDto() { IdEmployees = Guid.NewGuid(), Name = "Rui" };
            // Rui's days fall under a month schedule. Summed as ResumePackageHoursPeriod does, the
            // three days give 60 - 30 + 20 = 50 minutes.
            var month = new ScheduleDto() { EmployeeHasSchedule = true, MonthIsento = true };
            ResumeDay(rui, month, new DateTime(2026, 3, 2), 540, 480);
            ResumeDay(rui, month, new DateTime(2026, 3, 3), 450, 480);
            ResumeDay(rui, month, new DateTime(2026, 3, 4), 500, 480);

            foreach (var employee in new[] { ana, rui })
            {
                Console.WriteLine(employee.Name);

                // Rows are printed in date order; Total is a decimal, so it prints with no format.
                foreach (var row in Database.HourPackageResumes.Where(x => x.IdEmployee == employee.IdEmployees).OrderBy(x => x.Date))
                    Console.WriteLine(row.Date.ToString("yyyy-MM-dd") + " " + row.Total.ToString());

                // Single throws unless the employee has exactly one balance row;
                // UpdateHoursPackageDto keeps at most one by replacing it.
                Console.WriteLine("balance " + Database.HoursPackages.Single(x => x.IdEmployee == employee.IdEmployees).Total.ToString());
            }
        }

        private static void ResumeDay(EmployeeDto employee, ScheduleDto schedule, DateTime date, int effectiveMinutes, int expectedMinutes, bool isHoliday = false, Guid? idReason = null, int absenceMinutes = 0)
        {
            // Negative differences are clamped, so a short day has zero extra minutes rather than
            // a negative value.
            var workResume = new WorkResumeDto()
            {
                IdWorkResume = Guid.NewGuid(),
                IdEmployee = employee.IdEmployees,
                Date = date,
                FullEfectiveWorkHoursTimeSpan = TimeSpan.FromMinutes(effectiveMinutes),
                MinWorkHoursTimeSpan = TimeSpan.FromMinutes(expectedMinutes),
                ExtraHoursTimeSpan = TimeSpan.FromMinutes(Math.Max(0, effectiveMinutes - expectedMinutes)),
                AbsencesTimeSpan = TimeSpan.FromMinutes(absenceMinutes),
                IsHoliday = isHoliday
            };
            Database.WorkResumes.Add(workResume);

            var listAbsencesOfDay = new List<AbsenceWithReasonDto>();

            if (idReason.HasValue)
            {
                // The same AbsenceDto object goes into the Database and into the day's list, so a
                // reason Core sets on it shows in both.
                var absence = new AbsenceDto() { IdAbsence = Guid.NewGuid(), Minutes = absenceMinutes, Reason = idReason.Value };
                Database.Absences.Add(absence);
                listAbsencesOfDay.Add(new AbsenceWithReasonDto() { Absence = absence, Reason = new ReasonDto() { IdReasons = idReason.Value } });
            }

            _core.ResumePackageHours(date, employee, schedule, workResume, EmployeeParameters, listAbsencesOfDay);
        }
    }
}
