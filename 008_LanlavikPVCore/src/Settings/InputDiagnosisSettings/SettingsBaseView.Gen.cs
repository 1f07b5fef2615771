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

namespace Lanlavik.PV.Core.Settings.InputDiagnosisSettings
{
	/// <summary>
	/// View of <see cref="SettingsBase"/>.
	/// </summary>
	public class SettingsBaseView<T> : EntityViewBase<T> where T : SettingsBase
	{
		#region Properties declaration

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<T, SettingsBaseView<T>> SettingsBaseViewInstance = new EntityInstanceProperty<T, SettingsBaseView<T>>();

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<T, SettingsBaseView<T>, Guid> SettingsIdProperty = new EntityValueProperty<T, SettingsBaseView<T>, Guid>("SettingsId");
		#endregion

		#region .ctor

		public SettingsBaseView()
		{
		}
		#endregion

		#region Properties

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Guid SettingsId
		{
			get { return this.GetValue(SettingsIdProperty); }
			set { this.SetValue(SettingsIdProperty, value); }
		}
		#endregion
	}
}
