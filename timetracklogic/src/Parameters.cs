/*
 * Wraps one ParametersDto in a settable property that stays null until assigned.
 */
using time.track.logic.Dtos;

namespace time.track.logic
{
    public class Parameters
    {
        public ParametersDto ParametersDto { get; set; }
    }
}
