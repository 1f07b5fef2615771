/*
 * A plain List of LookupFodderKind with nothing added to it.
 */
namespace Lanlavik.PV.Common.Fertilizing.Fodder
{
    public class LookupFodderKindCollection : System.Collections.Generic.List<LookupFodderKind>
    {
    }
}
