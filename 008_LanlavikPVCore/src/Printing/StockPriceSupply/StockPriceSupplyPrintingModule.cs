/*
 * Holds the period settings of the stock price supply printing document and keeps them in step
 * with the printing settings service. PeriodKindId is the one stored choice, and IsDateToDate and
 * IsHarvest are two boolean views of it, with 1 for date-to-date and 2 for harvest. When the
 * selected document changes, its user-level settings are loaded into these properties.
 * SaveSpecificParameters writes them back and, for the date-to-date kind, fills empty dates with
 * computed defaults. The harvest label reads the harvest year from the filter of the supply
 * selection module passed to the constructor.
 */
using System;
using System.Globalization;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Core.List;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Core.Printing.SupplySelection;
using Lanlavik.PV.Engine;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.ServiceModel;
using Lanlavik.Windows;
using Lanlavik.Rights;


    namespace Lanlavik.PV.Core.Printing.StockPriceSupply
{
    public class StockPriceSupplyPrintingModule : SupplySelectionPrintingModule
    {
        #region Dependency Properties
        public static readonly ViewValueProperty<StockPriceSupplyPrintingModule, int> PeriodKindIdProperty = new ViewValueProperty<StockPriceSupplyPrintingModule, int>("PeriodKindId");

        public static readonly ViewValueProperty<StockPriceSupplyPrintingModule, DateTime?> StartingDateProperty = new ViewValueProperty<StockPriceSupplyPrintingModule, DateTime?>("StartingDate");

        public static readonly ViewValueProperty<StockPriceSupplyPrintingModule, DateTime?> EndingDateProperty = new ViewValueProperty<StockPriceSupplyPrintingModule, DateTime?>("EndingDate");
        #endregion

        #region Constructor

        /// <summary>
        /// Subscribes to changes of the document id, so that choosing another document reloads its
        /// saved period settings.
        /// </summary>
        public StockPriceSupplyPrintingModule(SelectedSupplyModule selectedSupplyModule)
        {
            DocumentKind = DocumentKinds.StockPriceSupplyPrinting;
            this.SelectedSupplyModule = selectedSupplyModule;
            
            // DocumentIdProperty is declared by the base type, and the cast gives access to its
            // Changed event.
            var documentId = (UpdatablePropertyDescriptor<DocumentParametersBase, DocumentPrintingModuleBase<DocumentParametersBase>, Guid>)DocumentIdProperty;
            documentId.Changed += DocumentIdProperty_Changed;
        }



        #endregion
        #region Property


        public int PeriodKindId
        {
            get { return GetValue(PeriodKindIdProperty); }
            set { SetValue(PeriodKindIdProperty, value); }
        }

        public DateTime? StartingDate
        {
            get
            {
                return GetValue(StartingDateProperty);
            }
            set
            {
                SetValue(StartingDateProperty, value);
            }
        }

        public DateTime? EndingDate
        {

            get
            {
                return GetValue(EndingDateProperty);
            }
            set
            {
                SetValue(EndingDateProperty, value);
            }
        }

        #endregion

        /// <summary>
        /// Builds the harvest caption from a resource string and the year of the filter's default
        /// harvest. If the module, the filter or its default settings is null, or the harvest is
        /// not found, the year is left empty instead of failing.
        /// </summary>
        public string HarvestLabel
        {
            get
            {
                string label = string.Empty;
                if(this.SelectedSupplyModule != null && this.SelectedSupplyModule.StockPriceSupplyFilter != null && this.SelectedSupplyModule.StockPriceSupplyFilter.DefaultFilterSettings != null)
                {
                    var harvest = this.InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(this.SelectedSupplyModule.StockPriceSupplyFilter.DefaultFilterSettings.HarvestYearId);

                    if (harvest != null)
                    {
                        label = harvest.YearId.ToString(CultureInfo.InvariantCulture);
                    }
                }

                return ApplicationResources.Instance.GetString("Core.Printing.StockPriceSupply.StockPriceSupplyPrintingForm.HarvestLabel", label);
            }
        }

        [Lanlavik.Data.DependOn("PeriodKindId")]
        public bool IsDateToDate
        {
            get
            {
                return PeriodKindId == 1;
            }
            set
            {
                // Setting false selects kind 2, so IsDateToDate and IsHarvest behave as two
                // exclusive choices over one value.
                PeriodKindId = value == true ? 1 : 2;
            }
        }

        [Lanlavik.Data.DependOn("PeriodKindId")]
        public bool IsHarvest
        {
            get
            {
                return PeriodKindId == 2;
            }
            set
            {
                PeriodKindId = value == true ? 2 : 1;
            }
        }

        /// <summary>
        /// The date fields are required only for kind 1; any other kind puts no requirement on
        /// them.
        /// </summary>
        [Lanlavik.Data.DependOn("PeriodKindId")]

        public RightType DateToDateRightType
        {
            get
            {
                if (PeriodKindId == 1)
                {
                    return RightType.Required;
                }
                else
                {
                    return RightType.None;
                }
            }
        }

        [Lanlavik.Data.DependOn("StartingDate")]

        public DateTime? StartingDateToDate
        {
            get
            {
                // When no start date is stored, the default is the same day one year earlier.
                if (StartingDate == null)
                {
                    int year = DateTime.Today.Year - 1;
                    int month = DateTime.Today.Month;
                    // On 29 February the previous year has no such day, so day 28 is used;
                    // otherwise the DateTime constructor would throw.
                    int day = DateTime.Now.Month == 2 && DateTime.Now.Day == 29 ? 28 : DateTime.Now.Day;
                    return new DateTime(year, month, day);
                }
                return StartingDate;
            }
            set
            {
                StartingDate = value;
            }
        }

        [Lanlavik.Data.DependOn("EndingDate")]

        public DateTime? EndingDateToDate
        {
            get
            {
                // An empty end date defaults to today, so the default period is the year that ends
                // today.
                if(EndingDate == null)
                {
                    return DateTime.Today;
                }
                return EndingDate;
            }
            set
            {
                EndingDate = value;
            }
        }

        private void DocumentIdProperty_Changed(object sender, Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyChangedEventArgs<DocumentParametersBase, DocumentPrintingModuleBase<DocumentParametersBase>, Guid> e)
        {
            this.InstanceFor<LookupDocumentDataProvider>
            (LookupDocumentDataProvider.ContextDescription).GetEntity
            (e.CurrentValue);

            // Reads the settings saved at user level for the newly selected document id.
            BusinessResult<Lanlavik.PV.Engine.Printing.PrintingSettingsService.StockPriceSupplyPrintingSettings> result = ServiceProviderHelper<Lanlavik.PV.Engine.Printing.PrintingSettingsService.IPrintingSettingsService>.Instance.LoadStockPriceSupplyPrintingSettings(e.CurrentValue, Common.Settings.PVContextLevel.User);

            this.CheckBusinessResult(result);

            // If the load fails or returns nothing, the current values are kept.
            if (result?.Value != null)
            {
                Lanlavik.PV.Engine.Printing.PrintingSettingsService.StockPriceSupplyPrintingSettings parameters = result.Value;

                this.PeriodKindId = parameters.PeriodKindId;

                // Outside a filter preview the dates are cleared, so the ToDate properties fall
                // back to their rolling defaults. During a preview the saved dates are restored
                // instead.
                if (!this.ChangeFilterPreviewExecuting)
                {
                    this.StartingDate = null;
                    this.EndingDate = null;
                }
                else
                {
                    this.StartingDate = parameters.StartingDate;
                    this.EndingDate = parameters.EndingDate;
                }
            }
        }

        protected override void SaveSpecificParameters()
        {
            Lanlavik.PV.Engine.Printing.PrintingSettingsService.StockPriceSupplyPrintingSettings parameters = new Lanlavik.PV.Engine.Printing.PrintingSettingsService.StockPriceSupplyPrintingSettings
            {
                DocumentId = DocumentId,
                PeriodKindId = PeriodKindId,
                StartingDate = StartingDate,
                EndingDate = EndingDate,
            };

            // Missing dates are replaced by the defaults only for kind 1. A harvest period is
            // stored with whatever dates are set, which may be none.
            if (parameters.PeriodKindId == 1)
            {
                if (!parameters.StartingDate.HasValue)
                {
                    parameters.StartingDate = StartingDateToDate;
                }
                if (!parameters.EndingDate.HasValue)
                {
                    parameters.EndingDate = EndingDateToDate;
                }
            }

            BusinessResult result;

            ServiceProviderHelper<Lanlavik.PV.Engine.Printing.PrintingSettingsService.IPrintingSettingsService>.Instance.SaveStockPriceSupplyPrintingSettings(parameters, out result);
        }
    }
}
