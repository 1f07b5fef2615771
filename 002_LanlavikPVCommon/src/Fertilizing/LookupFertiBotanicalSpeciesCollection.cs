/*
 * A named list type of LookupFertiBotanicalSpecies entries, behaving as a plain List.
 */
namespace Lanlavik.PV.Common.Fertilizing
{
    public class LookupFertiBotanicalSpeciesCollection : System.Collections.Generic.List<LookupFertiBotanicalSpecies>
    {
    }
}
