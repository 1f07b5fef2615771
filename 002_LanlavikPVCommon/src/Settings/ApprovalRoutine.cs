namespace Lanlavik.PV.Common.Settings
{
    /// <summary>
    /// The state of a user's approval routine as the action settings store it (a smallint flag): Active, 1, shows the
    /// phytos not approved (ActionUserSettings.IsUnlicensedPhytoShowed) in the supply lookups.
    /// </summary>
    public enum ApprovalRoutine
    {
        Active = 1,
    }
}
