namespace Lanlavik.PV.Core.Parcels.Plot.InputSpecification
{
    using System.CodeDom.Compiler;
    using Lanlavik.Data;
    using Lanlavik.PV.Common.Diagnosis;
    using Lanlavik.PV.Common.Parcels.Plot;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;

    /// <summary>
    ///     Vue pour la saisie d'une spécification.
    /// </summary>
    public class PlotSpecificationView : EntityViewBase<PlotSpecification>
    {
        static PlotSpecificationView()
        {
            ((ValuePropertyDescriptor<PlotSpecification, PlotSpecificationView, string>)ContractNumberProperty).MaxLength = PlotSpecificationRule.ContractNumberMaxLength;
            PlotSpecificationViewInstance.Validating += OnPlotSpecificationViewInstanceValidating;
        }

        /// <summary>
        ///     Résultat du diagnostic de la spécification.
        /// </summary>
        public static readonly ViewValueProperty<PlotSpecificationView, SpecificationDiagnosisManagerResultUrl> SpecificationDiagnosisManagerResultUrlProperty =
            new ViewValueProperty<PlotSpecificationView, SpecificationDiagnosisManagerResultUrl>("SpecificationDiagnosisManagerResultUrl");

        /// <summary>
        ///     Résultat du diagnostic de la spécification.
        /// </summary>
        public SpecificationDiagnosisManagerResultUrl SpecificationDiagnosisManagerResultUrl
        {
            get => GetValue(SpecificationDiagnosisManagerResultUrlProperty);
            set => SetValue(SpecificationDiagnosisManagerResultUrlProperty, value);
        }

        [DependOn(nameof(SpecificationId))]
        public object SpecificationDiagnosisAlertIcon
        {
            get
            {
                if (SpecificationDiagnosisManagerResultUrl != null && SpecificationDiagnosisManagerResultUrl.SpecificationCode.IsNotNullOrEmpty())
                {
                    if (SpecificationDiagnosisManagerResultUrl.Url.IsNotNullOrEmpty() && SpecificationDiagnosisManagerResultUrl.IsSpecificationCodeKnown)
                    {
                        return (System.Windows.Media.ImageSource)Progiciel.Windows.Application.Current.FindResource("IconeAvertissement");
                    }

                    if (SpecificationDiagnosisManagerResultUrl.Url.IsNotNullOrEmpty() && !SpecificationDiagnosisManagerResultUrl.IsSpecificationCodeKnown)
                    {
                        return (System.Windows.Media.ImageSource)Progiciel.Windows.Application.Current.FindResource("Icone-62A8F16C");
                    }

                    return (System.Windows.Media.ImageSource)Progiciel.Windows.Application.Current.FindResource("IconeAlerte1");
                }

                return null;
            }
        }

        [DependOn(nameof(SpecificationId))]
        public string SpecificationDiagnosisToolTipText
        {
            get
            {
                if (SpecificationDiagnosisManagerResultUrl != null && SpecificationDiagnosisManagerResultUrl.SpecificationCode.IsNotNullOrEmpty() &&
                    SpecificationDiagnosisManagerResultUrl.Url.IsNotNullOrEmpty())
                {
                    if (SpecificationDiagnosisManagerResultUrl.IsSpecificationCodeKnown)
                    {
                        return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.SpecificationDiagnosisAlertToolTip");
                    }

                    return ApplicationResources.Instance.GetString("Core.Parcels.Plot.InputPlotForm.SpecificationDiagnosisAlertToolTipUnknownSpecification");
                }

                return string.Empty;
            }
        }

        [DependOn(nameof(SpecificationId))]
        public bool SpecificationDiagnosisToolTipVisibility
        {
            get
            {
                if (SpecificationDiagnosisManagerResultUrl != null && SpecificationDiagnosisManagerResultUrl.SpecificationCode.IsNotNullOrEmpty() &&
                    SpecificationDiagnosisManagerResultUrl.Url.IsNotNullOrEmpty())
                {
                    return true;
                }

                return false;
            }
        }

        [DependOn(nameof(SpecificationId))]
        public System.Windows.Visibility SpecificationDiagnosisIconVisibility
        {
            get
            {
                if (SpecificationDiagnosisManagerResultUrl != null && SpecificationDiagnosisManagerResultUrl.SpecificationCode.IsNotNullOrEmpty())
                {
                    return System.Windows.Visibility.Visible;
                }

                return System.Windows.Visibility.Collapsed;
            }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<PlotSpecification, PlotSpecificationView> PlotSpecificationViewInstance =
            new();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotSpecification, PlotSpecificationView, System.Guid> SpecificationIdProperty =
            new("SpecificationId");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotSpecification, PlotSpecificationView, string> ContractNumberProperty =
            new("ContractNumber");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<PlotSpecification, PlotSpecificationView, bool?> HasFertiCeilingProperty =
            new("HasFertiCeiling");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public System.Guid SpecificationId
        {
            get => GetValue(SpecificationIdProperty);
            set => SetValue(SpecificationIdProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string ContractNumber
        {
            get => GetValue(ContractNumberProperty);
            set => SetValue(ContractNumberProperty, value);
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? HasFertiCeiling
        {
            get => GetValue(HasFertiCeilingProperty);
            set => SetValue(HasFertiCeilingProperty, value);
        }

        private static void OnPlotSpecificationViewInstanceValidating(object sender, EntityInstancePropertyValidatingEventArgs<PlotSpecification, PlotSpecificationView> e)
        {
            e.BusinessResult.Merge(PlotSpecificationRule.Check(new System.Collections.Generic.List<PlotSpecification>
            {
                e.EntityView.UpdatingEntity
            }));
        }
    }
}
