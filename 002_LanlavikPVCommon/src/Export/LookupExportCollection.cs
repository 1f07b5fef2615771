/*
 * A named list type of LookupExport entries, behaving as a plain List.
 */
namespace Lanlavik.PV.Common.Export
{
    public class LookupExportCollection : System.Collections.Generic.List<LookupExport>
    {
    }
}
