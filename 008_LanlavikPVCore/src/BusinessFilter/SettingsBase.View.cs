using System;
using System.Xml.Serialization;

using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;


namespace Lanlavik.PV.Core.BusinessFilter
{
	/// <summary>
	/// type view pour l'entite SettingsBase
	/// </summary>
	/// <typeparam name="T"> Type de l'entité </typeparam>
	public class SettingsBaseView<T> : EntityViewBase<T>
	  where T : Lanlavik.PV.Common.Settings.SettingsBase
	{
	  #region Public properties accessors

		#region Instance
		/// <summary>
		/// Ensemble de(s) propriété(s) abstraites d'instance
		/// </summary>
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public static readonly EntityInstanceProperty<T, SettingsBaseView<T>> SettingsBaseViewInstance = new EntityInstanceProperty<T, SettingsBaseView<T>>();
		#endregion

		#region Value
		/// <summary>
		/// Accesseur sur la propriété SettingsId de type Guid
		/// </summary> 
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public static readonly EntityValueProperty<T, SettingsBaseView<T>, Guid> SettingsIdProperty = new EntityValueProperty<T, SettingsBaseView<T>, Guid>("SettingsId");
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", @"12.34.0.0")]
		public Guid SettingsId
		{
		  get { return GetValue<Guid>(SettingsIdProperty); }
			set { SetValue<Guid>(SettingsIdProperty, value); }
		}
		#endregion

	  #endregion
	}

}
