/*
 * Holds a reason's id and two whole-number settings.
 */
using System;

namespace time.track.logic.Dtos
{
    public class ReasonDto
    {
        public Guid IdReasons { get; set; }

        public int DiscountFromPackageHours { get; set; }

        public int AddToEffectiveHours { get; set; }
    }
}
