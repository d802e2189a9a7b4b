/*
 * Maps a reason id to the minutes that reason adds to the package.
 */
using System;

namespace time.track.logic.Dtos
{
    public class HourPackageReasonConfigurationDto
    {
        public Guid IdReasons { get; set; }

        public int NumberMinutes { get; set; }
    }
}
