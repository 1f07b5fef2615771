/*
 * WelmeTo supply kind with a domain id, an integer id, an integer supply category id and a name.
 */
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.WelmeTo
{
    public class WelmeToSupplyKind
    {
        public int DomainId { get; set; }

        public int Id { get; set; }

        public int SupplyCategoryId { get; set; }

        public string Name { get; set; }
    }
}
