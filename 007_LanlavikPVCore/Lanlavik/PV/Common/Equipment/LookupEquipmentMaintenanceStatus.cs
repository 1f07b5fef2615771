/*
 * A lookup entry for an equipment maintenance status: an int Id and a Name, with a ResourceId
 * string kept alongside them.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Equipment
{
    public class LookupEquipmentMaintenanceStatus
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string ResourceId { get; set; }
    }
}
