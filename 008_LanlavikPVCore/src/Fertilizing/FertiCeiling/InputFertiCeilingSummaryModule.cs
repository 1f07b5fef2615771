/*
 * Backs a read-only list of FertiCeiling summaries. LoadData asks IInputFertiCeilingService for
 * the summaries matching FertiCeilingParameters, preloads the ceiling, plot and calculation-mode
 * lookups they need, then builds the labels and fills CurrentEntities sorted by ceiling name.
 * FertiCeilingParameters must be set before LoadData is called, and the form's Loaded handler
 * assigns it just before that call. CalcLabels reads the action status and first plot from those
 * same parameters. SurfaceLookupUnit caches the surface unit after it is first resolved. FormTitle
 * and IntakeDoseLabel are stored through view value properties so the form can bind to them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.ComponentModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing.FertiCeiling;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Action;

namespace Lanlavik.PV.Core.Fertilizing.FertiCeiling
{
    /// <summary>
    /// Input FertiCeiling summary module
    /// </summary>
    public class InputFertiCeilingSummaryModule : UIListModule<FertiCeilingSummary, InputFertiCeilingSummary.FertiCeilingSummaryView>
    {
        /// <summary>
        /// FormTitle property
        /// </summary>
        public static readonly ViewValueProperty<InputFertiCeilingSummaryModule, string> FormTitleProperty =
            new ViewValueProperty<InputFertiCeilingSummaryModule, string>("FormTitle");

        /// <summary>
        /// IntakeDoseLabel property
        /// </summary>
        public static readonly ViewValueProperty<InputFertiCeilingSummaryModule, string> IntakeDoseLabelProperty =
            new ViewValueProperty<InputFertiCeilingSummaryModule, string>("IntakeDoseLabel");

        /// <summary>
        /// Surface unit
        /// </summary>
        private LookupUnit _surfaceLookupUnit;

        /// <summary>
        /// Gets or sets the form title.
        /// </summary>
        public string FormTitle
        {
            // The value lives in FormTitleProperty rather than in a field; CalcLabels and the
            // empty-result branch of LoadData write it.
            get { return GetValue(FormTitleProperty); }
            set { SetValue(FormTitleProperty, value); }
        }

        /// <summary>
        /// Gets or sets the Intake dose label.
        /// </summary>
        public string IntakeDoseLabel
        {
            // Written only by CalcLabels, so it keeps its previous value when LoadData finds no
            // summaries.
            get { return GetValue(IntakeDoseLabelProperty); }
            set { SetValue(IntakeDoseLabelProperty, value); }
        }

        /// <summary>
        /// FertiCeiling parameters
        /// </summary>
        public FertiCeilingParameters FertiCeilingParameters { get; set; }

        /// <summary>
        /// Gets the unit settings.
        /// </summary>
        public UnitSettings UnitSettings => SettingsManager.GetSettings<UnitSettings>();

        /// <summary>
        /// Gets surface lookup unit.
        /// </summary>
        public LookupUnit SurfaceLookupUnit
        {
            get
            {
                // Resolved once and then cached; while UnitSettings is null the getter returns
                // null and tries again on the next read. The unit id comes from the first
                // PlotKindSurfaceUnitCollection entry whose PlotKindId is 1, and First throws
                // InvalidOperationException if no such entry exists.
                if (_surfaceLookupUnit == null && UnitSettings != null)
                {
                    // Current surface unit for selected Plot kind
                    var selectedSurfaceUnitId = UnitSettings.PlotKindSurfaceUnitCollection.Where(plotKindUnit => plotKindUnit.PlotKindId == 1).Select(plotKindUnit => plotKindUnit.UnitId).First();
                    // The unit entity is fetched by id through LookupUnitDataProvider, using its
                    // ApplicationDescription, and kept in _surfaceLookupUnit.
                    _surfaceLookupUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(selectedSurfaceUnitId);
                }

                return _surfaceLookupUnit;
            }
        }

        /// <summary>
        /// Initializes a new instance of InputFertiCeilingSummaryModule.
        /// </summary>
        public InputFertiCeilingSummaryModule()
            : base(UIModuleBaseOptions.ReadOnly, UIModuleBaseOptions.ReadOnly)
        {
        }

        /// <summary>
        /// Calc Labels
        /// </summary>
        /// <param name="actionStatus">action Status</param>
        private void CalcLabels(ActionStatuses actionStatus)
        {
            // Stays empty when the status carries none of the three flags tested below.
            string intakeDoseLabel = string.Empty;
            // Flags are tested in the order Advised, Planned, Realized, and the first match wins,
            // so a status with both Planned and Realized set gets the planned text.
            if (actionStatus.HasFlag(ActionStatuses.Advised))
            {
                intakeDoseLabel = ApplicationResources.Instance.GetString("Core.Fertilizing.FertiCeiling.InputFertiCeilingSummaryForm.AdvisedFormTitle");
            }
            else if (actionStatus.HasFlag(ActionStatuses.Planned))
            {
                intakeDoseLabel = ApplicationResources.Instance.GetString("Core.Fertilizing.FertiCeiling.InputFertiCeilingSummaryForm.PlannedFormTitle");
            }
            else if (actionStatus.HasFlag(ActionStatuses.Realized))
            {
                intakeDoseLabel = ApplicationResources.Instance.GetString("Core.Fertilizing.FertiCeiling.InputFertiCeilingSummaryForm.RealizedFormTitle");
            }

            IntakeDoseLabel = intakeDoseLabel;

            // This default title is kept when no plot ids are given or the first plot is not
            // found; otherwise it becomes the first argument of the formatted title.
            string formTitle = ApplicationResources.Instance.GetString("Core.Fertilizing.FertiCeiling.InputFertiCeilingSummaryForm.FertiCeiling");
            // Only the first plot id feeds the title, even when the parameters hold several plots.
            if (FertiCeilingParameters != null && FertiCeilingParameters.PlotIds != null && FertiCeilingParameters.PlotIds.Any())
            {
                // This runs after InitializeLookups has requested the same plot ids through the
                // loading manager.
                LookupPlot selectedLookupPlot = InstanceFor<LookupPlotDataProvider>(LookupPlotDataProvider.Description)
                                                                 .GetEntity(FertiCeilingParameters.PlotIds.First());

                if (selectedLookupPlot != null)
                {
                    string surface = null;
                    string surfaceUnit = null;
                    // Without a surface unit, both surface and unit are passed to the resource
                    // format as null.
                    if (SurfaceLookupUnit != null)
                    {
                        // The number format is derived from UnitSettings for the Plot surface
                        // kind, so the displayed precision follows those settings.
                        string format = ParcelRule.SurfaceFormat(UnitSettings, PlotKindSurfaceUnitType.Plot, false);
                        // Formatted with the current culture, so the decimal separator follows the
                        // UI locale.
                        surface = selectedLookupPlot.Surface.ToString(format, System.Globalization.CultureInfo.CurrentCulture);
                        surfaceUnit = SurfaceLookupUnit.Symbol;
                    }

                    // The FormTitle resource receives five arguments in this order: default title,
                    // plot name, crop name, surface, unit symbol.
                    formTitle = ApplicationResources.Instance.GetString("Core.Fertilizing.FertiCeiling.InputFertiCeilingSummaryForm.FormTitle",
                                                                        formTitle,
                                                                        selectedLookupPlot.Name,
                                                                        selectedLookupPlot.CropName,
                                                                        surface,
                                                                        surfaceUnit);
                }
            }

            FormTitle = formTitle;
        }
        
        /// <summary>
        /// Load data
        /// </summary>
        public bool LoadData()
        {
            // The service is called with FertiCeilingParameters as given. A failed result skips
            // all later work, and LoadData returns false.
            BusinessResult<FertiCeilingSummaryCollection> fertiCeilingSummaryResult = ServiceProviderHelper<IInputFertiCeilingService>.Instance.LoadFertiCeilingSummaries(FertiCeilingParameters);

            if (fertiCeilingSummaryResult.IsSuccess)
            {
                // A null or empty collection still counts as success. Only the plain title is set,
                // IntakeDoseLabel keeps its old value, and CurrentEntities is not reloaded.
                if (fertiCeilingSummaryResult.Value != null && fertiCeilingSummaryResult.Value.Any())
                {
                    // Initialize Lookups
                    fertiCeilingSummaryResult.Merge(InitializeLookups(fertiCeilingSummaryResult.Value));

                    // Checked again after merging in the lookup result, so labels and the list are
                    // filled only while the merged result is still successful.
                    if (fertiCeilingSummaryResult.IsSuccess)
                    {
                        // Labels are computed after the lookups, so the plot used in the title has
                        // already been requested. This reads ActionStatus from
                        // FertiCeilingParameters.
                        CalcLabels(FertiCeilingParameters.ActionStatus);

                        // The summaries are copied into a new collection ordered by
                        // FertiCeiling.Name before loading; for example, ceilings named B, A, C
                        // are listed as A, B, C.
                        CurrentEntities.LoadFrom(new FertiCeilingSummaryCollection(fertiCeilingSummaryResult.Value.OrderBy(item => item.FertiCeiling.Name)));
                    }
                }
                else
                {
                    FormTitle = ApplicationResources.Instance.GetString("Core.Fertilizing.FertiCeiling.InputFertiCeilingSummaryForm.FertiCeiling");
                }
            }

            // Reflects the service result together with any merged lookup outcome.
            return fertiCeilingSummaryResult.IsSuccess;
        }

        /// <summary>
        /// Initializes the lookups.
        /// </summary>
        /// <param name="fertiCeilingSummaries">fertiCeiling Summaries</param>
        /// <returns>Lookups initialization result</returns>
        private BusinessResult InitializeLookups(FertiCeilingSummaryCollection fertiCeilingSummaries)
        {
            // Returned as created when there are no summaries, so no loading is attempted.
            BusinessResult result = new BusinessResult();

            if (fertiCeilingSummaries != null && fertiCeilingSummaries.Any())
            {
                // The sets drop duplicate ids, so each ceiling or plot is requested once even when
                // several summaries or parameters repeat it.
                HashSet<Guid> fertiCeilingIds = new HashSet<Guid>();
                HashSet<Guid> plotIds = new HashSet<Guid>();

                // prepare fertiCeilingSummary
                foreach (FertiCeilingSummary fertiCeilingSummary in fertiCeilingSummaries)
                {
                    // Each summary needs a non-null FertiCeiling, because its Id is read directly.
                    fertiCeilingIds.Add(fertiCeilingSummary.FertiCeiling.Id);
                }

                // prepare parameters
                if (FertiCeilingParameters != null && FertiCeilingParameters.PlotIds != null)
                {
                    // Plot ids come from the parameters, not from the summaries.
                    foreach (Guid plotId in FertiCeilingParameters.PlotIds)
                    {
                        plotIds.Add(plotId);
                    }
                }
                
                // load
                LoadingListManager loadingManager = new LoadingListManager(this);
                // A filter is queued only for a non-empty id set, so no request is made with an
                // empty IdsToLoad.
                if (fertiCeilingIds.Any())
                {
                    loadingManager.GetEntities(new LookupFertiCeilingFilter { LoadingLevel = LoadingLevel.AllLevel, IdsToLoad = fertiCeilingIds });
                }
                if (plotIds.Any())
                {
                    loadingManager.GetEntities(new LookupPlotFilter { LoadingLevel = LoadingLevel.AllLevel, IdsToLoad = plotIds });
                }
                // Calculation modes are requested every time, with a default filter that sets no
                // ids.
                loadingManager.GetEntities(new LookupFertiCeilingCalculModeFilter());
                // The requests registered on loadingManager are run for this module, and result is
                // replaced by the outcome returned through the out parameter.
                loadingManager.LoadEntities(this, out result);
            }

            return result;
        }
    }
}
