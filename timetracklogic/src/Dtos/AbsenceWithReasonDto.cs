/*
 * Pairs an absence with its reason; UpdateAbsencesInfo reads the reason id from Absence, not from
 * Reason.
 */
namespace time.track.logic.Dtos
{
    public class AbsenceWithReasonDto
    {
        public AbsenceDto Absence { get; set; }

        public ReasonDto Reason { get; set; }
    }
}
