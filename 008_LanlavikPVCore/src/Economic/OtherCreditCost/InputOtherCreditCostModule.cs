/*
 * Holds the module's fields and bound properties. The fields are shared with the event handlers:
 * the last farm and economic item used for defaults, the category kind, the delete message path,
 * the cached surface unit and format, and the flag showing the filter was loaded. A command lets
 * the user edit the current entity's plot supports through a multi-selection plot lookup. Computed
 * properties feed the view, including the global amount, the current surface, the labels and the
 * farm-dependent right type. OtherCreditCostFilter has no storage of its own and works through the
 * business filter module's CurrentEntity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Query;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Economic.OtherCreditCost;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Core.Economic.OtherCreditCost.InputOtherCreditCost;
using Lanlavik.PV.Core.Economic.OtherCreditCost.OtherCreditCostBusinessFilter;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.Third.Farm.InputFarm;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Core.UIManager;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Economic.OtherCreditCost
{
    public partial class InputOtherCreditCostModule : PVModule<Lanlavik.PV.Common.Economic.OtherCreditCost.OtherCreditCost, OtherCreditCostView>
    {
        #region FIELDS
        /// <summary>
        /// Written when the current item is sent for adding, and read by SetDefaultValues to
        /// prefill the next new entity.
        /// </summary>
        private Guid? _lastEconomicItemId;
        private Guid _lastFarmId = Guid.Empty;
        /// <summary>
        /// Chooses between cost and credit wording for delete prompts. It also limits the kind
        /// lookup, and is copied into the filter.
        /// </summary>
        private OtherCreditCostCategoryKind _otherCreditCostCategoryKind;
        /// <summary>
        /// Written by the delete request handler and reused by the save handler that performs the
        /// delete.
        /// </summary>
        private string _deleteMessagePath;
        /// <summary>
        /// Resolved lazily by SurfaceLookupUnit and then reused.
        /// </summary>
        private LookupUnit _surfaceLookupUnit;
        private string _surfaceFormat;
        /// <summary>
        /// Makes LoadData call LoadFilter only on its first run.
        /// </summary>
        private bool _isFilterLoaded;
        #endregion FIELDS

        #region PROPERTIES

        #region Commands

        #region ShowSupportsLookupCommand

        #region Property Declaration

        /// <summary>
        /// Instance of the property descriptor used to manage the ShowSupportsLookupCommand property.
        /// </summary>
        public static readonly ViewCommandProperty<InputOtherCreditCostModule> ShowSupportsLookupCommandProperty = new ViewCommandProperty<InputOtherCreditCostModule>("ShowSupportsLookupCommand",
            ShowSupportsLookupCommandProperty_Execute);

        /// <summary>
        /// Gives the value of the property describing the command to launch the lookup to choose plots of support.
        /// </summary>
        public ViewCommand ShowSupportsLookupCommand
        {
            get { return base.GetValue(ShowSupportsLookupCommandProperty); }    
        }

        /// <summary>
        /// Static handler in which e.EntityView is the module itself. It opens the plot lookup with
        /// the current supports' plots preselected. The selector handler is attached only for the
        /// duration of Show. SequenceEqual compares the two lists in order, so a reordered but
        /// identical selection also goes through the add and remove pass, which then changes
        /// nothing. A new support is added for each newly selected plot, the current support is
        /// validated and committed, and supports on deselected plots are removed. Example: previous
        /// {P1, P2} and selected {P2, P3} add P3 and remove P1.
        /// </summary>
        private static void ShowSupportsLookupCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputOtherCreditCostModule> e)
        {
            var otherCreditCost = e.EntityView;

            if (otherCreditCost.CurrentItems != null
                && otherCreditCost.CurrentItems.CurrentItem != null
                && otherCreditCost.CurrentItems.CurrentItem.OtherCreditCostSupports != null)
            {
                var previousPlotIds = otherCreditCost.CurrentItems.CurrentItem.OtherCreditCostSupports.Where(otherCreditCostSupport => !otherCreditCostSupport.PlotId.IsNullOrEmpty()).Select(item => item.PlotId).ToList();

                var lookupHelper = otherCreditCost.InitializeLookupHelper("PlotModalLookupKind", previousPlotIds);
                LookupPlotModule.LookupEvents[lookupHelper].Initialize += otherCreditCost.InitializeLookupPlot_Selector;
                lookupHelper.Show();
                LookupPlotModule.LookupEvents[lookupHelper].Initialize -= otherCreditCost.InitializeLookupPlot_Selector;
        
                if (!previousPlotIds.SequenceEqual(lookupHelper.SelectedKeys.Cast<Guid>().ToList()))
                {
                    var addedPlotIds = lookupHelper.SelectedKeys.Cast<Guid>().Except(previousPlotIds);
                    foreach (var addedPlotId in addedPlotIds)
                    {
                        otherCreditCost.CurrentItems.CurrentItem.OtherCreditCostSupports.Add();
                        otherCreditCost.CurrentItems.CurrentItem.OtherCreditCostSupports.CurrentItem.PlotId = addedPlotId;
                    }

                    if (otherCreditCost.CurrentItems.CurrentItem.OtherCreditCostSupports.CurrentItem.Validate(System.Globalization.CultureInfo.CurrentCulture))
                    {
                        otherCreditCost.CurrentItems.CurrentItem.OtherCreditCostSupports.CurrentItem.EndEdit();
                    }

                    // Supports to remove are copied into a list first, so the support collection
                    // is not changed while it is being enumerated.
                    var otherCreditCostSupportsToRemove = otherCreditCost.CurrentItems.CurrentItem.OtherCreditCostSupports.Where(otherCreditCostSupport => previousPlotIds.Except(lookupHelper.SelectedKeys.Cast<Guid>()).Contains(otherCreditCostSupport.PlotId)).ToList();
                    foreach (var otherCreditCostSupport in otherCreditCostSupportsToRemove)
                    {
                        otherCreditCost.CurrentItems.CurrentItem.OtherCreditCostSupports.Remove(otherCreditCostSupport);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a multi-selection lookup helper of the given kind, with the given ids
        /// preselected.
        /// </summary>
        private LookupHelper InitializeLookupHelper(string lookupKindId, List<Guid> selectedIds)
        {
            LookupHelper lookupHelper = LookupHelper.CreateHelper(this);
            lookupHelper.KindId = lookupKindId;
            lookupHelper.IsMultiSelection = true;
            lookupHelper.SelectedKeys = selectedIds;
            return lookupHelper;
        }

        /// <summary>
        /// Sets up the plot selector: plots with data kind LoadedOnly from the database, with the
        /// filter shown and the same plot kinds as the other plot lookups. Crop and variety lists
        /// are given empty lists when they are null. When there is a current item, its farm and
        /// harvest year define the scope, and SelectedKeys is rebuilt from its supports' plots.
        /// </summary>
        private void InitializeLookupPlot_Selector(object sender, InitializeLookupModuleEventArgs<LookupPlotFilter> e)
        {
            e.Params.DataKinds = Lanlavik.PV.Common.DataKinds.LoadedOnly;
            e.Params.LoadingLevel = Lanlavik.PV.Common.LoadingLevel.FromDatabase;
            e.Params.IsFilterShown = true;
            e.Params.PVPlotKinds = PVPlotKinds.Principal;

            if (PlotSettings.IsUndersownCropsManaged == 1)
            {
                e.Params.PVPlotKinds = e.Params.PVPlotKinds | PVPlotKinds.UndersownCrop;
            }

            if (PlotSettings.IsSecondaryCropsManaged == 1)
            {
                e.Params.PVPlotKinds = e.Params.PVPlotKinds | PVPlotKinds.SecondaryCrop;
            }

            if (e.Params.CropIds == null)
            {
                e.Params.CropIds = new List<Guid>();
            }

            if (e.Params.VarietyIds == null)
            {
                e.Params.VarietyIds = new List<Guid>();
            }

            if (CurrentItems.CurrentItem != null)
            {
                e.Params.FarmIds = new List<Guid>() { CurrentItems.CurrentItem.FarmId };
                e.Params.HarvestYearIds = new List<Guid>() { CurrentItems.CurrentItem.HarvestYearId };
                e.Params.SelectedKeys = new HashSet<Guid>();
                foreach (var otherCreditCostSupport in CurrentItems.CurrentItem.OtherCreditCostSupports)
                {
                    e.Params.SelectedKeys.Add(otherCreditCostSupport.PlotId);
                }
            }


            e.Params.DisplayPlotKindColumn = true;
            e.Params.DisplayIsletNameColumn = false;
            e.Params.DisplayIsletCodeColumn = true;
            e.Params.DisplayIsletCodeRoColumn = false;
            e.Params.DisplayCropNameColumn = true;
            e.Params.DisplaySoilKindColumn = false;
            e.Params.DisplayVarietyNameColumn = false;
        }

        #endregion Property Declaration

        #endregion ShowSupportsLookupCommand

        #endregion Commands

        /// <summary>
        /// Sums TotalAmount over every item in CurrentItems and skips null amounts. An empty list
        /// gives 0. Example: amounts 100, null and 250 give 350.
        /// </summary>
        [DependOn("CurrentItems.DataTotal.TotalAmount")]
        [DependOn("CurrentItems.Count")]
        public decimal GlobalAmount
        {
            get
            {
                decimal result = default(decimal);

                foreach (OtherCreditCostView otherCreditCost in this.CurrentItems)
                {
                    if (otherCreditCost.TotalAmount != null)
                    {
                        result = result + otherCreditCost.TotalAmount.Value;
                    }
                }

                return result;
            }
        }


        /// <summary>
        /// Zero when there is no current item or its TotalSurface is null.
        /// </summary>
        [DependOn("CurrentItems.CurrentPosition")]
        [DependOn("CurrentItems.CurrentItem.TotalSurface")]
        public decimal OtherCreditCostSurface
        {
            get
            {
                if (CurrentItems.CurrentItem == null || CurrentItems.CurrentItem.TotalSurface == null)
                {
                    return Decimal.Zero;
                }
                return CurrentItems.CurrentItem.TotalSurface.Value;
            }
        }

        /// <summary>
        /// The filter is updated only when one exists. LoadData sets the same kind again after the
        /// filter is first loaded.
        /// </summary>
        public OtherCreditCostCategoryKind OtherCreditCostCategoryKind
        {
            get
            {
                return _otherCreditCostCategoryKind;
            }
            set
            {
                _otherCreditCostCategoryKind = value;
                if (OtherCreditCostFilter != null)
                {
                    OtherCreditCostFilter.OtherCreditCostCategoryKind = value;
                }
            }
        }

        /// <summary>
        /// Resolved once. The plot-kind id is parsed from the string value of PlotKindSurface, and
        /// the first matching entry in UnitSettings gives the unit id. The unit then comes from the
        /// application unit provider. The cache stays null, and later reads try again, while
        /// UnitSettings is null or the provider returns null.
        /// </summary>
        public override LookupUnit SurfaceLookupUnit
        {
            get
            {
                if (_surfaceLookupUnit == null && UnitSettings != null)
                {
                    int plotKindId = Convert.ToInt32(Common.EnumHelperPV.StringValueOf(PlotKindSurfaceUnitType.PlotKindSurface), System.Globalization.CultureInfo.InvariantCulture);
                    var lookupPlotKind = UnitSettings.PlotKindSurfaceUnitCollection.Where(plotKindUnit => plotKindUnit.PlotKindId == plotKindId);
                    Guid unitId = lookupPlotKind.Select(plotKindUnit => plotKindUnit.UnitId).First();
                    _surfaceLookupUnit = this.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(unitId);
                }

                return _surfaceLookupUnit;
            }
        }

        public string AmountPerSurfaceLabel
        {
            get
            {
                // Fills the text with the surface unit's symbol and the solution's main currency
                // symbol.
                return ApplicationResources.Instance.GetString("Core.Economic.OtherCreditCost.InputOtherCreditCostForm.AmountPerSurface", SurfaceLookupUnit.Symbol, FunctionManagerClientHelper.GetSolutionMainCurrencySymbol(FunctionManager.Instance).CurrencySymbol);
            }
        }

        public string TotalAmountLabel
        {
            get
            {
                return ApplicationResources.Instance.GetString("Core.Economic.OtherCreditCost.InputOtherCreditCostForm.TotalAmount", FunctionManagerClientHelper.GetSolutionMainCurrencySymbol(FunctionManager.Instance).CurrencySymbol);
            }
        }

        /// <summary>
        /// Forbidden once the current item has a farm. Read when there is no current item or its
        /// farm is Guid.Empty.
        /// </summary>
        [DependOn("CurrentItems.CurrentItem.FarmId")]
        [DependOn("CurrentItems.CurrentPosition")]
        public RightType NoFarmRightType
        {
            get
            {

                if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.FarmId != Guid.Empty)
                {
                    return RightType.Forbidden;
                }
                else
                {
                    return RightType.Read;
                }
            }
        }

        /// <summary>
        /// Cached after the first read. When UnitSettings is null, the empty default is cached as
        /// well and is not recomputed later.
        /// </summary>
        public override string SurfaceFormat
        {
            get
            {
                string defaultFormat = "";
                if (_surfaceFormat == null)
                {
                    if (UnitSettings != null)
                    {
                        _surfaceFormat = ParcelRule.SurfaceFormat(UnitSettings, PlotKindSurfaceUnitType.PlotKindSurface);
                    }
                    else
                    {
                        _surfaceFormat = defaultFormat;
                    }
                }

                return _surfaceFormat;
            }
        }

        /// <summary>
        /// Not stored locally: get and set go straight to the CurrentEntity of the
        /// OtherCreditCostBusinessFilterModule.
        /// </summary>
        public OtherCreditCostFilter OtherCreditCostFilter
        {
            get
            {
                return (BusinessFilterModule as OtherCreditCostBusinessFilterModule).CurrentEntity;
            }
            set
            {
                (BusinessFilterModule as OtherCreditCostBusinessFilterModule).CurrentEntity = value;
            }
        }
        #endregion PROPERTIES
    }
}
