/*
 * Carries only a rootstock's Guid Id, a value type that is never null.
 */
namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>A rootstock (PV.Rootstock).</summary>
    public class Rootstock
    {
        public System.Guid Id { get; set; }
    }
}
