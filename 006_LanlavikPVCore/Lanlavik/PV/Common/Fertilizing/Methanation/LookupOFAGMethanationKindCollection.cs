/*
 * A plain List of LookupOFAGMethanationKind, adding nothing to it.
 */
namespace Lanlavik.PV.Common.Fertilizing.Methanation
{
    public class LookupOFAGMethanationKindCollection : System.Collections.Generic.List<LookupOFAGMethanationKind>
    {
    }
}
