/*
 * Connects the plot input form's lookup fields to this module's setup handlers by subscribing to
 * lookup Initialize events. One method reaches the static LookupEvents table of each closed
 * UILookupModuleBase type, takes the entry keyed by one property descriptor of a plot view, and
 * adds a handler to its Initialize event. Statics belong to each closed generic type, so a lookup
 * type used for several fields (crops, units, PAC crops, OFAG crops) has one table, and the fields
 * are told apart only by their descriptor keys. Most fields share InputPlotModule_Initialize, and
 * a few get their own handlers.
 */
using System;
using Lanlavik.Progiciel.Data.PostalAddress;
using Lanlavik.PV.Common.Analysis.IrrigationWater;
using Lanlavik.PV.Common.Analysis.Leaf;
using Lanlavik.PV.Common.Analysis.SoilAnalysis;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.PACList;
using Lanlavik.PV.Common.List.SoilKind;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.CadastralPlot;
using Lanlavik.PV.Common.Parcels.Plot.Specification;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Analysis.IrrigationWater;
using Lanlavik.PV.Core.Analysis.Leaf;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.SoilKind;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Core.Parcels.CadastralPlot.InputCadastralPlot;
using Lanlavik.PV.Core.Parcels.Islet;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Parcels.Plot.InputSpecification;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Third.Farm.InputFarm;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups.Internal;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class InputPlotModule
    {
        /// <summary>
        /// This method only registers handlers, and nothing runs until a lookup raises Initialize
        /// for one of these descriptors. Subscriptions add up: each call appends another delegate
        /// for every key, so after two calls each handler runs twice for one Initialize. Every
        /// delegate also keeps this module instance reachable from the static tables.
        /// </summary>
        private void SubscribeInitializeLookupEvents()
        {
            // The type arguments choose which static LookupEvents table is used, and the
            // descriptor cast to InputPropertyDescriptor chooses the entry. A descriptor of
            // another type would throw InvalidCastException here. The previous plot lookup uses
            // its own filter view type instead of EntityViewBase.
            UILookupModuleBase<LookupPlotModule, LookupPlot, LookupPlotView, Guid, LookupPlotFilter, LookupPlotFilterView<LookupPlotFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotDescriptionView.PreviousPlotIdProperty].Initialize += InputPlotModule_Initialize;

            // Crop and next crop name the same closed type and so the same table, and only their
            // descriptor keys separate them. CropId goes to the shared handler.
            UILookupModuleBase<LookupCropModule, LookupCrop, LookupCropView, Guid, LookupCropFilter, EntityViewBase<LookupCropFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotCropView.CropIdProperty].Initialize += InputPlotModule_Initialize;

            // NextCropId gets its own handler, so its lookup can be set up apart from CropId even
            // though both use the crop lookup.
            UILookupModuleBase<LookupCropModule, LookupCrop, LookupCropView, Guid, LookupCropFilter, EntityViewBase<LookupCropFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotCropView.NextCropIdProperty].Initialize += InputPlotModule_InitializeNextCrop;

            // Variety, soil analysis and irrigation water analysis below all go to the shared
            // handler.
            UILookupModuleBase<LookupVarietyModule, LookupVariety, LookupVarietyView, Guid, LookupVarietyFilter, EntityViewBase<LookupVarietyFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotCropView.VarietyIdProperty].Initialize += InputPlotModule_Initialize;

            UILookupModuleBase<LookupSoilAnalysisModule, LookupSoilAnalysis, LookupSoilAnalysisView, Guid, LookupSoilAnalysisFilter, EntityViewBase<LookupSoilAnalysisFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotDescriptionView.SoilAnalysisIdProperty].Initialize += InputPlotModule_Initialize;

            // Leaf analysis is the only analysis lookup with its own handler; the soil and
            // irrigation water analyses around it use the shared one.
            UILookupModuleBase<LookupLeafAnalysisModule, LookupLeafAnalysis, LookupLeafAnalysisView, Guid, LookupLeafAnalysisFilter, EntityViewBase<LookupLeafAnalysisFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotPtAnalysisView.LeafAnalysisIdProperty].Initialize += LookupLeafAnalysis_Initialize;

            UILookupModuleBase<LookupIrrigationWaterAnalysisModule, LookupIrrigationWaterAnalysis, LookupIrrigationWaterAnalysisView, Guid, LookupIrrigationWaterAnalysisFilter, EntityViewBase<LookupIrrigationWaterAnalysisFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotPtAnalysisView.IrrigationWaterAnalysisIdProperty].Initialize +=
                InputPlotModule_Initialize;

            // The islet lookup takes LookupIsletQuery as its filter type instead of a ...Filter
            // type, but its table is reached in the same way.
            UILookupModuleBase<LookupIsletModule, LookupIslet, LookupIsletView, Guid, LookupIsletQuery, EntityViewBase<LookupIsletQuery>>
                .LookupEvents[(InputPropertyDescriptor)PlotDescriptionView.IsletIdProperty].Initialize += InputPlotModule_Initialize;

            // From here on, many lookups pass EntityViewBase of the entity as their view type.
            // Every type argument, including the key type (Guid, int, short or string), must match
            // the lookup module's declaration exactly, because any other argument names a
            // different closed type and so a different static table.
            UILookupModuleBase<LookupSoilKindModule, LookupSoilKind, EntityViewBase<LookupSoilKind>, Guid, LookupSoilKindFilter, EntityViewBase<LookupSoilKindFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotDescriptionView.SoilKindIdProperty].Initialize += InputPlotModule_Initialize;

            // YieldUnitId is the first of three fields on this unit lookup type. SurfaceUnitId and
            // ResidueYieldUnitId further down use the same table under their own keys and have
            // their own handlers.
            UILookupModuleBase<LookupUnitModule, LookupUnit, EntityViewBase<LookupUnit>, Guid, LookupUnitFilter, EntityViewBase<LookupUnitFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotCropView.YieldUnitIdProperty].Initialize += InputPlotModule_Initialize;

            // Crop destination and residues are keyed by int rather than Guid, so each one's table
            // is separate from any Guid-keyed table.
            UILookupModuleBase<LookupCropDestinationModule, LookupCropDestination, EntityViewBase<LookupCropDestination>, int, LookupCropDestinationFilter, EntityViewBase<LookupCropDestinationFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotCropView.CropDestinationIdProperty].Initialize += InputPlotModule_Initialize;

            UILookupModuleBase<LookupResiduesModule, LookupResidues, EntityViewBase<LookupResidues>, int, LookupResiduesFilter, EntityViewBase<LookupResiduesFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotCropView.ResiduesIdProperty].Initialize += InputPlotModule_Initialize;

            // The farm lookup pairs LookupFarmFilter with its own LookupFarmFilterView rather than
            // EntityViewBase.
            UILookupModuleBase<LookupFarmModule, LookupFarm, LookupFarmView, Guid, LookupFarmFilter, LookupFarmFilterView>
                .LookupEvents[(InputPropertyDescriptor)PlotDescriptionView.FarmIdProperty].Initialize += InputPlotModule_Initialize;

            // City is the only lookup here keyed by string. It uses the City entity with
            // LocationFilter and LocationFilterView from the postal address namespace.
            UILookupModuleBase<LookupCityModule, City, EntityViewBase<City>, string, LocationFilter, LocationFilterView>
                .LookupEvents[(InputPropertyDescriptor)PlotDescriptionView.CityIdProperty].Initialize += InputPlotModule_Initialize;

            UILookupModuleBase<LookupPVPlotKindModule, LookupPVPlotKind, EntityViewBase<LookupPVPlotKind>, int, LookupPVPlotKindFilter, EntityViewBase<LookupPVPlotKindFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotCropView.PVPlotKindIdProperty].Initialize += InputPlotModule_Initialize;

            // This PAC crop lookup type serves five fields, PACCropId, SecondaryPACCropId and
            // three interplanting crops, and each of them goes to the shared handler.
            UILookupModuleBase<LookupPACCropModule, LookupPACCrop, EntityViewBase<LookupPACCrop>, Guid, LookupPACCropFilter, EntityViewBase<LookupPACCropFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotPACView.PACCropIdProperty].Initialize += InputPlotModule_Initialize;

            UILookupModuleBase<LookupPACCropModule, LookupPACCrop, EntityViewBase<LookupPACCrop>, Guid, LookupPACCropFilter, EntityViewBase<LookupPACCropFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotPACView.SecondaryPACCropIdProperty].Initialize += InputPlotModule_Initialize;

            // Orchard planting date and hemp cultivation destination are keyed by short and
            // subscribe InputPlotModuleInitialize, a different method from
            // InputPlotModule_Initialize.
            UILookupModuleBase<LookupOrchardPlantingDateModule, LookupOrchardPlantingDate, EntityViewBase<LookupOrchardPlantingDate>, short, LookupOrchardPlantingDateFilter, EntityViewBase<LookupOrchardPlantingDateFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotPACView.OrchardPlantingDateIdProperty].Initialize += InputPlotModuleInitialize;

            UILookupModuleBase<LookupHempCultivationDestinationModule, LookupHempCultivationDestination, EntityViewBase<LookupHempCultivationDestination>, short, LookupHempCultivationDestinationFilter, EntityViewBase<LookupHempCultivationDestinationFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotPACView.HempCultivationDestinationIdProperty].Initialize += InputPlotModuleInitialize;

            // The OFAG crop table gets four entries here, two crop fields and two sowing kind
            // fields, all on PlotPERView and all sent to the shared handler.
            UILookupModuleBase<LookupOFAGCropModule, LookupOFAGCrop, EntityViewBase<LookupOFAGCrop>, Guid, LookupOFAGCropFilter, EntityViewBase<LookupOFAGCropFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotPERView.OFAGCropIdProperty].Initialize += InputPlotModule_Initialize;

            UILookupModuleBase<LookupOFAGCropModule, LookupOFAGCrop, EntityViewBase<LookupOFAGCrop>, Guid, LookupOFAGCropFilter, EntityViewBase<LookupOFAGCropFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotPERView.PreviousOrUndersownCropIdProperty].Initialize += InputPlotModule_Initialize;

            UILookupModuleBase<LookupOFAGCropModule, LookupOFAGCrop, EntityViewBase<LookupOFAGCrop>, Guid, LookupOFAGCropFilter, EntityViewBase<LookupOFAGCropFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotPERView.OFAGCropSowingKindIdProperty].Initialize += InputPlotModule_Initialize;

            UILookupModuleBase<LookupOFAGCropModule, LookupOFAGCrop, EntityViewBase<LookupOFAGCrop>, Guid, LookupOFAGCropFilter, EntityViewBase<LookupOFAGCropFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotPERView.PreviousOrUndersownCropSowingKindIdProperty].Initialize += InputPlotModule_Initialize;

            // IAE kind is keyed by int and uses the shared handler.
            UILookupModuleBase<LookupIAEKindModule, LookupIAEKind, EntityViewBase<LookupIAEKind>, int, LookupIAEKindFilter, EntityViewBase<LookupIAEKindFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotPACView.IAEKindIdProperty].Initialize += InputPlotModule_Initialize;

            // PAC specification and, further down, PAC associated plot specification each have
            // their own Guid-keyed lookup type and both use the shared handler.
            UILookupModuleBase<LookupPACSpecificationModule, LookupPACSpecification, EntityViewBase<LookupPACSpecification>, Guid, LookupPACSpecificationFilter, EntityViewBase<LookupPACSpecificationFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotPACView.PACSpecificationIdProperty].Initialize += InputPlotModule_Initialize;

            UILookupModuleBase<LookupPACCropModule, LookupPACCrop, EntityViewBase<LookupPACCrop>, Guid, LookupPACCropFilter, EntityViewBase<LookupPACCropFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotPACView.InterplantingPACCrop1IdProperty].Initialize += InputPlotModule_Initialize;

            UILookupModuleBase<LookupPACCropModule, LookupPACCrop, EntityViewBase<LookupPACCrop>, Guid, LookupPACCropFilter, EntityViewBase<LookupPACCropFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotPACView.InterplantingPACCrop2IdProperty].Initialize += InputPlotModule_Initialize;

            UILookupModuleBase<LookupPACCropModule, LookupPACCrop, EntityViewBase<LookupPACCrop>, Guid, LookupPACCropFilter, EntityViewBase<LookupPACCropFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotPACView.InterplantingPACCrop3IdProperty].Initialize += InputPlotModule_Initialize;

            UILookupModuleBase<LookupPACAssociatedPlotSpecificationModule, LookupPACAssociatedPlotSpecification, EntityViewBase<LookupPACAssociatedPlotSpecification>, Guid, LookupPACAssociatedPlotSpecificationFilter, EntityViewBase<LookupPACAssociatedPlotSpecificationFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotPACView.PACAssociatedPlotSpecificationIdProperty].Initialize += InputPlotModule_Initialize;

            // This is the only entry keyed by a property of CadastralPlotView rather than one of
            // the Plot...View types. It still goes to the shared handler.
            UILookupModuleBase<LookupCadastralPlotModule, LookupCadastralPlot, LookupCadastralPlotView, Guid, LookupCadastralPlotFilter, EntityViewBase<LookupCadastralPlotFilter>>
                .LookupEvents[(InputPropertyDescriptor)CadastralPlotView.IdProperty].Initialize += InputPlotModule_Initialize;

            // OAD fertilizing uses the shared handler, while OAD phyto just below has a dedicated
            // one.
            UILookupModuleBase<LookupOADFertilizingModule, LookupOADFertilizing, EntityViewBase<LookupOADFertilizing>, Guid, LookupOADFertilizingFilter, EntityViewBase<LookupOADFertilizingFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotDescriptionView.OADFertilizingIdProperty].Initialize += InputPlotModule_Initialize;

            // OAD phyto is keyed by int, has its own view type LookupOADPhytoView, and gets a
            // dedicated handler.
            UILookupModuleBase<LookupOADPhytoModule, LookupOADPhyto, LookupOADPhytoView, int, LookupOADPhytoFilter, EntityViewBase<LookupOADPhytoFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotDescriptionView.OADPhytoKindIdsProperty].Initialize += LookupOADPhyto_Initialize;

            // The specification lookup is keyed by a PlotSpecificationView property and gets a
            // dedicated handler.
            UILookupModuleBase<LookupSpecificationModule, LookupSpecification, EntityViewBase<LookupSpecification>, Guid, LookupSpecificationFilter, EntityViewBase<LookupSpecificationFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotSpecificationView.SpecificationIdProperty].Initialize += LookupSpecification_Initialize;

            // NormCrop is the last PlotPERView field and uses the shared handler.
            UILookupModuleBase<LookupNormCropModule, LookupNormCrop, EntityViewBase<LookupNormCrop>, Guid, LookupNormCropFilter, EntityViewBase<LookupNormCropFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotPERView.NormCropIdProperty].Initialize += InputPlotModule_Initialize;

            // SurfaceUnitId is the second entry in the unit table opened for YieldUnitId. It has a
            // dedicated handler, so surface units can be set up differently from yield units.
            UILookupModuleBase<LookupUnitModule, LookupUnit, EntityViewBase<LookupUnit>, Guid, LookupUnitFilter, EntityViewBase<LookupUnitFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotSurfacesView.SurfaceUnitIdProperty].Initialize +=
                InputPlotModule_InitializeSurfaceUnitLookup;

            // Interplanting cover is keyed by short and has a dedicated handler, unlike the
            // interplanting PAC crop fields above, which share the common one.
            UILookupModuleBase<LookupInterplantingCoverModule, LookupInterplantingCover, EntityViewBase<LookupInterplantingCover>, short, LookupInterplantingCoverFilter, EntityViewBase<LookupInterplantingCoverFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotPACView.InterplantingCoverIdProperty].Initialize +=
                InputPlotModule_InitializeInterplantingCoverLookup;

            // Ploughing period is also keyed by short and gets its own handler.
            UILookupModuleBase<LookupPloughingPeriodModule, LookupPloughingPeriod, EntityViewBase<LookupPloughingPeriod>, short, LookupPloughingPeriodFilter, EntityViewBase<LookupPloughingPeriodFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotPACView.PloughingPeriodIdProperty].Initialize +=
                InputPlotModule_InitializePloughingPeriodLookup;

            // ResidueYieldUnitId is the third key in the same unit table and has its own handler.
            // This is the last subscription, so any new lookup field on the plot form needs a line
            // here to be initialized.
            UILookupModuleBase<LookupUnitModule, LookupUnit, EntityViewBase<LookupUnit>, Guid, LookupUnitFilter, EntityViewBase<LookupUnitFilter>>
                .LookupEvents[(InputPropertyDescriptor)PlotCropView.ResidueYieldUnitIdProperty].Initialize +=
                InputPlotModule_InitializeResidueYieldUnitLookup;
        }
    }
}
