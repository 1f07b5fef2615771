/*
 * Handles two jobs for the plot input module: consulting external crop-protection decision tools
 * for the selected plots, and computing the surface figures shown while one plot is cut into
 * several. Consulting checks that the selection covers a single farm, fetches indices for the
 * Mileos kind through a resolved service, stores per-plot warnings in `_dicMileosBRByPlot`, opens
 * the web pages and merges every outcome into one business result. The cut properties read
 * `CuttingView` and `CutViews` and report how far the pieces' total differs from the source plot,
 * rounded to the digits of `SurfaceFormat`. `BeforeCut` and `FinalizeCut` wrap the base cut steps
 * and set delete-cancel and visual state around them.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.ComponentModel;
using Lanlavik.Diagnostics;
using Lanlavik.PV.Common;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.Windows;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.Rights;
using System.Windows;
using Lanlavik.PV.Engine.Mileos;
using MethodBase = System.Reflection.MethodBase;
using System.Net.Http;
using System.Text.Json;

#endregion

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, InputPlot.PlotView>, IEnvironmentInfo,
        IActionModal<InputPlotModule, Common.Parcels.Plot.Plot, InputPlot.PlotView>
    {
        /// <summary>
        /// Returns the current plots of one farm that are of the two current plot kinds and list
        /// the given kind among their decision-tool kinds; plots whose kind list is null are
        /// excluded before `Contains` is reached.
        /// </summary>
        internal List<InputPlot.PlotView> GetOADPhytoPlots(OADPhytoKind kind, Guid farmId)
        {
            var result = CurrentItems.Where(plot => plot.PlotDescription.OADPhytoKindIds != null
                && (plot.PlotCrop.PVPlotKind == PVPlotKinds.CurrentCloseTo || plot.PlotCrop.PVPlotKind == PVPlotKinds.CurrentOpenAir)
                && plot.PlotDescription.FarmId == farmId && plot.PlotDescription.OADPhytoKindIds.Contains((int)kind));

            // For the Mileos kind, plots must also pass `IsOADMileosEnabled`, so this list is
            // never larger than the list for the base filter.
            if (kind == OADPhytoKind.MileosFranceMetro)
            {
                result = result.Where(plot => plot.IsOADMileosEnabled());
            }

            // The query is deferred until here, so `CurrentItems` is read once, when `ToList`
            // runs.
            return result.ToList();
        }

        #region OADPortalCommand

        public ViewCommand OADPortalCommand => GetValue(OADPortalCommandProperty);

        private static void OADPortalCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e)
        {
            // Starts a fixed portal address through the operating system shell; the sender and
            // arguments are ignored.
            System.Diagnostics.Process.Start("https://www.vendor-portal.example/field-crops");
        }
        #endregion
        #region ConsultOADCommand
        [global::Lanlavik.Data.DependOn("CurrentItems.CurrentPosition")]
        public ViewCommand ConsultOADCommand => GetValue(ConsultOADCommandProperty);

        private static void ConsultOADCommandProperty_CanExecute(object sender, ViewCommandCanExecuteEventArgs<InputPlotModule> e)
        {
            // The command parameter is cast straight to `OADPhytoKind`, so the bound parameter
            // must be a value of that enum.
            e.CanExecute = e.EntityView.CanConsultOADCommand((OADPhytoKind)e.Parameter);
        }

        private static void ConsultOADCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e)
        {
            e.EntityView.ConsultOAD((OADPhytoKind)e.Parameter);
        }

        private void ConsultOAD(OADPhytoKind parameter)
        {
            // Counts distinct farms across all selected rows, not just the current row; two or
            // more farms stop the command with a warning and nothing is opened.
            if (CurrentItems.SelectedItems.Select(item => item.PlotDescription.FarmId).Distinct().Count() > 1)
            {
                var businessResult = new BusinessResult();
                businessResult.Violations.Add(BusinessErrorKindsPV.FieldRef.Consistency,
                    BusinessViolationLevel.Warning,
                    ApplicationResources.Instance.GetString(
                        "Core.Parcels.Plot.InputPlotForm.SameFarmGroupsRequired", parameter.GetResourceString()));

                CheckBusinessResult(businessResult);
                return;
            }

            // The farm comes from the current item, which the check above guarantees shares its
            // farm with every other selected row.
            var farm = LookupFarmDataProvider.GetEntity(CurrentItems.CurrentItem.PlotDescription.FarmId);
            var result = new Data.BusinessResult();

            if (parameter == OADPhytoKind.MileosFranceMetro)
            {
                var mileosResult = GetMileosIndices();
                result.Merge(mileosResult);
                // Extra checks on the current item run only when the indices call succeeded and
                // flagged at least one plot, since `Value` is set to true only in that case.
                if (mileosResult.IsSuccess && mileosResult.Value)
                {
                    CurrentItemCheckMileosBR();
                }

                // Picks the page pair from the runtime environment name: "TEST" and "PREPROD" have
                // their own pair, and any other value, null or empty included, takes the last
                // branch.
                if (!string.IsNullOrEmpty(PV.Common.PVEnvironment.Helper.EnvironmentHelper.RuntimeEnvironment)
                    && PV.Common.PVEnvironment.Helper.EnvironmentHelper.RuntimeEnvironment == ("TEST"))
                {
                    Progiciel.Windows.Host.WebPageHelper.ShowPageExternal(
                    "https://test-web.example/IS-PV_FRONT_MILDIOU",
                    "https://test-api.example/IS-PV", new Dictionary<string, string>(), null);
                }
                else if(!string.IsNullOrEmpty(PV.Common.PVEnvironment.Helper.EnvironmentHelper.RuntimeEnvironment)
                    && PV.Common.PVEnvironment.Helper.EnvironmentHelper.RuntimeEnvironment == ("PREPROD"))
                {
                    Progiciel.Windows.Host.WebPageHelper.ShowPageExternal(
                        "https://preprod-web.example/IS-PV_FRONT_MILDIOU",
                        "https://preprod-api.example/IS-PV", new Dictionary<string, string>(), null);
                } else
                {
                    Progiciel.Windows.Host.WebPageHelper.ShowPageExternal(
                        "https://web.example/IS-PV_FRONT_MILDIOU",
                        "https://api.example/IS-PV", new Dictionary<string, string>(), null);
                }
                Trace.TrackEvent("ConsultOADMileos");
            }
            // This runs for every kind, Mileos included, so a Mileos consultation opens both the
            // page above and the farm's configured decision-tool address, and all their results
            // are reported together.
            result.Merge(LookupOADPhytoView.OpenOADUrl(farm, parameter));
            CheckBusinessResult(result);
        }

        internal Data.BusinessResult<bool> GetMileosIndices()
        {
            var result = new Data.BusinessResult<bool>();
            // Indices can be fetched only when the harvest year of the default filter equals the
            // current calendar year; otherwise a message is shown and a result with a default
            // `Value` of false is returned.
            var currentYear = LookupHarvestYearDataProvider.GetEntity(PlotFilter.DefaultFilterSettings.HarvestYearId).YearId;
            if (!currentYear.Equals(DateTime.Now.Year))
            {
                DialogBox.ShowMessage(ApplicationResources.Instance
                    .GetString("Core.Parcels.Plot.InputPlotForm.ConsultOADMileosOnlyAvailableForCurrentHarvestYear", DateTime.Now.Year), MessageBoxButton.OK);
                return result;
            }

            // Rebuilt on every call that passes the year check, so warnings from an earlier call
            // are dropped.
            _dicMileosBRByPlot = new Dictionary<Guid, BusinessResult>();
            // This deferred query is enumerated twice, once to clear the messages and once to
            // build the id set.
            var plots = CurrentItems.Where(plot => plot.IsOADMileosEnabled());

            //Reset Mileos messages
            ClearMileosMessages(plots);
            var plotsIdMileosEnabled = new HashSet<Guid>(plots.Select(plot => plot.Id));
            var mileos = ((IObjectProvider)this).InstanceOf<IMileosManagerService>();
            var plotIndicesResult = mileos.GetIndices(plotsIdMileosEnabled: plotsIdMileosEnabled);
            if (plotIndicesResult.IsSuccess)
            {
                int plotFound = plotIndicesResult.Value;
                // Plots sent but not counted as found by the service; for example 5 enabled plots
                // with 3 found gives 2, which selects the plural message, while 1 selects the
                // singular one and 0 adds no text.
                int plotNotSentCount = plotsIdMileosEnabled.Count - plotFound;
                string statsMessage = "";
                if (plotNotSentCount == 1)
                    statsMessage = ApplicationResources.Instance.GetString("Core.Mileos.Message.OnePlotNotSend");
                else if (plotNotSentCount > 1)
                    statsMessage = ApplicationResources.Instance.GetString("Core.Mileos.Message.SeveralPlotNotSend", plotNotSentCount);

                if (plotIndicesResult.HasViolations())
                {
                    foreach (var item in plotIndicesResult.EntitiesRef)
                    {
                        // The plot id is read from the entity reference's "Id" key and must be a
                        // `Guid`.
                        var plotId = (Guid)item.IdEntity["Id"];
                        var view = CurrentItems.FirstOrDefault(plot => plot.Id == plotId);
                        if (view?.PlotMileos != null)
                        {
                            // All of the service's violation messages for this plot are joined one
                            // per line into the plot's displayed message.
                            view.PlotMileos.MileosMessage = string.Join("\n", item.Violations.Select(v => v.Message));
                        }
                        // The raw violations are removed from the service result and replaced by
                        // one warning per plot that points at the plot's message property, so they
                        // are not reported twice.
                        item.Violations.Clear();
                        var br = new BusinessResult();
                        br.AddWarning(() => view.PlotMileos.MileosMessage, MileosAPI.GetIndicesError, "Core.Mileos.Message.GetIndicesWarning");
                        _dicMileosBRByPlot.Add(plotId, br);
                    }
                    result.Value = true;
                    // The warning gives the number of plots with problems (dictionary entries)
                    // against the number found, with the not-sent counts appended after a blank
                    // line.
                    var warningMsg = ApplicationResources.Instance.GetString("Core.Mileos.Message.RecoveredIndicesWarning", _dicMileosBRByPlot.Count, plotFound);
                    if (!string.IsNullOrEmpty(statsMessage))
                        warningMsg += "\n\n" + statsMessage;
                    DialogBox.Warning(warningMsg);
                }
                else
                {
                    var infoMsg = ApplicationResources.Instance.GetString("Core.Mileos.Message.RecoveredIndicesMessage", plotFound);
                    if (!string.IsNullOrEmpty(statsMessage))
                        infoMsg += "\n\n" + statsMessage;
                    DialogBox.ShowMessage(infoMsg, MessageBoxButton.OK);
                }
            }
            else
            {
                // Only a failed call copies the service's violations into the returned result; on
                // success they reach the user through the dialogs above instead.
                result.Merge(plotIndicesResult);
            }
            return result;
        }

        /// <summary>
        /// Reset plots MileosMessage properties
        /// </summary>
        /// <param name="plots">Parcelle concernées, si les parcelles concernées sont déjà connues pour eviter une itération supplémentaire</param>
        private void ClearMileosMessages(IEnumerable<InputPlot.PlotView> plots = null)
        {
            // With no argument, the Mileos-enabled plots are found again; passing the list avoids
            // that second pass over `CurrentItems`.
            if (plots == null)
            {
                plots = CurrentItems.Where(plot => plot.IsOADMileosEnabled());
            }
            // Only plots whose message is non-empty are touched, so plots without Mileos data are
            // left alone.
            foreach (var item in plots.Where(p => !string.IsNullOrEmpty(p.PlotMileos?.MileosMessage)))
            {
                item.PlotMileos.MileosMessage = null;
            }
        }

        /// <summary>
        /// Enabled only when there is a current row, it has a farm id that is not null or empty,
        /// and that farm has a configured address of the requested kind.
        /// </summary>
        private bool CanConsultOADCommand(OADPhytoKind parameter)
        {
            if (CurrentItems.CurrentItem == null)
            {
                return false;
            }

            var farmId = CurrentItems.CurrentItem.PlotDescription.FarmId;

            if (GuidHelper.IsNullOrEmpty(farmId))
            {
                return false;
            }

            var farm = LookupFarmDataProvider.GetEntity(farmId);

            if (farm?.OADPhytoUrls == null || !farm.OADPhytoUrls.Exists(item => item.Kind == parameter))
            {
                return false;
            }

            return true;
        }

        #endregion

        #region CutString

        /// <summary>
        /// Surface non lié au parcellaire, éditable lors d'une coupe.
        /// </summary>
        public decimal CutSecondarySurfacePlan { get; set; }

        /// <summary>
        /// Surface non lié au parcellaire, éditable lors d'une coupe.
        /// </summary>
        public decimal CutSecondarySurface { get; set; }

        /// <summary>
        /// Surface culture principale si culture annexe désélectionnée
        /// </summary>
        public RightType CutSecondarySurfaceRightType
        {
            get
            {
                // The secondary surface is editable only when the plot being cut is of the
                // `CurrentCloseTo` kind and at least one piece is of the `CurrentOpenAir` kind.
                if (CuttingView.PlotCrop.PVPlotKind == PVPlotKinds.CurrentCloseTo
                    && CutViews.Where(plot => plot.PlotCrop.PVPlotKind == PVPlotKinds.CurrentOpenAir).Any())
                {
                    return RightType.ReadWrite;
                }
                return RightType.Disabled;
            }
        }

        /// <summary>
        /// On sait faire la coupe direct dans la fonction FinalizeCut
        /// </summary>
        public override bool NeedOpenCutModale => !CuttingView.IsTrace;

        public string CutSecondarySurfaceString
        {
            get
            {
                var surfaceUnit = CutGapSecSurfaceUnit;
                // Stored surfaces are divided by the secondary unit's conversion before
                // formatting; for example 15000 with a conversion of 10000 and a format of "0.00"
                // shows "1.50" followed by the unit symbol.
                return string.Format(CultureInfo.CurrentCulture, "{0:" + SurfaceFormat + "}", CutSecondarySurface / surfaceUnit.Conversion) + " " + surfaceUnit.Symbol;
            }
        }

        public string CutSecondarySurfacePlanString
        {
            get
            {
                var surfaceUnit = CutGapSecSurfaceUnit;
                return string.Format(CultureInfo.CurrentCulture, "{0:" + SurfaceFormat + "}", CutSecondarySurfacePlan / surfaceUnit.Conversion) + " " +
                       surfaceUnit.Symbol;
            }
        }

        /// <summary>
        /// Utilisé par la boite de dialogue de coupe;
        /// </summary>
        [global::Lanlavik.Data.DependOn("CurrentItems[AnyItems].PlotSurfaces.Surface")]
        public decimal CutGapSurface
        {
            get
            {
                // Uniquement à la coupe.
                if (!IsCutting)
                    return 0;

                // The gap starts at minus the source surface and adds each piece of the same plot
                // kind, so 10 split into 4 and 5.5 gives -0.5, and zero means the pieces add up
                // exactly.
                var gap = 0 - CuttingView.PlotSurfaces.ConvertedSurface.Value;

                foreach (var plot in CutViews.Where(plot => plot.PlotCrop.PVPlotKind == CuttingView.PlotCrop.PVPlotKind))
                {
                    gap += plot.PlotSurfaces.ConvertedSurface.Value;
                }

                // On s'assure que le dernier chiffre au dela de la précision d'affichage est zéro
                // evite le problème 6E-07
                gap = Math.Round(Math.RoundKind.Roundoff, gap, SurfaceFormat.Length - (SurfaceFormat.LastIndexOf(".", StringComparison.Ordinal) + 1));

                return gap;
            }
        }

        /// <summary>
        /// Utilisé par la boite de dialogue de coupe;
        /// </summary>
        [global::Lanlavik.Data.DependOn("CurrentItems[AnyItems].PlotSurfaces.PlanSurface")]
        public decimal CutGapPlanSurface
        {
            get
            {
                // Uniquement à la coupe.
                if (!IsCutting || !CuttingView.PlotSurfaces.ConvertedPlanSurface.HasValue)
                    return 0;

                var gap = 0 - CuttingView.PlotSurfaces.ConvertedPlanSurface.Value;

                foreach (var plot in CutViews.Where(plot => plot.PlotCrop.PVPlotKind == CuttingView.PlotCrop.PVPlotKind))
                    gap += plot.PlotSurfaces.ConvertedPlanSurface.Value;

                // On s'assure que le dernier chiffre au dela de la précision d'affichage est zéro
                // evite le problème 6E-07
                gap = Math.Round(Math.RoundKind.Roundoff, gap, SurfaceFormat.Length - (SurfaceFormat.LastIndexOf(".", StringComparison.Ordinal) + 1));

                return gap;
            }
        }

        [global::Lanlavik.Data.DependOn("CurrentItems[AnyItems].PlotSurfaces.Surface")]
        public decimal CutGapSecondarySurface
        {
            get
            {
                // Uniquement à la coupe.
                if (!IsCutting)
                    return 0;

                // Starts from the editable secondary surface and adds the open-air pieces after
                // converting each by its own unit, so pieces in different units can be summed.
                var gap = 0 - CutSecondarySurface;

                foreach (var plot in CutViews.Where(plot => plot.PlotCrop.PVPlotKind == PVPlotKinds.CurrentOpenAir))
                {
                    var plotSurfaceUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(plot.PlotSurfaces.SurfaceUnitId);
                    // For example a piece of 2 in a unit with conversion 10000 adds 20000; with a
                    // secondary surface of 15000 the gap is 5000, and dividing by a display unit
                    // conversion of 10000 gives 0.5.
                    gap += plot.PlotSurfaces.ConvertedSurface.Value * plotSurfaceUnit.Conversion;
                }

                // On s'assure que le dernier chiffre au dela de la précision d'affichage est zéro
                // evite le problème 6E-07
                gap = Math.Round(Math.RoundKind.Roundoff, gap / CutGapSecSurfaceUnit.Conversion, SurfaceFormat.Length - (SurfaceFormat.LastIndexOf(".", StringComparison.Ordinal) + 1));

                return gap;
            }
        }

        [global::Lanlavik.Data.DependOn("CurrentItems[AnyItems].PlotSurfaces.PlanSurface")]
        public decimal CutGapSecondaryPlanSurface
        {
            get
            {
                // Uniquement à la coupe.
                if (!IsCutting || !CuttingView.PlotSurfaces.ConvertedPlanSurface.HasValue)
                    return 0;

                // Same calculation as the secondary surface gap, using the plan surfaces and the
                // editable plan value.
                var gap = 0 - CutSecondarySurfacePlan;

                foreach (var plot in CutViews.Where(plot => plot.PlotCrop.PVPlotKind == PVPlotKinds.CurrentOpenAir))
                {
                    var plotSurfaceUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(plot.PlotSurfaces.SurfaceUnitId);
                    gap += plot.PlotSurfaces.ConvertedPlanSurface.Value * plotSurfaceUnit.Conversion;
                }

                // On s'assure que le dernier chiffre au dela de la précision d'affichage est zéro
                // evite le problème 6E-07
                gap = Math.Round(Math.RoundKind.Roundoff, gap / CutGapSecSurfaceUnit.Conversion, SurfaceFormat.Length - (SurfaceFormat.LastIndexOf(".", StringComparison.Ordinal) + 1));

                return gap;
            }
        }

        /// <summary>
        /// Symbole de l'unité de la différence de surface culture principale
        /// </summary>
        public string CutGapSurfaceUnitSymbol
        {
            get
            {
                if (CuttingView == null)
                    return null;

                // The symbol follows the source plot's own surface unit, which is the unit the
                // main surface gap is shown in.
                var surfaceUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(CuttingView.PlotSurfaces.SurfaceUnitId);

                return surfaceUnit.Symbol;
            }
        }

        /// <summary>
        /// Vérifie l'unité de mesure dans la surface secondaire
        /// </summary>
        public Common.List.Unit.LookupUnit CutGapSecSurfaceUnit
        {
            get
            {
                // Pas de plot à couper pas d'unité.
                if (CutViews == null)
                    return null;

                // Only open-air pieces decide the secondary unit.
                var surfaceUnitIds = CutViews.Where(plot => plot.PlotCrop.PVPlotKind == PVPlotKinds.CurrentOpenAir).Select(item => item.PlotSurfaces.SurfaceUnitId);
                // When every open-air piece uses the same unit, that unit is used; when there are
                // none or they differ, the unit configured for gap differences is used instead.
                if (surfaceUnitIds.Distinct().Count() == 1)
                {
                    return InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(surfaceUnitIds.First());
                }
                else
                {
                    var unitInfo = Common.Parcel.ParcelRule.GetPlotKindSurfaceUnit(UnitSettings, Common.Parcels.PlotKindSurfaceUnitType.GapDifferenceSurface);
                    return InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(unitInfo.UnitId);
                }
            }
        }

        public string CutGapSecSurfaceUnitSymbol
        {
            get
            {
                return CutGapSecSurfaceUnit?.Symbol;
            }
        }

        #endregion

        public override void FinalizeCut()
        {
            // Deleting is made non-cancelable again before the base step runs, undoing what
            // `BeforeCut` may have set.
            IsDeleteCancelable = false;
            AddSort();

            InitializeVisualCommonData();

            // Module state for the finished cut is set before the base `FinalizeCut` runs.
            EmptyRightType = RightType.Never;

            base.FinalizeCut();
        }

        public override void BeforeCut()
        {
            // Deleting becomes cancelable during a cut only when there is a current row; with no
            // current row the flag keeps its earlier value.
            if (CurrentItems.CurrentItem != null)
                IsDeleteCancelable = true;

            base.BeforeCut();

        }
    }
}
