using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;
using Lanlavik.ComponentModel;
using Lanlavik.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows.Data;

namespace Lanlavik.PV.Core.Settings.InputActionSettings
{
	/// <summary>
	/// View of <see cref="ActionDomainSettings"/>.
	/// </summary>
	public class ActionDomainSettingsView : SettingsBaseView<ActionDomainSettings>
	{
		#region Properties declaration

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<ActionDomainSettings, ActionDomainSettingsView> ActionDomainSettingsViewInstance = new EntityInstanceProperty<ActionDomainSettings, ActionDomainSettingsView>();

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDomainSettings, ActionDomainSettingsView, Guid> IdProperty = new EntityValueProperty<ActionDomainSettings, ActionDomainSettingsView, Guid>("Id");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDomainSettings, ActionDomainSettingsView, bool?> EndingDateInputProperty = new EntityValueProperty<ActionDomainSettings, ActionDomainSettingsView, bool?>("EndingDateInput");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDomainSettings, ActionDomainSettingsView, short?> IsSupplyYieldKeptProperty = new EntityValueProperty<ActionDomainSettings, ActionDomainSettingsView, short?>("IsSupplyYieldKept");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDomainSettings, ActionDomainSettingsView, short?> IsHarvestYieldKeptProperty = new EntityValueProperty<ActionDomainSettings, ActionDomainSettingsView, short?>("IsHarvestYieldKept");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDomainSettings, ActionDomainSettingsView, short?> IsInputByPlotActivatedProperty = new EntityValueProperty<ActionDomainSettings, ActionDomainSettingsView, short?>("IsInputByPlotActivated");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDomainSettings, ActionDomainSettingsView, int?> PlotCountThresholdProperty = new EntityValueProperty<ActionDomainSettings, ActionDomainSettingsView, int?>("PlotCountThreshold");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDomainSettings, ActionDomainSettingsView, int?> ProdFactorCountThresholdProperty = new EntityValueProperty<ActionDomainSettings, ActionDomainSettingsView, int?>("ProdFactorCountThreshold");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDomainSettings, ActionDomainSettingsView, int?> TotalSizeThresholdProperty = new EntityValueProperty<ActionDomainSettings, ActionDomainSettingsView, int?>("TotalSizeThreshold");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDomainSettings, ActionDomainSettingsView, bool?> IsNegativeStockAlertActivatedProperty = new EntityValueProperty<ActionDomainSettings, ActionDomainSettingsView, bool?>("IsNegativeStockAlertActivated");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionDomainSettings, ActionDomainSettingsView, bool?> CompleteRealizedWithPlannedProperty = new EntityValueProperty<ActionDomainSettings, ActionDomainSettingsView, bool?>("CompleteRealizedWithPlanned");
		#endregion

		#region .ctor

		public ActionDomainSettingsView()
		{
		}
		#endregion

		#region Properties

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid Id
		{
			get { return this.GetValue(IdProperty); }
			set { this.SetValue(IdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public bool? EndingDateInput
		{
			get { return this.GetValue(EndingDateInputProperty); }
			set { this.SetValue(EndingDateInputProperty, value); }
		}

		[Lanlavik.Data.DependOn(nameof(EndingDateInput))]
		public short IsEndingDateInput
		{
			get => EndingDateInput.HasValue && EndingDateInput.Value ? (short)1 : (short)0;
			set => EndingDateInput = value == 1;
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public short? IsSupplyYieldKept
		{
			get { return this.GetValue(IsSupplyYieldKeptProperty); }
			set { this.SetValue(IsSupplyYieldKeptProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public short? IsHarvestYieldKept
		{
			get { return this.GetValue(IsHarvestYieldKeptProperty); }
			set { this.SetValue(IsHarvestYieldKeptProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public short? IsInputByPlotActivated
		{
			get { return this.GetValue(IsInputByPlotActivatedProperty); }
			set { this.SetValue(IsInputByPlotActivatedProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? PlotCountThreshold
		{
			get { return this.GetValue(PlotCountThresholdProperty); }
			set { this.SetValue(PlotCountThresholdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? ProdFactorCountThreshold
		{
			get { return this.GetValue(ProdFactorCountThresholdProperty); }
			set { this.SetValue(ProdFactorCountThresholdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public int? TotalSizeThreshold
		{
			get { return this.GetValue(TotalSizeThresholdProperty); }
			set { this.SetValue(TotalSizeThresholdProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public bool? IsNegativeStockAlertActivated
		{
			get { return this.GetValue(IsNegativeStockAlertActivatedProperty); }
			set { this.SetValue(IsNegativeStockAlertActivatedProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public bool? CompleteRealizedWithPlanned
		{
			get { return this.GetValue(CompleteRealizedWithPlannedProperty); }
			set { this.SetValue(CompleteRealizedWithPlannedProperty, value); }
		}
		#endregion
	}
}
