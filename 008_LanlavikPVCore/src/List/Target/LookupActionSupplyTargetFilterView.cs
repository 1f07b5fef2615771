/*
 * Holds the filter state that the lookup module reads and writes through its Params: a current
 * target kind id, four target-family flags, and whether unapproved targets are shown. Each
 * property is a plain read/write over its own backing field and is marked [ProxyCall].
 * LoadEntities turns the four flags into the query's family mask. ClearFilters resets all of these
 * values to zero or false.
 */
namespace Lanlavik.PV.Core.List.Target
{
    using Lanlavik.PV.Common;
    using Lanlavik.PV.Common.List.Crop;
    using Lanlavik.PV.Common.List.Target;
    using Lanlavik.Windows.Data;
    using Lanlavik.Windows.Data.PropertyDescription;

    /// <summary>
    /// Custom lookup filter : cible avec un type de culture
    /// </summary>
    public class LookupActionSupplyTargetFilterView : EntityViewBase<LookupActionSupplyTargetFilter>
    {
        int _currentTargetKindId;
        [ProxyCall]
        public int CurrentTargetKindId
        {
            get { return _currentTargetKindId; }
            set { _currentTargetKindId = value; }
        }

        bool _isWeeds;
        [ProxyCall]
        public bool IsWeeds
        {
            get { return _isWeeds; }
            set { _isWeeds = value; }
        }

        bool _isDiseases;
        [ProxyCall]
        public bool IsDiseases
        {
            get { return _isDiseases; }
            set { _isDiseases = value; }
        }

        bool _isPests;
        [ProxyCall]
        public bool IsPests
        {
            get { return _isPests; }
            set { _isPests = value; }
        }

        bool _isOthers;
        [ProxyCall]
        public bool IsOthers
        {
            get { return _isOthers; }
            set { _isOthers = value; }
        }

        /// <summary>
        /// Starts false, and ClearFilters sets it back to false. In modal mode, LoadEntities sets
        /// it to true when the query entity asks for unapproved targets, and it then stays true
        /// until the filters are cleared.
        /// </summary>
        bool _displayUnapprovedTargets = false;
        [ProxyCall]
        public bool DisplayUnapprovedTargets
        {
            get { return _displayUnapprovedTargets; }
            set { _displayUnapprovedTargets = value; }
        }
    }
}
