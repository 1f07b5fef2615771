/*
 * Backs the print dialog for an external technical itinerary over a plot selection. Its options
 * (period kind, dates, planned and realized action flags, cost display, supply cost kind) are view
 * values bound to the form. When this module's document id changes, it reloads saved printing
 * settings from the printing settings service, and during a filter preview it first reads the
 * economic user settings. SaveSpecificParameters writes the options back, and each change to an
 * action flag re-runs the validation that decides whether printing is allowed. Harvest labels come
 * from the harvest year of the shared selected plot module.
 */
using System;
using System.Collections.Generic;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Document;
using Lanlavik.PV.Common.Economic;
using Lanlavik.PV.Common.Localization;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Right;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Economic;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Lookups;
using Lanlavik.Windows.Lookups.Internal;
using Lanlavik.Windows.Rights;
using Lanlavik.ServiceModel;
using RightType = Lanlavik.Rights.RightType;

namespace Lanlavik.PV.Core.Printing.ExternalTechnicalItinerary
{
    public class ExternalTechnicalItineraryPrintingModule : PlotSelectionPrintingModule
    {
        #region Membres privés

        /// <summary>
        /// Localized header of the actions group; CheckActionStatuses also uses the
        /// ActionGroupBoxHeader property as the target of its validation error, so the message
        /// shows on that group.
        /// </summary>
        private string _actionGroupBoxHeader;
        /// <summary>
        /// Set from the economic settings loaded while a filter preview runs, or from the document's
        /// saved settings otherwise; it is saved as 1 when still zero.
        /// </summary>
        private short _harvestPriceKindId;

        #endregion

        #region Descripteurs de propriétés

        /// <summary>
        /// Holds a PeriodKind value cast to int; IsDateToDate, IsHarvest and DateToDateRightType
        /// are all derived from it.
        /// </summary>
        public static readonly ViewValueProperty<ExternalTechnicalItineraryPrintingModule, int> PeriodKindIdProperty = new ViewValueProperty<ExternalTechnicalItineraryPrintingModule, int>("PeriodKindId");
        public static readonly ViewValueProperty<ExternalTechnicalItineraryPrintingModule, DateTime?> StartingDateProperty = new ViewValueProperty<ExternalTechnicalItineraryPrintingModule, DateTime?>("StartingDate");
        public static readonly ViewValueProperty<ExternalTechnicalItineraryPrintingModule, DateTime?> EndingDateProperty = new ViewValueProperty<ExternalTechnicalItineraryPrintingModule, DateTime?>("EndingDate");
        public static readonly ViewValueProperty<ExternalTechnicalItineraryPrintingModule, bool> IsRealizedActionProperty = new ViewValueProperty<ExternalTechnicalItineraryPrintingModule, bool>("IsRealizedAction");
        public static readonly ViewValueProperty<ExternalTechnicalItineraryPrintingModule, bool> IsPlannedActionProperty = new ViewValueProperty<ExternalTechnicalItineraryPrintingModule, bool>("IsPlannedAction");
        public static readonly ViewValueProperty<ExternalTechnicalItineraryPrintingModule, bool> IsCostDisplayedProperty = new ViewValueProperty<ExternalTechnicalItineraryPrintingModule, bool>("IsCostDisplayed");
        /// <summary>
        /// Its lookup is set to the simple loading level by the Initialize handler attached in the
        /// constructor.
        /// </summary>
        public static readonly ViewValueProperty<ExternalTechnicalItineraryPrintingModule, int> SupplyCostKindIdProperty = new ViewValueProperty<ExternalTechnicalItineraryPrintingModule, int>("SupplyCostKindId");

        #endregion

        #region Properties

        public int PeriodKindId
        {
            get { return GetValue(PeriodKindIdProperty); }
            set { SetValue(PeriodKindIdProperty, value); }
        }

        public DateTime? StartingDate
        {
            get { return GetValue(StartingDateProperty); }
            set { SetValue(StartingDateProperty, value); }
        }

        public DateTime? EndingDate
        {
            get { return GetValue(EndingDateProperty); }
            set { SetValue(EndingDateProperty, value); }
        }

        public bool IsRealizedAction
        {
            get { return GetValue(IsRealizedActionProperty); }
            set { SetValue(IsRealizedActionProperty, value); }
        }

        public bool IsPlannedAction
        {
            get { return GetValue(IsPlannedActionProperty); }
            set { SetValue(IsPlannedActionProperty, value); }
        }

        public bool IsCostDisplayed
        {
            get { return GetValue(IsCostDisplayedProperty); }
            set { SetValue(IsCostDisplayedProperty, value); }
        }

        /// <summary>
        /// IsDateToDate and IsHarvest act as a radio pair over PeriodKindId: setting either to
        /// false selects the other kind, e.g. IsHarvest = false stores PeriodKind.DateToDate.
        /// DependOn refreshes both whenever PeriodKindId changes.
        /// </summary>
        [DependOn("PeriodKindId")]
        public bool IsDateToDate
        {
            get { return PeriodKindId == (int)PeriodKind.DateToDate; }
            set { PeriodKindId = value ? (int)PeriodKind.DateToDate : (int)PeriodKind.Harvest; }
        }

        [DependOn("PeriodKindId")]
        public bool IsHarvest
        {
            get { return PeriodKindId == (int)PeriodKind.Harvest; }
            set { PeriodKindId = value ? (int)PeriodKind.Harvest : (int)PeriodKind.DateToDate; }
        }

        public int SupplyCostKindId
        {
            get => GetValue(SupplyCostKindIdProperty);
            set => SetValue(SupplyCostKindIdProperty, value);
        }
        #endregion

        #region Specific Properties

        /// <summary>
        /// Propriété Début de charge
        /// </summary>
        public DateTime? StartingDateToDate
        {
            // A null StartingDate yields the rule's default without storing it, so
            // SaveSpecificParameters saves that default rather than null.
            get
            {
                if (!StartingDate.HasValue)
                {
                    return ExternalTechnicalItineraryRule.InitializeStartingDate(); 
                }
                return StartingDate;
            }
            set { StartingDate = value; }
        }

        /// <summary>
        /// Propriété Fin de charge
        /// </summary>
        public DateTime? EndingDateToDate
        {
            // Same as StartingDateToDate: a null EndingDate falls back to the rule's default
            // ending date.
            get
            {
                if (!EndingDate.HasValue)
                {
                    return ExternalTechnicalItineraryRule.InitializeEndingDate();
                }
                return EndingDate;
            }
            set { EndingDate = value; }
        }

        /// <summary>
        /// The date fields can be edited only in date-to-date mode; in harvest mode they are
        /// view-only.
        /// </summary>
        [DependOn("PeriodKindId")]
        public RightType DateToDateRightType
        {
            get
            {
                if (PeriodKindId == (int)PeriodKind.DateToDate)
                {
                    return RightType.Edit;
                }
                return RightType.View;
            }
        }

        /// <summary>
        /// HarvestLabel and DateToDateLabel read the same harvest year from the selected plot
        /// module and differ only in the flag passed to the rule.
        /// </summary>
        public string HarvestLabel
        {
            get
            {
                return GetHarvestLabelYear(SelectedPlotPrintingModule.HarvestYearId, false);
            }
        }

        public string DateToDateLabel
        {
            get
            {
                return GetHarvestLabelYear(SelectedPlotPrintingModule.HarvestYearId, true);
            }
        }

        public string ActionGroupBoxHeader { get { return _actionGroupBoxHeader; } set { _actionGroupBoxHeader = value; } }

        /// <summary>
        /// The cost options can be edited only while costs are displayed.
        /// </summary>
        [DependOn("IsCostDisplayed")]
        public RightType CostOptionRightType
        {
            get
            {
                if (IsCostDisplayed)
                {
                    return RightType.Edit;
                }
                return RightType.View;
            }
        }

        #endregion

        #region Constructeur

        /// <summary>
        /// The document kind is pushed into the selected plot module so that both modules work on
        /// the same kind. The handlers below are attached once per instance.
        /// </summary>
        public ExternalTechnicalItineraryPrintingModule(SelectedPlotModule selectedPlotPrintingModule)
        {
            DocumentKind = DocumentKinds.ExternalTechnicalItinerary;
            selectedPlotPrintingModule.DocumentKind = DocumentKind;
            SelectedPlotPrintingModule = selectedPlotPrintingModule;

            DocumentIdProperty.Changed += DocumentIdProperty_Changed;
            IsPlannedActionProperty.Changed += IsPlannedActionProperty_Changed;
            IsRealizedActionProperty.Changed += IsRealizedActionProperty_Changed;
            LookupSupplyCostKindModule.LookupEvents[SupplyCostKindIdProperty].Initialize += ExternalTechnicalItineraryPrintingModule_Initialize;

            ActionGroupBoxHeader = ApplicationResources.Instance.GetString("Core.Printing.ExternalTechnicalItinerary.ExternalTechnicalItineraryPrintingForm.Actions");
        }

        #endregion

        #region Evènements

        /// <summary>
        /// Keeps the supply cost kind lookup at the simple loading level.
        /// </summary>
        private void ExternalTechnicalItineraryPrintingModule_Initialize(object sender, InitializeLookupModuleEventArgs<LookupSupplyCostKindFilter> e)
        {
            e.Params.LoadingLevel = LoadingLevel.Simple;
        }

        /// <summary>
        /// Checking or unchecking either action flag re-validates the pair at once, so an error
        /// appears or clears while the user edits.
        /// </summary>
        private void IsRealizedActionProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DocumentParametersBase, ExternalTechnicalItineraryPrintingModule, bool> e)
        {
            CheckActionStatuses();
        }

        private void IsPlannedActionProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DocumentParametersBase, ExternalTechnicalItineraryPrintingModule, bool> e)
        {
            CheckActionStatuses();
        }

        /// <summary>
        /// Reloads the saved options for the newly chosen document.
        /// </summary>
        private void DocumentIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DocumentParametersBase, DocumentPrintingModuleBase<DocumentParametersBase>, Guid> e)
        {
            // Only changes raised by this module itself are handled.
            if (!object.ReferenceEquals(sender, this))
            {
                return;
            }
            InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription).GetEntity(e.CurrentValue);

            BusinessResult<ExternalTechnicalItineraryPrintingSettings> settingsResult;
            // During a filter preview, the economic user settings supply the supply cost kind and
            // harvest price kind. A failed or null result leaves both unchanged.
            if (ChangeFilterPreviewExecuting)
            {
                BusinessResult<PrintingEconomicUserSettings> economicResult = ServiceProviderHelper<IPrintingSettingsService>.Instance.LoadPrintingEconomicUserSettings(e.CurrentValue, PVContextLevel.Farm);
                if (CheckBusinessResult(economicResult))
                {
                    PrintingEconomicUserSettings economicSettings = economicResult.Value;
                    if (economicSettings != null)
                    {
                        SupplyCostKindId = economicSettings.SupplyCostKindId;
                        // A missing harvest price kind becomes 0 here.
                        _harvestPriceKindId = economicSettings.HarvestPriceKindId.GetValueOrDefault();
                    }
                }
            }

            settingsResult = ServiceProviderHelper<IPrintingSettingsService>.Instance.LoadExternalTechnicalItineraryPrintingSettings(e.CurrentValue, PVContextLevel.Farm);
            // A null value or a failed result leaves every current option as it was.
            if (settingsResult?.Value != null && CheckBusinessResult(settingsResult))
            {
                ExternalTechnicalItineraryPrintingSettings settings = settingsResult.Value;
                PeriodKindId = settings.PeriodKindId;
                IsPlannedAction = settings.IsPlannedAction;
                IsRealizedAction = settings.IsRealizedAction;
                IsCostDisplayed = settings.IsCostDisplayed;

                // Loads the currently selected supply cost kind and the saved one at the light
                // level so the lookup can show the kind kept below; during a preview the current
                // one is the kind just read from the economic settings.
                var supplyCostKindFilter = new LookupSupplyCostKindFilter
                {
                    LoadingLevel = LoadingLevel.Light,
                    IdsToLoad = new HashSet<int> { SupplyCostKindId, settings.PrintingEconomicUserSettings?.SupplyCostKindId ?? SupplyCostKindId }
                };
                BusinessResult initResult;
                // Fills the lookup cache with the filter built above; any failure is reported
                // through CheckBusinessResult on the out result.
                InstanceFor<LookupSupplyCostKindDataProvider>(LookupSupplyCostKindDataProvider.ContextDescription).InitEntities(supplyCostKindFilter, out initResult);
                CheckBusinessResult(initResult);

                // Outside a preview, saved dates are dropped so the rule defaults apply, and the
                // supply cost kind and harvest price kind come from the settings' own economic part.
                if (!ChangeFilterPreviewExecuting)
                {
                    StartingDate = null;
                    EndingDate = null;
                    SupplyCostKindId = settings.PrintingEconomicUserSettings.SupplyCostKindId;
                    _harvestPriceKindId = settings.PrintingEconomicUserSettings.HarvestPriceKindId.GetValueOrDefault();
                    return;
                }
                // During a preview the saved dates replace the current ones, while the supply cost
                // kind keeps the value read from the economic settings.
                StartingDate = settings.StartingDate;
                EndingDate = settings.EndingDate;
            }
        }

        #endregion

        #region Méthodes

        /// <summary>
        /// Dates go through the ...ToDate properties, so unset dates are saved as rule defaults. A
        /// SupplyCostKindId of 0 is saved as 1, the same way the harvest price kind is.
        /// </summary>
        protected override void SaveSpecificParameters()
        {
            var settings = new ExternalTechnicalItineraryPrintingSettings
            {
                DocumentId = DocumentId,
                PeriodKindId = PeriodKindId,
                StartingDate = StartingDateToDate,
                EndingDate = EndingDateToDate,
                IsPlannedAction = IsPlannedAction,
                IsRealizedAction = IsRealizedAction,
                IsCostDisplayed = IsCostDisplayed,
                PrintingEconomicUserSettings = new PrintingEconomicUserSettings
                {
                    SupplyCostKindId = SupplyCostKindId != 0 ? SupplyCostKindId : 1,
                    HarvestPriceKindId = _harvestPriceKindId != 0 ? _harvestPriceKindId : (short)1
                }
            };

            // When this function right is None, costs are saved as hidden whatever the checkbox
            // says.
            if (FunctionManagerClientHelper.IsRightTypeNone(FunctionManager.Instance, "143"))
            {
                settings.IsCostDisplayed = false;
            }

            // A failed save is reported through CheckBusinessResult.
            BusinessResult result = ServiceProviderHelper<IPrintingSettingsService>.Instance.SaveExternalTechnicalItineraryPrintingSettings(settings);
            CheckBusinessResult(result);
        }

        /// <summary>
        /// Looks up the harvest year entity by id and lets the rule build the label; dateToDate
        /// selects the form used for the date-to-date option.
        /// </summary>
        public string GetHarvestLabelYear(Guid harvestId, bool dateToDate)
        {
            return ExternalTechnicalItineraryRule.GetHarvestLabelYear(dateToDate, InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(harvestId));
        }

        /// <summary>
        /// The rule combines the two action flags with the base check, which is passed as a
        /// callback.
        /// </summary>
        protected override bool PrintingCommandsCanExecute()
        {
            return ExternalTechnicalItineraryRule.PrintingCommandsCanExecute(IsRealizedAction, IsPlannedAction, base.PrintingCommandsCanExecute);
        }

        /// <summary>
        /// An invalid flag combination adds a Required error on ActionGroupBoxHeader. A valid
        /// combination clears every business result of the module, including errors from other
        /// checks. CheckBusinessResult then runs on the new result, which is empty on the valid
        /// path.
        /// </summary>
        private void CheckActionStatuses()
        {
            var result = new BusinessResult();
            if (!ExternalTechnicalItineraryRule.AreActionStatusesValid(IsRealizedAction, IsPlannedAction))
            {
                result.AddError(() => ActionGroupBoxHeader, BusinessErrorKindsPV.FieldRef.Required, ApplicationResources.Instance.GetString("Core.Printing.ExternalTechnicalItinerary.Message.ActionStatusesError"));
            }
            else
            {
                ClearBusinessResult();
            }
            CheckBusinessResult(result);
        }

        #endregion
    }
}
