namespace Lanlavik.PV.Core.Map.Spreading.Filter
{
    /// <summary>
    /// Event arguments SpreadingUnitBusinessFilterNotifier
    /// </summary>
    public class SpreadingUnitBusinessFilterNotifierEventArgs : Lanlavik.PV.Common.BusinessFilterNotifierEventArgs
    {
        /// <summary>
        /// Les communes ont changé
        /// </summary>
        public bool IsCitiesChanged { get; set; }
        /// <summary>
        /// Set when land lenders change. It is read like IsCitiesChanged, so a true value only
        /// triggers a reload.
        /// </summary>
        public bool IsLandLendersChanges { get; set; }
    }
}
