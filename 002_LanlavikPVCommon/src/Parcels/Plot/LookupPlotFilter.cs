using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Data.FormatState;
using Lanlavik.PV.Common.Lookup;

namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>Filter of the plot lookups: the farms, harvest years, crops and varieties of the plots, their kinds and
    /// islet, the information to load with them, and the columns and rights of the plot selection screen.</summary>
    public class LookupPlotFilter : LookupFilterBase<Guid>
    {
        public string FarmName { get; set; }

        public string PlotName { get; set; }

        public List<Guid> FarmIds { get; set; }

        public List<Guid> FarmIdsOnOpening { get; set; }

        public List<Guid> FarmGroupIds { get; set; }

        public List<Guid> CropIds { get; set; }

        public List<Guid> AffectedIds { get; set; }

        public List<Guid> VarietyIds { get; set; }

        public List<Guid> FertiVarietyIds { get; set; }

        /// <summary>The surface unit the plots' surfaces are shown in (an action on an associated cultivation shows them
        /// in its main plot's unit); empty: each plot's own.</summary>
        public Guid SurfaceUnitId { get; set; }

        public List<Guid> HarvestYearIds { get; set; }

        public List<Guid> FertiPlotCropIds { get; set; }

        public List<Guid> SpecificationIds { get; set; }

        public List<int> BotanicalSpeciesIds { get; set; }

        public List<EntityKey> Groups { get; set; }

        public int? IsletCode { get; set; }

        public string IsletANCode { get; set; }

        public string BlockNumber { get; set; }

        public PVPlotKinds PVPlotKinds { get; set; }

        public PlotInfoLevels PlotInfoLevels { get; set; }

        /// <summary>False: every plot asked for is loaded, past the input threshold.</summary>
        public bool RespectThreshold { get; set; }

        public bool IsFilterShown { get; set; }

        public bool IsActionHarvestParcelsSelector { get; set; }

        public bool IsFertiActionSelector { get; set; }

        public bool IsFertiPlotRequired { get; set; }

        /// <summary>The last plot of the page already loaded: the next load starts after it (empty: from the first).</summary>
        public Guid LastLoadedId { get; set; }

        /// <summary>The plot under edit: shown even when it is among the affected ones.</summary>
        public Guid CurrentPlotId { get; set; }

        /// <summary>Only the plots that have a geometry.</summary>
        public bool OnlyWithGeometry { get; set; }

        public bool IsPrintingWithoutUndersownCrop { get; set; }

        public bool KeepPVPlotKindIds { get; set; }

        public InputKinds InputKind { get; set; }

        public MainFormatState MainFormatState { get; set; }

        public bool DisplayFertiCrop { get; set; }

        public bool DisplayPlotKindColumn { get; set; }

        public bool DisplayIsletNameColumn { get; set; }

        public bool DisplayIsletCodeColumn { get; set; }

        public bool DisplayIsletCodeRoColumn { get; set; }

        public bool DisplayCropNameColumn { get; set; }

        public bool DisplayVarietyNameColumn { get; set; }

        public bool DisplaySoilKindColumn { get; set; }

        /// <summary>Rights of the selection screen's columns and filters, overriding the user's.</summary>
        public LookupPlotModalRightType ModalRightType { get; set; }
    }
}
