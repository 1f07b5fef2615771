/*
 * Base for read-only list modules that show the plots of an intake retake with their fertilizing
 * actions. Once its view is created, the list is sorted by crop name and then by plot name. Column
 * headers and the surface format come from resources and unit settings. The Total…IntakeDose
 * properties sum the N, P, K, Mg, S and Ca doses of the actions the user selects on the current
 * item. DependOn attributes tie these totals, and the visibility of the total intake, to the
 * current item and the selection of its actions.
 */
using Lanlavik;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Fertilizing;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.Action.InputAction;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Module de base pour la gestion des éléments des reprises.
    /// </summary>
    public abstract class RetakeIntakeModule<TEntity, TEntityView> : UIListModule<TEntity, TEntityView>
        where TEntity : class
        where TEntityView : Windows.Data.Internal.ViewBase<TEntity>
    {
        #region Constructors

        /// <summary>
        /// Constructeur par défaut
        /// </summary>
        protected RetakeIntakeModule()
            : base(UIModuleBaseOptions.ReadOnly)
        {
            // Sorting is attached when the CurrentItems view is created, since a ListView to
            // receive sort descriptions exists only from then on.
            CurrentItemsProperty.Created += CurrentItemsProperty_Created;
        }

        protected virtual void CurrentItemsProperty_Created(object sender, ListPropertyEventArgs<TEntityView> e)
        {
            // Crop name is added first, so it is the primary key and plot name only orders plots
            // sharing a crop. Example: wheat plots B and A and barley plot C list as C, A, B.
            e.ListView.SortDescriptions.Add(new SortDescription
            {
                PropertyName = $"{nameof(InputFerti.FertiPlotView.FertiPlotDescription)}.{nameof(InputFerti.FertiPlotDescriptionView.CropName)}",
                Direction = ListSortDirection.Ascending
            });

            e.ListView.SortDescriptions.Add(new SortDescription
            {
                PropertyName = $"{nameof(InputFerti.FertiPlotView.FertiPlotDescription)}.{nameof(InputFerti.FertiPlotDescriptionView.Name)}",
                Direction = ListSortDirection.Ascending
            });
        }
        #endregion

        #region Action EntityView

        /// <summary>
        /// Fetched from SettingsManager on every access; virtual so derived modules can supply
        /// other settings.
        /// </summary>
        public virtual UnitSettings UnitSettings => SettingsManager.GetSettings<UnitSettings>();

        public string ActionStartingDateHeader => ApplicationResources.Instance.GetString("Core.Fertilizing.InputFertiForm.ActionDate");

        /// <summary>
        /// Both headers embed PlotUnitSymbol, so they show no unit when none is configured.
        /// </summary>
        public string ActionSurfaceHeader => ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.SurfaceWithUnitAbbreviation", PlotUnitSymbol);

        public string ActionDoseHeader => ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.DoseWithUnit", PlotUnitSymbol);

        public string PlotUnitSymbol
        {
            get
            {
                // Picks the surface unit configured for the Plot kind; the enum's string value is
                // parsed as an invariant-culture int to match PlotKindId.
                PlotKindSurfaceUnit plotKindSurfaceUnit = this.UnitSettings.PlotKindSurfaceUnitCollection.Find(item => item.PlotKindId == Convert.ToInt32(EnumHelperPV.StringValueOf(PlotKindSurfaceUnitType.Plot), CultureInfo.InvariantCulture));

                // With no setting for plots, or a UnitId the provider cannot resolve, the symbol
                // is an empty string rather than null.
                if (plotKindSurfaceUnit == null) return string.Empty;
                LookupUnit surfaceUnit = this.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(plotKindSurfaceUnit.UnitId);
                if (surfaceUnit != null) return surfaceUnit.Symbol;
                else return string.Empty;
            }
        }
        /// <summary>
        /// Empty when no unit settings are available; otherwise ParcelRule builds the format for
        /// plot surfaces.
        /// </summary>
        public string SurfaceFormat => this.UnitSettings != null ? ParcelRule.SurfaceFormat(this.UnitSettings, PlotKindSurfaceUnitType.Plot) : string.Empty;

        /// <summary>
        /// These columns default to hidden; derived modules override the right types to show them.
        /// </summary>
        public virtual RightType ActionSurfaceRightType => RightType.Hidden;

        public virtual RightType ActionSynthesisRightType => RightType.Hidden;

        public virtual RightType PlotCountRightType => RightType.Hidden;

        public virtual RightType EndingDateActionRightType => RightType.Hidden;

        /// <summary>
        /// Shows the total intake read-only only when the current item supports actions and has at
        /// least one. A null current item, an item without action support, or null or empty Actions
        /// hides it; the value is reevaluated when the current position moves.
        /// </summary>
        [DependOn(nameof(CurrentItems) + "." + nameof(CurrentItems.CurrentPosition))]
        public virtual RightType TotalIntakeRightType => (CurrentItems?.CurrentItem is IActionSupportInfo) && (CurrentItems.CurrentItem as IActionSupportInfo).Actions?.Count > 0 ? RightType.ReadOnly : RightType.Hidden;

        /// <summary>
        /// Each total is recomputed when IsSelected changes on any action of the current item; the
        /// trailing space is part of the displayed string.
        /// </summary>
        [DependOn(nameof(CurrentItems) + "." + nameof(CurrentItems.CurrentItem) + "." + nameof(IActionSupportInfo.Actions) + "[AnyItems]" + "." + nameof(ActionView.IsSelected))]
        public string TotalSelectedNIntakeDose => ($"{this.ComputeSelectedIntakeDose(FertiElements.N)} ");
        [DependOn(nameof(CurrentItems) + "." + nameof(CurrentItems.CurrentItem) + "." + nameof(IActionSupportInfo.Actions) + "[AnyItems]" + "." + nameof(ActionView.IsSelected))]
        public string TotalSelectedPIntakeDose => ($"{this.ComputeSelectedIntakeDose(FertiElements.P)} ");
        [DependOn(nameof(CurrentItems) + "." + nameof(CurrentItems.CurrentItem) + "." + nameof(IActionSupportInfo.Actions) + "[AnyItems]" + "." + nameof(ActionView.IsSelected))]
        public string TotalSelectedKIntakeDose => ($"{this.ComputeSelectedIntakeDose(FertiElements.K)} ");
        [DependOn(nameof(CurrentItems) + "." + nameof(CurrentItems.CurrentItem) + "." + nameof(IActionSupportInfo.Actions) + "[AnyItems]" + "." + nameof(ActionView.IsSelected))]
        public string TotalSelectedMgIntakeDose => ($"{this.ComputeSelectedIntakeDose(FertiElements.Mg)} ");
        [DependOn(nameof(CurrentItems) + "." + nameof(CurrentItems.CurrentItem) + "." + nameof(IActionSupportInfo.Actions) + "[AnyItems]" + "." + nameof(ActionView.IsSelected))]
        public string TotalSelectedSIntakeDose => ($"{this.ComputeSelectedIntakeDose(FertiElements.S)} ");
        [DependOn(nameof(CurrentItems) + "." + nameof(CurrentItems.CurrentItem) + "." + nameof(IActionSupportInfo.Actions) + "[AnyItems]" + "." + nameof(ActionView.IsSelected))]
        public string TotalSelectedCaIntakeDose => ($"{this.ComputeSelectedIntakeDose(FertiElements.Ca)} ");

        /// <summary>
        /// Sums the element's dose over the selected actions, counting a null dose as zero, then
        /// rounds to the nearest whole number. Example: doses 12.4, null and 30.3 give 42.7, shown
        /// as 43. Returns zero when the current item has no action support or no actions.
        /// </summary>
        private Decimal ComputeSelectedIntakeDose(FertiElements fertiElement)
        {
            decimal elementResult = decimal.Zero;

            if (this.CurrentItems?.CurrentItem is IActionSupportInfo)
            {
                var support = this.CurrentItems.CurrentItem as IActionSupportInfo;
                var selectedActions = support?.Actions?.Where(x => x.IsSelected);

                if (selectedActions == null) return decimal.Zero;

                foreach (var action in selectedActions)
                {
                    // SupportId is passed so each action's dose is taken for the current support.
                    elementResult += action.GetSupportActionIntakeDoseSum(fertiElement, support.SupportId) ?? 0;
                }
            }

            return Lanlavik.Math.Round(Lanlavik.Math.RoundKind.ToNearest, elementResult, 0);
        }

        #endregion
    }
}
