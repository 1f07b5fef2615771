namespace Lanlavik.PV.Common.Import
{
    /// <summary>Filter of the file formats: the ids asked for, else at Application level the import formats (not the export converters').</summary>
    public class LookupIEFormatFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
