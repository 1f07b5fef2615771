namespace Lanlavik.PV.Common.Action
{
    /// <summary>
    /// Which actions of the period an action filter loads (stored as ActionPeriodKindId): the last ones (LastActions
    /// of them), those between the starting and ending dates, or those of the last ForNumberDays days. The code
    /// names each kind in several ways; they are one value each.
    /// </summary>
    public enum ActionPeriodKinds
    {
        Undefined = 0,

        /// <summary>Between the starting and ending filter dates.</summary>
        WithPeriod = 1,
        ForPeriod = WithPeriod,
        StartingFilterDate = WithPeriod,
        ActionsAtDateAndMore = WithPeriod,

        /// <summary>The last ForNumberDays days up to today.</summary>
        WithPeriodForTheLast = 2,
        ForNumberDays = WithPeriodForTheLast,
        NumberDays = WithPeriodForTheLast,
        ActionsForNumDays = WithPeriodForTheLast,

        /// <summary>The last LastActions actions.</summary>
        LastActions = 3,
        ActionsXLast = LastActions,
        LastEntriesByCategory = LastActions,

        CurrentSeason = 4,
        ThisMonth = 5
    }
}
