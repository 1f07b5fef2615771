using System;

namespace Lanlavik.PV.Common.Fertilizing.AverageLivestock
{
    /// <summary>
    /// One fertilizer (effluent) an average livestock produces, with its share of the outputs in percent.
    /// </summary>
    public class AverageLivestockFertilizer
    {
        public AverageLivestockFertilizer()
        {
        }

        public AverageLivestockFertilizer(Guid averageLivestockId, Guid fertilizerId, OutputsKind outputsKind, decimal distribution, short isLocked, superTimeStamp timeStamp, decimal n, decimal p, decimal k)
        {
            AverageLivestockId = averageLivestockId;
            FertilizerId = fertilizerId;
            OutputsKind = outputsKind;
            Distribution = distribution;
            IsLocked = isLocked;
            TimeStamp = timeStamp;
            N = n;
            P = p;
            K = k;
        }

        public Guid AverageLivestockId { get; set; }

        public Guid FertilizerId { get; set; }

        public Guid? FarmGroupId { get; set; }

        public OutputsKind OutputsKind { get; set; }

        /// <summary>Share of the livestock's outputs going to this fertilizer, in percent.</summary>
        public decimal Distribution { get; set; }

        public short IsLocked { get; set; }

        public superTimeStamp TimeStamp { get; set; }

        public decimal N { get; set; }

        public decimal P { get; set; }

        public decimal K { get; set; }
    }
}
