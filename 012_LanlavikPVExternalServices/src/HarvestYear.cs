/*
 * Plain harvest-year record holding an identifier and an optional name.
 */
namespace Lanlavik.PV.ExternalServices
{
    public class HarvestYear
    {
        public Guid Id { get; set; }

        public string? Name { get; set; } = null!;
    }
}
