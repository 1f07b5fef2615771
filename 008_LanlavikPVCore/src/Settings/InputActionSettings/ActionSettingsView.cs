namespace Lanlavik.PV.Core.Settings.InputActionSettings
{
	public class ActionSettingsView : SettingsBaseView<Lanlavik.PV.Common.Settings.ActionSettings>
	{
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Settings.ActionSettings, ActionSettingsView> ActionSettingsViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Settings.ActionSettings, ActionSettingsView>();

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Settings.ActionSettings, ActionSettingsView, Lanlavik.PV.Common.Settings.ActionUserSettings, ActionUserSettingsView> ActionUserSettingsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Settings.ActionSettings, ActionSettingsView, Lanlavik.PV.Common.Settings.ActionUserSettings, ActionUserSettingsView>("ActionUserSettings");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Settings.ActionSettings, ActionSettingsView, Lanlavik.PV.Common.Settings.ActionDomainSettings, ActionDomainSettingsView> ActionDomainSettingsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Settings.ActionSettings, ActionSettingsView, Lanlavik.PV.Common.Settings.ActionDomainSettings, ActionDomainSettingsView>("ActionDomainSettings");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ActionUserSettingsView ActionUserSettings
		{
			get
			{
				return base.GetValue<ActionUserSettingsView>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<ActionUserSettingsView>)ActionUserSettingsProperty);
			}
		}

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public ActionDomainSettingsView ActionDomainSettings
		{
			get
			{
				return base.GetValue<ActionDomainSettingsView>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<ActionDomainSettingsView>)ActionDomainSettingsProperty);
			}
		}

		public ActionSettingsView()
		{
		}
	}
}
