using Lanlavik.Data;
using Lanlavik.PV.Common.Supply;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;
using System.CodeDom.Compiler;
using System.Linq;

namespace Lanlavik.PV.Core.Supply
{
    public class RiskAndSafetyPhrasesDescriptionView : EntityViewBase<RiskAndSafetyPhrasesDescription>
    {

        #region Generated

        #region Instance

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityInstanceProperty<RiskAndSafetyPhrasesDescription, RiskAndSafetyPhrasesDescriptionView> RiskAndSafetyPhrasesDescriptionViewInstance = new EntityInstanceProperty<RiskAndSafetyPhrasesDescription, RiskAndSafetyPhrasesDescriptionView>();

        #endregion Instance

        #region RiskPhrases

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<RiskPhraseView> RiskPhrases
        {
            get { return this.GetValue(RiskPhrasesProperty); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<RiskAndSafetyPhrasesDescription, RiskAndSafetyPhrasesDescriptionView, RiskPhrase, RiskPhraseView> RiskPhrasesProperty =
          new EntityListProperty<RiskAndSafetyPhrasesDescription, RiskAndSafetyPhrasesDescriptionView, RiskPhrase, RiskPhraseView>(PropertyNames.RiskPhrases);

        #endregion RiskPhrases

        #region SafetyPhrases

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public ListView<SafetyPhraseView> SafetyPhrases
        {
            get { return this.GetValue(SafetyPhrasesProperty); }
        }

        [GeneratedCode("Lanlavik.Build.Core.CodeGeneration.EntityViewCodeDomGenerator", "12.34.0.0")]
        public static readonly EntityListProperty<RiskAndSafetyPhrasesDescription, RiskAndSafetyPhrasesDescriptionView, SafetyPhrase, SafetyPhraseView> SafetyPhrasesProperty =
          new EntityListProperty<RiskAndSafetyPhrasesDescription, RiskAndSafetyPhrasesDescriptionView, SafetyPhrase, SafetyPhraseView>(PropertyNames.SafetyPhrases);

        #endregion SafetyPhrases

        #endregion Generated

        /// <summary>
        /// La version des phrases de risque et de sécurité d'après les LookupRiskPhrase et les LookupSafetyPhrase associés aux phrases de risques et de sécurité. 
        /// (contrôle la version d'après le premier élément trouvé dans la liste des phrases de risques ou de sécurité, (id != null et id != 0) sinon idem avec les phrases de sécurité.
        /// </summary>
        public RiskAndSecurityPhraseVersions? RiskAndSafetyPhrasesVersion
        {
            get
            {
                RiskAndSecurityPhraseVersions? _version = null;
                bool _phrasesUnique = false;
                if (RiskPhrases != null && SafetyPhrases!=null) 
                { 
                    _phrasesUnique = RiskPhrases.Count + SafetyPhrases.Count == 1;
                }
                if (RiskPhrases != null && RiskPhrases.Any() && !_phrasesUnique)
                {
                    RiskPhraseView _riskPhrase = RiskPhrases.FirstOrDefault(x => x.Id != null && x.Id != 0);
                    if (_riskPhrase != null)
                    {
                        LookupRiskPhrase _lookupRiskPhrase = Module.InstanceFor<LookupRiskPhraseDataProvider>(LookupRiskPhraseDataProvider.ContextDescription).GetEntity((int)_riskPhrase.Id);
                        if (_lookupRiskPhrase != null)
                        {
                            if(_lookupRiskPhrase.Version.HasValue)
                            {
                                _version = _lookupRiskPhrase.Version;
                            }                          
                        }
                    }
                }
                if (_version == null && SafetyPhrases != null && SafetyPhrases.Any() && !_phrasesUnique)
                {
                    SafetyPhraseView _safetyPhrase = SafetyPhrases.FirstOrDefault(x => x.Id != null && x.Id != 0);
                    if (_safetyPhrase != null)
                    {
                        LookupSafetyPhrase _lookupSafetyPhrase = Module.InstanceFor<LookupSafetyPhraseDataProvider>(LookupSafetyPhraseDataProvider.ContextDescription).GetEntity((int)_safetyPhrase.Id);
                        if (_lookupSafetyPhrase != null)
                        {
                            if (_lookupSafetyPhrase.Version.HasValue) 
                            {
                                _version = _lookupSafetyPhrase.Version;
                            }
                        }
                    }
                }
                return _version;
            }
        }
    }
}
