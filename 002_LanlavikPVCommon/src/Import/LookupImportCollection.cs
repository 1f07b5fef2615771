/*
 * A named list type of LookupImport entries, behaving as a plain List.
 */
namespace Lanlavik.PV.Common.Import
{
    public class LookupImportCollection : System.Collections.Generic.List<LookupImport>
    {
    }
}
