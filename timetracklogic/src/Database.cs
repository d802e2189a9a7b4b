/*
 * Queries and writes in-memory lists of rows by employee and date range, with both ends of a range
 * included. Reads return new lists holding the same row objects. So changing a returned row
 * changes the stored one even before any update call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using time.track.logic.Dtos;

namespace time.track.logic
{
    /// <summary>
    /// Keeps the rows in memory, in lists that the caller fills, in place of the program's
    /// database.
    /// </summary>
    public class Database
    {
        public List<HourPackageResumeDto> HourPackageResumes { get; set; } = new List<HourPackageResumeDto>();

        public List<WorkResumeDto> WorkResumes { get; set; } = new List<WorkResumeDto>();

        public List<AbsenceDto> Absences { get; set; } = new List<AbsenceDto>();

        public List<ScheduleDto> Schedules { get; set; } = new List<ScheduleDto>();

        public List<HolidayDto> Holidays { get; set; } = new List<HolidayDto>();

        public List<HoursPackageDto> HoursPackages { get; set; } = new List<HoursPackageDto>();

        public List<HourPackageResumeDto> GetHourPackageResumeListDto(List<Guid> idEmployees, DateTime startDate, DateTime endDate)
        {
            return HourPackageResumes.Where(x => idEmployees.Contains(x.IdEmployee) && startDate <= x.Date && x.Date <= endDate).ToList();
        }

        public List<WorkResumeDto> GetWorkResumeListDto(List<Guid> idEmployees, DateTime startDate, DateTime endDate)
        {
            return WorkResumes.Where(x => idEmployees.Contains(x.IdEmployee) && startDate <= x.Date && x.Date <= endDate).ToList();
        }

        public List<ScheduleDto> GetScheduleListDto(List<Guid> idEmployees, DateTime startDate, DateTime endDate)
        {
            return Schedules.Where(x => idEmployees.Contains(x.IdEmployee) && startDate <= x.Date && x.Date <= endDate).ToList();
        }

        public List<HolidayDto> GetHolidayListDto(DateTime startDate, DateTime endDate)
        {
            return Holidays.Where(x => startDate <= x.Date && x.Date <= endDate).ToList();
        }

        public void AddHourPackageResumeDto(HourPackageResumeDto hourPackageResume)
        {
            // Each added row gets a fresh id, replacing any id it had, and is marked as not new.
            hourPackageResume.IdHoursPackageResume = Guid.NewGuid();
            hourPackageResume.IsNew = false;
            HourPackageResumes.Add(hourPackageResume);
        }

        public void UpdateHourPackageResumeDto(HourPackageResumeDto hourPackageResume)
        {
            // Matches by id; a row with no match is not added.
            Replace(HourPackageResumes, HourPackageResumes.FindIndex(x => x.IdHoursPackageResume == hourPackageResume.IdHoursPackageResume), hourPackageResume);
        }

        public void UpdateWorkResumeDto(WorkResumeDto workResume)
        {
            Replace(WorkResumes, WorkResumes.FindIndex(x => x.IdWorkResume == workResume.IdWorkResume), workResume);
        }

        public void UpdateAbsenceDto(AbsenceDto absence)
        {
            Replace(Absences, Absences.FindIndex(x => x.IdAbsence == absence.IdAbsence), absence);
        }

        public void DeleteHourPackageResumeDto(Guid idHoursPackageResume)
        {
            // Removes every row with this id.
            HourPackageResumes.RemoveAll(x => x.IdHoursPackageResume == idHoursPackageResume);
        }

        public void UpdateHoursPackageDto(HoursPackageDto hoursPackage)
        {
            // Removing first keeps at most one balance row per employee, which callers reading it
            // with Single rely on.
            HoursPackages.RemoveAll(x => x.IdEmployee == hoursPackage.IdEmployee);
            HoursPackages.Add(hoursPackage);
        }

        private static void Replace<T>(List<T> rows, int index, T row)
        {
            // When FindIndex finds nothing it returns -1, and the list is left unchanged.
            if (index >= 0)
                rows[index] = row;
        }
    }
}
