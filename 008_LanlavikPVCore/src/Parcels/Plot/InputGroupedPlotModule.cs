/*
 * Decides, for a screen that edits several plots at once, which controls are editable, hidden or
 * shown, and validates the grouped plot view when it is checked. The constructor wires handlers
 * for saving, for the grouped view's validation and date changes, and for crop and yield changes
 * on single-plot views. Most getters combine GroupedPlotFilter's InfoLevel or PVPlotKind with
 * rights read from the FunctionManager singleton by function code, and recompute on every read.
 * The one exception is the soil kind list, which is loaded once into _soilKinds and reused. Static
 * getters ignore the filter and depend only on rights, settings or the solution country.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows;

using Lanlavik.Data;
using Lanlavik.Progiciel.ServiceModel;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Parcels.Plot;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Fertilizing;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.Settings;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Parcels.Plot
{
    public partial class InputGroupedPlotModule : UIItemModule<GroupedPlot, InputGroupedPlot.GroupedPlotView>
    {
        /// <summary>
        /// Filled on the first read of SoilKindOverrideRightType for PEROrAGRI plots. It stays null
        /// when the service returns null, so the next read calls the service again. Once it is
        /// loaded, later changes to GroupedPlotFilter.CityIds do not reload it.
        /// </summary>
        private System.Collections.Generic.List<System.Guid> _soilKinds;
        private bool _isYieldUnitLookupOpening;
        private bool _isResidueYieldUnitLookupOpening;

        /// <summary>
        /// The view properties below are reached through their types, so these subscriptions belong
        /// to the type and not to one view object. Each new module instance adds its own handler to
        /// them. Lookups and property-change wiring run before the view-level handlers are
        /// attached.
        /// </summary>
        public InputGroupedPlotModule()
        {
            // Adds the grouped input state to this module's state set, next to any states the base
            // class adds.
            States.Include(CommonStates.GroupedInputState);

            Manager.SaveExecuted += new EventHandler<ExecutedEventArgs>(Manager_SaveExecuted);
            InitializeAllLookups();
            FootLookupNotifications();
            PropertyChangeEvents();

            // Validation of the whole grouped plot view goes through
            // GroupedPlotViewInstance_Validating, which adds its findings to the event's
            // BusinessResult.
            InputGroupedPlot.GroupedPlotView.GroupedPlotViewInstance.Validating += new EventHandler<EntityInstancePropertyValidatingEventArgs<Common.Parcels.Plot.GroupedPlot, InputGroupedPlot.GroupedPlotView>>(GroupedPlotViewInstance_Validating);
            // The three Changing handlers run before a sowing, harvesting or destruction date is
            // applied to the grouped view.
            InputGroupedPlot.GroupedPlotView.SowingDateProperty.Changing += new EventHandler<UpdatablePropertyChangingEventArgs<Common.Parcels.Plot.GroupedPlot, InputGroupedPlot.GroupedPlotView, Nullable<DateTime>>>(SowingDateProperty_Changing);
            InputGroupedPlot.GroupedPlotView.HarvestingDateProperty.Changing += new EventHandler<UpdatablePropertyChangingEventArgs<Common.Parcels.Plot.GroupedPlot, InputGroupedPlot.GroupedPlotView, Nullable<DateTime>>>(HarvestingDateProperty_Changing);
            InputGroupedPlot.GroupedPlotView.DestructionDateProperty.Changing += new EventHandler<UpdatablePropertyChangingEventArgs<Common.Parcels.Plot.GroupedPlot, InputGroupedPlot.GroupedPlotView, Nullable<DateTime>>>(DestructionDateProperty_Changing);
            // These Changed handlers watch the single-plot PAC and PER views from InputPlot rather
            // than the grouped view, and react after the crop or custom yield value has been set.
            InputPlot.PlotPACView.PACCropIdProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<Common.Parcels.Plot.PlotPAC, InputPlot.PlotPACView, Nullable<Guid>>>(PACCropIdProperty_Changed);
            InputPlot.PlotPERView.NormCropIdProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<Common.Parcels.Plot.PlotPER, InputPlot.PlotPERView, Nullable<Guid>>>(NormCropIdProperty_Changed);
            InputPlot.PlotPERView.CustomYieldProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<Common.Parcels.Plot.PlotPER, InputPlot.PlotPERView, Nullable<decimal>>>(CustomYieldProperty_Changed);
            InputPlot.PlotPERView.PlotPERViewInstance.Initialized += PlotPERViewInstance_Initialized;
        }
        #region Validations

        /// <summary>
        /// Collects findings in a local BusinessResult and passes them on only when they hold a
        /// violation. At the four application info levels the sowing date is checked. At
        /// DosageFertilizationReport, a corrected remains value without an analysis date raises a
        /// warning. Every other level adds nothing. Example: CorrectedRemains = 12 and
        /// RemainsAnalysisDate = null gives one Required warning on RemainsAnalysisDate, which is
        /// merged into e.BusinessResult.
        /// </summary>
        private void GroupedPlotViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<Common.Parcels.Plot.GroupedPlot, InputGroupedPlot.GroupedPlotView> e)
        {
            BusinessResult businessResult = new BusinessResult();

            if(GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.ApplicationMain ||
               GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.ApplicationZNT||
               GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.ApplicationCatchCrop ||
               GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.ApplicationBalanceN)
            {
                // The out parameter replaces the empty result created above, so only what
                // DateConsistencyVerifications returns is merged.
                this.DateConsistencyVerifications("SowingDate", e.EntityView.SowingDate, out businessResult); 
            }
            else if(GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.DosageFertilizationReport)
            {
                if (e.EntityView.CorrectedRemains != null)
                {
                    // This is a warning, not an error, so the missing date is reported without the
                    // Required rule counting as an error.
                    if(e.EntityView.RemainsAnalysisDate == null)
                        businessResult.AddWarning(() => e.EntityView.RemainsAnalysisDate, BusinessErrorKinds.FieldRef.Required, "Core.Parcels.Plot.Message.RemainsAnalysisDateRequired");
                }
            }

            // When there are no violations, the event result is left as it was.
            if (businessResult.HasViolations())
            {
                e.BusinessResult.Merge(businessResult);
            }
        }

        #endregion

        #region Ajout Plot List

        /// <summary>
        /// List des identifiants de parcelles ajoutées à la liste.
        /// </summary>
        public List<Guid> AddedPlotsIds { get; set; }

        #endregion

        #region region Annee culture

        /// <summary>
        /// Année de culture minimum
        /// </summary>
        public DateTime MinDate { get { return new PlotRule().GetCropDefaultDates(CurrentHarvestYear, ClientContext.Current.InstalledLicence.Country).MinDate; } }

        /// <summary>
        /// Année de culture maximum
        /// </summary>
        public DateTime MaxDate { get { return new PlotRule().GetCropDefaultDates(CurrentHarvestYear, ClientContext.Current.InstalledLicence.Country).MaxDate; } }

        #endregion // Annee culture

        /// <summary>
        /// Both MinDate and MaxDate read this year, and each read builds a new PlotRule using the
        /// installed licence's country. The year must be set before the date range is bound.
        /// </summary>
        public int CurrentHarvestYear { get; set; }

        #region Controle override
        /// <summary>
        /// Edit only at the Description info level. At every other level the control gets None.
        /// </summary>
        public RightType GroupedPlotDescriptionControlOverrideRightType
        {
            get
            {
                if (GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.Description)
                    return RightType.Edit;
                else
                    return RightType.None;
            }
        }
        /// <summary>
        /// The soil control is editable only at the DosageFertilizationReport level.
        /// </summary>
        public RightType GroupedPlotSoilControlOverrideRightType
        {
            get
            {
                if (GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.DosageFertilizationReport)
                    return RightType.Edit;
                else
                    return RightType.None;
            }
        }
        /// <summary>
        /// Depends on the plot kind and not on the info level, so this group box is editable at
        /// every level for PEROrAGRI plots.
        /// </summary>
        public RightType PERGroupboxOFAGAndBiodiversity
        {
            get
            {
                if (GroupedPlotFilter.PVPlotKind == PVPlotKinds.PEROrAGRI)
                    return RightType.Edit;
                else
                    return RightType.None;
            }
        }
        /// <summary>
        /// Main-crop controls are editable at ApplicationMain and ApplicationZNT, which are two of
        /// the four levels where the validation handler checks sowing dates.
        /// </summary>
        public RightType GroupedPlotMainCropControlOverrideRightType
        {
            get
            {
                if (GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.ApplicationMain ||
                    GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.ApplicationZNT)
                    return RightType.Edit;
                else
                    return RightType.None;
            }
        }
        /// <summary>
        /// The undersown controls take the other two sowing-date levels, ApplicationCatchCrop and
        /// ApplicationBalanceN.
        /// </summary>
        public RightType GroupedPlotUndersownControlOverrideRightType
        {
            get
            {
                if (GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.ApplicationCatchCrop ||
                    GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.ApplicationBalanceN)
                    return RightType.Edit;
                else
                    return RightType.None;
            }
        }

        /// <summary>
        /// Visible only when the filter holds main plots alone.
        /// WithSecondaryPlotDescriptionOverrideVisibility returns the opposite value.
        /// </summary>
        public Visibility OnlyMainPlotDescriptionOverrideVisibility
        {
            get
            {
                if (GroupedPlotFilter.OnlyMainPlotsSelected)
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Derived from the property above, so exactly one of the two descriptions is visible at
        /// any time.
        /// </summary>
        public Visibility WithSecondaryPlotDescriptionOverrideVisibility
        {
            get
            {
                return OnlyMainPlotDescriptionOverrideVisibility == Visibility.Collapsed ? Visibility.Visible : Visibility.Collapsed; ;
            }
        }

        /// <summary>
        /// None when function "24" has no right. Otherwise Edit only when exactly one farm is
        /// selected. Example: FarmIds.Count of 0 or 2 gives Hide.
        /// </summary>
        public RightType IsletOverrideRightType
        {
            get
            {
                if (FunctionManagerClientHelper.IsRightTypeNone(Windows.Rights.FunctionManager.Instance, "24"))
                {
                    return RightType.None;
                }
                else
                {
                    if (GroupedPlotFilter.FarmIds.Count == 1)
                        return RightType.Edit;
                    else
                        return RightType.Hide;
                }
            }
        }

        /// <summary>
        /// Static and independent of the filter: the islet column is collapsed when function "24"
        /// has no right.
        /// </summary>
        public static Visibility IsletOverrideVisibility
        {
            get
            {
                if (FunctionManagerClientHelper.IsRightTypeNone(Windows.Rights.FunctionManager.Instance, "24"))
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Collapsed only when all five functions have no right. A right on any one of them makes
        /// the label visible.
        /// </summary>
        public static Visibility IsletLabelOverrideVisibility
        {
            get
            {
                if (FunctionManagerClientHelper.IsRightTypeNone(Windows.Rights.FunctionManager.Instance, "24") &&
                    FunctionManagerClientHelper.IsRightTypeNone(Windows.Rights.FunctionManager.Instance, "237") &&
                    FunctionManagerClientHelper.IsRightTypeNone(Windows.Rights.FunctionManager.Instance, "243") &&
                    FunctionManagerClientHelper.IsRightTypeNone(Windows.Rights.FunctionManager.Instance, "238") &&
                    FunctionManagerClientHelper.IsRightTypeNone(Windows.Rights.FunctionManager.Instance, "183")
                )
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Edit only when function "241" exists and carries Edit. A read-only or missing function
        /// gives None.
        /// </summary>
        public static RightType OADFertilizingRightType
        {
            get
            {
                var oadFertilizing = Windows.Rights.FunctionManager.Instance.GetFunction("241");
                if (oadFertilizing != null && oadFertilizing.RightType == RightType.Edit)
                    return RightType.Edit;
                return RightType.None;
            }
        }
        /// <summary>
        /// Fetched from SettingsManager on every read, so the OAD getters below see the current
        /// settings.
        /// </summary>
        public static PlotSettings PlotSettings
        {
            get => SettingsManager.GetSettings<PlotSettings>();
        }
        /// <summary>
        /// Always passes PEROrAGRI as the plot kind, whatever kind the filter holds.
        /// </summary>
        public static RightType OADPhytoRightType => OADPhytoRule.GetOADPhytoRightType(PVPlotKinds.PEROrAGRI, InputPlotSettingsModule.IsOADPhytoEnable(), PlotSettings, FunctionManagerClientHelper.IsExternalOrganisme(Windows.Rights.FunctionManager.Instance), InputPlotSettingsModule.HasOADMileosRightType);
        public static RightType OADPhytoLookupRightType => OADPhytoRule.GetOADPhytoLookupRightType(InputPlotSettingsModule.IsOADPhytoEnable(), PlotSettings, FunctionManagerClientHelper.IsExternalOrganisme(Windows.Rights.FunctionManager.Instance), InputPlotSettingsModule.HasOADPhytoRightType, InputPlotSettingsModule.HasOADPrevilisRightType, InputPlotSettingsModule.HasOADRimproRightType, InputPlotSettingsModule.HasOADMileosRightType);

        /// <summary>
        /// Looks up each configured OAD phyto kind by its integer value and gathers the categories
        /// of the entities found. Kinds with no entity are skipped. Returns true when notprescribed
        /// is among them, and false for an empty kind list.
        /// </summary>
        public bool HasAtLeastOneNotPrescribedOAD()
        {
            var hashSet = new HashSet<OADPhytoCategory>();
            foreach (OADPhytoKind key in SettingsManager.GetSettings<PlotSettings>().OADPhytoKinds)
            {
                LookupOADPhyto entity = InstanceFor<LookupOADPhytoDataProvider>(LookupOADPhytoDataProvider.Description).GetEntity((int)key);
                if (entity != null) hashSet.Add(entity.OADPhytoCategory);
            }

            return hashSet.Contains(OADPhytoCategory.notprescribed);
        }

        /// <summary>
        /// Picks a resource key by how many OAD kinds are configured. Example: a count of 2 gives
        /// the WithoutLink form, while 0 or 1 gives the plain lookup.
        /// </summary>
        public static string LookupOAD => ((int)PlotSettings.OADPhytoKinds.Count > 1)
                ? "PV.Core.Parcels.LookupOADPhytoFormWithoutLink"
                : "PV.Core.Parcels.LookupOADPhyto";
        /// <summary>
        /// Same rule as IsletLabelOverrideVisibility but without function "24": visible if any of
        /// the four other functions has a right.
        /// </summary>
        public static Visibility ForeignIsletOverrideVisibility
        {
            get
            {
                if (FunctionManagerClientHelper.IsRightTypeNone(Windows.Rights.FunctionManager.Instance, "237") &&
                    FunctionManagerClientHelper.IsRightTypeNone(Windows.Rights.FunctionManager.Instance, "243") &&
                    FunctionManagerClientHelper.IsRightTypeNone(Windows.Rights.FunctionManager.Instance, "238") &&
                    FunctionManagerClientHelper.IsRightTypeNone(Windows.Rights.FunctionManager.Instance, "183")
                )
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Uses the islet view's code length so foreign islet codes get the same input limit.
        /// </summary>
        public static int ForeignIsletMaxLength { get { return Islet.InputIslet.IsletView.CodeMaxLength; } }

        /// <summary>
        /// Plot kind is checked first, so other kinds never reach the service. On the first read,
        /// soil kinds are loaded for the filter's cities and the result is checked. A non-null
        /// list, even an empty one, gives Edit. Null gives Hide.
        /// </summary>
        public RightType SoilKindOverrideRightType
        {
            get
            {
                if (GroupedPlotFilter.PVPlotKind != PVPlotKinds.PEROrAGRI)
                {
                    return RightType.Hide;
                }

                if (_soilKinds == null)
                {
                    BusinessResult result;
                    _soilKinds = ServiceProviderHelper<ILoadListService>.Instance.ListSoilKinds(GroupedPlotFilter.CityIds, out result);
                    CheckBusinessResult(result);
                }

                if (_soilKinds != null)
                    return RightType.Edit;
                else
                    return RightType.Hide;
            }
        }
        /// <summary>
        /// The checks run in order: plot kind gives Hide, a missing right on function "6" gives
        /// None, and otherwise exactly one farm group gives Edit and any other count gives Hide.
        /// </summary>
        public RightType SoilAnalysisOverrideRightType
        {
            get
            {
                if (GroupedPlotFilter.PVPlotKind != PVPlotKinds.PEROrAGRI)
                {
                    return RightType.Hide;
                }

                if (FunctionManagerClientHelper.IsRightTypeNone(Windows.Rights.FunctionManager.Instance, "6"))
                    return RightType.None;

                if (GroupedPlotFilter.FarmGroupIds.Count == 1)
                    return RightType.Edit;
                else
                    return RightType.Hide;
            }
        }
        /// <summary>
        /// Same order as the soil analysis rule, but the right is read from function "238".
        /// </summary>
        public RightType LeafAnalysisOverrideRightType
        {
            get
            {
                if (GroupedPlotFilter.PVPlotKind != PVPlotKinds.PEROrAGRI)
                {
                    return RightType.Hide;
                }

                if (FunctionManagerClientHelper.IsRightTypeNone(Windows.Rights.FunctionManager.Instance, "238"))
                    return RightType.None;


                if (GroupedPlotFilter.FarmGroupIds.Count == 1)
                    return RightType.Edit;
                else
                    return RightType.Hide;
            }
        }

        /// <summary>
        /// Shares function "238" with leaf analysis, so both are granted or refused together.
        /// </summary>
        public RightType IrrigationWaterAnalysisOverrideRightType
        {
            get
            {
                if (GroupedPlotFilter.PVPlotKind != PVPlotKinds.PEROrAGRI)
                {
                    return RightType.Hide;
                }

                if (FunctionManagerClientHelper.IsRightTypeNone(Windows.Rights.FunctionManager.Instance, "238"))
                    return RightType.None;

                if (GroupedPlotFilter.FarmGroupIds.Count == 1)
                    return RightType.Edit;
                else
                    return RightType.Hide;
            }
        }

        /// <summary>
        /// Editable when FertiMethodRule says the filter's main nitrogen formula code uses remains.
        /// </summary>
        public RightType RemainsDatasRightType
        {
            get
            {
                if (FertiMethodRule.IsMethodUsedRemains(GroupedPlotFilter.MainFormulaNCode))
                    return RightType.Edit;
                return RightType.None;
            }
        }

        /// <summary>
        /// Editable only when the filter reports that a remains analysis date applies.
        /// </summary>
        public RightType RemainsAnalysisDateRightType
        {
            get
            {
                if (GroupedPlotFilter.HasRemainsAnalysisDate)
                    return RightType.Edit;
                return RightType.None;
            }
        }

        /// <summary>
        /// Needs both the Fertigation level and Edit on function "183". A read-only right gives
        /// None.
        /// </summary>
        public RightType GroupedPlotCuadernoDeCampoControlOverrideRightType
        {
            get
            {
                if (GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.Fertigation)
                {
                    var notespacday = Windows.Rights.FunctionManager.Instance.GetFunction("183");

                    if (notespacday != null && notespacday.RightType == RightType.Edit)
                        return RightType.Edit; 
                }
                return RightType.None;
            }
        }

        /// <summary>
        /// At the Farmbook level, Edit on either function "238" or function "243" is enough.
        /// </summary>
        public RightType GroupedPlotFarmBookControlOverrideRightType
        {
            get
            {
                if (GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.Farmbook)
                {
                    var irrigAnalyse = Windows.Rights.FunctionManager.Instance.GetFunction("238");
                    var phyto = Windows.Rights.FunctionManager.Instance.GetFunction("243");

                    if ((irrigAnalyse != null && irrigAnalyse.RightType == RightType.Edit) || (phyto != null && phyto.RightType == RightType.Edit))
                    {
                        return RightType.Edit;
                    }
                }
                return RightType.None;
            }
        }

        /// <summary>
        /// The function is fetched before the level is tested, but Edit needs both the PAC level
        /// and Edit on function "138".
        /// </summary>
        public RightType GroupedPlotPACControlOverrideRightType
        {
            get
            {
                var pac = Windows.Rights.FunctionManager.Instance.GetFunction("138");
                if (GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.PAC && pac != null && pac.RightType == RightType.Edit)
                {
                    return RightType.Edit;
                }
                else
                {
                    return RightType.None;
                }
            }
        }

        /// <summary>
        /// Same pattern as the PAC control, using the PER level and function "275".
        /// </summary>
        public RightType GroupedPlotPERControlOverrideRightType
        {
            get
            {
                var per = Windows.Rights.FunctionManager.Instance.GetFunction("275");
                if (GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.PER && per != null && per.RightType == RightType.Edit)
                {
                    return RightType.Edit;
                }
                else
                {
                    return RightType.None;
                }
            }
        }

        /// <summary>
        /// Constant None, so the PAC number is never editable here. The two PACTab properties below
        /// are constant in the same way.
        /// </summary>
        public static RightType PlotPACNumberRightType => RightType.None;

        /// <summary>
        /// Static and tied only to the solution country code, so the filter has no effect on it.
        /// </summary>
        public static RightType OrganicAgricultureConductRightType
        {
            get
            {
                if (PlotRule.IsOrganicAgricultureConductManagedCountry(FunctionManagerClientHelper.GetSolutionCountryCode()))
                {
                    return RightType.Edit;
                }
                else
                {
                    return RightType.None;
                }
            }
        }

        public static RightType PACTabOrganicAgricultureConductLabelRightType => RightType.None;
        public static RightType PACTabOrganicAgricultureConductValueRightType => RightType.None;

        /// <summary>
        /// Unlike the other getters, any right on function "223" other than None counts, including
        /// read-only, as long as the level is ON23.
        /// </summary>
        public RightType GroupedPlotSpecificationControlOverrideRightType
        {
            get
            {
                var specification = Windows.Rights.FunctionManager.Instance.GetFunction("223");
                if (GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.ON23 && specification != null &&specification.RightType != RightType.None)
                {
                    return RightType.Edit;
                }
                else
                {
                    return RightType.None;
                }
            }
        }

        /// <summary>
        /// Reads the same function "223" as the specification control but has no info-level
        /// condition.
        /// </summary>
        public static RightType GroupedPlotFertiCeilingRightType
        {
            get
            {
                var fertiCeiling = Windows.Rights.FunctionManager.Instance.GetFunction("223");
                if (fertiCeiling != null && fertiCeiling.RightType != RightType.None)
                {
                    return RightType.Edit;
                }
                else
                {
                    return RightType.None;
                }
            }
        }

        /// <summary>
        /// Additional info controls are editable only at the AdditionalInfo level.
        /// </summary>
        public RightType GroupedPlotAdditionalInfoControlOverrideRightType
        {
            get
            {
                if (GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.AdditionalInfo)
                {
                    return RightType.Edit;
                }
                else
                {
                    return RightType.None;
                }
            }
        }

        /// <summary>
        /// ZNT controls are editable only at the ZNT level, which differs from ApplicationZNT used
        /// by the main-crop getter.
        /// </summary>
        public RightType GroupedPlotZNTControlOverrideRightType
        {
            get
            {
                if (GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.ZNT)
                {
                    return RightType.Edit;
                }
                else
                {
                    return RightType.None;
                }
            }
        }

        /// <summary>
        /// Editable only at the MileosTelepac level.
        /// </summary>
        public RightType GroupedPlotMileosControlOverrideRightType
        {
            get
            {
                if (GroupedPlotFilter.InfoLevel == GroupedPlotInfoLevel.MileosTelepac)
                {
                    return RightType.Edit;
                }
                else
                {
                    return RightType.None;
                }
            }
        }

        /// <summary>
        /// Hide rather than None when the grouped plots do not share the same CaO main formula
        /// code.
        /// </summary>
        public RightType DrainageRightType
        {
            get
            {
                if (GroupedPlotFilter.HasSameMainFormulaCodeCaO)
                    return RightType.Edit;
                return RightType.Hide;
            }
        }
        #endregion
    }
}
