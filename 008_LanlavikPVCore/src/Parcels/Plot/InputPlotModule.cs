using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Diagnostics.Tracing;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.Export;
using Lanlavik.PV.Common.List.Crop;
using Lanlavik.PV.Common.List.Operation;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Parcels.Plot.Synthesis;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Analysis.IrrigationWater;
using Lanlavik.PV.Core.Analysis.SoilAnalysis;
using Lanlavik.PV.Core.Export;
using Lanlavik.PV.Core.List.Crop;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.Operation;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map.Config.SRS;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.Znt;
using Lanlavik.PV.Core.Mileos;
using Lanlavik.PV.Core.Parcels;
using Lanlavik.PV.Core.Parcels.CadastralPlot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.UI;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using static Lanlavik.PV.Common.Parcels.Plot.Synthesis.AmountKind;
using Action = Lanlavik.PV.Common.Action.Action;
using Lanlavik.PV.Common.Parcels.CadastralPlot;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    using Plot = Lanlavik.PV.Common.Parcels.Plot.Plot;

    /// <summary>
    /// Module for editing plots.
    /// </summary>
    [Guid("60578A12-DF04-46DC-B499-9B0D34C3A8DD")]
    public partial class InputPlotModule : PVModule<Plot, InputPlot.PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Plot, InputPlot.PlotView>
    {
        /// <summary>
        /// Keeps a reference to a Plot between calls. Nothing here clears it, so it can still point
        /// to a plot from an earlier load.
        /// </summary>
        private Plot _lastMainPlot;
        /// <summary>
        /// Starts as null rather than empty, so null means "not built yet". Code that reads it has
        /// to test for null or build it first. Keys are Guids and values are integer unit codes.
        /// </summary>
        private Dictionary<Guid, int> _surfaceUnitCodes = null;
        /// <summary>
        /// Maps an integer unit code to its symbol. It also starts as null, so readers have to
        /// handle the state where it has not been built.
        /// </summary>
        private Dictionary<int, string> _surfaceUnitSymbols = null;

        /// <summary>
        /// Starts as null. Whatever uses it must create it first or check for null.
        /// </summary>
        private MileosUIHelper _mileosUIHelper = null;

        /// <summary>
        /// Starts as null. It stays null until a save-timing metric is started.
        /// </summary>
        private TraceMetricParameters _savePlotsTep = null;

        #region Private Variables
        /// <summary>
        /// A set, so adding the same id twice still gives a single reload entry.
        /// </summary>
        private HashSet<Guid> _idsToReload = new HashSet<Guid>();

        /// <summary>
        /// The lookup data providers have no initializer, so each one is null until it is assigned.
        /// </summary>
        private AvailableLookupHarvestYearDataProvider _availableLookupHarvestYearDataProvider;
        private Location.CityDataProvider _cityDataProvider;
        private LookupSrsDataProvider _lookupSrsDataProvider;
        private Location.LocationDataProvider _locationDataProvider;
        private LookupAdviceModeDataProvider _lookupAdviceModeDataProvider;
        private LookupBotanicalSpeciesDataProvider _lookupBotanicalSpeciesDataProvider;
        private CadastralPlot.LookupCadastralPlotDataProvider _lookupCadastralPlotDataProvider;
        private LookupCropDataProvider _lookupCropDataProvider;
        private LookupCropDestinationDataProvider _lookupCropDestinationDataProvider;
        private Third.Farm.LookupFarmDataProvider _lookupFarmDataProvider;
        private LookupHarvestYearDataProvider _lookupHarvestYearDataProvider;
        private LookupIrrigationKindDataProvider _lookupIrrigationKindDataProvider;
        private LookupOADFertilizingDataProvider _lookupOADFertilizingDataProvider;
        private LookupOperationDataProvider _lookupOperationDataProvider;
        private LookupPACAssociatedPlotSpecificationDataProvider _lookupPACAssociatedPlotSpecificationDataProvider;
        private LookupPACCropDataProvider _lookupPACCropDataProvider;
        private LookupPACSpecificationDataProvider _lookupPACSpecificationDataProvider;
        private LookupPlotDataProvider _lookupPlotDataProvider;
        private LookupProtectionKindDataProvider _lookupProtectionKindDataProvider;
        private LookupSensitiveAreaKindDataProvider _lookupSensitiveAreaKindDataProvider;
        private LookupSoilAnalysisDataProvider _lookupSoilAnalysisDataProvider;
        private LookupIrrigationWaterAnalysisDataProvider _lookupIrrigationWaterAnalysisDataProvider;
        private List.SoilKind.LookupSoilKindDataProvider _lookupSoilKindDataProvider;
        private LookupSpecificAreaKindDataProvider _lookupSpecificAreaKindDataProvider;
        private LookupUnitDataProvider _lookupUnitDataProvider;
        private LookupOADPhytoDataProvider _lookupOADPhytoDataProvider;
        private LookupVarietyDataProvider _lookupVarietyDataProvider;
        private LookupSpecificationDataProvider _lookupSpecificationDataProvider;
        private Characteristic.CharacteristicDataProvider _characteristicDataProvider;

        /// <summary>
        /// Default Guid.Empty until a main plot is current, so an empty Guid means no main plot has
        /// been chosen.
        /// </summary>
        private Guid _currentMainPlotId;
        /// <summary>
        /// Defaults to false. It marks that a sort is in progress.
        /// </summary>
        private bool _isSorting;
        /// <summary>
        /// Null until a format string is assigned. A null format has to be handled wherever it is
        /// used.
        /// </summary>
        private string _allDecimalsSurfaceFormat;

        private Lanlavik.PV.Common.UIEntityForm.ImageCollection _plotImages;
        /// <summary>
        /// Defaults to false, so the slave area starts collapsed.
        /// </summary>
        private bool _isSlaveExpanded;
        IProcessHelper _processHelper;
        /// <summary>
        /// Defaults to false. It marks that a current-item change is being processed.
        /// </summary>
        private bool _isCurrentItemChange;

        /// <summary>
        /// Selection counters start at zero. Any code that changes them must increment and
        /// decrement them together, or they will drift away from the real selection.
        /// </summary>
        private int _countMainPlotSelected = 0;
        private int _countSecondaryPlotSelected = 0;
        private int _countPreviousPlotSelected = 0;
        /// <summary>
        /// These three flags default to false. Each one marks that its unit lookup is being opened.
        /// </summary>
        private bool _isSurfaceUnitLookupOpening;
        private bool _isYieldUnitLookupOpening;
        private bool _isResidueYieldUnitLookupOpening;

        /// <summary>
        /// Used for timing purpose after recalc.
        /// </summary>
        private Stopwatch _stopwatch;
        #endregion Private Variables

        #region EmptyRightTypeProperty
        /// <summary>
        /// Empty RightType property
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewValueProperty<InputPlotModule, Rights.RightType> EmptyRightTypeProperty =
            ViewProperty<Rights.RightType>.Register<InputPlotModule>("EmptyRightType", new Rights.RightType(AppData.Current.Rights, new Rights.Right(String.Empty, true)));
        #endregion EmptyRightTypeProperty

        #region FilterByDateButtonRightTypeProperty
        /// <summary>FilterByDateButtonRightType Property</summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, Lanlavik.Rights.RightType> FilterByDateButtonRightTypeProperty =
            PropertyDescription.ViewProperty<Lanlavik.Rights.RightType>.Register<InputPlotModule>("FilterByDateButtonRightType", new Lanlavik.Rights.RightType(AppData.Current.Rights, new Lanlavik.Rights.Right("FilterByDateButton", true, true)));
        #endregion FilterByDateButtonRightTypeProperty

        #region CurrentHarvestYearProperty
        /// <summary>
        /// CurrentHarvestYear Property
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, int> CurrentHarvestYearProperty =
            PropertyDescription.ViewProperty<int>.Register<InputPlotModule>("CurrentHarvestYear");
        #endregion CurrentHarvestYearProperty

        #region CurrentHarvestYearIdProperty
        /// <summary>
        /// Read only CurrentHarvestYear Identifier
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, Guid> CurrentHarvestYearIdProperty =
            PropertyDescription.ViewProperty<Guid>.Register<InputPlotModule>("CurrentHarvestYearId");
        #endregion CurrentHarvestYearIdProperty

        #region IsletUnitProperty
        /// <summary>
        /// Islet Area Unit Lookup Unit Property
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, LookupUnit> IsletUnitProperty =
            PropertyDescription.ViewProperty<LookupUnit>.Register<InputPlotModule>("IsletUnit");
        #endregion IsletUnitProperty

        #region PlotUnitProperty
        /// <summary>
        /// Plot Unit Property
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, LookupUnit> PlotUnitProperty =
            PropertyDescription.ViewProperty<LookupUnit>.Register<InputPlotModule>("PlotUnit");
        #endregion PlotUnitProperty

        #region TotalPlotsProperty
        /// <summary>
        /// TotalPlots Property (read only)
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewValueProperty<InputPlotModule, Nullable<Int32>> TotalPlotsProperty =
            ViewProperty<Nullable<Int32>>.Register<InputPlotModule>("TotalPlots");
        #endregion TotalPlotsProperty

        #region TotalPlotsSelectedProperty
        /// <summary>
        /// TotalPlotsSelected Property (read only)
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewValueProperty<InputPlotModule, Nullable<Int32>> TotalPlotsSelectedProperty =
            ViewProperty<Nullable<Int32>>.Register<InputPlotModule>("TotalPlotsSelected");
        #endregion TotalPlotsSelectedProperty

        #region TotalSurfaceProperty
        /// <summary>
        /// TotalSurface Property (read only)
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, Nullable<Decimal>> TotalSurfaceProperty =
            PropertyDescription.ViewProperty<Nullable<Decimal>>.Register<InputPlotModule>("TotalSurface");
        #endregion TotalSurfaceProperty

        #region TotalSurfaceSelectedProperty
        /// <summary>
        /// TotalSurfaceSelected Property (read only)
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewValueProperty<InputPlotModule, Nullable<Decimal>> TotalSurfaceSelectedProperty =
            ViewProperty<Nullable<Decimal>>.Register<InputPlotModule>("TotalSurfaceSelected");
        #endregion TotalSurfaceSelectedProperty

        #region TotalPlanSurfaceProperty
        /// <summary>
        /// TotalPlanSurface Property (read only)
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, Nullable<Decimal>> TotalPlanSurfaceProperty =
            PropertyDescription.ViewProperty<Nullable<Decimal>>.Register<InputPlotModule>("TotalPlanSurface");
        #endregion TotalPlanSurfaceProperty

        #region TotalPlanSurfaceSelectedProperty
        /// <summary>
        /// TotalPlanSurfaceSelected Property (read only)
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewValueProperty<InputPlotModule, Nullable<Decimal>> TotalPlanSurfaceSelectedProperty =
            ViewProperty<Nullable<Decimal>>.Register<InputPlotModule>("TotalPlanSurfaceSelected");
        #endregion TotalPlanSurfaceSelectedProperty

        #region TotalSPEManureProperty
        /// <summary>
        /// TotalSPEManure Property (read only)
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, Nullable<Decimal>> TotalSPEManureProperty =
            PropertyDescription.ViewProperty<Nullable<Decimal>>.Register<InputPlotModule>("TotalSPEManure");
        #endregion TotalSPEManureProperty  

        #region TotalSPEManureSelectedProperty
        /// <summary>
        /// TotalSPEManureSelected Property (read only)
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewValueProperty<InputPlotModule, Nullable<Decimal>> TotalSPEManureSelectedProperty =
            ViewProperty<Nullable<Decimal>>.Register<InputPlotModule>("TotalSPEManureSelected");
        #endregion TotalSPEManureSelectedProperty

        #region TotalSPELiquidManureProperty
        /// <summary>
        /// TotalSPELiquidManure Property (read only)
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, Nullable<Decimal>> TotalSPELiquidManureProperty =
            PropertyDescription.ViewProperty<Nullable<Decimal>>.Register<InputPlotModule>("TotalSPELiquidManure");
        #endregion TotalSPELiquidManureProperty

        #region TotalSPELiquidManureSelectedProperty
        /// <summary>
        /// TotalSPELiquidManureSelected Property (read only)
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewValueProperty<InputPlotModule, Nullable<Decimal>> TotalSPELiquidManureSelectedProperty =
            ViewProperty<Nullable<Decimal>>.Register<InputPlotModule>("TotalSPELiquidManureSelected");
        #endregion TotalSPELiquidManureSelectedProperty

        #region TotalSPEOtherProperty
        /// <summary>
        /// TotalSPEOther Property (read only)
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, Nullable<Decimal>> TotalSPEOtherProperty =
            PropertyDescription.ViewProperty<Nullable<Decimal>>.Register<InputPlotModule>("TotalSPEOther");
        #endregion TotalSPEOtherProperty

        #region TotalSPEOtherSelectedProperty
        /// <summary>
        /// TotalSPEOtherSelected Property (read only)
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewValueProperty<InputPlotModule, Nullable<Decimal>> TotalSPEOtherSelectedProperty =
            ViewProperty<Nullable<Decimal>>.Register<InputPlotModule>("TotalSPEOtherSelected");
        #endregion TotalSPEOtherSelectedProperty

        #region TotalSNEProperty
        /// <summary>
        /// TotalSNE Property (read only)
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, Nullable<Decimal>> TotalSNEProperty =
            PropertyDescription.ViewProperty<Nullable<Decimal>>.Register<InputPlotModule>("TotalSNE");
        #endregion TotalSNEProperty

        #region TotalSNESelectedProperty
        /// <summary>
        /// TotalSNESelected Property (read only)
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewValueProperty<InputPlotModule, Nullable<Decimal>> TotalSNESelectedProperty =
            ViewProperty<Nullable<Decimal>>.Register<InputPlotModule>("TotalSNESelected");
        #endregion TotalSNESelectedProperty

        #region FilterDateProperty
        /// <summary>
        /// FilterDate Property
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, Nullable<DateTime>> FilterDateProperty =
            PropertyDescription.ViewProperty<Nullable<DateTime>>.Register<InputPlotModule>("FilterDate");
        #endregion FilterDateProperty

        /// <summary>
        /// Starts false, so the filter is treated as not yet loaded until it is set.
        /// </summary>
        private bool _isFilterLoaded = false;

        #region Mileos
        /// <summary>
        /// Definition of the object of type MapObjectDescription to delete list
        /// </summary>
        private List<Guid> _mapObjectToDelete = new List<Guid>();
        #endregion

        /// <summary>
        /// Null until a surface unit is resolved.
        /// </summary>
        private LookupUnit _surfaceLookupUnit;
        /// <summary>
        /// No initializer, so it is null until it is assigned. Callers must create the list before
        /// they add to it.
        /// </summary>
        private List<Guid> _secondaryPlotToUpdateIds;

        /// <summary>
        /// This static is built once when the type is initialized, from
        /// PVEntityTypeMap.Descriptions. Every instance of the module shares it.
        /// </summary>
        internal static readonly ObjectDescription<InputPlotModule> MapDescription =
            new ObjectDescription<InputPlotModule>(PVEntityTypeMap.Descriptions);

        #region Graph
        /// <summary>
        /// Null until it is assigned.
        /// </summary>
        private GraphManager _graphManager;
        #endregion Graph

        #region Diagnosis

        #region Phyto

        /// <summary>
        /// RightType for diagnosis command.
        /// </summary>
        private Rights.RightType _diagnosisCommandRightType;

        /// <summary>
        /// Last <see cref="BusinessResult"/> obtained from the diagnosis generation service.
        /// </summary>
        private BusinessResult _diagnosisBusinessResult;

        /// <summary>
        /// Last <see cref="BusinessResult"/> obtained from the diagnosis input generation service.
        /// </summary>
        private BusinessResult _inputDiagnosisBusinessResult;

        /// <summary>
        /// Collection of <see cref="BusinessResult"/> indentified by <see cref="Plot.Id"/> that was stored while the diagnosis was calculated.
        /// </summary>
        private Dictionary<Guid, BusinessResult> _dicMileosBRByPlot;

        #region DisplayDiagnosisColumnProperty
        /// <summary>
        /// Right to diagnosis column 
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, Rights.RightType> DisplayDiagnosisColumnProperty =
            PropertyDescription.ViewProperty<Rights.RightType>.Register<InputPlotModule>(nameof(DisplayDiagnosisColumn));
        #endregion DisplayDiagnosisColumnProperty

        #region DisplayActionDiagnosisColumnProperty
        /// <summary>
        /// Right to diagnosis column 
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, Rights.RightType> DisplayActionDiagnosisColumnProperty =
            PropertyDescription.ViewProperty<Rights.RightType>.Register<InputPlotModule>(nameof(DisplayActionDiagnosisColumn));
        #endregion DisplayActionDiagnosisColumnProperty

        #region PhytoDiagnosisCommand
        /// <summary>
        /// Diagnosis command
        /// </summary>
        public static new readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> PhytoDiagnosisCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(PhytoDiagnosisCommand));
        #endregion PhytoDiagnosisCommand

        #region FertiDiagnosisCommandProperty
        /// <summary>
        /// Diagnosis command
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> FertiDiagnosisCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(FertiDiagnosisCommand));
        #endregion

        /// <summary>
        /// Null until it is assigned.
        /// </summary>
        private Lanlavik.ServiceModel.ServiceProvider _serviceProvider;
        #endregion

        #region Specification
        #region DisplaySpecificationDiagnosisColumnProperty
        /// <summary>
        /// Right to specification diagnosis column 
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewValueProperty<InputPlotModule, Rights.RightType> DisplaySpecificationDiagnosisColumnProperty =
            ViewProperty<Rights.RightType>.Register<InputPlotModule>(nameof(DisplaySpecificationDiagnosisColumn));
        #endregion

        #region SpecificationDiagnosisCommandProperty
        /// <summary>
        /// Right to specification diagnosis command
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> SpecificationDiagnosisCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(SpecificationDiagnosisCommand));
        #endregion

        #region SpecificationDiagnosisAlertCommandProperty
        /// <summary>
        /// Right to specification diagnosis alert command
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> SpecificationDiagnosisAlertCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(SpecificationDiagnosisAlertCommand));
        #endregion

        #region CloseCurrentDiagnosisCommandProperty
        /// <summary>
        /// Right to specification close current diagnosis command
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> CloseCurrentDiagnosisCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(CloseCurrentDiagnosisCommand));
        #endregion

        #region CurrentDiagnosisProperty
        /// <summary>
        /// Current diagnosis
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewValueProperty<InputPlotModule, DiagnosisKind> CurrentDiagnosisProperty =
            ViewProperty<DiagnosisKind>.Register<InputPlotModule>(nameof(CurrentDiagnosis));
        #endregion

        #region HeaderDiagnosisColumnProperty
        /// <summary>
        /// Header of diagnosis column
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewValueProperty<InputPlotModule, string> HeaderDiagnosisColumnProperty =
            ViewProperty<string>.Register<InputPlotModule>(nameof(HeaderDiagnosisColumn));
        #endregion
        #endregion

        #region PAC
        /// <summary>
        /// Null until it is assigned. PAC diagnosis code must handle this unset state.
        /// </summary>
        private Rights.RightType _diagnosisPACCommandRightType;

        #region DiagnosisPACGeometryCommandProperty
        /// <summary>
        /// Diagnosis command
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> DiagnosisPACGeometryCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(DiagnosisPACGeometryCommand));
        #endregion

        #region DiagnosisPACDataCommandProperty
        /// <summary>
        /// Diagnosis command
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> DiagnosisPACDataCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(DiagnosisPACDataCommand));
        #endregion

        #endregion

        #region IFELS
        /// <summary>
        /// Collection of <see cref="BusinessResult"/> with diagnosis done identified by <see cref="Plot.Id"/> that was stored while the diagnosis was calculated.
        /// </summary>
        private Dictionary<Guid, BusinessResult> _dicDiagnosticBRByPlot;
        #endregion

        #region OAD

        #region ValidOADCommandProperty
        /// <summary>
        /// Valid operations command
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> ValidOADCommandProperty =
           ViewProperty<ICommand>.Register<InputPlotModule>(nameof(ValidOADCommand));
        #endregion ValidOADCommandProperty

        /// <summary>
        /// Plots concerned by the OAD diagnosis
        /// </summary>
        private List<PlotView> _oadDiagPlots = null;

        #region OADPortalCommandProperty
        /// <summary>
        /// Open OAD portal command
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> OADPortalCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(OADPortalCommand));
        #endregion

        #region ConsultOADCommandProperty
        /// <summary>
        /// Right to specification consult OAD 
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> ConsultOADCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(ConsultOADCommand));
        #endregion

        #endregion

        #region RSH
        /// <summary>
        /// Command to launch the RSH Update process.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> UpdateRSHCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(UpdateRSHCommand));

        #endregion
        #endregion Diagnosis

        /// <summary>
        /// The sort descriptions currently applied on the list.
        /// This object is externalized in order the module does not reference
        /// the current sort description in its state when closed.
        /// </summary>
        private System.ComponentModel.SortDescriptionCollection _currentSortDescriptions;

        #region DateFilterLabelProperty
        /// <summary>
        /// DateFilterLabel Property
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, String> DateFilterLabelProperty =
            PropertyDescription.ViewProperty<String>.Register<InputPlotModule>(nameof(DateFilterLabel));
        #endregion DateFilterLabelProperty

        #region HasToManyItemsProperty
        /// <summary>
        /// HasToManyItems Property
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, bool> HasToManyItemsProperty =
            PropertyDescription.ViewProperty<bool>.Register<InputPlotModule>(nameof(HasToManyItems));
        #endregion HasToManyItemsProperty

        #region ParcelsWithoutPlotLabelProperty

        /// <summary>
        /// ParcelsWithoutPlotLabel Property
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, String> ParcelsWithoutPlotLabelProperty =
            PropertyDescription.ViewProperty<String>.Register<InputPlotModule>(nameof(ParcelsWithoutPlotLabel));
        #endregion ParcelsWithoutPlotLabelProperty


        #region PlotAndIsletDomainCount


        /// <summary>
        /// PlotAndIsletDomainCount property.
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, int> PlotAndIsletDomainCountProperty =
            PropertyDescription.ViewProperty<int>.Register<InputPlotModule>(nameof(PlotAndIsletDomainCount));


        #endregion PlotAndIsletDomainCount


        #region UnfilteredPlotsCount
        /// <summary>UnfilteredPlotsCount Property</summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewValueProperty<InputPlotModule, Int32> UnfilteredPlotsCountProperty =
            ViewProperty<Int32>.Register<InputPlotModule>("UnfilteredPlotsCount");
        #endregion UnfilteredPlotsCountProperty

        #region ParcelsGenerationCommandProperty
        /// <summary>
        /// Command which launch generation of parcels.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> ParcelsGenerationCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>("ParcelsGenerationCommand");
        #endregion ParcelsGenerationCommandProperty

        #region Private Variables
        /// <summary>
        /// These current-plot references are all null until a plot becomes current. A null value
        /// means no plot of that kind is selected.
        /// </summary>
        private InputPlot.PlotView _currentMainOrSecondaryPlot;
        private InputPlot.PlotView _currentPreviousUndersownPlot;
        private InputPlot.PlotView _currentNextUndersownPlot;
        #endregion Private Variables

        #region TimeLineStartDateProperty
        /// <summary>
        /// TimeLineStartDateProperty Property
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, DateTime> TimeLineStartDateProperty =
            PropertyDescription.ViewProperty<DateTime>.Register<InputPlotModule>(nameof(TimeLineStartDate));
        #endregion TimeLineStartDateProperty

        #region TimeLineEndDateProperty
        /// <summary>
        /// TimeLineEndDateProperty Property
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, DateTime> TimeLineEndDateProperty =
            PropertyDescription.ViewProperty<DateTime>.Register<InputPlotModule>(nameof(TimeLineEndDate));
        #endregion TimeLineEndDateProperty

        #region DeleteSecondaryPlotRightTypeProperty
        /// <summary>
        /// DeleteSecondaryPlotRightType Property, to enable/disable the command.
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, Rights.RightType> DeleteSecondaryPlotRightTypeProperty =
            PropertyDescription.ViewProperty<Rights.RightType>.Register<InputPlotModule>(nameof(DeleteSecondaryPlotRightType));
        #endregion DeleteSecondaryPlotRightTypeProperty

        #region AddPreviousUndersownPlotRightTypeProperty
        /// <summary>
        /// AddPreviousUndersownPlotRightType Property, to enable/disable the command.
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, Rights.RightType> AddPreviousUndersownPlotRightTypeProperty =
           PropertyDescription.ViewProperty<Rights.RightType>.Register<InputPlotModule>(nameof(AddPreviousUndersownPlotRightType));
        #endregion AddPreviousUndersownPlotRightTypeProperty

        #region CurrentPlotsProperty
        /// <summary>
        /// CurrentPlots Property
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, ExtendedListCollectionView> CurrentPlotsProperty =
            ViewProperty<ExtendedListCollectionView>.Register<InputPlotModule>(nameof(CurrentPlots));
        #endregion CurrentPlotsProperty

        #region CurrentMainAndSecondaryPlotsProperty
        /// <summary>
        /// CurrentMainAndSecondaryPlots Property
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, ExtendedListCollectionView> CurrentMainAndSecondaryPlotsProperty =
            ViewProperty<ExtendedListCollectionView>.Register<InputPlotModule>(nameof(CurrentMainAndSecondaryPlots));
        #endregion CurrentMainAndSecondaryPlotsProperty

        #region AddSecondaryPlotCommandProperty
        /// <summary>
        /// Add Secondary Plot Command.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> AddSecondaryPlotCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(AddSecondaryPlotCommand));
        #endregion AddSecondaryPlotCommandProperty

        #region AddPreviousUndersownPlotCommandProperty
        /// <summary>
        /// Add previous undersown Plot Command.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> AddPreviousUndersownPlotCommandProperty =
           ViewProperty<ICommand>.Register<InputPlotModule>(nameof(AddPreviousUndersownPlotCommand));
        #endregion AddPreviousUndersownPlotCommandProperty

        #region DeleteSecondaryPlotCommandProperty
        /// <summary>
        /// Delete Secondary Plot Command.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> DeleteSecondaryPlotCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(DeleteSecondaryPlotCommand));
        #endregion DeleteSecondaryPlotCommandProperty

        #region DisplayFertiCeilingInfoCommandProperty
        /// <summary>
        /// Command used to display Fertilizing information.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> DisplayFertiCeilingInfoCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(DisplayFertiCeilingInfoCommand));
        #endregion DisplayFertiCeilingInfoCommandProperty

        #region MergePlantedGrapeCommandProperty
        /// <summary>
        /// Command used to merge plot with planted grape.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> MergePlantedGrapeCommandProperty =
           ViewProperty<ICommand>.Register<InputPlotModule>(nameof(MergePlantedGrapeCommand));
        #endregion MergePlantedGrapeCommandProperty

        #region CutPlantedGrapeCommandProperty
        /// <summary>
        /// Command used to cut plot with planted grape.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> CutPlantedGrapeCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(CutPlantedGrapeCommand));
        #endregion CutPlantedGrapeCommandProperty

        #region UpdatePlantedGrapeCommandProperty
        /// <summary>
        /// Command to manage update of plots with planted grape.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> UpdatePlantedGrapeCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(UpdatePlantedGrapeCommand));
        #endregion UpdatePlantedGrapeCommandProperty

        #region CropHeaderProperty
        /// <summary>
        /// CropHeader Property : Header for the crop (combobox and View).
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, String> CropHeaderProperty =
            PropertyDescription.ViewProperty<String>.Register<InputPlotModule>(nameof(CropHeader));
        #endregion CropHeaderProperty

        #region PreviousCropHeaderProperty
        /// <summary>
        /// PreviousCropHeader Property : Header for the previous crop (combobox and View).
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, String> PreviousCropHeaderProperty =
            PropertyDescription.ViewProperty<String>.Register<InputPlotModule>(nameof(PreviousCropHeader));
        #endregion PreviousCropHeaderProperty

        #region PenultimateCropHeaderProperty
        /// <summary>
        /// PenultimateCropHeader Property : Header for the Penultimate crop (combobox and View).
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, String> PenultimateCropHeaderProperty =
            PropertyDescription.ViewProperty<String>.Register<InputPlotModule>(nameof(PenultimateCropHeader));
        #endregion PenultimateCropHeaderProperty

        #region PrePenultimateCropHeaderProperty
        /// <summary>
        /// PrePenultimateCropHeader Property : Header for the Pre-Penultimate crop (combobox and View).
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, String> PrePenultimateCropHeaderProperty =
            PropertyDescription.ViewProperty<String>.Register<InputPlotModule>(nameof(PrePenultimateCropHeader));
        #endregion PrePenultimateCropHeaderProperty

        #region N4CropHeaderProperty
        /// <summary>
        /// N4CropHeader Property : Header for the N4 crop (combobox and View).
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, String> N4CropHeaderProperty =
            PropertyDescription.ViewProperty<String>.Register<InputPlotModule>(nameof(N4CropHeader));
        #endregion N4CropHeaderProperty

        #region N5CropHeaderProperty
        /// <summary>
        /// N5CropHeader Property : Header for the N5 crop (combobox and View).
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, String> N5CropHeaderProperty =
            PropertyDescription.ViewProperty<String>.Register<InputPlotModule>(nameof(N5CropHeader));
        #endregion N5CropHeaderProperty

        #region N6CropHeaderProperty
        /// <summary>
        /// N6CropHeader Property : Header for the N6 crop (combobox and View).
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, String> N6CropHeaderProperty =
            PropertyDescription.ViewProperty<String>.Register<InputPlotModule>(nameof(N6CropHeader));
        #endregion N6CropHeaderProperty

        #region N7CropHeaderProperty
        /// <summary>
        /// N7CropHeader Property : Header for the N7 crop (combobox and View).
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, String> N7CropHeaderProperty =
            PropertyDescription.ViewProperty<String>.Register<InputPlotModule>(nameof(N7CropHeader));
        #endregion N7CropHeaderProperty

        #region N8CropHeaderProperty
        /// <summary>
        /// N8CropHeader Property : Header for the N8 crop (combobox and View).
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, String> N8CropHeaderProperty =
            PropertyDescription.ViewProperty<String>.Register<InputPlotModule>(nameof(N8CropHeader));
        #endregion N8CropHeaderProperty

        /// <summary>
        /// Holds <see cref="SPEKind"/>.
        /// </summary>
        private Common.Parcels.Plot.SPEKindCollection _sPEKinds;

        #region SPEZNTRightTypeProperty
        /// <summary>
        /// Right Type for SPE ou ZNT tab.
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, Rights.RightType> SPEZNTRightTypeProperty =
            PropertyDescription.ViewProperty<Rights.RightType>.Register<InputPlotModule>(nameof(SPEZNTRightType));
        #endregion SPEZNTRightTypeProperty

        #region SPERightTypeProperty
        /// <summary>
        /// Right Type for SPE tab.
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, Rights.RightType> SPERightTypeProperty =
            PropertyDescription.ViewProperty<Rights.RightType>.Register<InputPlotModule>(nameof(SPERightType));
        #endregion SPERightTypeProperty

        #region ZNTVisibilityProperty
        /// <summary>
        /// Visibility for the ZNT information on the left.
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, Visibility> ZNTVisibilityProperty =
            PropertyDescription.ViewProperty<Visibility>.Register<InputPlotModule>(nameof(ZNTVisibility));
        #endregion ZNTVisibilityProperty

        #region ZNTReductionVisibilityProperty
        /// <summary>
        /// Visbility for the ZNTReduction.
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, Visibility> ZNTReductionVisibilityProperty =
            PropertyDescription.ViewProperty<Visibility>.Register<InputPlotModule>(nameof(ZNTReductionVisibility));
        #endregion ZNTReductionVisibilityProperty

        #region SPEManureRightTypeProperty
        /// <summary>
        /// Right Type for SPE Manure tab.
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, Rights.RightType> SPEManureRightTypeProperty =
            PropertyDescription.ViewProperty<Rights.RightType>.Register<InputPlotModule>(nameof(SPEManureRightType));
        #endregion SPEManureRightTypeProperty

        #region SPELiquidManureRightTypeProperty
        /// <summary>
        /// Right Type for SPE Liquid Manure tab.
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, Rights.RightType> SPELiquidManureRightTypeProperty =
            PropertyDescription.ViewProperty<Rights.RightType>.Register<InputPlotModule>(nameof(SPELiquidManureRightType));
        #endregion SPELiquidManureRightTypeProperty

        #region SPEOtherRightTypeProperty
        /// <summary>
        /// Right Type for SPE Other tab.
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, Rights.RightType> SPEOtherRightTypeProperty =
            PropertyDescription.ViewProperty<Rights.RightType>.Register<InputPlotModule>(nameof(SPEOtherRightType));
        #endregion SPEOtherRightTypeProperty

        #region ExcludedSPEManureRightTypeProperty
        /// <summary>
        /// Right Type for excluded SPE Manure tab.
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, Rights.RightType> ExcludedSPEManureRightTypeProperty =
            PropertyDescription.ViewProperty<Rights.RightType>.Register<InputPlotModule>(nameof(ExcludedSPEManureRightType));
        #endregion ExcludedSPEManureRightTypeProperty

        #region ExcludedSPELiquidManureRightTypeProperty
        /// <summary>
        /// Right Type for excluded SPE Liquid Manure tab.
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, Rights.RightType> ExcludedSPELiquidManureRightTypeProperty =
            PropertyDescription.ViewProperty<Rights.RightType>.Register<InputPlotModule>(nameof(ExcludedSPELiquidManureRightType));
        #endregion ExcludedSPELiquidManureRightTypeProperty

        #region ExcludedSPEOtherRightTypeProperty
        /// <summary>
        /// Right Type for excluded SPE Other tab.
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, Rights.RightType> ExcludedSPEOtherRightTypeProperty =
            PropertyDescription.ViewProperty<Rights.RightType>.Register<InputPlotModule>(nameof(ExcludedSPEOtherRightType));
        #endregion ExcludedSPEOtherRightTypeProperty

        #region SPEZNTLabelProperty
        /// <summary>
        /// Label for the SPE or ZNT tab.
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, string> SPEZNTLabelProperty =
            ViewProperty<string>.Register<InputPlotModule>(nameof(SPEZNTLabel));
        #endregion

        /// <summary>
        /// Flag to limit recalculation when updating MapObject surfaces and lengths.
        /// </summary>
        private bool _updatingMapObjectSurfacesLengths;

        /// <summary>
        /// The unit and format used for cadastral plot surfaces. Both are null until they are
        /// assigned.
        /// </summary>
        private LookupUnit _cadastralPlotSurfaceLookupUnit;
        private string _cadastralPlotSurfaceFormat;

        /// <summary>
        /// Parcel Checking rigth type.
        /// </summary>
        private Rights.RightType _intraPlotDataSourceRightType;

        /// <summary>
        /// Right type on the DescriptionSynthesisProperty
        /// </summary>
        private Rights.RightType _descriptionSynthesisRightType;

        /// <summary>
        /// Action Filters Settings of the User.
        /// </summary>
        private ActionFilterSettings _actionFilterSettings;

        /// <summary>
        /// Right type overriding the harvest operation.
        /// </summary>
        private Rights.RightType _harvestOperationOverrideRightType;


        #region ActionStartingDateHeaderProperty
        /// <summary>
        /// ActionStartingDateHeaderProperty Property Identifier
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, string> ActionStartingDateHeaderProperty =
            PropertyDescription.ViewProperty<string>.Register<InputPlotModule>(nameof(ActionStartingDateHeader));
        #endregion

        #region EndingDateActionRightTypeProperty

        /// <summary>
        /// EndingDateActionRightTypeProperty Property Identifier
        /// </summary>
        public static readonly PropertyDescription.ViewValueProperty<ListOfEntities<Plot>, InputPlotModule, Rights.RightType> EndingDateActionRightTypeProperty =
            PropertyDescription.ViewProperty<Rights.RightType>.Register<InputPlotModule>(nameof(EndingDateActionRightType));

        #endregion EndingDateActionRightTypeProperty

        /// <summary>
        /// Null until a format string is assigned.
        /// </summary>
        private String _plantedGrapeSurfaceFormat;

        #region AddActionCommandProperty
        /// <summary>
        /// Add action command.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> AddActionCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(AddActionCommand));
        #endregion AddActionCommandProperty

        #region UpdateActionCommandProperty
        /// <summary>
        /// Update action command.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> UpdateActionCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(UpdateActionCommand));
        #endregion UpdateActionCommandProperty

        #region DuplicateActionCommandProperty
        /// <summary>
        /// Duplicate action command.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> DuplicateActionCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(DuplicateActionCommand));
        #endregion DuplicateActionCommandProperty

        #region SplitActionCommandProperty
        /// <summary>
        /// Split Action command.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> SplitActionCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(SplitActionCommand));
        #endregion SplitActionCommandProperty

        /// <summary>
        /// Identifier of the action to add when duplicating action.
        /// </summary>
        private Guid? _currentActionId;

        #region AmountKindProperty
        /// <summary>
        /// AmountKind Property
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewValueProperty<InputPlotModule, Common.Parcels.Plot.Synthesis.AmountKind> AmountKindProperty =
            ViewProperty<Common.Parcels.Plot.Synthesis.AmountKind>.Register<InputPlotModule>(nameof(AmountKind));
        #endregion AmountKindProperty

        /// <summary>
        /// Flag to indicate if the plot merge is in progress.
        /// </summary>
        private bool _isInMergeMode;

        #region Description
        /// <summary>
        /// Built when the instance is created, so AppData.Current and its Rights must already be
        /// set up before this module is constructed. The second argument passed to Right is true;
        /// every grouped-plot right below is built the same way.
        /// </summary>
        private Rights.RightType _groupedPlotDescriptionRightType = new Rights.RightType(AppData.Current.Rights, new Rights.Right(Resources.GROUPEDPLOTDESCRIPTIONRIGHTTYPE, true));
        #endregion

        #region MainCrop
        /// <summary>
        /// Uses the same pattern as the description right: it reads AppData.Current.Rights at
        /// construction and takes its key from the resources. Keep each resource key distinct, so
        /// that each grouped-plot section can be granted on its own.
        /// </summary>
        private Rights.RightType _groupedPlotMainCropRightType = new Rights.RightType(AppData.Current.Rights, new Rights.Right(Resources.GROUPEDPLOTMAINCROPRIGHTTYPE, true));
        #endregion

        #region PrevUndersownCrop
        /// <summary>
        /// Right for the previous undersown crop section of the grouped plot input. It is evaluated
        /// against AppData.Current.Rights when the module is created.
        /// </summary>
        private Rights.RightType _groupedPlotPrevUndersownCropRightType = new Rights.RightType(AppData.Current.Rights, new Rights.Right(Resources.GROUPEDPLOTPREVUNDERSOWNCROPRIGHTTYPE, true));
        #endregion

        #region NextCropOverride
        /// <summary>
        /// Right for overriding the next crop in the grouped plot input. It is created with the
        /// instance, like the other grouped-plot rights.
        /// </summary>
        private Rights.RightType _groupedPlotNextCropOverrideRightType = new Rights.RightType(AppData.Current.Rights, new Rights.Right(Resources.GROUPEDPLOTNEXTCROPOVERRIDERIGHTTYPE, true));
        #endregion NextCropOverride

        #region Secondary Crop
        /// <summary>
        /// Right for the secondary crop section of the grouped plot input.
        /// </summary>
        private Rights.RightType _groupedPlotSecondaryCropRightType = new Rights.RightType(AppData.Current.Rights, new Rights.Right(Resources.GROUPEDPLOTSECONDARYCROPRIGHTTYPE, true));
        #endregion

        #region CuadernoDeCampo
        /// <summary>
        /// Right for the Cuaderno de campo section of the grouped plot input.
        /// </summary>
        private Rights.RightType _groupedPlotCuadernoDeCampoRightType = new Rights.RightType(AppData.Current.Rights, new Rights.Right(Resources.GROUPEDPLOTCUADERNODECAMPORIGHTTYPE, true));
        #endregion Cuaderno de campo

        #region FarmBook
        /// <summary>
        /// Right for the farm book section of the grouped plot input.
        /// </summary>
        private Rights.RightType _groupedPlotFarmBookRightType = new Rights.RightType(AppData.Current.Rights, new Rights.Right(Resources.GROUPEDPLOTFARMBOOKRIGHTTYPE, true));
        #endregion

        #region FertiCeiling
        /// <summary>
        /// Right for the fertilizing ceiling section of the grouped plot input.
        /// </summary>
        private Rights.RightType _groupedPlotFertiCeilingRightType = new Rights.RightType(AppData.Current.Rights, new Rights.Right(Resources.GROUPEDPLOTFERTICEILINGRIGHTTYPE, true));
        #endregion

        #region AdditionalInfo
        /// <summary>
        /// Right for the additional information section of the grouped plot input.
        /// </summary>
        private Rights.RightType _groupedPlotAdditionalInfoRightType = new Rights.RightType(AppData.Current.Rights, new Rights.Right(Resources.GROUPEDPLOTADDITIONALINFORIGHTTYPE, true));
        #endregion

        #region Soil
        /// <summary>
        /// Right for the soil section of the grouped plot input.
        /// </summary>
        private Rights.RightType _groupedPlotSoilRightType = new Rights.RightType(AppData.Current.Rights, new Rights.Right(Resources.GROUPEDPLOTSOILRIGHTTYPE, true));
        #endregion

        #region Mileos

        /// <summary>
        /// Right for the Mileos section of the grouped plot input.
        /// </summary>
        private Rights.RightType _groupedPlotMileosRightType = new Rights.RightType(AppData.Current.Rights, new Rights.Right(Resources.GROUPEDPLOTMILEOSRIGHTTYPE, true));

        #endregion Mileos       
        
        #region UpdateRSHOverride
        /// <summary>
        /// Right for overriding the RSH update in the grouped plot input.
        /// </summary>
        private Rights.RightType _groupedPlotUpdateRSHOverrideRightType = new Rights.RightType(AppData.Current.Rights, new Rights.Right(Resources.GROUPEDPLOTUPDATERSHOVERRIDERIGHTTYPE, true));
        #endregion  

        #region to input the grouped plots
        /// <summary>
        /// Registered through nameof, so renaming InputGroupedPlotCommand renames the registered
        /// property as well. Bindings that use the old literal name would then stop resolving.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> InputGroupedPlotCommandProperty = ViewProperty<ICommand>.Register<InputPlotModule>(nameof(InputGroupedPlotCommand));
        #endregion to input the grouped plots

        /// <summary>
        /// Spreading surface helperisntance.
        /// </summary>
        private SpeSpreadingSurface _speSpreadingSurface;

        /// <summary>
        /// A cache on current ZNT calculation for now until ZNT will be manage as actions (as SPE).
        /// </summary>
        private ZntSpreadingSurface _zntSpreadingSurface;

        /// <summary>
        /// No initializer, so it is null until it is assigned. It must be created before any
        /// changes are queued on it.
        /// </summary>
        private List<PlotChange> _changesToApplyAfterSave;

        #region ActionGenerationCommandProperty
        /// <summary>
        /// Internal ActionGeneration Command.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> ActionGenerationCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(ActionGenerationCommand));
        #endregion ActionGenerationCommandProperty

        /// <summary>
        /// Rigth Of the specification to create the action when there is an action generation specification
        /// </summary>
        private Rights.RightType _actionGenerationOverrideRightType;

        #region SNASubstractCommandProperty
        /// <summary>
        /// The command used to Subscract the current SNA value for the selected actions.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> SNASubstractCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(SNASubstractCommand));
        #endregion SNASubstractCommandProperty

        #region PlotOverlapCorrectCommandProperty
        /// <summary>
        /// The command used to correct a plot overlap.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> PlotOverlapCorrectCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(PlotOverlapCorrectCommand));
        #endregion PlotOverlapCorrectCommandProperty

        #region AssociatePreviousPlotsCommandProperty
        /// <summary>
        /// The command used to associate Previous undersown plots.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> AssociatePreviousPlotsCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(AssociatePreviousPlotsCommand));
        #endregion AssociatePreviousPlotsCommandProperty

        #region PlotIsletExtensionCommandProperty
        /// <summary>
        /// The command used to extend the related islet of a plot.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> PlotIsletExtensionCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(PlotIsletExtensionCommand));
        #endregion PlotIsletExtensionCommandProperty

        #region Binding
        /// <summary>
        /// These three grouped-plot rights have no initializer, so they stay null until they are
        /// assigned. Code that reads them must not assume they exist the way the rights built at
        /// construction do.
        /// </summary>
        private Rights.RightType _groupedPlotPACRightType;
        private Rights.RightType _groupedPlotPERRightType;
        private Rights.RightType _groupedPlotSpecificationRightType;
        #endregion

        #region Open Action Diary Command
        /// <summary>
        /// Open action diary command.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> OpenActionDiaryCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(OpenActionDiaryCommand));
        #endregion

        #region Cockpit
        #region PlotCockpitCommandProperty
        /// <summary>
        /// Plot cockpit command.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> PlotCockpitCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(PlotCockpitCommand));
        #endregion PlotCockpitCommandProperty

        #region PERCockpitCommandProperty
        /// <summary>
        /// PER cockpit command.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> PERCockpitCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(PERCockpitCommand));
        #endregion PERCockpitCommandProperty

        #region LoadObjectiveYieldCalculatorCommandProperty
        /// <summary>
        /// LoadObjectiveYieldCalculator command.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> LoadObjectiveYieldCalculatorCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(LoadObjectiveYieldCalculatorCommand));
        #endregion LoadObjectiveYieldCalculatorCommandProperty

        #region GetCorrectedRemainsInfoCommandProperty
        /// <summary>
        /// GetCorrectedRemainsInfo command.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> GetCorrectedRemainsInfoCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(GetCorrectedRemainsInfoCommand));
        #endregion GetCorrectedRemainsInfoCommandProperty
        #endregion

        #region Filter nomodified action.

        #region FilterByDateCommandProperty
        /// <summary>
        /// FilterByDate command.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> FilterByDateCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(FilterByDateCommand));
        #endregion FilterByDateCommandProperty

        #region ExportProphylCommandProperty
        /// <summary>
        /// ExportProphyl command.
        /// </summary>
        public static readonly ViewBase<ListOfEntities<Plot>>.ViewCommandProperty<InputPlotModule> ExportProphylCommandProperty =
            ViewProperty<ICommand>.Register<InputPlotModule>(nameof(ExportProphylCommand));
        #endregion ExportProphylCommandProperty

        #endregion
    }
}
