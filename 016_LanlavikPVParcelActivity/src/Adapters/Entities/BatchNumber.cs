/*
 * Carries a batch number keyed to a farm group and a supply, which are non-nullable Guids, while
 * its own Id and Code may be null.
 */
using System.Diagnostics.CodeAnalysis;

namespace Lanlavik.PV.ParcelActivity.Adapters.Entities
{
    [SuppressMessage("Performance", "CA1812:Éviter les classes internes qui ne sont pas instanciées", Justification = "Property done by application configuration")]
    public sealed record BatchNumber
    {
        public Guid? Id { get; set; }

        public string? Code { get; set; }

        public Guid FarmGroupId { get; set; }

        public Guid SupplyId { get; set; }
    }
}
