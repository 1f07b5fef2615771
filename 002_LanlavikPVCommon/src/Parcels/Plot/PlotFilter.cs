using System;
using System.Collections.Generic;
using Lanlavik.PV.Common.BusinessFilter;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the plots.</summary>
    public class PlotFilter : FilterBase
    {
        public List<Guid> CropIds { get; set; }

        public List<Guid> VarietyIds { get; set; }

        public List<Guid> IsletIds { get; set; }

        public List<string> CityIds { get; set; }

        public List<Guid> OADFertilizingIds { get; set; }

        public List<Guid> PACCropIds { get; set; }

        public List<Guid> SpecificationIds { get; set; }

        public List<Guid> SupportIds { get; set; }

        public PlotFilterSettings PlotFilterSettings { get; set; }

        public AreaFilter Area { get; set; }

        /// <summary>Name of the block (plot identifier) looked for.</summary>
        public string BlockNumber { get; set; }

        /// <summary>Only the plots that have a map object.</summary>
        public bool OnlyWithGeometry { get; set; }

        /// <summary>The plots of a complete crop cycle are returned together.</summary>
        public bool CropCycleComplete { get; set; }

        /// <summary>The harvest year of the previous load (Guid.Empty before the first): the screens tell a refresh from a
        /// change of harvest year by it.</summary>
        public Guid OldHarvestYearId { get; set; }

        public PlotFilter()
        {
            PlotFilterSettings = new PlotFilterSettings();
        }

        /// <summary>Filter of the plots' actions; null: the actions of the plots are loaded with their supports, supplies and equipments.</summary>
        public Lanlavik.PV.Common.Action.ActionFilter ActionFilter { get; set; }

        /// <summary>Statuses of the plots' actions loaded.</summary>
        public Lanlavik.PV.Common.Action.ActionStatuses ActionStatuses { get; set; }

        /// <summary>The plots' actions are loaded with their diagnosis information.</summary>
        public bool WithDiagnosisInfo { get; set; }

        /// <summary>The supplies of the plots' actions are read in their order.</summary>
        public bool AddSupplyOrder { get; set; }

        /// <summary>True when no criterion of the business filter is set (no crop, variety, islet, city, advice tool, PAC
        /// crop, specification or support, no area bounds, no block number, objects with or without geometry): the plots
        /// are then kept by the default filter alone.</summary>
        public bool IsEmpty()
        {
            return (CropIds == null || CropIds.Count == 0)
                && (VarietyIds == null || VarietyIds.Count == 0)
                && (IsletIds == null || IsletIds.Count == 0)
                && (CityIds == null || CityIds.Count == 0)
                && (OADFertilizingIds == null || OADFertilizingIds.Count == 0)
                && (PACCropIds == null || PACCropIds.Count == 0)
                && (SpecificationIds == null || SpecificationIds.Count == 0)
                && (SupportIds == null || SupportIds.Count == 0)
                && (Area == null || Area.IsEmpty)
                && string.IsNullOrEmpty(BlockNumber)
                && !OnlyWithGeometry;
        }
    }
}
