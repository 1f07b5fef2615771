using System;
using System.Collections.Generic;
using System.Linq;
using Lanlavik.PV.Core.Equipment.InputEquipment;

namespace Lanlavik.PV.Core.Equipment
{
    public partial class InputEquipmentModule
    {
        /// <summary>
        /// The ids of the equipments the printings of the screen take: the selected ones, else all those listed.
        /// </summary>
        public List<Guid> PrintingSelectedIds()
        {
            IEnumerable<EquipmentView> items = CurrentItems;
            if (CurrentItems.SelectedItems.Count != 0)
            {
                items = CurrentItems.SelectedItems;
            }

            return items.Select(item => item.Id).ToList();
        }
    }
}
