namespace Lanlavik.PV.Common.Printing.Document
{
    /// <summary>Filter of the document kinds of a lookup list.</summary>
    public class LookupDocumentKindFilter : Lanlavik.PV.Common.Lookup.LookupFilterBase<int>
    {
    }
}
