using System;

namespace Lanlavik.PV.Common.Fertilizing.AverageLivestock
{
    /// <summary>
    /// Presence of a livestock on the meadow during one fortnight of the year (order 1 to 24):
    /// hours a day on the meadow and course time. No daily duration means the fortnight is unused;
    /// off the farm a fortnight has no durations (the screen clears both when the livestock leaves).
    /// </summary>
    public class FortnightMeadowPresence
    {
        public FortnightMeadowPresence()
        {
        }

        public FortnightMeadowPresence(Guid averageLivestockId, short fortnightOrder, bool isPresentOnFarm, decimal? dailyDurationMeadowPresence, decimal? courseTime, superTimeStamp timeStamp)
        {
            AverageLivestockId = averageLivestockId;
            FortnightOrder = fortnightOrder;
            IsPresentOnFarm = isPresentOnFarm;
            DailyDurationMeadowPresence = isPresentOnFarm ? dailyDurationMeadowPresence : null;
            CourseTime = isPresentOnFarm ? courseTime : null;
            TimeStamp = timeStamp;
        }

        public Guid AverageLivestockId { get; set; }

        /// <summary>Fortnight of the year, 1 to 24.</summary>
        public short FortnightOrder { get; set; }

        public bool IsPresentOnFarm { get; set; }

        /// <summary>Hours a day on the meadow (0 to 24); null for an unused fortnight.</summary>
        public decimal? DailyDurationMeadowPresence { get; set; }

        /// <summary>Hours a day on courses.</summary>
        public decimal? CourseTime { get; set; }

        public superTimeStamp TimeStamp { get; set; }
    }
}
