/*
 * Describes a fertilizer whose Name must be set at creation and whose Id and UnitId are
 * non-nullable, with optional farm group, numeric kind, codes and referential fields; as a record,
 * two instances compare equal when every property matches.
 */
using System.Diagnostics.CodeAnalysis;

namespace Lanlavik.PV.ParcelActivity.Adapters.Entities
{
    [SuppressMessage("Performance", "CA1812:Éviter les classes internes qui ne sont pas instanciées", Justification = "Property done by application configuration")]
    public sealed record Fertilizer
    {
        public Guid Id { get; set; }

        public required string Name { get; set; }

        public Guid? FarmGroupId { get; set; }

        public int? FertilizerKind { get; set; }

        public string? SingleIdCode { get; set; }

        public string? SupplyCode { get; set; }

        public Guid? ReferentialId { get; set; }

        public string? ReferentialName { get; set; }

        public string? FamilyName { get; set; }

        public Guid UnitId { get; set; }
    }
}
