/*
 * A named list type of LookupIEFormat entries, behaving as a plain List.
 */
namespace Lanlavik.PV.Common.Import
{
    public class LookupIEFormatCollection : System.Collections.Generic.List<LookupIEFormat>
    {
    }
}
