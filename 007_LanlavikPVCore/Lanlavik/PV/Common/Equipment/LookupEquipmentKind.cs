/*
 * A lookup entry for an equipment kind that pairs its int Id and Name with the Guid of its default
 * image.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Equipment
{
    public class LookupEquipmentKind
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public Guid DefaultImageId { get; set; }
    }
}
