namespace Lanlavik.PV.Core.Settings.InputDiagnosisSettings
{
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Settings;
    using Lanlavik.PV.Engine.SpecificationDiagnosis;
    using Lanlavik.ServiceModel;
    using Lanlavik.Windows.Data.PropertyDescription;
    using System;
    using System.CodeDom.Compiler;

    public class DiagnosisDomainSettingsView : SettingsBaseView<DiagnosisDomainSettings>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView> DiagnosisDomainSettingsViewInstance = new EntityInstanceProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, Guid> IdProperty = new EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, Guid>("Id");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, Guid> ThirdIdProperty = new EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, Guid>("ThirdId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, short?> IsSupplyAuthorizationCheckProperty = new EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, short?>("IsSupplyAuthorizationCheck");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, short?> IsApprovalDoseCheckProperty = new EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, short?>("IsApprovalDoseCheck");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, short?> IsMixtureCheckProperty = new EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, short?>("IsMixtureCheck");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, short?> IsApplicationMaxNumberCheckProperty = new EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, short?>("IsApplicationMaxNumberCheck");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, short?> IsZNTCheckProperty = new EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, short?>("IsZNTCheck");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, short?> IsDARCheckProperty = new EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, short?>("IsDARCheck");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, short?> IsReentryDelayCheckProperty = new EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, short?>("IsReentryDelayCheck");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, short?> IsDiagnosisPhytoActiveProperty = new EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, short?>("IsDiagnosisPhytoActive");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, short?> IsActionDiagnosisPhytoActiveProperty = new EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, short?>("IsActionDiagnosisPhytoActive");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, short?> IsFertiDiagnosisActiveProperty = new EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, short?>("IsFertiDiagnosisActive");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, short?> IsActionFertiDiagnosisActiveProperty = new EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, short?>("IsActionFertiDiagnosisActive");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, bool?> IsSaturdayCheckedProperty = new EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, bool?>("IsSaturdayChecked");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, bool?> IsSundayCheckedProperty = new EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, bool?>("IsSundayChecked");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, bool?> IsPublicHolidaysCheckedProperty = new EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, bool?>("IsPublicHolidaysChecked");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, bool?> IsEvePublicHolidaysCheckedProperty = new EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, bool?>("IsEvePublicHolidaysChecked");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, short?> IsActiveSubstanceCheckProperty = new EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, short?>("IsActiveSubstanceCheck");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, short?> IsClosedFertiDiagnosisActiveProperty = new EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, short?>("IsClosedFertiDiagnosisActive");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, bool?> IsSpecificationDiagnosticsCheckedProperty = new EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, bool?>("IsSpecificationDiagnosticsChecked");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, bool?> IsFertiSpecificationDiagnosticsCheckedProperty = new EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, bool?>("IsFertiSpecificationDiagnosticsChecked");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, bool?> IsSpecificationDiagInPlotProperty = new EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, bool?>("IsSpecificationDiagInPlot");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, bool?> IsMinimalDoseProperty = new EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, bool?>("IsMinimalDose");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, bool?> IsDomainSpecificationDiagActivProperty = new EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, bool?>("IsDomainSpecificationDiagActiv");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityReferenceProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, SpecificationDiagnosisSettings, SpecificationDiagnosisSettingsView> SpecificationDiagnosisSettingsProperty = new EntityReferenceProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, SpecificationDiagnosisSettings, SpecificationDiagnosisSettingsView>("SpecificationDiagnosisSettings");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, bool?> IsDiagPhytoExclusionAllowedProperty = new EntityValueProperty<DiagnosisDomainSettings, DiagnosisDomainSettingsView, bool?>("IsDiagPhytoExclusionAllowed");

        static DiagnosisDomainSettingsView()
        {
            DiagnosisDomainSettingsViewInstance.Validating += DiagnosisDomainSettingsViewInstance_Validating;
        }

        #region Method Overrides

        private static void DiagnosisDomainSettingsViewInstance_Validating(object sender, EntityInstancePropertyValidatingEventArgs<DiagnosisDomainSettings, DiagnosisDomainSettingsView> e)
        {
            if (e.EntityView.IsDomainSpecificationDiagActiv == true)
            {
                if (string.IsNullOrWhiteSpace(e.EntityView.UpdatingEntity.SpecificationDiagnosisSettings.Url))
                {
                    e.BusinessResult.AddError(() => e.EntityView.SpecificationDiagnosisSettings.Url, BusinessErrorKindsPV.FieldRef.Required, "Core.Settings.InputDiagnosisSettingsForm.UrlMissing");
                }
                else if (!Uri.IsWellFormedUriString(e.EntityView.UpdatingEntity.SpecificationDiagnosisSettings.Url, UriKind.Absolute))
                {
                    e.BusinessResult.AddError(() => e.EntityView.SpecificationDiagnosisSettings.Url, BusinessErrorKindsPV.FieldRef.Required, "Core.Settings.InputDiagnosisSettingsForm.IncorrectUrl");
                }
                if (string.IsNullOrWhiteSpace(e.EntityView.UpdatingEntity.SpecificationDiagnosisSettings.Login))
                {
                    e.BusinessResult.AddError(() => e.EntityView.SpecificationDiagnosisSettings.Login, BusinessErrorKindsPV.FieldRef.Required, "Core.Settings.InputDiagnosisSettingsForm.LoginMissing");
                }
                if (string.IsNullOrWhiteSpace(e.EntityView.UpdatingEntity.SpecificationDiagnosisSettings.Password))
                {
                    e.BusinessResult.AddError(() => e.EntityView.SpecificationDiagnosisSettings.Password, BusinessErrorKindsPV.FieldRef.Required, "Core.Settings.InputDiagnosisSettingsForm.PasswordMissing");
                }

                if (e.BusinessResult.IsSuccess)
                {
                    //si l'url & login & mdp sont valide. Je vais tester si le couple login/mdp fonctionnent sur le compte spécif diag

                    BusinessResult<bool> businessResult = ServiceProviderHelper<ISpecificationDiagnosisService>.Instance.TestCredentials(e.EntityView.UpdatingEntity.SpecificationDiagnosisSettings);

                    if (!businessResult.Value)
                    {
                        if (businessResult.HasViolations(BusinessErrorKindsPV.SpecificationDiagnosis.WrongLogin))
                        {
                            e.BusinessResult.AddError(() => e.EntityView.SpecificationDiagnosisSettings.Login, BusinessErrorKindsPV.FieldRef.Required, "Core.Settings.InputDiagnosisSettingsForm.LoginError");
                            return;
                        }
                        else if (businessResult.HasViolations(BusinessErrorKindsPV.SpecificationDiagnosis.WrongPassword))
                        {
                            e.BusinessResult.AddError(() => e.EntityView.SpecificationDiagnosisSettings.Password, BusinessErrorKindsPV.FieldRef.Required, "Core.Settings.InputDiagnosisSettingsForm.PasswordError");
                            return;
                        }
                        else
                        {
                            e.BusinessResult.AddError(() => e.EntityView.SpecificationDiagnosisSettings.Url, BusinessErrorKindsPV.FieldRef.Required, "Core.Settings.InputDiagnosisSettingsForm.UrlError");
                        }
                    }
                }
            }
        }

        #endregion Method Overrides

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid Id
        {
            get { return GetValue<Guid>(IdProperty); }
            set { SetValue<Guid>(IdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public Guid ThirdId
        {
            get { return GetValue<Guid>(ThirdIdProperty); }
            set { SetValue<Guid>(ThirdIdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsSupplyAuthorizationCheck
        {
            get { return GetValue<short?>(IsSupplyAuthorizationCheckProperty); }
            set { SetValue<short?>(IsSupplyAuthorizationCheckProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsApprovalDoseCheck
        {
            get { return GetValue<short?>(IsApprovalDoseCheckProperty); }
            set { SetValue<short?>(IsApprovalDoseCheckProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsMixtureCheck
        {
            get { return GetValue<short?>(IsMixtureCheckProperty); }
            set { SetValue<short?>(IsMixtureCheckProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsApplicationMaxNumberCheck
        {
            get { return GetValue<short?>(IsApplicationMaxNumberCheckProperty); }
            set { SetValue<short?>(IsApplicationMaxNumberCheckProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsZNTCheck
        {
            get { return GetValue<short?>(IsZNTCheckProperty); }
            set { SetValue<short?>(IsZNTCheckProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsDARCheck
        {
            get { return GetValue<short?>(IsDARCheckProperty); }
            set { SetValue<short?>(IsDARCheckProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsReentryDelayCheck
        {
            get { return GetValue<short?>(IsReentryDelayCheckProperty); }
            set { SetValue<short?>(IsReentryDelayCheckProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsDiagnosisPhytoActive
        {
            get { return GetValue<short?>(IsDiagnosisPhytoActiveProperty); }
            set { SetValue<short?>(IsDiagnosisPhytoActiveProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsActionDiagnosisPhytoActive
        {
            get { return GetValue<short?>(IsActionDiagnosisPhytoActiveProperty); }
            set { SetValue<short?>(IsActionDiagnosisPhytoActiveProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsFertiDiagnosisActive
        {
            get { return GetValue<short?>(IsFertiDiagnosisActiveProperty); }
            set { SetValue<short?>(IsFertiDiagnosisActiveProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsActionFertiDiagnosisActive
        {
            get { return GetValue<short?>(IsActionFertiDiagnosisActiveProperty); }
            set { SetValue<short?>(IsActionFertiDiagnosisActiveProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsSaturdayChecked
        {
            get { return GetValue<bool?>(IsSaturdayCheckedProperty); }
            set { SetValue<bool?>(IsSaturdayCheckedProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsSundayChecked
        {
            get { return GetValue<bool?>(IsSundayCheckedProperty); }
            set { SetValue<bool?>(IsSundayCheckedProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsPublicHolidaysChecked
        {
            get { return GetValue<bool?>(IsPublicHolidaysCheckedProperty); }
            set { SetValue<bool?>(IsPublicHolidaysCheckedProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsEvePublicHolidaysChecked
        {
            get { return GetValue<bool?>(IsEvePublicHolidaysCheckedProperty); }
            set { SetValue<bool?>(IsEvePublicHolidaysCheckedProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsActiveSubstanceCheck
        {
            get { return GetValue<short?>(IsActiveSubstanceCheckProperty); }
            set { SetValue<short?>(IsActiveSubstanceCheckProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public short? IsClosedFertiDiagnosisActive
        {
            get { return GetValue<short?>(IsClosedFertiDiagnosisActiveProperty); }
            set { SetValue<short?>(IsClosedFertiDiagnosisActiveProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsSpecificationDiagnosticsChecked
        {
            get { return GetValue<bool?>(IsSpecificationDiagnosticsCheckedProperty); }
            set { SetValue<bool?>(IsSpecificationDiagnosticsCheckedProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsFertiSpecificationDiagnosticsChecked
        {
            get { return GetValue<bool?>(IsFertiSpecificationDiagnosticsCheckedProperty); }
            set { SetValue<bool?>(IsFertiSpecificationDiagnosticsCheckedProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsSpecificationDiagInPlot
        {
            get { return GetValue<bool?>(IsSpecificationDiagInPlotProperty); }
            set { SetValue<bool?>(IsSpecificationDiagInPlotProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsMinimalDose
        {
            get { return GetValue<bool?>(IsMinimalDoseProperty); }
            set { SetValue<bool?>(IsMinimalDoseProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsDomainSpecificationDiagActiv
        {
            get { return GetValue<bool?>(IsDomainSpecificationDiagActivProperty); }
            set { SetValue<bool?>(IsDomainSpecificationDiagActivProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public SpecificationDiagnosisSettingsView SpecificationDiagnosisSettings
        {
            get { return GetValue<SpecificationDiagnosisSettingsView>(SpecificationDiagnosisSettingsProperty); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsDiagPhytoExclusionAllowed
        {
            get { return GetValue<bool?>(IsDiagPhytoExclusionAllowedProperty); }
            set { SetValue<bool?>(IsDiagPhytoExclusionAllowedProperty, value); }
        }
    }
}
