using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System;
using System.CodeDom.Compiler;

namespace Lanlavik.PV.Core.Settings.InputAttractionSettings
{
	// Code generated partially from type Lanlavik.PV.Common.Settings.SettingsBase using Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator v.12.34.0.0
	/// <summary>
	/// Vue Lanlavik.PV.Common.Settings.SettingsBase
	/// </summary>
	public partial class SettingsBaseView<T> : EntityViewBase<T> where T : Lanlavik.PV.Common.Settings.SettingsBase
	{
	    #region Entity Properties
		/// <summary>
		/// Id de l'entité
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid SettingsId
        {
			get
            {
				return this.GetValue(SettingsIdProperty);
			}
            set
            {
				this.SetValue(SettingsIdProperty, value);
			}
        }
		#endregion
		public SettingsBaseView ()
		{
		}
		#region Instance property
		#region Property Descriptions
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<T, SettingsBaseView<T>> SettingsBaseViewInstance = new EntityInstanceProperty<T, SettingsBaseView<T>>();
		/// <summary>
		/// Id de l'entité
		/// </summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<T, SettingsBaseView<T>, System.Guid> SettingsIdProperty = new EntityValueProperty<T, SettingsBaseView<T>, System.Guid>("SettingsId");

		#endregion
		#endregion
	}
}
