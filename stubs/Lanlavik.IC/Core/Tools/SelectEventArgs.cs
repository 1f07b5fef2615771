// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.SelectEventArgs: the geometries a change of the map's
// selection selected and unselected.
using System;
using System.Collections.Generic;

namespace Lanlavik.IC.Core.Tools
{
    public class SelectEventArgs : EventArgs
    {
        public SelectEventArgs(List<Guid> idsSelect, List<Guid> idsUnselect, bool isUserTriggered = false)
        {
            IdsSelect = idsSelect;
            IdsUnselect = idsUnselect;
            IsUserTriggered = isUserTriggered;
        }

        /// <summary>Whether the change comes from the user's picks on the map (false: from the code).</summary>
        public bool IsUserTriggered { get; }

        /// <summary>Ids of the geometries the change selected.</summary>
        public List<Guid> IdsSelect { get; }

        /// <summary>Ids of the geometries the change unselected.</summary>
        public List<Guid> IdsUnselect { get; }
    }
}
