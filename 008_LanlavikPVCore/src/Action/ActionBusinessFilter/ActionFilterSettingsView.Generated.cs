using System;
using Lanlavik;
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.Rights;
using Lanlavik.Windows.Data.PropertyDescription;
namespace Lanlavik.PV.Core.Action.ActionBusinessFilter
{
	public partial class ActionFilterSettingsView
	{
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<ActionFilterSettings, ActionFilterSettingsView> ActionFilterSettingsViewInstance = new EntityInstanceProperty<ActionFilterSettings, ActionFilterSettingsView>();
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionFilterSettings, ActionFilterSettingsView, Nullable<DateTime>> StartingFilterDateProperty = new EntityValueProperty<ActionFilterSettings, ActionFilterSettingsView, Nullable<DateTime>>("StartingFilterDate");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<DateTime> StartingFilterDate
		{
			get {return base.GetValue<Nullable<DateTime>>(StartingFilterDateProperty);}
			set {base.SetValue<Nullable<DateTime>>(StartingFilterDateProperty, value);}
		}
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionFilterSettings, ActionFilterSettingsView, Nullable<DateTime>> EndingFilterDateProperty = new EntityValueProperty<ActionFilterSettings, ActionFilterSettingsView, Nullable<DateTime>>("EndingFilterDate");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<DateTime> EndingFilterDate
		{
			get {return base.GetValue<Nullable<DateTime>>(EndingFilterDateProperty);}
			set {base.SetValue<Nullable<DateTime>>(EndingFilterDateProperty, value);}
		}
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionFilterSettings, ActionFilterSettingsView, Nullable<int>> ForNumberDaysProperty = new EntityValueProperty<ActionFilterSettings, ActionFilterSettingsView, Nullable<int>>("ForNumberDays");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<int> ForNumberDays
		{
			get {return base.GetValue<Nullable<int>>(ForNumberDaysProperty);}
			set {base.SetValue<Nullable<int>>(ForNumberDaysProperty, value);}
		}
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionFilterSettings, ActionFilterSettingsView, ActionStatuses> ActionStatusesProperty = new EntityValueProperty<ActionFilterSettings, ActionFilterSettingsView, ActionStatuses>("ActionStatuses");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ActionStatuses ActionStatuses
		{
			get {return base.GetValue<ActionStatuses>(ActionStatusesProperty);}
			set {base.SetValue<ActionStatuses>(ActionStatusesProperty, value);}
		}
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionFilterSettings, ActionFilterSettingsView, ActionPeriodKinds> ActionPeriodKindsProperty = new EntityValueProperty<ActionFilterSettings, ActionFilterSettingsView, ActionPeriodKinds>("ActionPeriodKinds");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ActionPeriodKinds ActionPeriodKinds
		{
			get {return base.GetValue<ActionPeriodKinds>(ActionPeriodKindsProperty);}
			set {base.SetValue<ActionPeriodKinds>(ActionPeriodKindsProperty, value);}
		}
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionFilterSettings, ActionFilterSettingsView, Nullable<int>> HarvestYearsDiffenceProperty = new EntityValueProperty<ActionFilterSettings, ActionFilterSettingsView, Nullable<int>>("HarvestYearsDiffence");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<int> HarvestYearsDiffence
		{
			get {return base.GetValue<Nullable<int>>(HarvestYearsDiffenceProperty);}
			set {base.SetValue<Nullable<int>>(HarvestYearsDiffenceProperty, value);}
		}
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionFilterSettings, ActionFilterSettingsView, Nullable<int>> LastActionsProperty = new EntityValueProperty<ActionFilterSettings, ActionFilterSettingsView, Nullable<int>>("LastActions");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Nullable<int> LastActions
		{
			get {return base.GetValue<Nullable<int>>(LastActionsProperty);}
			set {base.SetValue<Nullable<int>>(LastActionsProperty, value);}
		}
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<ActionFilterSettings, ActionFilterSettingsView, Guid> ThirdIdProperty = new EntityValueProperty<ActionFilterSettings, ActionFilterSettingsView, Guid>("ThirdId");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid ThirdId
		{
			get {return base.GetValue<Guid>(ThirdIdProperty);}
			set {base.SetValue<Guid>(ThirdIdProperty, value);}
		}
	}
}
