namespace Lanlavik.PV.Common.Action
{
    /// <summary>
    /// How actions are deleted: the DAL removes every given action (DeleteActionsOnly, with the guidances they lead to
    /// for DeleteActionsAndCorrespondingGuidances) or turns the advised ones back to advised (ToAdvisedActionStatus);
    /// the other names say who asks for the delete (the screen, the sync, a farm or support delete, an import).
    /// </summary>
    public enum ActionDeleteMode
    {
        DeleteActionsOnly,
        DeleteActionsAndCorrespondingGuidances,
        ToAdvisedActionStatus,
        // Who asks: each removes every given action, but the fertilizing screen's, which turns its advised ones back.
        Standard = DeleteActionsOnly,
        DeleteSupports = DeleteActionsOnly,
        Sync = DeleteActionsOnly,
        Entirety = DeleteActionsOnly,
        ExCulture = DeleteActionsOnly,
        Connection = DeleteActionsOnly,
        ActionOperation = DeleteActionsOnly,
        AdvisedOrActionOperation = ToAdvisedActionStatus,
        DoNotDeleteGroup = DeleteActionsOnly,
        All = DeleteActionsOnly,
    }
}
