using System;
using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Rules;
using Lanlavik.PV.Common.Settings;
using Lanlavik.PV.Common;
using Lanlavik.Rights;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.Windows.Rights;

namespace Lanlavik.PV.Core.Settings.InputUnitSettings
{
	#region SettingsBase`T entity view

	/// <summary>
	/// View model of the SettingsBase`T entity for binding to view.
	/// </summary>
	public class SettingsBaseView<T> : EntityViewBase<T> where T : SettingsBase
	{

		#region Properties

		/// <summary>Gets or sets the settingsId entity property.</summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid SettingsId
		{
			get { return GetValue(SettingsIdProperty); }
			set { SetValue(SettingsIdProperty, value); }
		}
		#endregion

		#region Constructors, destructor

		/// <summary>
		/// Constructor.
		/// </summary>
		public SettingsBaseView()
		{
		}
		#endregion

		#region Fields

		/// <summary>The instance entity view property.</summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<T, SettingsBaseView<T>> SettingsBaseViewInstance = new EntityInstanceProperty<T, SettingsBaseView<T>>();

		/// <summary>The settingsId entity view property.</summary>
		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<T, SettingsBaseView<T>, Guid> SettingsIdProperty = new EntityValueProperty<T, SettingsBaseView<T>, Guid>("SettingsId");
		#endregion
	}
	#endregion
}
