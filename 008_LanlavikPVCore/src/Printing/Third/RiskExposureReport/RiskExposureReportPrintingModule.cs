/*
 * Holds the settings of the risk exposure report print dialog: a date range and two short flags
 * for planned and realized actions, plus the bool and defaulted wrappers the view binds to. It
 * shares its document kind with the wrapped farm labor selection module and drives that module.
 * When print parameters arrive, it sets the document parameters, the selected farm ids, farm
 * groups and harvest year, then loads data. When the chosen document changes, it loads that
 * document's saved settings, and SaveSpecificParameters writes them back through the printing
 * settings service.
 */
using System;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Engine.Printing;
using Lanlavik.Windows;
using Lanlavik.Windows.Data;
using Lanlavik.Data;
using Lanlavik.ServiceModel;
using Lanlavik.PV.Core.Settings;
using Lanlavik.PV.Core.Printing.Third.FarmLaborSelection;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Printing;
using Lanlavik.PV.Common.Lookup;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common.Third;
using System.Collections.Generic;
using Lanlavik.PV.Core.Third;
using Lanlavik.PV.Core.Printing.Third.RiskExposure;
using Lanlavik.PV.Engine.Printing.PrintingSettingsService;
namespace Lanlavik.PV.Core.Printing.Third.RiskExposureReport
{
	
	public class RiskExposureReportPrintingModule : FarmLaborSelectionPrintingModule
	{
		
		public static readonly ViewValueProperty<RiskExposureReportPrintingModule, DateTime?> StartingDateProperty = new ViewValueProperty<RiskExposureReportPrintingModule, DateTime?>("StartingDate");
		
		public static readonly ViewValueProperty<RiskExposureReportPrintingModule, DateTime?> EndingDateProperty = new ViewValueProperty<RiskExposureReportPrintingModule, DateTime?>("EndingDate");
		
		public static readonly ViewValueProperty<RiskExposureReportPrintingModule, short> IsRealizedActionProperty = new ViewValueProperty<RiskExposureReportPrintingModule, short>("IsRealizedAction");
		
		public static readonly ViewValueProperty<RiskExposureReportPrintingModule, short> IsPlannedActionProperty = new ViewValueProperty<RiskExposureReportPrintingModule, short>("IsPlannedAction");
		
		public DateTime? StartingDate
		{
			get
			{
				return this.GetValue(RiskExposureReportPrintingModule.StartingDateProperty);
			}
			set
			{
				this.SetValue(RiskExposureReportPrintingModule.StartingDateProperty, value);
			}
		}
		
		public DateTime? EndingDate
		{
			get
			{
				return this.GetValue(RiskExposureReportPrintingModule.EndingDateProperty);
			}
			set
			{
				this.SetValue(RiskExposureReportPrintingModule.EndingDateProperty, value);
			}
		}
		
		public short IsRealizedAction
		{
			get
			{
				return this.GetValue(RiskExposureReportPrintingModule.IsRealizedActionProperty);
			}
			set
			{
				this.SetValue(RiskExposureReportPrintingModule.IsRealizedActionProperty, value);
			}
		}
		
		public short IsPlannedAction
		{
			get
			{
				return this.GetValue(RiskExposureReportPrintingModule.IsPlannedActionProperty);
			}
			set
			{
				this.SetValue(RiskExposureReportPrintingModule.IsPlannedActionProperty, value);
			}
		}
		
		
		public RiskExposureReportPrintingModule(SelectedFarmLaborModule selectedFarmLaborPrintingModule)
		{
			// The selection module is given the same document kind, so both sides work on the risk
			// exposure report.
			DocumentKind = DocumentKinds.RiskExposureReport;
			selectedFarmLaborPrintingModule.DocumentKind = DocumentKind;
			SelectedFarmLaborPrintingModule = selectedFarmLaborPrintingModule;
			// This subscribes to a static property-changed event, so the handler fires for every
			// module's document id change and returns for any but this instance's.
			DocumentPrintingModuleBase<DocumentParametersBase>.DocumentIdProperty.Changed += new EventHandler<UpdatablePropertyChangedEventArgs<DocumentParametersBase, DocumentPrintingModuleBase<DocumentParametersBase>, Guid>>(this.DocumentIdProperty_Changed);
		}
		
		private void DocumentIdProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<DocumentParametersBase, DocumentPrintingModuleBase<DocumentParametersBase>, Guid> e)
		{
			if (!object.ReferenceEquals(sender, this))
			{
				return;
			}
			// Looks up the new document through the lookup provider before its settings are
			// loaded.
			base.InstanceFor<LookupDocumentDataProvider>(LookupDocumentDataProvider.ContextDescription).GetEntity(e.CurrentValue);
			var result = ServiceProviderHelper<IPrintingSettingsService>.Instance.LoadRiskExposureReportPrintingSettings(e.CurrentValue, PVContextLevel.Farm);
			// The result is checked first, then used only when both it and its value are non-null;
			// otherwise fixed defaults apply below.
			CheckBusinessResult(result);
			if (result != null && result.Value != null)
			{
				var RiskExposureReportPrintingSettings = result.Value;
				this.IsPlannedAction = RiskExposureReportPrintingSettings.IsPlannedAction;
				this.IsRealizedAction = RiskExposureReportPrintingSettings.IsRealizedAction;
				// When ChangeFilterPreviewExecuting is false, the saved dates are ignored and the
				// range resets to the 365 days ending today; otherwise the saved dates are kept.
				if (!this.ChangeFilterPreviewExecuting)
				{
					this.StartingDate = (DateTime.Today).AddDays(-365);
					this.EndingDate = DateTime.Today;
				}
				else
				{
					this.StartingDate = RiskExposureReportPrintingSettings.StartingDate;
				    this.EndingDate = RiskExposureReportPrintingSettings.EndingDate;
				}
			}
			else
			{
				// With no saved settings, planned actions are off (0), realized actions are on
				// (1), and the range is the last 365 days.
				this.IsPlannedAction = 0;
			    this.IsRealizedAction = 1;
				this.StartingDate = (DateTime.Today).AddDays(-365);
			    this.EndingDate = DateTime.Today;		
			}
		}
		
		/// <summary>
		/// Runs when the dialog's parameters are prepared; parameters of any other type are
		/// ignored. InitSpecificParameters and the lookup for the document code run first. The
		/// selection module's document parameters are then rebuilt, because the checks below read
		/// its filter.
		/// </summary>
		public void FarmLaborSelectionPrintingFormPrepareParamChanged(object sender, ParamChangeEventArgs e)
		{
			if (e.Param is DocumentPrintingParameters)
			{
				var parameters = (DocumentPrintingParameters)(e.Param);
				this.InitSpecificParameters(parameters);
				this.InitializeLookupDocumentPrinting(parameters.DocumentCode);
				SelectedFarmLaborPrintingModule.DocumentParameters = SelectedFarmLaborPrintingModule.InitializeDocumentParametersBase(parameters);
				// With no ids passed and at least one farm group in the filter, the selection
				// becomes every farm of the first group only: for groups G1 and G2, only G1's
				// farms are loaded. If the lookup fails, SelectedIds keeps its previous value.
				if (parameters.SelectedIds.Count == 0 && SelectedFarmLaborPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds.Count != 0)
				{
					
					var thirdFilter = new LookupThirdFilter()
					{
						FarmGroupIds = new List<Guid>() {SelectedFarmLaborPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds[0]},
						DataKinds = DataKinds.Actual,
						LoadingLevel = LoadingLevel.NonAssignedEntity,
						ThirdCategories = ThirdCategories.Farm,
						FarmExternalThird = false
					};
					var entities = base.InstanceFor<LookupThirdDataProvider>(LookupThirdDataProvider.Description).GetEntities(thirdFilter);
					if (base.CheckBusinessResult(entities))
					{
						var enumerator = entities.Value.GetEnumerator();
						SelectedFarmLaborPrintingModule.SelectedIds = new List<Guid>();
						while (enumerator.MoveNext())
						{
							SelectedFarmLaborPrintingModule.SelectedIds.Add(enumerator.Current.Id);
						}
					}
				}
				else
				{
					SelectedFarmLaborPrintingModule.SelectedIds = parameters.SelectedIds;
				}
				// Farm groups and harvest year are taken from the rebuilt filter, then LoadData
				// fills the selection with them.
				SelectedFarmLaborPrintingModule.FarmGroupIds = SelectedFarmLaborPrintingModule.DocumentParameters.DefaultFilterSettings.FarmGroupIds;
				SelectedFarmLaborPrintingModule.HarvestYearId = SelectedFarmLaborPrintingModule.DocumentParameters.DefaultFilterSettings.HarvestYearId;
				SelectedFarmLaborPrintingModule.LoadData();
			}
		}
		
		/// <summary>
		/// Persists the current flags and dates under the current document id; a failed save goes
		/// through CheckBusinessResult.
		/// </summary>
		protected override void SaveSpecificParameters()
		{
			var documentParametersBase = new RiskExposureReportPrintingSettings
			{
				DocumentId = this.DocumentId,
				IsPlannedAction = this.IsPlannedAction,
				IsRealizedAction = this.IsRealizedAction,
				StartingDate = this.StartingDate,
				EndingDate = this.EndingDate
			};
			RiskExposureReportPrintingSettings farmLaborReportPrintingSettings = documentParametersBase;
			BusinessResult result;
			ServiceProviderHelper<IPrintingSettingsService>.Instance.SaveRiskExposureReportPrintingSettings(farmLaborReportPrintingSettings, out result);
			CheckBusinessResult(result);
		}
		
		public void DefaultFilterChanging(DefaultFilterSettings proposedDefaultFilterSettings)
		{
			// Reloads the selection from the proposed filter, not the module's current one.
			SelectedFarmLaborPrintingModule.LoadData(proposedDefaultFilterSettings);
		    
		}
		
		/// <summary>
		/// A null start date shows as 366 days before today. The getter does not store it, so
		/// StartingDate stays null until the view writes a value.
		/// </summary>
		[DependOn("StartingDate")]
		public DateTime? StartingDateToDate
		{
			get
			{
				if (this.StartingDate == null)
				{
					return (DateTime?) ((DateTime.Today).AddDays(-366));
				}
				return this.StartingDate;
			}
			set
			{
				this.StartingDate = value;
			}
		}
		
		/// <summary>
		/// A null end date shows as today, again without storing it.
		/// </summary>
		[DependOn("EndingDate")]
		public DateTime? EndingDateToDate
		{
			get
			{
				if (this.EndingDate == null)
				{
					return (DateTime?) (DateTime.Today);
				}
				return this.EndingDate;
			}
			set
			{
				this.EndingDate = value;
			}
		}
		
		/// <summary>
		/// Any non-zero stored value reads as true, for example 2; setting true always stores 1 and
		/// setting false stores 0.
		/// </summary>
		[DependOn("IsPlannedAction")]
		public bool IsPlannedActionBoolean
		{
			get
			{
				if (this.IsPlannedAction == 0)
				{
					return false;
				}
				return true;
			}
			set
			{
				if (value)
				{
					this.IsPlannedAction = 1;
				}
				else
				{
					this.IsPlannedAction = 0;
				}
			}
		}
		
		/// <summary>
		/// Same mapping as IsPlannedActionBoolean, for realized actions.
		/// </summary>
		[DependOn("IsRealizedAction")]
		public bool IsRealizedActionBoolean
		{
			get
			{
				if (this.IsRealizedAction == 0)
				{
					return false;
				}
				return true;
			}
			set
			{
				if (value)
				{
					this.IsRealizedAction = 1;
				}
				else
				{
					this.IsRealizedAction = 0;
				}
			}
		}
	}
}
