using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported Seed label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class SeedRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public int BotanicalSpeciesId { get; set; }

        public Guid FarmGroupId { get; set; }

        public Guid Id { get; set; }

        public string Name { get; set; }

        public int OriginSeedId { get; set; }

        public Guid? UnitId { get; set; }

        public int UnitKindId { get; set; }

        public Guid? VarietyId { get; set; }
    }
}
