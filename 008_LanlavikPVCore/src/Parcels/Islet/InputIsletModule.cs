/*
 * Drives the islet list and its map editing. LoadData fills CurrentItems from the islet service in
 * pages, after checking a count threshold. Many getters turn function rights and the active sheet
 * into RightType values for buttons and columns. The PAC diagnosis commands run RunDiagnosis,
 * which fills each view's Diagnosis, the summary banner, map labels and a per-islet BusinessResult
 * cache that the current-item handler reads. Saving goes through Manager_SaveExecuted, which picks
 * the cut, merge or move path, or else runs delete, add and update in turn, then sends
 * notifications and refreshes the map. Handlers are attached by InitializeEvents when the module
 * is built and when it becomes current again. RemoveEvents detaches them when it stops being
 * current.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Data.Internal;
using Lanlavik.IC.Common.Linq;
using Lanlavik.IC.Core;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Tools;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.BusinessFilter;
using Lanlavik.PV.Common.List.City;
using Lanlavik.PV.Common.List.Unit;
using Lanlavik.PV.Common.Location;
using Lanlavik.PV.Common.Map;
using Lanlavik.PV.Common.Map.Config.Sheet;
using Lanlavik.PV.Common.Map.Representation;
using Lanlavik.PV.Common.Parcel;
using Lanlavik.PV.Common.Parcels;
using Lanlavik.PV.Common.Parcels.Islet;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third.Farm;
using Lanlavik.PV.Common.UIEntityForm;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.City;
using Lanlavik.PV.Core.List.Unit;
using Lanlavik.PV.Core.Location;
using Lanlavik.PV.Core.Map;
using Lanlavik.PV.Core.Map.Representation;
using Lanlavik.PV.Core.Map.Representation.Legend;
using Lanlavik.PV.Core.Map.Representation.Legend.Islet;
using Lanlavik.PV.Core.Map.Spreading;
using Lanlavik.PV.Core.Map.UIMapForm;
using Lanlavik.PV.Core.Mobility;
using Lanlavik.PV.Core.Parcels.Islet.InputIslet;
using Lanlavik.PV.Core.Parcels.Islet.OverlapCorrection;
using Lanlavik.PV.Core.Parcels.Plot;
using Lanlavik.PV.Core.Parcels.Plot.InputPlot;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Third.Farm;
using Lanlavik.PV.Core.UIEntityForm;
using Lanlavik.PV.Engine.Diagnosis;
using Lanlavik.Progiciel.Windows.Input;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Input;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Rights;
using Math = Lanlavik.Math;

namespace Lanlavik.PV.Core.Parcels.Islet
{
    public class InputIsletModule : PVModule<Common.Parcels.Islet.Islet, IsletView>
    {
        /// <summary>
        /// Cache for the islet surface unit, filled on the first read of IsletUnit and kept
        /// afterwards.
        /// </summary>
        private Common.List.Unit.Unit _isletUnit;
        /// <summary>
        /// Zero means "not computed yet". DecimalNumber searches the unit settings again on every
        /// read while this is zero, so a configured precision of 0 is looked up each time.
        /// </summary>
        private int _decimalNumber;
        /// <summary>
        /// Cache of identification images, loaded on the first read of Images. It supplies the
        /// default image of new islets.
        /// </summary>
        private ImageCollection _images;
        /// <summary>
        /// Last diagnosis result split per islet and keyed by islet Id. It is null while no
        /// diagnosis is shown, and the current-item handler uses it to show the selected islet's
        /// field-level violations.
        /// </summary>
        private Dictionary<Guid, BusinessResult> _dicDiagnosticBRByIslet;
        /// <summary>
        /// Guard that keeps InitializeEvents from attaching the same handlers twice. RemoveEvents
        /// resets it so that the next BecomeCurrentModule attaches them again.
        /// </summary>
        private bool _isInitializeEvents;
        /// <summary>
        /// Set after the business filter has been loaded once, so later LoadData calls reuse the
        /// filter the user has edited.
        /// </summary>
        private bool _isFilterLoaded;

        /// <summary>
        /// Cache behind SurfaceLookupUnit. LoadData resets it so that the unit is read again from
        /// the current settings.
        /// </summary>
        private LookupUnit _surfaceLookupUnit;
        /// <summary>
        /// Id of the first identification image. It is chosen on the first new islet and then
        /// reused for every later one.
        /// </summary>
        private Guid _defaultImageId = Guid.Empty;
        /// <summary>
        /// Views selected for the merge. Merge sets it, and SaveMerge and
        /// RefreshPlotModuleAfterSave read it after the save.
        /// </summary>
        private List<IsletView> _mergeIslets;
        /// <summary>
        /// Islet built from the merged islets. It replaces them in CurrentItems until the merge is
        /// saved.
        /// </summary>
        private Common.Parcels.Islet.Islet _resultMergeIslet;
        /// <summary>
        /// True while AddSort rewrites the grid's sort descriptions, so the CollectionChanged
        /// handler ignores those changes and does not record them as user choices.
        /// </summary>
        private bool _isSorting;
        /// <summary>
        /// Sort keys the user chose. AddSort replays them after each diagnosis so that the
        /// diagnosis key can be put in front without losing the user's order.
        /// </summary>
        private SortDescriptionCollection _currentSortDescriptions;

        public string IsletNameLabel
        {
            get { return ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.IsletNameLabel"); }
        }

        #region [Model]

        #region Wizard

        /// <summary>
        /// ReadWrite when function "24" grants modification or creation. Outside map mode that
        /// right alone is enough. In map mode the main sheet must also be active. Example: creation
        /// right, map mode, secondary sheet active gives None.
        /// </summary>
        [DependOn("ActiveSheetId")]
        [DependOn("IsMapMode")]
        public virtual RightType WizardImportOverrideRightType
        {
            get
            {
                if (FunctionManagerClientHelper.IsRightTypeModification(FunctionManager.Instance, "24") ||
                    FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "24"))
                {
                    if (IsMapMode)
                    {
                        if (IsMainSheetActive)
                        {
                            return RightType.ReadWrite;
                        }
                        else
                        {
                            return RightType.None;
                        }
                    }
                    else
                    {
                        return RightType.ReadWrite;
                    }
                }
                else
                {
                    return RightType.None;
                }
            }
        }

        /// <summary> Gets the right type for the "Cadastral plot wizard import" button. </summary>
        /// <value> <c>ReadWrite</c> when the right for adding a plot from cadastre is enabled, and the relevant
        /// sheet is displayed; <c>None</c> otherwise. </value>
        [DependOn("ActiveSheetId")]
        [DependOn("IsMapMode")]
        public RightType CadastralPlotWizardImportOverrideRightType
        {
            get
            {
                // Unlike the general wizard import, this button is only offered in map mode, and
                // only while the active sheet's business kind is CadastralPlot.
                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "181"))
                {
                    if (IsMapMode)
                    {
                        if (LookupActiveSheet != null && LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.CadastralPlot)
                        {
                            return RightType.ReadWrite;
                        }
                        else
                        {
                            return RightType.None;
                        }
                    }
                    else
                    {
                        return RightType.None;
                    }
                }
                else
                {
                    return RightType.None;
                }
            }
        }

        /// <summary>Gets the right type used on TablePanel.OverrideTable.</summary>
        /// <remarks>Disable the Islet information fields when the list is empty.</remarks>
        /// <value>The right type used on TablePanel.OverrideTable.</value>
        [DependOn("CurrentItems.CurrentPosition")]
        public RightType TablePanelOverrideRightType
        {
            // An empty list or no current item gives ReadOnly, which disables the islet detail
            // fields instead of hiding them.
            get { return CurrentItems.CurrentItem == null ? RightType.ReadOnly : RightType.ReadWrite; }
        }

        #endregion Wizard

        #region Secondary Objects

        /// <summary>
        /// Gets the right type for the "secondary sheets wizard import" button.
        /// </summary>
        /// <value>
        /// <c>ReadWrite</c> when the right for adding to relevant secondary sheets is enabled, and the relevant
        /// sheet is displayed; <c>None</c> otherwise.
        /// </value>
        [DependOn("ActiveSheetId")]
        [DependOn("IsMapMode")]
        public RightType SecondaryObjectWizardImportOverrideRightType
        {
            get
            {
                // All of these must hold: map mode, an active secondary sheet with geometry or
                // projected geometry, a non-point geometry type, and creation right on "170" for
                // island-linked sheets or on "171" for linear-linked ones. Example: a linear sheet
                // with creation right only on "170" gives None.
                if (IsMapMode && LookupActiveSheet != null &&
                    (LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.SecondarySheetWithGeometry ||
                    LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.SecondarySheetWithProjectedGeometry) &&
                    LookupActiveSheet.SheetBusinessKind.SheetBusinessKindType != SheetBusinessKindType.Point &&
                    ((FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "170") &&
                    LookupActiveSheet.RightLinkLevel == RightLinkLevel.Island) ||
                    (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "171") &&
                    LookupActiveSheet.RightLinkLevel == RightLinkLevel.Linear)))
                {
                    return RightType.ReadWrite;
                }
                else
                {
                    return RightType.None;
                }
            }
        }

        /// <summary>
        /// Gets the import secondary object title.
        /// </summary>
        /// <value>
        /// The import secondary object title.
        /// </value>
        [DependOn("ActiveSheetId")]
        [DependOn("IsMapMode")]
        public string ImportSecondaryObjectTitle
        {
            get
            {
                // Map mode is not checked here, so the title follows only the active sheet's kind.
                // Any other sheet gets an empty title.
                if (LookupActiveSheet != null &&
                    (LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.SecondarySheetWithGeometry ||
                    LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.SecondarySheetWithProjectedGeometry))
                {
                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.Message.ImportDraw");
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the right type for the "secondary sheets wizard export" button.
        /// </summary>
        /// <value>
        /// <c>ReadWrite</c> when the right for exporting relevant secondary sheets is enabled, and the relevant
        /// sheet is displayed; <c>None</c> otherwise.
        /// </value>
        [DependOn("ActiveSheetId")]
        [DependOn("IsMapMode")]
        public RightType SecondaryObjectWizardExportOverrideRightType
        {
            get
            {
                // Same sheet conditions as the import button, but the rights checked are the
                // Exporting rights of "170" and "171" instead of creation.
                if (IsMapMode && LookupActiveSheet != null &&
                    (LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.SecondarySheetWithGeometry ||
                    LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.SecondarySheetWithProjectedGeometry) &&
                    LookupActiveSheet.SheetBusinessKind.SheetBusinessKindType != SheetBusinessKindType.Point &&
                    ((FunctionManagerClientHelper.HasRight(FunctionManager.Instance, "170", RightKind.Exporting) &&
                    LookupActiveSheet.RightLinkLevel == RightLinkLevel.Island) ||
                    (FunctionManagerClientHelper.HasRight(FunctionManager.Instance, "171", RightKind.Exporting) &&
                    LookupActiveSheet.RightLinkLevel == RightLinkLevel.Linear)))
                {
                    return RightType.ReadWrite;
                }
                else
                {
                    return RightType.None;
                }
            }
        }

        #endregion Secondary Objects

        #region Parcel

        /// <summary> Gets the right type for the "plot wizard import" button. </summary>
        /// <value> <c>ReadWrite</c> when the right for adding plots is enabled, and the relevant
        /// sheet is displayed; <c>None</c> otherwise. </value>
        [DependOn("ActiveSheetId")]
        [DependOn("IsMapMode")]
        public RightType PlotWizardImportOverrideRightType
        {
            get
            {
                // Needs creation right on "4", map mode and an active Parcel sheet. Every other
                // combination gives None.
                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "4"))
                {
                    if (IsMapMode)
                    {
                        if (LookupActiveSheet != null && LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Parcel)
                        {
                            return RightType.ReadWrite;
                        }
                        else { return RightType.None; }
                    }
                    else { return RightType.None; }
                }
                else { return RightType.None; }
            }
        }

        #endregion Parcel

        public override string TitleAddId
        {
            get
            {
                // Returns a resource key, not text. When the current item is a trace, the add
                // title becomes the trace-drawing title.
                if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.IsTrace)
                {
                    return "Core.Map.UIMapForm.UIMapForm.DrawIsletTrace";
                }
                return "Core.Parcels.Islet.InputIsletForm.NewIsletTitle";
            }
        }

        public override string TitleModificationId
        {
            get
            {
                // Same switch for the modification title: a trace current item gets the trace
                // title key, everything else the islet list title key.
                if (CurrentItems.CurrentItem != null && CurrentItems.CurrentItem.IsTrace)
                {
                    return "Core.Map.UIMapForm.UIMapForm.Trace";
                }
                return "Core.Parcels.Islet.InputIsletForm.IsletListTitle";
            }
        }

        public IsletFilter IsletFilter
        {
            // Relies on BusinessFilterModule being an IsletBusinessFilterModule, as the
            // constructor taking a filter module sets it.
            get { return ((IsletBusinessFilterModule)BusinessFilterModule).CurrentEntity; }
            set { ((IsletBusinessFilterModule)BusinessFilterModule).CurrentEntity = value; }
        }

        public override bool HasBusinessFilterApplied
        {
            // The getter ignores any value stored through the setter. It is computed each time
            // from the islet filter's emptiness and the secondary-sheet filter flag.
            get { return !IsletFilter.IsEmpty() || HasSecondarySheetBusinessFilterApplied; }
            set { base.HasBusinessFilterApplied = value; }
        }

        public Common.List.Unit.Unit IsletUnit
        {
            get
            {
                // The unit is loaded on demand and any business violation is thrown. A null result
                // is not cached, so the next read calls the service again.
                if (_isletUnit == null)
                {
                    BusinessResult br;
                    _isletUnit = ServiceProviderHelper<ILoadUnitService>.Instance.LoadPlotKindSurfaceUnit(PlotKindSurfaceUnitType.Islet, out br);
                    ThrowBusinessResult(br);
                }
                return _isletUnit;
            }
        }

        public ImageCollection Images
        {
            get
            {
                // Loaded on demand. Violations go through CheckBusinessResult rather than being
                // thrown, so the images are cached even when warnings were reported.
                if (_images == null)
                {
                    BusinessResult br;
                    _images = ServiceProviderHelper<IImageLibraryService>.Instance.LoadImagesByConcept(Concept.Identification, out br);
                    CheckBusinessResult(br);
                }
                return _images;
            }
        }

        public int DecimalNumber
        {
            get
            {
                // Takes the DecimalNumber of the unit settings entry whose PlotKindId equals the
                // islet surface unit type converted to an integer. With no settings or an empty
                // collection it stays 0.
                if (_decimalNumber == 0)
                {
                    var settings = SettingsManager.GetSettings<UnitSettings>();
                    if (settings != null)
                    {
                        var unitCollection = settings.PlotKindSurfaceUnitCollection;
                        if (unitCollection.Count > 0)
                        {
                            _decimalNumber = unitCollection.Where(plotKindUnit => plotKindUnit.PlotKindId ==
                                Convert.ToInt32(EnumHelperPV.StringValueOf(PlotKindSurfaceUnitType.Islet)))
                                .Select(plotKindUnit => plotKindUnit.DecimalNumber)
                                .First();
                        }
                    }
                }

                return _decimalNumber;
            }
            set { _decimalNumber = value; }
        }

        public override string SurfaceFormat
        {
            get { return GetValue(SurfaceFormatProperty); }
            set { SetValue(SurfaceFormatProperty, value); }
        }

        public string UnitSurfaceLabel
        {
            get { return (IsletUnit != null) ? IsletUnit.Symbol : string.Empty; }
        }

        [DependOn("CurrentItems.DataTotal.Surface")]
        public decimal TotalSurface
        {
            get
            {
                Decimal? value = null;
                if (CurrentItems.HasDataTotal)
                {
                    // The total is only read when CurrentItems has totals. LoadData registers the
                    // Surface and PlanSurface sums.
                    value = (Decimal?)CurrentItems.DataTotal.GetTotal(IsletView.SurfaceProperty.Name);
                }
                if (value == null)
                {
                    value = new Decimal();
                }
                // A missing total counts as 0. The value is formatted with SurfaceFormat and
                // parsed back, both in the current culture, which rounds it to the format's
                // precision. Example: format "0.00" and total 12.3456 give "12.35", then 12.35.
                return Convert.ToDecimal(string.Format(CultureInfo.CurrentCulture, "{0:" + SurfaceFormat + "}", value.Value), CultureInfo.CurrentCulture);
            }
        }

        [DependOn("CurrentItems.DataTotal.PlanSurface")]
        public decimal TotalPlanSurface
        {
            get
            {
                Decimal? value = null;
                if (CurrentItems.HasDataTotal)
                {
                    value = (Decimal?)CurrentItems.DataTotal.GetTotal(IsletView.PlanSurfaceProperty.Name);
                }
                if (value == null)
                {
                    value = new Decimal();
                }
                // Same round trip as TotalSurface, applied to the PlanSurface sum.
                return Convert.ToDecimal(string.Format(CultureInfo.CurrentCulture, "{0:" + SurfaceFormat + "}", value.Value), CultureInfo.CurrentCulture);
            }
        }

        #region Diagnosis

        /// <summary>
        /// Kind of the diagnosis on display, or None. BecomeCurrentModule and AfterSuccessfulSave
        /// rerun a diagnosis from this value.
        /// </summary>
        public DiagnosisKind CurrentDiagnosis
        {
            get { return GetValue(CurrentDiagnosisProperty); }
            set { SetValue(CurrentDiagnosisProperty, value); }
        }

        /// <summary>
        /// ReadOnly shows the diagnosis column after a run and None hides it. AddSort adds the
        /// diagnosis sort key only while this is ReadOnly.
        /// </summary>
        public RightType DisplayDiagnosisPACColumn
        {
            get { return GetValue(DisplayDiagnosisPACColumnProperty); }
            set { SetValue(DisplayDiagnosisPACColumnProperty, value); }
        }

        /// <summary>
        /// Banner that shows the alert or no-alert text of the last diagnosis. It is created in the
        /// constructor, so it is never null afterwards.
        /// </summary>
        public DiagnosisSummary DiagSummary { get; private set; }

        public ViewCommand CloseCurrentDiagnosisCommand
        {
            get { return GetValue(CloseCurrentDiagnosisCommandProperty); }
        }

        /// <summary>
        /// Static command callback that forwards to the instance method of the module the command
        /// runs on.
        /// </summary>
        private static void CloseCurrentDiagnosisExecute(object sender, ViewCommandExecutedEventArgs<InputIsletModule> e)
        {
            e.EntityView.CloseCurrentDiagnosisExecute();
        }

        private void CloseCurrentDiagnosisExecute()
        {
            // Closing the diagnosis clears its column, summary, labels and cached results in one
            // step.
            ClearDiagnosisPAC();
        }

        public static RightType DiagnosisPACCommandRightType
        {
            get
            {
                // ReadWrite only when neither function "138" nor function "114" has the None right
                // type. Otherwise None.
                var rightType = RightType.None;
                if (!FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "138") &&
                    !FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "114"))
                {
                    rightType = RightType.ReadWrite;
                }
                return rightType;
            }
        }

        [DependOn("ActiveSheetId")]
        [DependOn("IsMapMode")]
        public RightType DiagnosisIsletPACCommandRightType
        {
            get
            {
                // In map mode the islet diagnosis also needs an active Islet sheet. Outside map
                // mode it follows the general PAC right alone.
                if (IsMapMode)
                {
                    if (LookupActiveSheet != null && LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Islet &&
                        DiagnosisPACCommandRightType == RightType.ReadWrite)
                    {
                        return RightType.ReadWrite;
                    }
                    else
                    {
                        return RightType.None;
                    }
                }
                else
                {
                    return DiagnosisPACCommandRightType;
                }
            }
        }

        [DependOn("ActiveSheetId")]
        [DependOn("IsMapMode")]
        public RightType DiagnosisPlotPACCommandRightType
        {
            get
            {
                // The plot diagnosis is only offered in map mode on an active Parcel sheet.
                // Outside map mode it is always None.
                if (IsMapMode)
                {
                    if (LookupActiveSheet != null && LookupActiveSheet.SheetBusinessKind.SheetBusinessKindKind == SheetBusinessKindKind.Parcel &&
                        DiagnosisPACCommandRightType == RightType.ReadWrite)
                    {
                        return RightType.ReadWrite;
                    }
                    else
                    {
                        return RightType.None;
                    }
                }
                else
                {
                    return RightType.None;
                }
            }
        }

        /// <summary>
        /// True only while DiagnosisPACCommand runs a diagnosis. AddSort, called at the end of the
        /// display, then puts the diagnosis key first. A later sort change with the flag false
        /// removes that key again.
        /// </summary>
        private bool SortByDiagnosisColumn { get; set; }

        public ViewCommand DiagnosisPACGeometryCommand
        {
            get { return GetValue(DiagnosisPACGeometryCommandProperty); }
        }

        private static void DiagnosisPACGeometryCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputIsletModule> e)
        {
            InputPlotModule inputPlotModule;
            // When the plot module is current, the command is handed to InputPlotModule with the
            // plot Map kind. Otherwise this module runs its own islet map diagnosis.
            if (e.EntityView.CurrentModule is InputPlotModule)
            {
                inputPlotModule = (InputPlotModule)e.EntityView.CurrentModule;

                InputPlotModule.DiagnosisPACCommand(sender, e.Parameter, inputPlotModule, DiagnosisKind.Map);
            }
            else
            {
                DiagnosisPACCommand(sender, e.Parameter, e.EntityView, DiagnosisKind.IsletMap);
            }
        }

        public ViewCommand DiagnosisPACDataCommand
        {
            get { return GetValue(DiagnosisPACDataCommandProperty); }
        }

        private static void DiagnosisPACDataCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputIsletModule> e)
        {
            // Same routing as the geometry command, but with the Data kinds: plot Data for the
            // plot module and IsletData here.
            if (e.EntityView.CurrentModule is InputPlotModule)
            {
                var inputPlotModule = (InputPlotModule)e.EntityView.CurrentModule;
                InputPlotModule.DiagnosisPACCommand(sender, e.Parameter, inputPlotModule, DiagnosisKind.Data);
            }
            else
            {
                DiagnosisPACCommand(sender, e.Parameter, e.EntityView, DiagnosisKind.IsletData);
            }
        }

        public static void DiagnosisPACCommand(object sender, object parameter, InputIsletModule inputIsletModule, DiagnosisKind diagnoses)
        {
            // The diagnosis only runs once pending edits were saved, that is when
            // SaveExecutedDefault returns true. Otherwise nothing happens.
            if (inputIsletModule.Manager.SaveExecutedDefault(sender))
            {
                // The flag brackets RunDiagnosis so that only the AddSort reached from this run
                // sorts by the diagnosis column.
                inputIsletModule.SortByDiagnosisColumn = true;
                inputIsletModule.RunDiagnosis(diagnoses);
                inputIsletModule.SortByDiagnosisColumn = false;

                // The parameter is compared as an object reference with the Map display mode. On a
                // match, map labels are made visible so that the diagnosis labels can be seen.
                if (parameter == (object)DisplayDataModesAvailables.Map)
                {
                    inputIsletModule.SetLabelVisible(true);
                }
            }
        }

        /// <summary>
        /// Undoes everything a diagnosis set up: the column, the summary, each view's Diagnosis,
        /// the map labels, the cached per-islet results with their displayed BusinessResult, and
        /// CurrentDiagnosis.
        /// </summary>
        private void ClearDiagnosisPAC()
        {
            DisplayDiagnosisPACColumn = RightType.None;
            DiagSummary.Hide();
            if (PVMapEngine != null)
            {
                // The views are collected into a list before their Diagnosis is nulled, so the
                // label update below still covers exactly those views and sends them null labels.
                var entities = CurrentItems.Where(field => field.Diagnosis != null).ToList();
                foreach (var entity in entities)
                {
                    entity.Diagnosis = null;
                }
                UpdateDiagMapLabels(entities);
            }
            // ClearBusinessResult only runs when cached diagnosis results exist, so business
            // results unrelated to a diagnosis are kept.
            if (_dicDiagnosticBRByIslet != null)
            {
                _dicDiagnosticBRByIslet = null;
                ClearBusinessResult();
            }
            CurrentDiagnosis = DiagnosisKind.None;
        }

        private static DiagnosisItem MakeDiagnosisItem(BusinessViolation bv)
        {
            // Only the islet data-warning and geometry-warning kinds map to Warning. Every other
            // PAC error kind becomes an Error item.
            return new DiagnosisItem(
                bv.ErrorKind == BusinessErrorKindsPV.PACDiagnosis.IsletDataWarning || bv.ErrorKind == BusinessErrorKindsPV.PACDiagnosis.IsletGeometryWarning
                ? DiagnosisInfoLevel.Warning
                : DiagnosisInfoLevel.Error,
                bv.ErrorKind,
                bv.Message);
        }

        private static Parcels.Diagnosis MakeDiagnosis(IEnumerable<BusinessViolation> bvs)
        {
            // Items are ordered by descending Level value, so the level with the larger enum value
            // is listed first in the diagnosis.
            return new Parcels.Diagnosis(bvs.Select(item => MakeDiagnosisItem(item)).OrderByDescending(item => item.Level));
        }

        private static void MakeDiagnosis(BusinessResult br, IDictionary<Guid, IsletView> views)
        {
            // Entity references whose Id is not among the loaded views are skipped. Each matched
            // view gets its violations sorted by ErrorKind, with duplicates removed according to
            // BusinessViolationComparer.
            foreach (var eRef in br.EntitiesRef)
            {
                Guid id = (Guid)eRef.IdEntity["Id"];
                IsletView view;
                if (views.TryGetValue(id, out view))
                {
                    view.Diagnosis = MakeDiagnosis(eRef.Violations.OrderBy(violation => violation.ErrorKind).Distinct(new BusinessViolationComparer())); 
                }
            }
        }

        private void UpdateDiagMapLabels(IEnumerable<IsletView> islets)
        {
            // Without a map engine there is nothing to label, so the call does nothing.
            if (MapEngine == null)
            {
                return;
            }

            // Islets without geometry (empty MapObjectId) have no map object and are left out. A
            // null Diagnosis in the pair removes that object's label.
            PVMapEngine.UpdateDiagnosisLabels(MapCategorySheetView.SheetId, islets
                .Where(item => item.MapObjectId != Guid.Empty)
                .Select(item => new KeyValuePair<Guid, Parcels.Diagnosis>(item.MapObjectId, item.Diagnosis)));
        }

        /// <summary>
        /// Removes the labels by sending null diagnoses while keeping each view's Diagnosis, so
        /// BecomeCurrentModule can show the labels again without rerunning.
        /// </summary>
        private void HideDiagMapLabels(IEnumerable<IsletView> islets)
        {
            if (MapEngine == null)
            {
                return;
            }

            PVMapEngine.UpdateDiagnosisLabels(MapCategorySheetView.SheetId, islets
                .Where(item => item.MapObjectId != Guid.Empty)
                .Select(item => new KeyValuePair<Guid, Parcels.Diagnosis>(item.MapObjectId, null)));
        }

        /// <summary>
        /// Builds a new result keyed by each loaded view's entity. Only property-level violations
        /// are kept, so they can be shown on fields. Null property references and islets that are
        /// not loaded are skipped.
        /// </summary>
        private static BusinessResult TransformDiagnosisBr(BusinessResult br, IDictionary<Guid, IsletView> views)
        {
            BusinessResult retBr = new BusinessResult();

            foreach (var eRef in br.EntitiesRef)
            {
                Guid id = (Guid)eRef.IdEntity["Id"];
                IsletView view;
                if (views.TryGetValue(id, out view))
                {
                    foreach (var pRef in eRef.PropertiesRef.Where(item => item != null))
                    {
                        foreach (var item in pRef.Violations)
                        {
                            retBr.EntitiesRef[view.Entity].PropertiesRef[pRef.PropertyName].Violations.Add(item);
                        }
                    }
                }
            }

            return retBr;
        }

        /// <summary>
        /// A null result shows nothing. Any Error-level violation is thrown before the column or
        /// summary changes. Otherwise the column is shown, warnings are spread onto views and
        /// fields, and the summary and sort are updated.
        /// </summary>
        private void DisplayDiagnosisBusinessResult(BusinessResult br, DiagnosisKind diagnoses)
        {
            if (br == null)
            {
                return;
            }

            if (br.HasViolations(BusinessViolationLevel.Error))
            {
                ThrowBusinessResult(br);
                return;
            }

            DisplayDiagnosisPACColumn = RightType.ReadOnly;

            int nbLaunches = 0;
            if (br.HasViolations(BusinessViolationLevel.Warning))
            {
                // The index is keyed by islet Id. MakeDiagnosis, the count below and
                // TransformDiagnosisBr all look islets up by that key.
                var isletsIndex = CurrentItems.ToDictionary(item => item.Id);
                MakeDiagnosis(br, isletsIndex);
                // Counts entity references that belong to loaded islets. Example: three
                // references, one for an islet not in CurrentItems, give 2 and the "N islets
                // contain alerts" text.
                nbLaunches = br.EntitiesRef.Count(item => isletsIndex.ContainsKey((Guid)item.IdEntity["Id"]));
                foreach (var eRef in br.EntitiesRef)
                {
                    // Entity-level violations have been copied into each view's Diagnosis.
                    // Clearing them means only property-level violations go on to the per-islet
                    // field display.
                    eRef.Violations.Clear();
                }
                var newBr = TransformDiagnosisBr(br, isletsIndex);
                PACDataDiagnosisBRProcessing(newBr);
                if (CurrentItems != null)
                {
                    // The current item's violations are shown right away. Without a current item
                    // the first islet's are shown instead.
                    if (CurrentItems.CurrentItem != null)
                    {
                        CurrentItemCheckPACDataDiagnosisBR(CurrentItems.CurrentItem.Id);
                    }
                    else if (CurrentItems.Any())
                    {
                        CurrentItemCheckPACDataDiagnosisBR(CurrentItems.First().Id);
                    }
                }
            }

            if (nbLaunches > 0)
            {
                string nbAlert = nbLaunches == 1
                                     ? ApplicationResources.Instance.GetString(
                                         "Core.Parcels.Islet.InputIsletForm.OneIsletContainsAlerts")
                                     : ApplicationResources.Instance.GetString(
                                         "Core.Parcels.Islet.InputIsletForm.NIsletsContainsAlerts", nbLaunches);

                // Only IsletData and IsletMap have a title key. Any other kind leaves an empty
                // title, and the resource lookup is skipped.
                string diagType = string.Empty;
                if (diagnoses == DiagnosisKind.IsletData)
                {
                    diagType = "Core.Parcels.Islet.InputIsletForm.PACAlert";
                }
                else if (diagnoses == DiagnosisKind.IsletMap)
                {
                    diagType = "Core.Parcels.Islet.InputIsletForm.PACMapAlert";
                }

                if (!string.IsNullOrEmpty(diagType))
                {
                    diagType = ApplicationResources.Instance.GetString(diagType);
                }
                
                DiagSummary.ShowAlert(
                    diagType,
                    nbAlert);
            }
            else
            {
                // When no loaded islet has an alert, the no-alert banner gets the data or map
                // title in the same way.
                string diagType = string.Empty;
                if (diagnoses == DiagnosisKind.IsletData)
                {
                    diagType = "Core.Parcels.Islet.InputIsletForm.DiagPAC";
                }
                else if (diagnoses == DiagnosisKind.IsletMap)
                {
                    diagType = "Core.Parcels.Islet.InputIsletForm.DiagPACMap";
                }

                if (!string.IsNullOrEmpty(diagType))
                {
                    diagType = ApplicationResources.Instance.GetString(diagType);
                }

                DiagSummary.ShowNoAlert(diagType);
            }

            // Reapplies the user's sort and then adds or removes the diagnosis key, as
            // SortByDiagnosisColumn decides.
            AddSort();
        }

        public void RunDiagnosis(DiagnosisKind diagnoses)
        {
            // in some case the current items can be Null when the main module is deleted just after the loading.
            // example: in the diagnosis button click the main module is reloaded so the current items needs to be computed again before the manual execution of a diag.
            if (CurrentItems == null)
            {
                return;
            }
                // The hourglass is stopped in the finally block even when the display throws for
                // Error violations. CurrentDiagnosis then stays None, because ClearDiagnosisPAC
                // reset it and it is only set again after a successful display.
                Hourglass.StartWait();
                try
                {
                    ClearDiagnosisPAC();
                    // With more than one selected item, only the selection is diagnosed. A single
                    // selection counts as none, so every item is diagnosed. Traces are always
                    // excluded. Example: five items with one selected gives all five, minus
                    // traces.
                    IEnumerable<IsletView> views = (CurrentItems.SelectedItems.Count > 1 ? (IEnumerable<IsletView>)CurrentItems.SelectedItems : CurrentItems.AsEnumerable()).Where(item => !item.IsTrace).ToList();
                    List<Guid> ids = views.Select(item => item.Id).ToList();
                    BusinessResult br;
                    // Each diagnosed view starts with an empty Diagnosis rather than null, so
                    // islets the service reports nothing for still count as diagnosed.
                    foreach (var item in views)
                    {
                        item.Diagnosis = new Parcels.Diagnosis(Enumerable.Empty<DiagnosisItem>());
                    }
                    // The service works on the collected Ids and reports through br. A null br
                    // makes the display step do nothing.
                    ServiceProviderHelper<IDiagnosisManagerService>.Instance.IsletDiagnosis(
                        diagnoses,
                        new DiagnosisFilter() { IsletIds = ids },
                        out br);

                    DisplayDiagnosisBusinessResult(br, diagnoses);

                    // Map labels are only refreshed in map mode. Outside it the grid column and
                    // the summary carry the result.
                    if (IsMapMode)
                    { 
                        UpdateDiagMapLabels(views);
                    }

                    // Recorded last, so a rerun after a save or on reactivation uses the same
                    // kind.
                    CurrentDiagnosis = diagnoses;
                }
                finally
                {
                    Hourglass.StopWait();
                }
        }

        private void PACDataDiagnosisBRProcessing(BusinessResult businessResult)
        {
            // the event currentItemChange is not launched only when the main grid is refreshed (unselect the current item).
            // Since we have the last businessResult we need to split it.
            _dicDiagnosticBRByIslet = new Dictionary<Guid, BusinessResult>();
            // One single-entity BusinessResult per referenced islet. Dictionary.Add throws on a
            // repeated Id, so the references must have distinct Ids.
            foreach (var entityRef in businessResult.EntitiesRef)
            {
                BusinessResult bR = new BusinessResult();
                bR.EntitiesRef.Add(entityRef);
                _dicDiagnosticBRByIslet.Add((Guid)entityRef.IdEntity["Id"], bR);
            }
        }

        private void CurrentItemCheckPACDataDiagnosisBR(Guid id)
        {
            BusinessResult brPACDataDiag;
            // Callers only reach this after the cache has been built. An islet with no entry
            // simply has no field violations to show.
            _dicDiagnosticBRByIslet.TryGetValue(id, out brPACDataDiag);
            if (brPACDataDiag != null)
            {
                // The check is queued at Loaded priority so that it runs after the grid has
                // finished changing the current item. Run at once, it would reach the detail
                // fields too early.
                Dispatcher.CurrentDispatcher.BeginInvoke(new System.Action(() => { CheckBusinessResult(brPACDataDiag); }), DispatcherPriority.Loaded);
            }
        }

        #endregion Diagnosis

        #endregion [Model]

        /// <summary>
        /// Runs the parameterless constructor first, then sets the filter module and its back
        /// reference. IsletFilter and the lookup handlers depend on that module.
        /// </summary>
        public InputIsletModule(IsletBusinessFilterModule filterModule)
            : this()
        {
            BusinessFilterModule = filterModule;
            BusinessFilterModule.HostModule = this;
        }

        /// <summary>
        /// ItemSaveMode saves each item as it is edited. Merge and cut remove this option while
        /// they run and add it back when they end.
        /// </summary>
        public InputIsletModule()
            : base(new UIModuleOption[] { UIListModuleOptions.ItemSaveMode, UIModuleBaseOptions.ValidationScopeStable })
        {
            InitializeEvents();
            InitializeExternalEvents();

            DiagSummary = new DiagnosisSummary();

            // The current-item and sort handlers are only attached here and are not removed by
            // RemoveEvents, so they outlive deactivation.
            CurrentItemsProperty.CurrentItemChange += CurrentItemsProperty_CurrentItemChange;

            CurrentItems.SortDescriptions.CollectionChanged += InputIsletModule_CollectionChanged;
        }

        private void InitializeEvents()
        {
            // The flag stops double subscription when BecomeCurrentModule calls this again after
            // the constructor already has.
            if (!_isInitializeEvents)
            {
                _isInitializeEvents = true;

                CurrentItemsProperty.DeleteRequestMessage += CurrentItemsProperty_DeleteRequestMessage;
                Manager.SaveExecuted += Manager_SaveExecuted;
                CurrentItemsProperty.PreviewFilter += CurrentItemsProperty_PreviewFilter;
                CurrentItemsProperty.DeleteItems += CurrentItemsProperty_DeleteItems;
                CurrentItemsProperty.AddItem += CurrentItemsProperty_AddItem;

                InitializeLookupEvents();
                InitalizeViewEvents();
            }
        }

        public void InitializeExternalEvents()
        {
            // A static property-level event on plot descriptions. It is attached once and left
            // attached by RemoveEvents, and its handler does nothing unless this is the main
            // module.
            PlotDescriptionView.IsletIdProperty.Changed += IsletIdProperty_Changed;
        }

        private void InitializeLookupEvents()
        {
            // The farm and city lookups share the handler name. The overload is chosen by the
            // filter type of the event arguments: LookupFarmFilter for farms, LocationFilter for
            // cities.
            LookupFarmModule.LookupEvents[IsletView.FarmIdProperty].Initialize += InputIsletModule_Initialize;
            LookupCityModule.LookupEvents[IsletView.CityIdProperty].Initialize += InputIsletModule_Initialize;
            LookupIsletPACMotivationModule.LookupEvents[IsletView.PACMotivationIdProperty].Initialize += InputIsletModule_InitializePACMotivation;
        }

        private void InitalizeViewEvents()
        {
            // These are static IsletView property events, so they fire for every islet view while
            // this module is subscribed.
            IsletView.FarmIdProperty.Changed += FarmIdProperty_Changed;
            IsletView.PVIsletKindProperty.Changed += PVIsletKindProperty_Changed;
            IsletView.IsletViewInstance.SetDefaultValues += IsletViewInstance_SetDefaultValues;
            IsletView.CityIdProperty.Changing += CityIdProperty_Changing;
            IsletView.CityIdProperty.Changed += CityIdProperty_Changed;
        }

        public void RemoveEvents()
        {
            // Clearing the guard lets InitializeEvents attach the handlers again when the module
            // becomes current.
            _isInitializeEvents = false;
            IsletView.IsletViewInstance.SetDefaultValues -= IsletViewInstance_SetDefaultValues;
            CurrentItemsProperty.DeleteRequestMessage -= CurrentItemsProperty_DeleteRequestMessage;
            Manager.SaveExecuted -= Manager_SaveExecuted;
            LookupFarmModule.LookupEvents[IsletView.FarmIdProperty].Initialize -= InputIsletModule_Initialize;
            LookupCityModule.LookupEvents[IsletView.CityIdProperty].Initialize -= InputIsletModule_Initialize;
            IsletView.CityIdProperty.Changing -= CityIdProperty_Changing;
            IsletView.CityIdProperty.Changed -= CityIdProperty_Changed;
            CurrentItemsProperty.PreviewFilter -= CurrentItemsProperty_PreviewFilter;
            CurrentItemsProperty.DeleteItems -= CurrentItemsProperty_DeleteItems;
            IsletView.FarmIdProperty.Changed -= FarmIdProperty_Changed;
            IsletView.PVIsletKindProperty.Changed -= PVIsletKindProperty_Changed;
        }

        protected override void IsMapModeChanged()
        {
            base.IsMapModeChanged();
            // Entering map mode pushes the labels for every item. Items without a Diagnosis get
            // null, which removes any stale label.
            if (IsMapMode && MapEngine != null)
            {
                UpdateDiagMapLabels(CurrentItems);
            }
        }

        public override void BecomeCurrentModule()
        {
            InitializeEvents();
            // For the main module a map diagnosis is rerun, because geometry may have been edited
            // in another module. Data diagnoses keep their stored results.
            if (IsMainModule && CurrentDiagnosis == DiagnosisKind.IsletMap)
            {
                RunDiagnosis(CurrentDiagnosis);
            }

            // Redraws the labels from the stored Diagnosis values that WasCurrentModule hid.
            if (IsMainModule && CurrentDiagnosis != DiagnosisKind.None)
            {
                UpdateDiagMapLabels(CurrentItems.Where(item => item.Diagnosis != null));
            }
            base.BecomeCurrentModule();
        }

        public override void WasCurrentModule()
        {
            RemoveEvents();
            // Labels are hidden when the module is left. A module that is not the main one also
            // throws its diagnosis away, while the main module keeps it for its return.
            if (CurrentDiagnosis != DiagnosisKind.None)
            {
                HideDiagMapLabels(CurrentItems.Where(item => item.Diagnosis != null));
                if (!IsMainModule)
                {
                    ClearDiagnosisPAC();
                }
            }
            base.WasCurrentModule();
        }
        
        private void CurrentItemsProperty_AddItem(object sender, AddItemEventArgs<IsletView> e)
        {
            // A new islet makes the diagnosis outdated, so it is cleared rather than left partly
            // valid.
            ClearDiagnosisPAC();
        }

        private void CurrentItemsProperty_DeleteItems(object sender, DeleteItemsEventArgs<IsletView> e)
        {
            // Map objects of the deleted islets are removed first, then the diagnosis is cleared
            // and the legend refreshed so its totals drop the deleted islets.
            if (MapEngine != null)
            {
                DeleteMapObject(e.DeleteItems.Cast<IMapObjectView>());
            }

            ClearDiagnosisPAC();

            RefreshLegend();
        }

        private void IsletIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Parcels.Plot.PlotDescription, PlotDescriptionView, Guid?> e)
        {
            // Islet surfaces in the list are only kept in step when this module is the main one.
            if (!IsMainModule)
            {
                return;
            }

            // Takes the plot's surface off the islet it left and adds it to the islet it joined,
            // with SetValueWithoutEdit so neither islet is marked modified. Example: old islet 10
            // and plot 4 give 6, new islet 2 gives 6.
            IsletView oldIsletView = CurrentItems.FirstOrDefault(islet => islet.Id == e.OldValue);

            if (oldIsletView != null)
            {
                oldIsletView.SetValueWithoutEdit(IsletView.SurfaceProperty,
                                                 oldIsletView.Surface - ((((InputPropertyDescriptorEventArgs<Common.Parcels.Plot.PlotDescription,
                                                                                                          PlotDescriptionView>)e).EntityView.ParentView as PlotView)).PlotSurfaces.Surface);
                // A result below zero is clamped to 0. Example: old islet 10 and plot 12 give -2,
                // stored as 0.
                if (oldIsletView.Surface < 0)
                {
                    oldIsletView.SetValueWithoutEdit(IsletView.SurfaceProperty, (decimal?)(0));
                }
            }

            IsletView newIsletView = CurrentItems.FirstOrDefault(islet => islet.Id == ((InputPropertyDescriptorEventArgs<Common.Parcels.Plot.PlotDescription, PlotDescriptionView, Guid?>)e).CurrentValue);
            if (newIsletView != null)
            {
                newIsletView.SetValueWithoutEdit(IsletView.SurfaceProperty, newIsletView.Surface + (((InputPropertyDescriptorEventArgs<Common.Parcels.Plot.PlotDescription, PlotDescriptionView>)e).EntityView.ParentView as PlotView).PlotSurfaces.Surface);
            }
        }

        /// <summary>
        /// A Code of 0 means none has been given yet. Since the handler runs after the farm change,
        /// GetIsletCode numbers the islet within the new farm.
        /// </summary>
        private void FarmIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Parcels.Islet.Islet, IsletView, Guid> e)
        {
            if (CurrentItems.CurrentItem.Code == 0)
            {
                CurrentItems.CurrentItem.Code = GetIsletCode(CurrentItems.CurrentItem.UpdatingEntity);
            }
        }

        private void CurrentItemsProperty_PreviewFilter(object sender, PreviewFilterEventArgs<IsletView> e)
        {
            // The grid shows only views that InitIsVisibleInMaster marked visible.
            e.Accept = e.EntityView.IsVisibleInMaster;
        }

        private void CurrentItemsProperty_CurrentItemChange(object sender, CurrentItemChangeEventArgs<IsletView> e)
        {
            // While diagnosis results exist, the previous islet's field violations are cleared and
            // the new current islet's are queued.
            if (_dicDiagnosticBRByIslet != null && CurrentItems.CurrentItem != null)
            {
                ClearBusinessResult();
                CurrentItemCheckPACDataDiagnosisBR(CurrentItems.CurrentItem.Id);
            }
        }

        /// <summary>
        /// Checks a proposed city before it is stored. An empty value passes unchecked. With
        /// creation or add-from-referential right on "31", and outside the customer kind excluded
        /// below, a referential city that has no local copy gets one created. A non-empty value
        /// must then resolve to a local city with a postal code, or the change is cancelled.
        /// </summary>
        private void CityIdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<Common.Parcels.Islet.Islet, IsletView, string> e)
        {
            if (!string.IsNullOrEmpty(e.ProposedValue))
            {
                BusinessResult businessResult;

                if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "31") ||
                    FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "31"))
                {
                    // Check a if not exist a city associate with referential city in solution-db then create it
                    if (FunctionManagerClientHelper.GetSolutionCustomerKind() != CustomerKind.Vinfolio &&
                        InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).IsReferentialCity(e.ProposedValue))
                    {
                        // A local copy is only made when the referential city has none yet, so
                        // choosing the same city again does not create duplicates.
                        if (InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCityFromReferentialCityId(e.ProposedValue) == null)
                        {
                            var city = InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCity(
                                new Progiciel.Data.PostalAddress.LocationFilter()
                            {
                                CityId = e.ProposedValue,
                                CustomFilter = new LocationPVFilter()
                                {
                                    DataKinds = DataKinds.Referential,
                                }
                            }, out businessResult);

                            // When reading the referential city reports violations, no copy is
                            // made, and the local check below alone decides the outcome.
                            if (!businessResult.HasViolations())
                            {
                                // The copy is a visible, non-referential user-data city for the
                                // solution's country. NationalCityId and NationalCityCode link it
                                // to the referential city it came from.
                                CityPV newcity = new CityPV()
                                {
                                    Id = Guid.NewGuid(),
                                    Code = city.Code,
                                    NationalCityCode = city.Code,
                                    IsReferential = (short)BoolToValue.False,
                                    CountryCode = Lanlavik.PV.Common.Right.FunctionManagerClientHelper.GetSolutionCountryCode(),
                                    IsVisible = (short)BoolToValue.True,
                                    Name = city.Name,
                                    NationalCityId = city.Id,
                                    PostalCode = city.PostalCode,
                                    RegionLevel2LocationCode = city.RegionLevel2Code,
                                    RegionLevel2LocationName = city.RegionLevel2Name,
                                };

                                InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).CreateUserDataCity(
                                                                                                newcity,
                                                                                                out businessResult);

                                // A failed creation cancels the change and passes the service
                                // violations on to the edit through e.BusinessResult.
                                if (businessResult.HasViolations())
                                {
                                    e.BusinessResult.Merge(businessResult);
                                    e.CancelValue = true;
                                }
                                else
                                {
                                    // Other modules are told a city was added, with the new Id, so
                                    // their city data can include it.
                                    CityDataChangedNotifierEventArgs cityDataChangedNotifierEventArgs = new CityDataChangedNotifierEventArgs();
                                    cityDataChangedNotifierEventArgs.Action = StateContextInfoLevel.Added;
                                    cityDataChangedNotifierEventArgs.Ids = new List<Guid>();
                                    cityDataChangedNotifierEventArgs.Ids.Add(newcity.Id);
                                    InstanceFor<UINotifier<CityDataChangedNotifierEventArgs>>(
                                                                ListDataChangedNotifierDescriptions.CityDataNotifierChangedDescription).Notify(
                                                                                                        cityDataChangedNotifierEventArgs);
                                }
                            }
                        }
                    }
                }

                var currentCity = InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCity(
                new Progiciel.Data.PostalAddress.LocationFilter()
                {
                    CityId = e.ProposedValue,
                    CustomFilter = new LocationPVFilter()
                    {
                       DataKinds = DataKinds.Local,
                    }
                }, out businessResult);

                // The final check looks only at local data. A missing city or one without a postal
                // code cancels the change, whatever happened above.
                if (currentCity == null || currentCity.PostalCode == null)
                {
                    e.CancelValue = true;
                }
            }
        }

        private void CityIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Parcels.Islet.Islet, IsletView, string> e)
        {
            // Under the same right and customer-kind conditions as the changing handler, a
            // referential id that was accepted is replaced with the Id of its local copy.
            if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "31") ||
                FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "31"))
            {
                // Check a if not exist a city associate with referential city in solution-db then create it
                if (FunctionManagerClientHelper.GetSolutionCustomerKind() != CustomerKind.Vinfolio &&
                    InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).IsReferentialCity(e.CurrentValue))
                {
                    CurrentItems.CurrentItem.CityId = InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCityFromReferentialCityId(e.CurrentValue).Id;
                }
            }
        }

        /// <summary>
        /// Prepares the city lookup. Referential cities are added to the search when right "31"
        /// allows creation or adding from the referential. When opened without filter parameters,
        /// it preselects the islet's city, or else the farm's city, and narrows the search to that
        /// city's second-level region.
        /// </summary>
        private void InputIsletModule_Initialize(object sender, InitializeLookupModuleEventArgs<Progiciel.Data.PostalAddress.LocationFilter> e)
        {
            var businessResult = new BusinessResult();
            var dataKinds = DataKinds.Local;
            var addReferentialCity = false;

            var countryCode = Lanlavik.PV.Common.Right.FunctionManagerClientHelper.GetSolutionCountryCode();
            string zipCode = string.Empty, regionLevel2 = string.Empty;

            Progiciel.Data.PostalAddress.City city = null;

            HashSet<Guid> selectedKeys = new HashSet<Guid>();

            // lookup city depends of the concerned city.
            if (FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "31") ||
                FunctionManagerClientHelper.IsRightTypeAddFromReferential(FunctionManager.Instance, "31"))
            {
                // Local data is always searched. The referential is added with the flag that
                // allows creating user data from it.
                dataKinds |= DataKinds.Referential;
                addReferentialCity = true; 
            }
            
            if (e.FilterParams == null && CurrentItems != null && CurrentItems.CurrentItem != null)
            {
                // search for the department level 2 to filter the lookupCity.
                string cityId = "";
                // The islet's own city takes precedence. The farm's city is only used when the
                // islet has none and a farm is set.
                if (!string.IsNullOrEmpty(CurrentItems.CurrentItem.CityId))
                {
                    cityId = CurrentItems.CurrentItem.CityId;
                }
                else
                    if (CurrentItems.CurrentItem.FarmId != Guid.Empty)
                    {
                        cityId = InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntity(CurrentItems.CurrentItem.FarmId).CityId.ToString();
                    }

                // in case of a city from the local database (Empty Guid = referential city)
                if (!string.IsNullOrEmpty(cityId) && new Guid(cityId) != Guid.Empty)
                {
                    city = InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).GetCity(
                        new Progiciel.Data.PostalAddress.LocationFilter()
                        {
                            CityId = cityId,
                        }, out businessResult);
                }

                if (city != null)
                {
                    e.Params.RegionLevel2 = city.RegionLevel2Name;
                    e.Params.RegionLevel2Code = city.RegionLevel2Code;
                    selectedKeys.Add(new Guid(city.Id));
                }

                // businessResult starts empty, so this throws only when the GetCity call above
                // reported violations.
                ThrowBusinessResult(businessResult);
            }

            e.Params.CustomFilter = new LocationPVFilter()
            {
                DataKinds = dataKinds,
                CanCreateUserDataFromReferential = addReferentialCity,
                IsFilteredByCountry = false,
                SelectedKeys = selectedKeys,
            };

            // The country code is the solution's. Zip code and region are passed as empty strings,
            // and the region filter travels in e.Params instead.
            LocationHelper.LookupCityInitialize(this,
                                                countryCode,
                                                zipCode,
                                                regionLevel2,
                                                e.Params
                                                );
        }

        private void InputIsletModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupFarmFilter> e)
        {
            // With search criteria the lookup loads in Searching mode and uses the criteria text
            // as the filter. Without criteria it loads nothing up front.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Searching;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                e.Params.LoadingLevel = LoadingLevel.None;
            }

            // When default filter settings exist, the farm lookup only offers the farms listed in
            // them.
            if (IsletFilter != null && IsletFilter.DefaultFilterSettings != null)
            {
                e.Params.IdsToLoad = new HashSet<Guid>(IsletFilter.DefaultFilterSettings.FarmIds);
            }
        }

        private void InputIsletModule_InitializePACMotivation(object sender, InitializeLookupModuleEventArgs<LookupIsletPACMotivationFilter> e)
        {
            // Same loading rule as the farm lookup, with no id restriction.
            if (e.FilterParams != null)
            {
                e.Params.LoadingLevel = LoadingLevel.Searching;
                e.Params.FilterValue = e.FilterParams.Criteria.ToString();
            }
            else
            {
                e.Params.LoadingLevel = LoadingLevel.None;
            }
        }

        private void CurrentItemsProperty_DeleteRequestMessage(object sender, DeleteRequestMessageEventArgs<IsletView> e)
        {
            // During trace association the deletion is part of the operation, so a null message
            // skips the confirmation prompt.
            if (IsAssociatingTrace)
            {
                e.Message = null;
                return;
            }
            e.Message = new IsletDeleteManager(this).GetDeleteRequestMessage(false);
        }

        /// <summary>
        /// Fills a new islet: the default farm and harvest year from the filter settings, a city
        /// resolved from the map object and farm, the default image and a kind. It then assigns the
        /// next Code, and the next ANCode when function "239" is enabled.
        /// </summary>
        private void IsletViewInstance_SetDefaultValues(object sender, EntityInstancePropertySetDefaultValuesEventArgs<Common.Parcels.Islet.Islet, IsletView> e)
        {
            BusinessResult br = new BusinessResult();
            Guid defaultFarmId = Lanlavik.PV.Common.Settings.DefaultFilterSettingsHelper.GetDefaultFarmId(IsletFilter.DefaultFilterSettings);
            Guid harvestYearId = IsletFilter.DefaultFilterSettings.HarvestYearId;

            string defaultCityId = string.Empty;
            BusinessResult<Guid> cityTemp = ServiceProviderHelper<IInputCityPVService>.Instance.GetCityIdForPlot(e.NewEntity.MapObjectId, defaultFarmId, true);
            if (br.IsSuccess)
            {
                if (cityTemp.Value != Guid.Empty)
                    defaultCityId = (string)cityTemp.Value.ToString();
            }


            // The image is picked once and cached. With no images the Id stays empty.
            if (_defaultImageId == Guid.Empty && Images.Count > 0)
            {
                _defaultImageId = Images.First().Id;
            }

            // Kind precedence: a projected trace island business kind gives Trace, otherwise
            // drawing a trace gives Sketch, otherwise Core.
            var kind = PVIsletKinds.Core;

            if (CurrentObjectBusinessKindToAdd != null && CurrentObjectBusinessKindToAdd.ObjectKind == ObjectKind.ProjectedTraceIsland)
            {
                kind = PVIsletKinds.Trace;
            }
            else if (IsTraceToAdd)
            {
                kind = PVIsletKinds.Sketch;
            }

            new IsletRule().InitializeDefaultValues(e.NewEntity, defaultFarmId, harvestYearId, defaultCityId, _defaultImageId, kind);

            e.NewEntity.Code = GetIsletCode(e.NewEntity); // Carful when needing to debug the affectation of the new code, there isn't any saved code number. There isn't any Id for the Created islet.

            // The AN code is only assigned when function "239" is enabled, the same switch that
            // shows the AN code columns. It is stored as invariant-culture text.
            if (FunctionManager.Instance.GetFunction("239").RightType != RightType.None)
            {
                e.NewEntity.ANCode = GetIsletANCode(e.NewEntity).ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Loads the islets of the current filter and returns false when their count exceeds the
        /// service threshold. In that case no islets are loaded and the caller is left to report
        /// the overflow.
        /// </summary>
        public bool LoadData()
        {
            BeforeLoadData();

            // Loading Lookups that may needed it for display
            CheckBusinessResult(InstanceFor<LookupIsletPACMotivationDataProvider>(LookupIsletPACMotivationDataProvider.Description).GetEntities());

            if (!_isFilterLoaded)
            {
                BusinessFilterModule.LoadFilter();

                _isFilterLoaded = true;
            }
            // The filter is cloned so the paging fields and the widened kind below do not leak
            // into the filter the user edits.
            var clonedIsletFilter = (IsletFilter)IsletFilter.Clone();
            // set the maximum range possible. PVIsletKinds.none won't retrieve datas
            if (clonedIsletFilter.PVIsletKinds == PVIsletKinds.None)
            {
                // A kind of None would match nothing, so the load asks for both kinds instead.
                clonedIsletFilter.PVIsletKinds = PVIsletKinds.Both;
            }
            BusinessResult br = new BusinessResult();
            var countResult = ServiceProviderHelper<IInputIsletService>.Instance.Count(clonedIsletFilter);
            br.Merge(countResult);
            var thresholdResult = ServiceProviderHelper<IInputIsletService>.Instance.InputThreshold();
            br.Merge(thresholdResult);
            // Example: a count of 12000 with a threshold of 10000 skips loading. The list stays
            // empty, and if no violations occurred the grid is then loaded with that empty list.
            bool showThresholdResultMessage = countResult.Value > thresholdResult.Value;

            List<Common.Parcels.Islet.Islet> list = new List<Common.Parcels.Islet.Islet>();
            if (!showThresholdResultMessage)
            {
                clonedIsletFilter.RespectThreshold = true;
                clonedIsletFilter.LastLoadedId = Guid.Empty;
                // The capacity is sized from the count so the pages can be appended without
                // regrowing the list.
                list.Capacity = countResult.Value;
                var message = ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.LoadingMessage");
                using (var waitInstance = new Lanlavik.PV.Core.Map.Spreading.Wait(countResult.Value, message, true))
                {
                    // Keyset paging: each request resumes after LastLoadedId, the Id of the last
                    // islet received, and the loop ends at the first empty page. The page size is
                    // decided by the service.
                    while (true)
                    {
                        BusinessResult<List<Common.Parcels.Islet.Islet>> list2 = ServiceProviderHelper<IInputIsletService>.Instance.Load(clonedIsletFilter);
                        br.Merge(list2);
                        if (list2.Value.Count == 0)
                        {
                            break;
                        }
                        list.AddRange(list2.Value);
                        clonedIsletFilter.LastLoadedId = list[list.Count - 1].Id;
                        // Progress is clamped to the count so the wait bar never goes past 100%.
                        waitInstance.Position = Math.Min(list.Count, countResult.Value);
                    }
                }
            }

            CheckBusinessResult(br);
            BusinessResult pkuBr;

            // The unit lookup result itself is discarded. Only its business result is checked.
            InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntities(
                new LookupUnitFilter()
                {
                    UnitUsageKinds = UnitUsageKinds.None,
                    UnitVisibility = UnitVisibilityKind.Used,
                    UnitKinds = UnitKinds.None,

                    LoadingLevel = LoadingLevel.None,
                },
                out pkuBr);
            CheckBusinessResult(pkuBr);

            // The grid is replaced only when nothing reported violations. The current position
            // goes to -1 before the bulk load, and refresh is deferred so the grid re-sorts and
            // filters once. EnableRefresh in the finally block restores it even if loading throws.
            if (!br.HasViolations())
            {
                CurrentItems.MoveCurrentToPosition(-1);
                CurrentItems.DeferRefresh();
                try
                {

                    CurrentEntities.LoadFrom(list);
                    foreach (var view in CurrentItems)
                    {
                        InitIsVisibleInMaster(view);
                    }
                }
                finally
                {
                    CurrentItems.EnableRefresh();
                }

                LoadCitiesCache(list);

                // SurfaceFormat is recomputed from the unit settings on each load, with an empty
                // format when there are no settings. The cached surface unit is dropped so it is
                // read again.
                SurfaceFormat = UnitSettings != null ? ParcelRule.SurfaceFormat(UnitSettings, PlotKindSurfaceUnitType.Islet) : string.Empty;
                _surfaceLookupUnit = null;
                ClearDiagnosisPAC();
            }

            // Totals are rebuilt on each load: any existing total is removed, then the Surface and
            // PlanSurface sums read by TotalSurface and TotalPlanSurface are registered.
            if (CurrentItems != null)
            {
                if (CurrentItems.HasDataTotal)
                {
                    CurrentItems.RemoveDataTotal();
                }

                CurrentItems.DataTotal.AddSum(IsletView.SurfaceProperty.Name);
                CurrentItems.DataTotal.AddSum(IsletView.PlanSurfaceProperty.Name);

                CurrentItems.InitTotals();
            }

            return !showThresholdResultMessage;
        }

        private void LoadCitiesCache(IEnumerable<Common.Parcels.Islet.Islet> islets)
        {
            // Distinct non-empty city ids of the loaded islets are preloaded from local data in
            // one call. With none, the provider is not called.
            List<string> cityIds = islets
                .Select(item => item.CityId)
                .Where(item => !string.IsNullOrEmpty(item))
                .Distinct()
                .ToList();

            if (cityIds.Count == 0)
            {
                return;
            }

            BusinessResult br;
            InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription).InitializeCities(cityIds.ToList(), DataKinds.Local, out br);
            CheckBusinessResult(br);
        }

        /// <summary>
        /// Handles the save. The added, modified and deleted lists are captured first for the data
        /// notification. Cut, merge and move each have a dedicated save that skips the business
        /// filter notification. Otherwise deletions, additions and updates run in that order, each
        /// only while no violations exist so far.
        /// </summary>
        private void Manager_SaveExecuted(object sender, ExecutedEventArgs e)
        {
            BusinessResult businessResult = new BusinessResult();
            IsletDataChangedNotifierEventArgs dataNotifierEventArgs = new IsletDataChangedNotifierEventArgs();
            dataNotifierEventArgs.Added.AddRange(AddedEntities);
            dataNotifierEventArgs.Updated.AddRange(ModifiedEntities);
            dataNotifierEventArgs.Deleted.AddRange(DeletedEntities);

            if (IsCutting)
            {
                SaveCut(businessResult);
            }
            else if (IsMerging)
            {
                SaveMerge(businessResult);
            }
            else if (MoveTool != null)
            {
                SaveMoveGeometries(businessResult);
            }
            else
            {
                var businessFilterEventArgs = new IsletBusinessFilterNotifierEventArgs();

                if (DeletedEntities.Count > 0)
                {
                    businessResult.Merge(Delete(businessFilterEventArgs));
                }

                if (!businessResult.HasViolations() && dataNotifierEventArgs.Added.Count != 0)
                {
                    businessResult.Merge(Add(dataNotifierEventArgs.Added, businessFilterEventArgs));
                }

                if (!businessResult.HasViolations() && dataNotifierEventArgs.Updated.Count != 0)
                {
                    businessResult.Merge(Update(dataNotifierEventArgs.Updated, businessFilterEventArgs));
                }

                // The filter notification is only sent when every step succeeded. Its action is
                // whatever the last step that ran set.
                if (businessResult.IsSuccess)
                {
                    InstanceFor<UINotifier<IsletBusinessFilterNotifierEventArgs>>(
                        ParcelsBusinessFilterNotifierDescriptions.IsletBusinessFilterNotifierDescription).Notify(
                            businessFilterEventArgs);
                }
            }

            // The data-changed notification goes out for every successful save path, including
            // cut, merge and move.
            if (businessResult.IsSuccess)
            {
                InstanceFor<UINotifier<IsletDataChangedNotifierEventArgs>>(
                    ParcelsDataChangedNotifierDescriptions.IsletDataNotifierChangedDescription).Notify(
                        dataNotifierEventArgs);
            }

            // e.Success reports whether the business result passed its check, and only then do the
            // cache clear and refreshes run.
            e.Success = CheckBusinessResult(businessResult);
            if (e.Success)
            {
                AfterSuccessfulSave();
            }
        }

        /// <summary>
        /// Pairs each added islet with its map object by MapObjectId and copies the islet's
        /// business kind onto it. Every added islet must have its map object among
        /// GetAddedMapObjects, or the dictionary lookup throws.
        /// </summary>
        public List<IsletMapObject> GetAdded()
        {
            if (AddedEntities.Count == 0)
            {
                return new List<IsletMapObject>();
            }
            Dictionary<Guid, PVMapObject> mapObjects = GetAddedMapObjects().ToDictionary(item => item.Id);
            var ret =
                AddedEntities.Select(item => new IsletMapObject
                {
                    Islet = item,
                    MapObject = mapObjects[item.MapObjectId]
                }).ToList();
            foreach (IsletMapObject item in ret)
            {
                item.MapObject.ObjectBusinessKindId = item.Islet.ObjectBusinessKindId;
            }
            return ret;
        }

        /// <summary>
        /// Unlike GetAdded, an islet without a modified map object is still returned, with a null
        /// MapObject, so attribute-only edits reach the service.
        /// </summary>
        public List<IsletMapObject> GetModified()
        {
            if (ModifiedEntities.Count == 0)
            {
                return new List<IsletMapObject>();
            }
            var mapObjects = GetModifiedMapObjects().ToDictionary(item => item.Id);
            var ret = new List<IsletMapObject>(ModifiedEntities.Count);
            foreach (var islet in ModifiedEntities)
            {
                var item = new IsletMapObject();
                item.Islet = islet;
                PVMapObject temp;
                mapObjects.TryGetValue(islet.MapObjectId, out temp);
                item.MapObject = temp;
                ret.Add(item);
            }
            return ret;
        }

        private BusinessResult Add(List<Common.Parcels.Islet.Islet> addedIslets,
            IsletBusinessFilterNotifierEventArgs businessFilterEventArgs)
        {
            BusinessResult br = new BusinessResult();
            br.Merge(ServiceProviderHelper<IInputIsletService>.Instance.AddIslets(addedIslets,
                GetAddedMapObjects(),
                ActiveSheetId));

            // The current item's farm becomes the default farm, so the next new islet starts in
            // the farm last used.
            if (CurrentItems.CurrentItem != null)
            {
                Lanlavik.PV.Common.Settings.DefaultFilterSettingsHelper.SetDefaultFarmId(IsletFilter.DefaultFilterSettings, CurrentItems.CurrentItem.FarmId);
            }
            // Each step overwrites the action. Example: a save with deletions and updates ends
            // with Modified, because Update runs last.
            businessFilterEventArgs.Action = StateContextInfoLevel.Added;
            return br;
        }

        private BusinessResult Update(List<Common.Parcels.Islet.Islet> modifedIslets,
            IsletBusinessFilterNotifierEventArgs businessFilterEventArgs)
        {
            BusinessResult br;
            // The update receives the islet filter and the active sheet Id together with the
            // modified map objects.
            ServiceProviderHelper<IInputIsletService>.Instance.UpdateIslets(IsletFilter,
                modifedIslets,
                GetModifiedMapObjects(),
                GetActiveSheetId(),
                out br);
            businessFilterEventArgs.Action = StateContextInfoLevel.Modified;
            return br;
        }

        private BusinessResult Delete(IsletBusinessFilterNotifierEventArgs businessFilterEventArgs)
        {
            // Deletion, including any checks it makes, is done by IsletDeleteManager. Only its
            // business result is kept.
            BusinessResult br;
            (new IsletDeleteManager(this)).TryDeleteEntities(out br);
            businessFilterEventArgs.Action = StateContextInfoLevel.Deleted;
            return br;
        }

        private void AfterSuccessfulSave()
        {
            // The islet lookup data is cleared so other modules read the saved islets again.
            InstanceFor<LookupIsletDataProvider>(LookupIsletDataProvider.Description).Clear();
            RefreshMapAfterSave();
            RefreshPlotModuleAfterSave();

            if (ModifiedMapObjectIds != null && ModifiedMapObjectIds.Any() &&
                CurrentDiagnosis == DiagnosisKind.IsletMap || CurrentDiagnosis == DiagnosisKind.IsletData)
            {
                // The rerun is queued at Loaded priority so that it happens after the save's own
                // refreshes. CurrentDiagnosis is checked again inside, since it may have been
                // cleared in the meantime.
                Dispatcher.CurrentDispatcher.BeginInvoke(
                    new System.Action(() =>
                    {
                        if (CurrentDiagnosis != DiagnosisKind.None)
                        {
                            RunDiagnosis(CurrentDiagnosis);
                        }
                    }),
                    DispatcherPriority.Loaded);
            }
        }

        private void RefreshPlotModuleAfterSave()
        {
            // After a merge started from the plot module, each plot pointing at a merged islet is
            // moved to the result islet's Id.
            if (IsMerging && ParentModule != null && ParentModule is InputPlotModule)
            {
                InputPlotModule inputIsletModule = ParentModule as InputPlotModule;
                foreach (IsletView now in _mergeIslets)
                {
                    inputIsletModule.ChangeIsletId(now.Id, _resultMergeIslet.Id);
                }
            }
        }

        private void RefreshMapAfterSave()
        {
            // Only added and modified islets that have geometry are refreshed. Deleted islets are
            // not in this list.
            List<Guid> objectIdsToRefresh = new List<Guid>();

            // Refresh the added entities
            objectIdsToRefresh.AddRange(AddedEntities.Where(field => (field.MapObjectId != Guid.Empty)).Select(field => field.MapObjectId));

            // Refresh the modified entities
            objectIdsToRefresh.AddRange(ModifiedEntities.Where(field => (field.MapObjectId != Guid.Empty)).Select(field => field.MapObjectId));

            RefreshMapAspects(objectIdsToRefresh);
            RefreshLabels(objectIdsToRefresh);
            RefreshLegend();
        }

        /// <summary>
        /// Traces are hidden outside map mode, and islets without geometry are hidden in map mode.
        /// Example: a trace with geometry is visible in map mode and hidden in list mode.
        /// </summary>
        protected override void InitIsVisibleInMaster(IsletView view)
        {
            if (view.IsTrace && !IsMapMode)
            {
                view.IsVisibleInMaster = false;
                return;
            }

            if (view.MapObjectId == Guid.Empty && IsMapMode)
            {
                view.IsVisibleInMaster = false;
                return;
            }
            view.IsVisibleInMaster = true;
        }

        public override MapKind MapKind
        {
            get { return MapKind.Islet; }
        }

        public override FilterBase GetBusinessFilter()
        {
            return IsletFilter;
        }

        public override LookupUnit SurfaceLookupUnit
        {
            get
            {
                // Stays null while UnitSettings is null. Otherwise it uses the unit set for the
                // islet plot kind, and LoadData resets it.
                if (_surfaceLookupUnit == null && UnitSettings != null)
                {
                    //Determine guid unit used for surface
                    int plotKindId = Convert.ToInt32(EnumHelperPV.StringValueOf(PlotKindSurfaceUnitType.Islet), CultureInfo.InvariantCulture);
                    Guid unitid = UnitSettings.PlotKindSurfaceUnitCollection.Where(plotKindUnit => plotKindUnit.PlotKindId == plotKindId)
                        .Select(plotKindUnit => plotKindUnit.UnitId).First();
                    _surfaceLookupUnit = InstanceFor<LookupUnitDataProvider>(LookupUnitDataProvider.ApplicationDescription).GetEntity(unitid);
                }

                return _surfaceLookupUnit;
            }
        }

        protected override void ManageTraceStart()
        {
            base.ManageTraceStart();
            // Starting a trace clears the diagnosis only when this module is current, so a
            // diagnosis shown by another module is left alone.
            if (CurrentModule == this)
            {
                ClearDiagnosisPAC();
            }
        }

        public List<AssociableIslet> AssociableObjects
        {
            get
            {
                var associateLabel =
                    ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.AssociateIsletToTrace");
                // With function "239" enabled, islets are listed by ANCode, compared as text, so
                // "10" sorts before "9". Otherwise they are listed by the numeric Code.
                if (FunctionManager.Instance.GetFunction("239").RightType != RightType.None)
                {
                    return CurrentItems
                        .Where(item => item.IsAssociable)
                        .Select(item => new AssociableIslet
                         {
                             ANCode = item.ANCode,
                             Name = item.Name,
                             Surface = item.Surface.Value,
                             SurfaceFormat = SurfaceFormat,
                             Key = EntityKey.Create(item.KeyOfEntity),
                             AssociateLabel = associateLabel
                         })
                        .OrderBy(item => item.ANCode)
                        .ToList();
                }

                return CurrentItems
                        .Where(item => item.IsAssociable)
                        .Select(item => new AssociableIslet
                         {
                             Code = item.Code,
                             Name = item.Name,
                             Surface = item.Surface.Value,
                             SurfaceFormat = SurfaceFormat,
                             Key = EntityKey.Create(item.KeyOfEntity),
                             AssociateLabel = associateLabel
                         })
                        .OrderBy(item => item.Code)
                        .ToList();
            }
        }

        /// <summary>
        /// When traces become full islets, a trace whose code is already used for the same kind,
        /// harvest year and farm gets a fresh code. A null export flag is set to false.
        /// </summary>
        protected override void ChangeToFullObject(List<IsletView> traceList)
        {
            base.ChangeToFullObject(traceList);
            foreach (var trace in traceList)
            {
                BusinessResult br;
                if (ServiceProviderHelper<IInputIsletService>.Instance.CodeIsUsed(trace.Code, trace.PVIsletKind, trace.HarvestYearId, trace.FarmId, out br))
                {
                    trace.Code = GetIsletCode(trace.UpdatingEntity);
                }
                if (!trace.IsModifiedToExportOnTelepac.HasValue)
                {
                    trace.IsModifiedToExportOnTelepac = false;
                }
            }
        }

        /// <summary>
        /// Traces cannot be separated. A non-trace islet can be separated only while its code is
        /// unused among Sketch islets of the same harvest year and farm.
        /// </summary>
        protected override bool CanBeSeparate(IsletView view)
        {
            if (view.IsTrace)
            {
                return false;
            }
            BusinessResult br;
            return !ServiceProviderHelper<IInputIsletService>.Instance.CodeIsUsed(view.Code, PVIsletKinds.Sketch, view.HarvestYearId, view.FarmId, out br);
        }

        protected override void AfterAssociateTrace(IsletView view)
        {
            // BeginEdit comes first so the business kind change is part of the edit that the base
            // association finishes.
            view.BeginEdit();
            view.ObjectBusinessKindId = ObjectBusinessKindDataProvider.Content.Values.First(item => item.ObjectKind == ObjectKind.Islet).Id;
            base.AfterAssociateTrace(view);
        }

        /// <summary>
        /// Lists the blocked islets one per line as "- code" under the "separation impossible"
        /// message. An empty list shows nothing.
        /// </summary>
        protected override void ShowImpossibleSeparationMessage(List<IsletView> cannotSeparate)
        {
            if (!cannotSeparate.Any())
            {
                return;
            }
            StringBuilder sb = new StringBuilder();
            foreach (var view in cannotSeparate)
            {
                sb.Append("- ");
                sb.Append(view.Code);
                sb.AppendLine();
            }
            DialogBox.ShowMessage(ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.SeparateTraceImpossible"), MessageBoxButton.OK, sb.ToString());
        }

        public override void InitMapNewView(IMapObjectView view, GeoObject geoObject)
        {
            base.InitMapNewView(view, geoObject);
            IsletView isletView = view as IsletView;
            // The city is read from the new geometry. An empty string or the empty Guid text
            // leaves the view's city unchanged.
            string importCityId = Lanlavik.PV.Core.Parcels.CityHelper.GetCityId(geoObject, InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription));
            if (importCityId != string.Empty && importCityId != Guid.Empty.ToString())
                isletView.CityId = importCityId;

            isletView.ObjectBusinessKindId = CurrentObjectBusinessKindToAdd.Id;
        }

        /// <summary>
        /// Sketch geometry is sent behind the other shapes of the sheet, and any other kind is
        /// brought to the front.
        /// </summary>
        private void PVIsletKindProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<Common.Parcels.Islet.Islet, IsletView, PVIsletKinds> e)
        {
            if (MapEngine != null)
            {
                if (e.CurrentValue == PVIsletKinds.Sketch)
                {
                    ToolManager.GeometryOrder.MoveBack(MapCategorySheetView.SheetId, new List<Guid>() { e.EntityView.MapObjectId });
                }
                else
                {
                    ToolManager.GeometryOrder.MoveFront(MapCategorySheetView.SheetId, new List<Guid>() { e.EntityView.MapObjectId });
                }
            }
        }

        /// <summary>
        /// Next code for a farm: the highest of the database's last code (for the farm, harvest
        /// year and kind) and the codes of the loaded islets of that farm and kind, other than this
        /// one, plus 1. Example: database 7 and loaded codes 3 and 9 give 10. With nothing loaded
        /// the list counts as 0.
        /// </summary>
        private int GetIsletCode(Common.Parcels.Islet.Islet islet)
        {
            BusinessResult br;
            int fromDb = ServiceProviderHelper<IInputIsletService>.Instance.GetLastIsletCode(islet.FarmId, islet.HarvestYearId, islet.PVIsletKind, out br);

            var list = CurrentItems.Where(item => item.FarmId == islet.FarmId &&
                                                    item.PVIsletKind == islet.PVIsletKind && item.Id != islet.Id)
                                                    .Select(item => item.Code.Value);
            int fromList = System.Math.Max(fromDb, list.DefaultIfEmpty(0).Max());
            // The business result is only thrown after the maximum is computed, so a failed lookup
            // still stops the code assignment.
            ThrowBusinessResult(br);
            return fromList + 1;
        }

        /// <summary>
        /// Same rule for AN codes. AN codes are text, and any that does not parse as an invariant
        /// integer counts as 0. Example: "A12" and "15" with database 20 give 21.
        /// </summary>
        private long GetIsletANCode(Common.Parcels.Islet.Islet islet)
        {
            BusinessResult br;
            long fromDb = ServiceProviderHelper<IInputIsletService>.Instance.GetLastIsletANCode(islet.FarmId, islet.HarvestYearId, islet.PVIsletKind, out br);

            var list = CurrentItems.Where(item => item.FarmId == islet.FarmId &&
                                                    item.PVIsletKind == islet.PVIsletKind && item.Id != islet.Id)
                                                    .Select(item =>
                                                    {
                                                        long an;
                                                        return long.TryParse(item.ANCode, NumberStyles.Integer, CultureInfo.InvariantCulture, out an) ? an : 0;
                                                    });
            long fromList = System.Math.Max(fromDb, list.DefaultIfEmpty(0).Max());
            ThrowBusinessResult(br);
            return fromList + 1;
        }

        /// <summary>
        /// Builds the legend entries from visible islets that have geometry. The City theme groups
        /// them by local city and the Farm theme by farm. Any other theme returns an empty list.
        /// </summary>
        protected virtual List<LegendMaker<IsletView>.Item> GetItemLegends()
        {
            var filteredIslets = CurrentItems.Where(item => item.IsVisibleInMaster && !GuidHelper.IsNullOrEmpty(item.MapObjectId));
            var ret = new List<LegendMaker<IsletView>.Item>();
            switch (CurrentTheme.Theme)
            {
                case Theme.City:
                    BusinessResult cityBr;
                    // City ids are parsed as Guids, and only the cities actually used are loaded
                    // from local data.
                    var cityIds = new HashSet<Guid>(filteredIslets.Where(islet => !string.IsNullOrEmpty(islet.CityId)).Select(islet => new Guid(islet.CityId)));
                    var cities = InstanceFor<CityDataProvider>(CityDataProvider.Description).GetEntities(
                        new Common.Location.CityFilter
                        {
                            DataKinds = DataKinds.Local,
                            IdsToLoad = cityIds,
                            LoadingLevel = LoadingLevel.Loading
                        }, out cityBr).ToDictionary(item => item.Id);
                    ret = new CityIsletLegendMaker
                    {
                        DefaultAspectId = AspectDataProvider.GetDefaultAspect(MapCategorySheetView.MapSheetSettings.ThemeVariableId),
                        Cities = cities,
                        Inputs = filteredIslets
                    }.GetItemLegends();
                    break;

                case Theme.Farm:
                    var br = InstanceFor<LookupFarmDataProvider>(LookupFarmDataProvider.Description).GetEntities(
                        new LookupFarmFilter(filteredIslets.Select(item => item.FarmId))
                    );
                    CheckBusinessResult(br);
                    ret = new FarmIsletLegendMaker
                    {
                        DefaultAspectId = AspectDataProvider.GetDefaultAspect(MapCategorySheetView.MapSheetSettings.ThemeVariableId),
                        Farms = br.Value.ToDictionary(item => item.Id),
                        Inputs = filteredIslets
                    }.GetItemLegends();
                    break;
            }
            return ret;
        }

        /// <summary>
        /// The CommonValue theme shows the object-kind legend totalled by surface. Other themes get
        /// a header, their entries, and aspects loaded up front so each entry can read its surface
        /// aspect. GetThemeValueLegendHeader throws for any theme other than City, Farm and
        /// IsletComparison.
        /// </summary>
        public override void ComputeLegend()
        {
            if (MapEngine == null)
            {
                return;
            }

            if (CurrentTheme.Theme == Theme.CommonValue)
            {
                UpdateObjectKindLegend(true, LegendTotalisationTypes.Surface, null);
                return;
            }
            var title = GetThemeValueLegendHeader();
            var map = GetItemLegends();
            // The right type decides whether the legend lets aspects be edited. It is computed
            // once and shared by every entry.
            var rightType = GetAspectRightType();
            LoadAspects(map.Select(item => item.AspectId));
            var legends = map
                .Select(item => new LegendItem
                {
                    MapLegendItem = new MapLegendItem
                    {
                        AspectId = item.AspectId,
                        Percentage = item.Percentage,
                        Surface = item.Surface,
                        ThemeValue = item.Label
                    },
                    Aspect = new Common.Map.Representation.Aspect
                    {
                        Id = item.AspectId,
                        AspectSurface = (AspectDataProvider.AspectFromId(item.AspectId, false)).AspectSurface,
                    },
                    AspectRightType = rightType,
                    SurfaceFormat = SurfaceFormat
                }).ToList();
            UpdateLegend(legends, title, true, true, LegendTotalisationTypes.Surface, LegendValueTypes.String, null);
        }

        /// <summary>
        /// The City theme needs ReadWrite and creation on "31", the Farm theme the same on "20".
        /// The comparison theme needs a mobility mode other than read-only and ReadWrite on "152".
        /// Anything else gives ReadOnly.
        /// </summary>
        private RightType GetAspectRightType()
        {
            switch (CurrentTheme.Theme)
            {
                case Theme.City:
                    if (FunctionManager.Instance.GetFunction("31").RightType == RightType.ReadWrite
                        && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "31"))
                    {
                        return RightType.ReadWrite;
                    }
                    break;

                case Theme.Farm:
                    if (FunctionManager.Instance.GetFunction("20").RightType == RightType.ReadWrite
                        && FunctionManagerClientHelper.IsRightTypeCreation(FunctionManager.Instance, "20"))
                    {
                        return RightType.ReadWrite;
                    }
                    break;

                case Theme.IsletComparison:
                    if (OrganismMobilityModeManager.CurrentMode != OrganismMobilityMode.ReadOnly
                        && FunctionManager.Instance.GetFunction("152").RightType == RightType.ReadWrite)
                    {
                        return RightType.ReadWrite;
                    }
                    break;
            }

            return RightType.ReadOnly;
        }

        public RightType DisplayIsletCodeColumn
        {
            get
            {
                // Function "239" switches between the two code columns: when its right is None the
                // numeric Code column is shown, otherwise the AN code column is shown.
                if (FunctionManager.Instance.GetFunction("239").RightType == RightType.None)
                { return RightType.ReadWrite; }
                return RightType.None;
            }
        }

        public static RightType DisplayIsletANCodeColumn
        {
            get
            {
                // The opposite of DisplayIsletCodeColumn, so exactly one of the two code columns
                // is shown.
                if (FunctionManager.Instance.GetFunction("239").RightType != RightType.None)
                { return RightType.ReadWrite; }
                return RightType.None;
            }
        }

        public static Visibility DisplayANCode
        {
            get
            {
                // Visibility form of the same "239" switch, for elements that bind to Visibility
                // instead of a right type.
                if (FunctionManager.Instance.GetFunction("239").RightType != RightType.None)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public static Visibility DisplayCode
        {
            get
            {
                // Shows the numeric code only when "239" is None, the mirror of DisplayANCode.
                if (FunctionManager.Instance.GetFunction("239").RightType == RightType.None)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        private string GetThemeValueLegendHeader()
        {
            // Legend header text for each theme. Themes without a header throw
            // NotImplementedException.
            switch (CurrentTheme.Theme)
            {
                case Theme.City:
                    return ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.City");

                case Theme.Farm:
                    return ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.Farm");

                case Theme.IsletComparison:
                    return ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.IsletComparison");

                default:
                    throw new NotImplementedException();
            }
        }
        /// <summary>
        /// Merges the selected islets, two or more, into one new islet held in the list until the
        /// save. The sources are checked by IsletRule, and in map mode their geometries are joined.
        /// The sources are replaced by the result, which becomes current, and the modal opens. The
        /// service call happens later, in SaveMerge, when the save reaches Manager_SaveExecuted.
        /// </summary>
        public override void Merge()
        {
            if (CurrentItems == null || CurrentItems.SelectedItems.Count < 2)
            {
                return;
            }

            // Per-item saving is switched off so removing the sources and adding the result are
            // not saved one by one. The finally block switches it back on.
            RemoveOption(UIListModuleOptions.ItemSaveMode);

            try
            {
                Wait.ShowWaitStatus();
                BusinessResult businessResult = new BusinessResult();
                _mergeIslets = CurrentItems.SelectedItems.ToList();
                var mergeIslets = _mergeIslets.Select(item => item.Entity).ToList();
                IsletRule.CheckIsletsToMerge(mergeIslets, IsMapMode, businessResult);
                if (!CheckBusinessResult(businessResult))
                {
                    return;
                }
                // Outside map mode the result has no geometry, and the empty Guid is passed on as
                // its map object Id.
                Guid mergeResultMapObjectId = Guid.Empty;
                if (IsMapMode)
                {
                    mergeResultMapObjectId = CheckMergeGeoConstraints(businessResult);
                    if (!CheckBusinessResult(businessResult))
                    {
                        return;
                    }
                }
                _resultMergeIslet = new Common.Parcels.Islet.Islet();
                IsletRule.InitFromMerge(mergeIslets, _resultMergeIslet, mergeResultMapObjectId);
                InitMapFromMerge(mergeResultMapObjectId);
                foreach (var islet in _mergeIslets)
                {
                    CurrentItems.Remove(islet);
                }
                CurrentItems.AddEntity(_resultMergeIslet);
                CurrentItems.MoveCurrentTo(CurrentItems.First(item => item.Id == _resultMergeIslet.Id));
                OpenModale();
                RefreshLegend();
            }
            finally
            {
                AddOption(UIListModuleOptions.ItemSaveMode);
            }
        }

        /// <summary>
        /// The plan surface is the merged area divided by the islet unit conversion. Example: an
        /// area of 25000 with a conversion of 10000 gives 2.5. A city is read from the geometry
        /// only when the merge left none.
        /// </summary>
        private void InitMapFromMerge(Guid secondaryObjectGeometryResultId)
        {
            if (IsMapMode)
            {
                GeoObject mergedIslet = ToolManager.IO.GetGeometry(MapCategorySheetView.SheetId, secondaryObjectGeometryResultId);
                // attribute surface
                _resultMergeIslet.PlanSurface = (decimal)mergedIslet.Geometry.Area() / IsletUnit.Conversion;
                // attribute city
                if (_resultMergeIslet.CityId == null)
                {
                    _resultMergeIslet.CityId = Lanlavik.PV.Core.Parcels.CityHelper.GetCityId(mergedIslet, InstanceFor<LocationDataProvider>(LocationDataProvider.AppDescription));
                }
            }
        }

        /// <summary>
        /// In map mode the merged geometry is turned into a map object on the current sheet. The
        /// service receives the source Ids, the result islet and that object, which stays null
        /// outside map mode.
        /// </summary>
        private void SaveMerge(BusinessResult businessResult)
        {
            PVMapObject mergeMapObject = null;
            if (IsMapMode)
            {
                mergeMapObject = MapToolHelper.GeoObjectToPVMapObject(ToolManager.IO.GetGeometry(MapCategorySheetView.SheetId, _resultMergeIslet.MapObjectId));
                mergeMapObject.SheetId = MapCategorySheetView.SheetId;
            }
            var br = ServiceProviderHelper<IInputIsletService>.Instance.MergeIslets(_mergeIslets.Select(islet => islet.Id).ToList(), _resultMergeIslet, mergeMapObject);
            businessResult.Merge(br);
        }

        /// <summary>
        /// Runs the union tool on the selection. geoid receives the new geometry's Id. Empty and
        /// SelfTouching results become error violations, any other result other than Executed adds
        /// none, and the Id returned may be empty.
        /// </summary>
        private Guid CheckMergeGeoConstraints(BusinessResult businessResult)
        {
            Guid geoid = Guid.Empty;
            ToolUnion.Results result = ToolManager.Union.Execute(ref geoid);
            if (result != ToolUnion.Results.Executed)
            {
                if (result == ToolUnion.Results.Empty)
                {
                    businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Error, ApplicationResources.Instance.GetString("Core.Parcels.Islet.Message.MergeIsletMultiPolygonError"));
                }
                else if (result == ToolUnion.Results.SelfTouching)
                {
                    businessResult.Violations.Add(BusinessErrorKinds.Empty, BusinessViolationLevel.Error, ApplicationResources.Instance.GetString("Core.Parcels.Islet.Message.MergeIsletSelfTouchPolygonError"));
                }
            }
            return geoid;
        }

        /// <summary>
        /// Records sort changes the user makes. Reset empties the record and Add appends the first
        /// new key. Changes made by AddSort itself, or made while an item is being edited, are
        /// ignored. Any remaining sort is then passed to AddSort.
        /// </summary>
        private void InputIsletModule_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_currentSortDescriptions == null)
            {
                _currentSortDescriptions = new SortDescriptionCollection();
            }
            if (!_isSorting && !CurrentItems.IsEditing)
            {
                if (e.Action == NotifyCollectionChangedAction.Reset)
                {
                    _currentSortDescriptions.Clear();
                }
                if (e.Action == NotifyCollectionChangedAction.Add)
                {
                    _currentSortDescriptions.Add((SortDescription)e.NewItems[0]);
                }

                if (CurrentItems.SortDescriptions.Count > 0)
                {
                    AddSort();
                }
            }
        }

        /// <summary>
        /// Reapplies the recorded user sort, or records the grid's sort when nothing is recorded
        /// yet. The diagnosis key goes first, descending, while SortByDiagnosisColumn is set and
        /// the column is shown, and is removed otherwise. Example: user sort [Name], diagnosis run
        /// gives [DiagnosisIcon desc, Name].
        /// </summary>
        public void AddSort()
        {
            if (!CurrentItems.IsEditing)
            {
                _isSorting = true;

                // All changes are made under one deferred refresh, so the grid re-sorts once, and
                // _isSorting keeps the handler from recording them.
                using (CurrentItems.DeferRefresh())
                {
                    if (_currentSortDescriptions == null)
                    {
                        _currentSortDescriptions = new SortDescriptionCollection();
                    }

                    if (_currentSortDescriptions.Count > 0)
                    {
                        CurrentItems.SortDescriptions.Clear();
                        foreach (var item in _currentSortDescriptions)
                        {
                            CurrentItems.SortDescriptions.Add(item);
                        }
                    }
                    else
                    {
                        _currentSortDescriptions.Clear();
                        foreach (var item in CurrentItems.SortDescriptions)
                        {
                            _currentSortDescriptions.Add(item);
                        }
                    }

                    // Diagnosis
                    if (SortByDiagnosisColumn && DisplayDiagnosisPACColumn == RightType.ReadOnly)
                    {
                        if (!CurrentItems.SortDescriptions.Contains(new SortDescription("DiagnosisIcon", ListSortDirection.Descending)))
                        {
                            CurrentItems.SortDescriptions.Insert(0, new SortDescription("DiagnosisIcon", ListSortDirection.Descending));
                        }
                    }
                    else
                    {
                        if (CurrentItems.SortDescriptions.Contains(new SortDescription("DiagnosisIcon", ListSortDirection.Descending)))
                        {
                            CurrentItems.SortDescriptions.Remove(new SortDescription("DiagnosisIcon", ListSortDirection.Descending));
                        }
                    }
                }

                _isSorting = false;
            }
        }

        /// <summary>
        /// Looks up a loaded view by islet Id through an entity key. The view comes back null when
        /// that islet is not loaded.
        /// </summary>
        public IsletView GetIsletView(Guid id)
        {
            var key = new EntityKey(typeof(Common.Parcels.Islet.Islet));
            key.AddValue("Id", id);

            return (IsletView)CurrentItems.GetViewFromEntityKey(key);
        }

        public override string ComputeTitleMapToolsSideBar()
        {
            if (IsIsletOverlapCorrecting)
            {
                // While overlap correction runs, the side bar shows its own title in upper case,
                // using the invariant culture.
                return ApplicationResources.Instance.GetString("Core.Map.UIMapForm.UIMapForm.IsletCorrect").ToUpper(CultureInfo.InvariantCulture);
            }
            return base.ComputeTitleMapToolsSideBar();
        }

        public override bool CanExecuteTool(MapToolKind tool)
        {
            // Both islet-specific tools are always allowed. Any other tool is left to the base
            // module.
            switch (tool)
            {
                case MapToolKind.IsletOverlapCorrecting:
                    return true;
                case MapToolKind.IsletExcludedZoneAdding:
                    return true;

                default:
                    return base.CanExecuteTool(tool);
            }
        }
        public override void ValidateTool()
        {
            // Validating ends the correction: the module is validated and dropped, which sets
            // IsIsletOverlapCorrecting back to false.
            if (IsIsletOverlapCorrecting)
            {
                IsletOverlapCorrectModule.Validate();
                IsletOverlapCorrectModule = null;
            }
            else
            {
                base.ValidateTool();
            }
        }

        public override void CancelTool(bool askConfirmation)
        {
            // Cancelling a correction drops its module without a prompt. askConfirmation is only
            // passed on for other tools.
            if (IsIsletOverlapCorrecting)
            {
                IsletOverlapCorrectModule.Cancel();
                IsletOverlapCorrectModule = null;
            }
            else
            {
                base.CancelTool(askConfirmation);
            }
        }

        public override bool CanValidateTool()
        {
            if (IsIsletOverlapCorrecting)
            {
                // While correcting, whether the tool can be validated is decided by the correction
                // module.
                return IsletOverlapCorrectModule.CanValidate();
            }
            return base.CanValidateTool();
        }

        public override bool NeedOpenCutModale
        {
            // Cutting an islet always opens the cut modal.
            get { return true; }
        }

        [DependOn("CurrentItems[AnyItems].PlanSurface")]
        public decimal CutGapPlanSurface
        {
            get
            {
                // Gap between the pieces' plan surfaces and the original's. It is zero when not
                // cutting or when the original has no plan surface.
                if (!IsCutting || !CuttingView.PlanSurface.HasValue)
                {
                    return decimal.Zero;
                }
                decimal value = CutViews.Sum(item => item.PlanSurface.Value) - CuttingView.PlanSurface.Value;
                // The number of decimals is the count of characters after the last dot in
                // SurfaceFormat. Example: "0.00" gives 4 - (1 + 1) = 2, so pieces of 3.004 and
                // 1.999 against 5 give 0.003, rounded to 0.00.
                return Math.Round(Math.RoundKind.Average, value, SurfaceFormat.Length - (SurfaceFormat.LastIndexOf(".", StringComparison.Ordinal) + 1));
            }
        }

        public override void BeforeCut()
        {
            // Per-item saving is off for the whole cut and is switched back on in FinalizeCut, so
            // the pieces are saved together.
            RemoveOption(UIListModuleOptions.ItemSaveMode);
            base.BeforeCut();
        }

        public override void FinalizeCut()
        {
            AddOption(UIListModuleOptions.ItemSaveMode);
            base.FinalizeCut();
        }

        /// <summary>
        /// The base geometry checks run first, and only when they pass are the plots of the current
        /// islet counted under the default filter. Any plot adds a warning. A failed count merges
        /// its violations.
        /// </summary>
        public override void CanCutGeo(BusinessResult businessResult)
        {
            base.CanCutGeo(businessResult);

            if (businessResult.HasViolations())
            {
                return;
            }

            PlotFilter filter = new PlotFilter();
            filter.DefaultFilterSettings = DefaultFilter;
            filter.IsletIds = CurrentItems.CurrentItem.Id.Yield().ToList();
            BusinessResult<int> plotCount = ServiceProviderHelper<Plot.IInputPlotService>.Instance.Count(filter);
            if (plotCount.IsSuccess)
            {
                if (plotCount.Value != 0)
                {
                    businessResult.AddWarning(BusinessErrorKinds.Empty, "Core.Parcels.Islet.InputIsletForm.CannotCutHavePlots");
                }
            }
            else
            {
                businessResult.Merge(plotCount);
            }
        }

        protected override Common.Parcels.Islet.Islet GetCutEntity(GeoObject mapObject, Common.Parcels.Islet.Islet cuttingEntity)
        {
            // Each piece is a clone of the islet being cut, with a new Id, its own map object and
            // a random solid aspect. Its plan surface is the piece's area divided by the surface
            // unit conversion.
            var newEnt = cuttingEntity.Clone();
            newEnt.Id = Guid.NewGuid();
            newEnt.MapObjectId = mapObject.Id;
            newEnt.Aspect = AspectRule.GetRandomAspect(Guid.NewGuid(), GeometryType.Polygon);
            AspectRule.CompleteAspect(newEnt.Aspect, AspectType.Solid, AspectType.Both);
            newEnt.PlanSurface = (decimal)mapObject.Geometry.Area() / SurfaceLookupUnit.Conversion;
            return newEnt;
        }

        private void SaveCut(BusinessResult br)
        {
            // The first deleted entity is the islet being cut. The added pieces get PAC reference
            // islet numbers before the service performs the cut.
            Guid deleted = DeletedEntities.First().Id;
            var added = GetAdded();
            IsletRule.AssignPACReferenceIsletNumber(added.Select(i => i.Islet));
            br.Merge(ServiceProviderHelper<IInputIsletService>.Instance.Cut(deleted.Yield().ToList(), added));
        }

        #region Commands

        private static void IsletOverlapCorrectExecute(object sender, ViewCommandExecutedEventArgs<InputIsletModule> e)
        {
            e.EntityView.IsletOverlapCorrectExecute();
        }

        public ViewCommand IsletOverlapCorrectCommand
        {
            get { return GetValue(IsletOverlapCorrectCommandProperty); }
        }

        /// <summary>
        /// Non-null only while an overlap correction runs. ValidateTool and CancelTool clear it.
        /// </summary>
        public IsletOverlapCorrectModule IsletOverlapCorrectModule { get; private set; }

        public bool IsIsletOverlapCorrecting
        {
            get { return IsletOverlapCorrectModule != null; }
        }

        /// <summary>
        /// Pending edits must be saved first. The correction module is kept only when Start reports
        /// it started, otherwise it is dropped at once.
        /// </summary>
        private void IsletOverlapCorrectExecute()
        {
            if (!Manager.SaveExecutedDefault(this))
            {
                return;
            }

            IsletOverlapCorrectModule = new IsletOverlapCorrectModule();
            IsletOverlapCorrectModule.IsletModule = this;
            if (!IsletOverlapCorrectModule.Start())
            {
                IsletOverlapCorrectModule = null;
            }
        }

        /// <summary>
        /// Static command callback that forwards to the instance method.
        /// </summary>
        private static void CopyAlrarixPacRefNumberExecute(object sender, ViewCommandExecutedEventArgs<InputIsletModule> e)
        {
            e.EntityView.CopyAlrarixPacRefNumberExecute();
        }

        /// <summary>
        /// Takes the islets the overlap correction works on and asks the service to copy the PAC
        /// reference number for them, ignoring the load threshold. When any islet changed, the data
        /// is reloaded for the active sheet and the selection restored. The message then gives the
        /// updated count and the rest. Example: five islets and three updated give 3 and 2.
        /// </summary>
        private void CopyAlrarixPacRefNumberExecute()
        {
            var isletsView = IsletOverlapCorrectModule.GetWorkingIslets(this);
            BusinessResult<List<Guid>> businessResult;

            using (new Lanlavik.PV.Core.Map.Spreading.Wait(0, null, false))
            {
                var isletFilter = new IsletFilter();
                isletFilter.RespectThreshold = false;
                isletFilter.Ids = new HashSet<Guid>(isletsView.Select(item => item.Id));

                businessResult = ServiceProviderHelper<IInputIsletService>.Instance.CopyPacRefNumber(isletFilter);
            }
            CheckBusinessResult(businessResult);

            var updatedIslets = new HashSet<Guid>(businessResult.Value);
            if (updatedIslets.Count != 0)
            {
                var selected = CurrentItems.SelectedItems.ToList();
                // The selection is captured before RefreshData, then reapplied to the reloaded
                // views.
                RefreshData(null, LookupActiveSheet.Yield().ToList(), IsMainModule, false, false);
                CurrentItems.UpdateSelection(selected, new IsletView[] { });
            }

            DialogBox.ShowMessage("Core.Parcels.Islet.InputIsletForm.CopyAlrarixPacRefNumberResult",
                                  MessageBoxButton.OK,
                                  updatedIslets.Count, isletsView.Count - updatedIslets.Count);
        }

        public ViewCommand CopyAlrarixPacRefNumberCommand
        {
            get { return GetValue(CopyAlrarixPacRefNumberCommandProperty); }
        }

        public static RightType DisplayIsletTraceCodeColumn
        {
            get
            {
                // Trace code columns follow the same "239" switch but are read-only.
                if (FunctionManager.Instance.GetFunction("239").RightType == RightType.None)
                { return RightType.ReadOnly; }
                return RightType.None;
            }
        }

        public static RightType DisplayIsletTraceANCodeColumn
        {
            get
            {
                // Read-only AN code column for traces, the mirror of DisplayIsletTraceCodeColumn.
                if (FunctionManager.Instance.GetFunction("239").RightType != RightType.None)
                { return RightType.ReadOnly; }
                return RightType.None;
            }
        }

        /// <summary>
        /// The selection, or every item when nothing is selected, limited to visible non-trace
        /// islets, and to islets with geometry when requested.
        /// </summary>
        public List<Guid> PrintingSelectedIds(bool onlyWithGeometry)
        {
            var res = CurrentItems.AsEnumerable();

            if (CurrentItems.SelectedItems.Count != 0)
            {
                res = CurrentItems.SelectedItems;
            }

            res = res.Where(item => item.IsVisibleInMaster && !item.IsTrace);

            if (onlyWithGeometry)
            {
                res = res.Where(item => item.MapObjectId != Guid.Empty);
            }

            return res.Select(item => item.Id).ToList();
        }
        #endregion Commands

        #region IScrollPanelModule Members

        public ViewCommand FirstInformationButtonCommand
        {
            get { return GetValue(FirstInformationButtonCommandProperty); }
        }

        private static void FirstInformationButtonCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputIsletModule> e)
        {
            // Both information buttons show a fixed resource text in an information dialog.
            DialogBox.ShowInformation(ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.FirstInformationButton"));
        }

        public ViewCommand SecondInformationButtonCommand
        {
            get { return GetValue(SecondInformationButtonCommandProperty); }
        }

        private static void SecondInformationButtonCommandProperty_Execute(object sender, ViewCommandExecutedEventArgs<InputIsletModule> e)
        {
            DialogBox.ShowInformation(ApplicationResources.Instance.GetString("Core.Parcels.Islet.InputIsletForm.SecondInformationButton"));
        }

        #endregion IScrollPanelModule Members

        #region Bindable Properties

        #region Diagnosis

        /// <summary>
        /// Bindable state and commands. Each command property is tied to its static execute
        /// callback.
        /// </summary>
        public static readonly ViewValueProperty<InputIsletModule, DiagnosisKind> CurrentDiagnosisProperty = new ViewValueProperty<InputIsletModule, DiagnosisKind>("CurrentDiagnosis");

        public static readonly ViewValueProperty<InputIsletModule, RightType> DisplayDiagnosisPACColumnProperty = new ViewValueProperty<InputIsletModule, RightType>("DisplayDiagnosisPACColumn");

        public static readonly ViewCommandProperty<InputIsletModule> CloseCurrentDiagnosisCommandProperty = new ViewCommandProperty<InputIsletModule>("CloseCurrentDiagnosisCommand", CloseCurrentDiagnosisExecute);

        public static readonly ViewCommandProperty<InputIsletModule> DiagnosisPACGeometryCommandProperty = new ViewCommandProperty<InputIsletModule>("DiagnosisPACGeometryCommand", DiagnosisPACGeometryCommandProperty_Execute);

        public static readonly ViewCommandProperty<InputIsletModule> DiagnosisPACDataCommandProperty = new ViewCommandProperty<InputIsletModule>("DiagnosisPACDataCommand", DiagnosisPACDataCommandProperty_Execute);

        #endregion Diagnosis

        /// <summary>
        /// Object description registered with application scope.
        /// </summary>
        internal static readonly ObjectDescription<InputIsletModule> MapIsletDescription = new ObjectDescription<InputIsletModule>(ObjectScope.Application);

        /// <summary>
        /// Column and visibility properties are registered with their defaults. The getters above
        /// compute their values from function "239".
        /// </summary>
        public static readonly ViewValueProperty<InputIsletModule, RightType> DisplayIsletCodeColumnProperty = new ViewValueProperty<InputIsletModule, RightType>("DisplayIsletCodeColumn", RightType.None);

        public static readonly ViewValueProperty<InputIsletModule, RightType> DisplayIsletANCodeColumnProperty = new ViewValueProperty<InputIsletModule, RightType>("DisplayIsletANCodeColumn", RightType.None);

        public static readonly ViewValueProperty<InputIsletModule, Visibility> DisplayANCodeProperty = new ViewValueProperty<InputIsletModule, Visibility>("DisplayANCode", Visibility.Collapsed);

        public static readonly ViewValueProperty<InputIsletModule, Visibility> DisplayCodeProperty = new ViewValueProperty<InputIsletModule, Visibility>("DisplayCode", Visibility.Collapsed);

        public static readonly ViewCommandProperty<InputIsletModule> IsletOverlapCorrectCommandProperty = new ViewCommandProperty<InputIsletModule>("IsletOverlapCorrectCommand", IsletOverlapCorrectExecute);

        public static readonly ViewCommandProperty<InputIsletModule> CopyAlrarixPacRefNumberCommandProperty = new ViewCommandProperty<InputIsletModule>("CopyAlrarixPacRefNumberCommand", CopyAlrarixPacRefNumberExecute);

        public static readonly ViewCommandProperty<InputIsletModule> FirstInformationButtonCommandProperty = new ViewCommandProperty<InputIsletModule>("FirstInformationButtonCommand", FirstInformationButtonCommandProperty_Execute);

        public static readonly ViewCommandProperty<InputIsletModule> SecondInformationButtonCommandProperty = new ViewCommandProperty<InputIsletModule>("SecondInformationButtonCommand", SecondInformationButtonCommandProperty_Execute);
        #endregion Bindable Properties
    }
}
