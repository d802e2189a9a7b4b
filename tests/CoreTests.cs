/*
 * Checks Core's hour package results through the in-memory Database. Each test seeds work resumes
 * and day rows with AddWorkResume and AddRow, and calls Core.ResumePackageHours through Resume. It
 * then reads back the stored day row with StoredTotal and the balance with Balance. xUnit creates
 * the fixture anew for each test, so parameters and reason configurations changed in one test do
 * not leak into another. The tests cover daily, week and month rows, late minutes drawn from the
 * balance, reason minutes on holidays, day percentages, locked rows, and the monthly and
 * carry-over caps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataLayer;
using time.track.logic.Dtos;
using Xunit;
using static time.track.utils.Shared;

namespace time.track.logic.tests
{
    public class CoreTests
    {
        /// <summary>
        /// The weekday resumed in most tests.
        /// </summary>
        private static readonly DateTime Tuesday = new DateTime(2026, 3, 3);

        private readonly Database _database = new Database();
        /// <summary>
        /// The constructor hands this list to the auxiliar tables by reference, so a test can add
        /// configurations afterwards and Core still sees them.
        /// </summary>
        private readonly List<HourPackageReasonConfigurationDto> _reasonConfigurations = new List<HourPackageReasonConfigurationDto>();
        private readonly EmployeeDto _employee = new EmployeeDto() { IdEmployees = Guid.NewGuid(), Name = "Ana" };
        /// <summary>
        /// Several tests change these before calling Resume. The defaults have automatic approval
        /// on and no caps, so rows count in the balance at face value.
        /// </summary>
        private readonly EmployeeParametersDto _employeeParameters = new EmployeeParametersDto()
        {
            HoursPackage = true,
            HoursPackageAutomaticallyApproved = true,
            HourPackageDayToUse = "23456",
            HourPackageDayToUseNegative = "23456",
            HourPackageDaysToUseNumberOfMinutesToAccumulateForEachExtraHours = ""
        };
        private readonly Core _core;

        public CoreTests()
        {
            _core = new Core(new Logic()
            {
                Parameters = new Parameters() { ParametersDto = new ParametersDto() { UseHourPackage = true } },
                Database = _database,
                AuxiliarTables = new AllAuxTables(null, null, null) { HourPackageReasonConfigurations = _reasonConfigurations }
            });
        }

        /// <summary>
        /// Single fails the test unless exactly one balance row exists for the employee.
        /// </summary>
        private int Balance
        {
            get { return _database.HoursPackages.Single(x => x.IdEmployee == _employee.IdEmployees).Total; }
        }

        [Fact]
        public void DailyExtraHoursAreStoredAsTheDayRowAndAddedToTheBalance()
        {
            // Seeds 30 minutes on an earlier day, so the balance after resuming is that plus the
            // day: 30 + 90 = 120.
            AddRow(new DateTime(2026, 3, 2), 30);
            var workResume = AddWorkResume(Tuesday, 570, 480, 90);

            Resume(Tuesday, workResume);

            Assert.Equal(90, StoredTotal(Tuesday));
            Assert.Equal(120, Balance);

            // Resuming again with fewer extra minutes must overwrite the day's row rather than add
            // a second one: the row becomes 60 and the balance 30 + 60 = 90.
            workResume.ExtraHoursTimeSpan = TimeSpan.FromMinutes(60);
            Resume(Tuesday, workResume);

            Assert.Equal(60, StoredTotal(Tuesday));
            Assert.Equal(90, Balance);

            // Adds a duplicate row on the same day. StoredTotal's Single then requires the resume
            // to leave just one row for the day, still 60, with the balance unchanged.
            AddRow(Tuesday, 10);
            Resume(Tuesday, workResume);

            Assert.Equal(60, StoredTotal(Tuesday));
            Assert.Equal(90, Balance);
        }

        [Theory]
        [InlineData(10, true)]
        [InlineData(7, false)]
        public void MonthScheduleStoresTheMonthEffectiveLessExpectedOnItsFirstDay(int day, bool employeeHasSchedule)
        {
            // This stored schedule is the only month schedule in the second case, where the passed
            // schedule has none, and both cases expect the same month row.
            _database.Schedules.Add(new ScheduleDto() { IdEmployee = _employee.IdEmployees, Date = new DateTime(2026, 3, 6), EmployeeHasSchedule = true, MonthIsento = true });
            // Only days inside the month count: +60 and -30 give 30, and the next month's first
            // day with +120 is left out.
            var workResume = AddWorkResume(new DateTime(2026, 3, 2), 540, 480);
            AddWorkResume(new DateTime(2026, 3, 31), 450, 480);
            AddWorkResume(new DateTime(2026, 4, 1), 600, 480);

            Resume(new DateTime(2026, 3, day), workResume, new ScheduleDto() { EmployeeHasSchedule = employeeHasSchedule, MonthIsento = employeeHasSchedule });

            Assert.Equal(30, StoredTotal(new DateTime(2026, 3, 1)));
            Assert.Equal(30, Balance);
        }

        [Fact]
        public void WeekScheduleStoresTheWeekFromSundayToSaturdayOnItsSunday()
        {
            // The days on either side of the week fall outside it. Inside it the Sunday gives 120
            // and the Saturday 500 - 480 = 20, so the week's row on its Sunday holds 140.
            AddWorkResume(new DateTime(2026, 3, 7), 600, 0);
            var workResume = AddWorkResume(new DateTime(2026, 3, 8), 120, 0);
            AddWorkResume(new DateTime(2026, 3, 14), 500, 480);
            AddWorkResume(new DateTime(2026, 3, 15), 600, 0);

            // Resumed on a Wednesday, three days after the week's Sunday.
            Resume(new DateTime(2026, 3, 11), workResume, new ScheduleDto() { EmployeeHasSchedule = true, WeekSchedule = true });

            Assert.Equal(140, StoredTotal(new DateTime(2026, 3, 8)));
            Assert.Equal(140, Balance);
        }

        [Theory]
        [InlineData(60, false, true)]
        [InlineData(30, false, false)]
        [InlineData(30, true, true)]
        public void LateDrawsOnTheBalanceOnlyWhenItIsEnoughOrNegativeValuesArePermitted(int balanceBefore, bool negativeValues, bool drawn)
        {
            // With 60 in the balance the 45 late minutes are drawn, leaving 15. With 30 they are
            // drawn only when negative values are allowed, leaving -15; otherwise the balance
            // stays 30.
            _employeeParameters.HourPackageUseAutomaticallyDelays = true;
            _employeeParameters.HoursPackageNegativeValues = negativeValues;
            AddRow(new DateTime(2026, 2, 10), balanceBefore);
            var late = new AbsenceDto() { IdAbsence = Guid.NewGuid(), Minutes = 45, Reason = Oids.idReasonsLate };
            _database.Absences.Add(late);
            var workResume = AddWorkResume(Tuesday, 435, 480);
            workResume.AbsencesTimeSpan = TimeSpan.FromMinutes(45);

            Resume(Tuesday, workResume, absences: new List<AbsenceWithReasonDto>() { new AbsenceWithReasonDto() { Absence = late, Reason = new ReasonDto() { IdReasons = Oids.idReasonsLate } } });

            // A drawn late has its reason switched to the hours balance, so UpdateAbsencesInfo no
            // longer counts it and the work resume's absence time drops to zero.
            Assert.Equal(drawn ? Oids.idReasonsHoursBalance : Oids.idReasonsLate, late.Reason);
            Assert.Equal(drawn ? TimeSpan.Zero : TimeSpan.FromMinutes(45), workResume.AbsencesTimeSpan);
            Assert.Equal(drawn ? balanceBefore - 45 : balanceBefore, Balance);
        }

        [Fact]
        public void ReasonConfigurationOfTheAuxiliarTablesAddsItsMinutesOnAHoliday()
        {
            var idReason = Guid.NewGuid();
            // The configuration gives 45 minutes to this reason. With no work on the holiday,
            // those minutes are the whole day row.
            _reasonConfigurations.Add(new HourPackageReasonConfigurationDto() { IdReasons = idReason, NumberMinutes = 45 });
            _employeeParameters.HourPackageDayToUse = "8";
            var workResume = AddWorkResume(Tuesday, 0, 0);
            workResume.IsHoliday = true;
            var absence = new AbsenceWithReasonDto() { Absence = new AbsenceDto() { Reason = idReason }, Reason = new ReasonDto() { IdReasons = idReason } };

            Resume(Tuesday, workResume, absences: new List<AbsenceWithReasonDto>() { absence });

            Assert.Equal(45, StoredTotal(Tuesday));
        }

        [Fact]
        public void FirstMinutesToExtraHoursSendOnlyTheRestToTheBankAndRewriteTheExtraHours()
        {
            // Of 150 extra minutes, the first 60 stay as extra hours and only 150 - 60 = 90 go to
            // the day row. The work resume's extra time is rewritten to 60 minutes and its display
            // text to match.
            _employeeParameters.HourPackageFirstToExtraHours = 60;

            Resume(Tuesday, AddWorkResume(Tuesday, 630, 480, 150));

            Assert.Equal(90, StoredTotal(Tuesday));
            Assert.Equal(TimeSpan.FromMinutes(60), _database.WorkResumes.Single().ExtraHoursTimeSpan);
            Assert.Equal("01:00", _database.WorkResumes.Single().ExtraHoursToDisplay);
        }

        [Theory]
        [InlineData(3, true, 180)]
        [InlineData(7, false, 135)]
        public void DayCodeSelectsTheBankDayAndItsPercentage(int day, bool isHoliday, int expected)
        {
            // The day code is set to match each case. 90 extra minutes at 200 percent on the
            // holiday give 180, and at 150 percent on the Saturday give 135.
            _employeeParameters.HourPackageDayToUse = isHoliday ? "8" : "7";
            _employeeParameters.HourPackageHolidayPercentage = 200;
            _employeeParameters.HourPackageSaturdayPercentage = 150;
            _database.Schedules.Add(new ScheduleDto() { IdEmployee = _employee.IdEmployees, Date = new DateTime(2026, 3, 6), EmployeeHasSchedule = true });
            var date = new DateTime(2026, 3, day);
            var workResume = AddWorkResume(date, 90, 0, 90);
            workResume.IsHoliday = isHoliday;

            Resume(date, workResume, new ScheduleDto());

            Assert.Equal(expected, StoredTotal(date));
        }

        [Theory]
        [InlineData(3, false)]
        [InlineData(1, true)]
        public void LockedRowIsLeftAlone(int rowDay, bool monthSchedule)
        {
            // The locked row is either the resumed day itself or, for the month schedule, the
            // month's first day where the month row would go. Either way its 10 minutes must
            // survive.
            var locked = AddRow(new DateTime(2026, 3, rowDay), 10);
            locked.Locked = true;

            Resume(Tuesday, AddWorkResume(Tuesday, 570, 480, 90), new ScheduleDto() { EmployeeHasSchedule = true, MonthIsento = monthSchedule });

            Assert.Equal(10, StoredTotal(locked.Date));
        }

        [Theory]
        [InlineData(0, 600, 0, 0, 700, -600)]
        [InlineData(0, 600, -700, 450, 480, 0)]
        [InlineData(660, 0, 700, 570, 480, 0)]
        public void MonthlyCapsLimitTheDayToWhatTheOtherDaysLeaveWithoutTurningItsSign(int maxMonthMinutes, int maxMonthMinutesNegative, int otherDays, int effectiveMinutes, int expectedMinutes, int expected)
        {
            // Each case caps the day so the month stays within its limit. With no other days, -700
            // becomes -600. With other days already at -700, past the -600 limit, the day's -30
            // becomes 0 rather than turning positive. With 700 already above the 660 cap, the
            // day's +90 becomes 0.
            _employeeParameters.HourPackageMaxMonthMinutes = maxMonthMinutes;
            _employeeParameters.HourPackageMaxMonthMinutesNegative = maxMonthMinutesNegative;
            _employeeParameters.HourPackagePermitDiscountEffectiveWorkLessThanExpectedWork = true;
            AddRow(new DateTime(2026, 3, 2), otherDays);

            Resume(Tuesday, AddWorkResume(Tuesday, effectiveMinutes, expectedMinutes, Math.Max(effectiveMinutes - expectedMinutes, 0)));

            // Summing rather than using Single lets a missing row and a zero row both pass as 0.
            Assert.Equal(expected, _database.HourPackageResumes.Where(x => x.Date == Tuesday).Sum(x => x.Total));
        }

        [Theory]
        [InlineData(250, 0, 0, 3, 380)]
        [InlineData(0, 200, 0, 3, 230)]
        [InlineData(0, 0, 150, 4, 180)]
        public void BalanceCapsEachMonthAndCutsWhatIsCarriedIntoTheNext(int maxMonthMinutes, int maxMonthPass, int maxQuarterPass, int month, int expected)
        {
            _employeeParameters.HourPackageMaxMonthMinutes = maxMonthMinutes;
            _employeeParameters.HourPackageMaxMonthPass = maxMonthPass;
            _employeeParameters.HourPackageMaxQuarterPass = maxQuarterPass;
            // The balance walks the months in order. First a month of 300, then a month whose
            // manual row counts its TotalManual of 100 while the unapproved row counts nothing,
            // then the resumed day's 30.
            AddRow(new DateTime(2026, 1, 5), 300);
            var manual = AddRow(new DateTime(2026, 2, 5), 999);
            manual.Manual = true;
            manual.TotalManual = 100;
            AddRow(new DateTime(2026, 2, 6), 500).Approved = false;
            var date = new DateTime(2026, month, 10);

            // With a 250 month cap: 250 + 100 + 30 = 380. With a 200 carry-over cap: 300 is cut to
            // 200, plus 100 gives 300, cut to 200, plus 30 gives 230. With a 150 quarter cap and
            // the day in a quarter's first month: 300 + 100 = 400 is cut to 150 there, plus 30
            // gives 180.
            Resume(date, AddWorkResume(date, 510, 480, 30));

            Assert.Equal(expected, Balance);
        }

        /// <summary>
        /// Adds a work resume for the fixture's employee with no absences and no holiday. Extra
        /// minutes are taken as given, not derived from the other two values.
        /// </summary>
        private WorkResumeDto AddWorkResume(DateTime date, int effectiveMinutes, int expectedMinutes, int extraMinutes = 0)
        {
            var workResume = new WorkResumeDto()
            {
                IdWorkResume = Guid.NewGuid(),
                IdEmployee = _employee.IdEmployees,
                Date = date,
                FullEfectiveWorkHoursTimeSpan = TimeSpan.FromMinutes(effectiveMinutes),
                MinWorkHoursTimeSpan = TimeSpan.FromMinutes(expectedMinutes),
                ExtraHoursTimeSpan = TimeSpan.FromMinutes(extraMinutes)
            };
            _database.WorkResumes.Add(workResume);

            return workResume;
        }

        /// <summary>
        /// Rows are approved, justified by the employee and of the package hours type, which are
        /// exactly the rows GetTotalHourPackage counts.
        /// </summary>
        private HourPackageResumeDto AddRow(DateTime date, int total)
        {
            var row = new HourPackageResumeDto()
            {
                IdEmployee = _employee.IdEmployees,
                Date = date,
                Total = total,
                Approved = true,
                JustificationByEmployee = true,
                IdTypeHourPackageReal = Oids.idTypeHoursPackageRealPackageHours
            };
            _database.AddHourPackageResumeDto(row);

            return row;
        }

        /// <summary>
        /// With no schedule given, the day is resumed with a plain daily schedule; absences may
        /// stay null.
        /// </summary>
        private void Resume(DateTime date, WorkResumeDto workResume, ScheduleDto schedule = null, List<AbsenceWithReasonDto> absences = null)
        {
            _core.ResumePackageHours(date, _employee, schedule ?? new ScheduleDto() { EmployeeHasSchedule = true }, workResume, _employeeParameters, absences);
        }

        /// <summary>
        /// Single fails unless exactly one stored row, of any employee, has this exact date and
        /// time.
        /// </summary>
        private decimal StoredTotal(DateTime date)
        {
            return _database.HourPackageResumes.Single(x => x.Date == date).Total;
        }
    }
}
