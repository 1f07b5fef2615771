namespace Lanlavik.PV.Common.Migration
{
    /// <summary>The application a customer's folders are migrated from.</summary>
    public enum ApplicationToMigrateKind
    {
        IGC = 0
    }
}
