using System;

namespace Lanlavik.PV.Common.Import
{
    /// <summary>An imported Supply label and the item it stands for (Guid.Empty: none chosen).</summary>
    public class SupplyRecognition : RecognitionBase
    {
        public Guid? BusinessId { get; set; }

        public int BotanicalSpeciesId { get; set; }

        public string Code { get; set; }

        /// <summary>The farm group whose supplies are searched first.</summary>
        public Guid FarmGroupId { get; set; }

        public string Name { get; set; }

        public int SupplyCategory { get; set; }

        /// <summary>The category as the wizard chooses it (derived from the supply kind; None: not chosen).</summary>
        public Lanlavik.PV.Common.Supply.SupplyCategories SupplyCategoryEnum { get; set; }

        /// <summary>The supply kind (null: not read).</summary>
        public int? SupplyKind { get; set; }

        public Guid? UnitId { get; set; }

        public int UnitKindId { get; set; }
    }
}
