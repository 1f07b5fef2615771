using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Action;

namespace Lanlavik.PV.Common.Supply
{
    /// <summary>Filter of the supplies a lookup list offers: categories and kinds, farm groups and farms, the action they are chosen for.</summary>
    public class LookupSupplyFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase
    {
        public LoadingLevel LoadingLevel { get; set; }

        public DataKinds DataKinds { get; set; }

        public SupplyCategories SupplyCategories { get; set; }

        /// <summary>Categories shown in the list (they may differ from those loaded).</summary>
        public SupplyCategories SupplyCategoriesToDisplay { get; set; }

        /// <summary>Ids of the supply kinds asked for; null for all.</summary>
        public SupplyKinds SupplyKinds { get; set; }

        /// <summary>Supply kinds for which only the seed treatments are shown.</summary>
        public SupplyKinds SupplyKindsWithDisplayOnlySeedTreatment { get; set; }

        public HashSet<Guid> IdsToLoad { get; set; }

        public List<Guid> SelectedKeys { get; set; }

        public Guid? FarmGroupId { get; set; }

        public List<Guid> FarmGroupIds { get; set; }

        public List<Guid> FarmIds { get; set; }

        public Guid CurrentHarvestYearId { get; set; }

        public List<Guid> CropHarvestIds { get; set; }

        public List<int> BotanicalSpeciesIds { get; set; }

        /// <summary>Only the supplies used in an action.</summary>
        public bool UsedActionOnly { get; set; }

        public bool DisplayUsedSupplies { get; set; }

        /// <summary>The used supplies come first.</summary>
        public bool IsUsedSorted { get; set; }

        public bool DisplayUnapprovedPhytos { get; set; }

        public bool IsStockDisplayed { get; set; }

        public DateTime? ActionDate { get; set; }

        public ActionStatuses ActionStatus { get; set; }

        public string FilterValue { get; set; }

        public int? UnitKindId { get; set; }

        /// <summary>Id of the last entity of the previous block; null for the first block.</summary>
        public Guid? LastLoadedId { get; set; }

        public bool RespectThreshold { get; set; }

        /// <summary>A supply of the referential may be copied into the user's data.</summary>
        public bool CanCreateUserDataFromReferential { get; set; }

        public bool DisplayBioTreatmentPhytos { get; set; }

        public bool LoadNoVisible { get; set; }

        public Lanlavik.PV.Common.List.Unit.UnitConversionMode UnitConversionMode { get; set; }

        public bool IsOpenFromAction { get; set; }

        public bool MustAddTextToWaterSupplies { get; set; }

        public bool FilterContains { get; set; }
    }
}
