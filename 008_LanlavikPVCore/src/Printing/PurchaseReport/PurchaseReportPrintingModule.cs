/*
 * Holds the options of a purchase report print (period kind and date range) on top of a farm
 * selection. It loads them from the printing settings service whenever the document id changes and
 * writes them back on save. The constructor subscribes LoadSettings to DocumentIdProperty.Changed,
 * so the period fields follow the chosen document. Unset dates are resolved by the ...ToDate
 * properties: one year before today for the start and today for the end. Those resolved values are
 * what SaveSpecificParameters stores.
 */
using System;
using System.Globalization;
using Lanlavik.Data;
using Lanlavik.PV.Common.List.HarvestYear;
using Lanlavik.PV.Core.List.HarvestYear;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
using Lanlavik.Rights;
using Lanlavik.Windows.Data.Internal;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Printing.PurchaseReport
{
	public class PurchaseReportPrintingModule : FarmSelectionPrintingModule
	{
		public int PeriodKindId
		{
			get { return GetValue(PeriodKindIdProperty); }
			set { SetValue(PeriodKindIdProperty,value); }
		}

		public DateTime? StartingDate
		{
			get { return GetValue(StartingDateProperty); }
			set { SetValue(StartingDateProperty,value); }
		}

		public DateTime? EndingDate
		{
			get { return GetValue(EndingDateProperty); }
			set { SetValue(EndingDateProperty,value); }
		}

		/// <summary>
		/// PeriodKindId 1 means a date-to-date period and 2 a harvest period. IsDateToDate and
		/// IsHarvest are two views of that one value, so setting either to false switches to the
		/// other kind.
		/// </summary>
		[DependOn("PeriodKindId")]
		public bool IsDateToDate
		{
			get { return PeriodKindId == 1; }
			set { PeriodKindId = value ? 1 : 2; }
		}

		[DependOn("PeriodKindId")]
		public bool IsHarvest
		{
			get { return PeriodKindId == 2; }
			set { PeriodKindId = value ? 2 : 1; }
		}

		public DateTime? StartingDateToDate
		{
			get
			{
				if (!StartingDate.HasValue)
				{
					// With no stored start date, the same calendar day one year back is returned,
					// e.g. 15 March 2025 gives 15 March 2024. On 29 February the day drops to 28,
					// because the previous year has no 29 February and new DateTime would throw.
					int year = DateTime.Now.Year - 1; //StartingDate par défaut : 1 an moins un jour de la date du jour
					int month = DateTime.Now.Month;
					int day = !(DateTime.Now.Month == 2 && DateTime.Now.Day == 29) ? DateTime.Now.Day : 28;
					return new DateTime(year, month, day);
				}
				return StartingDate;
			}
			set { StartingDate = value; }
		}

		public DateTime? EndingDateToDate
		{
			get { return !EndingDate.HasValue ? DateTime.Today : EndingDate; } //EndingDate par défaut est la date du jour
			set { EndingDate = value; }
		}

		[DependOn("PeriodKindId")]
		public RightType DateToDateRightType
		{
			// Only kind 1 gives ReadWrite; kind 2 or any other value gives Read.
			get { return PeriodKindId == 1 ? RightType.ReadWrite : RightType.Read; }
		}

		public string HarvestLabel
		{
			// Turns the harvest year currently chosen in the farm selection module into display
			// text.
			get { return GetHarvestLabelYear(SelectedFarmPrintingModule.HarvestYearId); }
		}

		public PurchaseReportPrintingModule(SelectedFarmModule selectedFarmPrintingModule)
		{
			DocumentKind = Common.Printing.DocumentKinds.PurchaseReport;
			// The selection module is given the same document kind as this module.
			selectedFarmPrintingModule.DocumentKind = DocumentKind;
			SelectedFarmPrintingModule = selectedFarmPrintingModule;
			DocumentIdProperty.Changed += DocumentIdProperty_Changed;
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
			var lookupDocumentDataProvider = InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription);
			lookupDocumentDataProvider.GetEntity(documentId);
			var result = ServiceModel.ServiceProviderHelper<IPrintingSettingsService>.Instance.LoadPurchaseReportPrintingSettings(documentId, Common.Settings.PVContextLevel.Common);
			if (CheckBusinessResult(result))
			{
				if (result?.Value != null)
				{
					var settings = result.Value;
					if (settings != null)
					{
						PeriodKindId = settings.PeriodKindId;
						// Outside a filter preview the dates are cleared, so the getters fall back
						// to their defaults relative to today. During a preview the stored dates
						// are kept.
						if (!ChangeFilterPreviewExecuting)
						{
							StartingDate = null;
							EndingDate = null;
						}
						else
						{
							StartingDate = settings.StartingDate;
							EndingDate = settings.EndingDate;
						}
					}
				}
			}
		}

		/// <summary>
		/// Sauvegarder les spécifiques des preferences d'impression.
		/// </summary>
		protected override void SaveSpecificParameters()
		{
			// The resolved values are saved, so a date left unset is stored as its computed
			// default rather than as null.
			var settings = new PurchaseReportPrintingSettings
			               {
			               	DocumentId = DocumentId,
			               	PeriodKindId = PeriodKindId,
			               	StartingDate = StartingDateToDate,
			               	EndingDate = EndingDateToDate
			               };
			BusinessResult result = ServiceModel.ServiceProviderHelper<IPrintingSettingsService>.Instance.SavePurchaseReportPrintingSettings(settings);
			CheckBusinessResult(result);
		}

		public string GetHarvestLabelYear(Guid harvestId)
		{
			var harvestLabel = string.Empty;
			var harvestYear = InstanceFor<LookupHarvestYearDataProvider>(LookupHarvestYearDataProvider.ApplicationDescription).GetEntity(harvestId);
			if (harvestYear != null)
			{
				// Invariant culture keeps the year as plain digits. When no harvest year is found,
				// the label argument stays empty.
				harvestLabel = harvestYear.YearId.ToString(CultureInfo.InvariantCulture);
			}
			return ApplicationResources.Instance.GetString("Core.Printing.TechnicalItinerary.TechnicalItineraryPrintingForm.HarvestLabel", harvestLabel);
		}
		#region Fields

		/// <summary>
		/// Backing properties read and written by GetValue and SetValue in the accessors above.
		/// </summary>
		public static readonly ViewValueProperty<PurchaseReportPrintingModule,int> PeriodKindIdProperty = new ViewValueProperty<PurchaseReportPrintingModule,int>("PeriodKindId");
		public static readonly ViewValueProperty<PurchaseReportPrintingModule,DateTime?> StartingDateProperty = new ViewValueProperty<PurchaseReportPrintingModule,DateTime?>("StartingDate");
		public static readonly ViewValueProperty<PurchaseReportPrintingModule,DateTime?> EndingDateProperty = new ViewValueProperty<PurchaseReportPrintingModule,DateTime?>("EndingDate");

		#endregion Fields
	}
}
