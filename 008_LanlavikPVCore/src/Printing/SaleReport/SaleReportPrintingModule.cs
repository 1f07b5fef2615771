/*
 * Holds the options of a sale report print (period kind and date range) on top of a harvest
 * selection. It loads them from the printing settings service when the document id changes and
 * saves them with the other print preferences. The constructor ties this module to the selection
 * module and subscribes LoadSettings to DocumentIdProperty.Changed, so each document switch
 * reloads the period kind and dates. Unset dates are resolved on read: the start one year before
 * today and the end today. SaveSpecificParameters persists those resolved values rather than
 * nulls.
 */
using System;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Printing.HarvestSelection;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.Rights;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Core.Printing.SaleReport
{
    public class SaleReportPrintingModule : HarvestSelectionPrintingModule
    {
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

        /// <summary>
        /// Kind 1 is date-to-date and kind 2 is harvest. Assigning false to either flag selects the
        /// other kind, so the two flags are never both true.
        /// </summary>
        [DependOn("PeriodKindId")]
        public bool IsDateToDate
        {
            get { return this.PeriodKindId == 1; }
            set { this.PeriodKindId = value ? 1 : 2; }
        }

        [DependOn("PeriodKindId")]
        public bool IsHarvest
        {
            get { return this.PeriodKindId == 2; }
            set { this.PeriodKindId = value ? 2 : 1; }
        }

        public DateTime? StartingDateToDate
        {
            get
            {
                if (!this.StartingDate.HasValue)
                {
                    // Example: on 10 June 2025 with no start date this gives 10 June 2024. On 29
                    // February 2024 it gives 28 February 2023, since 29 February 2023 does not
                    // exist and the DateTime constructor would throw.
                    var year = DateTime.Now.Year - 1;//StartingDate par défaut : 1 an moins un jour de la date du jour
                    var month = DateTime.Now.Month;
                    var day = !(DateTime.Now.Month == 2 && DateTime.Now.Day == 29) ? DateTime.Now.Day : 28;
                    return new DateTime(year, month, day);
                }
                else
                {
                    return this.StartingDate;
                }

            }
            set { this.StartingDate = value; }
        }

        public DateTime? EndingDateToDate
        {
            // Computed on every read, so an unset end date follows the current day rather than
            // being fixed when the dialog opened.
            get { return !this.EndingDate.HasValue ? DateTime.Today : this.EndingDate; }//EndingDate par défaut est la date du jour
            set { this.EndingDate = value; }
        }

        [DependOn("PeriodKindId")]
        public RightType DateToDateRightType
        {
            // Date fields get ReadWrite only for the date-to-date kind; harvest or any other kind
            // gives Read.
            get { return this.PeriodKindId == 1 ? RightType.ReadWrite : RightType.Read; }
        }

        public string HarvestLabel
        {
            // Label for the harvest option, built from the harvest year chosen in the selection
            // module.
            get { return GetHarvestLabelYear(SelectedHarvestPrintingModule.HarvestYearId); }
        }

        public SaleReportPrintingModule(SelectedHarvestModule selectedHarvestModule)
        {
            this.DocumentKind = PV.Common.Printing.DocumentKinds.SaleReport;
            // The selection module carries the same document kind as this module.
            selectedHarvestModule.DocumentKind = this.DocumentKind;
            base.SelectedHarvestPrintingModule = selectedHarvestModule;
            DocumentIdProperty.Changed += DocumentIdProperty_Changed;
        }

        public string GetHarvestLabelYear(Guid harvestId)
        {
            string harvestLabel = string.Empty;
            var harvestYear = this.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(harvestId);
            if (harvestYear != null)
            {
                // YearId is formatted with invariant culture. If the lookup finds no harvest year,
                // the resource string gets an empty argument.
                harvestLabel = harvestYear.YearId.ToString(CultureInfo.InvariantCulture);
            }
            return ApplicationResources.Instance.GetString("Core.Printing.TechnicalItinerary.TechnicalItineraryPrintingForm.HarvestLabel", harvestLabel);
        }

        private void DocumentIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DocumentParametersBase, DocumentPrintingModuleBase<DocumentParametersBase>, Guid> e)
        {
            LoadSettings(e.CurrentValue);
        }

        /// <summary>
        /// Charge les paramètres d’impression
        /// </summary>
        private void LoadSettings(Guid documentId)
        {

            var result = ServiceModel.ServiceProviderHelper<IPrintingSettingsService>.Instance.LoadSaleReportPrintingSettings(documentId, Common.Settings.PVContextLevel.Common);
            if (base.CheckBusinessResult(result))
            {
                if (result?.Value != null)
                {
                    // The period kind is taken from any settings found, but the dates only during
                    // a filter preview. Otherwise they are nulled so the ...ToDate getters supply
                    // today-based defaults.
                    this.PeriodKindId = result.Value.PeriodKindId;
                    if (!ChangeFilterPreviewExecuting)
                    {
                        this.StartingDate = null;
                        this.EndingDate = null;
                    }
                    else
                    {
                        this.StartingDate = result.Value.StartingDate;
                        this.EndingDate = result.Value.EndingDate;
                    }
                }
            }

        }

        /// <summary>
        /// Sauvegarder les spécifiques des preferences d'impression.
        /// </summary>
        protected override void SaveSpecificParameters()
        {
            var settings = new SaleReportPrintingSettings
            {
                DocumentId = DocumentId,
                PeriodKindId = this.PeriodKindId,
                StartingDate = this.StartingDateToDate,
                EndingDate = this.EndingDateToDate
            };
            BusinessResult result;
            // The save reports its outcome through the out parameter, which CheckBusinessResult
            // then inspects.
            ServiceModel.ServiceProviderHelper<IPrintingSettingsService>.Instance.SaveSaleReportPrintingSettings(settings, out result);
            CheckBusinessResult(result);
        }

        #region Champs

        /// <summary>
        /// Backing properties for the accessors above, read through GetValue and written through
        /// SetValue.
        /// </summary>
        public static readonly ViewValueProperty<SaleReportPrintingModule, int> PeriodKindIdProperty = new ViewValueProperty<SaleReportPrintingModule, int>("PeriodKindId");
        public static readonly ViewValueProperty<SaleReportPrintingModule, DateTime?> StartingDateProperty = new ViewValueProperty<SaleReportPrintingModule, DateTime?>("StartingDate");
        public static readonly ViewValueProperty<SaleReportPrintingModule, DateTime?> EndingDateProperty = new ViewValueProperty<SaleReportPrintingModule, DateTime?>("EndingDate");

        #endregion Champs
    }
}
