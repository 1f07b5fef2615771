namespace Lanlavik.PV.Common.Parcels.Plot
{
    /// <summary>
    /// How plots (supports) are deleted from actions: DetailedPropagation spreads the total quantity of a production
    /// factor that is the same per area unit on every plot again on the plots left; SupportId only removes the
    /// supports' shares. The numbers are chosen here.
    /// </summary>
    public enum DeleteKinds
    {
        DetailedPropagation = 1,
        SupportId = 2,
        Sheet = 4,
        DeleteAsSoonAsPossible = 8,
        Classic = DetailedPropagation,

        /// <summary>The plots of deleted farms, removed with no check of what uses them; number chosen.</summary>
        DeleteWithoutChecking = 16,
        /// <summary>Part of the supports removed (an action keeps its other supports); the removal a synchronisation
        /// makes of deleted plots; numbers chosen.</summary>
        Partial = 32,
        Sync = 64,
        // The plot services' deletes of whole plots (physical, cut, merged, a plot's dependants) spread the quantities
        // as a classic delete does; the plot sync's delete of linked data is a synchronisation's. The fertilizing
        // actions' supports and a moved plot's supports with their actions are deleted without propagation.
        Physical = Classic,
        Cut = Classic,
        UCode = Classic,
        Plot = Classic,
        LinkedData = Sync,
        Fertilizing = SupportId,
        DeleteSupportIncludingActions = SupportId,
        /// <summary>The plots an unsubscription withdraws are deleted for good (bit chosen).</summary>
        Permanent = 128,
        /// <summary>The import's delete of a plot it replaces, as the user's delete of a plot spreads the quantities.</summary>
        User = Classic,
        // Names the supply, fertilizing and economic screens use; numbers chosen past the others.
        ActionBeforeDate = 129,
        ChildrenOnly = 130,
        /// <summary>The plot screen's delete of the treated areas of actions (the number past the others).</summary>
        TreatedArea = 131
    }
}
