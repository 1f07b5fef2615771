namespace Lanlavik.PV.Common
{
    /// <summary>The back office; the import DAL names it by an alias and uses none of its members.</summary>
    public static class BackOffice
    {
    }
}
