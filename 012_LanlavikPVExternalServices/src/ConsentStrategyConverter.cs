/*
 * Maps a stored consent strategy row to the consent model by casting each of its four short
 * identifiers to the matching enum type.
 */
namespace Lanlavik.PV.ExternalServices
{
    public static class ConsentStrategyConverter
    {
        /// <summary>
        /// Converts a <see cref="ConsentStrategyEntity"/> to a <see cref="Consent.ConsentStrategy"/>.
        /// </summary>
        /// <param name="consentStrategyEntity">Consent strategy entity.</param>
        /// <returns>Converted consent strategy.</returns>
        public static Consent.ConsentStrategy ToConsentStrategy(ConsentStrategyEntity consentStrategyEntity)
        {
            // Enum casts are unchecked, so an id with no matching enum member still converts and
            // gives an undefined value rather than an error.
            return new Consent.ConsentStrategy
            {
                APIActionId = (ActionStrategy)consentStrategyEntity.APIActionId,
                ConsentConceptId = (ConsentConcept)consentStrategyEntity.ConsentConceptId,
                FilteringConceptId = (FilteringConcept)consentStrategyEntity.FilteringConceptId,
                APIsedConceptId = (Shared.Enums.Concept)consentStrategyEntity.APIsedConceptId
            };
        }
    }
}
