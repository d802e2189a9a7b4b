/*
 * Turns an employee's work resumes and day rows into hour package totals. The week and month entry
 * points sum effective less expected minutes over their period into one row on the period's first
 * day. Unless a locked row stops them, they end by recomputing the employee's balance through
 * UpdateHoursPackageTable and GetTotalHourPackage. These methods read and write through the
 * Database of the Logic given at construction. Helpers check whether a day is a holiday, map
 * schedules by day and recount a work resume's absence time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using time.track.logic.Dtos;
using static time.track.utils.Shared;

namespace time.track.logic
{
    public partial class Core
    {
        private readonly Logic _logic;

        public Core(Logic logic)
        {
            _logic = logic;
        }

        /// <summary>
        /// A holiday with an empty employee id applies to everyone. Otherwise the id is compared as
        /// text, so idEmployee must be in Guid's default lowercase hyphenated form.
        /// </summary>
        public bool VerifyHolidays(DateTime date, string idEmployee)
        {
            return _logic.Database.GetHolidayListDto(date.Date, SharedUtils.GetEndDay(date)).Any(x => x.IdEmployee == Guid.Empty || x.IdEmployee.ToString() == idEmployee);
        }

        public Dictionary<DateTime, ScheduleDto> GetSchedulesDictionary(Guid idEmployee, DateTime startDate, DateTime endDate)
        {
            // ToDictionary throws if two of the employee's schedules fall on the same day.
            return _logic.Database.GetScheduleListDto(new List<Guid>() { idEmployee }, startDate, endDate).ToDictionary(x => x.Date.Date);
        }

        public bool ResumePackageHoursMonth(EmployeeDto employee, DateTime date, ScheduleDto schedule, EmployeeParametersDto employeeParameters)
        {
            var firstDay = new DateTime(date.Year, date.Month, 1);

            // The end bound is one second before the next month, and Database ranges include both
            // ends. So the month's last day counts and the next month's first day does not.
            return ResumePackageHoursPeriod(employee, firstDay, firstDay.AddMonths(1).AddSeconds(-1), employeeParameters);
        }

        public bool ResumePackageHoursWeek(EmployeeDto employee, DateTime date, ScheduleDto schedule, EmployeeParametersDto employeeParameters)
        {
            // DayOfWeek counts Sunday as 0, so a Wednesday steps back three days to the Sunday
            // that starts its week.
            var firstDay = date.Date.AddDays(-(int)date.DayOfWeek);

            return ResumePackageHoursPeriod(employee, firstDay, SharedUtils.GetEndDay(firstDay.AddDays(6)), employeeParameters);
        }

        /// <summary>
        /// Stores the period's effective less expected minutes in one row dated the period's first
        /// day, by the rules of the daily row.
        /// </summary>
        private bool ResumePackageHoursPeriod(EmployeeDto employee, DateTime firstDay, DateTime lastDay, EmployeeParametersDto employeeParameters)
        {
            var idEmployees = new List<Guid>() { employee.IdEmployees };
            // Each work resume adds its effective minus expected time, so short days subtract: +60
            // and -30 give 30.
            var tsBalance = _logic.Database.GetWorkResumeListDto(idEmployees, firstDay, lastDay)
                                .Aggregate(TimeSpan.Zero, (total, x) => total + x.FullEfectiveWorkHoursTimeSpan - x.MinWorkHoursTimeSpan);
            // The cast cuts TotalMinutes toward zero, so a fractional minute is dropped.
            var valueToUpdate = (int)tsBalance.TotalMinutes;

            // Only the first row on the period's first day is looked at.
            var packageHourResume = _logic.Database.GetHourPackageResumeListDto(idEmployees, firstDay, SharedUtils.GetEndDay(firstDay)).FirstOrDefault();

            if (packageHourResume == null)
            {
                // A zero period with no row stores nothing, yet the balance is still recomputed
                // below.
                if (valueToUpdate != 0)
                {
                    // New rows count in the balance only when approved and justified, so requiring
                    // employee justification keeps them out of it.
                    _logic.Database.AddHourPackageResumeDto(new HourPackageResumeDto()
                    {
                        IdEmployee = employee.IdEmployees,
                        Total = valueToUpdate,
                        Date = firstDay,
                        Day = firstDay.Day,
                        Month = firstDay.Month,
                        Year = firstDay.Year,
                        Approved = employeeParameters.HoursPackageAutomaticallyApproved,
                        IdTypeHourPackageReal = Oids.idTypeHoursPackageRealPackageHours,
                        JustificationByEmployee = !employeeParameters.HourPackageNeedEmployeeJustification
                    });
                }
            }
            else if (packageHourResume.Locked)
            {
                // A locked row stays as it is, and the call returns before the balance is
                // recomputed.
                return true;
            }
            else if (packageHourResume.Total != valueToUpdate)
            {
                packageHourResume.Total = valueToUpdate;

                _logic.Database.UpdateHourPackageResumeDto(packageHourResume);
            }

            // The balance is recomputed for the month of the first day, so a week is counted in
            // the month its Sunday falls in.
            UpdateHoursPackageTable(employee, firstDay, employeeParameters);

            return true;
        }

        /// <summary>
        /// The balance in minutes: the given rows for their months and the stored rows for the
        /// other months, walked month by month with the carry-over and monthly caps.
        /// </summary>
        public int GetTotalHourPackage(EmployeeDto employee, List<HourPackageResumeDto> packageHoursResumeList, int maxMonthMinutes, int maxMonthPass, int maxQuarterPass, int maxMonthMinutesNegative)
        {
            // The given rows replace every stored row of their months, so a caller can pass rows
            // not yet saved.
            var givenMonths = packageHoursResumeList.Select(x => new DateTime(x.Date.Year, x.Date.Month, 1)).Distinct().ToList();
            var storedRows = _logic.Database.GetHourPackageResumeListDto(new List<Guid>() { employee.IdEmployees }, SharedUtils.GetMinimunDate(), DateTime.MaxValue)
                                .Where(x => !givenMonths.Contains(new DateTime(x.Date.Year, x.Date.Month, 1)));
            // Only approved, justified rows of the package hours type count; months without such
            // rows are skipped entirely.
            var months = packageHoursResumeList.Concat(storedRows)
                            .Where(x => x.Approved && x.IdTypeHourPackageReal == Oids.idTypeHoursPackageRealPackageHours && x.JustificationByEmployee)
                            .GroupBy(x => new DateTime(x.Date.Year, x.Date.Month, 1))
                            .OrderBy(x => x.Key);

            var total = 0;

            foreach (var month in months)
            {
                // The carry-over cap trims the total brought into each month before that month is
                // added; for example, 300 with a cap of 200 becomes 200.
                if (maxMonthPass > 0 && total > maxMonthPass)
                    total = maxMonthPass;

                // Months 1, 4, 7 and 10 start a quarter. The quarter cap trims the carried total
                // there, and only when that month has counted rows.
                if (maxQuarterPass > 0 && month.Key.Month % 3 == 1 && total > maxQuarterPass)
                    total = maxQuarterPass;

                // Manual rows count their TotalManual instead of Total, and each row is cut to
                // whole minutes.
                var monthValue = month.Sum(x => (int)(x.Manual ? x.TotalManual : x.Total));

                // A cap of zero means no cap; it limits the month's own sum, not the running
                // total.
                if (maxMonthMinutes > 0 && monthValue > maxMonthMinutes)
                    monthValue = maxMonthMinutes;

                // This cap only works when passed as a negative number, which
                // UpdateHoursPackageTable ensures.
                if (maxMonthMinutesNegative < 0 && monthValue < maxMonthMinutesNegative)
                    monthValue = maxMonthMinutesNegative;

                total += monthValue;
            }

            return total;
        }

        public void UpdateHoursPackageTable(EmployeeDto employee, DateTime date, EmployeeParametersDto employeeParameters)
        {
            var firstDay = new DateTime(date.Year, date.Month, 1);
            var packageHoursResumeList = _logic.Database.GetHourPackageResumeListDto(new List<Guid>() { employee.IdEmployees }, firstDay, firstDay.AddMonths(1).AddSeconds(-1));
            var hourPackageMaxMonthMinutesNegative = employeeParameters.HourPackageMaxMonthMinutesNegative;

            // The negative monthly cap may be configured as a positive number. It is made negative
            // here because GetTotalHourPackage compares it with negative sums.
            if (hourPackageMaxMonthMinutesNegative > 0)
                hourPackageMaxMonthMinutesNegative *= -1;

            var total = GetTotalHourPackage(employee, packageHoursResumeList, employeeParameters.HourPackageMaxMonthMinutes,
                            employeeParameters.HourPackageMaxMonthPass, employeeParameters.HourPackageMaxQuarterPass, hourPackageMaxMonthMinutesNegative);

            // Replaces the employee's balance row with the new total.
            _logic.Database.UpdateHoursPackageDto(new HoursPackageDto() { IdEmployee = employee.IdEmployees, Total = total });
        }

        /// <summary>
        /// Absences moved to the hours balance no longer count in the work resume's absence time.
        /// </summary>
        public void UpdateAbsencesInfo(WorkResumeDto workResume, DateTime date, List<AbsenceWithReasonDto> listAbsencesOfDay)
        {
            // Only faults, lates and early exits count, so an absence whose reason was changed,
            // for instance to the hours balance, drops out.
            var reasonsOfAbsence = new List<Guid>() { Oids.idReasonsFault, Oids.idReasonsLate, Oids.idReasonsEarlyExit };

            // Each absence adds its Hours and Minutes, so 1 hour and 15 minutes count as 75
            // minutes.
            workResume.AbsencesTimeSpan = listAbsencesOfDay.Where(x => reasonsOfAbsence.Contains(x.Absence.Reason))
                                            .Aggregate(TimeSpan.Zero, (total, x) => total + new TimeSpan(x.Absence.Hours, x.Absence.Minutes, 0));

            _logic.Database.UpdateWorkResumeDto(workResume);
        }
    }
}
