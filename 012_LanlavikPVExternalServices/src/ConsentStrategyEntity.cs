using Lanlavik.PV.Shared.Entities;

namespace Lanlavik.PV.ExternalServices
{
    /// <summary>
    /// Persisted consent strategy row; each short is cast to an enum by ConsentStrategyConverter,
    /// so the stored numbers must match those enum values.
    /// </summary>
    public class ConsentStrategyEntity : IEntity
    {
        /// <summary>
        /// Api action identifier.
        /// </summary>
        public short APIActionId { get; set; }

        /// <summary>
        /// Consent concept identifier.
        /// </summary>
        public short ConsentConceptId { get; set; }

        /// <summary>
        /// Filtering concept identifier.
        /// </summary>
        public short FilteringConceptId { get; set; }

        /// <summary>
        /// APIsed concept identifier.
        /// </summary>
        public short APIsedConceptId { get; set; }
    }
}
