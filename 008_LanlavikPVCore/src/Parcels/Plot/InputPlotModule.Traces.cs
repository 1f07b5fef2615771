/*
 * Links input plots to traces drawn on the map, computes the diagnosis rights and tab visibilities
 * shown with them, opens graphs when one field is clicked on the map, and builds the map legend
 * for the current theme. Associating a trace starts from a main plot: its dose plots and matching
 * secondary plots are gathered with it, it may get an island business kind, and then the planting
 * operations are notified. Separating a trace first checks with the plot service that the code is
 * free. During separation, surface calculation is turned off and details navigation is frozen;
 * FinallySeparateTrace restores both flags. Traces turned into full objects get a default name,
 * default crop dates and a cleared EDI code when needed, and the plot list is reloaded afterwards.
 * When aspects change, the plot list and any intra-plot raster are refreshed.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core;
using static Lanlavik.IC.Core.Tools.ToolSelect;
using Lanlavik.Progiciel.Data.Licence;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Core.Action;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Legends;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Map.Representation.Legend;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Rights;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Media;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    /// <summary>
    /// Module de visualisation des parcelles de saisie
    /// </summary>
    public partial class InputPlotModule : PVModule<Common.Parcels.Plot.Plot, PlotView>, IEnvironmentInfo, IActionModal<InputPlotModule, Common.Parcels.Plot.Plot, PlotView>
    {
        #region Properties

        #region Public Properties

        /// <summary>
        /// Liste d'éléments
        /// </summary>
        public List<AssociablePlot> AssociableObjects
        {
            // Projects each associable plot into an AssociablePlot and sorts the result with
            // AssociablePlotComparer. The list is rebuilt on every read, so callers that read it
            // several times get separate lists.
            get
            {
                // associables is a deferred query, so each FirstOrDefault lookup inside the
                // projection below enumerates CurrentItems again.
                var associables = this.CurrentItems.Where(item => item.IsAssociable);
                // The label is read once here and shared by every projected item instead of being
                // fetched per plot.
                var associateLabel = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.AssociateFieldToTrace");
                var result = from item in associables
                             select
                                 new AssociablePlot
                                 {
                                     // The name right is None for a secondary plot whose main plot
                                     // is also in the associable set, and Read otherwise. For
                                     // example, a secondary plot whose MainPlotId matches an
                                     // associable main plot gets None, while the same plot with a
                                     // non-associable main plot gets Read.
                                     Id = item.Id,
                                     Name = item.PlotDescription.Name,
                                     Surface = item.PlotSurfaces.Surface.Value,
                                     SurfaceFormat = this.SurfaceFormat,
                                     PVPlotKindImageId = item.PlotCrop.PVPlotKindImageId,
                                     LongPVPlotKindLabel = item.PlotCrop.LongPVPlotKindLabel,
                                     PVPlotKindOverrideRightType = this.PVPlotKindOverrideRightType,
                                     PVPlotKinds = item.PlotCrop.PVPlotKind,
                                     Key = EntityKey.Create(item.KeyOfEntity),
                                     NameRightType =
                                         (item.PlotCrop.PVPlotKind == PVPlotKinds.Secondary &&
                                          associables.FirstOrDefault(plot => plot.Id == item.PlotCrop.MainPlotId) !=
                                          null)
                                             ? RightType.None
                                             : RightType.Read,
                                     AssociateLabel = associateLabel,
                                     IsletCode = item.PlotDescription.IsletCode,
                                     FontWeight = item.AssociableFontWeight
                                 };
                // ToList materialises the sorted query, so SelectedAssociableObjectIndex searches
                // a fresh copy each time it is read.
                return result.OrderBy(item => item, new AssociablePlotComparer()).ToList();
            }
        }

        /// <summary>
        /// Permet de récupérer la selection initiale des associables si on est en trace sinon -1, si aucune selection on retourne 0
        /// </summary>
        public int SelectedAssociableObjectIndex => this.AssociableObjects.FindIndex(item => item.FontWeight == FontWeights.Bold);

        #region Diagnosis Properties

        /// <summary>
        /// Types de diagnostics issus des réglages pour la ferti
        /// </summary>
        public static DiagnosisKind FertiDiagnosisKind
        {
            // Starts from a fixed combination of fertilisation diagnosis flags and adjusts the
            // Fertirrigation bit according to right 241.
            get
            {
                var diagKind = DiagnosisKind.AmendingCaCourbe | DiagnosisKind.AutoCv | DiagnosisKind.FertQuest |
                               DiagnosisKind.FertDiagPot;

                // The null check comes first so that RightType is only read when function 241
                // exists. XOR toggles the Fertirrigation bit: it is switched on if the base
                // combination does not already contain it.
                if (FunctionManager.Instance.GetFunction("241") != null
                    && FunctionManager.Instance.GetFunction("241").RightType == RightType.Modify)
                    diagKind ^= DiagnosisKind.Fertirrigation;

                return diagKind;
            }
        }

        /// <summary>
        /// Droit en modif d'utiliser la commande diagnostic au niveau de la sélection
        /// </summary>
        public RightType PhytoDiagnosisCommandRightType
        {
            // Recomputed on every read and also stored in _diagnosisCommandRightType before being
            // returned.
            get
            {
                //RightType = il faut avoir le droit 99 Accès au diagnostic phyto et le diagnostic phyto actif
                this._diagnosisCommandRightType = RightType.None;
                // Modify needs both conditions: right 99 is not None, and the phyto domain setting
                // equals exactly 1. Any other value of the setting leaves the command at None.
                if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "99") && InputPlotModule.DiagnosisSettings.DiagnosisDomainSettings.IsDiagnosisPhytoActive == 1)
                    this._diagnosisCommandRightType = RightType.Modify;
                return this._diagnosisCommandRightType;
            }
        }


        /// <summary>
        /// Type de droit d'afficher la colonne de diagnostic
        /// </summary>
        public RightType DisplayDiagnosisColumn
        {
            // Backed by the module's property store through GetValue and SetValue rather than a
            // plain field.
            get => GetValue(DisplayDiagnosisColumnProperty);
            set => SetValue(DisplayDiagnosisColumnProperty, value);
        }

        /// <summary>
        /// Type de droit d'afficher la colonne du nombre de diagnostics des actions de la surface
        /// </summary>
        public RightType DisplayActionDiagnosisColumn
        {
            get => GetValue(DisplayActionDiagnosisColumnProperty);
            set => SetValue(DisplayActionDiagnosisColumnProperty, value);
        }

        /// <summary>
        /// Droits pour afficher la page PAC
        /// </summary>
        public static Visibility PACTabItemVisibility
        {
            // The tab is visible only when function 138 exists and is granted Modify. Checking for
            // null first avoids reading RightType from a missing function.
            get
            {
                //Si le droit 138 existe et est en modification
                return FunctionManager.Instance.GetFunction("138") != null && FunctionManager.Instance.GetFunction("138").RightType == RightType.Modify ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Droits pour afficher la page PER
        /// </summary>
        public static Visibility PERTabItemVisibility
        {
            // Same rule as the PAC tab, applied to function 275.
            get
            {
                //Si le droit 275 existe et est en modification
                return FunctionManager.Instance.GetFunction("275") != null && FunctionManager.Instance.GetFunction("275").RightType == RightType.Modify
                            ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public DiagnosisSummary DiagSummary { get; private set; }

        /// <summary>
        /// Commande permettant d'afficher les diagnostics phytosanitaires de la ligne sélectionnée
        /// </summary>
        public ViewCommand PhytoDiagnosisCommand => GetValue(PhytoDiagnosisCommandProperty);

        #endregion

        #endregion

        #endregion

        #region Methods

        #region OverriderdMethods

        /// <summary>
        /// Manage the start of the traceability
        /// </summary>
        protected override void ManageTraceStart()
        {
            // The base start runs first. The diagnosis column is cleared only when this module is
            // the current module, so other modules' columns stay untouched.
            base.ManageTraceStart();
            if (this.CurrentModule == this)
                this.ClearDiagnosisColumn();
        }

        /// <summary>
        /// Calcule l'identifiant de l'entité associable à la sélection courante.
        /// </summary>
        /// <returns></returns>
        protected override List<PlotView> GetMapLinkedViewForAssociateTrace(PlotView viewToAssociate)
        {
            // Starts empty, so a view that is not a main plot returns no linked views.
            var linkedView = new List<PlotView>();

            // liaison dose <-> trace
            if (viewToAssociate.PlotCrop.PVPlotKind == PVPlotKinds.Main)
            {
                // Keeps children of this main plot: every dose plot, and any secondary plot that
                // has no map object yet and whose Surface equals the main plot's Surface. For
                // example, a main plot of 2.5 with an unlinked secondary of 2.5 drags that
                // secondary into the association, while a secondary of 1.0 stays out.
                linkedView = this.CurrentItems.Where(item => viewToAssociate.Id == item.PlotCrop.MainPlotId)
                    .Where(plot => (plot.PlotCrop.PVPlotKind == PVPlotKinds.Dose)
                                   || (plot.PlotCrop.PVPlotKind == PVPlotKinds.Secondary
                                       && plot.MapObjectId == Guid.Empty
                                       && plot.PlotSurfaces.Surface == viewToAssociate.PlotSurfaces.Surface))
                    .ToList();
            }
            return linkedView;
        }

        /// <summary>
        /// Associe la trace à la sélection
        /// </summary>
        protected override void AfterAssociateTrace(PlotView view)
        {
            // Only main plots can receive a default business kind.
            if (view.PlotCrop.PVPlotKind == PVPlotKinds.Main)
            {
                // Applies only when the plot has no business kind and the active sheet is of Map
                // kind. BeginEdit is called before the value is assigned. First throws if the
                // sheet has no Island object kind.
                if (GuidHelper.IsNullOrEmpty(view.ObjectBusinessKindId) && this.LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Map)
                {
                    view.BeginEdit();
                    view.ObjectBusinessKindId = this.LookupActiveSheet.SheetBusinessKind.ObjectBusinessKinds
                                .First(it => it.ObjectKind == ObjectKind.Island).Id;
                } 
            }
            // Yield wraps the single view in a sequence for the operations API. The notification
            // runs before the base completes the association.
            this.PlantingPlotOperations.TraceAssociated(view.Yield());
            base.AfterAssociateTrace(view);
        }

        /// <summary>
        /// Gets all the traces of the link
        /// </summary>
        protected override List<PlotView> GetMapLinkedViewForSeparateTrace(PlotView viewToDissociate)
        {
            // initialisation
            var linkedView = new List<PlotView>();

            // liaison dose <-> trace
            if (viewToDissociate.PlotCrop.PVPlotKind == PVPlotKinds.Main)
            {
                // Mirrors the association lookup, but picks secondary plots that already have a
                // map object and compares PlanSurface instead of Surface.
                linkedView = this.CurrentItems.Where(
                    item =>
                        viewToDissociate.Id == item.PlotCrop.MainPlotId).Where(
                            plot =>
                                (plot.PlotCrop.PVPlotKind == PVPlotKinds.Dose)
                                || (plot.PlotCrop.PVPlotKind == PVPlotKinds.Secondary
                                    && plot.MapObjectId != Guid.Empty
                                    && plot.PlotSurfaces.PlanSurface == viewToDissociate.PlotSurfaces.PlanSurface)).
                    ToList();
            }
            return linkedView;
        }

        /// <summary>
        /// Changes the incomplete result from the trace into a full object to work locally
        /// </summary>
        protected override void ChangeToFullObject(List<PlotView> traceList)
        {
            // The base conversion runs first; each converted trace is then completed locally.
            base.ChangeToFullObject(traceList);
            foreach (var trace in traceList)
            {
                trace.PlotDescription.BeginEdit();
                // A trace without a name gets the FieldNumber resource text, formatted with its
                // EDI code.
                if (string.IsNullOrEmpty(trace.PlotDescription.Name))
                    trace.PlotDescription.Name = ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.FieldNumber", trace.PlotDescription.EDICode);

                // Default dates are applied only when both the sowing and harvesting dates are
                // missing. If either one is set, neither is filled.
                if (!trace.PlotCrop.EstimatedSowingDate.HasValue && !trace.PlotCrop.EstimatedHarvestingDate.HasValue)
                {
                    // The year comes from the harvest year lookup and the country from the
                    // installed licence. The cast throws if the licence is not an
                    // InstalledLicenceBase.
                    var harvestYear = this.LookupHarvestYearDataProvider.GetEntity(trace.PlotDescription.HarvestYearId).YearId;
                    var country = ((InstalledLicenceBase)ClientContext.Current.InstalledLicence).Country;
                    var plotRule = new PlotRule();
                    var cropDefaultDates = plotRule.GetCropDefaultDates(harvestYear, country);
                    trace.PlotCrop.EstimatedSowingDate = cropDefaultDates.SowingDate;
                    trace.PlotCrop.EstimatedHarvestingDate = cropDefaultDates.HarvestingDate;
                }

                BusinessResult result;
                // Asks the plot service whether the EDI code is already used for this farm and
                // harvest year, taking the trace flag into account.
                var used = ServiceProviderHelper<IInputPlotService>.Instance.CodeIsUsed(trace.PlotDescription.EDICode, trace.IsTrace, trace.PlotDescription.FarmId, trace.PlotDescription.HarvestYearId, out result);
                // A code reported as used is cleared, so the converted plot does not keep it.
                if (used)
                    trace.PlotDescription.EDICode = string.Empty;
                // The business result is checked after the code has possibly been cleared, for
                // every trace in the loop.
                this.CheckBusinessResult(result);
            }
            // Reloads the plots once, after all traces have been completed.
            this.GetCurrentPlots();
        }

        /// <summary>
        /// Can the trace be separated from the map
        /// </summary>
        protected override bool CanBeSeparate(PlotView view)
        {
            // A view that is itself a trace cannot be separated.
            if (view.IsTrace)
                return false;

            BusinessResult res;
            // The check passes true as the trace flag. Separation is allowed only when the service
            // reports that the code is unused, and the result is checked before returning.
            var used = ServiceProviderHelper<IInputPlotService>.Instance.CodeIsUsed(view.PlotDescription.EDICode, true, view.PlotDescription.FarmId, view.PlotDescription.HarvestYearId, out res);
            this.CheckBusinessResult(res);
            return (!used);
        }

        /// <summary>
        /// Sets the flags that FinallySeparateTrace restores, then lets the base prepare the
        /// separation.
        /// </summary>
        protected override void BeforeSeparateTrace(IEnumerable<PlotView> toSeparate)
        {
            //on désactive le calcul de la surface dans map uniquement sur le traitement de séparation car c'est très couteux
            _isSurfacesToCalculate = false;

            // Freezes details navigation while views are being separated.
            FreezeDetailsNavigation = true;

            base.BeforeSeparateTrace(toSeparate);
        }
        protected override void AfterSeparateTrace(IEnumerable<PlotView> views)
        {
            // The planting operations are notified and the plots reloaded before the base finishes
            // the separation.
            PlantingPlotOperations.TraceDissociated(views);
            this.GetCurrentPlots();
            base.AfterSeparateTrace(views);
        }
        protected override void FinallySeparateTrace()
        {
            // Restores both flags set in BeforeSeparateTrace, re-enabling details navigation and
            // map surface calculation.
            FreezeDetailsNavigation = false;
            _isSurfacesToCalculate = true;
        }


        /// <summary>
        /// Shows a message to warn the user the view could not be separated from the map
        /// </summary>
        protected override void ShowImpossibleSeparationMessage(List<PlotView> cannotSeparate)
        {
            // An empty list shows no dialog.
            if (!cannotSeparate.Any())
                return;

            // Builds one bullet line per plot name. For plots named A and B the text is "- A", a
            // newline, "- B", a newline, and it fills the placeholder of the resource message.
            var message = new StringBuilder();
            foreach (var view in cannotSeparate)
            {
                message.Append("- ");
                message.Append(view.PlotDescription.Name);
                message.AppendLine();
            }
            const string msg = "Core.Parcels.Plot.InputPlotForm.SeparateTraceImpossible";
            // Formatting uses the current culture and the StringBuilder's text as the single
            // argument.
            var messageStr = String.Format(CultureInfo.CurrentCulture, ApplicationResources.Instance.GetString(msg), message);
            DialogBox.ShowMessage(messageStr, MessageBoxButton.OK);
        }

        /// <summary>
        /// Gestionnaire des graphiques
        /// </summary>
        public GraphManager GraphManager
        {
            get { return _graphManager; }
            set
            {
                // Assigns only when the reference differs, so setting the same manager again does
                // nothing.
                if (!ReferenceEquals(_graphManager, value))
                {
                    _graphManager = value;
                }
            }
        }

        /// <summary>
        /// Sélectionner le graphique associé au champ sélectionné sur la carte
        /// </summary>
        public override void ValidateCancelableSelection()
        {
            // After the base validates the selection, graphs are shown only when the active sheet
            // enables them; Value throws if that setting is null.
            base.ValidateCancelableSelection();
            if (SheetModule.ActiveSheet.MapSheetSettings.IsGraphEnable.Value)
                this.ShowGraphes();
        }

        /// <summary>
        /// A single click on exactly one object, without Ctrl, is handled here when graphs are
        /// enabled. Multi-selection, double clicks and Ctrl clicks always go to the base.
        /// </summary>
        public override void MapClicked(ClickEventArgs e, bool isDblClick)
        {
            //On passe le controle tant qu'on est en mode multi-sélections.
            if (e.Ids.Count == 1 && !isDblClick && (Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                if (SheetModule.ActiveSheet.MapSheetSettings.IsGraphEnable.Value)
                {
                    // BeginInvoke queues the work on the current thread's dispatcher, so the
                    // current item moves to the clicked object and the graphs are shown after this
                    // handler returns. In this branch the base click handling is not called.
                    Dispatcher.CurrentDispatcher.BeginInvoke(
                        new System.Action(() =>
                        {
                            MoveCurrentToMapObjectId(e.Ids.First());
                            ShowGraphes();
                        })
                    );
                }
                else
                {
                    base.MapClicked(e, isDblClick);
                }
            }
            else
            {
                base.MapClicked(e, isDblClick);
            }
        }

        private void ShowGraphes()
        {
            // Graphs are shown only when exactly one item is selected and the sheet has legend
            // graph settings. The manager is created on first use and reused afterwards.
            if (this.GetSelectedIds().Count == 1 && SheetModule.ActiveSheet.MapSheetSettings.LegendGraphSettings != null)
            {
                if (GraphManager == null)
                    GraphManager = new GraphManager(this);
                GraphManager.ShowGraphes();
            }

        }

        #endregion

        #endregion

        /// <summary>
        /// Exécution de la commande de diagnostic phytosanitaire
        /// </summary>
        private static void PhytoDiagnosisCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputPlotModule> e)
        {
            // Runs the shared diagnosis routine with the Pest category, no extra diagnosis kind
            // and the resource key shown when diagnosis is unavailable.
            DiagnosisExecute(sender, e, DiagnosisCategory.Pest, DiagnosisKind.None, 9, "Core.Parcels.Plot.InputPlotForm.DiagnosisOnlyAvailableText", true);
        }

        public override void ComputeLegend()
        {
            // Without a map engine no legend is built.
            if (MapEngine == null)
                return;
            // The SAU surface is computed once and passed to the branches below that total by
            // surface.
            decimal sauSurface = PlotLegendMaker.GetSauSurface(this);
            // Intra-plot themes use a numeric legend. A None right on function 152 is raised to
            // Read so the legend stays at least readable.
            if (this.CurrentTheme.ThemeKind == ThemeKind.IntraPlot)
            {
                var numericItem = ServiceProviderHelper<INumericLegendService>.Instance.Load(this.CurrentTheme.Id, PVContextManager.CurrentSettingMode);
                RightType rightTypeOnLastAction = FunctionManager.Instance.GetFunction("152").RightType;
                rightTypeOnLastAction = rightTypeOnLastAction == RightType.None ? RightType.Read : rightTypeOnLastAction;
                this.CheckBusinessResult(numericItem);
                // The value header is built from the unit of the loaded numeric legend, after its
                // business result has been checked.
                this.UpdateLegend(PlotFilter, rightTypeOnLastAction , PlotLegendMaker.GetNumericThemeValueHeader(this.CurrentTheme.Theme, this, numericItem.Value.UnitId), true, false, LegendTotalisationTypes.Surface, LegendValueTypes.String, sauSurface);

                return;
            }

            // Raster themes use no plot filter and no totalisation. The right comes from the
            // aspect rule code and the header from the unit entity of the numeric legend.
            if (this.CurrentTheme.ThemeKind == ThemeKind.IntraPlotDaubUpdatedRaster)
            {
                var numericItem = ServiceProviderHelper<INumericLegendService>.Instance.Load(this.CurrentTheme.Id, PVContextManager.CurrentSettingMode);
                this.CheckBusinessResult(numericItem);
                this.UpdateLegend(null, FunctionManager.Instance.GetFunction(AspectRule.LegendObjectKindRightCode).RightType, PlotLegendMaker.GetRasterThemeValueHeader(this.CurrentTheme.Theme, this.InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(numericItem.Value.UnitId)), false, false, LegendTotalisationTypes.None, LegendValueTypes.String);
                return;
            }

            // All other themes are chosen by their Theme value.
            switch (this.CurrentTheme.Theme)
            {
                case Theme.ObjectKind:
                    this.UpdateObjectKindLegend(true, LegendTotalisationTypes.Surface, sauSurface);
                    break;
                case Theme.LastActionRealized:
                    RightType rightType = FunctionManager.Instance.GetFunction("152").RightType;
                    rightType = rightType == RightType.None ? RightType.Read : rightType;
                    this.UpdateLegend(PlotFilter, rightType, ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.LastActionRealized"), true, true, LegendTotalisationTypes.Surface, LegendValueTypes.String, sauSurface);
                    break;

                default:
                    var plotLegend = new PlotLegendMaker(this);
                    plotLegend.MakeLegend();
                    this.CheckBusinessResult(plotLegend.Result.BusinessResult);
                    // LoadAspects must run before the projection below, because AspectFromId reads
                    // the surfaces of these aspects.
                    this.LoadAspects(from item in plotLegend.Result.Items select item.AspectId);
                    var aspects = (from item in plotLegend.Result.Items select new LegendItem { Aspect = new Aspect { Id = item.AspectId, AspectSurface = this.AspectDataProvider.AspectFromId(item.AspectId).AspectSurface }, AspectRightType = plotLegend.Result.AspectRightType, MapLegendItem = new MapLegendItem { AspectId = item.AspectId, Percentage = item.Percentage, Surface = item.Surface, ThemeValue = item.Label }, SurfaceFormat = this.SurfaceFormat }).ToList();
                    Guid defaultAspectId = AspectDataProvider.GetDefaultAspect(this.MapCategorySheetView.MapSheetSettings.ThemeVariableId);

                    // LongString is used only for the theoretical organism theme when right 239 is
                    // None and no legend item uses the default aspect. Otherwise the values are
                    // String.
                    LegendValueTypes type = (CurrentTheme.Theme == Theme.TheoricalOrganism && FunctionManager.Instance.GetFunction("239").RightType == RightType.None && aspects.All(it => it.Aspect.Id != defaultAspectId))
                        ? LegendValueTypes.LongString : LegendValueTypes.String;

                    this.UpdateLegend(aspects, plotLegend.Result.LegendHeader, true, true, LegendTotalisationTypes.Surface, type, sauSurface);
                    break;
            }
        }
        /// <summary>
        /// Refreshes the plot list whenever aspects change. For an intra-plot raster theme, the
        /// stored raster tiles for the current user and theme variable are deleted, and then the
        /// aspects of every current item's map object are refreshed. When there is no current
        /// theme, only the list is refreshed.
        /// </summary>
        private void AspectDataProvider_AspectsModified(object sender, AspectDataProvider.AspectsModifiedEventArgs e)
        {
            this.CurrentPlots.Refresh();

            if (this.CurrentTheme?.ThemeKind == ThemeKind.IntraPlotDaubUpdatedRaster)
            {
                this.CheckBusinessResult(ServiceProviderHelper<IMapService>.Instance.DeleteIntraPLotRasterWithTiles(PVContextManager.GetCurrentThirdUserId(), this.MapCategorySheetView.MapSheetSettings.ThemeVariableId));
                this.RefreshMapAspects(this.CurrentItems.Select(item => item.MapObjectId).ToList());
            }
        }
    }
}
