/*
 * Holds the options for printing a work plan: seven protective-equipment flags and the id of a
 * work-provider third, all exposed as view properties through GetValue/SetValue. The constructor
 * that takes a SelectedActionPrintingModule wires three handlers: the work-provider lookup's
 * initializer, the DocumentId change, and the external-third footer notifier. When DocumentId
 * changes on this instance, the user's stored settings are loaded into the flags. The stored
 * provider id is kept only if a lookup under the current company and farm-group scope returns it.
 * SaveSpecificParameters writes the same values back through the printing settings service, and
 * InitSpecificParameters supplies the detail parameters that decide that scope.
 */
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Printing.WorkPlan;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using Lanlavik.PV.Common.Third.ExternalThird;
using Lanlavik.PV.Core.Printing.ActionSelection;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Third.ExternalThird;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups.Internal;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Lanlavik.PV.Core.Printing.WorkPlan
{
    /// <summary>
    /// Basis printing module for WorkPlan.
    /// </summary>
    public class WorkPlanPrintingModule : ActionSelectionPrintingModule
    {
        /// <summary>
        /// Stays null until InitSpecificParameters runs. Each handler below tests it: when set, its
        /// SelectionCompanyId and SelectionFarmGroupId scope the filters; when null, the scope
        /// comes from DefaultFilterSettings instead.
        /// </summary>
        private WorkPlanPrintingParameters _workPlanPrintingParameters;

        #region PropertyDescription

        /// <summary>
        /// WorkPlanPrintingModule.ExternalThirdIdProperty property description.
        /// </summary>
        public static readonly ViewValueProperty<WorkPlanPrintingModule, Guid?> ExternalThirdIdProperty = new ViewValueProperty<WorkPlanPrintingModule, Guid?>("ExternalThirdId");

        /// <summary>
        /// WorkPlanPrintingModule.ParametersOverrideRightTypeProperty property description.
        /// </summary>
        public static readonly ViewValueProperty<WorkPlanPrintingModule, Rights.RightType> ParametersOverrideRightTypeProperty = new ViewValueProperty<WorkPlanPrintingModule, Rights.RightType>("ParametersOverrideRightType");

        /// <summary>
        /// WorkPlanPrintingModule.GogglesProperty property description.
        /// </summary>
        public static readonly ViewValueProperty<WorkPlanPrintingModule, bool> GogglesProperty = new ViewValueProperty<WorkPlanPrintingModule, bool>("Goggles");

        /// <summary>
        /// WorkPlanPrintingModule.CoverallProperty property description.
        /// </summary>
        public static readonly ViewValueProperty<WorkPlanPrintingModule, bool> CoverallProperty = new ViewValueProperty<WorkPlanPrintingModule, bool>("Coverall");

        /// <summary>
        /// WorkPlanPrintingModule.ApronProperty property description.
        /// </summary>
        public static readonly ViewValueProperty<WorkPlanPrintingModule, bool> ApronProperty = new ViewValueProperty<WorkPlanPrintingModule, bool>("Apron");

        /// <summary>
        /// WorkPlanPrintingModule.BootsProperty property description.
        /// </summary>
        public static readonly ViewValueProperty<WorkPlanPrintingModule, bool> BootsProperty = new ViewValueProperty<WorkPlanPrintingModule, bool>("Boots");

        /// <summary>
        /// WorkPlanPrintingModule.RespiratorMaskProperty property description.
        /// </summary>
        public static readonly ViewValueProperty<WorkPlanPrintingModule, bool> RespiratorMaskProperty = new ViewValueProperty<WorkPlanPrintingModule, bool>("RespiratorMask");

        /// <summary>
        /// WorkPlanPrintingModule.GlovesProperty property description.
        /// </summary>
        public static readonly ViewValueProperty<WorkPlanPrintingModule, bool> GlovesProperty = new ViewValueProperty<WorkPlanPrintingModule, bool>("Gloves");

        /// <summary>
        /// WorkPlanPrintingModule.HoodProperty property description.
        /// </summary>
        public static readonly ViewValueProperty<WorkPlanPrintingModule, bool> HoodProperty = new ViewValueProperty<WorkPlanPrintingModule, bool>("Hood");

        #endregion PropertyDescription

        #region Proprietes

        #region Properties

        /// <summary>
        /// WorkProvider Id
        /// </summary>
        public Guid? ExternalThirdId
        {
            // Null means no work provider is selected. SaveSpecificParameters also stores
            // Guid.Empty as null.
            get { return GetValue(ExternalThirdIdProperty); }
            set { SetValue(ExternalThirdIdProperty, value); }
        }

        /// <summary>
        /// ParametersOverrideRightType
        /// </summary>
        public Rights.RightType ParametersOverrideRightType
        {
            // Set to Update each time DocumentId changes on this instance, before the stored
            // settings are read.
            get { return GetValue(ParametersOverrideRightTypeProperty); }
            set { SetValue(ParametersOverrideRightTypeProperty, value); }
        }

        /// <summary>
        /// Lunettes.
        /// </summary>
        public bool Goggles
        {
            // Like the six other equipment flags, this one is filled from the stored settings when
            // DocumentId changes and written back by SaveSpecificParameters.
            get { return GetValue(GogglesProperty); }
            set { SetValue(GogglesProperty, value); }
        }

        /// <summary>
        /// Combinaison.
        /// </summary>
        public bool Coverall
        {
            get { return GetValue(CoverallProperty); }
            set { SetValue(CoverallProperty, value); }
        }

        /// <summary>
        /// Tablier.
        /// </summary>
        public bool Apron
        {
            get { return GetValue(ApronProperty); }
            set { SetValue(ApronProperty, value); }
        }

        /// <summary>
        /// Bottes
        /// </summary>
        public bool Boots
        {
            get { return GetValue(BootsProperty); }
            set { SetValue(BootsProperty, value); }
        }

        /// <summary>
        /// Masque respiratoire.
        /// </summary>
        public bool RespiratorMask
        {
            get { return GetValue(RespiratorMaskProperty); }
            set { SetValue(RespiratorMaskProperty, value); }
        }

        /// <summary>
        /// Gants.
        /// </summary>
        public bool Gloves
        {
            get { return GetValue(GlovesProperty); }
            set { SetValue(GlovesProperty, value); }
        }

        /// <summary>
        /// Cagoule.
        /// </summary>
        public bool Hood
        {
            get { return GetValue(HoodProperty); }
            set { SetValue(HoodProperty, value); }
        }

        #endregion Properties

        #endregion Proprietes

        /// <summary>
        /// Public Constructor
        /// </summary>
        public WorkPlanPrintingModule()
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public WorkPlanPrintingModule(SelectedActionPrintingModule module)
        {
            // The document kind is set before any handler is attached. The parameterless
            // constructor sets neither this nor the handlers.
            DocumentKind = DocumentKinds.WorkPlan;
            SelectedActionPrintingModule = module;

            // Each time the ExternalThirdId lookup initializes, its filter is built by
            // WorkPlanPrintingModule_Initialize1.
            LookupEvents[ExternalThirdIdProperty].Initialize += WorkPlanPrintingModule_Initialize1;
            // The handler checks the sender and ignores changes raised by any other module
            // instance.
            DocumentIdProperty.Changed += DocumentIdProperty_Changed;
            // Footer actions (list, add, edit) on the external-third lookup are routed to
            // WorkPlanPrintingModule_Notified.
            InstanceFor<UINotifier<ExternalThirdFooterNotifierEventArgs>>(ThirdFooterNotifierDescriptions.ExternalThirdFooterNotifierDescription).Notified += WorkPlanPrintingModule_Notified;
        }

        private void WorkPlanPrintingModule_Initialize1(object sender, Windows.Lookups.InitializeLookupModuleEventArgs<Common.Third.LookupWorkProviderFilter> e)
        {
            // Restricts the lookup list to work providers at lookup loading level.
            e.Params.ThirdKinds = ThirdKinds.WorkProvider;
            e.Params.LoadingLevel = LoadingLevel.Lookup;
            // ne pas gérer l'Id de la company
            e.Params.IsCompanyIncluded = false;
            // With detail parameters, their company and farm group are used as they stand, and the
            // farm ids from the default filter become AffectedIds. Without them, a company or farm
            // group is passed only when exactly one is selected.
            if (_workPlanPrintingParameters != null)
            {
                e.Params.CompanyId = _workPlanPrintingParameters.SelectionCompanyId;
                e.Params.FarmGroupId = _workPlanPrintingParameters.SelectionFarmGroupId;
                e.Params.AffectedIds = SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.FarmIds;
            }
            else
            {
                //Si une seule company, on passe la companyId en param du filtre
                if (SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.CompanyIds != null && SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.CompanyIds.Count == 1)
                {
                    // For example, with CompanyIds holding one id that id becomes the filter's
                    // CompanyId. With two ids, or with the list null, CompanyId is left unset and
                    // the lookup is not narrowed by company.
                    e.Params.CompanyId = SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.CompanyIds[0];
                }
                //Si une seule GRP, on passe la FarmGroupId en param du filtre
                if (SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds != null && SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds.Count == 1)
                {
                    e.Params.FarmGroupId = SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds[0];
                }
            }
        }

        #region EventManager

        private void WorkPlanPrintingModule_Notified(object sender, ExternalThirdFooterNotifierEventArgs e)
        {
            // A null argument is ignored, and so is any notifier level other than the three
            // handled here.
            if (e != null)
            {
                switch (e.NotifierLevel)
                {
                    case Common.FooterNotifierLevel.List:
                        // Listing work providers from the footer is always allowed.
                        e.CanExecute = true;
                        break;

                    case Common.FooterNotifierLevel.Add:
                        // The farm group is locked only once InitSpecificParameters has set
                        // _workPlanPrintingParameters. The farm group and the work-provider kind
                        // are locked so a contractor added from the footer always matches this
                        // module's scope.
                        if (_workPlanPrintingParameters != null)
                        {
                            e.FarmGroupId = _workPlanPrintingParameters.SelectionFarmGroupId;
                            e.LockFarmGroup = true;
                        }
                        e.ThirdKind.IsWorkProvider = true;
                        e.LockWorkProviderKind = true;
                        break;

                    // Edit
                    case Common.FooterNotifierLevel.Edit:
                        BusinessResult findExternalThirdBr;
                        // The edited entity is reloaded by id as a work provider, at SelectOnly
                        // level, to confirm it still resolves under that kind.
                        var filter = new LookupExternalThirdFilter
                        {
                            IdsToLoad = new HashSet<Guid> { e.AddedEntityId },
                            LoadingLevel = LoadingLevel.SelectOnly,
                            ThirdKinds = ThirdKinds.WorkProvider
                        };
                        InstanceFor<LookupExternalThirdDataProvider>().GetEntities(filter, out findExternalThirdBr);
                        ThrowBusinessResult(findExternalThirdBr);
                        // ThrowBusinessResult is called first. The selection is changed only when
                        // the reload reported no violations.
                        if (!findExternalThirdBr.HasViolations())
                        {
                            // The edited provider becomes the module's selected work provider.
                            ExternalThirdId = e.AddedEntityId;
                        }
                        break;
                }
            }
        }

        private void DocumentIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DocumentParametersBase, DocumentPrintingModuleBase<DocumentParametersBase>, Guid> e)
        {
            if (!object.ReferenceEquals(sender, this))
            {
                return;
            }
            // Applied before the settings load, so it holds even when no settings are found.
            ParametersOverrideRightType = Rights.RightType.Update;
            // On recupere les valeurs en base
            var settingsBr = ServiceProviderHelper<IPrintingSettingsService>.Instance.LoadWorkPlanPrintingSettings(e.CurrentValue, PVContextLevel.User);
            // When no value is returned or the check fails, the flags and ExternalThirdId keep
            // whatever values they held before.
            if (settingsBr?.Value != null && CheckBusinessResult(settingsBr))
            {
                Goggles = settingsBr.Value.Goggles;
                Coverall = settingsBr.Value.Coverall;
                Apron = settingsBr.Value.Apron;
                Boots = settingsBr.Value.Boots;
                RespiratorMask = settingsBr.Value.RespiratorMask;
                Gloves = settingsBr.Value.Gloves;
                Hood = settingsBr.Value.Hood;

                // On charge entreprise
                if (settingsBr.Value.ETAId != null)
                {
                    // Two filters are built. etaFilter loads the whole work-provider lookup list
                    // within the current scope, and etaDpFilter loads only the stored id through
                    // the work-provider provider.
                    var etaFilter = new LookupExternalThirdFilter
                    {
                        LoadingLevel = LoadingLevel.Lookup,
                        ThirdKinds = ThirdKinds.WorkProvider,
                        IsCompanyIncluded = false
                    };
                    var etaDpFilter = new LookupWorkProviderFilter
                    {
                        IdsToLoad = new HashSet<Guid> { settingsBr.Value.ETAId.Value },
                        LoadingLevel = LoadingLevel.SelectOnly,
                    };
                    // Uses the same scope rule as the lookup initializer, except that the fallback
                    // also guards against DocumentParameters being null.
                    if (_workPlanPrintingParameters != null)
                    {
                        etaFilter.CompanyId = _workPlanPrintingParameters.SelectionCompanyId;
                        etaFilter.FarmGroupId = _workPlanPrintingParameters.SelectionFarmGroupId;
                        etaDpFilter.CompanyId = _workPlanPrintingParameters.SelectionCompanyId;
                        etaDpFilter.FarmGroupId = _workPlanPrintingParameters.SelectionFarmGroupId;
                    }
                    else
                    {
                        //Si une seule company, on passe la companyId en param du filtre
                        if (this.SelectedActionPrintingModule.DocumentParameters != null
                            && this.SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.CompanyIds != null && this.SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.CompanyIds.Count == 1)
                        {
                            etaFilter.CompanyId = this.SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.CompanyIds[0];
                            etaDpFilter.CompanyId = this.SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.CompanyIds[0];
                        }
                        //Si une seule GRP, on passe la FarmGroupId en param du filtre
                        if (SelectedActionPrintingModule.DocumentParameters != null
                            && SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds != null && SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds.Count == 1)
                        {
                            etaFilter.FarmGroupId = SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds[0];
                            etaDpFilter.FarmGroupId = SelectedActionPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds[0];
                        }
                    }
                    BusinessResult etaBr;
                    // Violations from both loads are merged into settingsBr, so the final
                    // CheckBusinessResult reports them together with the settings result.
                    var externalThirds = InstanceFor<LookupExternalThirdDataProvider>().GetEntities(etaFilter, out etaBr);
                    settingsBr.Merge(etaBr);
                    InstanceFor<LookupWorkProviderDataProvider>().GetEntities(etaDpFilter, out etaBr);
                    settingsBr.Merge(etaBr);
                    // The stored provider is kept only if it appears in the scoped list. For
                    // example, if the stored ETAId belongs to a farm group outside the current
                    // selection, the list does not contain it, and ExternalThirdId is cleared.
                    if (externalThirds.FirstOrDefault(externalThird => externalThird.Id == settingsBr.Value.ETAId) == null)
                    {
                        // on re-initialise le parametres etaId si la valeur n'est pas chargée du côté client
                        ExternalThirdId = null;
                    }
                    else
                    {
                        ExternalThirdId = settingsBr.Value.ETAId;
                    }
                    CheckBusinessResult(settingsBr);
                }
                else
                {
                    // When the stored settings name no provider, any earlier selection is cleared.
                    ExternalThirdId = null;
                }
            }
        }

        /// <summary>
        /// Savegarde des paramètres spécifiques au module
        /// </summary>
        protected override void SaveSpecificParameters()
        {
            // Null and Guid.Empty are both saved as no provider, so a later load takes the branch
            // that clears ExternalThirdId.
            Guid? externalThirdId = null;
            if (ExternalThirdId != null && ExternalThirdId != Guid.Empty)
            {
                externalThirdId = ExternalThirdId;
            }

            // The settings are keyed by DocumentId and carry the same fields that
            // DocumentIdProperty_Changed reads back.
            var settings = new WorkPlanPrintingSettings
            {
                DocumentId = DocumentId,
                ETAId = externalThirdId,
                Apron = Apron,
                Boots = Boots,
                Coverall = Coverall,
                Gloves = Gloves,
                Goggles = Goggles,
                Hood = Hood,
                RespiratorMask = RespiratorMask
            };
            BusinessResult settingsBr = null;
            // The save's business result is passed to CheckBusinessResult. No value is returned
            // from this method.
            ServiceProviderHelper<IPrintingSettingsService>.Instance.SaveWorkPlanPrintingSettings(settings, out settingsBr);
            CheckBusinessResult(settingsBr);
        }
        #endregion EventManager

        /// <summary>
        /// Initialisation du module d'impression des RDT avec les paramètres d'impression des RDT
        /// </summary>
        /// <param name="documentPrintingParameters"></param>
        protected override void InitSpecificParameters(DocumentPrintingParameters documentPrintingParameters)
        {
            // The base initialization runs first. The detail parameters are then stored, and from
            // that point they take precedence over the single-company and single-farm-group
            // defaults in every filter.
            base.InitSpecificParameters(documentPrintingParameters);
            // The explicit cast throws InvalidCastException if DetailPrintingParameters holds some
            // other type. A null value passes through and leaves the field null.
            _workPlanPrintingParameters = (WorkPlanPrintingParameters)documentPrintingParameters.DetailPrintingParameters;
        }
    }
}
