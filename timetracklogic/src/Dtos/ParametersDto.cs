/*
 * Holds the global hour package settings handed to Core through Logic, including flags and block
 * sizes for Sunday values and rounding.
 */
namespace time.track.logic.Dtos
{
    public class ParametersDto
    {
        /// <summary>
        /// Program and the tests set only this flag, switching it on before resuming.
        /// </summary>
        public bool UseHourPackage { get; set; }

        public bool HolidayAsNormalDayIfEmployeeHasSchedule { get; set; }

        public bool HourPackageDifferentValueSunday { get; set; }

        public bool HourPackageFullDaySunday { get; set; }

        public bool HourPackageHalfDaySunday { get; set; }

        public bool HourPackageFixedValueSunday { get; set; }

        public int HourPackageFixedValueSundayMinutes { get; set; }

        public bool HourPackageRoundValues { get; set; }

        public int HourPackageRoundValuesBlock { get; set; }

        public bool HourPackageRoundLower { get; set; }

        public bool HourPackageRoundHigher { get; set; }

        public bool HourPackageRoundUp { get; set; }

        public bool RoundExtraHours { get; set; }

        public int MinTimeForExtraHours { get; set; }

        public int MaxAbsencesWorkDays { get; set; }
    }
}
