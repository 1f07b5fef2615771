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
	/// View of <see cref="SpecificationDiagnosisSettings"/>.
	/// </summary>
	public class SpecificationDiagnosisSettingsView : SettingsBaseView<SpecificationDiagnosisSettings>
	{
		#region Properties declaration

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<SpecificationDiagnosisSettings, SpecificationDiagnosisSettingsView> SpecificationDiagnosisSettingsViewInstance = new EntityInstanceProperty<SpecificationDiagnosisSettings, SpecificationDiagnosisSettingsView>();

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<SpecificationDiagnosisSettings, SpecificationDiagnosisSettingsView, string> UrlProperty = new EntityValueProperty<SpecificationDiagnosisSettings, SpecificationDiagnosisSettingsView, string>("Url");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<SpecificationDiagnosisSettings, SpecificationDiagnosisSettingsView, string> LoginProperty = new EntityValueProperty<SpecificationDiagnosisSettings, SpecificationDiagnosisSettingsView, string>("Login");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<SpecificationDiagnosisSettings, SpecificationDiagnosisSettingsView, string> PasswordProperty = new EntityValueProperty<SpecificationDiagnosisSettings, SpecificationDiagnosisSettingsView, string>("Password");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<SpecificationDiagnosisSettings, SpecificationDiagnosisSettingsView, bool?> IsLoggingActivatedProperty = new EntityValueProperty<SpecificationDiagnosisSettings, SpecificationDiagnosisSettingsView, bool?>("IsLoggingActivated");

		#endregion

		#region .ctor

		static SpecificationDiagnosisSettingsView()
		{
			#region UrlProperty
			UrlProperty.Changed += UrlProperty_Changed;
			#endregion UrlProperty
		}

		private static void UrlProperty_Changed(object sender, UpdatablePropertyChangedEventArgs<SpecificationDiagnosisSettings, SpecificationDiagnosisSettingsView, string> e)
		{
			// Auto add slash on base url saved
			if (!string.IsNullOrEmpty(e.CurrentValue))
			{
				var addSlashUrl = e.CurrentValue.TrimEnd('/') + '/';
				e.EntityView.SetValue(UrlProperty, addSlashUrl);
			}
		}
		#endregion

		#region Properties

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Url
		{
			get { return this.GetValue(UrlProperty); }
			set { this.SetValue(UrlProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Login
		{
			get { return this.GetValue(LoginProperty); }
			set { this.SetValue(LoginProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Password
		{
			get { return this.GetValue(PasswordProperty); }
			set { this.SetValue(PasswordProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public bool? IsLoggingActivated
		{
			get { return this.GetValue(IsLoggingActivatedProperty); }
			set { this.SetValue(IsLoggingActivatedProperty, value); }
		}
		#endregion
	}
}
