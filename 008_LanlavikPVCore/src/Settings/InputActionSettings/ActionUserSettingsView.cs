namespace Lanlavik.PV.Core.Settings.InputActionSettings
{
	public class ActionUserSettingsView : SettingsBaseView<Lanlavik.PV.Common.Settings.ActionUserSettings>
	{
		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Settings.ActionUserSettings, ActionUserSettingsView> ActionUserSettingsViewInstance = new Lanlavik.Windows.Data.PropertyDescription.EntityInstanceProperty<Lanlavik.PV.Common.Settings.ActionUserSettings, ActionUserSettingsView>();

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.ActionUserSettings, ActionUserSettingsView, System.Guid> IdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.ActionUserSettings, ActionUserSettingsView, System.Guid>("Id");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.ActionUserSettings, ActionUserSettingsView, System.Guid> ThirdIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.ActionUserSettings, ActionUserSettingsView, System.Guid>("ThirdId");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.ActionUserSettings, ActionUserSettingsView, Lanlavik.PV.Common.Action.DefaulStartingDate> DefaultStartingDateProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.ActionUserSettings, ActionUserSettingsView, Lanlavik.PV.Common.Action.DefaulStartingDate>("DefaultStartingDate");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.ActionUserSettings, ActionUserSettingsView, System.Nullable<short>> IsUnlicensedPhytoShowedProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.ActionUserSettings, ActionUserSettingsView, System.Nullable<short>>("IsUnlicensedPhytoShowed");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.ActionUserSettings, ActionUserSettingsView, System.Nullable<short>> IsUnlicensedTargetShowedProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.ActionUserSettings, ActionUserSettingsView, System.Nullable<short>>("IsUnlicensedTargetShowed");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.ActionUserSettings, ActionUserSettingsView, System.Nullable<short>> IsPhytoDoseInitializedProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.ActionUserSettings, ActionUserSettingsView, System.Nullable<short>>("IsPhytoDoseInitialized");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Settings.ActionUserSettings, ActionUserSettingsView, Lanlavik.PV.Common.Settings.MeteusSettings, MeteusSettingsView> MeteusSettingsProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityReferenceProperty<Lanlavik.PV.Common.Settings.ActionUserSettings, ActionUserSettingsView, Lanlavik.PV.Common.Settings.MeteusSettings, MeteusSettingsView>("MeteusSettings");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public static readonly Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.ActionUserSettings, ActionUserSettingsView, System.Nullable<int>> AmountKindIdProperty = new Lanlavik.Windows.Data.PropertyDescription.EntityValueProperty<Lanlavik.PV.Common.Settings.ActionUserSettings, ActionUserSettingsView, System.Nullable<int>>("AmountKindId");

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid Id
		{
			get
			{
				return base.GetValue<System.Guid>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Guid>)IdProperty);
			}
			set
			{
				base.SetValue<System.Guid>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Guid>)IdProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Guid ThirdId
		{
			get
			{
				return base.GetValue<System.Guid>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Guid>)ThirdIdProperty);
			}
			set
			{
				base.SetValue<System.Guid>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Guid>)ThirdIdProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public Lanlavik.PV.Common.Action.DefaulStartingDate DefaultStartingDate
		{
			get
			{
				return base.GetValue<Lanlavik.PV.Common.Action.DefaulStartingDate>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<Lanlavik.PV.Common.Action.DefaulStartingDate>)DefaultStartingDateProperty);
			}
			set
			{
				base.SetValue<Lanlavik.PV.Common.Action.DefaulStartingDate>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<Lanlavik.PV.Common.Action.DefaulStartingDate>)DefaultStartingDateProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<short> IsUnlicensedPhytoShowed
		{
			get
			{
				return base.GetValue<System.Nullable<short>>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Nullable<short>>)IsUnlicensedPhytoShowedProperty);
			}
			set
			{
				base.SetValue<System.Nullable<short>>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Nullable<short>>)IsUnlicensedPhytoShowedProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<short> IsUnlicensedTargetShowed
		{
			get
			{
				return base.GetValue<System.Nullable<short>>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Nullable<short>>)IsUnlicensedTargetShowedProperty);
			}
			set
			{
				base.SetValue<System.Nullable<short>>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Nullable<short>>)IsUnlicensedTargetShowedProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<short> IsPhytoDoseInitialized
		{
			get
			{
				return base.GetValue<System.Nullable<short>>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Nullable<short>>)IsPhytoDoseInitializedProperty);
			}
			set
			{
				base.SetValue<System.Nullable<short>>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Nullable<short>>)IsPhytoDoseInitializedProperty, value);
			}
		}

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public MeteusSettingsView MeteusSettings
		{
			get
			{
				return base.GetValue<MeteusSettingsView>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<MeteusSettingsView>)MeteusSettingsProperty);
			}
		}

		[System.CodeDom.Compiler.GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
		public System.Nullable<int> AmountKindId
		{
			get
			{
				return base.GetValue<System.Nullable<int>>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Nullable<int>>)AmountKindIdProperty);
			}
			set
			{
				base.SetValue<System.Nullable<int>>((Lanlavik.Windows.Data.PropertyDescription.IInputPropertyDescriptor<System.Nullable<int>>)AmountKindIdProperty, value);
			}
		}

		public ActionUserSettingsView()
		{
		}
	}
}
