namespace Lanlavik.PV.Common.Migration
{
    /// <summary>The application a customer's folders are migrated from.</summary>
    public enum ApplicationToMigrateKind
    {
        IGC = 0,
        AremoniaExploitation = 1,
        GenesExploitation = 2,
        Group = 3,
        MobileSolutionExploitation = 4
    }
}
