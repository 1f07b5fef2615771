/*
 * A named list type of LookupFertiGroup entries, behaving as a plain List.
 */
namespace Lanlavik.PV.Common.Fertilizing
{
    public class LookupFertiGroupCollection : System.Collections.Generic.List<LookupFertiGroup>
    {
    }
}
