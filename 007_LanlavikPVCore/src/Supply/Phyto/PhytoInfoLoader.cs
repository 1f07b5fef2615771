using Lanlavik.Data;
using Lanlavik.PV.Common.Supply;
using Lanlavik.PV.Core.Supply;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Core.Rules;
using Lanlavik.PV.Common;
using Lanlavik.PV.Common.Settings;

namespace Lanlavik.PV.Core.Supply.Phyto
{
    /// <summary>
    /// Chargeur d'informations phytosanitaires
    /// </summary>
    public class PhytoInfoLoader
    {
        readonly Progiciel.Data.Connect _connect = null;
        readonly BusinessResult _businessResult = null;

        /// <summary>
        /// The connection and result are shared with every sub-loader, so their failures accumulate
        /// in the same BusinessResult.
        /// </summary>
        public PhytoInfoLoader(Progiciel.Data.Connect connect, BusinessResult businessResult)
        {
            this._connect = connect;
            this._businessResult = businessResult;
        }

        /// <summary>
        /// Initialise les informations pour chaque produit du conteneur
        /// </summary>
        public void Execute(SuppliesContainer suppliesContainer)
        {
            // Every lookup is reset to empty collections and Toxicities.Nothing before loading.
            // Products that no loader fills keep these defaults rather than null.
            foreach (LookupSupply lookup in suppliesContainer.Content)
            {
                lookup.SafetyPhrases = new SafetyPhraseCollection();
                lookup.ToxicityDescription = new ToxicityDescription() { Toxicities = Toxicities.Nothing };
                lookup.RiskPhrases = new RiskPhraseCollection();
            }

            // [55417] - Code métier déplacé dans la classe SafetyPhrasesLoader
            SafetyPhrasesLoader safetyPhrasesLoader = new SafetyPhrasesLoader(_businessResult, _connect);
            // The sub-loaders run in sequence on the same container, each filling its own
            // property. None of them is skipped when an earlier one reports a failure.
            safetyPhrasesLoader.Execute(suppliesContainer);

            // [55417] - Code métier déplacé dans la classe RiskPhrasesLoader
            RiskPhrasesLoader riskPhrasesLoader = new RiskPhrasesLoader(_businessResult, _connect);
            riskPhrasesLoader.Execute(suppliesContainer);

            // [55417] - Code métier déplacé dans la classe ToxitiesLoader
            ToxitiesLoader toxitiesLoader = new ToxitiesLoader(_businessResult, _connect);
            toxitiesLoader.Execute(suppliesContainer);
        }
    }
}
