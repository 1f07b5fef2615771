using Lanlavik.PV.Common;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Settings.InputUpdatesSettings
{

	/// <summary>
	/// Vue Lanlavik.PV.Common.Settings.UpdatesSettings
	/// </summary>
	public partial class UpdatesSettingsView : SettingsBaseView<Lanlavik.PV.Common.Settings.UpdatesSettings>
	{
	    #region Entity Properties
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Lanlavik.PV.Common.TaskPVExecutionMode UpdatesMode
        {
			get
            {
				return this.GetValue(UpdatesModeProperty);
			}
            set
            {
				this.SetValue(UpdatesModeProperty, value);
			}
        }
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Nullable<short> IsAvailable
        {
			get
            {
				return this.GetValue(IsAvailableProperty);
			}
            set
            {
				this.SetValue(IsAvailableProperty, value);
			}
        }
		#endregion
		public UpdatesSettingsView ()
		{
		}
		#region Instance property
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<Lanlavik.PV.Common.Settings.UpdatesSettings, UpdatesSettingsView> UpdatesSettingsViewInstance = new EntityInstanceProperty<Lanlavik.PV.Common.Settings.UpdatesSettings, UpdatesSettingsView>();
		#endregion
		#region Property Descriptions
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.UpdatesSettings, UpdatesSettingsView, TaskPVExecutionMode> UpdatesModeProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.UpdatesSettings, UpdatesSettingsView, TaskPVExecutionMode>("UpdatesMode");
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<Lanlavik.PV.Common.Settings.UpdatesSettings, UpdatesSettingsView, Nullable<short>> IsAvailableProperty = new EntityValueProperty<Lanlavik.PV.Common.Settings.UpdatesSettings, UpdatesSettingsView, Nullable<short>>("IsAvailable");
		#endregion
	}
}
