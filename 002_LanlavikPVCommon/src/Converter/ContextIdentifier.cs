namespace Lanlavik.PV.Common.Converter
{
    /// <summary>The identifier of a converter's context; the import DAL names it by an alias and uses none of its members.</summary>
    public static class ContextIdentifier
    {
    }
}
