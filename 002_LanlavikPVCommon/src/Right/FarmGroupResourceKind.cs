namespace Lanlavik.PV.Common.Right
{
    /// <summary>What a farm group column shows: nothing, companies, farm groups or farms.</summary>
    public enum FarmGroupResourceKind
    {
        None = 0,
        Company = 1,
        FarmGroup = 2,
        Farm = 3,
        Group = 4,
        Collaborator = 5,
        /// <summary>The farm labors an import synchronises from an external third (its own "required" message); number chosen.</summary>
        FarmGroupResourceSynchExternalThird = 6
    }
}
