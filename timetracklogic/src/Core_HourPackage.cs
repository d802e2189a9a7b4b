/*
 * Computes the signed number of minutes one employee's hour package gains or loses on one day, and
 * stores it as that day's package summary row. ResumePackageHours loads the month's summary rows
 * and keeps one row for the day. It stops early when that row is locked. It also stops when the
 * schedule is month-exempt or weekly, or, on a weekend day without a schedule, when the preceding
 * Friday's is; those cases go to ResumePackageHoursMonth or ResumePackageHoursWeek. Otherwise it
 * builds a credit from the work resume's extra time, subtracts absences and shortfalls, applies
 * holiday and day-of-week adjustments and percentages, and then rounds and caps the result against
 * daily and monthly limits. The result is inserted or updated, and then UpdateHoursPackageTable is
 * called for the same employee and date; some options also rewrite the work resume's extra time
 * and relabel absences in the store along the way.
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
        #region PackageHours and WorkResume

        /// <summary>
        /// Returns true on every path it finishes itself, including when the feature is off, the
        /// row is locked or an exception is caught; only the month and week hand-offs return
        /// another method's result. The work resume must already hold the day's extra, night,
        /// effective and expected times, because they are read here and never computed.
        /// listAbsencesOfDay may be null or empty, and its entries can be modified and saved.
        /// </summary>
        public bool ResumePackageHours(DateTime date, EmployeeDto employee, ScheduleDto schedule, WorkResumeDto workResume, EmployeeParametersDto employeeParameters, List<AbsenceWithReasonDto> listAbsencesOfDay)
        {
            // The global UseHourPackage parameter and the employee's HoursPackage flag must both
            // be set, and the employee, schedule and work resume must be present. Otherwise
            // nothing is read or written and the method just returns true.
            if (_logic.Parameters.ParametersDto.UseHourPackage && employeeParameters.HoursPackage && employee != null && schedule != null && workResume != null && employeeParameters != null)
            {
                try
                {
                    // Dropping the time part makes the day window below start at midnight. The
                    // same midnight value is stored in a new row and is excluded when the month
                    // total is summed.
                    date = date.Date;

                    // The month range runs from the 1st at 00:00 to one second before the next
                    // month starts, so it ends on the last day at 23:59:59. AddMonths takes care
                    // of month lengths and the rollover into a new year.
                    var firstDay = new DateTime(date.Year, date.Month, 1);
                    var lastDay = firstDay.AddMonths(1).AddSeconds(-1);

                    // The whole month's rows are loaded, not just today's, because they also feed
                    // GetTotalHourPackage and the monthly sum used for the monthly limits further
                    // down.
                    List<HourPackageResumeDto> packageHoursResumeList = _logic.Database.GetHourPackageResumeListDto(new List<Guid>() { employee.IdEmployees }, firstDay, lastDay);
                    // The rows for this day are those whose Date lies between midnight and the
                    // end-of-day moment returned by SharedUtils.GetEndDay, both ends included.
                    var packageHoursResumeDay = packageHoursResumeList.Where(x => date <= x.Date && x.Date <= SharedUtils.GetEndDay(date)).ToList();

                    // When the store holds more than one summary row for this day, every one of
                    // them but the first is deleted.
                    if (packageHoursResumeDay.Count > 1)
                        foreach (var row in packageHoursResumeDay.Skip(1))
                            _logic.Database.DeleteHourPackageResumeDto(row.IdHoursPackageResume);

                    // With no row for the day, a fresh one flagged IsNew is used, and it is only
                    // inserted at the end if the computed value is nonzero. With one or more rows,
                    // the first is reused and updated in place.
                    var packageHourResume = packageHoursResumeDay.Count != 0 ? packageHoursResumeDay.FirstOrDefault() : new HourPackageResumeDto() { IsNew = true };

                    if (packageHourResume != null)
                    {
                        // A locked row is final. The method returns before any recalculation, any
                        // save, or the call to UpdateHoursPackageTable.
                        if (packageHourResume.Locked)
                            return true;

                        // tsEffective starts as the full effective work time and can grow further
                        // down when a justified absence's reason has AddToEffectiveHours set;
                        // tsExpected never changes. The two are compared for the shortfall
                        // discount, and tsEffective also decides whether the holiday fixed value
                        // applies.
                        var tsEffective = workResume.FullEfectiveWorkHoursTimeSpan;
                        var tsExpected = workResume.MinWorkHoursTimeSpan;

                        // When HolidayAsNormalDayIfEmployeeHasSchedule is on and the employee has
                        // a schedule, the day is never treated as a holiday; otherwise the work
                        // resume's IsHoliday flag decides.
                        var isHolidayToProcess = (_logic.Parameters.ParametersDto.HolidayAsNormalDayIfEmployeeHasSchedule && schedule.EmployeeHasSchedule) ? false :
                                                    workResume != null ? workResume.IsHoliday : VerifyHolidays(date, employee.IdEmployees.ToString());

                        // These limits may be configured as positive or negative minutes. The next
                        // two steps force them to zero or below so they can be compared directly
                        // with a negative valueToUpdate.
                        var hourPackageMaxDayMinutesNegative = employeeParameters.HourPackageMaxDayMinutesNegative;
                        var hourPackageMaxMonthMinutesNegative = employeeParameters.HourPackageMaxMonthMinutesNegative;

                        // Example: a daily negative limit stored as 120 becomes -120, while one
                        // stored as -120 is left as it is.
                        if (hourPackageMaxDayMinutesNegative > 0)
                            hourPackageMaxDayMinutesNegative *= -1;

                        if (hourPackageMaxMonthMinutesNegative > 0)
                            hourPackageMaxMonthMinutesNegative *= -1;

                        // A month-exempt or weekly schedule is not handled day by day here; the
                        // call is handed off and its result returned. A scheduled day of any other
                        // kind continues with the daily calculation below.
                        if (schedule.EmployeeHasSchedule)
                        {
                            if (schedule.MonthIsento)
                                return ResumePackageHoursMonth(employee, date, schedule, employeeParameters);
                            else if (schedule.WeekSchedule)
                                return ResumePackageHoursWeek(employee, date, schedule, employeeParameters);
                        }
                        else
                        {
                            // Without a schedule, a Saturday or Sunday takes its mode from the
                            // preceding Friday: Saturday minus one day and Sunday minus two days
                            // both land on Friday.
                            if (date.DayOfWeek == DayOfWeek.Saturday || date.DayOfWeek == DayOfWeek.Sunday)
                            {
                                var tempDate = date.DayOfWeek == DayOfWeek.Saturday ? date.AddDays(-1) : date.AddDays(-2);
                                // Only that Friday's schedule is fetched, from its midnight to its
                                // end of day. The weekend day's own schedule object is still the
                                // one passed to the delegated method.
                                var schedules = GetSchedulesDictionary(employee.IdEmployees, tempDate.Date, SharedUtils.GetEndDay(tempDate));

                                // If Friday has no entry, no schedule, or a schedule that is
                                // neither month-exempt nor weekly, the weekend day falls through
                                // to the ordinary daily calculation.
                                if (schedules.ContainsKey(tempDate.Date))
                                {
                                    if (schedules[tempDate.Date].EmployeeHasSchedule)
                                    {
                                        if (schedules[tempDate.Date].MonthIsento || schedules[tempDate.Date].WeekSchedule)
                                        {
                                            if (schedules[tempDate.Date].MonthIsento)
                                                return ResumePackageHoursMonth(employee, date, schedule, employeeParameters);
                                            else if (schedules[tempDate.Date].WeekSchedule)
                                                return ResumePackageHoursWeek(employee, date, schedule, employeeParameters);
                                        }
                                    }
                                }
                            }
                        }

                        // Every log line is prefixed with the client id when running in cloud
                        // mode, so entries from different clients can be told apart.
                        Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Calc package hours for employee: " + employee.Name + ", date: " + date.ToString("yyyy-MM-dd") + ", ID: " + employee.IdEmployees.ToString());

                        // valueToUpdate is the signed minute total for the day: a positive value
                        // adds to the package and a negative one takes from it. It stays 0 when
                        // the day is in neither of the day lists below.
                        var valueToUpdate = 0;
                        // The day code is what HourPackageDayToUse and the related day lists are
                        // matched against, and the holiday flag is passed in as well. Later checks
                        // treat the code "1" as Sunday and "7" as Saturday.
                        var dayOfWeek = SharedUtils.GetDayOhWeek(isHolidayToProcess, date);
                        // daysToUse allows credits on this day and negativeDaysToUse allows
                        // debits. The two are independent, so a day can be in one list, both, or
                        // neither.
                        var daysToUse = employeeParameters.HourPackageDayToUse.Contains(dayOfWeek);
                        var negativeDaysToUse = employeeParameters.HourPackageDayToUseNegative.Contains(dayOfWeek);

                        // When neither list applies, valueToUpdate stays 0. That still clears an
                        // existing row's total in the save step, and it keeps a new row from being
                        // inserted.
                        if (daysToUse || negativeDaysToUse)
                        {
                            var ts = workResume.ExtraHoursTimeSpan;
                            var tsNight = workResume.ExtraNightTimeSpan;

                            // With HourPackageNotCountNightWork, night extra time is taken out of
                            // the extra time. Example: 3h of extra with 1h of night leaves 2h; 1h
                            // of extra with 2h of night leaves zero.
                            if (employeeParameters.HourPackageNotCountNightWork)
                            {
                                if (tsNight >= ts) //Evita valores negativos, e assume que esta a fazer mais
                                    ts = TimeSpan.Zero;
                                else
                                    ts = ts.Subtract(tsNight);
                            }

                            // The credit part runs only when the day allows credits. The options
                            // below are tried in order, and only the first one that applies sets
                            // valueToUpdate.
                            if (daysToUse)
                            {
                                Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Employee work on this day. Total extra hours to process: " + ts.ToString("hh\\:mm\\:ss"));

                                // On a holiday with HourPackageFullDayHoliday, the whole effective
                                // work time is credited rather than just the extra time, and this
                                // happens even when there is no extra time.
                                if (employeeParameters.HourPackageFullDayHoliday && isHolidayToProcess)
                                {
                                    Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "It's holiday, and option hourPackageFullDayHoliday is active!");
                                    valueToUpdate = (int)workResume.FullEfectiveWorkHoursTimeSpan.TotalMinutes;
                                }
                                else
                                {
                                    //Somente vai contabilizar as horas extra, quando fizer horas extra
                                    if (ts.TotalMinutes > 0)
                                    {
                                        Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Employees made extra hours! Going to Package hours!");

                                        // The Sunday special values apply only when the day has
                                        // extra time. If HourPackageDifferentValueSunday is on but
                                        // none of full, half or fixed is set, the value stays 0.
                                        var isSunday = dayOfWeek.Equals("1");

                                        if (isSunday && _logic.Parameters.ParametersDto.HourPackageDifferentValueSunday)
                                        {
                                            Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Day of week sunday and have different value to Sunday!");

                                            if (_logic.Parameters.ParametersDto.HourPackageFullDaySunday)
                                            {
                                                Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Add full day of work!");
                                                // A full day credits the expected work time, no
                                                // matter how much extra time was actually worked.
                                                valueToUpdate = (int)workResume.MinWorkHoursTimeSpan.TotalMinutes;
                                            }
                                            else if (_logic.Parameters.ParametersDto.HourPackageHalfDaySunday)
                                            {
                                                Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Add half day of work!");
                                                // Integer division: 480 expected minutes give 240,
                                                // and 475 give 237.
                                                valueToUpdate = (int)workResume.MinWorkHoursTimeSpan.TotalMinutes / 2;
                                            }
                                            else if (_logic.Parameters.ParametersDto.HourPackageFixedValueSunday)
                                            {
                                                Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Add fixed value of work!");
                                                // The fixed Sunday amount comes from the global
                                                // parameters, not from the employee's parameters.
                                                valueToUpdate = _logic.Parameters.ParametersDto.HourPackageFixedValueSundayMinutes;
                                            }
                                        }
                                        else
                                        {
                                            //Foi realizado mais trabalho do que o necessário, calculo para favor
                                            var remainValue = (int)ts.TotalMinutes;
                                            Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Normal package hours, value to process: " + remainValue.ToString());

                                            // The split options below are exclusive and are
                                            // checked in this order: first minutes to extra hours,
                                            // first minutes to the package, a percentage, a
                                            // per-hour amount, the unrounded remainder, and
                                            // finally everything.
                                            if (employeeParameters.HourPackageFirstToExtraHours > 0)
                                            {
                                                // Example with the first 30 minutes going to extra
                                                // hours: 90 extra minutes leave 60 for the package,
                                                // and the work resume's extra time is rewritten to
                                                // exactly 30 minutes. With 20 extra minutes the
                                                // remainder is -10, so the package gets 0 and the
                                                // work resume is left untouched.
                                                remainValue -= employeeParameters.HourPackageFirstToExtraHours;
                                                Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "First " + employeeParameters.HourPackageFirstToExtraHours.ToString() + " minutes are for extra hours, remaining: " + remainValue.ToString());

                                                if (remainValue > 0)
                                                {
                                                    valueToUpdate = remainValue;

                                                    var tsExtraHours = TimeSpan.FromMinutes(employeeParameters.HourPackageFirstToExtraHours);

                                                    // Each branch that rewrites ExtraHoursTimeSpan also
                                                    // refreshes ExtraHoursToDisplay and saves the work
                                                    // resume straight away. The stored day summary
                                                    // therefore shows the split before the package row
                                                    // is written.
                                                    workResume.ExtraHoursTimeSpan = tsExtraHours;
                                                    workResume.ExtraHoursToDisplay = tsExtraHours.ToString("hh\\:mm");

                                                    _logic.Database.UpdateWorkResumeDto(workResume);
                                                }
                                                else
                                                {
                                                    Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Does not remaining any value to package hours!");
                                                    valueToUpdate = 0;
                                                }
                                            }
                                            else if (employeeParameters.HourPackageFirstToPackageHours > 0)
                                            {
                                                // Example with the first 30 minutes going to the
                                                // package: 90 extra minutes credit 30, and the work
                                                // resume keeps 60 minutes of extra time. With 20
                                                // extra minutes the remainder is -10, so all 20 go
                                                // to the package and the work resume's extra time is
                                                // set to zero.
                                                remainValue -= employeeParameters.HourPackageFirstToPackageHours;

                                                Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "First " + employeeParameters.HourPackageFirstToPackageHours.ToString() + " minutes are for package hours, remaining: " + remainValue.ToString());

                                                if (remainValue > 0)
                                                {
                                                    valueToUpdate = employeeParameters.HourPackageFirstToPackageHours;

                                                    var tsNewExtra = TimeSpan.FromMinutes(remainValue);

                                                    workResume.ExtraHoursTimeSpan = tsNewExtra;
                                                    workResume.ExtraHoursToDisplay = tsNewExtra.ToString("hh\\:mm");

                                                    _logic.Database.UpdateWorkResumeDto(workResume);
                                                }
                                                else
                                                {
                                                    valueToUpdate = remainValue + employeeParameters.HourPackageFirstToPackageHours;

                                                    Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Does not remaining any value to extra hours!");

                                                    workResume.ExtraHoursTimeSpan = TimeSpan.Zero;
                                                    workResume.ExtraHoursToDisplay = "00:00";

                                                    _logic.Database.UpdateWorkResumeDto(workResume);
                                                }
                                            }
                                            else if (employeeParameters.HoursPackagePercent > 0)
                                            {
                                                Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "First " + employeeParameters.HoursPackagePercent.ToString() + " percent are for package hours!");

                                                // The package share is truncated toward zero, and
                                                // the rest stays as extra hours. Example: 25 percent
                                                // of 90 minutes is 22.5, so 22 go to the package and
                                                // 68 remain as extra time.
                                                valueToUpdate = (int)((employeeParameters.HoursPackagePercent / 100d) * remainValue);
                                                remainValue -= valueToUpdate;

                                                Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Value of packageHours: " + employeeParameters.HoursPackagePercent.ToString() + ", value of extra hours: " + remainValue.ToString());

                                                var tsExtraHours = TimeSpan.FromMinutes(remainValue);

                                                workResume.ExtraHoursTimeSpan = tsExtraHours;
                                                workResume.ExtraHoursToDisplay = tsExtraHours.ToString("hh\\:mm");

                                                _logic.Database.UpdateWorkResumeDto(workResume);
                                            }
                                            else if (employeeParameters.HourPackageNumberOfMinutesToAccumulateForEachExtraHours > 0 &&
                                                    employeeParameters.HourPackageDaysToUseNumberOfMinutesToAccumulateForEachExtraHours.Contains(dayOfWeek))
                                            {
                                                Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Only count " + employeeParameters.HourPackageNumberOfMinutesToAccumulateForEachExtraHours.ToString() + " of each extra hours for package hours!");

                                                // ts.Hours is the whole-hour component of the extra
                                                // time, so leftover minutes earn nothing. Example:
                                                // with 10 minutes per hour, 2h45m of extra time
                                                // credits 20 minutes.
                                                valueToUpdate = employeeParameters.HourPackageNumberOfMinutesToAccumulateForEachExtraHours * ts.Hours;
                                            }
                                            else if (employeeParameters.HourPackageOnlyUnroundedTimeOfExtraHoursCounts)
                                            {
                                                Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Only remain unrounded extra hours counts for package hours!");

                                                // The unrounded remainder is found by placing the
                                                // extra time on a base date so its Minute and Second
                                                // can be adjusted, and then subtracting the rounded
                                                // time of day from the original extra time.
                                                var firstDate = SharedUtils.GetMinimunDate();

                                                var tsNew = firstDate.Add(ts);

                                                if (_logic.Parameters.ParametersDto.RoundExtraHours)
                                                {
                                                    // The loop truncates the minute value down to a
                                                    // multiple of the MinTimeForExtraHours block.
                                                    // Example with a 15-minute block: minuteRounds is 4,
                                                    // and for 1h37m index 2 matches because 37 lies
                                                    // strictly between 30 and 45, so the time becomes
                                                    // 1h30m with seconds cleared and 7 minutes are
                                                    // credited. A minute value already on a block
                                                    // boundary is not changed, and then its seconds are
                                                    // kept too.
                                                    int minueBlock = Convert.ToInt32(_logic.Parameters.ParametersDto.MinTimeForExtraHours);
                                                    var minuteRounds = 60 / minueBlock;

                                                    for (int index = 0; index < minuteRounds; index++)
                                                    {
                                                        if (index == 0)
                                                        {
                                                            if (tsNew.Minute > 0 && tsNew.Minute < minueBlock)
                                                            {
                                                                tsNew = tsNew.AddMinutes(-tsNew.Minute);
                                                                tsNew = tsNew.AddSeconds(-tsNew.Second);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            if (tsNew.Minute > (minueBlock * (index)) && tsNew.Minute < (minueBlock * (index + 1)))
                                                            {
                                                                var minutesRemaining = tsNew.Minute;
                                                                tsNew = tsNew.AddMinutes((minueBlock * (index)) - minutesRemaining);
                                                                tsNew = tsNew.AddSeconds(-tsNew.Second);
                                                            }
                                                        }
                                                    }
                                                }

                                                // With rounding off, tsNew keeps the full extra
                                                // time, so the remainder and the credit are both 0.
                                                // The clamp that follows keeps the credit from going
                                                // below 0.
                                                var tsRemainFromRoundAnTimeSpanEffective = ts.Subtract(tsNew.TimeOfDay);

                                                valueToUpdate = (int)tsRemainFromRoundAnTimeSpanEffective.TotalMinutes;

                                                if (valueToUpdate < 0)
                                                    valueToUpdate = 0;
                                            }
                                            else
                                            {
                                                Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "All value to package hours!");
                                                // With no split option set, all the extra time,
                                                // truncated to whole minutes, goes to the package.
                                                valueToUpdate = (int)ts.TotalMinutes;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Employee does not have extra hours on this day");
                                    }
                                }
                            }
                            else
                            {
                                Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Employee does not have option to add positive value on this day");
                            }

                            // The debit part charges absences and shortfalls to the package only
                            // on allowed debit days, and only when the employee has a schedule.
                            if (negativeDaysToUse)
                            {
                                Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Check absences");

                                if (schedule.EmployeeHasSchedule)
                                {
                                    // The available balance is computed once, before the loop,
                                    // from the month's rows and the monthly limits. Every absence
                                    // of the day is compared against this same figure, which is
                                    // not reduced as absences are charged.
                                    var totalHourPackageAvailable = GetTotalHourPackage(employee, packageHoursResumeList, employeeParameters.HourPackageMaxMonthMinutes,
                                                                        employeeParameters.HourPackageMaxMonthPass, employeeParameters.HourPackageMaxQuarterPass, hourPackageMaxMonthMinutesNegative);

                                    // handledOnAbsence records whether any fault, early exit or
                                    // late was charged to the package. If so, the later shortfall
                                    // check is skipped for the day.
                                    var handledOnAbsence = false;

                                    if (listAbsencesOfDay != null && listAbsencesOfDay.Count > 0)
                                    {
                                        foreach (var itemAbsencesOfDay in listAbsencesOfDay)
                                        {
                                            var useAbsence = false;
                                            // The absence length in whole minutes, with seconds
                                            // ignored. Example: 1h20m gives 80.
                                            var minutesAbsence = (itemAbsencesOfDay.Absence.Hours * 60) + itemAbsencesOfDay.Absence.Minutes;

                                            // Faults and early exits are charged only when
                                            // HourPackageUseAutomaticallyAbsences is set.
                                            if (itemAbsencesOfDay.Reason.IdReasons == Oids.idReasonsFault || itemAbsencesOfDay.Reason.IdReasons == Oids.idReasonsEarlyExit)
                                            {
                                                if (employeeParameters.HourPackageUseAutomaticallyAbsences)
                                                {
                                                    Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Discount hours for the absence");

                                                    var minutesExpected = workResume.MinWorkHoursTimeSpan;

                                                    // An absence at least as long as the expected work
                                                    // time counts as a full-day absence. It is charged
                                                    // only when
                                                    // HourPackagePermitDiscountFullDayOfAbsence is set,
                                                    // and the balance is not checked for it.
                                                    if ((int)minutesExpected.TotalMinutes <= minutesAbsence)
                                                    {
                                                        if (employeeParameters.HourPackagePermitDiscountFullDayOfAbsence)
                                                        {
                                                            useAbsence = true;
                                                            handledOnAbsence = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // A partial absence longer than the balance is
                                                        // charged only when negative balances are allowed.
                                                        // Otherwise the absence keeps its reason and nothing
                                                        // is deducted for it.
                                                        if (minutesAbsence > totalHourPackageAvailable)
                                                        {
                                                            Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Not enough package hours to discount! minutesAbsence: " + minutesAbsence.ToString() + ", totalHoursPackage: " + totalHourPackageAvailable.ToString());

                                                            if (employeeParameters.HoursPackageNegativeValues)
                                                            {
                                                                Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Is permited to have negative values, continue processing");

                                                                useAbsence = true;
                                                                handledOnAbsence = true;
                                                            }
                                                            else
                                                            {
                                                                Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Is not permited to have negative values, ignore justification");
                                                            }
                                                        }
                                                        else
                                                        {
                                                            useAbsence = true;
                                                            handledOnAbsence = true;

                                                            Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Employee has value to discount on absence");
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Not allow to automatic discount on absences");
                                                }
                                            }
                                            else if (itemAbsencesOfDay.Reason.IdReasons == Oids.idReasonsLate)
                                            {
                                                // Lates follow the same balance rule as partial
                                                // absences, but they have no full-day case.
                                                if (employeeParameters.HourPackageUseAutomaticallyDelays)
                                                {
                                                    if (minutesAbsence > totalHourPackageAvailable)
                                                    {
                                                        Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Not enough package hours to discount! minutesAbsence: " + minutesAbsence.ToString() + ", totalHoursPackage: " + totalHourPackageAvailable.ToString());

                                                        if (employeeParameters.HoursPackageNegativeValues)
                                                        {
                                                            Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Is permited to have negative values, continue processing");

                                                            useAbsence = true;
                                                            handledOnAbsence = true;
                                                        }
                                                        else
                                                        {
                                                            Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Is not permited to have negative values, ignore justification");
                                                        }
                                                    }
                                                    else
                                                    {
                                                        useAbsence = true;
                                                        handledOnAbsence = true;
                                                        Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Employee has value to discount on lates");
                                                    }
                                                }
                                                else
                                                {
                                                    Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Not allow to automatic discount on lates");
                                                }
                                            }
                                            else if (itemAbsencesOfDay.Reason.DiscountFromPackageHours == 1)
                                            {
                                                Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Employees have package hours absence that discount");

                                                valueToUpdate -= ((itemAbsencesOfDay.Absence.Hours * 60) + itemAbsencesOfDay.Absence.Minutes);

                                                // Adding the absence to tsEffective shrinks the
                                                // shortfall measured later against tsExpected.
                                                // Example: 8h expected, 6h effective and a 1h
                                                // justified absence counted as effective leave a 1h
                                                // shortfall.
                                                if (itemAbsencesOfDay.Reason.AddToEffectiveHours == 1)
                                                    tsEffective = tsEffective.Add(new TimeSpan(itemAbsencesOfDay.Absence.Hours, itemAbsencesOfDay.Absence.Minutes, 0));
                                            }
                                            else
                                            {
                                                Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Employees have justified absence that does not discount");

                                                if (itemAbsencesOfDay.Reason.AddToEffectiveHours == 1)
                                                    tsEffective = tsEffective.Add(new TimeSpan(itemAbsencesOfDay.Absence.Hours, itemAbsencesOfDay.Absence.Minutes, 0));
                                            }

                                            // A charged absence is relabelled with the
                                            // hours-balance reason and saved, and then its minutes
                                            // are subtracted. UpdateAbsencesInfo then receives the
                                            // work resume and the whole list, including the
                                            // relabelled entry.
                                            if (useAbsence)
                                            {
                                                itemAbsencesOfDay.Absence.Reason = Oids.idReasonsHoursBalance;
                                                _logic.Database.UpdateAbsenceDto(itemAbsencesOfDay.Absence);

                                                Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Discount hours : " + minutesAbsence.ToString());

                                                valueToUpdate -= ((itemAbsencesOfDay.Absence.Hours * 60) + itemAbsencesOfDay.Absence.Minutes);

                                                UpdateAbsencesInfo(workResume, date, listAbsencesOfDay);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Employees does not have absences");
                                    }

                                    // The shortfall check runs only when
                                    // HourPackagePermitDiscountEffectiveWorkLessThanExpectedWork
                                    // is set and no absence in the loop was charged.
                                    if (employeeParameters.HourPackagePermitDiscountEffectiveWorkLessThanExpectedWork && !handledOnAbsence)
                                    {
                                        Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Check if employee work less than expected");

                                        Log.Debug(string.Format("tsExpected: {0}, tsEffective: {1}", tsExpected.ToString("hh\\:mm"), tsEffective.ToString("hh\\:mm")));

                                        if (tsExpected > tsEffective)
                                        {
                                            Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Employee work less than expected, discount from package hours");

                                            var tsToPass = tsExpected - tsEffective;
                                            var processDiscount = true;

                                            // MaxAbsencesWorkDays acts as a tolerance in minutes.
                                            // A shortfall strictly below it is ignored; one equal
                                            // to or above it is deducted in full, not just the
                                            // part above the tolerance. Example with 10: a
                                            // 25-minute shortfall deducts 25, and an 8-minute one
                                            // deducts nothing.
                                            if (_logic.Parameters.ParametersDto.MaxAbsencesWorkDays > 0)
                                            {
                                                Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Employee has tolerance, check if greater");

                                                var tsTolerance = TimeSpan.FromMinutes(_logic.Parameters.ParametersDto.MaxAbsencesWorkDays);

                                                if (tsToPass < tsTolerance)
                                                {
                                                    processDiscount = false;
                                                    Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Tolerance is greater, do not discount");
                                                }
                                            }

                                            if (processDiscount)
                                            {
                                                Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Value to discount: " + ((int)tsToPass.TotalMinutes).ToString());
                                                valueToUpdate -= (int)tsToPass.TotalMinutes;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Employee does not have option to add negative value on this day");
                            }

                            // On a holiday with a fixed value, enough effective time raises the
                            // day's value to that fixed value, even from a negative figure, while
                            // a larger value is kept. Example: a fixed value of 240, a minimum of
                            // 120, 180 effective minutes and a value of 60 give 240.
                            if (isHolidayToProcess && employeeParameters.HourPackageHolidayFixedValue > 0)
                            {
                                if (tsEffective.TotalMinutes >= employeeParameters.HourPackageHolidayMinTimeToUseFixedValue &&
                                    valueToUpdate < employeeParameters.HourPackageHolidayFixedValue)
                                {
                                    valueToUpdate = employeeParameters.HourPackageHolidayFixedValue;
                                }
                            }

                            if (isHolidayToProcess)
                            {
                                // Holiday reason configurations add minutes on top of the value. A
                                // configuration keyed by Guid.Empty adds its minutes when the work
                                // resume is marked IsOnVacancies, and that can apply together with
                                // an absence match.
                                if (_logic.AuxiliarTables.HourPackageReasonConfigurations != null && _logic.AuxiliarTables.HourPackageReasonConfigurations.Count > 0)
                                {
                                    if (listAbsencesOfDay != null && listAbsencesOfDay.Count > 0)
                                    {
                                        foreach (var absence in listAbsencesOfDay)
                                        {
                                            // Matching is by reason id, and the loop stops at the
                                            // first match, so at most one absence's configured
                                            // minutes are added.
                                            var hourPackageReasonConf = _logic.AuxiliarTables.HourPackageReasonConfigurations.FirstOrDefault(x => x.IdReasons == absence.Reason.IdReasons);

                                            if (hourPackageReasonConf != null)
                                            {
                                                valueToUpdate += (hourPackageReasonConf.NumberMinutes);
                                                break;
                                            }
                                        }
                                    }

                                    var hourPackageReasonConfToNull = _logic.AuxiliarTables.HourPackageReasonConfigurations.FirstOrDefault(x => x.IdReasons == Guid.Empty);

                                    if (hourPackageReasonConfToNull != null && workResume.IsOnVacancies)
                                        valueToUpdate += (hourPackageReasonConfToNull.NumberMinutes);
                                }
                            }

                            //Calc percent
                            if (valueToUpdate > 0)
                            {
                                // Percentages scale only positive values; debits pass through
                                // unchanged. The holiday percentage takes precedence over the
                                // Sunday and Saturday ones, and those apply only when the day is
                                // also a credit day. Integer math truncates: 90 minutes at 150
                                // percent gives 135.
                                if (isHolidayToProcess && employeeParameters.HourPackageHolidayPercentage > 0)
                                {
                                    valueToUpdate = (valueToUpdate * employeeParameters.HourPackageHolidayPercentage) / 100;
                                }
                                else
                                {
                                    if (dayOfWeek == "1" && employeeParameters.HourPackageDayToUse.Contains(dayOfWeek) &&
                                        employeeParameters.HourPackageSundayPercentage > 0)
                                    {
                                        valueToUpdate = (valueToUpdate * employeeParameters.HourPackageSundayPercentage) / 100;
                                    }
                                    else if (dayOfWeek == "7" && employeeParameters.HourPackageDayToUse.Contains(dayOfWeek) &&
                                             employeeParameters.HourPackageSaturdayPercentage > 0)
                                    {
                                        valueToUpdate = (valueToUpdate * employeeParameters.HourPackageSaturdayPercentage) / 100;
                                    }
                                    else
                                    {
                                        // Otherwise the minutes are split into tiers: up to 60, 61
                                        // to 120, and above 120, each scaled by its own percentage
                                        // and then summed. Example with 150 minutes at 100, 150
                                        // and 200 percent: the part above 120 gives 30*200/100 =
                                        // 60, the second hour gives 60*150/100 = 90, and the first
                                        // hour gives 60, for a total of 210.
                                        if (employeeParameters.HourPackageFirstHourPercentage > 0 ||
                                            employeeParameters.HourPackageSecondHourPercentage > 0 ||
                                            employeeParameters.HourPackageThirdHourPercentage > 0)
                                        {
                                            // valueToUpdate is cut down tier by tier. When a
                                            // tier's percentage is 0, its minutes stay in
                                            // valueToUpdate and are scaled by the next lower tier.
                                            // With a first-hour percentage of 0, whatever is left
                                            // in the lowest tier contributes nothing.
                                            var valueBase = 0;
                                            var valueSecondHour = 0;
                                            var valueThirdHour = 0;

                                            //MAIOR QUE 2 HORAS
                                            if (valueToUpdate > 120 && employeeParameters.HourPackageThirdHourPercentage > 0)
                                            {
                                                valueThirdHour = valueToUpdate - 120;
                                                valueToUpdate = 120;
                                                valueThirdHour = (valueThirdHour * employeeParameters.HourPackageThirdHourPercentage) / 100;
                                            }

                                            //MAIOR QUE 1 HORAS
                                            if (valueToUpdate > 60 && employeeParameters.HourPackageSecondHourPercentage > 0)
                                            {
                                                valueSecondHour = valueToUpdate - 60;
                                                valueToUpdate = 60;
                                                valueSecondHour = (valueSecondHour * employeeParameters.HourPackageSecondHourPercentage) / 100;
                                            }

                                            if (valueToUpdate > 0 && employeeParameters.HourPackageFirstHourPercentage > 0)
                                            {
                                                valueBase = valueToUpdate;
                                                valueBase = (valueBase * employeeParameters.HourPackageFirstHourPercentage) / 100;
                                            }

                                            valueToUpdate = valueBase + valueSecondHour + valueThirdHour;
                                        }
                                    }
                                }
                            }

                            // The month total counts approved, employee-justified rows of the real
                            // package-hours type, using TotalManual for manual rows. It excludes
                            // the row stored at today's midnight, so recalculating a day does not
                            // count that day twice.
                            var monthValue = packageHoursResumeList.Where(x => x.Approved && x.IdTypeHourPackageReal == Oids.idTypeHoursPackageRealPackageHours &&
                                                                                       x.JustificationByEmployee && x.Date != date).Sum(x => (int)(x.Manual ? x.TotalManual : x.Total));

                            Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "value To Update before conditions: " + valueToUpdate.ToString());

                            // Debits are capped first by the daily negative limit and then by the
                            // monthly one. Example: a -200 day with a daily limit of -120 becomes
                            // -120; with -400 already in the month and a monthly limit of -480,
                            // -520 would pass the limit, so the day becomes Math.Min(-480 -
                            // (-400), 0) = -80. A month already past the limit gives 0.
                            if (valueToUpdate < 0)
                            {
                                Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Negative value, has to discount");

                                if (valueToUpdate < hourPackageMaxDayMinutesNegative && hourPackageMaxDayMinutesNegative < 0)
                                {
                                    Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Minutes to discount greater than the defined for the day!:   " + valueToUpdate.ToString() + "  <  " + hourPackageMaxDayMinutesNegative.ToString());
                                    valueToUpdate = hourPackageMaxDayMinutesNegative;
                                }

                                if (valueToUpdate + monthValue < hourPackageMaxMonthMinutesNegative && hourPackageMaxMonthMinutesNegative < 0)
                                {
                                    Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Minutes to discount greater than the defined to the max of the month, valueToUpdate: " + valueToUpdate.ToString() + " + monthValue: " + monthValue.ToString() + "  >  " + hourPackageMaxMonthMinutesNegative.ToString());
                                    valueToUpdate = Math.Min(hourPackageMaxMonthMinutesNegative - monthValue, 0);
                                }
                            }
                            else if (valueToUpdate >= employeeParameters.HourPackageMinDayMinutes)
                            {
                                //Round values
                                if (_logic.Parameters.ParametersDto.HourPackageRoundValues)
                                {
                                    // Rounding works on the remainder modulo the block. Example
                                    // with a 15-minute block and 67 minutes: the remainder is 7,
                                    // so lower gives 60 and higher gives 75; round-up compares 7
                                    // with 15/2 = 7 and also gives 75, while 66 would give 60.
                                    int minueBlock = _logic.Parameters.ParametersDto.HourPackageRoundValuesBlock;

                                    int remainingMinutes = valueToUpdate % minueBlock;

                                    if (_logic.Parameters.ParametersDto.HourPackageRoundLower)
                                    {
                                        valueToUpdate -= remainingMinutes;
                                    }
                                    else if (_logic.Parameters.ParametersDto.HourPackageRoundHigher)
                                    {
                                        if (remainingMinutes > 0)
                                            valueToUpdate += minueBlock - remainingMinutes;
                                    }
                                    else if (_logic.Parameters.ParametersDto.HourPackageRoundUp)
                                    {
                                        if (remainingMinutes >= minueBlock / 2)
                                            valueToUpdate += minueBlock - remainingMinutes;
                                        else
                                            valueToUpdate -= remainingMinutes;
                                    }
                                }

                                //Max values
                                if (valueToUpdate > employeeParameters.HourPackageMaxDayMinutes && employeeParameters.HourPackageMaxDayMinutes > 0)
                                {
                                    Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Minutes to add greater than the defined for the day!:   " + valueToUpdate.ToString() + "  >  " + employeeParameters.HourPackageMaxDayMinutes.ToString());
                                    valueToUpdate = employeeParameters.HourPackageMaxDayMinutes;
                                }

                                // Credits are capped by the daily maximum and then by the room
                                // left under the monthly maximum; a limit of 0 means no cap.
                                // Example: a monthly maximum of 1200 with 1100 already counted
                                // turns 180 into 100, and a month already over the limit gives 0.
                                if (valueToUpdate + monthValue > employeeParameters.HourPackageMaxMonthMinutes && employeeParameters.HourPackageMaxMonthMinutes > 0)
                                {
                                    Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Minutes to add greater than the defined to the max of the month, valueToUpdate: " + valueToUpdate.ToString() + " + monthValue: " + monthValue.ToString() + "  >  " + employeeParameters.HourPackageMaxMonthMinutes.ToString());
                                    valueToUpdate = Math.Max(employeeParameters.HourPackageMaxMonthMinutes - monthValue, 0);
                                }
                            }
                            else
                            {
                                // A positive value below HourPackageMinDayMinutes is dropped
                                // entirely, not carried over to another day.
                                valueToUpdate = 0;
                                Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "Not enough minutes to count to package hours!");
                            }

                            Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "value To Update after conditions: " + valueToUpdate.ToString());
                        }
                        else
                        {
                            Log.Debug((_logic.UseCloud ? _logic.ClientId + " " : "") + "This day is not day of package hours");
                        }

                        // A new row is inserted only for a nonzero value, filled with the
                        // employee, the day, the hour-package type, and approval and justification
                        // flags taken from the employee parameters. An existing row is written
                        // only when its total changed, including a change to 0, and only Total is
                        // updated, so its approval flags stay as they were.
                        if (packageHourResume.IsNew)
                        {
                            if (valueToUpdate != 0)
                            {
                                packageHourResume.IdEmployee = employee.IdEmployees;
                                packageHourResume.Total = valueToUpdate;
                                packageHourResume.Date = date;
                                packageHourResume.Day = date.Day;
                                packageHourResume.Month = date.Month;
                                packageHourResume.Year = date.Year;
                                packageHourResume.Approved = employeeParameters.HoursPackageAutomaticallyApproved;
                                packageHourResume.IdTypeHourPackageReal = Oids.idTypeHoursPackageRealPackageHours;
                                packageHourResume.JustificationByEmployee = !employeeParameters.HourPackageNeedEmployeeJustification;

                                _logic.Database.AddHourPackageResumeDto(packageHourResume);
                            }
                        }
                        else
                        {
                            if (packageHourResume.Total != valueToUpdate)
                            {
                                packageHourResume.Total = valueToUpdate;

                                _logic.Database.UpdateHourPackageResumeDto(packageHourResume);
                            }
                        }

                        // UpdateHoursPackageTable is called after every recalculation that reaches
                        // this point, whether or not a row was written.
                        UpdateHoursPackageTable(employee, date, employeeParameters);
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the calculation or in the store is logged and swallowed, and
                    // the method still returns true. Writes made before the failure, such as a
                    // rewritten work resume or deleted duplicate rows, remain in place.
                    Log.Error((_logic.UseCloud ? _logic.ClientId + " " : "") + "saveWorkResume: if (_logic.Parameters.ParametersDto.DefaultHourPackage)  ", ex);
                }
            }

            return true;
        }

        #endregion
    }
}
