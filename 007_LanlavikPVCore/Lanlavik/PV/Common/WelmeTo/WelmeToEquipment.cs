/*
 * WelmeTo equipment record with a domain id, a Guid, a name and an integer equipment kind id.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.WelmeTo
{
    public class WelmeToEquipment
    {
        public int DomainId { get; set; }

        public Guid Id { get; set; }

        public string Name { get; set; }

        public int EquipmentKindId { get; set; }
    }
}
