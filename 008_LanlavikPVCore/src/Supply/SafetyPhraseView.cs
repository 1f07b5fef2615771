using System.CodeDom.Compiler;
using Lanlavik.PV.Common.Supply;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Supply
{
    public class SafetyPhraseView : EntityViewBase<SafetyPhrase>
    {
        #region Generated

        #region Instance

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<SafetyPhrase, SafetyPhraseView> SafetyPhraseViewInstance = new EntityInstanceProperty<SafetyPhrase, SafetyPhraseView>();

        #endregion Instance

        #region Id

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public int? Id
        {
            get { return this.GetValue(IdProperty); }
            set { this.SetValue(IdProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SafetyPhrase, SafetyPhraseView, int?> IdProperty =
          new EntityValueProperty<SafetyPhrase, SafetyPhraseView, int?>(PropertyNames.Id);

        #endregion Id

        #region Code

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Code
        {
            get { return this.GetValue(CodeProperty); }
            set { this.SetValue(CodeProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SafetyPhrase, SafetyPhraseView, string> CodeProperty =
          new EntityValueProperty<SafetyPhrase, SafetyPhraseView, string>(PropertyNames.Code);

        #endregion Code

        #region Phrase

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public string Phrase
        {
            get { return this.GetValue(PhraseProperty); }
            set { this.SetValue(PhraseProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SafetyPhrase, SafetyPhraseView, string> PhraseProperty =
          new EntityValueProperty<SafetyPhrase, SafetyPhraseView, string>(PropertyNames.Phrase);

        #endregion Phrase

        #region Version

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public RiskAndSecurityPhraseVersions? Version
        {
            get { return this.GetValue(VersionProperty); }
            set { this.SetValue(VersionProperty, value); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityValueProperty<SafetyPhrase, SafetyPhraseView, RiskAndSecurityPhraseVersions?> VersionProperty =
          new EntityValueProperty<SafetyPhrase, SafetyPhraseView, RiskAndSecurityPhraseVersions?>(PropertyNames.Version);

        #endregion Version

        #endregion Generated
    }
}
