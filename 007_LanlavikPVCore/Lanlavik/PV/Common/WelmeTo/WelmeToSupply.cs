/*
 * WelmeTo supply record with a domain id, a Guid, an integer supply kind id, a unit Guid and a
 * name.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.WelmeTo
{
    public class WelmeToSupply
    {
        public int DomainId { get; set; }

        public Guid Id { get; set; }

        public int SupplyKindId { get; set; }

        public Guid UnitId { get; set; }

        public string Name { get; set; }
    }
}
