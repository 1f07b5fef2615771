using System;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Printing;
using static Lanlavik.PV.Common.Rules.PrintingRules;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Economic;
using Lanlavik.PV.Core.Printing.ActionSelection;
using Lanlavik.Progiciel.Data;
using Lanlavik.Progiciel.Data.Licence;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.Rights;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Printing.ActionsByDate
{
    /// <summary>
    /// Module d'impression des actions par date
    /// </summary>
    public class ActionsByDatePrintingModule : ActionSelectionPrintingModule
    {
        #region DependencyProperties

        /// <summary>
        /// propriété de la valeur de l'option d'affichage du coût
        /// </summary>
        public static readonly ViewValueProperty<ActionsByDatePrintingModule, short> DisplayCostProperty
            = new ViewValueProperty<ActionsByDatePrintingModule, short>(nameof(DisplayCost));
        /// <summary>
        /// propriété de l'identifiant du type de montant à afficher
        /// </summary>
        public static readonly ViewValueProperty<ActionsByDatePrintingModule, int> AmountKindIdProperty
            = new ViewValueProperty<ActionsByDatePrintingModule, int>(nameof(AmountKindId));
        /// <summary>
        /// propriété de l'identifiant du type de coût d'approvisionnement à afficher
        /// </summary>
        public static readonly ViewValueProperty<ActionsByDatePrintingModule, int> SupplyCostKindIdProperty
            = new ViewValueProperty<ActionsByDatePrintingModule, int>(nameof(SupplyCostKindId));
        /// <summary>
        /// propriété du type de format des décimales pour les valeurs économiques
        /// </summary>
        public static readonly ViewValueProperty<ActionsByDatePrintingModule, DecimalFormatEconomicPrinting> DecimalEconomicFormatIdProperty
            = new ViewValueProperty<ActionsByDatePrintingModule, DecimalFormatEconomicPrinting>(nameof(DecimalEconomicFormatId));

        #endregion

        #region Properties

        /// <summary>
        /// option affichage du coût : 0 = rien, 1 = en euros
        /// </summary>
        public short DisplayCost
        {
            get => GetValue(DisplayCostProperty);
            set => SetValue(DisplayCostProperty, value);
        }

        /// <summary>
        /// identifiant du type de montant à afficher
        /// </summary>
        public int AmountKindId
        {
            get => GetValue(AmountKindIdProperty);
            set => SetValue(AmountKindIdProperty, value);
        }

        /// <summary>
        /// identifiant du type de coût d'approvisionnement à afficher
        /// </summary>
        public int SupplyCostKindId
        {
            get => GetValue(SupplyCostKindIdProperty);
            set => SetValue(SupplyCostKindIdProperty, value);
        }

        /// <summary>
        /// valeur de l'option d'affichage du coût : Vrai = en euros, Faux = rien
        /// </summary>
        [DependOn(nameof(DisplayCost))]
        public bool DisplayCostBoolean
        {
            // Any non-zero stored value reads as true; writing back always stores 0 or 1.
            get => DisplayCost != 0;
            set => DisplayCost = value ? (short)1 : (short)0;
        }

        /// <summary>
        /// le type de droit associé au paramétrage de l'option d'affichage du coût
        /// </summary>
        [DependOn(nameof(DisplayCostBoolean))]
        public RightType CostOptionRightType
        {
            // The cost option is editable only while cost display is on, and read-only when it is
            // off.
            get => DisplayCostBoolean ? RightType.Write : RightType.ReadOnly;
        }

        /// <summary>
        /// le type de droit associé au paramétrage du coût
        /// </summary>
        public static RightType ParameterOverrideRightType
        {
            // Function "143" missing or carrying NoRight hides the cost settings; any other right
            // gives Write.
            get => FunctionManager.Instance.GetFunction("143") == null ||
                   FunctionManager.Instance.GetFunction("143").RightType == RightType.NoRight
                ? RightType.NoRight
                : RightType.Write;
        }

        /// <summary>
        /// format des décimales pour les valeurs économiques
        /// </summary>
        public DecimalFormatEconomicPrinting DecimalEconomicFormatId
        {
            get => GetValue(DecimalEconomicFormatIdProperty);
            set => SetValue(DecimalEconomicFormatIdProperty, value);
        }

        #endregion // Properties

        #region Constructors

        /// <summary>
        /// constructeur de ActionsByDatePrintingModule
        /// </summary>
        public ActionsByDatePrintingModule()
        {
        }

        /// <summary>
        /// constructeur de ActionsByDatePrintingModule
        /// </summary>
        public ActionsByDatePrintingModule(SelectedActionPrintingModule module)
        {
            DocumentKind = DocumentKinds.ActionsByDatePrinting;
            SelectedActionPrintingModule = module;

            //évènements associés
            LookupAmountKindModule.LookupEvents[AmountKindIdProperty].Initialize += ActionsByDatePrintingModule_Initialize;
            // Both lookups start empty; they are filled only when a document is loaded in
            // DocumentIdProperty_Changed.
            LookupSupplyCostKindModule.LookupEvents[SupplyCostKindIdProperty].Initialize += ActionsByDatePrintingModule_Initialize1;
            DocumentIdProperty.Changed += DocumentIdProperty_Changed;
        }
        #endregion // Constructors

        #region Events

        private void DocumentIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DocumentParametersBase, DocumentPrintingModuleBase<DocumentParametersBase>, Guid> e)
        {
            LookupDocumentDataProvider lookupDataProvider = InstanceFor<LookupDocumentDataProvider>(
                    LookupDocumentDataProvider.ContextDescription);
            // The returned entity is not used; the call only loads the document into the provider.
            lookupDataProvider.GetEntity(e.CurrentValue);

            BusinessResult<ActionPrintingSettings> documentSettingsResult =
                    ServiceProviderHelper<IPrintingSettingsService>.Instance.LoadActionPrintingSettings(e.CurrentValue, PVContextLevel.Sector);

            // During a filter preview the supply cost kind comes from the user's economic settings
            // rather than the document, and the later assignment is skipped to keep that value.
            if (ChangeFilterPreviewExecuting)
            {
                BusinessResult<PrintingEconomicUserSettings> businessResult =
                    ServiceProviderHelper<IPrintingSettingsService>.Instance.LoadPrintingEconomicUserSettings(
                        e.CurrentValue, PVContextLevel.Sector);
                if (CheckBusinessResult(businessResult))
                {
                    PrintingEconomicUserSettings actionDocumentSettings = businessResult.Value;
                    // A null value leaves the current supply cost kind unchanged.
                    if (actionDocumentSettings != null)
                    {
                        SupplyCostKindId = actionDocumentSettings.SupplyCostKindId;
                    }
                }
            }

            // The null check comes first so that a missing result skips the block; it is still
            // checked once at the end.
            if (documentSettingsResult?.Value != null)
            {
                if (CheckBusinessResult(documentSettingsResult))
                {
                    ActionPrintingSettings documentSettings = documentSettingsResult.Value;

                    AmountKindId = documentSettings.AmountKindId;
                    // valeur du paramètre économique
                    if (!ChangeFilterPreviewExecuting)
                    {
                        // Only outside a preview, so the value loaded from user settings is not
                        // overwritten.
                        SupplyCostKindId = documentSettings.EconomicUserSettings.SupplyCostKindId;
                    }
                    // DisplayCost is loaded as stored; the rights check is applied only when
                    // saving.
                    DisplayCost = documentSettings.DisplayCost;

                    // Recherche du type d'exploitation 
                    if (GuidHelper.IsNullOrEmpty(documentSettings.ThirdId))
                    {
                        // affichage unitaire si toutes les activités de la solution relèvent de l'élevage,
                        // sinon affichage résultat
                        ActivityCollection activityKinds = FunctionManagerClientHelper.GetSolutionActivityKinds();
                        // Starts as Unit and switches to Result at the first activity that is
                        // neither livestock nor livestock-and-crop; with no activities it stays
                        // Unit.
                        DecimalEconomicFormatId = DecimalFormatEconomicPrinting.Unit;
                        foreach (Activity activity in activityKinds)
                        {
                            if (activity.Code != EnumHelperPV.StringValueOf(ActivityKinds.Livestock) &&
                                activity.Code != EnumHelperPV.StringValueOf(ActivityKinds.LivestockAndCrop))
                            {
                                DecimalEconomicFormatId = DecimalFormatEconomicPrinting.Result;
                                break;
                            }
                        }
                    }
                    else
                    {
                        // A document tied to a third party keeps its own stored decimal format.
                        DecimalEconomicFormatId = documentSettings.DecimalFormatId;
                    }

                    // Loads only the saved amount kind, so the lookup can show its label.
                    LookupAmountKindFilter lookupAmountKindFilter = new LookupAmountKindFilter
                    {
                        IdsToLoad = new System.Collections.Generic.HashSet<int>() { AmountKindId },
                        LoadingLevel = LoadingLevel.Minimum
                    };

                    LookupSupplyCostKindFilter lookupSupplyCostKindFilter = new LookupSupplyCostKindFilter
                    {
                        LoadingLevel = LoadingLevel.No
                    };

                    BusinessResult resultForLookups;
                    InstanceFor<LookupAmountKindDataProvider>(LookupAmountKindDataProvider
                            .ContextDescription)
                        .InitEntities(lookupAmountKindFilter, out resultForLookups);

                    // Lookup errors are merged into the settings result so that one check reports
                    // them all.
                    documentSettingsResult.Merge(resultForLookups);

                    InstanceFor<LookupSupplyCostKindDataProvider>(LookupSupplyCostKindDataProvider
                            .ContextDescription)
                        .GetEntities(lookupSupplyCostKindFilter, out resultForLookups);

                    documentSettingsResult.Merge(resultForLookups);
                }
            }
            // Runs even when the settings were missing, so failures still reach the user.
            CheckBusinessResult(documentSettingsResult);
        }

        private void ActionsByDatePrintingModule_Initialize1(object sender, InitializeLookupModuleEventArgs<LookupSupplyCostKindFilter> e)
        {
            // Stops the lookup from loading entries on its own; they are loaded when the document
            // changes.
            e.Params.LoadingLevel = LoadingLevel.No;
        }

        private void ActionsByDatePrintingModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupAmountKindFilter> e)
        {
            e.Params.LoadingLevel = LoadingLevel.No;
        }

        #endregion // Events

        #region Privates Methods

        /// <summary>
        /// enregistrement des paramètres spécifiques
        /// </summary>
        protected override void SaveSpecificParameters()
        {
            // Création des paramètres de l'édition
            ActionPrintingSettings printingSettingService = new ActionPrintingSettings
            {
                DocumentId = DocumentId,
                AmountKindId = AmountKindId,
                DisplayCost = DisplayCost,
                DecimalFormatId = DecimalEconomicFormatId,
                EconomicUserSettings = new EconomicUserSettings
                {
                    SupplyCostKindId = SupplyCostKindId,
                    HarvestPriceKindId = 1
                },
            }; // ActionPrintingSettings

            // Vérification des droits lors de l'enregistrement
            if (FunctionManager.Instance.GetFunction("143") == null ||
                FunctionManager.Instance.GetFunction("143").RightType == RightType.NoRight)
            {
                // Without the cost right, cost display is always saved as off, whatever the screen
                // shows.
                printingSettingService.DisplayCost = (short)0;
            }

            ServiceProviderHelper<IPrintingSettingsService>.Instance.SaveActionPrintingSettings(printingSettingService, out BusinessResult businessResult);
            // A failed save is reported through the shared result check, not thrown.
            CheckBusinessResult(businessResult);
        } // SaveSpecificParameters

        #endregion // Privates Methods
    } // ActionsByDatePrintingModule
}
