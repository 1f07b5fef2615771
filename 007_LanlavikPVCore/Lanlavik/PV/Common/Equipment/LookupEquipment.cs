/*
 * Carries one equipment row for lookups, extending LookupEntity with its name, kind, owning
 * company and visibility. The kind appears twice, as an EquipmentKindKinds value and as a
 * ready-made display name, and the farm group and company links are nullable Guids that may be
 * absent.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Equipment
{
    public class LookupEquipment : Lanlavik.PV.Common.Lookup.LookupEntity
    {
        public string Name { get; set; }

        public EquipmentKindKinds EquipmentKindKind { get; set; }

        public string EquipmentKindName { get; set; }

        public Guid? FarmGroupId { get; set; }

        public Guid? CompanyId { get; set; }

        /// <summary>
        /// Stored as a short rather than a bool, so code that reads it compares numbers.
        /// </summary>
        public short IsVisible { get; set; }

        public string CompanyName { get; set; }
    }
}
