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

namespace Lanlavik.PV.Core.Settings.InputActionSettings
{
	/// <summary>
	/// View of <see cref="MeteusSettings"/>.
	/// </summary>
	public class MeteusSettingsView : SettingsBaseView<MeteusSettings>
	{
		#region Properties declaration

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityInstanceProperty<MeteusSettings, MeteusSettingsView> MeteusSettingsViewInstance = new EntityInstanceProperty<MeteusSettings, MeteusSettingsView>();

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<MeteusSettings, MeteusSettingsView, string> EmailProperty = new EntityValueProperty<MeteusSettings, MeteusSettingsView, string>("Email");

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly EntityValueProperty<MeteusSettings, MeteusSettingsView, string> PasswordProperty = new EntityValueProperty<MeteusSettings, MeteusSettingsView, string>("Password");
		static MeteusSettingsView()
		{
			#region EmailProperty
			EmailProperty.Changing += EmailProperty_Changing;
			#endregion EmailProperty
			MeteusSettingsViewInstance.Validating += MeteusSettingsViewInstance_Validating;
		}

		private static void MeteusSettingsViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<MeteusSettings, MeteusSettingsView> e)
		{
			//Whether both Email and Password has value or both don't have a value
			if (!String.IsNullOrWhiteSpace(e.EntityView.UpdatingEntity.Email) && String.IsNullOrWhiteSpace(e.EntityView.UpdatingEntity.Password))
				e.EntityView.Password = String.Empty;

			//Only one Email or password is provided
			if ((String.IsNullOrWhiteSpace(e.EntityView.UpdatingEntity.Email) && !String.IsNullOrWhiteSpace(e.EntityView.UpdatingEntity.Password))
				|| !String.IsNullOrWhiteSpace(e.EntityView.UpdatingEntity.Email) && String.IsNullOrWhiteSpace(e.EntityView.UpdatingEntity.Password))
				e.BusinessResult.AddError(() => e.EntityView.Email, BusinessErrorKindsPV.FieldRef.Required, "Core.Settings.InputActionSettingsForm.EmailMissing");

			//If there's no errors, the base.Validating function will raise an exception
			if (e.BusinessResult.IsSuccess)
				e.Handled = true;
		}

		private static void EmailProperty_Changing(object sender, UpdatablePropertyChangingEventArgs<MeteusSettings, MeteusSettingsView, string> e)
		{
			BusinessHelper.CheckEmail(e.ProposedValue, out var businessResult);
			e.BusinessResult.Merge(businessResult);
			if (!businessResult.IsSuccess)
				e.Handled = true;
		}
		#endregion

		#region .ctor

		public MeteusSettingsView()
		{
		}
		#endregion

		#region Properties

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Email
		{
			get { return this.GetValue(EmailProperty); }
			set { this.SetValue(EmailProperty, value); }
		}

		[GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public string Password
		{
			get { return this.GetValue(PasswordProperty); }
			set { this.SetValue(PasswordProperty, value); }
		}
		#endregion
	}
}
