/*
 * A named list type of LookupFertiListData entries, behaving as a plain List.
 */
namespace Lanlavik.PV.Common.Fertilizing
{
    public class LookupFertiListDataCollection : System.Collections.Generic.List<LookupFertiListData>
    {
    }
}
