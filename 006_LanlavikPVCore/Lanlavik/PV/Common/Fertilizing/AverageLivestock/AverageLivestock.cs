using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Fertilizing.AverageLivestock
{
    /// <summary>
    /// Average livestock of a farm for a harvest year: head count of an animal category, its daily
    /// presence times (hours on a 0-12 half-day scale), its N/P/K outputs and feeding, the fertilizers
    /// its outputs go to and its presence on the meadow fortnight by fortnight.
    /// </summary>
    public class AverageLivestock
    {
        public AverageLivestock()
        {
        }

        public AverageLivestock(
            Guid id, Guid farmId, Guid harvestYearId, Guid animalCategoryId,
            decimal quantity, decimal meadowPresence, decimal attendanceTime, decimal courseTime,
            decimal? nManageable, bool freeStall, decimal n, decimal p, int averageDailyGain, int milkProduction,
            decimal k, decimal? totalConcentrate, decimal grassConsumption, int liveWeight,
            decimal potatoOrBeetFodder, decimal customFodderConsumption, superTimeStamp timeStamp,
            AverageLivestockFertilizerCollection averageLivestockFertilizers,
            decimal? absentUGB, decimal? absentDay, decimal? courseTimeNumber, decimal? courseTimeDay,
            decimal? meadowPresenceNumber, decimal? meadowPresenceDay, decimal? meadowPresenceHour)
        {
            Id = id;
            FarmId = farmId;
            HarvestYearId = harvestYearId;
            AnimalCategoryId = animalCategoryId;
            Quantity = quantity;
            MeadowPresence = meadowPresence;
            AttendanceTime = attendanceTime;
            CourseTime = courseTime;
            NManageable = nManageable;
            FreeStall = freeStall ? (short)1 : (short)0;
            N = n;
            P = p;
            AverageDailyGain = averageDailyGain;
            MilkProduction = milkProduction;
            K = k;
            TotalConcentrate = totalConcentrate;
            GrassConsumption = grassConsumption;
            LiveWeight = liveWeight;
            PotatoOrBeetFodder = (short)potatoOrBeetFodder;
            CustomFodderConsumption = customFodderConsumption;
            TimeStamp = timeStamp;
            AverageLivestockFertilizers = averageLivestockFertilizers ?? new AverageLivestockFertilizerCollection();
            AbsentUGB = absentUGB;
            AbsentDay = absentDay;
            CourseTimeNumber = courseTimeNumber;
            CourseTimeDay = courseTimeDay;
            MeadowPresenceNumber = meadowPresenceNumber;
            MeadowPresenceDay = meadowPresenceDay;
            MeadowPresenceHour = meadowPresenceHour;
        }

        public Guid Id { get; set; }

        public Guid FarmId { get; set; }

        public Guid HarvestYearId { get; set; }

        public Guid AnimalCategoryId { get; set; }

        /// <summary>Head count.</summary>
        public decimal Quantity { get; set; }

        /// <summary>Hours of the day on the meadow.</summary>
        public decimal MeadowPresence { get; set; }

        /// <summary>Hours of the day the livestock is attended.</summary>
        public decimal AttendanceTime { get; set; }

        /// <summary>Hours of the day in the building.</summary>
        public decimal BuildingPresence { get; set; }

        /// <summary>Hours of the day on courses.</summary>
        public decimal CourseTime { get; set; }

        public decimal? NManageable { get; set; }

        public short IsNManageableUsed { get; set; }

        public short IsLocked { get; set; }

        public short FreeStall { get; set; }

        public decimal N { get; set; }

        public decimal? P { get; set; }

        public decimal? K { get; set; }

        public int? MilkProduction { get; set; }

        public int? AverageDailyGain { get; set; }

        public int? LiveWeight { get; set; }

        public decimal? TotalConcentrate { get; set; }

        public decimal? GrassConsumption { get; set; }

        public short PotatoOrBeetFodder { get; set; }

        public decimal? CustomFodderConsumption { get; set; }

        public superTimeStamp TimeStamp { get; set; }

        public AverageLivestockFertilizerCollection AverageLivestockFertilizers { get; set; } = new AverageLivestockFertilizerCollection();

        /// <summary>The 24 fortnights of presence on the meadow.</summary>
        public List<FortnightMeadowPresence> FortnightMeadowPresences { get; set; } = new List<FortnightMeadowPresence>();

        /// <summary>Head count absent from the farm, and for how many days.</summary>
        public decimal? AbsentUGB { get; set; }

        public decimal? AbsentDay { get; set; }

        public decimal? CourseTimeNumber { get; set; }

        public decimal? CourseTimeDay { get; set; }

        public decimal? MeadowPresenceNumber { get; set; }

        public decimal? MeadowPresenceDay { get; set; }

        public decimal? MeadowPresenceHour { get; set; }

        public decimal? SummeringNumber { get; set; }

        public decimal? SummeringDays { get; set; }

        /// <summary>Concentrate eaten during the summering.</summary>
        public decimal? SummeringConcentrate { get; set; }

        public FertilizerProductionKind FertilizerProduction { get; set; }
    }
}
