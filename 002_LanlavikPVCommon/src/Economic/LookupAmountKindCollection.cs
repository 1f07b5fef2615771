/*
 * A named list type of LookupAmountKind entries with ordinary List behaviour.
 */
namespace Lanlavik.PV.Common.Economic
{
    public class LookupAmountKindCollection : System.Collections.Generic.List<LookupAmountKind>
    {
    }
}
