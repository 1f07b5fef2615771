using System;
using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Settings;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Settings.InputGroupPrintingSettings
{
	public partial class SettingsBaseView<T> : EntityViewBase<T> where T : SettingsBase
	{		
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid SettingsId
		{
			get { return GetValue<Guid>(SettingsIdProperty); }
			set { SetValue(SettingsIdProperty, value); }
		}
	}
	
	[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
	public partial class SettingsBaseView<T>
	{
		// Strong typed entity instance property get
		public static readonly EntityInstanceProperty<T, SettingsBaseView<T>> SettingsBaseViewInstance = new EntityInstanceProperty<T, SettingsBaseView<T>>();
		
		// --- Properties ---
		public static readonly EntityValueProperty<T, SettingsBaseView<T>, Guid> SettingsIdProperty = new EntityValueProperty<T, SettingsBaseView<T>, Guid>(nameof(SettingsId));
	}
}
