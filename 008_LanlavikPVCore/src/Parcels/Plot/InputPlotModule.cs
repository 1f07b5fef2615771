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





        /// <summary>
        /// Null until it is assigned.
        /// </summary>
        private Lanlavik.ServiceModel.ServiceProvider _serviceProvider;
        #endregion


        #region PAC
        /// <summary>
        /// Null until it is assigned. PAC diagnosis code must handle this unset state.
        /// </summary>
        private Rights.RightType _diagnosisPACCommandRightType;



        #endregion

        #region IFELS
        /// <summary>
        /// Collection of <see cref="BusinessResult"/> with diagnosis done identified by <see cref="Plot.Id"/> that was stored while the diagnosis was calculated.
        /// </summary>
        private Dictionary<Guid, BusinessResult> _dicDiagnosticBRByPlot;
        #endregion

        #region OAD


        /// <summary>
        /// Plots concerned by the OAD diagnosis
        /// </summary>
        private List<PlotView> _oadDiagPlots = null;



        #endregion

        #endregion Diagnosis

        /// <summary>
        /// The sort descriptions currently applied on the list.
        /// This object is externalized in order the module does not reference
        /// the current sort description in its state when closed.
        /// </summary>
        private System.ComponentModel.SortDescriptionCollection _currentSortDescriptions;









        #region Private Variables
        /// <summary>
        /// These current-plot references are all null until a plot becomes current. A null value
        /// means no plot of that kind is selected.
        /// </summary>
        private InputPlot.PlotView _currentMainOrSecondaryPlot;
        private InputPlot.PlotView _currentPreviousUndersownPlot;
        private InputPlot.PlotView _currentNextUndersownPlot;
        #endregion Private Variables























        /// <summary>
        /// Holds <see cref="SPEKind"/>.
        /// </summary>
        private Common.Parcels.Plot.SPEKindCollection _sPEKinds;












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




        /// <summary>
        /// Null until a format string is assigned.
        /// </summary>
        private String _plantedGrapeSurfaceFormat;





        /// <summary>
        /// Identifier of the action to add when duplicating action.
        /// </summary>
        private Guid? _currentActionId;


        /// <summary>
        /// Flag to indicate if the plot merge is in progress.
        /// </summary>
        private bool _isInMergeMode;

        #region Description
        /// <summary>
        /// Right for the description section of the grouped plot input (the grouped-plot rights below are
        /// the values of the module's GroupedPlot...OverrideRightType properties).
        /// </summary>
        private Rights.RightType _groupedPlotDescriptionRightType;
        #endregion

        #region MainCrop
        /// <summary>
        /// Right for the main crop section of the grouped plot input.
        /// </summary>
        private Rights.RightType _groupedPlotMainCropRightType;
        #endregion

        #region PrevUndersownCrop
        /// <summary>
        /// Right for the previous undersown crop section of the grouped plot input.
        /// </summary>
        private Rights.RightType _groupedPlotPrevUndersownCropRightType;
        #endregion

        #region NextCropOverride
        /// <summary>
        /// Right for overriding the next crop in the grouped plot input.
        /// </summary>
        private Rights.RightType _groupedPlotNextCropOverrideRightType;
        #endregion NextCropOverride

        #region Secondary Crop
        /// <summary>
        /// Right for the secondary crop section of the grouped plot input.
        /// </summary>
        private Rights.RightType _groupedPlotSecondaryCropRightType;
        #endregion

        #region CuadernoDeCampo
        /// <summary>
        /// Right for the Cuaderno de campo section of the grouped plot input.
        /// </summary>
        private Rights.RightType _groupedPlotCuadernoDeCampoRightType;
        #endregion Cuaderno de campo

        #region FarmBook
        /// <summary>
        /// Right for the farm book section of the grouped plot input.
        /// </summary>
        private Rights.RightType _groupedPlotFarmBookRightType;
        #endregion

        #region FertiCeiling
        /// <summary>
        /// Right for the fertilizing ceiling section of the grouped plot input.
        /// </summary>
        private Rights.RightType _groupedPlotFertiCeilingRightType;
        #endregion

        #region AdditionalInfo
        /// <summary>
        /// Right for the additional information section of the grouped plot input.
        /// </summary>
        private Rights.RightType _groupedPlotAdditionalInfoRightType;
        #endregion

        #region Soil
        /// <summary>
        /// Right for the soil section of the grouped plot input.
        /// </summary>
        private Rights.RightType _groupedPlotSoilRightType;
        #endregion

        #region Mileos

        /// <summary>
        /// Right for the Mileos section of the grouped plot input.
        /// </summary>
        private Rights.RightType _groupedPlotMileosRightType;

        #endregion Mileos       
        
        #region UpdateRSHOverride
        /// <summary>
        /// Right for overriding the RSH update in the grouped plot input.
        /// </summary>
        private Rights.RightType _groupedPlotUpdateRSHOverrideRightType;
        #endregion  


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


        /// <summary>
        /// Rigth Of the specification to create the action when there is an action generation specification
        /// </summary>
        private Rights.RightType _actionGenerationOverrideRightType;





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



    }
}
