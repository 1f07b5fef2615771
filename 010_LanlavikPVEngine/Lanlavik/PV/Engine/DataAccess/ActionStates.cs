using Lanlavik.PV.Common.Action;

namespace Lanlavik.PV.Engine.DataAccess
{
    /// <summary>
    /// The action statuses the plot/action/supply print filters by (its filter's ActionStatus flags), under the names its
    /// load gives them: given (done) is realized, returned is planned, in process is ongoing; ALL is every one of them
    /// and applies no status filter.
    /// </summary>
    public static class ActionStates
    {
        public const ActionStatuses GIVEN = ActionStatuses.Realized;

        public const ActionStatuses RETURNED = ActionStatuses.Planned;

        public const ActionStatuses INPROCESS = ActionStatuses.ONGOING;

        public const ActionStatuses ALL = GIVEN | RETURNED | INPROCESS;

        /// <summary>The confirmed (done) actions the plot's action summary reads (LoadParcelsService): the realized ones.</summary>
        public const ActionStatuses Confirmed = ActionStatuses.Realized;
    }
}
