namespace Lanlavik.PV.Common.Supply
{
    /// <summary>Where a supply stands against its last date of use for the date of the action it is chosen for (the lookup shows an icon for it). The numbers are not in the first commit: they are chosen here.</summary>
    public enum SupplyWithdrawalDateState
    {
        /// <summary>The supply has no last date of use.</summary>
        NotConcerned = 0,
        /// <summary>The action is on or before the last date of use.</summary>
        Usable = 1,
        /// <summary>The action is after the last date of use.</summary>
        ForbiddenByDate = 2,
        NonAuthorized = ForbiddenByDate,
        /// <summary>A warning is shown (the date is near).</summary>
        Alert = 3
    }
}
