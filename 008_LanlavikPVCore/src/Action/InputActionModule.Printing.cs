using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Core.Action.InputAction;

namespace Lanlavik.PV.Core.Action
{
    public partial class InputActionModule
    {
        /// <summary>
        /// The ids of the actions the printings of the screen take: the selected ones, else all those listed (none while
        /// the module has no list, as the action printer expects).
        /// </summary>
        public List<Guid> PrintingSelectedIds()
        {
            if (CurrentItems == null)
            {
                return new List<Guid>();
            }

            IEnumerable<ActionView> items = CurrentItems;
            if (CurrentItems.SelectedItems != null && CurrentItems.SelectedItems.Count != 0)
            {
                items = CurrentItems.SelectedItems;
            }

            return items.Select(item => item.Id).ToList();
        }
    }
}
