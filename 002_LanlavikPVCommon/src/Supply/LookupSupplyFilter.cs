using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Action;

namespace Lanlavik.PV.Common.Supply
{
    /// <summary>Filter of the supplies a lookup list offers: categories and kinds, farm groups and farms, the action they are chosen for.</summary>
    public class LookupSupplyFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<Guid>
    {
        public SupplyCategories SupplyCategories { get; set; }

        /// <summary>Categories shown in the list (they may differ from those loaded).</summary>
        public SupplyCategories SupplyCategoriesToDisplay { get; set; }

        /// <summary>Ids of the supply kinds asked for; null for all.</summary>
        public SupplyKinds SupplyKinds { get; set; }

        /// <summary>Supply kinds for which only the seed treatments are shown.</summary>
        public SupplyKinds SupplyKindsWithDisplayOnlySeedTreatment { get; set; }

        /// <summary>The lookup is opened from an import: the items show their kind and unit beside their name.</summary>
        public bool IsOpenFromImport { get; set; }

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

        public int? UnitKindId { get; set; }

        /// <summary>Id of the last entity of the previous block; null for the first block.</summary>
        public Guid? LastLoadedId { get; set; }

        public bool RespectThreshold { get; set; }

        public bool DisplayBioTreatmentPhytos { get; set; }

        public bool LoadNoVisible { get; set; }

        public Lanlavik.PV.Common.List.Unit.UnitConversionMode UnitConversionMode { get; set; }

        public bool IsOpenFromAction { get; set; }

        public bool MustAddTextToWaterSupplies { get; set; }

        public bool FilterContains { get; set; }
    

        /// <summary>The lookup is opened from a combo box (not from its own window).</summary>
        public bool IsOpenFromCombobox { get; set; }

        /// <summary>The kinds of data the lookup shows (referential, user...).</summary>
        public DataKinds DataKindsToDisplay { get; set; }

        /// <summary>The supply kinds the lookup shows.</summary>
        public SupplyKinds SupplyKindsToDisplay { get; set; }

        /// <summary>Whether unapproved phytos may be shown (the user may then turn them on).</summary>
        public bool AllowDisplayUnapprovedPhytos { get; set; }

        /// <summary>Whether the bio-treatment phytos may be shown (the user may then turn them on).</summary>
        public bool AllowDisplayBioTreatmentPhytos { get; set; }

        /// <summary>Whether the seeds' botanical species are shown beside their names.</summary>
        public bool IsBotanicalSpeciesDisplayed { get; set; }

        /// <summary>The supplies already used by the entity being edited: left out of the list.</summary>
        public List<Guid> AffectedSupplyIds { get; set; }

        /// <summary>The categories and their supply kinds the lookup's tree shows; null for every one.</summary>
        public List<LookupSupplyCategory> SupplyCategoriesForTreeView { get; set; }
    }
}
