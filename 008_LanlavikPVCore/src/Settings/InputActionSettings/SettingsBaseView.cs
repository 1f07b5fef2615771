namespace Lanlavik.PV.Core.Settings.InputActionSettings
{
	public class SettingsBaseView<T> : Lanlavik.Windows.Data.EntityViewBase<T> where T: Lanlavik.PV.Common.Settings.SettingsBase
	{
		/// <summary>
		/// Pointer vers l'instance courante de l'entité.
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<T, SettingsBaseView<T>> SettingsBaseViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<T, SettingsBaseView<T>>();

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<T, SettingsBaseView<T>, System.Guid> SettingsIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<T, SettingsBaseView<T>, System.Guid>("SettingsId");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid SettingsId
		{
			get
			{
				return base.GetValue<System.Guid>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Guid>)SettingsBaseView<T>.SettingsIdProperty);
			}
			set
			{
				base.SetValue<System.Guid>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Guid>)SettingsBaseView<T>.SettingsIdProperty, value);
			}
		}

		public SettingsBaseView()
		{
		}
	}
}
