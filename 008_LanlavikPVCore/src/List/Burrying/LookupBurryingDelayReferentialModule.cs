using Lanlavik.PV.Common.List.Burrying;
using Lanlavik.PV.Common.Lookup;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.List.Burrying
{
    /// <summary>
    /// Module utilisé pour charger le référentiel des délais entre la date d’enfouissement de l’engrais de ferme et la date d’épandage.
    /// </summary>
    public class LookupBurryingDelayReferentialModule : LookupValueModule<LookupBurryingDelayReferentialModule, string, LookupBurryingDelayFilter>
    {
        /// <inheritdoc/>
        protected override IEnumerable<string> LoadData()
        {
            // The load result is never inspected, so a failed load gives an empty or partial list
            // with no message.
            var businessResult = new Data.BusinessResult();
            var values = InstanceFor<LookupBurryingDelayDataProvider>(LookupBurryingDelayDataProvider.ContextDescription).GetEntities(this.Params.Entity, out businessResult);
            // Only the names are returned; this lookup offers reference delays by name.
            return GetValuesOf<LookupBurryingDelay>(values, burryingDelay => burryingDelay.Name);
        }
    }
}
