/*
 * Describes an equipment kind by its integer Id and Name, together with the Guid of the image
 * linked to it.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Equipment
{
    public class EquipmentKind
    {
        public int Id { get; set; }

        public Guid ImageId { get; set; }

        public string Name { get; set; }
    }
}
