/*
 * Holds the per-employee hour package settings passed to each Core call.
 */
namespace time.track.logic.Dtos
{
    public class EmployeeParametersDto
    {
        public bool HoursPackage { get; set; }

        /// <summary>
        /// Copied into the Approved flag of new period rows.
        /// </summary>
        public bool HoursPackageAutomaticallyApproved { get; set; }

        public bool HoursPackageNegativeValues { get; set; }

        public int HoursPackagePercent { get; set; }

        public string HourPackageDayToUse { get; set; }

        public string HourPackageDayToUseNegative { get; set; }

        public string HourPackageDaysToUseNumberOfMinutesToAccumulateForEachExtraHours { get; set; }

        public int HourPackageNumberOfMinutesToAccumulateForEachExtraHours { get; set; }

        public bool HourPackageNotCountNightWork { get; set; }

        public bool HourPackageFullDayHoliday { get; set; }

        public bool HourPackageOnlyUnroundedTimeOfExtraHoursCounts { get; set; }

        /// <summary>
        /// The minutes of a day's extra time that stay as extra hours before the rest goes to the
        /// package. With 60 of 150 extra minutes, 90 go to the package.
        /// </summary>
        public int HourPackageFirstToExtraHours { get; set; }

        public int HourPackageFirstToPackageHours { get; set; }

        public int HourPackageFirstHourPercentage { get; set; }

        public int HourPackageSecondHourPercentage { get; set; }

        public int HourPackageThirdHourPercentage { get; set; }

        public int HourPackageHolidayPercentage { get; set; }

        public int HourPackageSaturdayPercentage { get; set; }

        public int HourPackageSundayPercentage { get; set; }

        public int HourPackageHolidayFixedValue { get; set; }

        public int HourPackageHolidayMinTimeToUseFixedValue { get; set; }

        public int HourPackageMinDayMinutes { get; set; }

        public int HourPackageMaxDayMinutes { get; set; }

        public int HourPackageMaxDayMinutesNegative { get; set; }

        /// <summary>
        /// Zero means no cap on a month's positive sum.
        /// </summary>
        public int HourPackageMaxMonthMinutes { get; set; }

        /// <summary>
        /// May be set positive or negative: UpdateHoursPackageTable makes it negative, and zero
        /// means no cap.
        /// </summary>
        public int HourPackageMaxMonthMinutesNegative { get; set; }

        /// <summary>
        /// Cap on the total carried into each month; zero means none.
        /// </summary>
        public int HourPackageMaxMonthPass { get; set; }

        /// <summary>
        /// Cap on the total carried into a quarter's first month; zero means none.
        /// </summary>
        public int HourPackageMaxQuarterPass { get; set; }

        /// <summary>
        /// New period rows are marked justified only when this is false.
        /// </summary>
        public bool HourPackageNeedEmployeeJustification { get; set; }

        public bool HourPackageUseAutomaticallyAbsences { get; set; }

        public bool HourPackageUseAutomaticallyDelays { get; set; }

        public bool HourPackagePermitDiscountFullDayOfAbsence { get; set; }

        public bool HourPackagePermitDiscountEffectiveWorkLessThanExpectedWork { get; set; }
    }
}
