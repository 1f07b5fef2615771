using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Supply;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Supply
{
    public class RiskPhraseView : EntityViewBase<RiskPhrase>
    {
        #region Generated

        #region Instance

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<RiskPhrase, RiskPhraseView> RiskPhraseViewInstance = new EntityInstanceProperty<RiskPhrase, RiskPhraseView>();

        #endregion Instance

        #region Id

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? Id
        {
            get { return this.GetValue(IdProperty); }
            set { this.SetValue(IdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<RiskPhrase, RiskPhraseView, int?> IdProperty =
          new EntityValueProperty<RiskPhrase, RiskPhraseView, int?>(PropertyNames.Id);

        #endregion Id

        #region Code

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Code
        {
            get { return this.GetValue(CodeProperty); }
            set { this.SetValue(CodeProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<RiskPhrase, RiskPhraseView, string> CodeProperty =
          new EntityValueProperty<RiskPhrase, RiskPhraseView, string>(PropertyNames.Code);

        #endregion Code

        #region Phrase

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Phrase
        {
            get { return this.GetValue(PhraseProperty); }
            set { this.SetValue(PhraseProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<RiskPhrase, RiskPhraseView, string> PhraseProperty =
          new EntityValueProperty<RiskPhrase, RiskPhraseView, string>(PropertyNames.Phrase);

        #endregion Phrase

        #region Version

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public RiskAndSecurityPhraseVersions? Version
        {
            get { return this.GetValue(VersionProperty); }
            set { this.SetValue(VersionProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<RiskPhrase, RiskPhraseView, RiskAndSecurityPhraseVersions?> VersionProperty =
          new EntityValueProperty<RiskPhrase, RiskPhraseView, RiskAndSecurityPhraseVersions?>(PropertyNames.Version);

        #endregion Version

        #region MixtureKind

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? MixtureKind
        {
            get { return this.GetValue(MixtureKindProperty); }
            set { this.SetValue(MixtureKindProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<RiskPhrase, RiskPhraseView, int?> MixtureKindProperty =
          new EntityValueProperty<RiskPhrase, RiskPhraseView, int?>(PropertyNames.MixtureKind);

        #endregion MixtureKind

        #endregion Generated

    }
}
