using System;
using System.CodeDom.Compiler;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using Lanlavik.PV.Common.Diagnosis;

namespace Lanlavik.PV.Core.Action
{
    /// <summary>
    /// Vue sur les urls des liens pour diagnostic spécification
    /// </summary>
    /// <seealso cref="Lanlavik.Windows.Data.EntityViewBase&lt;Lanlavik.PV.Common.Diagnosis.SpecificationDiagnosisManagerResultUrl&gt;" />
    public class SpecificationDiagnosisManagerResultUrlView : EntityViewBase<SpecificationDiagnosisManagerResultUrl>
    {
        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<SpecificationDiagnosisManagerResultUrl, SpecificationDiagnosisManagerResultUrlView> SpecificationDiagnosisManagerResultUrlViewInstance =
            new EntityInstanceProperty<SpecificationDiagnosisManagerResultUrl, SpecificationDiagnosisManagerResultUrlView>();

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SpecificationDiagnosisManagerResultUrl, SpecificationDiagnosisManagerResultUrlView, string> SpecificationCodeProperty =
            new EntityValueProperty<SpecificationDiagnosisManagerResultUrl, SpecificationDiagnosisManagerResultUrlView, string>("SpecificationCode");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SpecificationDiagnosisManagerResultUrl, SpecificationDiagnosisManagerResultUrlView, string> UrlProperty =
            new EntityValueProperty<SpecificationDiagnosisManagerResultUrl, SpecificationDiagnosisManagerResultUrlView, string>("Url");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SpecificationDiagnosisManagerResultUrl, SpecificationDiagnosisManagerResultUrlView, bool?> IsSpecificationCodeKnownProperty =
            new EntityValueProperty<SpecificationDiagnosisManagerResultUrl, SpecificationDiagnosisManagerResultUrlView, bool?>("IsSpecificationCodeKnown");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SpecificationDiagnosisManagerResultUrl, SpecificationDiagnosisManagerResultUrlView, string> SpecificationDiagnosisAlertIconProperty =
            new EntityValueProperty<SpecificationDiagnosisManagerResultUrl, SpecificationDiagnosisManagerResultUrlView, string>("SpecificationDiagnosisAlertIcon");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SpecificationDiagnosisManagerResultUrl, SpecificationDiagnosisManagerResultUrlView, string> DiagnosisAlertIconForSpecificationProperty =
            new EntityValueProperty<SpecificationDiagnosisManagerResultUrl, SpecificationDiagnosisManagerResultUrlView, string>("DiagnosisAlertIconForSpecification");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SpecificationDiagnosisManagerResultUrl, SpecificationDiagnosisManagerResultUrlView, string> DiagnosisToolTipTextProperty =
            new EntityValueProperty<SpecificationDiagnosisManagerResultUrl, SpecificationDiagnosisManagerResultUrlView, string>("DiagnosisToolTipText");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SpecificationDiagnosisManagerResultUrl, SpecificationDiagnosisManagerResultUrlView, bool?> DiagnosisToolTipVisibilityProperty =
            new EntityValueProperty<SpecificationDiagnosisManagerResultUrl, SpecificationDiagnosisManagerResultUrlView, bool?>("DiagnosisToolTipVisibility");

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string SpecificationCode
        {
            get { return GetValue(SpecificationCodeProperty); }
            set { SetValue(SpecificationCodeProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Url
        {
            get { return GetValue(UrlProperty); }
            set { SetValue(UrlProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? IsSpecificationCodeKnown
        {
            get { return GetValue(IsSpecificationCodeKnownProperty); }
            set { SetValue(IsSpecificationCodeKnownProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string SpecificationDiagnosisAlertIcon
        {
            get { return GetValue(SpecificationDiagnosisAlertIconProperty); }
            set { SetValue(SpecificationDiagnosisAlertIconProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string DiagnosisAlertIconForSpecification
        {
            get { return GetValue(DiagnosisAlertIconForSpecificationProperty); }
            set { SetValue(DiagnosisAlertIconForSpecificationProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string DiagnosisToolTipText
        {
            get { return GetValue(DiagnosisToolTipTextProperty); }
            set { SetValue(DiagnosisToolTipTextProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public bool? DiagnosisToolTipVisibility
        {
            get { return GetValue(DiagnosisToolTipVisibilityProperty); }
            set { SetValue(DiagnosisToolTipVisibilityProperty, value); }
        }
    }
}
