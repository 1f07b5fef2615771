/*
 * View model for the NFlux declaration print dialog, extending the farm-selection printing module
 * with a calculation period. When the chosen document id changes, it loads that document's stored
 * settings at company level. It copies the period kind, and the stored dates only during a filter
 * preview, into its own properties. When parameters are saved, it computes the period from the
 * selected harvest year instead of reading those properties, and writes it back through the
 * printing settings service. The three period properties are stored through static
 * ViewValueProperty descriptors rather than fields.
 */
using System;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.ServiceModel;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Printing.NFluxDeclaration
{
    /// <summary>
    /// Print window NFluxDeclaration
    /// </summary>
    public class NFluxDeclarationPrintingModule : FarmSelectionPrintingModule
    {
        #region Constructors

        /// <summary>
        /// Constructor of the class <see cref="NFluxDeclarationPrintingModule"/>
        /// </summary>
        /// <param name="selectedFarmPrintingModule"></param>
        public NFluxDeclarationPrintingModule(SelectedFarmModule selectedFarmPrintingModule)
        {
            DocumentKind = DocumentKinds.NFluxDeclaration;
            selectedFarmPrintingModule.DocumentKind = DocumentKind;
            SelectedFarmPrintingModule = selectedFarmPrintingModule;
            // Hooks the static DocumentIdProperty change event so that each document change
            // reloads the period settings.
            DocumentIdProperty.Changed += DocumentIdProperty_Changed;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Calculation period kind identifier
        /// </summary>
        public int PeriodKindId
        {
            get => GetValue<int>(PeriodKindIdProperty);
            set => SetValue<int>(PeriodKindIdProperty, value);
        }

        /// <summary>
        /// Start of the period
        /// </summary>
        public DateTime? StartingDate
        {
            get => GetValue<DateTime?>(StartingDateProperty);
            set => SetValue<DateTime?>(StartingDateProperty, value);
        }

        /// <summary>
        /// End of the period
        /// </summary>
        public DateTime? EndingDate
        {
            get => GetValue<DateTime?>(EndingDateProperty);
            set => SetValue<DateTime?>(EndingDateProperty, value);
        }
        #endregion

        #region Events

        private void DocumentIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DocumentParametersBase, DocumentPrintingModuleBase<DocumentParametersBase>, System.Guid> e)
        {
            InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription).GetEntity(e.CurrentValue);
            // Settings are loaded at company level for the new document id, and
            // CheckBusinessResult runs before the value is read; a null result or null value
            // leaves all three properties unchanged.
            BusinessResult<NFluxDeclarationPrintingSettings> result = ServiceProviderHelper<IPrintingSettingsService>.Instance.LoadNFluxDeclarationPrintingSettings(e.CurrentValue, PVContextLevel.Company);
            CheckBusinessResult(result);
            if (result?.Value != null)
            {
                PeriodKindId = result.Value.PeriodKindId;
                // Outside a filter preview the dates are cleared, so the saved period only
                // reappears while ChangeFilterPreviewExecuting is true.
                if (!ChangeFilterPreviewExecuting)
                {
                    StartingDate = null;
                    EndingDate = null;
                }
                else
                {
                    StartingDate = result.Value.StartingDate;
                    EndingDate = result.Value.EndingDate;
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Save parameters specific to the report 
        /// </summary>
        protected override void SaveSpecificParameters()
        {
            LookupHarvestYear harvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(SelectedFarmPrintingModule.HarvestYearId);
            // The period ends on 31 August of the selected harvest year's YearId; a YearId of Y
            // gives an end date of 31 August Y.
            DateTime currentHarvestYearDateEnd = new DateTime(harvestYear.YearId, 8, 31);
            // Asks the harvest year provider for the id of the year preceding the selected one.
            Guid previousYearHarvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetHarvestYear(SelectedFarmPrintingModule.HarvestYearId, NavigationMode.Previous, true);
            DateTime previousHarvestYearDateBegin;
            // If the previous-year lookup returns the selected id itself, the start is derived
            // arithmetically: for YearId Y it is 1 September of Y-1.
            if (!(previousYearHarvestYear.IsNullOrEmpty()) && previousYearHarvestYear.IsEqual(SelectedFarmPrintingModule.HarvestYearId))
            {
                previousHarvestYearDateBegin = new DateTime(harvestYear.YearId - 1, 9, 1);
            }
            else
            {
                // Otherwise the start is 1 September of the previous harvest year's own YearId, so
                // with previous YearId P and current Y the period spans 1 September P to 31 August
                // Y.
                previousHarvestYearDateBegin = new DateTime(InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(previousYearHarvestYear).YearId, 9, 1);
            }

            // The period kind written is always 1 and the dates are the computed ones, independent
            // of the PeriodKindId, StartingDate and EndingDate properties.
            var printingSettings = new NFluxDeclarationPrintingSettings()
            {
                DocumentId = DocumentId,
                PeriodKindId = 1,
                StartingDate = previousHarvestYearDateBegin,
                EndingDate = currentHarvestYearDateEnd
            };
            ServiceProviderHelper<IPrintingSettingsService>.Instance.SaveNFluxDeclarationPrintingSettings(printingSettings, out BusinessResult result);
            CheckBusinessResult(result);
        }
        #endregion

        #region Fields
        /// <summary>
        /// Property description of <see cref="PeriodKindId"/>
        /// </summary>
        public static readonly ViewValueProperty<NFluxDeclarationPrintingModule, int> PeriodKindIdProperty = new ViewValueProperty<NFluxDeclarationPrintingModule, int>(nameof(PeriodKindId));
        /// <summary>
        /// Property description of <see cref="StartingDate"/>
        /// </summary>
        public static readonly ViewValueProperty<NFluxDeclarationPrintingModule, DateTime?> StartingDateProperty = new ViewValueProperty<NFluxDeclarationPrintingModule, DateTime?>(nameof(StartingDate));
        /// <summary>
        /// Property description of <see cref="EndingDate"/>
        /// </summary>
        public static readonly ViewValueProperty<NFluxDeclarationPrintingModule, DateTime?> EndingDateProperty = new ViewValueProperty<NFluxDeclarationPrintingModule, DateTime?>(nameof(EndingDate));
        #endregion
    }
}
