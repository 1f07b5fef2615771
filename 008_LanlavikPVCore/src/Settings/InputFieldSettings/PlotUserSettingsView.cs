using System;
using System.CodeDom.Compiler;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Core.Settings.InputGroupPrintingSettings;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Settings.InputFieldSettings
{
	[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
	public partial class PlotUserSettingsView : SettingsBaseView<PlotUserSettings>
	{
		static PlotUserSettingsView()
		{
            SoilAnalysisVigilanceThresholdProperty.Changing += SoilAnalysisVigilanceThresholdProperty_Changing;
            SoilAnalysisAlertThresholdProperty.Changing += SoilAnalysisAlertThresholdProperty_Changing;
		}


        private static void SoilAnalysisVigilanceThresholdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<PlotUserSettings, PlotUserSettingsView, int?> e)
        {
            CheckThreshold(e, true);
        }

        private static void SoilAnalysisAlertThresholdProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<PlotUserSettings, PlotUserSettingsView, int?> e)
        {
            CheckThreshold(e, false);
        }

        private static void CheckThreshold(UpdatablePropertyChangingEventArgs<PlotUserSettings, PlotUserSettingsView, int?> e, bool isVigilance)
        {
            var property = isVigilance ? SoilAnalysisVigilanceThresholdProperty : SoilAnalysisAlertThresholdProperty;
            property.ClearViolations(e.EntityView);

            if (!e.ProposedValue.HasValue) return;

            string name = isVigilance ? nameof(SoilAnalysisVigilanceThreshold) : nameof(SoilAnalysisAlertThreshold);
            ConsistencyRule.CheckIntegerRange(e.ProposedValue.Value, 1, 19, e.EntityView, name, e.BusinessResult);
        }

		public Guid ThirdId
		{
			get { return GetValue<Guid>(ThirdIdProperty); }
			set { SetValue(ThirdIdProperty, value); }
		}
	
		public int? SoilAnalysisVigilanceThreshold
		{
			get { return GetValue<int?>(SoilAnalysisVigilanceThresholdProperty); }
			set { SetValue(SoilAnalysisVigilanceThresholdProperty, value); }
		}
	
		public int? SoilAnalysisAlertThreshold
		{
			get { return GetValue<int?>(SoilAnalysisAlertThresholdProperty); }
			set { SetValue(SoilAnalysisAlertThresholdProperty, value); }
		}
	
	}
	
	public partial class PlotUserSettingsView
	{
		// Strong typed entity instance property get
		public static readonly EntityInstanceProperty<PlotUserSettings, PlotUserSettingsView> PlotUserSettingsViewInstance = new EntityInstanceProperty<PlotUserSettings, PlotUserSettingsView>();
		
		// --- Properties ---
		public static readonly EntityValueProperty<PlotUserSettings, PlotUserSettingsView, Guid> ThirdIdProperty = new EntityValueProperty<PlotUserSettings, PlotUserSettingsView, Guid>(nameof(ThirdId));
		public static readonly EntityValueProperty<PlotUserSettings, PlotUserSettingsView, int?> SoilAnalysisVigilanceThresholdProperty = new EntityValueProperty<PlotUserSettings, PlotUserSettingsView, int?>(nameof(SoilAnalysisVigilanceThreshold));
		public static readonly EntityValueProperty<PlotUserSettings, PlotUserSettingsView, int?> SoilAnalysisAlertThresholdProperty = new EntityValueProperty<PlotUserSettings, PlotUserSettingsView, int?>(nameof(SoilAnalysisAlertThreshold));
	}
}
